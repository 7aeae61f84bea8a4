// Stand-in for the Unity engine's player loop: keeps the scene's objects and scripts, sends the
// MonoBehaviour messages (found by reflection, private methods too), runs Invoke timers, pending
// Destroys and the per-frame order that Host.Step drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Runtime
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_Loose = new List<Object>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Func<bool>> s_Pollers = new List<Func<bool>>();
        static readonly List<Action> s_EndOfFrameActions = new List<Action>();
        static int s_Forgotten;

        internal static bool InStep;
        internal static bool PastEndOfFrame;   // in the current step, end-of-frame waits have already run

        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        // ---- registries --------------------------------------------------------------------------

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }
        internal static void RegisterLoose(Object o) { s_Loose.Add(o); }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb);
            RefreshBehaviour(mb);
        }

        // Registers a behaviour without lifecycle calls (the cloner calls RefreshHierarchy after).
        internal static void RegisterBehaviourQuiet(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static void Forget(Object o)
        {
            if (o is GameObject || o is MonoBehaviour) s_Forgotten++;
            else if (!(o is Component)) s_Loose.Remove(o);
        }

        // Active-or-not scene objects (not assets registered as resources), in creation order.
        internal static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (go.InScene) yield return go;
            }
        }

        internal static List<GameObject> SceneRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in SceneObjects())
                if ((object)go.transform.parent == null) roots.Add(go);
            return roots;
        }

        internal static int RootIndex(GameObject go) { return Math.Max(0, SceneRoots().IndexOf(go)); }

        internal static IEnumerable<Object> LooseObjects() { return s_Loose.ToArray(); }

        static void Prune()
        {
            if (s_Forgotten == 0) return;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Forgotten = 0;
        }

        // ---- lifecycle ---------------------------------------------------------------------------

        internal static void RefreshHierarchy(GameObject root)
        {
            List<GameObject> subtree = new List<GameObject>();
            root.CollectSubtree(subtree);
            foreach (GameObject go in subtree)
                foreach (Component c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb) RefreshBehaviour(mb);
        }

        // Brings one behaviour's Awake/OnEnable/OnDisable state in line with its object's state.
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || (object)mb.gameObject == null) return;
            GameObject go = mb.gameObject;
            if (go.activeInHierarchy && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
                if (mb.m_Destroyed) return;
            }
            bool active = go.activeInHierarchy;
            bool want = active && mb.m_Enabled && mb.m_Awoken;
            if (want && !mb.m_IsOn)
            {
                mb.m_IsOn = true;
                Messages.Call(mb, "OnEnable");
            }
            else if (!want && mb.m_IsOn)
            {
                mb.m_IsOn = false;
                Messages.Call(mb, "OnDisable");
            }
            if (!active) Coroutines.Stop(mb, c => true);
        }

        internal static void SendDisable(MonoBehaviour mb)
        {
            if (mb.m_IsOn)
            {
                mb.m_IsOn = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        internal static void SendDestroy(MonoBehaviour mb)
        {
            Coroutines.Stop(mb, c => true);
            CancelInvoke(mb, null);
            if (mb.m_Awoken && !mb.m_DestroySent)
            {
                mb.m_DestroySent = true;
                Messages.Call(mb, "OnDestroy");
            }
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_IsOn && mb.gameObject.InScene) Messages.Call(mb, message, arg);
        }

        // ---- destroy -----------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                s_TimedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
                return;
            }
            if (obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        internal static void RunDestroys()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroy[i].Value <= Time.time)
                {
                    ScheduleDestroy(s_TimedDestroy[i].Key, 0f);
                    s_TimedDestroy.RemoveAt(i);
                }
            }
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 100)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    o.m_DestroyPending = false;
                    if (!o.m_Destroyed) o.DestroyNow();
                }
            }
        }

        // ---- Invoke ------------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            if (repeat == 0f)
            {
                Debug.LogError("Invoke repeat rate has to be larger than 0");
                return;
            }
            s_Invokes.Add(new InvokeEntry { Owner = mb, Method = method, Time = Time.time + Math.Max(0f, time), Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, mb) && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.Owner, mb) && (method == null || e.Method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.Owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.Time > Time.time) continue;
                if (e.Repeat > 0f) e.Time += e.Repeat;
                else s_Invokes.Remove(e);
                if (!Messages.Call(e.Owner, e.Method))
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
            }
        }

        // ---- background work and end of frame ----------------------------------------------------

        // A poller is called at the start of every frame until it returns true.
        internal static void AddPoller(Func<bool> poll) { s_Pollers.Add(poll); }

        internal static void AtEndOfFrame(Action a) { s_EndOfFrameActions.Add(a); }

        static void RunPollers()
        {
            foreach (Func<bool> p in s_Pollers.ToArray())
            {
                bool done;
                try { done = p(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) s_Pollers.Remove(p);
            }
        }

        // ---- the frame ---------------------------------------------------------------------------

        internal static void Frame()
        {
            InStep = true;
            PastEndOfFrame = false;
            try
            {
                RunPollers();
                RunStarts();
                Coroutines.RunPhase(Coroutines.Phase.FixedUpdate);
                // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times
                // per frame, depending on the fixed timestep.
                CallAll("FixedUpdate", true);
                CallAll("Update", true);
                Coroutines.RunPhase(Coroutines.Phase.Normal);
                RunInvokes();
                CallAll("LateUpdate", true);
                // OnGUI is called once per frame here; Unity calls it several times per frame,
                // once for each GUI event such as layout and repaint.
                CallAll("OnGUI", true);
                PastEndOfFrame = true;
                Coroutines.RunPhase(Coroutines.Phase.EndOfFrame);
                RunDestroys();
                foreach (Action a in s_EndOfFrameActions.ToArray())
                {
                    s_EndOfFrameActions.Remove(a);
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
                RunDestroys();
                Prune();
            }
            finally
            {
                InStep = false;
            }
        }

        static void RunStarts()
        {
            for (int round = 0; round < 10; round++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_IsOn) continue;
                    mb.m_Started = true;
                    any = true;
                    Messages.Call(mb, "Start");
                }
                if (!any) break;
            }
        }

        static void CallAll(string message, bool startedOnly)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_IsOn || (startedOnly && !mb.m_Started)) continue;
                if (Messages.Has(mb.GetType(), message)) Messages.Call(mb, message);
            }
        }

        internal static void Clear()
        {
            foreach (GameObject go in s_GameObjects)
            {
                foreach (Component c in go.ComponentList) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            foreach (Object o in s_Loose) o.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Loose.Clear();
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            s_Invokes.Clear();
            s_Pollers.Clear();
            s_EndOfFrameActions.Clear();
            s_Forgotten = 0;
            Coroutines.Clear();
            InStep = false;
        }
    }

    // Finds and calls script methods by name, as the engine's messages and SendMessage do.
    internal static class Messages
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo[] Find(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Cache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_Cache[type] = byName;
            }
            MethodInfo[] found;
            if (byName.TryGetValue(name, out found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                if (list.Count > 0) break;
            }
            found = list.ToArray();
            byName[name] = found;
            return found;
        }

        internal static bool Has(Type type, string name) { return Find(type, name).Length > 0; }

        static MethodInfo Pick(MethodInfo[] methods, bool hasArg)
        {
            MethodInfo best = null;
            foreach (MethodInfo m in methods)
            {
                int n = m.GetParameters().Length;
                if (n == (hasArg ? 1 : 0)) return m;
                if (best == null) best = m;
            }
            return best;
        }

        static object[] Args(MethodInfo m, object arg)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0) return null;
            Type pt = ps[0].ParameterType;
            if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
            return new object[] { arg };
        }

        // Calls the named method (0 or 1 argument) if the script has it; an IEnumerator result is
        // started as a coroutine. Exceptions are logged, as the engine does. Returns whether found.
        internal static bool Call(MonoBehaviour mb, string name) { return CallImpl(mb, name, null, false); }
        internal static bool Call(MonoBehaviour mb, string name, object arg) { return CallImpl(mb, name, arg, true); }

        static bool CallImpl(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = Pick(Find(mb.GetType(), name), hasArg);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(mb, Args(m, arg));
                IEnumerator routine = result as IEnumerator;
                if (routine != null && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        internal static bool SendToObject(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (Component c in go.ComponentList.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                received |= CallImpl(mb, name, arg, arg != null);
            }
            return received;
        }

        internal static IEnumerator MakeRoutine(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Pick(Find(mb.GetType(), name), arg != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            try
            {
                return (IEnumerator)m.Invoke(mb, Args(m, arg));
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
