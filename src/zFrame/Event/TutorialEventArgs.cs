/*
 * Payload for tutorial progress, naming the tutorial plus a step index and step count.
 */
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 教程事件参数
    /// </summary>
    public class TutorialEventArgs : BaseEventArgs
    {
        public string TutorialId { get; private set; }
        public int StepIndex { get; private set; }
        public int TotalSteps { get; private set; }

        /// <summary>
        /// Omitted step values default to index -1 and count 0, the same values Dispose restores; a
        /// fresh instance reads StepIndex 0 until Config runs.
        /// </summary>
        public TutorialEventArgs Config(string tutorialId, int stepIndex = -1, int totalSteps = 0)
        {
            EventType = GameEvent.TutorialCompleted;
            TutorialId = tutorialId;
            StepIndex = stepIndex;
            TotalSteps = totalSteps;
            return this;
        }

        public override void Dispose()
        {
            base.Dispose();
            TutorialId = null;
            StepIndex = -1;
            TotalSteps = 0;
        }
    }
}
