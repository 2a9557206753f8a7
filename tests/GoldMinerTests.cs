/*
 * Tests the GoldMiner enemy by reading its public currentState and its private canAttack field.
 * StandInTheRay keeps the player on the ground under the swinging ScanHook ray while the miner
 * scans, so that seen time builds up. The tests then follow the miner from Scanning to Launching,
 * then to Attacking on a hit or Retrieving on a miss, then through an Idle cooldown back to
 * Scanning. Along the way they check the spawned Hook(Clone), the RopeBox drawn between HookAnchor
 * and the hook, the player's stamina, and that a blocked view or lost sight holds back detection.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The gold miner "GoldMiner" of MainScene (GoldMinerEnemyAI and its HookController).</summary>
public class GoldMinerTests
{
    /// <summary>
    /// These are looked up on every access because each test boots a new scene.
    /// </summary>
    static GoldMinerEnemyAI Miner => Find<GoldMinerEnemyAI>("GoldMiner");
    static Transform Player => Find("Player").transform;
    static Vector3 Anchor => Find("HookAnchor").transform.position;
    static float Stamina => Find<StaminaSystem>("Player").CurrentStamina;

    /// <summary>Each frame, while scanning, puts the player on the ground where the scan ray points.</summary>
    static void StandInTheRay(int frames)
    {
        // The loop stops as soon as scanning ends, so frames is an upper limit, not an exact
        // count.
        for (int i = 0; i < frames && Miner.currentState == MinerAIState.Scanning; i++)
        {
            var scan = Find("ScanHook").transform;
            // This solves for where the ray meets y = 0. With the scan at y = 10 and forward.y =
            // -0.5, the step is 10 / 0.5 = 20 units along forward. It needs a downward ray.
            Player.position = scan.position + scan.forward * (scan.position.y / -scan.forward.y);
            Host.Frame();
        }
    }

    [Fact]
    public void HooksAPlayerSeenInTheScanRayTakesStaminaAndScansAgain()
    {
        StartLevel();
        var start = Find("ScanHook").transform.forward;
        Host.Run(0.5f);
        // In half a second the ray must turn more than 10 degrees.
        Assert.True(Vector3.Angle(start, Find("ScanHook").transform.forward) > 10f, "the scan ray swings");
        StandInTheRay(60);
        Assert.Equal(MinerAIState.Launching, Miner.currentState);
        Host.Run(0.3f);
        var hook = Find("Hook(Clone)").transform;
        var rope = Find("RopeBox").transform;
        Assert.True(rope.gameObject.activeSelf);
        // The rope is a box stretched to the anchor-to-hook distance (to 3 decimals) and centred
        // on their midpoint.
        Assert.Equal(Vector3.Distance(Anchor, hook.position), rope.localScale.x, 3);
        Assert.True(Vector3.Distance((Anchor + hook.position) / 2f, rope.position) < 0.001f);

        Host.Run(0.5f);
        Assert.Equal(MinerAIState.Attacking, Miner.currentState);
        // One hit takes 20 from the starting 100 stamina.
        Assert.Equal(80f, Stamina);
        Assert.True(Field<bool>(Miner, "canAttack"));      // the cooldown waits for the pull-back
        Host.Run(1f);
        Assert.Equal(MinerAIState.Idle, Miner.currentState);        // pulled back: the cooldown holds off the next hook
        Assert.False(Find("ScanHook").activeSelf);
        Assert.False(rope.gameObject.activeSelf);
        Assert.False(Field<bool>(Miner, "canAttack"));
        // After 3 more seconds the cooldown has ended, so the miner can attack, scans again and
        // shows ScanHook.
        Host.Run(3f);
        Assert.True(Field<bool>(Miner, "canAttack"));
        Assert.Equal(MinerAIState.Scanning, Miner.currentState);
        Assert.True(Find("ScanHook").activeSelf);
    }

    [Fact]
    public void AMissGoesOutToMaxHookLengthAndComesBack()
    {
        StartLevel();
        StandInTheRay(60);
        // Moving the player away after launch makes the hook miss.
        Player.position = Vector3.zero;
        while (Miner.currentState == MinerAIState.Launching) Host.Frame();
        Assert.Equal(MinerAIState.Retrieving, Miner.currentState);
        // A miss goes out to exactly 15 units before it turns back with the retrieve sound.
        Assert.Equal(15f, Vector3.Distance(Anchor, Find("Hook(Clone)").transform.position), 0);
        Assert.Contains(Host.SoundsPlayed, s => s.clip.name == "SFX_HookRetrieve");
        Host.Run(1.6f);
        Assert.Equal(MinerAIState.Scanning, Miner.currentState);
        Assert.Null(Host.Find("Hook(Clone)"));
        // A miss takes no stamina.
        Assert.Equal(100f, Stamina);
    }

    [Fact]
    public void DetectionNeedsAnUnblockedViewAndDrainsWhileThePlayerIsOutOfTheRay()
    {
        StartLevel();
        // A ground-layer plate at y = 5 lies between the miner and the player and blocks the view.
        var plate = new GameObject("Plate") { layer = MoleScenes.GroundLayer };
        plate.AddComponent<BoxCollider>().size = new Vector3(40f, 0.2f, 4f);
        plate.transform.position = new Vector3(40f, 5f, 0f);
        StandInTheRay(60);
        Assert.Equal(MinerAIState.Scanning, Miner.currentState);   // seen through an obstacle: no hook
        // Raising the plate to y = 50 clears the view.
        plate.transform.position = new Vector3(40f, 50f, 0f);

        StandInTheRay(18);                                         // 0.3 s seen
        Player.position = Vector3.zero;
        Host.Run(0.1f);                                            // 0.1 s missed leaves 0.2
        // Sixteen more frames bring seen time to about 0.47 s, which is still short. Three more
        // pass the threshold, so time out of the ray drains at the rate seen time builds.
        StandInTheRay(16);
        Assert.Equal(MinerAIState.Scanning, Miner.currentState);
        StandInTheRay(3);
        Assert.Equal(MinerAIState.Launching, Miner.currentState);
    }
}
