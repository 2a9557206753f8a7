// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates, UnityEvent and UnityEvent<T0> with runtime listeners).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Base of all UnityEvents. Only runtime listeners (AddListener) exist here: nothing is ever set
    /// up in an inspector, so GetPersistentEventCount is always 0.
    /// The listener list is copy-on-write: every change stores a new array and never mutates the
    /// old one. Invoke therefore always calls a snapshot, and a memberwise copy of an event can be
    /// cleared (RemoveAllListeners) without touching the original's listeners.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private Delegate[] m_Calls = Array.Empty<Delegate>();

        public int GetPersistentEventCount() { return 0; }

        /// <summary>Removes every runtime listener.</summary>
        public void RemoveAllListeners() { m_Calls = Array.Empty<Delegate>(); }

        private protected void AddCall(Delegate call)
        {
            if (call == null) throw new ArgumentNullException("call");
            var calls = m_Calls ?? Array.Empty<Delegate>();
            var next = new Delegate[calls.Length + 1];
            Array.Copy(calls, next, calls.Length);
            next[calls.Length] = call;
            m_Calls = next;
        }

        /// <summary>
        /// Removes every listener with the same target and method, as Unity does. Removing one that
        /// was never added does nothing.
        /// </summary>
        private protected void RemoveCall(Delegate call)
        {
            var calls = m_Calls;
            if (call == null || calls == null || calls.Length == 0) return;
            int keep = 0;
            foreach (var c in calls) if (!c.Equals(call)) keep++;
            if (keep == calls.Length) return;
            var next = new Delegate[keep];
            int i = 0;
            foreach (var c in calls) if (!c.Equals(call)) next[i++] = c;
            m_Calls = next;
        }

        /// <summary>Listeners at this moment, in the order added. Never modified afterwards.</summary>
        private protected Delegate[] Snapshot() { return m_Calls ?? Array.Empty<Delegate>(); }

        /// <summary>
        /// Unity skips a listener whose target is a destroyed engine object (a method of a
        /// destroyed MonoBehaviour); lambdas and plain objects are always called.
        /// </summary>
        private protected static bool AllowInvoke(Delegate call)
        {
            var unityObj = call.Target as UnityEngine.Object;
            if (ReferenceEquals(unityObj, null)) return true;
            return unityObj != null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        /// <summary>
        /// Calls the listeners present when Invoke starts, in the order added. Listeners added or
        /// removed by a listener take effect from the next Invoke. A listener that is a method of a
        /// destroyed engine object is skipped. An exception from a listener propagates and the
        /// remaining listeners are not called.
        /// </summary>
        public void Invoke()
        {
            foreach (var call in Snapshot()) if (AllowInvoke(call)) ((UnityAction)call)();
        }
    }

    /// <summary>Non-abstract, since the scripts construct UnityEvent&lt;string&gt; directly.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        /// <summary>Same rules as UnityEvent.Invoke.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (var call in Snapshot()) if (AllowInvoke(call)) ((UnityAction<T0>)call)(arg0);
        }
    }
}
