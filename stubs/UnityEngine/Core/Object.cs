// Stand-in for the Unity engine's Object: the base of every engine object (name, instance id,
// "destroyed objects compare equal to null", Destroy at the end of the frame, Instantiate that copies
// a GameObject's hierarchy and its components, FindObjectOfType(s)).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextInstanceID;
        int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        internal bool m_DontDestroyOnLoad;

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            m_InstanceID = ++s_NextInstanceID;
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        public int GetInstanceID() { return m_InstanceID; }

        internal bool IsAlive { get { return !m_Destroyed; } }

        public override string ToString()
        {
            return (m_Destroyed ? "null" : name) + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, other as Object);
        }

        public override int GetHashCode() { return m_InstanceID; }

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return lhs.m_Destroyed;
            if (lhsNull) return rhs.m_Destroyed;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return (object)exists != null && !exists.m_Destroyed; }

        // ---- destruction -------------------------------------------------------------------------

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            Runtime.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, so any object is destroyed
        /// at once; Unity refuses to destroy an asset here unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            obj.DestroyNow();
        }

        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        // Does the real work of destroying; overridden by GameObject and Component.
        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
            Runtime.Forget(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if ((object)target == null) return;
            GameObject go = target as GameObject;
            Component c = target as Component;
            if ((object)c != null) go = c.gameObject;
            if ((object)go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            else target.m_DontDestroyOnLoad = true;
        }

        // ---- finding -----------------------------------------------------------------------------

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in Runtime.SceneObjects())
                    if (go.activeInHierarchy) found.Add(go);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                foreach (GameObject go in Runtime.SceneObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (Component c in go.ComponentList)
                        if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
                }
            }
            else
            {
                foreach (Object o in Runtime.LooseObjects())
                    if (type.IsInstanceOfType(o) && !o.m_Destroyed) found.Add(o);
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        // ---- instantiation -----------------------------------------------------------------------

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, false, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextInstanceID;
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            copy.m_DontDestroyOnLoad = false;
            return copy;
        }

        internal static void ResetIds() { s_NextInstanceID = 0; }
    }
}
