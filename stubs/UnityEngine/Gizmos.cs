// Stand-in for the Unity engine: Gizmos (editor-only drawing, which does nothing here) and the GUIStyle / GUIStyleState settings objects.
namespace UnityEngine
{
    /// <summary>
    /// Scene-view debug drawing. It is editor-only, so every Draw call does nothing; color is
    /// kept so scripts can read back what they set.
    /// </summary>
    public static class Gizmos
    {
        private static Color s_Color = Color.white;

        public static Color color
        {
            get { return s_Color; }
            set { s_Color = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Text style settings for immediate-mode GUI. Only holds values.</summary>
    public class GUIStyle
    {
        private GUIStyleState m_Normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyleState normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public int fontSize { get; set; }
    }

    /// <summary>Per-state part of a GUIStyle.</summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
