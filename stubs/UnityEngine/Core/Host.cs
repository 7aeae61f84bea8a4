// Stand-in for the Unity engine's player: the host program (or a test) drives frames through
// Host.Step, sets the paths and reads the log and the quit flag. Time is the engine's Time class,
// advanced only by Host.Step (except realtimeSinceStartup).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Host
    {
        // Length of one frame in seconds before timeScale (default 1/30 s).
        public static float frameTime = 1f / 30f;

        // Every Debug message's text, in order.
        public static readonly List<string> Log = new List<string>();

        // The text of every error, exception and failed assertion, in order (also in Log).
        public static readonly List<string> Errors = new List<string>();

        // Raised for every Debug message (text, stack trace, type).
        public static event Action<string, string, LogType> LogMessage;

        // Whether Debug messages also go to the console.
        public static bool WriteToConsole = true;

        // Set by Application.Quit.
        public static bool QuitRequested;

        // Paths used by Application; null means: from the environment variable, else the default.
        public static string DataPath;
        public static string PersistentDataPath;
        public static string StreamingAssetsPath;
        public static string TemporaryCachePath;

        // What Application.internetReachability answers.
        public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        // Every URL passed to Application.OpenURL, in order.
        public static readonly List<string> OpenedURLs = new List<string>();

        // Raised by Reset, so other stand-ins can clear their own static state.
        public static event Action Resetting;

        static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static readonly List<string> s_SceneOrder = new List<string>();

        // Runs one frame: time, Start, Update, coroutines, Invoke, LateUpdate, OnGUI, end of frame, Destroy.
        public static void Step()
        {
            Time.Advance(frameTime);
            Runtime.Frame();
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        // Destroys everything and clears all static state of the engine stand-in.
        public static void Reset()
        {
            Runtime.Clear();
            Time.ResetAll();
            Log.Clear();
            Errors.Clear();
            QuitRequested = false;
            DataPath = PersistentDataPath = StreamingAssetsPath = TemporaryCachePath = null;
            frameTime = 1f / 30f;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            OpenedURLs.Clear();
            s_Resources.Clear();
            s_Scenes.Clear();
            s_SceneOrder.Clear();
            Application.ResetAll();
            PlayerPrefs.DeleteAll();
            AssetBundle.ResetAll();
            Placeholders.Clear();
            SceneManagement.SceneManager.ResetAll();
            Action handlers = Resetting;
            if (handlers != null) handlers();
        }

        public static void Pause(bool paused) { Runtime.SendToAll("OnApplicationPause", paused); }
        public static void Focus(bool focused) { Runtime.SendToAll("OnApplicationFocus", focused); }
        public static void SendQuit() { Runtime.SendToAll("OnApplicationQuit", null); }

        // Puts an object under a Resources path or an asset-bundle asset name. A GameObject put here
        // becomes an asset (a prefab): it leaves the scene and gets no more messages.
        public static void PutResource(string path, Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go != null && !go.m_IsAsset)
            {
                go.m_IsAsset = true;
                Runtime.RefreshHierarchy(go);
            }
            s_Resources[NormalizePath(path)] = obj;
        }

        public static void RemoveResource(string path) { s_Resources.Remove(NormalizePath(path)); }

        internal static Object GetResource(string path)
        {
            Object o;
            string key = NormalizePath(path);
            if (s_Resources.TryGetValue(key, out o) && o) return o;
            string noExt = StripExtension(key);
            foreach (KeyValuePair<string, Object> kv in s_Resources)
                if (StripExtension(kv.Key) == noExt && kv.Value) return kv.Value;
            return null;
        }

        internal static IEnumerable<KeyValuePair<string, Object>> AllResources() { return s_Resources; }

        internal static string NormalizePath(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant();
        }

        static string StripExtension(string path)
        {
            int slash = path.LastIndexOf('/');
            int dot = path.LastIndexOf('.');
            return dot > slash ? path.Substring(0, dot) : path;
        }

        // A builder run when the scene of that name is loaded (it creates the scene's objects).
        public static void RegisterScene(string name, Action builder)
        {
            if (!s_Scenes.ContainsKey(name)) s_SceneOrder.Add(name);
            s_Scenes[name] = builder;
        }

        internal static Action GetSceneBuilder(string name)
        {
            Action a;
            return s_Scenes.TryGetValue(name ?? "", out a) ? a : null;
        }

        // The build index of a scene: the order scenes were registered (or first loaded) in.
        internal static int SceneIndexOrAdd(string name)
        {
            for (int i = 0; i < s_SceneOrder.Count; i++)
                if (string.Equals(s_SceneOrder[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            s_SceneOrder.Add(name);
            return s_SceneOrder.Count - 1;
        }

        internal static int SceneCount { get { return s_SceneOrder.Count; } }

        internal static string SceneName(int index)
        {
            return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null;
        }

        internal static void RaiseLog(string text, string stackTrace, LogType type)
        {
            Log.Add(text);
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Errors.Add(text);
            if (WriteToConsole) Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Action<string, string, LogType> h = LogMessage;
            if (h != null) h(text, stackTrace, type);
        }
    }

    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static float fixedTime { get { return time; } }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
        static float s_LevelLoadTime;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            unscaledTime += frame;
            deltaTime = frame * s_TimeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void MarkLevelLoaded() { s_LevelLoadTime = time; }

        internal static void ResetAll()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            s_LevelLoadTime = 0f;
            s_Clock.Restart();
        }
    }
}
