// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUIContent, GUISkin):
// styles and colours are set and read back, sizes are measured from the text; drawing calls draw nothing.
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        // Used for measuring when no font size is set.
        const int DefaultFontSize = 13;

        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle = FontStyle.Normal;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool wordWrap;
        public bool richText;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            normal.textColor = other.normal.textColor; normal.background = other.normal.background;
        }

        float LineHeight
        {
            get
            {
                int size = fontSize > 0 ? fontSize : (font != null && font.fontSize > 0 ? font.fontSize : DefaultFontSize);
                return Mathf.Ceil(size * 1.2f);
            }
        }

        // Width from a fixed advance of 0.6 em per character (1 em for wide characters), one line per '\n'.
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
            return new Vector2(Mathf.Ceil(widest), lines * LineHeight);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            Vector2 s = CalcSize(content);
            if (!wordWrap || width <= 0f || s.x <= width) return s.y;
            return Mathf.Ceil(s.x / width) * s.y;
        }
    }

    public sealed class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle window = new GUIStyle { name = "window" };
    }

    public static class GUI
    {
        static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static bool changed { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            get { if (s_Skin == null) s_Skin = new GUISkin(); return s_Skin; }
            set { s_Skin = value; }
        }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }

        // Nobody clicks the stand-in's GUI.
        public static bool Button(Rect position, string text) { return false; }

        internal static void ResetAll()
        {
            s_Skin = null; color = Color.white; backgroundColor = Color.white; contentColor = Color.white;
            enabled = true; depth = 0; changed = false; matrix = Matrix4x4.identity;
        }
    }
}
