// Stand-in for the Unity engine's Light, LightmapData, LightmapSettings, RenderSettings, QualitySettings,
// Graphics and Gizmos: settings that are set and read back; Blit copies pixels, Gizmos draw nothing.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public int cullingMask = -1;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
        public Texture2D lightmapColor { get { return lightmapFar; } set { lightmapFar = value; } }
        public Texture2D lightmapDir { get { return lightmapNear; } set { lightmapNear = value; } }
    }

    public static class LightmapSettings
    {
        static LightmapData[] s_Lightmaps = new LightmapData[0];

        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])s_Lightmaps.Clone(); }
            set { s_Lightmaps = value != null ? (LightmapData[])value.Clone() : new LightmapData[0]; }
        }
        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.NonDirectional;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        static int s_Level;
        static string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        // The project's quality level names; the host may set its own list.
        public static string[] names
        {
            get { return (string[])s_Names.Clone(); }
            set { s_Names = value != null && value.Length > 0 ? (string[])value.Clone() : s_Names; s_Level = Mathf.Clamp(s_Level, 0, s_Names.Length - 1); }
        }

        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= s_Names.Length) return;
            s_Level = index;
        }
        public static void IncreaseLevel() { SetQualityLevel(s_Level + 1); }
        public static void DecreaseLevel() { SetQualityLevel(s_Level - 1); }

        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;
        public static int antiAliasing { get; set; }
        public static int masterTextureLimit { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }

        // Copies the readable pixels of the source into the destination; materials have no effect.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (dest == null) return;
            Texture2D t2 = source as Texture2D;
            if (t2 != null) { dest.CopyFrom(t2); return; }
            RenderTexture rt = source as RenderTexture;
            if (rt != null && rt != dest)
            {
                Texture2D tmp = new Texture2D(rt.width, rt.height);
                RenderTexture prev = RenderTexture.active;
                RenderTexture.active = rt;
                tmp.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                RenderTexture.active = prev;
                dest.CopyFrom(tmp);
            }
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { Blit(source, dest, mat); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
