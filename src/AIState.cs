/// <summary>
/// AI状态
/// </summary>
public enum AIState
{
    /// <summary>
    /// Idle is 0, so an unset AIState field starts as Idle.
    /// </summary>
    Idle,
    Attack,
    Tracking
}
