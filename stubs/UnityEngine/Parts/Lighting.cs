// Stand-in for the Unity engine's Light, LightmapData, LightmapSettings, RenderSettings, QualitySettings,
// Graphics and Gizmos: settings that are set and read back; Blit copies pixels, Gizmos draw nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
    }

    public static class LightmapSettings
    {
        static LightmapData[] s_Lightmaps = new LightmapData[0];

        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])s_Lightmaps.Clone(); }
            set { s_Lightmaps = value != null ? (LightmapData[])value.Clone() : new LightmapData[0]; }
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public static class QualitySettings
    {
        static readonly string[] s_DefaultNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static string[] s_Names = s_DefaultNames;
        static int s_Level;

        // The project's quality level names; the host may set its own list.
        public static string[] names
        {
            get { return (string[])s_Names.Clone(); }
            set
            {
                if (value == null || value.Length == 0) return;
                s_Names = (string[])value.Clone();
                s_Level = Mathf.Clamp(s_Level, 0, s_Names.Length - 1);
            }
        }

        public static int GetQualityLevel() { return s_Level; }
        /// <summary>
        /// applyExpensiveChanges is ignored and only the index is stored, while in Unity it decides
        /// whether costly changes such as anti-aliasing are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= s_Names.Length) return;
            s_Level = index;
        }

        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;

        internal static void ResetAll() { s_Names = s_DefaultNames; s_Level = 0; vSyncCount = 1; pixelLightCount = 4; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }

        // Copies the source's pixels into the destination (nearest sample); the material changes nothing.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (dest == null || source == null || source == dest) return;
            dest.CopyFrom(source);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
