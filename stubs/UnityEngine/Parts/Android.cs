// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJavaClass): there is no Java side.
// Every call is recorded in AndroidJavaObject.Calls so a test can see what the Java side was asked; results
// come from AndroidJavaObject.Responder when the host or a test sets one, else default(T), except that a
// result of type AndroidJavaObject is a new empty object standing for what Java would have returned.
// A Java plug-in's stand-in may register itself in AndroidJavaObject.Plugins to see its class's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AndroidJavaCall
    {
        public string Target;       // class name, or "<class>.<member>" path of the object called
        public string Kind;         // "new", "Call", "CallStatic", "Get", "GetStatic", "Set", "SetStatic"
        public string Member;
        public object[] Args;
        public Type ResultType;

        public override string ToString()
        {
            return Kind + " " + Target + (Member != null ? "." + Member : "") + "(" + (Args != null ? string.Join(", ", Args) : "") + ")";
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<AndroidJavaCall> Calls = new List<AndroidJavaCall>();

        // Optional answer for a call (null result: the default described above).
        public static Func<AndroidJavaCall, object> Responder;

        // Java plug-in stand-ins by class name (kept across resets); the Responder's answer wins.
        public static readonly Dictionary<string, Func<AndroidJavaCall, object>> Plugins = new Dictionary<string, Func<AndroidJavaCall, object>>();

        internal readonly string m_Target;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Target = className ?? "";
            Record("new", null, args, null);
        }

        internal AndroidJavaObject(string target, bool isClass) { m_Target = target ?? ""; }

        object Record(string kind, string member, object[] args, Type resultType)
        {
            AndroidJavaCall call = new AndroidJavaCall();
            call.Target = m_Target; call.Kind = kind; call.Member = member;
            call.Args = args != null ? (object[])args.Clone() : new object[0];
            call.ResultType = resultType;
            Calls.Add(call);
            Func<AndroidJavaCall, object> p;
            object v = Plugins.TryGetValue(m_Target, out p) ? p(call) : null;
            Func<AndroidJavaCall, object> r = Responder;
            return r != null ? r(call) ?? v : v;
        }

        T Result<T>(string kind, string member, object[] args)
        {
            object v = Record(kind, member, args, typeof(T));
            if (v is T) return (T)v;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(m_Target + "." + member, false);
            return default(T);
        }

        public void Call(string methodName, params object[] args) { Record("Call", methodName, args, typeof(void)); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>("Call", methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Record("CallStatic", methodName, args, typeof(void)); }
        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>("CallStatic", methodName, args); }
        public T Get<T>(string fieldName) { return Result<T>("Get", fieldName, null); }
        public T GetStatic<T>(string fieldName) { return Result<T>("GetStatic", fieldName, null); }
        public void Set<T>(string fieldName, T val) { Record("Set", fieldName, new object[] { val }, typeof(void)); }
        public void SetStatic<T>(string fieldName, T val) { Record("SetStatic", fieldName, new object[] { val }, typeof(void)); }

        public void Dispose() { }

        internal static void ResetAll() { Calls.Clear(); Responder = null; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
