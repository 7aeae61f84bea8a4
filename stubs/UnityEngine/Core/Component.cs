// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: components attached to a
// GameObject; MonoBehaviour scripts get their messages (Awake, OnEnable, Start, Update, ...) found by
// reflection, and have Invoke timers and coroutines run by the frame step (see Runtime.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Queries, tags and messages on a component go to its attached GameObject, and a component
    /// with none attached throws on all of them except name and transform. Destroying a
    /// MonoBehaviour first passes it to Runtime's disable and destroy senders, then marks it
    /// destroyed, detaches it and has Runtime forget it. Enabling or disabling a live MonoBehaviour
    /// hands it to Runtime.RefreshBehaviour, while Invoke timers and coroutines are registered with
    /// Runtime and Coroutines.
    /// </summary>
    public class Component : Object
    {
        GameObject m_GameObject;

        internal void Attach(GameObject go) { m_GameObject = go; }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return (object)m_GameObject == null ? null : m_GameObject.transform; } }

        /// <summary>
        /// In Unity every component has a GameObject and this property always reads and writes that
        /// object's name. In this stub a component that is not attached reads and writes its own
        /// name instead.
        /// </summary>
        public override string name
        {
            get { return (object)m_GameObject == null ? base.name : m_GameObject.name; }
            set { if ((object)m_GameObject == null) base.name = value; else m_GameObject.name = value; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
        public Component GetComponentInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentInChildren(t, includeInactive); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type t) { return m_GameObject.GetComponentsInChildren(t); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentsInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
        public Component GetComponentInParent(Type t) { return m_GameObject.GetComponentInParent(t); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
        public void SendMessageUpwards(string methodName) { m_GameObject.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { m_GameObject.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, value, options); }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            MonoBehaviour mb = this as MonoBehaviour;
            if ((object)mb != null)
            {
                Runtime.SendDisable(mb);
                Runtime.SendDestroy(mb);
            }
            m_Destroyed = true;
            if ((object)m_GameObject != null) m_GameObject.RemoveComponent(this);
            Runtime.Forget(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if ((object)mb != null && !m_Destroyed) Runtime.RefreshBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return !m_Destroyed && m_Enabled && (object)gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by the runtime.
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_IsOn;            // OnEnable sent and OnDisable not yet
        internal bool m_DestroySent;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        // ---- Invoke ------------------------------------------------------------------------------

        public void Invoke(string methodName, float time) { Runtime.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Runtime.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Runtime.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Runtime.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Runtime.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Runtime.IsInvoking(this, methodName); }

        // ---- coroutines --------------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Messages.MakeRoutine(this, methodName, value);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        [Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.m_Routine == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => ReferenceEquals(c, routine)); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.m_MethodName == methodName); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
    }
}
