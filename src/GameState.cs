/// <summary>
/// 游戏状态
/// </summary>
public enum GameState
{
    /// <summary>
    /// Values follow declaration order; MainMenu is 0 and so is the default for an unset field.
    /// </summary>
    MainMenu,
    Playing,
    Tutorial,
    Paused,
    Failed,
    Victory
}
