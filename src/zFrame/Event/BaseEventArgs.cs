/*
 * Common base for event payloads: an event id held as any enum, plus the sending GameObject, set
 * together through Config and cleared by Dispose.
 */
using System;
using UnityEngine;

namespace zFrame.Event
{
    /// <summary>
    /// 基础事件参数类
    /// </summary>
    public abstract class BaseEventArgs : IDisposable
    {
        /// <summary>
        /// 事件类型
        /// </summary>
        public System.Enum EventType { get; protected set; }
        /// <summary>
        /// 发送者
        /// </summary>
        public GameObject Sender { get; protected set; }

        public virtual void Config(System.Enum eventType, GameObject sender)
        {
            this.EventType = eventType;
            this.Sender = sender;
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        public virtual void Dispose()
        {
            // Only Sender is cleared; EventType keeps its last value.
            Sender = null;
        }
    }

}
