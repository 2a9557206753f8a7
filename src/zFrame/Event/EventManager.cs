using System;
using System.Collections.Generic;

namespace zFrame.Event
{
    /// <summary>
    /// 事件管理器
    /// Listeners are keyed on the args' EventType; args objects are pooled per type and reused after
    /// each Invoke.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<Enum, List<Action<BaseEventArgs>>> _listeners = new Dictionary<Enum, List<Action<BaseEventArgs>>>();
        private static readonly Dictionary<Type, Stack<BaseEventArgs>> _pools = new Dictionary<Type, Stack<BaseEventArgs>>();

        /// <summary>
        /// Takes an args object of type T from its pool, or a new one when the pool is empty.
        /// </summary>
        public static T Allocate<T>() where T : BaseEventArgs, new()
        {
            if (_pools.TryGetValue(typeof(T), out var pool) && pool.Count > 0)
            {
                return (T)pool.Pop();
            }
            return new T();
        }

        /// <summary>
        /// Adds a listener for the event type; one already listening for it is not added again.
        /// </summary>
        public static void AddListener(Enum eventType, Action<BaseEventArgs> listener)
        {
            if (!_listeners.TryGetValue(eventType, out var list))
            {
                list = new List<Action<BaseEventArgs>>();
                _listeners[eventType] = list;
            }
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        public static void DelListener(Enum eventType, Action<BaseEventArgs> listener)
        {
            if (_listeners.TryGetValue(eventType, out var list))
            {
                list.Remove(listener);
            }
        }

        /// <summary>
        /// Calls the listeners of args.EventType in the order they were added (a snapshot, so a
        /// listener may add or remove listeners), then disposes the args and returns them to their pool.
        /// </summary>
        public static void Invoke(BaseEventArgs args)
        {
            if (_listeners.TryGetValue(args.EventType, out var list))
            {
                foreach (var listener in list.ToArray())
                {
                    listener(args);
                }
            }

            args.Dispose();
            if (!_pools.TryGetValue(args.GetType(), out var pool))
            {
                pool = new Stack<BaseEventArgs>();
                _pools[args.GetType()] = pool;
            }
            pool.Push(args);
        }
    }
}
