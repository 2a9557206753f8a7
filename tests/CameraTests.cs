using Pseudo3DTerrain;
using StandIn;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>SmoothCameraFollow on MainScene's "Main Camera".</summary>
public class CameraTests
{
    static Transform Cam => Find("Main Camera").transform;
    static SmoothCameraFollow Follow => Find<SmoothCameraFollow>("Main Camera");
    static Transform Player => Find("Player").transform;
    static float Tilt => Vector3.Angle(Cam.forward, Vector3.back);

    /// <summary>Runs frames with the pointer kept on the player (or off it by a world offset), so the camera does not lean.</summary>
    static void RunPointingAtPlayer(float seconds, Vector3 off = default)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds / Host.Step); i++)
        {
            var p = Find<Camera>("Main Camera").WorldToScreenPoint(Player.position + off);
            Host.MouseMove(p.x, p.y);
            Host.Frame();
        }
    }

    static void MoveTo(float x, float y = 0f, float seconds = 2f)
    {
        Player.position = new Vector3(x, y, 0f);
        RunPointingAtPlayer(seconds);
    }

    [Fact]
    public void FollowsThePlayerSmoothly()
    {
        StartLevel();
        RunPointingAtPlayer(1f);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 10f), Cam.position) < 0.01f, "at " + Cam.position);
        MoveTo(8f, 1f, 0.1f);
        Assert.InRange(Cam.position.x, 0.5f, 7f);          // on its way, not there at once
        RunPointingAtPlayer(1.5f);
        Assert.True(Vector3.Distance(new Vector3(8f, 1f, 10f), Cam.position) < 0.01f, "at " + Cam.position);
    }

    [Fact]
    public void LeansTowardTheCursorUpToTheMaximum()
    {
        StartLevel();
        RunPointingAtPlayer(1f);
        var near = ScreenOf(new Vector3(1f, 0f, 0f));       // 1 unit right of the player
        Host.MouseMove(near.x, near.y);
        Host.Run(2f);
        Assert.Equal(1f, Cam.position.x, 1);               // leans half the way to the cursor, which moves with the view
        var far = ScreenOf(Cam.position + new Vector3(5f, 0f, -10f));
        Host.MouseMove(far.x, far.y);
        Host.Run(2f);
        Assert.Equal(3f, Cam.position.x, 2);               // capped at maxOffsetDistance
        Assert.Equal(0f, Cam.position.y, 2);
    }

    [Fact]
    public void TiltsAboveTheTriggerHeightAndHoldsEachChangeForTheCooldown()
    {
        StartLevel();
        MoveTo(0f, 3f, 1f);                                 // at the trigger height: no tilt
        Assert.True(Tilt < 0.01f, "tilt " + Tilt);
        MoveTo(0f, 3.5f, 0.5f);
        MoveTo(0f, 0f, 1.4f);                               // back below, but the cooldown holds the tilt
        Assert.True(Tilt > 15f, "tilt " + Tilt);
        RunPointingAtPlayer(2.5f);
        Assert.True(Tilt < 1f, "tilt " + Tilt);
    }

    [Fact]
    public void AppliesTheFirstMatchingZoneByItsWeight()
    {
        StartLevel();
        // MainScene's zone: x 20..30, 2 units of ramp, lifts by up to 2. This one overlaps it.
        Follow.AddSpecialConditionConfig(new SpecialConditionConfig { xmin = 24f, xmax = 40f, transitionDistance = 0f, positionOffsetMax = new Vector3(0f, 5f, 0f) });
        Follow.AddSpecialConditionConfig(new SpecialConditionConfig { xmin = 50f, xmax = 58f, transitionDistance = 0f, useFixedPositionX = true, fixedPosition = new Vector3(54f, 0f, 0f) });
        foreach (var (x, lift) in new[] { (21f, 1f), (25f, 2f), (35f, 5f), (15f, 0f) })
        {
            MoveTo(x);
            Assert.Equal(x, Cam.position.x, 2);
            Assert.Equal(lift, Cam.position.y, 2);
        }
        foreach (float x in new[] { 52f, 56f })
        {
            MoveTo(x);
            Assert.Equal(54f, Cam.position.x, 2);           // held at the zone's fixed x
            Assert.Equal(10f, Cam.position.z, 2);           // at the camera's depth, as outside a zone
        }
        RunPointingAtPlayer(2f, Vector3.up * 2f);
        Assert.Equal(1f, Cam.position.y, 2);                // the free y leans half the way to the cursor, once
        Assert.Equal(10f, Cam.position.z, 2);
    }

    [Fact]
    public void LeansWithACameraNotTaggedMain()
    {
        StartLevel();
        Find("Main Camera").tag = "Untagged";
        RunPointingAtPlayer(2f, Vector3.right);
        Assert.Equal(0.5f, Cam.position.x, 2);
        Assert.False(Logged("NullReferenceException"));
    }

    [Fact]
    public void StaysInsideTheBoundsWhileTheyAreSet()
    {
        StartLevel();
        Follow.SetCameraBounds(new Vector2(-5f, -1f), new Vector2(5f, 1f));
        MoveTo(12f, 2f);
        Assert.Equal(5f, Cam.position.x, 2);
        Assert.Equal(1f, Cam.position.y, 2);
        MoveTo(-12f);
        Assert.Equal(-5f, Cam.position.x, 2);
        Follow.ClearCameraBounds();
        MoveTo(-12f);
        Assert.Equal(-12f, Cam.position.x, 2);
    }
}
