// Stand-in for the Unity engine: Animator with parameters, the current state, look-at IK settings and host-given animation event timelines.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// There is no controller or clip data: parameters are stored as set, Play remembers the state,
    /// and animation events the host attaches to a state or trigger name fire on a timeline driven
    /// by scaled time.
    /// </summary>
    public class Animator : Behaviour
    {
        public bool isHuman { get; internal set; }

        // ---- parameters ----

        enum ParamKind { Float, Int, Bool, Trigger }

        struct Param
        {
            public ParamKind Kind;
            public float F;
            public int I;
            public bool B;
        }

        readonly Dictionary<int, Param> _params = new Dictionary<int, Param>();

        /// <summary>FNV-1a over the string's UTF-16 code units.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                if (name != null)
                    foreach (char c in name)
                    {
                        h ^= (byte)c;
                        h *= 16777619;
                        h ^= (byte)(c >> 8);
                        h *= 16777619;
                    }
                return (int)h;
            }
        }

        Param Get(int id) => _params.TryGetValue(id, out Param p) ? p : default;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _params[id] = new Param { Kind = ParamKind.Float, F = value };
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) { Param p = Get(id); return p.Kind == ParamKind.Int ? p.I : p.F; }

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => _params[id] = new Param { Kind = ParamKind.Int, I = value };
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) { Param p = Get(id); return p.Kind == ParamKind.Float ? (int)p.F : p.I; }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _params[id] = new Param { Kind = ParamKind.Bool, B = value };
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get(id).B;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            // A trigger with host-given events starts its timeline and is consumed by it.
            if (_events.TryGetValue(id, out ClipEvents ev))
            {
                _params[id] = new Param { Kind = ParamKind.Trigger, B = false };
                StartTimeline(ev.Name, ev);
                return;
            }
            _params[id] = new Param { Kind = ParamKind.Trigger, B = true };
        }

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _params[id] = new Param { Kind = ParamKind.Trigger, B = false };

        // ---- states ----

        /// <summary>The state last started by Play, or the trigger name whose events are running.</summary>
        internal string CurrentState;

        /// <summary>
        /// Like Unity, the default normalizedTime (negative infinity) does not restart a state that is
        /// already the current one; any explicit time restarts it from its beginning.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime) && CurrentState == stateName && CurrentState != null)
                return;
            _events.TryGetValue(StringToHash(stateName), out ClipEvents ev);
            StartTimeline(stateName, ev);
        }

        // ---- look-at IK (remembered for the host and tests) ----

        internal Vector3 LookAtPosition;
        internal float LookAtWeight, LookAtBodyWeight, LookAtHeadWeight = 1f, LookAtEyesWeight, LookAtClampWeight = 0.5f;

        public void SetLookAtPosition(Vector3 lookAtPosition) => LookAtPosition = lookAtPosition;

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
        {
            LookAtWeight = weight;
            LookAtBodyWeight = bodyWeight;
            LookAtHeadWeight = headWeight;
            LookAtEyesWeight = eyesWeight;
            LookAtClampWeight = clampWeight;
        }

        // ---- host-given animation events ----

        sealed class ClipEvents
        {
            public string Name;
            public readonly List<(float time, string method)> List = new List<(float, string)>();
        }

        sealed class Timeline
        {
            public ClipEvents Events;
            public float Time;
            public int Next;
        }

        readonly Dictionary<int, ClipEvents> _events = new Dictionary<int, ClipEvents>();
        Timeline _timeline;

        /// <summary>Host side: an animation event at `time` seconds into the named state's (or trigger's) clip.</summary>
        internal void AddClipEvent(string stateOrTrigger, float time, string methodName)
        {
            int id = StringToHash(stateOrTrigger);
            if (!_events.TryGetValue(id, out ClipEvents ev))
                _events[id] = ev = new ClipEvents { Name = stateOrTrigger };
            int i = ev.List.Count;
            while (i > 0 && ev.List[i - 1].time > time) i--;   // keep sorted, equal times in insertion order
            ev.List.Insert(i, (time, methodName));
        }

        void StartTimeline(string name, ClipEvents ev)
        {
            CurrentState = name;
            _timeline = ev != null ? new Timeline { Events = ev } : null;
        }

        internal override void EngineFrame(float dt, float unscaledDt)
        {
            if (!enabled) return;
            Timeline tl = _timeline;
            if (tl != null)
            {
                tl.Time += dt;
                while (tl == _timeline && tl.Next < tl.Events.List.Count && tl.Events.List[tl.Next].time <= tl.Time)
                {
                    string method = tl.Events.List[tl.Next].method;
                    tl.Next++;
                    Engine.SendToScripts(gameObject, method);
                    if (this == null || !gameObject.activeInHierarchy || !enabled) break;
                }
                if (tl == _timeline && tl.Next >= tl.Events.List.Count) _timeline = null;
            }
            if (this == null) return;
            Engine.SendToScripts(gameObject, "OnAnimatorIK", 0);
        }
    }
}
