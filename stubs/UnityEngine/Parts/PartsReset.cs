// Stand-in support: clears the static state of the engine parts (input, screen, settings, render textures,
// Java calls, shaders) when the host resets the engine stand-in (Host.Reset raises Host.Resetting).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class PartsReset
    {
        [ModuleInitializer]
        internal static void Register()
        {
            Host.Resetting += ResetAll;
        }

        static void ResetAll()
        {
            Input.ResetAll();
            Screen.ResetAll();
            SystemInfo.ResetAll();
            GUI.ResetAll();
            Gizmos.color = Color.white;
            AndroidJavaObject.ResetAll();
            AudioListener.ResetAll();
            RenderTexture.ResetAll();
            Shader.ResetAll();
            QualitySettings.ResetAll();
            RenderSettings.fog = false;
            LightmapSettings.lightmaps = null;
        }
    }
}
