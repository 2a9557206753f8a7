/*
 * Checks the pause menu's EnhancedButton. Hover, press and keyboard selection animate its scale
 * and Image tint, each plays a button sound, and a click still runs the button's other listeners.
 * Most tests pause the level first, so Time.timeScale is 0, and any animation that finishes under
 * Host.Run shows it runs on unscaled time. Pointer events are either sent through the host's hover
 * and click or called on the button directly with one shared PointerEventData.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestGame;

public class EnhancedButtonTests
{
    /// <summary>
    /// Hover means scale 1.1 with this tint, press means scale 0.95 with the darker one below, and
    /// normal is scale 1 and white.
    /// </summary>
    private static readonly Color Hover = new Color(0.95f, 0.95f, 0.95f, 1f);
    private static readonly Color Pressed = new Color(0.9f, 0.9f, 0.9f, 1f);
    /// <summary>
    /// Created without an EventSystem and passed to the handlers when the tests call them directly.
    /// </summary>
    private static readonly PointerEventData Pointer = new PointerEventData(null);

    private static Vector3 Scale(string name) => Find(name).transform.localScale;
    private static Color Tint(string name) => Find<Image>(name).color;

    /// <summary>Opens the pause menu: time stands still while its buttons animate.</summary>
    private static void Paused()
    {
        StartLevel();
        Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void HoverScalesAndTintsInUnscaledTimeWithASoundAndALocalizedLabel()
    {
        Paused();
        Assert.Equal("继续", Text("ResumeButtonLabel"));
        int before = Host.SoundsPlayed.Count;
        Host.Hover(Find("ResumeButton"));
        // Time is stopped, so reaching the full 1.1 scale in 0.3 s shows the tween ignores the
        // time scale.
        Host.Run(0.3f);
        Assert.Equal(Vector3.one * 1.1f, Scale("ResumeButton"));
        Assert.Equal(Hover, Tint("ResumeButton"));
        // Exactly one new sound, with a clip name starting with SFX_Button, comes from entering
        // the button.
        Assert.StartsWith("SFX_Button", Assert.Single(Host.SoundsPlayed.Skip(before)).clip.name);

        Host.Hover(null);
        Host.Run(0.3f);
        Assert.Equal(Vector3.one, Scale("ResumeButton"));
        Assert.Equal(Color.white, Tint("ResumeButton"));
    }

    [Fact]
    public void PressShrinksAndReleaseGoesBackToHoverOrNormalWherever()
    {
        Paused();
        var button = Find<EnhancedButton>("ResumeButton");
        Host.Hover(button.gameObject);
        Host.Run(0.1f);
        // An interrupted animation goes on from where it was.
        Host.Hover(null);
        Host.Frame();
        // After 0.1 s of the hover tween the scale is partway up, and one frame after leaving it
        // is still between 1.03 and 1.07 rather than snapped back to 1.
        Assert.InRange(Scale("ResumeButton").x, 1.03f, 1.07f);

        Host.Hover(button.gameObject);
        // Pressing while hovered shrinks the button to 0.95 with the pressed tint, and releasing
        // while still hovered returns it to the hover scale 1.1.
        button.OnPointerDown(Pointer);
        Host.Run(0.2f);
        Assert.Equal(Vector3.one * 0.95f, Scale("ResumeButton"));
        Assert.Equal(Pressed, Tint("ResumeButton"));
        button.OnPointerUp(Pointer);
        Host.Run(0.2f);
        Assert.Equal(Vector3.one * 1.1f, Scale("ResumeButton"));

        // Leaving while pressed keeps it pressed; the release outside brings it back.
        button.OnPointerDown(Pointer);
        Host.Hover(null);
        Host.Run(0.2f);
        Assert.Equal(Vector3.one * 0.95f, Scale("ResumeButton"));
        // Released with the pointer away, the button goes to the normal state rather than to
        // hover.
        button.OnPointerUp(Pointer);
        Host.Run(0.3f);
        Assert.Equal(Vector3.one, Scale("ResumeButton"));
        Assert.Equal(Color.white, Tint("ResumeButton"));
    }

    [Fact]
    public void ClickPlaysItsSoundsAndStillRunsTheButtonsJob()
    {
        Paused();
        int before = Host.SoundsPlayed.Count;
        Click("ResumeButton");
        // Hover, select and click each play a button sound.
        Assert.Equal(3, Host.SoundsPlayed.Count - before);
        // The button's own click handling does not replace the others, because Resume's job still
        // runs.
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);

        // Keyboard selection acts as hover.
        Press(KeyCode.Escape);
        var button = Find<EnhancedButton>("QuitToMenuButton");
        before = Host.SoundsPlayed.Count;
        // Select is called directly, so only its one sound plays, and deselect returns the button
        // to scale 1 without another sound.
        button.OnSelect(Pointer);
        Host.Run(0.3f);
        Assert.Equal(Vector3.one * 1.1f, Scale("QuitToMenuButton"));
        button.OnDeselect(Pointer);
        Host.Run(0.3f);
        Assert.Equal(Vector3.one, Scale("QuitToMenuButton"));
        Assert.Single(Host.SoundsPlayed.Skip(before));

        // Without its other listeners the button keeps its sound.
        button.RemoveAllClickListeners();
        before = Host.SoundsPlayed.Count;
        Host.Click(button.gameObject);
        Host.Frame();
        // The game stays Paused, which shows that the resume listener was removed along with the
        // others.
        Assert.Equal(GameState.Paused, GameStateManager.Instance.CurrentState);
        Assert.Equal(3, Host.SoundsPlayed.Count - before);
    }

    [Fact]
    public void ClickSoundsOnlyPlayItsOwnClipsThroughItsOwnSource()
    {
        Boot();
        var button = Find<EnhancedButton>("StartButton");
        var clip = AudioClip.Create("Own", 100, 1, 44100, false);
        // Set writes the private fields by name, so with click sounds only, entering plays from
        // this one-clip list at half volume.
        button.Set("usingClickSoundsOnly", true).Set("clickSounds", new[] { clip }).Set("soundVolume", 0.5f);
        int before = Host.SoundsPlayed.Count;
        Host.Hover(button.gameObject);
        var played = Assert.Single(Host.SoundsPlayed.Skip(before));
        // Each recorded sound holds its source, clip and volume, so this checks the button's own
        // AudioSource, the given clip and 0.5 together.
        Assert.Equal((button.GetComponent<AudioSource>(), clip, 0.5f), played);
    }

    [Fact]
    public void SetButtonInteractableFalseResetsItAndItIgnoresThePointerUntilOn()
    {
        Paused();
        var button = Find<EnhancedButton>("ResumeButton");
        Host.Hover(button.gameObject);
        Host.Run(0.1f);
        // Turning the button off mid-hover resets scale and tint at once, and the 0.3 s that
        // follows shows that no tween moves it again.
        button.SetButtonInteractable(false);
        Assert.Equal(Vector3.one, Scale("ResumeButton"));
        Assert.Equal(Color.white, Tint("ResumeButton"));
        Host.Run(0.3f);
        Assert.Equal(Vector3.one, Scale("ResumeButton"));

        int before = Host.SoundsPlayed.Count;
        Host.Hover(null);
        // While the button is off, hover and click give no sound, no animation and no resume.
        Click("ResumeButton");
        Host.Run(0.3f);
        Assert.Equal(before, Host.SoundsPlayed.Count);
        Assert.Equal(Vector3.one, Scale("ResumeButton"));
        Assert.Equal(GameState.Paused, GameStateManager.Instance.CurrentState);

        button.SetButtonInteractable(true);
        // Hovering off and then on again gives a fresh enter, which now animates to the hover
        // scale.
        Host.Hover(null);
        Host.Hover(button.gameObject);
        Host.Run(0.3f);
        Assert.Equal(Vector3.one * 1.1f, Scale("ResumeButton"));
    }

    [Fact]
    public void AHiddenButtonShowsReset()
    {
        Paused();
        Host.Hover(Find("ResumeButton"));
        Host.Run(0.1f);
        // The first Escape resumes and hides the menu, and the second pauses and shows it again.
        Press(KeyCode.Escape);
        Press(KeyCode.Escape);
        Host.Run(0.3f);
        // The button that was hidden mid-hover comes back at scale 1 and white.
        Assert.Equal(Vector3.one, Scale("ResumeButton"));
        Assert.Equal(Color.white, Tint("ResumeButton"));
    }
}
