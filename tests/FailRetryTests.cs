/*
 * Exercises failing a level and retrying it through GameManager, the game state manager, the
 * tutorial manager and the zFrame event bus. A failure shows the game-over panel. About 5 s later
 * a FailRetry event reloads the level and starts the FailRetry tutorial. SmartFailRetryManager
 * picks the follow-up tutorial from a recently recorded reason, and FailRetryTutorialListener
 * rewrites that tutorial's second step once failures pile up. Listen, from the test helpers,
 * collects the mapped args of each event delivered.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;
using zFrame.Event;
using static TestGame;

/// <summary>Failure and retry, with SmartFailRetryManager, FailRetryTutorialListener and the event bus they use.</summary>
public class FailRetryTests
{
    /// <summary>The ids of the tutorials started from now on.</summary>
    private static List<string> TutorialsStarted()
    {
        var ids = new List<string>();
        // The list keeps filling from the manager's start event for the rest of the test, so
        // callers clear it between phases.
        TutorialManager.Instance.OnTutorialStartedEvent += t => ids.Add(t.tutorialId);
        return ids;
    }

    [Fact]
    public void StaminaRunningOutFailsThenRetriesWithTheFailRetryTutorial()
    {
        StartLevel();
        // Each FailRetry delivered is kept as its consecutive fail count and its remaining lives.
        var retries = Listen(GameEvent.FailRetry, a => (((FailRetryEventArgs)a).ConsecutiveFails, ((FailRetryEventArgs)a).RemainingLives));
        // One life is lost beforehand, so the retry reports 2 remaining.
        GameManager.Instance.LoseLife();
        var oldPlayer = Find("Player");
        // Two reductions of 60 take the 100 stamina to zero, which fails the level.
        oldPlayer.GetComponent<StaminaSystem>().ReduceStamina(60f);
        oldPlayer.GetComponent<StaminaSystem>().ReduceStamina(60f);
        Assert.Equal(GameState.Failed, GameStateManager.Instance.CurrentState);
        Assert.True(Find("GameOverPanel").activeSelf);
        Assert.Equal("游戏失败", Text("GameOverText"));

        // The retry waits about 5 s: there is nothing at 4.9 s and one event by 5.1 s.
        Host.Run(4.9f);
        Assert.Empty(retries);
        Host.Run(0.2f);
        Assert.Equal(new[] { (1, 2) }, retries);
        // The level was reloaded, so Player is a new object with full stamina.
        Assert.NotSame(oldPlayer, Find("Player"));
        Assert.Equal(100f, Find<StaminaSystem>("Player").CurrentStamina);
        Assert.Equal("生命: 3", Text("LivesText"));
        Assert.Equal(GameState.Tutorial, GameStateManager.Instance.CurrentState);
        Assert.Equal("别灰心，再来一次", Text("TutorialText"));
        // Two Continue clicks step through the FailRetry tutorial and hand the game back to
        // Playing.
        Click("TutorialContinueButton");
        Click("TutorialContinueButton");
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);
    }

    [Fact]
    public void RetryButtonResetsTheLevelAtOnceWithTheLevelStartTutorial()
    {
        StartLevel();
        var retries = Listen(GameEvent.FailRetry, a => ((FailRetryEventArgs)a).ConsecutiveFails);
        GameManager.Instance.GameOver();
        Assert.True(Find("GameOverPanel").activeSelf);
        // The retry button does not wait the 5 s: the panel is gone, the streak is back to 0 and
        // the level-start tutorial runs.
        Click("RetryButton");
        Host.Run(0.1f);
        Assert.False(Find("GameOverPanel").activeSelf);
        Assert.Equal(0, GameManager.Instance.GetConsecutiveFails());
        Assert.Equal("按住鼠标左键挖掘泥土", Text("TutorialText"));

        // Leaving during the wait stops the pending retry: no second reload, no FailRetry.
        var player = Find("Player");
        Host.Run(5f);
        Assert.Same(player, Find("Player"));
        GameManager.Instance.GameOver();
        Click("GameOverQuitButton");
        Host.Run(5f);
        Assert.Empty(retries);
        Assert.Equal(("MainMenu", GameState.MainMenu), (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, GameStateManager.Instance.CurrentState));
    }

    [Fact]
    public void SmartRetryPicksTheReasonsTutorialOnlyInsideItsWindow()
    {
        StartLevel();
        var started = TutorialsStarted();
        // A fail retry starts the FailRetry tutorial first and then the reason's tutorial, so
        // index 1 holds the pick.
        GameManager.Instance.TriggerFailRetryForTest(); // no reason recorded
        Assert.Equal(new[] { "FailRetry", "GeneralFail" }, started);

        Host.Run(0.1f);
        started.Clear();
        Find<SmartFailRetryManager>("FailRetry").RecordFailReason("StaminaDepleted");
        // A reason recorded 5.9 s before the retry still counts, so StaminaTip is chosen.
        Host.Run(5.9f);
        GameManager.Instance.TriggerFailRetryForTest();
        Assert.Equal("StaminaTip", started[1]);

        Host.Run(0.1f);
        started.Clear();
        Find<SmartFailRetryManager>("FailRetry").RecordFailReason("StaminaDepleted");
        // At 6.1 s the reason has lapsed, which puts the window at about 6 s, and the general
        // tutorial is used.
        Host.Run(6.1f);
        GameManager.Instance.TriggerFailRetryForTest();
        Assert.Equal("GeneralFail", started[1]);

        Host.Run(0.1f);
        started.Clear();
        // A reason with no tutorial of its own also falls back to GeneralFail, even when it is
        // fresh.
        Find<SmartFailRetryManager>("FailRetry").RecordFailReason("Drowned");
        GameManager.Instance.TriggerFailRetryForTest();
        Assert.Equal("GeneralFail", started[1]);
    }

    [Fact]
    public void TheListenerRewritesStepTwoFromTheThirdFailure()
    {
        StartLevel();
        var listener = Find<FailRetryTutorialListener>("FailRetry");
        var started = TutorialsStarted();
        // Zero is below the listener's fail count of 1, so nothing starts.
        listener.TriggerTutorialManually(0); // below its fail count of 1
        Assert.Empty(started);

        // Triggers retries until the streak reaches the given count, then clicks Continue once to
        // reach step two and read its text. The streak carries over between calls, so 3 adds one
        // failure and 5 adds two more.
        string StepTwoAfterFailures(int fails)
        {
            while (GameManager.Instance.GetConsecutiveFails() < fails)
            {
                GameManager.Instance.TriggerFailRetryForTest();
                Host.Run(0.1f);
            }
            Click("TutorialContinueButton");
            return Text("TutorialText");
        }
        // With two failures step two stays as written. From three on it names the attempt and adds
        // a message, and that message changes again by five.
        Assert.Equal("注意躲开敌人", StepTwoAfterFailures(2));
        Assert.Equal("这是你第3次尝试了，再试一次吧！\n\n这是你第三次失败了，需要帮助吗？", StepTwoAfterFailures(3));
        Assert.Equal("这是你第5次尝试了，再试一次吧！\n\n你已经失败了很多次，要不要试试换个策略？", StepTwoAfterFailures(5));
        // Switching the language re-renders the rewritten step in English.
        GameManager.Instance.SwitchLanguage(GameManager.Language.English);
        Assert.StartsWith("This is your 5th attempt. Try again!", Text("TutorialText"));
        GameManager.Instance.ResetCurrentLevel(); // a new streak: step 2 is back to its own text
        Host.Run(0.1f);
        // With English still selected, the first failure of the new streak shows step two's own
        // English text.
        Assert.Equal("Keep away from the enemies", StepTwoAfterFailures(1));
    }

    [Fact]
    public void TheBusDeliversFailRetryOnlyToEnabledListenersOfThatType()
    {
        StartLevel();
        var started = TutorialsStarted();
        var received = Listen(GameEvent.FailRetry, a => a);
        // Neither event starts a tutorial or reaches the FailRetry list.
        GameManager.Instance.ToggleLanguage(); // LanguageChanged and
        EventManager.Allocate<TutorialEventArgs>().Config("FailRetry").Invoke(); // and TutorialCompleted are other types
        Assert.Empty(started);
        Assert.Empty(received);

        // With the listener disabled the FailRetry tutorial no longer starts, and only GeneralFail
        // does.
        Find<FailRetryTutorialListener>("FailRetry").enabled = false;
        GameManager.Instance.TriggerFailRetryForTest();
        Assert.Equal(new[] { "GeneralFail" }, started);

        // The args went back to their pool, cleared: the next one handed out is the same object.
        var args = Assert.IsType<FailRetryEventArgs>(Assert.Single(received));
        // Zero counts show the fields were cleared after delivery.
        Assert.Equal((0, 0), (args.ConsecutiveFails, args.RemainingLives));
        Assert.Same(args, EventManager.Allocate<FailRetryEventArgs>());
    }
}
