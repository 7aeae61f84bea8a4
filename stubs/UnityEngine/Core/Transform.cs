// Stand-in for the Unity engine's Transform: the parent/child hierarchy of GameObjects with local
// position/rotation/scale and the world values derived from them (real maths through Vector3,
// Quaternion and Matrix4x4).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        internal List<Transform> ChildList = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        protected internal Transform() { }

        public bool hasChanged { get; set; }

        // ---- hierarchy ---------------------------------------------------------------------------

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.m_Destroyed) p = null;
            if (ReferenceEquals(p, m_Parent)) return;
            if ((object)p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make a transform a child of itself or of its own child.");
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            DetachFromParent();
            m_Parent = p;
            if ((object)p != null) p.ChildList.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = (object)p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            hasChanged = true;
            if (wasActive != gameObject.activeInHierarchy) Runtime.RefreshHierarchy(gameObject);
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        internal void DetachFromParent()
        {
            if ((object)m_Parent != null) m_Parent.ChildList.Remove(this);
            m_Parent = null;
        }

        // Sets the parent without any lifecycle calls or world-position fix (used by the cloner).
        internal void RawSetParent(Transform p)
        {
            DetachFromParent();
            m_Parent = p;
            if ((object)p != null) p.ChildList.Add(this);
        }

        // Hands the hierarchy place and local values to a Transform subclass replacing this one.
        internal void MoveStateTo(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            other.m_Parent = m_Parent;
            if ((object)m_Parent != null) m_Parent.ChildList[m_Parent.ChildList.IndexOf(this)] = other;
            other.ChildList = ChildList;
            foreach (Transform c in ChildList) c.m_Parent = other;
            ChildList = new List<Transform>();
            m_Parent = null;
        }

        internal void CopyLocalsFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return ChildList.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= ChildList.Count) throw new UnityException("Transform child out of bounds");
            return ChildList[index];
        }

        public Transform Find(string n)
        {
            // A null name gives null in this stub; Unity's Transform.Find throws an
            // ArgumentNullException instead.
            if (n == null) return null;
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.ChildList)
                    if (c.name == part) { next = c; break; }
                if ((object)next == null) return null;
                t = next;
            }
            return t;
        }

        [Obsolete] public Transform FindChild(string n) { return Find(n); }

        public IEnumerator GetEnumerator() { return ChildList.ToArray().GetEnumerator(); }

        public int GetSiblingIndex()
        {
            return (object)m_Parent == null ? Runtime.RootIndex(gameObject) : m_Parent.ChildList.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // On a root transform this stub does nothing, while Unity moves the object to that
            // place among the scene's root objects.
            if ((object)m_Parent == null) return;
            List<Transform> list = m_Parent.ChildList;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void DetachChildren()
        {
            foreach (Transform c in ChildList.ToArray()) c.SetParent(null, true);
        }

        public bool IsChildOf(Transform p)
        {
            if ((object)p == null) return false;
            for (Transform t = this; (object)t != null; t = t.m_Parent)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        // ---- local and world values --------------------------------------------------------------

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 position
        {
            get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // Here this is the per-axis product of the parent's lossy scale and the local scale,
            // which ignores rotation; Unity accounts for rotation, so under a rotated parent with
            // non-uniform scale Unity gives a different value.
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return (object)m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        // ---- conversions -------------------------------------------------------------------------

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 r = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return (object)m_Parent == null ? r : m_Parent.TransformPoint(r);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if ((object)m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(r.x, m_LocalScale.x), Div(r.y, m_LocalScale.y), Div(r.z, m_LocalScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

        public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

        // ---- movement ----------------------------------------------------------------------------

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if ((object)relativeTo != null) position += relativeTo.TransformDirection(translation);
            else position += translation;
        }

        public void Translate(float x, float y, float z, Transform relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
