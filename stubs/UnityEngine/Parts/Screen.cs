// Stand-in for the Unity engine's Screen and SystemInfo: the screen size and settings are set by the host
// (SetResolution) and read back; system values come from the machine the stand-in runs on.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        const int DefaultWidth = 1280, DefaultHeight = 720;

        public static int width { get; private set; } = DefaultWidth;
        public static int height { get; private set; } = DefaultHeight;
        public static bool fullScreen { get; set; } = true;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool showCursor { get; set; } = true;

        public static Resolution currentResolution
        {
            get { Resolution r = new Resolution(); r.width = width; r.height = height; r.refreshRate = 60; return r; }
        }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            if (width <= 0 || height <= 0) return;
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void ResetAll()
        {
            width = DefaultWidth; height = DefaultHeight; fullScreen = true; dpi = 160f;
            sleepTimeout = SleepTimeout.SystemSetting; orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string processorType { get { return CpuName(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceUniqueIdentifier { get { return MachineId(); } }

        // No graphics device: the values a player started without graphics reports. The host may change them.
        public static string graphicsDeviceName { get; set; } = "Null Device";
        public static string graphicsDeviceVendor { get; set; } = "";
        public static string graphicsDeviceVersion { get; set; } = "NULL 1.0";
        public static int graphicsMemorySize { get; set; }
        public static bool supportsImageEffects { get; set; } = true;
        public static bool supportsRenderTextures { get; set; } = true;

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
            return RuntimeInformation.ProcessArchitecture.ToString();
        }

        static string MachineId()
        {
            try
            {
                if (File.Exists("/etc/machine-id")) return File.ReadAllText("/etc/machine-id").Trim();
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return Environment.MachineName;
        }
    }
}
