// Stand-in for the Unity engine: objects, components, transforms, the script lifecycle, coroutines, time, input,
// scenes, player prefs, the console and the attributes the scripts use. No rendering; the host side is in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in memory. Every GameObject registers with Engine, which
    /// drives each frame in this order: Start for scripts not yet started, trigger updates, Update,
    /// coroutine steps, due Invoke calls, each engine component's EngineFrame, and last the
    /// destroys that are due. Destroy only queues an object, and once it is destroyed the object
    /// compares equal to null. While a scene is built or a hierarchy is cloned, Awake is held back
    /// and then given to the active objects in one pass. A scene load removes every root object not
    /// kept with DontDestroyOnLoad before sceneLoaded is raised.
    /// </summary>
    public class Object
    {
        private string _name = "";
        internal bool destroyed;
        internal bool pendingDestroy;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";

        /// <summary>Unity's null: a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Uses the type's short name, so a GameObject prints as "Cube (GameObject)", whereas Unity
        /// prints the namespace-qualified type, "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => InstantiateCore(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => InstantiateCore(original, position, rotation);

        private static T InstantiateCore<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Engine.CloneHierarchy(go, position, rotation, out _);
            if (original is Component c)
            {
                Engine.CloneHierarchy(c.gameObject, position, rotation, out var map);
                return (T)map[c];
            }
            var copy = original.CloneForInstantiate();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        /// <summary>Copies an asset object; assets holding arrays override this to copy them.</summary>
        protected internal virtual Object CloneForInstantiate()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.pendingDestroy = false;
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable is sent to the new instance, unlike Unity, which calls both.
            // The name is also set to the type's name, where Unity leaves it empty.
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Engine.InitSerializedFields(so);
            so.name = typeof(T).Name;
            return so;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroyOnLoad;
        internal bool isAsset;

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            Engine.Register(this);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Engine.InitSerializedFields(c);
            if (!isAsset && !Engine.deferAwake && activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (!isAsset && wasActive != activeInHierarchy) Engine.ActivationChanged(this, activeInHierarchy);
        }

        /// <summary>
        /// Compares only each live object's own name, unlike Unity, which follows a name containing
        /// '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.LiveObjects().FirstOrDefault(g => g.name == name);

        /// <summary>
        /// A tag that no live object carries gives null and never throws, whereas Unity throws a
        /// UnityException for a tag that is not defined in its tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.LiveObjects().FirstOrDefault(g => g.tag == tag);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Every primitive type gets the same cube mesh and a BoxCollider. Unity builds each
            // primitive's own mesh and gives spheres a SphereCollider, capsules and cylinders a
            // CapsuleCollider, and planes and quads a MeshCollider.
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateCubeMesh();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        internal override string GetName() => _gameObject != null ? _gameObject.name : base.GetName();
        internal override void SetName(string value) { if (_gameObject != null) _gameObject.name = value; else base.SetName(value); }

        internal void Attach(GameObject go) => _gameObject = go;

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        /// <summary>Per-frame work of an engine component, after the scripts' Update and coroutines.</summary>
        internal virtual void EngineFrame(float deltaTime, float unscaledDeltaTime) { }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && !destroyed && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => _enabled && awoken && gameObject.activeInHierarchy;

        internal bool enabledRaw { set => _enabled = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this && c.stack.Contains(routine))) co.done = true;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal int lastStepFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Add(routine);
        }

        internal bool Ready()
        {
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case WaitUntil w: return w.predicate();
                case Coroutine c: return c.done;
                default: return lastStepFrame != Time.frameCount;
            }
        }

        /// <summary>Runs the routine up to its next yield, entering nested routines at once.</summary>
        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            waitingFor = null;
            while (!done && stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.LogException(e); done = true; return; }
                if (!more) { stack.RemoveAt(stack.Count - 1); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Add(nested); continue;
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; waitingFor = w; return;
                    case WaitUntil u: if (u.predicate()) continue; waitingFor = u; return;
                    case Coroutine c: if (c.done) continue; waitingFor = c; return;
                    default: return;
                }
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class Transform : Component
    {
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == _parent) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = newParent;
            _parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (!gameObject.isAsset && wasActive != gameObject.activeInHierarchy)
                Engine.ActivationChanged(gameObject, gameObject.activeInHierarchy);
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        /// <summary>
        /// Matches only the names of direct children, unlike Unity, where a name containing '/' is
        /// a path to a deeper descendant.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return default;
            var own = gameObject.components.FirstOrDefault(c => !c.destroyed && c is T);
            if (own != null) return (T)(object)own;
            foreach (var child in children)
            {
                var found = child.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
    }

    /// <summary>
    /// Empty body, with none of the anchors, pivot, sizeDelta or rect of Unity's RectTransform. It
    /// only marks objects created with it, and CloneObject keeps it on their clones.
    /// </summary>
    public class RectTransform : Transform
    {
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Stays at 1920 by 1080 unless changed through the internal setters, whereas Unity reports
        /// the real window or display size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => pressed.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => released.Contains(KeyCode.Mouse0 + button);

        internal static void EndFrame()
        {
            pressed.Clear();
            released.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    /// <summary>Kept in a small text file, one "key\ttype\tvalue" line each; the path is a host setting.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        internal static string Path { get; set; } = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "playerprefs.prefs";

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(Path))
                {
                    foreach (var line in File.ReadAllLines(Path))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                }
                return _values;
            }
        }

        internal static void Reload() => _values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;

        /// <summary>
        /// The file is written only when Save is called. Unity also writes preferences to disk when
        /// the application quits, which neither Application.Quit nor Engine.Shutdown does here.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(Path, Values.Select(kv => kv.Key + "\t" + kv.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print("", message);
        public static void Log(object message, Object context) => Engine.Print("", message);
        public static void LogWarning(object message) => Engine.Print("Warning: ", message);
        public static void LogWarning(object message, Object context) => Engine.Print("Warning: ", message);
        public static void LogError(object message) => Engine.Print("Error: ", message);
        public static void LogError(object message, Object context) => Engine.Print("Error: ", message);
        /// <summary>
        /// The Draw methods have empty bodies and draw nothing, unlike Unity, which shows the lines
        /// in the Scene view and, with gizmos on, in the Game view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// Header, Tooltip, Range and TextArea ignore their arguments. In Unity they only shape the
    /// Inspector, and Range does not clamp values set from code there either.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    /// <summary>The engine's bookkeeping: live objects, the lifecycle, coroutines, destroys and scene loads.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool deferAwake;
        internal static bool quitRequested;
        internal static Action<string> output = Console.WriteLine;
        internal static readonly List<string> logs = new List<string>();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<GameObject> LiveObjects() =>
            objects.Where(g => !g.destroyed && !g.isAsset && g.activeInHierarchy).ToList();

        internal static IEnumerable<T> Live<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in LiveObjects())
            {
                if (go is T t) result.Add(t);
                foreach (var c in go.components) if (!c.destroyed && c is T ct) result.Add(ct);
            }
            return result;
        }

        internal static void Print(string prefix, object message)
        {
            string line = $"[{Time.time,8:F2}] {prefix}{message}";
            logs.Add(line);
            output?.Invoke(line);
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            Print("Exception: ", e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        private static MethodInfo Method(Type type, string name, int arity)
        {
            var key = (type, name + "/" + arity);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == arity);
                }
                methods[key] = m;
            }
            return m;
        }

        /// <summary>Calls a message method on a script if it has one, logging an exception like Unity's console.</summary>
        internal static object Call(Component target, string method, params object[] args)
        {
            var m = Method(target.GetType(), method, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (Exception e) { LogException(e); return null; }
        }

        internal static void SendToScripts(GameObject go, string method, params object[] args)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed) Call(mb, method, args);
            }
        }

        internal static void Awaken(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            if (c is MonoBehaviour mb)
            {
                Call(mb, "Awake");
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
            }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            foreach (var go in Hierarchy(root).ToList())
            {
                if (go != root && !go.activeSelf) continue;
                foreach (var c in go.components.ToList())
                {
                    if (nowActive)
                    {
                        if (!c.awoken) { if (!deferAwake) Awaken(c); }
                        else if (c is MonoBehaviour mb && mb.enabled) Call(mb, "OnEnable");
                    }
                    else if (c.awoken && c is MonoBehaviour mb)
                    {
                        if (mb.enabled) Call(mb, "OnDisable");
                        foreach (var co in coroutines.Where(x => x.owner == mb)) co.done = true;
                    }
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            obj.pendingDestroy = true;
            destroys.Add((obj, Time.time + t));
        }

        /// <summary>Removes an object now: OnDisable, then OnDestroy for every script that woke.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToList()) DestroyComponent(c, active);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) return;
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c.awoken && c is MonoBehaviour mb)
            {
                if (active && mb.enabled) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
            }
            foreach (var co in coroutines.Where(x => x.owner == c)) co.done = true;
            c.destroyed = true;
        }

        internal static void ProcessDestroys()
        {
            var due = destroys.Where(d => d.at <= Time.time).ToList();
            destroys.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void RunFrame()
        {
            foreach (var mb in Live<MonoBehaviour>())
            {
                if (!mb.started && mb.awoken && mb.enabled && !mb.destroyed && !mb.pendingDestroy && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            Physics.UpdateTriggers();
            // Only Start and Update are sent to scripts. FixedUpdate and LateUpdate are never
            // called, unlike Unity, which calls them on fixed physics steps and after every
            // Update.
            foreach (var mb in Live<MonoBehaviour>())
            {
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "Update");
            }
            foreach (var co in coroutines.ToList())
            {
                if (!co.done && co.owner.gameObject.activeInHierarchy && co.Ready()) co.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (inv.owner != null) Call(inv.owner, inv.method);
            }
            foreach (var c in Live<Component>())
            {
                if (!c.destroyed) c.EngineFrame(Time.deltaTime, Time.unscaledDeltaTime);
            }
            ProcessDestroys();
        }

        /// <summary>As Unity's serializer does: serialized arrays, lists, strings and serializable classes are never null.</summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            if (depth > 4 || target.GetType().Assembly == typeof(Engine).Assembly) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                object value = NewSerializedValue(f.FieldType);
                if (value == null) continue;
                f.SetValue(target, value);
                if (!(value is string) && !(value is IEnumerable)) InitSerializedFields(value, depth + 1);
            }
        }

        private static object NewSerializedValue(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(t);
            return null;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
            }
        }

        /// <summary>Clones a hierarchy as Instantiate does: references inside it point to the clones.</summary>
        internal static GameObject CloneHierarchy(GameObject original, Vector3? position, Quaternion? rotation, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            bool defer = deferAwake;
            deferAwake = true;
            GameObject root;
            try
            {
                root = CloneObject(original, null, map);
                root.name = original.name + "(Clone)";
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
                }
            }
            finally { deferAwake = defer; }
            if (!defer && root.activeInHierarchy)
            {
                foreach (var go in Hierarchy(root).ToList())
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (var c in go.components.ToList()) Awaken(c);
                }
            }
            return root;
        }

        private static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.tag = original.tag;
            clone.layer = original.layer;
            clone.activeSelfValue = original.activeSelf;
            map[original] = clone;
            map[original.transform] = clone.transform;
            if (parent != null) clone.transform.SetParent(parent, false);
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (var c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(clone);
                clone.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in original.transform.children) CloneObject(child.gameObject, clone.transform, map);
            return clone;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            bool engineType = src.GetType().Assembly == typeof(Engine).Assembly;
            IEnumerable<FieldInfo> fields;
            if (engineType)
            {
                var list = new List<FieldInfo>();
                for (var t = src.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                fields = list;
            }
            else
            {
                fields = SerializedFields(src.GetType());
            }
            foreach (var f in fields)
            {
                if (f.IsInitOnly && !engineType) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, engineType));
            }
            if (!engineType && src is Behaviour b) ((Behaviour)dst).enabledRaw = b.enabled;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool shallowCollections)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Events.UnityEventBase _: return Activator.CreateInstance(value.GetType(), true);
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, shallowCollections), i);
                    return arr;
            }
            Type t = value.GetType();
            if (t.IsValueType) return value;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, shallowCollections));
                return list;
            }
            if (shallowCollections)
            {
                if (value is ICollection && t.GetConstructor(new[] { t }) != null) return Activator.CreateInstance(t, value);
                return value;
            }
            if (t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null && !(value is Delegate))
            {
                var copy = Activator.CreateInstance(t);
                foreach (var f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map, false));
                return copy;
            }
            return null;
        }

        /// <summary>Ends every object, coroutine and pending call, as closing the player does.</summary>
        internal static void Shutdown()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => buildIndex >= 0;
    }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> buildScenes = new List<(string, Action)>();
        internal static Scene active = new Scene { name = "", buildIndex = -1 };
        internal static int pendingLoad = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            int index = buildScenes.FindIndex(s => s.name == sceneName);
            if (index < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            else pendingLoad = index;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildScenes.Count) Debug.LogError($"Cannot load scene: Invalid scene index {sceneBuildIndex}");
            else pendingLoad = sceneBuildIndex;
        }

        /// <summary>Replaces every object not kept with DontDestroyOnLoad by the scene's own, then raises sceneLoaded.</summary>
        internal static void LoadNow(int index)
        {
            pendingLoad = -1;
            foreach (var go in Engine.objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad && !g.isAsset).ToList())
                Engine.DestroyNow(go);
            active = new Scene { name = buildScenes[index].name, buildIndex = index };
            int first = Engine.objects.Count;
            Engine.deferAwake = true;
            try { buildScenes[index].build(); }
            finally { Engine.deferAwake = false; }
            foreach (var go in Engine.objects.Skip(first).ToList())
            {
                if (go.isAsset || go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList()) Engine.Awaken(c);
            }
            try { sceneLoaded?.Invoke(active, LoadSceneMode.Single); }
            catch (Exception e) { Engine.LogException(e); }
        }

        internal static void ClearListeners() => sceneLoaded = null;
    }
}
