using StandIn;
using UnityEngine;
using Xunit;
using zFrame.Event;
using static TestGame;

/// <summary>Tutorials started on entering MainScene, by id, by GameStateManager.StartGame and by zones.</summary>
public class TutorialTests
{
    private static GameState State => GameStateManager.Instance.CurrentState;

    private static bool Shown => Find("TutorialPanel").activeSelf;

    [Fact]
    public void TheLevelStartTutorialRunsThroughItsStepsInTheCurrentLanguage()
    {
        Boot();
        Click("EnglishButton");
        var completed = Listen(GameEvent.TutorialCompleted, a => ((TutorialEventArgs)a).TutorialId);
        Click("StartButton");
        Host.Run(0.1f);
        Assert.Equal(GameState.Tutorial, State);
        Assert.Equal("Hold the left mouse button to dig", Text("TutorialText"));
        Click("TutorialContinueButton");
        Assert.Equal("Hold E near food to eat", Text("TutorialText"));
        Assert.Empty(completed);

        Click("TutorialContinueButton");
        Assert.False(Shown);
        Assert.Equal(GameState.Playing, State);
        Assert.Equal(new[] { "LevelStart" }, completed);
    }

    [Fact]
    public void TriggeringByIdReplacesARunningTutorialAndIgnoresAnUnknownId()
    {
        StartLevel();
        var completed = Listen(GameEvent.TutorialCompleted, a => ((TutorialEventArgs)a).TutorialId);
        TutorialManager.Instance.TriggerTutorial("NoSuchTutorial");
        Assert.True(Logged("Warning: TutorialManager: tutorial 'NoSuchTutorial' not found"));
        Assert.Equal(GameState.Playing, State);
        Assert.False(Shown);

        TutorialManager.Instance.TriggerTutorial(MoleScenes.TutorialById("FailRetry"));
        Click("TutorialContinueButton");
        Assert.Equal("注意躲开敌人", Text("TutorialText"));
        TutorialManager.Instance.TriggerTutorial("StaminaTip");
        Assert.Equal("体力耗尽了，记得吃东西", Text("TutorialText"));
        Assert.Equal(GameState.Tutorial, State);
        Click("TutorialContinueButton");
        Assert.Equal(new[] { "StaminaTip" }, completed);
        Assert.Equal(GameState.Playing, State);
    }

    [Fact]
    public void GameStateManagerStartGameShowsGameStartOrSkipsAllTutorials()
    {
        StartLevel();
        GameStateManager.Instance.StartGame();
        Assert.Equal(GameState.Tutorial, State);
        Assert.Equal("欢迎来到地下世界", Text("TutorialText"));

        GameStateManager.Instance.StartGame(skipTutorial: true);
        Assert.Equal(GameState.Playing, State);
        Assert.False(Shown);
        TutorialManager.Instance.TriggerTutorial("GameStart");
        GameManager.Instance.ResetCurrentLevel();
        Host.Run(0.1f);
        Assert.Equal(GameState.Playing, State);
        Assert.False(Shown);
    }

    [Fact]
    public void TheDigZoneShowsItsTutorialOnceWhenThePlayerWalksIn()
    {
        StartLevel();
        var player = Find("Player").transform;
        player.position = new Vector3(7f, 0f, 0f);
        Hold(KeyCode.D, 0.3f);
        Assert.Equal(GameState.Playing, State);
        Hold(KeyCode.D, 0.5f);
        Assert.Equal(GameState.Tutorial, State);
        Assert.Equal("这里的泥土很松软", Text("TutorialText"));
        Click("TutorialContinueButton");

        Hold(KeyCode.D, 2f); // out of the zone and back in
        Hold(KeyCode.A, 2f);
        Assert.Equal(GameState.Playing, State);
        Find("Food").transform.position = new Vector3(10f, 1f, 0f); // not the player
        Host.Frame();
        Assert.Equal(GameState.Playing, State);
    }

    [Fact]
    public void TheFoodZoneShowsItsTutorialWhenEIsPressedInside()
    {
        StartLevel();
        var player = Find("Player").transform;
        player.position = new Vector3(-2f, 0f, 0f);
        Press(KeyCode.E);
        Assert.Equal(GameState.Playing, State);

        Hold(KeyCode.A, 1f);
        Assert.Equal(GameState.Playing, State);
        Press(KeyCode.E);
        Assert.Equal(GameState.Tutorial, State);
        Assert.Equal("按 E 查看", Text("TutorialText"));
        Click("TutorialContinueButton");
        Press(KeyCode.E);
        Assert.Equal(GameState.Playing, State);
    }
}
