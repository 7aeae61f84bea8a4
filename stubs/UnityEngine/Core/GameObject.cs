// Stand-in for the Unity engine's GameObject: a named, tagged, layered node that owns a Transform and
// components; SetActive sends OnEnable/OnDisable, AddComponent sends Awake/OnEnable at once when the
// object is active, Find looks up active objects by name or "a/b/c" path, SendMessage calls methods
// by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;
        string m_Tag = "Untagged";
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.Attach(this);
            ComponentList.Add(m_Transform);
            Runtime.RegisterGameObject(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        // Used by Instantiate: a GameObject without lifecycle calls, filled in by the cloner.
        internal GameObject(string name, bool activeSelf) : this(name)
        {
            m_ActiveSelf = activeSelf;
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored in this stub, whereas Unity accepts only layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Null or empty becomes "Untagged", and any other string is taken as is; Unity instead
            // reports an error when the tag is not defined in the tag manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// A plain string comparison in this stub, so an undefined tag just gives false; Unity
        /// reports an error for a tag that is not defined in the tag manager.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.parent;
                if ((object)p == null) return !m_IsAsset;
                return p.gameObject.activeInHierarchy;
            }
        }

        internal bool InScene
        {
            get { return !m_Destroyed && !m_Transform.root.gameObject.m_IsAsset; }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Runtime.RefreshHierarchy(this);
        }

        [Obsolete] public void SetActiveRecursively(bool state)
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(state);
        }

        // ---- components --------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.Attach(this);
                m_Transform.MoveStateTo(replacement);
                ComponentList[ComponentList.IndexOf(m_Transform)] = replacement;
                m_Transform.m_Destroyed = true;
                m_Transform = replacement;
                return replacement;
            }
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)a;
                foreach (Type t in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            ComponentList.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) Runtime.RegisterBehaviour(mb);
            return c;
        }

        internal void AddClonedComponent(Component c)
        {
            c.Attach(this);
            ComponentList.Add(c);
        }

        internal void RemoveComponent(Component c) { ComponentList.Remove(c); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in ComponentList)
                if (!c.m_Destroyed && c is T t) return t;
            return default(T);
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in ComponentList)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in ComponentList)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in ComponentList)
                if (!c.m_Destroyed && c is T t) results.Add(t);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_Transform.ChildList)
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T c = GetComponent<T>();
            if (c != null) return c;
            foreach (Transform child in m_Transform.ChildList)
            {
                c = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (c != null) return c;
            }
            return default(T);
        }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in ComponentList)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            foreach (Transform child in m_Transform.ChildList.ToArray())
                child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Component c in GetComponentsInChildren(typeof(Component), includeInactive))
                if (c is T t) results.Add(t);
        }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; (object)t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; (object)t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            for (Transform t = m_Transform; (object)t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        // ---- finding -----------------------------------------------------------------------------

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Runtime.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.m_Transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.parent;
                    if ((object)t == null || t.name != parts[i]) { ok = false; break; }
                }
                if (ok && fromRoot && (object)t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here (and null from FindWithTag), unlike
        /// Unity, which throws a UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Runtime.SceneObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
            return list.ToArray();
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

        // ---- messages ----------------------------------------------------------------------------

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = activeInHierarchy && Messages.SendToObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = Broadcast(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy) return false;
            bool received = Messages.SendToObject(this, methodName, parameter);
            foreach (Transform child in m_Transform.ChildList.ToArray())
                received |= child.gameObject.Broadcast(methodName, parameter);
            return received;
        }

        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = m_Transform; (object)t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) received |= Messages.SendToObject(t.gameObject, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
        }

        // ---- destruction -------------------------------------------------------------------------

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(subtree);
            foreach (GameObject go in subtree)
                foreach (Component c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb) Runtime.SendDisable(mb);
            foreach (GameObject go in subtree)
                foreach (Component c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb) Runtime.SendDestroy(mb);
            if ((object)m_Transform.parent != null) m_Transform.DetachFromParent();
            foreach (GameObject go in subtree)
            {
                foreach (Component c in go.ComponentList) { c.m_Destroyed = true; Runtime.Forget(c); }
                go.m_Destroyed = true;
                Runtime.Forget(go);
            }
        }

        internal void CollectSubtree(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform child in m_Transform.ChildList) child.gameObject.CollectSubtree(list);
        }
    }
}
