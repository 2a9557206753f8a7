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
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>Which mouse button; Button only reacts to Left, the default.</summary>
        public InputButton button { get; set; } = InputButton.Left;
    }

    /// <summary>The scene's event system; the host delivers the events itself (UIEvents).</summary>
    public class EventSystem : MonoBehaviour { }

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
    /// Host side of the event system (Unity's ExecuteEvents.Execute).
    /// Each Enter/Exit/Down/Up/Click/Select/Deselect call delivers the event to every component of
    /// go that implements the handler interface, in component order, and returns whether any did.
    /// As in Unity: nothing is delivered if go is null, destroyed or not active in the hierarchy;
    /// Behaviours that are not enabled are skipped; the handler list is taken before the first call;
    /// an exception from a handler is logged (Engine.LogException) and the remaining handlers still run.
    /// Events go to go itself only (no bubbling to parents): target the object that has the handler.
    /// </summary>
    internal static class UIEvents
    {
        internal static bool Enter(GameObject go, PointerEventData data) { return Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data)); }
        internal static bool Exit(GameObject go, PointerEventData data) { return Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data)); }
        internal static bool Down(GameObject go, PointerEventData data) { return Execute<IPointerDownHandler>(go, h => h.OnPointerDown(data)); }
        internal static bool Up(GameObject go, PointerEventData data) { return Execute<IPointerUpHandler>(go, h => h.OnPointerUp(data)); }
        internal static bool Click(GameObject go, PointerEventData data) { return Execute<IPointerClickHandler>(go, h => h.OnPointerClick(data)); }
        internal static bool Select(GameObject go, BaseEventData data) { return Execute<ISelectHandler>(go, h => h.OnSelect(data)); }
        internal static bool Deselect(GameObject go, BaseEventData data) { return Execute<IDeselectHandler>(go, h => h.OnDeselect(data)); }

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
