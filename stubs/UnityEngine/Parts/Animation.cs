// Stand-in for the Unity engine's legacy animation (Animation, AnimationState, AnimationClip) and the
// Animator (Animator, AnimatorStateInfo, RuntimeAnimatorController). Legacy states keep what the code sets
// (time, speed, wrap mode, playing) and do not advance by themselves; the Animator's current state advances
// its normalized time with the game clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    // A reference to engine-side state; `if (state)` tests that it exists.
    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference exists) { return (object)exists != null; }
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationCurve> m_Curves = new List<AnimationCurve>();
        float m_Length;

        public float frameRate = 30f;
        public WrapMode wrapMode = WrapMode.Default;
        public bool legacy = true;

        public AnimationClip() { }

        // The time of the last key of the clip's curves.
        public float length { get { return m_Length; } }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve == null) return;
            m_Curves.Add(curve);
            if (curve.length > 0) m_Length = Math.Max(m_Length, curve[curve.length - 1].time);
        }

        public void ClearCurves() { m_Curves.Clear(); m_Length = 0f; }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation m_Owner;
        WrapMode m_WrapMode;

        public AnimationClip clip;
        public string name;
        public bool enabled;
        public float weight;
        public float time;
        public float speed = 1f;
        public int layer;
        public AnimationBlendMode blendMode = AnimationBlendMode.Blend;

        public float length { get { return clip != null ? clip.length : 0f; } }

        public WrapMode wrapMode
        {
            get
            {
                if (m_WrapMode != WrapMode.Default) return m_WrapMode;
                if (clip != null && clip.wrapMode != WrapMode.Default) return clip.wrapMode;
                return m_Owner != null ? m_Owner.wrapMode : WrapMode.Default;
            }
            set { m_WrapMode = value; }
        }

        public float normalizedTime
        {
            get { float l = length; return l > 0f ? time / l : 0f; }
            set { time = value * length; }
        }

        internal AnimationState Copy(Animation owner)
        {
            AnimationState s = (AnimationState)MemberwiseClone();
            s.m_Owner = owner;
            return s;
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        // Copies made by Instantiate share this list with the original until they first touch it.
        List<AnimationState> m_States = new List<AnimationState>();
        Animation m_StatesOwner;
        AnimationClip m_Clip;

        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;
        public bool animatePhysics;
        public AnimationCullingType cullingType = AnimationCullingType.AlwaysAnimate;
        public Bounds localBounds;

        List<AnimationState> States
        {
            get
            {
                if (!ReferenceEquals(m_StatesOwner, this))
                {
                    if ((object)m_StatesOwner != null)
                    {
                        List<AnimationState> copy = new List<AnimationState>();
                        foreach (AnimationState s in m_States) copy.Add(s.Copy(this));
                        m_States = copy;
                    }
                    m_StatesOwner = this;
                }
                return m_States;
            }
        }

        // The default clip; it is also added as a state under its own name.
        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && Find(value.name) == null) AddClip(value, value.name);
            }
        }

        public AnimationState this[string name] { get { return Find(name); } }

        public bool isPlaying
        {
            get { foreach (AnimationState s in States) if (s.enabled) return true; return false; }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = Find(name);
            return s != null && s.enabled;
        }

        public int GetClipCount() { return States.Count; }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = Find(name);
            return s != null ? s.clip : null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null || newName == null) return;
            AnimationState s = Find(newName);
            if (s == null)
            {
                s = new AnimationState();
                s.m_Owner = this;
                s.name = newName;
                States.Add(s);
            }
            s.clip = clip;
        }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }

        public void RemoveClip(string clipName)
        {
            AnimationState s = Find(clipName);
            if (s != null) States.Remove(s);
        }
        public void RemoveClip(AnimationClip clip)
        {
            States.RemoveAll(s => ReferenceEquals(s.clip, clip));
        }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode)
        {
            if (m_Clip == null) return false;
            return Play(m_Clip.name, mode);
        }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null) return false;
            StopOthers(s, mode);
            Start(s);
            return true;
        }

        public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

        public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
        public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState s = Find(animation);
            if (s == null) return;
            if (!s.enabled) s.time = 0f;
            s.enabled = true;
            s.weight = targetWeight;
        }

        // Queued states start at once: nothing in the stand-in ever finishes on its own.
        public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null) return null;
            if (queue == QueueMode.PlayNow) StopOthers(s, mode);
            Start(s);
            return s;
        }

        public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return CrossFadeQueued(animation, fadeLength, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return CrossFadeQueued(animation, fadeLength, queue, PlayMode.StopSameLayer); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode)
        {
            return PlayQueued(animation, queue, mode);
        }

        public void Stop()
        {
            foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; s.weight = 0f; }
        }
        public void Stop(string name)
        {
            AnimationState s = Find(name);
            if (s == null) return;
            s.enabled = false; s.time = 0f; s.weight = 0f;
        }

        public void Rewind() { foreach (AnimationState s in States) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = Find(name); if (s != null) s.time = 0f; }
        public void Sample() { }

        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

        AnimationState Find(string name)
        {
            if (name == null) return null;
            foreach (AnimationState s in States) if (s.name == name) return s;
            return null;
        }

        void StopOthers(AnimationState keep, PlayMode mode)
        {
            foreach (AnimationState s in States)
            {
                if (ReferenceEquals(s, keep)) continue;
                if (mode == PlayMode.StopAll || s.layer == keep.layer) { s.enabled = false; s.time = 0f; s.weight = 0f; }
            }
        }

        static void Start(AnimationState s)
        {
            if (!s.enabled) s.time = 0f;
            s.enabled = true;
            s.weight = 1f;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_ShortName;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public int nameHash { get { return m_FullPath; } }
        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h != 0 && (h == m_FullPath || h == m_ShortName);
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        // Copies made by Instantiate get their own parameter table when they first touch it.
        Dictionary<int, object> m_Params;
        Animator m_ParamsOwner;

        // The current state: names, clip length, and the clock reading its normalized time started from.
        bool m_HasState;
        int m_FullPath, m_ShortName;
        float m_Length = 1f;
        float m_StartNormalized;
        float m_StartTime;

        public float speed = 1f;
        public bool applyRootMotion;
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.AlwaysAnimate;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_HasState = false;
                if (value != null) SetState(0, 0, 0f, FirstClipLength());
            }
        }

        public bool isInitialized { get { return m_Controller != null; } }

        // Unity's name hash (CRC-32 of the UTF-8 text).
        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            byte[] data = System.Text.Encoding.UTF8.GetBytes(name);
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (m_Controller == null || string.IsNullOrEmpty(stateName)) return;
            string shortName = stateName;
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0) shortName = stateName.Substring(dot + 1);
            string full = dot >= 0 ? stateName : "Base Layer." + stateName;
            SetState(StringToHash(full), StringToHash(shortName), normalizedTime, ClipLength(shortName));
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (m_Controller == null) return;
            SetState(stateNameHash, stateNameHash, normalizedTime, FirstClipLength());
        }

        public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }

        void SetState(int fullPath, int shortName, float normalizedTime, float length)
        {
            bool same = m_HasState && fullPath == m_FullPath;
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = same ? CurrentNormalizedTime() : 0f;
            m_HasState = true;
            m_FullPath = fullPath;
            m_ShortName = shortName;
            m_Length = length > 0f ? length : 1f;
            m_StartNormalized = normalizedTime;
            m_StartTime = Time.time;
        }

        float CurrentNormalizedTime()
        {
            if (!m_HasState) return 0f;
            return m_StartNormalized + (Time.time - m_StartTime) * speed / m_Length;
        }

        float FirstClipLength()
        {
            if (m_Controller == null) return 0f;
            foreach (AnimationClip c in m_Controller.animationClips)
                if (c != null) return c.length;
            return 0f;
        }

        float ClipLength(string name)
        {
            if (m_Controller == null) return 0f;
            foreach (AnimationClip c in m_Controller.animationClips)
                if (c != null && c.name == name) return c.length;
            return FirstClipLength();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (!m_HasState || m_Controller == null) return info;
            info.m_FullPath = m_FullPath;
            info.m_ShortName = m_ShortName;
            info.m_Length = m_Length;
            info.m_Speed = speed;
            info.m_NormalizedTime = CurrentNormalizedTime();
            return info;
        }

        // The stand-in has no transitions, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }

        Dictionary<int, object> Params
        {
            get
            {
                if (!ReferenceEquals(m_ParamsOwner, this))
                {
                    m_Params = m_Params != null ? new Dictionary<int, object>(m_Params) : new Dictionary<int, object>();
                    m_ParamsOwner = this;
                }
                return m_Params;
            }
        }

        public void SetBool(string name, bool value) { Params[StringToHash(name)] = value; }
        public bool GetBool(string name) { object v; return Params.TryGetValue(StringToHash(name), out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float value) { Params[StringToHash(name)] = value; }
        public float GetFloat(string name) { object v; return Params.TryGetValue(StringToHash(name), out v) && v is float ? (float)v : 0f; }
        public void SetInteger(string name, int value) { Params[StringToHash(name)] = value; }
        public int GetInteger(string name) { object v; return Params.TryGetValue(StringToHash(name), out v) && v is int ? (int)v : 0; }
        public void SetTrigger(string name) { Params[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { Params.Remove(StringToHash(name)); }

        public void Rebind() { m_HasState = false; if (m_Controller != null) SetState(0, 0, 0f, FirstClipLength()); }
    }
}
