// Stand-in for the Unity engine: UnityEngine.EventSystems (event data, EventSystem, handler interfaces, EventTrigger) and the host's UI event delivery (UIEvents).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        /// <summary>
        /// The event system's selected object. With no EventSystem (null was passed) this is the
        /// host's own selection, see UIEvents.SetSelected.
        /// </summary>
        public GameObject selectedObject
        {
            get { return UIEvents.GetSelected(m_EventSystem); }
            set { UIEvents.SetSelected(m_EventSystem, value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>Screen position of the pointer, in pixels.</summary>
        public Vector2 position { get; set; }
        /// <summary>Which mouse button; Button only reacts to Left, the default.</summary>
        public InputButton button { get; set; } = InputButton.Left;
        /// <summary>Object the pointer is over (set by the host).</summary>
        public GameObject pointerEnter { get; set; }
        /// <summary>Object that received the pointer down (set by the host).</summary>
        public GameObject pointerPress { get; set; }
    }

    /// <summary>
    /// Scene component that owns the UI selection. current is the first live, active and enabled
    /// EventSystem (creation order), or null when there is none.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        internal GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get
            {
                foreach (var es in Engine.Live<EventSystem>())
                    if (es.isActiveAndEnabled) return es;
                return null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected != null ? m_CurrentSelected : null; }
        }

        /// <summary>
        /// Like Unity: does nothing if go is already selected; otherwise sends OnDeselect to the
        /// previously selected object, then selects go and sends it OnSelect (go may be null).
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            UIEvents.SetSelected(this, selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            UIEvents.SetSelected(this, selected, pointer ?? new BaseEventData(this));
        }
    }

    /// <summary>Unity's order (the numeric values are what a serialized eventID holds).</summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16,
    }

    /// <summary>
    /// Receives pointer and selection events for its GameObject and invokes the callback of every
    /// entry whose eventID matches, in list order. Only the pointer enter/exit/down/up/click and
    /// select/deselect events are delivered here.
    /// </summary>
    public class EventTrigger : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField]
        private List<Entry> m_Delegates;

        /// <summary>Never null: created empty on first use.</summary>
        public List<Entry> triggers
        {
            get
            {
                if (m_Delegates == null) m_Delegates = new List<Entry>();
                return m_Delegates;
            }
            set { m_Delegates = value; }
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            var list = triggers;
            // As Unity: the count is read once, so entries appended by a callback wait for the next event.
            for (int i = 0, imax = list.Count; i < imax && i < list.Count; ++i)
            {
                var ent = list[i];
                if (ent != null && ent.eventID == id && ent.callback != null)
                    ent.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
    }

    /// <summary>
    /// Host side of the event system (Unity's ExecuteEvents.Execute plus the selection bookkeeping).
    /// Each Enter/Exit/Down/Up/Click/Select/Deselect call delivers the event to every component of
    /// go that implements the handler interface, in component order, and returns whether any did.
    /// As in Unity: nothing is delivered if go is null, destroyed or not active in the hierarchy;
    /// Behaviours that are not enabled are skipped; the handler list is taken before the first call;
    /// an exception from a handler is logged (Engine.LogException) and the remaining handlers still run.
    /// Events go to go itself only (no bubbling to parents): target the object that has the handler.
    /// </summary>
    internal static class UIEvents
    {
        // Selection used when there is no EventSystem in the scene.
        private static GameObject s_FallbackSelected;

        internal static bool Enter(GameObject go, PointerEventData data) { return Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data)); }
        internal static bool Exit(GameObject go, PointerEventData data) { return Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data)); }
        internal static bool Down(GameObject go, PointerEventData data) { return Execute<IPointerDownHandler>(go, h => h.OnPointerDown(data)); }
        internal static bool Up(GameObject go, PointerEventData data) { return Execute<IPointerUpHandler>(go, h => h.OnPointerUp(data)); }
        internal static bool Click(GameObject go, PointerEventData data) { return Execute<IPointerClickHandler>(go, h => h.OnPointerClick(data)); }
        internal static bool Select(GameObject go, BaseEventData data) { return Execute<ISelectHandler>(go, h => h.OnSelect(data)); }
        internal static bool Deselect(GameObject go, BaseEventData data) { return Execute<IDeselectHandler>(go, h => h.OnDeselect(data)); }

        /// <summary>
        /// Selects go through EventSystem.current (or the fallback selection when there is none):
        /// if go is already selected nothing happens; otherwise the previous selection (if still
        /// alive) gets OnDeselect, then go becomes selected and gets OnSelect. null just deselects.
        /// Use this rather than Select/Deselect when the host wants Unity's click-to-select.
        /// </summary>
        internal static void SetSelected(GameObject go, BaseEventData data)
        {
            SetSelected(EventSystem.current, go, data);
        }

        /// <summary>Currently selected object (EventSystem.current's, or the fallback), or null.</summary>
        internal static GameObject Selected { get { return GetSelected(EventSystem.current); } }

        /// <summary>Forgets the fallback selection (e.g. when the host starts a fresh world).</summary>
        internal static void ResetSelection() { s_FallbackSelected = null; }

        /// <summary>
        /// Whether the pointer can reach go: it is alive and active in the hierarchy, and no enabled
        /// CanvasGroup on it or its parents (up to one with ignoreParentGroups) has blocksRaycasts
        /// false. The host can use this to skip hidden prompts when picking a hover/click target.
        /// </summary>
        internal static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g == null || !g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        internal static GameObject GetSelected(EventSystem es)
        {
            GameObject sel = es != null ? es.m_CurrentSelected : s_FallbackSelected;
            return sel != null ? sel : null;   // a destroyed object reads as null
        }

        internal static void SetSelected(EventSystem es, GameObject go, BaseEventData data)
        {
            GameObject prev = es != null ? es.m_CurrentSelected : s_FallbackSelected;
            if (ReferenceEquals(prev, go) || (prev == null && go == null))
            {
                // Same object (or still nothing): Unity does not resend OnSelect.
                if (prev == null) Store(es, null);
                return;
            }
            if (prev != null) Deselect(prev, data);
            Store(es, go);
            if (go != null) Select(go, data);
        }

        private static void Store(EventSystem es, GameObject go)
        {
            if (es != null) es.m_CurrentSelected = go;
            else s_FallbackSelected = go;
        }

        private static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            var handlers = new List<T>();
            foreach (var c in go.GetComponents<Component>())
            {
                var h = c as T;
                if (h == null || c == null) continue;
                var b = c as Behaviour;
                if (!ReferenceEquals(b, null) && !b.isActiveAndEnabled) continue;
                handlers.Add(h);
            }
            foreach (var h in handlers)
            {
                // As Unity: a handler's exception is logged and the other handlers still run.
                try { call(h); }
                catch (Exception e) { Engine.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }
}
