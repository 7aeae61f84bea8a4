// Stand-in for the Unity engine's Screen and SystemInfo: the screen size is set by the host (SetResolution)
// and read back; system values come from the machine the stand-in runs on, graphics values are settable.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        const int DefaultWidth = 1280, DefaultHeight = 720;

        public static int width { get; private set; } = DefaultWidth;
        public static int height { get; private set; } = DefaultHeight;
        public static bool fullScreen { get; set; } = true;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; } = -2;   // SleepTimeout.SystemSetting
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Non-positive sizes are ignored, and the new size reads back at once, where Unity
            // applies a resolution change only when the current frame ends.
            if (width <= 0 || height <= 0) return;
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void ResetAll()
        {
            width = DefaultWidth; height = DefaultHeight; fullScreen = true; dpi = 160f;
            sleepTimeout = -2; orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string processorType { get { return CpuName(); } }
        /// <summary>
        /// This gives the machine's network name, where Unity on a desktop reports the device or
        /// board model.
        /// </summary>
        public static string deviceModel { get { return Environment.MachineName; } }

        // There is no graphics device: the values a player started without graphics reports, settable by the host.
        public static string graphicsDeviceName { get; set; } = "Null Device";
        public static string graphicsDeviceVendor { get; set; } = "";
        public static string graphicsDeviceVersion { get; set; } = "NULL 1.0";
        public static bool supportsImageEffects { get; set; } = true;

        static string CpuName()
        {
            try
            {
                if (File.Exists("/proc/cpuinfo"))
                    foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                        if (line.StartsWith("model name") || line.StartsWith("Hardware") || line.StartsWith("Model"))
                        {
                            int c = line.IndexOf(':');
                            if (c >= 0) return line.Substring(c + 1).Trim();
                        }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            // Without a readable /proc/cpuinfo line this returns the process architecture name
            // rather than a processor name, unlike Unity.
            return RuntimeInformation.ProcessArchitecture.ToString();
        }

        internal static void ResetAll()
        {
            graphicsDeviceName = "Null Device"; graphicsDeviceVendor = ""; graphicsDeviceVersion = "NULL 1.0";
            supportsImageEffects = true;
        }
    }
}
