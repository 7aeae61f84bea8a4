// Stand-in support: clears the static state of the engine parts (input, screen, settings, Java calls)
// when the host resets the engine stand-in (Host.Reset raises Host.Resetting).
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
            GUI.ResetAll();
            AndroidJavaObject.ResetAll();
            AudioListener.ResetAll();
            RenderTexture.active = null;
            RenderSettings.fog = false;
            LightmapSettings.lightmaps = null;
        }
    }
}
