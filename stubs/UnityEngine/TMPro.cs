// Stand-in for the Unity engine: TextMeshPro text components (namespace TMPro) holding only their text.
namespace TMPro
{
    /// <summary>Base of the TextMeshPro text components. Only the string is kept.</summary>
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [UnityEngine.SerializeField] protected string m_text = string.Empty;

        /// <summary>The displayed string, stored as given.</summary>
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    /// <summary>TextMeshPro text on a UI Canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }
}
