// Stand-in for the Unity engine: uGUI components (UnityEngine.UI: Graphic, Image, Text, Selectable, Button, Slider) and UnityEngine.Canvas / CanvasGroup. Nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Root of a UI hierarchy. Holds nothing here: no rendering.</summary>
    public sealed class Canvas : Behaviour { }

    /// <summary>
    /// Groups alpha and interaction for a UI subtree. Selectables below a group with
    /// interactable false are not interactable.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        /// <summary>Opacity, kept within 0..1.</summary>
        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of everything drawn in the UI. Only the colour is kept.</summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>The object's RectTransform (null if it was not created as a UI object).</summary>
        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private float m_FillAmount = 1f;

        /// <summary>Filled portion, clamped into 0..1 (default 1).</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        /// <summary>As Unity: null is stored as "".</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    /// <summary>Base of the interactive controls.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>
        /// interactable, and no enabled CanvasGroup on this object or its parents has interactable false.
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g != null && g.enabled && !g.interactable) return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        /// <summary>Never null.</summary>
        public ButtonClickedEvent onClick
        {
            get
            {
                if (m_OnClick == null) m_OnClick = new ButtonClickedEvent();
                return m_OnClick;
            }
            set { m_OnClick = value; }
        }

        /// <summary>
        /// Invokes onClick for a left click while the button is active and enabled and
        /// interactable (CanvasGroups included).
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!isActiveAndEnabled || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value = 0f;

        /// <summary>Changing a bound re-clamps value.</summary>
        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; m_Value = Clamp(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; m_Value = Clamp(m_Value); }
        }

        /// <summary>Kept within [minValue, maxValue].</summary>
        public float value
        {
            get { return m_Value; }
            set { m_Value = Clamp(value); }
        }

        // Mathf.Clamp's rule: below min gives min, else above max gives max.
        private float Clamp(float v)
        {
            if (v < m_MinValue) return m_MinValue;
            if (v > m_MaxValue) return m_MaxValue;
            return v;
        }
    }
}
