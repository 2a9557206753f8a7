/*
 * Payload for a failed attempt, carrying the consecutive failure count and remaining lives under
 * GameEvent.FailRetry.
 */
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 失败重试事件参数
    /// </summary>
    public class FailRetryEventArgs : BaseEventArgs
    {
        /// <summary>
        /// 连续失败次数
        /// </summary>
        public int ConsecutiveFails { get; private set; }
        
        /// <summary>
        /// 剩余生命值
        /// </summary>
        public int RemainingLives { get; private set; }
        
        /// <summary>
        /// Stores the values as given, with no range checks, and returns itself for chaining into
        /// Invoke.
        /// </summary>
        public FailRetryEventArgs Config(int consecutiveFails, int remainingLives)
        {
            EventType = GameEvent.FailRetry;
            ConsecutiveFails = consecutiveFails;
            RemainingLives = remainingLives;
            return this;
        }
        
        public override void Dispose()
        {
            // Both counts return to zero.
            base.Dispose();
            ConsecutiveFails = 0;
            RemainingLives = 0;
        }
    }
}
