// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUIContent, GUISkin):
// styles and colours are set and read back, text sizes are measured; Label draws nothing.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        // Used for measuring when neither the style nor its font sets a size.
        const int DefaultFontSize = 13;

        public Font font;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        // Width from a fixed advance of 0.6 em per character (1 em for wide characters), 1.2 em per line.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content != null ? content.text ?? "" : "";
            int size = fontSize > 0 ? fontSize : (font != null && font.fontSize > 0 ? font.fontSize : DefaultFontSize);
            float widest = 0f, line = 0f;
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\n') { lines++; widest = Mathf.Max(widest, line); line = 0f; continue; }
                line += (c > 0x2E7F ? 1f : 0.6f) * size;
            }
            widest = Mathf.Max(widest, line);
            return new Vector2(Mathf.Ceil(widest), lines * Mathf.Ceil(size * 1.2f));
        }
    }

    public sealed class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get { if (s_Skin == null) s_Skin = new GUISkin(); return s_Skin; }
            set { s_Skin = value; }
        }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }

        internal static void ResetAll() { s_Skin = null; color = Color.white; }
    }
}
