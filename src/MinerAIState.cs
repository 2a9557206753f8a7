/// <summary>
/// 矿工AI状态
/// </summary>
public enum MinerAIState
{
    /// <summary>
    /// Idle is 0 and therefore the default; the other members follow declaration order.
    /// </summary>
    Idle,
    Scanning,
    Launching,
    Retrieving,
    Attacking
}
