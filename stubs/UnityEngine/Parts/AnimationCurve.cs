// Stand-in for the Unity engine's Keyframe, AnimationCurve and WrapMode: a key list evaluated with Hermite
// interpolation between keys, as Unity's curves are (held at the end values outside the keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    /// <summary>
    /// Keyframe carries only time, value and the two tangents, so every segment is evaluated as
    /// unweighted Hermite. Unity's keyframes also hold in and out weights and a weighted mode that
    /// can bend a segment.
    /// </summary>
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();
        readonly List<bool> m_Smooth = new List<bool>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear(); m_Smooth.Clear();
                if (value == null) return;
                foreach (Keyframe k in value) Insert(k, false);
            }
        }
        public int length { get { return m_Keys.Count; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        // Adds a key with tangents smoothed from its neighbours; returns its index, or -1 if a key is already at that time.
        public int AddKey(float time, float value)
        {
            int i = Insert(new Keyframe(time, value), true);
            if (i >= 0) UpdateSmoothTangents();
            return i;
        }
        public int AddKey(Keyframe key) { return Insert(key, false); }

        int Insert(Keyframe key, bool smooth)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
            m_Keys.Insert(i, key);
            m_Smooth.Insert(i, smooth);
            return i;
        }

        void UpdateSmoothTangents()
        {
            int n = m_Keys.Count;
            for (int i = 0; i < n; i++)
            {
                if (!m_Smooth[i]) continue;
                float slope = 0f;
                if (i > 0 && i < n - 1)
                {
                    Keyframe p = m_Keys[i - 1], q = m_Keys[i + 1];
                    slope = (q.value - p.value) / (q.time - p.time);
                }
                Keyframe k = m_Keys[i];
                k.inTangent = slope; k.outTangent = slope;
                m_Keys[i] = k;
            }
        }

        /// <summary>
        /// This curve has no preWrapMode or postWrapMode, unlike Unity's, so WrapMode is never
        /// consulted here.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float start = m_Keys[0].time, end = m_Keys[n - 1].time;
            if (time <= start) return m_Keys[0].value;
            if (time >= end) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            return Hermite(m_Keys[i - 1], m_Keys[i], time);
        }

        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }
    }
}
