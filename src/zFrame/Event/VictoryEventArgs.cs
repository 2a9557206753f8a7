/*
 * Payload for a win, tagged GameEvent.Victory, carrying the GameObject that triggered it and a
 * tutorial id.
 */
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 胜利事件参数
    /// </summary>
    public class VictoryEventArgs : BaseEventArgs
    {
        public GameObject VictoryTrigger { get; private set; }
        public string TutorialId { get; private set; }

        /// <summary>
        /// Sets both fields and returns itself so the call can chain into Invoke.
        /// </summary>
        public VictoryEventArgs Config(GameObject trigger, string tutorialId)
        {
            EventType = GameEvent.Victory;
            VictoryTrigger = trigger;
            TutorialId = tutorialId;
            return this;
        }

        public override void Dispose()
        {
            base.Dispose();
            VictoryTrigger = null;
            TutorialId = null;
        }
    }
}
