/*
 * Drives a freshly started MainScene through the TestGame helpers and checks GameStateManager's
 * state, Time.timeScale, panel visibility and HUD text. The tests cover pausing by Escape and by
 * the pause-panel buttons, which states may pause or resume, the score, lives and level counters
 * in both languages, level reset against a new game, and the victory zone. Each test calls
 * StartLevel or Boot first because the host is one shared player. The assertions read live
 * singletons, so the order of calls inside a test is part of what is checked.
 */
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using zFrame.Event;
using static TestGame;

/// <summary>Pause, HUD counters and victory in MainScene.</summary>
public class GameFlowTests
{
    [Fact]
    public void EscPausesAndResumesAndTheMenuButtonGoesToMainMenu()
    {
        // StartLevel clicks through the level-start tutorial, so the state is Playing before the
        // first Escape.
        StartLevel();
        Press(KeyCode.Escape);
        Assert.Equal(GameState.Paused, GameStateManager.Instance.CurrentState);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Find("PausePanel").activeSelf);
        // Boot cleared the saved preferences, so the label is in the default language.
        Assert.Equal("暂停", Text("PausedText"));

        Press(KeyCode.Escape);
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find("PausePanel").activeSelf);

        // The game is paused again so the Resume button is tested apart from the Escape toggle.
        Press(KeyCode.Escape);
        Click("ResumeButton");
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);
        Assert.False(Find("PausePanel").activeSelf);

        Press(KeyCode.Escape);
        Click("QuitToMenuButton");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.MainMenu, GameStateManager.Instance.CurrentState);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void OnlyPlayingPausesAndOnlyPausedResumes()
    {
        StartLevel(finishTutorial: false);
        Press(KeyCode.Escape); // in a tutorial
        // Neither call may act in Tutorial: the state, the timeScale of 1 and the hidden panel all
        // stay as they were.
        GameStateManager.Instance.TogglePause();
        GameStateManager.Instance.ResumeGame();
        Assert.Equal(GameState.Tutorial, GameStateManager.Instance.CurrentState);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find("PausePanel").activeSelf);

        // Two Continue clicks end the tutorial; the PauseGame call that follows would not pause
        // otherwise.
        Click("TutorialContinueButton");
        Click("TutorialContinueButton");
        GameStateManager.Instance.PauseGame();
        Assert.Equal(GameState.Paused, GameStateManager.Instance.CurrentState);
        GameStateManager.Instance.TogglePause();
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);
        Assert.False(Find("PausePanel").activeSelf);

        // Draining the full 100 stamina fails the level, and a later GameManager.PauseGame leaves
        // Failed untouched.
        Find<StaminaSystem>("Player").ReduceStamina(100f);
        GameManager.Instance.PauseGame();
        Assert.Equal(GameState.Failed, GameStateManager.Instance.CurrentState);
    }

    [Fact]
    public void HudCountersFollowScoreLivesAndLevel()
    {
        StartLevel();
        var game = GameManager.Instance;
        // Lives start at 3, so 3 + 2 - 1 = 4, and the score is 120.
        game.AddScore(120);
        game.GainLife(2);
        game.LoseLife();
        Assert.Equal("分数: 120", Text("ScoreText"));
        Assert.Equal("生命: 4", Text("LivesText"));

        // The switch relabels the counters at once, and 120 - 20 leaves the score at 100.
        game.SwitchLanguage(GameManager.Language.English);
        game.AddScore(-20);
        Assert.Equal("Score: 100", Text("ScoreText"));
        Assert.Equal("Lives: 4", Text("LivesText"));
        Assert.Equal("Level: 1", Text("LevelText"));

        // NextLevel reloads the level: the level becomes 2, lives return to 3 and the score of 100
        // carries over. Host.Run gives the load time to finish.
        game.NextLevel();
        Host.Run(0.1f);
        Assert.Equal("Level: 2", Text("LevelText"));
        Assert.Equal("Lives: 3", Text("LivesText"));
        Assert.Equal("Score: 100", Text("ScoreText"));

        Assert.Equal("Hold the left mouse button to dig", Text("TutorialText")); // the level-start one, not the retry one

        // From 3 lives, two losses leave 1 and return the game to a tutorial. The third loss
        // reaches 0, fails the level and shows GameOverPanel.
        game.LoseLife();
        game.LoseLife();
        Assert.Equal("Lives: 1", Text("LivesText"));
        Assert.Equal(GameState.Tutorial, GameStateManager.Instance.CurrentState);
        game.LoseLife();
        Assert.Equal("Lives: 0", Text("LivesText"));
        Assert.Equal(GameState.Failed, GameStateManager.Instance.CurrentState);
        Assert.True(Find("GameOverPanel").activeSelf);
    }

    [Fact]
    public void ResetKeepsScoreAndLevelAndANewGameClearsThem()
    {
        StartLevel();
        var game = GameManager.Instance;
        game.AddScore(50);
        game.NextLevel();
        game.LoseLife();
        // After NextLevel lives are 3, and the loss leaves 2. The reset reloads MainScene with
        // lives back at 3 while keeping level 2 and score 50.
        game.ResetCurrentLevel();
        Host.Run(0.1f);
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal(("关卡: 2", "分数: 50", "生命: 3"), (Text("LevelText"), Text("ScoreText"), Text("LivesText")));

        // Going back through the menu and clicking Start begins a new game, which clears the
        // counters to level 1, score 0 and lives 3.
        game.LoadMainMenu();
        Host.Run(0.1f);
        Click("StartButton");
        Host.Run(0.1f);
        Assert.Equal(("关卡: 1", "分数: 0", "生命: 3"), (Text("LevelText"), Text("ScoreText"), Text("LivesText")));
    }

    [Fact]
    public void WalkingIntoTheVictoryZoneWinsAndContinueGoesToTheMenu()
    {
        StartLevel();
        // The args are copied inside the listener because pooled args are reused once the call
        // returns.
        var victories = Listen(GameEvent.Victory, a => (((VictoryEventArgs)a).VictoryTrigger.name, ((VictoryEventArgs)a).TutorialId));

        // The player starts short of the zone at x=56 and walks in by holding D, so the trigger
        // fires from real movement.
        Find("Player").transform.position = new Vector3(56f, 0f, 0f);
        Hold(KeyCode.D, 1.5f);
        Assert.Equal(new[] { ("VictoryZone", "LevelStart") }, victories);
        Assert.True(Logged("Victory triggered by VictoryZone, tutorial: LevelStart"));
        Assert.Equal(GameState.Victory, GameStateManager.Instance.CurrentState);
        Assert.True(Find("VictoryPanel").activeSelf);
        Assert.Equal("鼠鼠的胜利", Text("VictoryMessage"));

        Click("ContinueButton");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.MainMenu, GameStateManager.Instance.CurrentState);
    }

    [Fact]
    public void TheVictoryZoneWinsOnceAndOnlyForThePlayer()
    {
        StartLevel();
        var victories = Listen(GameEvent.Victory, a => a);
        // The food placed inside the zone raises no event, so only the player triggers it.
        Find("Food").transform.position = new Vector3(60f, 1f, 0f);
        Host.Frame();
        Assert.Empty(victories);
        Assert.Equal(GameState.Playing, GameStateManager.Instance.CurrentState);

        var player = Find("Player").transform;
        // The player enters, leaves to x=50 and enters again, with one frame for each move; only
        // one victory is raised.
        player.position = new Vector3(60f, 0f, 0f);
        Host.Frame();
        player.position = new Vector3(50f, 0f, 0f);
        Host.Frame();
        player.position = new Vector3(60f, 0f, 0f);
        Host.Frame();
        Assert.Single(victories);
    }
}
