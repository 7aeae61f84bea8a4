// Stand-in for the Unity engine's Input (with KeyCode, Touch, TouchPhase): every value comes from state the
// host or a test sets through the public static setters (SetKey, SetMouseButton, SetTouches, ...). A press
// or release set between frames shows as GetKeyDown/GetKeyUp during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        sealed class Button
        {
            public bool held;
            public int downFrame = int.MinValue;
            public int upFrame = int.MinValue;
        }

        static readonly Dictionary<KeyCode, Button> s_Keys = new Dictionary<KeyCode, Button>();
        static readonly Dictionary<int, Button> s_Mouse = new Dictionary<int, Button>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Touch[] s_Touches = new Touch[0];
        static string s_InputString = "";
        static int s_InputStringFrame = int.MinValue;

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }

        // Input is set between frames (Host.Step counts the frame first), so an edge belongs to the next frame.
        static int EdgeFrame() { return Time.frameCount + 1; }

        static void Set(Button b, bool down)
        {
            if (down == b.held) return;
            b.held = down;
            if (down) b.downFrame = EdgeFrame(); else b.upFrame = EdgeFrame();
        }

        static Button Key(KeyCode key)
        {
            Button b;
            if (!s_Keys.TryGetValue(key, out b)) { b = new Button(); s_Keys[key] = b; }
            return b;
        }

        static Button Mouse(int button)
        {
            Button b;
            if (!s_Mouse.TryGetValue(button, out b)) { b = new Button(); s_Mouse[button] = b; }
            return b;
        }

        // ---- setters for the host and tests ----

        public static void SetKey(KeyCode key, bool down) { Set(Key(key), down); }
        public static void SetMouseButton(int button, bool down) { Set(Mouse(button), down); }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        public static void SetTouches(params Touch[] touches) { s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0]; }
        public static void SetInputString(string text) { s_InputString = text ?? ""; s_InputStringFrame = EdgeFrame(); }

        // ---- what the game reads ----

        public static bool GetKey(KeyCode key) { Button b; return s_Keys.TryGetValue(key, out b) && b.held; }
        public static bool GetKeyDown(KeyCode key) { Button b; return s_Keys.TryGetValue(key, out b) && b.downFrame == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { Button b; return s_Keys.TryGetValue(key, out b) && b.upFrame == Time.frameCount; }

        public static bool GetMouseButton(int button) { Button b; return s_Mouse.TryGetValue(button, out b) && b.held; }
        public static bool GetMouseButtonDown(int button) { Button b; return s_Mouse.TryGetValue(button, out b) && b.downFrame == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { Button b; return s_Mouse.TryGetValue(button, out b) && b.upFrame == Time.frameCount; }

        // The characters typed during this frame.
        public static string inputString { get { return s_InputStringFrame == Time.frameCount ? s_InputString : ""; } }

        /// <summary>
        /// An axis that was never set gives 0, and a set value comes back exactly as set. Unity
        /// instead throws an ArgumentException for an axis not defined in the input settings, and
        /// smooths keyboard-driven axes over time.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        internal static void ResetAll()
        {
            s_Keys.Clear(); s_Mouse.Clear(); s_Axes.Clear();
            s_Touches = new Touch[0];
            s_InputString = ""; s_InputStringFrame = int.MinValue;
            mousePosition = Vector3.zero; acceleration = Vector3.zero;
        }
    }
}
