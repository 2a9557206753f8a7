/*
 * Carries a request to play a named animation, with an optional target object, arbitrary parameter
 * and position, tagged as GameEvent.PlayAnimation.
 */
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 动画事件参数
    /// </summary>
    public class AnimationEventArgs : BaseEventArgs
    {
        public string AnimationName { get; private set; }
        public GameObject TargetObject { get; private set; }
        public object Parameter { get; private set; }
        public Vector3 Position { get; private set; }

        /// <summary>
        /// Returns itself so a call can chain into Invoke; the Sender set by the base Config is
        /// left as it was.
        /// </summary>
        public AnimationEventArgs Config(
            string animationName,
            GameObject targetObject = null,
            object parameter = null,
            Vector3? position = null)
        {
            EventType = GameEvent.PlayAnimation;
            AnimationName = animationName;
            TargetObject = targetObject;
            Parameter = parameter;
            // An omitted position becomes Vector3.zero, so a caller cannot tell it from an
            // explicit origin.
            Position = position ?? Vector3.zero;
            return this;
        }

        public override void Dispose()
        {
            base.Dispose();
            AnimationName = null;
            TargetObject = null;
            Parameter = null;
            Position = Vector3.zero;
        }
    }
}
