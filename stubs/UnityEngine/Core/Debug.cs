// Stand-in for the Unity engine's Debug class and log types: every message goes to the console and
// to Host.Log (and Host.LogMessage / Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public static class Debug
    {
        /// <summary>
        /// Settable here and true by default, whereas Unity's isDebugBuild is read-only and
        /// reflects the kind of build that is running.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;
        public static bool developerConsoleVisible { get; set; }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Host.RaiseLog(text, "", type);
            Application.RaiseLogMessage(text, "", type);
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        /// <summary>
        /// The context argument is ignored by every overload in this stub; Unity uses it to link
        /// the message to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }

        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
        public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
        public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }

        public static void LogException(Exception exception)
        {
            string text = exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message;
            string stack = exception == null ? "" : exception.StackTrace ?? "";
            Host.RaiseLog(text + (stack.Length > 0 ? "\n" + stack : ""), stack, LogType.Exception);
            Application.RaiseLogMessage(text, stack, LogType.Exception);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
        public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }
        public static void Assert(bool condition, string message) { if (!condition) Write(message, LogType.Assert); }
        public static void Assert(bool condition, object message, Object context) { Assert(condition, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(string.Format(format, args), LogType.Assert); }

        // Lines are drawn only in the editor's scene view: nothing to do here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

        /// <summary>
        /// Does nothing in this stub, whereas Unity pauses the editor when this is called.
        /// </summary>
        public static void Break() { }
        /// <summary>
        /// Does nothing in this stub, whereas Unity clears the player's developer console.
        /// </summary>
        public static void ClearDeveloperConsole() { }
    }
}
