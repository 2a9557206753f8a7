/*
 * Tests the main-menu buttons and language switching, through GameManager.CurrentLanguage, label
 * text, the Title animator state and the volumes recorded in Host.SoundsPlayed. A switch is shown
 * to save to the prefs file, which survives a Boot with keepPrefs. It also raises one
 * LanguageChanged event carrying the new and old language, and relabels the HUD, tutorial, pause
 * and game-over texts. Switching to the language already in use saves and logs nothing.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using zFrame.Event;
using static TestGame;

public class MenuAndLanguageTests
{
    private static GameManager.Language Language => GameManager.Instance.CurrentLanguage;

    /// <summary>The volumes of the sounds played since the given count.</summary>
    private static float[] VolumesSince(int count) => Host.SoundsPlayed.Skip(count).Select(s => s.volume).ToArray();

    // ===== Main menu =====

    [Fact]
    public void StartButtonLoadsTheLevelWithFreshCounters()
    {
        // Boot has no saved prefs, so the menu starts in the default language.
        Boot();
        Assert.Equal(GameState.MainMenu, GameStateManager.Instance.CurrentState);
        Click("StartButton");
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);
        // One frame lets the HUD fill its labels with a fresh game's level 1, score 0 and lives 3.
        Host.Frame();
        Assert.Equal("关卡: 1", Text("LevelText"));
        Assert.Equal("分数: 0", Text("ScoreText"));
        Assert.Equal("生命: 3", Text("LivesText"));
        Assert.True(Logged("Game started"));
    }

    [Fact]
    public void LanguageButtonsSoundSwitchAndAnimateTheTitleAndQuitEndsTheProgram()
    {
        Boot();
        var title = Find<Animator>("Title");
        // With no saved language the title rests in its Chinese state.
        Assert.Equal("Switch2Cn", Host.CurrentState(title));

        int before = Host.SoundsPlayed.Count;
        Host.Hover(Find("EnglishButton"));
        // The button's own hover sound at full volume, the menu's at half.
        Assert.Equal(new[] { 1f, 0.5f }, VolumesSince(before));

        before = Host.SoundsPlayed.Count;
        Click("EnglishButton");
        // The button's select and click sounds, then the menu's own button sound.
        Assert.Equal(new[] { 1f, 1f, 1f }, VolumesSince(before));
        // Every sound from the click comes from a clip whose name starts with SFX_Button.
        Assert.All(Host.SoundsPlayed.Skip(before), s => Assert.StartsWith("SFX_Button", s.clip.name));
        Assert.Equal(GameManager.Language.English, Language);
        Assert.Equal("Switch2Eng", Host.CurrentState(title));

        Click("ChineseButton");
        Assert.Equal(GameManager.Language.Chinese, Language);
        Assert.Equal("Switch2Cn", Host.CurrentState(title));

        // Quit only sets a flag on the host, so the test process keeps running.
        Assert.False(Host.QuitRequested);
        Click("QuitButton");
        Assert.True(Host.QuitRequested);
    }

    // ===== Language =====

    [Fact]
    public void SwitchIsSavedSentOnTheBusAndFollowedByEveryLabel()
    {
        // The tutorial is left open so its text and button label are present to be relabelled.
        StartLevel(finishTutorial: false);
        var sent = new List<(GameManager.Language, GameManager.Language)>();
        System.Action<BaseEventArgs> listener = a => sent.Add((((LanguageEventArgs)a).NewLanguage, ((LanguageEventArgs)a).OldLanguage));
        EventManager.AddListener(GameEvent.LanguageChanged, listener);
        try
        {
            GameManager.Instance.SwitchLanguage(GameManager.Language.English);
        }
        finally
        {
            // The listener is removed in finally so a throwing switch cannot leave it on the bus
            // for later tests.
            EventManager.DelListener(GameEvent.LanguageChanged, listener);
        }
        // Exactly one event is raised, carrying English as the new language and Chinese as the
        // old.
        Assert.Equal(new[] { (GameManager.Language.English, GameManager.Language.Chinese) }, sent);
        Assert.Equal("Hold the left mouse button to dig", Text("TutorialText"));
        Assert.Equal("Continue", Text("TutorialContinueButtonLabel"));
        Assert.Equal("Paused", Text("PausedText"));
        Assert.Equal("Game Over", Text("GameOverText"));
        Assert.Equal("Hold E to eat", Text("PromptText"));
        Assert.Equal("Score: 0", Text("ScoreText"));
        Assert.Equal("Lives: 3", Text("LivesText"));
        Assert.Equal("Level: 1", Text("LevelText"));

        // keepPrefs keeps the saved file, so the reboot opens in English with an English menu and
        // the Switch2Eng title.
        Boot(keepPrefs: true);
        Assert.Equal(GameManager.Language.English, Language);
        Assert.Equal("Start Game", Text("StartButtonLabel"));
        Assert.Equal("Switch2Eng", Host.CurrentState(Find<Animator>("Title")));
    }

    [Fact]
    public void PauseMenuButtonTogglesTheLanguageAndASwitchToTheSameLanguageDoesNothing()
    {
        StartLevel();
        Press(KeyCode.Escape);
        // The pause-menu button shows the language it would switch to, not the current one.
        Assert.Equal("English", Text("SwitchLanguageButtonLabel"));
        Click("SwitchLanguageButton");
        Assert.Equal(GameManager.Language.English, Language);
        Assert.Equal("中文", Text("SwitchLanguageButtonLabel"));
        Assert.Equal("Resume", Text("ResumeButtonLabel"));
        Click("SwitchLanguageButton");
        Assert.Equal(GameManager.Language.Chinese, Language);
        Assert.Equal("继续", Text("ResumeButtonLabel"));
        Assert.Equal("分数: 0", Text("ScoreText"));

        // Same language: nothing saved, nothing sent.
        Boot();
        int logs = Host.Logs.Count;
        GameManager.Instance.SwitchLanguage(GameManager.Language.Chinese);
        // Boot deleted the prefs file, so its absence shows the same-language switch saved
        // nothing.
        Assert.False(System.IO.File.Exists(PrefsPath));
        Assert.Equal(logs, Host.Logs.Count);
    }
}
