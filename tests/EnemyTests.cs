/*
 * Drives the MainScene patrol enemy through the TestGame host. Each test starts the level,
 * advances simulated time with Host.Run or Host.Frame, and moves the player by setting its
 * position directly. It then reads the AI state, the animator state, the enemy's position, the
 * sounds played and the player's stamina. The timings follow the enemy's cycle: about 1.5 s to
 * reach PatrolA, a surprise of about 2 s before Attack, a wait at the last seen spot, and a sigh
 * of about 2 s before Idle.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The patrol enemy "Enemy" of MainScene (EnemyAI with AIHeadTrackAnimator).</summary>
public class EnemyTests
{
    static Transform Enemy => Find("Enemy").transform;
    static EnemyAI AI => Find<EnemyAI>("Enemy");
    static Animator EnemyAnimator => Find<Animator>("Enemy");
    static Transform Player => Find("Player").transform;
    static float Stamina => Find<StaminaSystem>("Player").CurrentStamina;
    /// <summary>
    /// Counts every sound played since the test began whose clip has this name, so each check is
    /// cumulative over the whole test.
    /// </summary>
    static int Played(string clip) => Host.SoundsPlayed.Count(s => s.clip.name == clip);

    [Fact]
    public void PatrolsSpotsAttacksThenSearchesSighsAndPatrolsAgain()
    {
        StartLevel();
        Host.Run(1.5f);
        Assert.Equal(-40f, Enemy.position.x, 2);          // PatrolA
        // After 5.5 s more the enemy has walked 8 units to PatrolB at -32 and turned toward +x,
        // which the sighting below relies on.
        Host.Run(5.5f);
        Assert.Equal(-32f, Enemy.position.x, 2);          // then PatrolB, facing +x

        Player.position = new Vector3(-25f, 0f, 0f);       // 7 ahead
        Host.Frame();
        Assert.Equal("Surprised", Host.CurrentState(EnemyAnimator));
        Assert.Equal(1, Played("SFX_Angry"));
        // The surprise lasts about 2 s, so 2.1 s is just past it.
        Host.Run(2.1f);
        Assert.Equal(AIState.Attack, AI.currentState);
        Host.Run(1.5f);                                    // moves in and swings
        Assert.True(Enemy.position.x >= -28.01f, "within attack range: " + Enemy.position.x);
        // One hit takes 30 from the player's 100 stamina.
        Assert.Equal(70f, Stamina);
        Assert.Equal(1, Played("SFX_Attack"));
        var (look, weight) = Host.LookAt(EnemyAnimator);   // the head turns to the player
        Assert.True(weight > 0.5f, "look-at weight " + weight);
        // The head aims 0.5 above the player's origin at (-25, 0, 0).
        Assert.True(Vector3.Distance(new Vector3(-25f, 0.5f, 0f), look) < 0.1f, "looks at " + look);

        // The origin is about 25 units from the enemy near -28, beyond the 15-unit sight range, so
        // sight is lost at once.
        Player.position = Vector3.zero;                    // out of sight range
        Host.Frame();
        Assert.Equal(AIState.Tracking, AI.currentState);
        Host.Run(1.5f);
        Assert.Equal(-25f, Enemy.position.x, 2);          // at the last seen spot
        // Waiting 5 s at the last seen spot ends the search with the disappointed animation and
        // one sigh.
        Host.Run(5f);
        Assert.Equal("Disappointed", Host.CurrentState(EnemyAnimator));
        Assert.Equal(1, Played("SFX_Sigh"));
        Host.Run(2.1f);
        Assert.Equal(AIState.Idle, AI.currentState);
        // Idle resumes the patrol, so the enemy heads from -25 back toward PatrolB at -32.
        Assert.True(Enemy.position.x < -25.5f, "patrols back toward PatrolB: " + Enemy.position.x);
    }

    [Fact]
    public void SeesThePlayerOnlyInRangeInsideTheConeWithNothingBetween()
    {
        StartLevel();
        Host.Run(1.5f);                                    // waiting at PatrolA (-40), facing -x
        var wall = new GameObject("Wall");
        wall.AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(-43f, 1f, 0f);
        // With the enemy at -40 facing -x, angles are measured from -x: atan(6/5) is about 50
        // degrees, more than the cone's 45-degree half-angle, and the straight line to (-45, 0, 0)
        // runs through the wall's unit box at -43.
        var unseen = new[]
        {
            new Vector3(-56f, 0f, 0f),                     // 16 away, beyond sightRange 15
            new Vector3(-30f, 0f, 0f),                     // behind
            new Vector3(-45f, 0f, 6f),                     // 50 degrees off, outside the 90 degree cone
            new Vector3(-45f, 0f, 0f),                     // behind the wall
        };
        foreach (var spot in unseen)
        {
            Player.position = spot;
            Host.Frame();
            Assert.Equal(0, Played("SFX_Angry"));
        }
        // Here atan(4/5) is about 39 degrees, and the line crosses x = -43 at z = 2.4, clear of
        // the box's z span of -0.5 to 0.5.
        Player.position = new Vector3(-45f, 0f, 4f);       // 39 degrees off, past the wall
        Host.Frame();
        Assert.Equal("Surprised", Host.CurrentState(EnemyAnimator));
        Assert.Equal(1, Played("SFX_Angry"));
    }

    [Fact]
    public void NextSwingWaitsForTheAnimationEndThenTheCooldown()
    {
        StartLevel();
        Host.Run(1.5f);
        // At 2 units from the enemy at -40 the player can be hit without the enemy moving.
        Player.position = new Vector3(-42f, 0f, 0f);       // in view and within attackRange
        Host.Run(2.1f);                                    // surprise, then the first swing at once
        Assert.Equal(70f, Stamina);
        // The next swing is due 3.5 s after the first, so at 3.3 s stamina is still 70 and by 3.6
        // s a second 30 is gone.
        Host.Run(3.3f);                                    // 1.5 s animation + 2 s cooldown not over yet
        Assert.Equal(70f, Stamina);
        Host.Run(0.3f);
        Assert.Equal(40f, Stamina);
        Assert.Equal(2, Played("SFX_Attack"));
    }

    [Fact]
    public void SeeingThePlayerAgainWhileSearchingEndsTheSearch()
    {
        StartLevel();
        Host.Run(1.5f);
        // 8 units in front of the enemy at -40, which faces -x.
        Player.position = new Vector3(-48f, 0f, 0f);
        Host.Run(2.2f);                                    // surprised, now attacking
        // From the enemy's spot near -45, -65 is well past the 15-unit sight range, so it starts
        // tracking toward -48.
        Player.position = new Vector3(-65f, 0f, 0f);       // out of range
        Host.Frame();
        Assert.Equal(AIState.Tracking, AI.currentState);
        Host.Run(3f);                                      // at -48, waiting
        Assert.Equal(-48f, Enemy.position.x, 2);
        Player.position = new Vector3(-55f, 0f, 0f);
        Host.Frame();
        Assert.Equal(AIState.Attack, AI.currentState);
        // Six seconds would cover both the wait and the sigh had the search gone on, so no sigh
        // shows that it ended.
        Host.Run(6f);
        Assert.Equal(0, Played("SFX_Sigh"));
    }

    [Fact]
    public void SeeingThePlayerAgainWhileSighingKeepsTheChase()
    {
        StartLevel();
        Host.Run(1.5f);
        Player.position = new Vector3(-48f, 0f, 0f);
        Host.Run(2.2f);
        Player.position = new Vector3(-65f, 0f, 0f);
        // Eight seconds cover the move to -48, the 5 s wait and the start of the sigh.
        Host.Run(8f);                                      // searched at -48, now sighing
        Assert.Equal("Disappointed", Host.CurrentState(EnemyAnimator));
        Player.position = new Vector3(-55f, 0f, 0f);
        Host.Frame();
        Assert.Equal(AIState.Attack, AI.currentState);
        // The sigh lasts about 2 s, and when it ends the enemy stays in Attack instead of dropping
        // to Idle.
        Host.Run(2.5f);                                    // past the sigh's end
        Assert.Equal(AIState.Attack, AI.currentState);
    }
}
