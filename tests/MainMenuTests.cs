using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestGame;

public class MainMenuTests
{
    [Fact]
    public void StartButtonLoadsTheLevelWithFreshCounters()
    {
        Boot();
        Assert.Equal(GameState.MainMenu, GameStateManager.Instance.CurrentState);
        Click("StartButton");
        Host.Frame();
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal("关卡: 1", Text("LevelText"));
        Assert.Equal("分数: 0", Text("ScoreText"));
        Assert.Equal("生命: 3", Text("LivesText"));
        Assert.True(Logged("Game started"));
    }
}
