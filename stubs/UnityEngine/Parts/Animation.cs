// Stand-in for the Unity engine's legacy animation (Animation, AnimationState, AnimationClip) and the
// Animator (Animator, AnimatorStateInfo, RuntimeAnimatorController). Legacy states keep what the code sets
// (time, speed, wrap mode, playing) and do not advance by themselves; the Animator's current state advances
// its normalized time with the game clock (Time.time), over its clip's length (1 s when it has none).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    // A reference to engine-side state; `if (state)` tests that it exists.
    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference exists) { return (object)exists != null; }
    }

    public class AnimationClip : Object
    {
        float m_Length;

        public WrapMode wrapMode = WrapMode.Default;

        public AnimationClip() { }

        // The time of the last key of the clip's curves.
        public float length { get { return m_Length; } }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve == null || curve.length == 0) return;
            m_Length = Math.Max(m_Length, curve[curve.length - 1].time);
        }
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

        public float length { get { return clip != null ? clip.length : 0f; } }

        // Unless set: the clip's wrap mode, else the Animation's.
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
        // A copy made by Instantiate gets its own states when it first touches them.
        List<AnimationState> m_States = new List<AnimationState>();
        Animation m_StatesOwner;
        AnimationClip m_Clip;

        public WrapMode wrapMode = WrapMode.Default;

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

        public bool Play()
        {
            if (m_Clip == null) return false;
            return Play(m_Clip.name, PlayMode.StopSameLayer);
        }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null) return false;
            StopOthers(s);
            Start(s);
            return true;
        }

        // No blending in the stand-in: a cross-fade plays at once.
        public void CrossFade(string animation) { Play(animation, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength) { Play(animation, PlayMode.StopSameLayer); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

        // Nothing in the stand-in finishes on its own, so a queued state starts at once (PlayNow also stops the others).
        public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            AnimationState s = Find(animation);
            if (s == null) return null;
            if (queue == QueueMode.PlayNow) StopOthers(s);
            Start(s);
            return s;
        }

        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation, QueueMode.CompleteOthers); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }

        public void Stop()
        {
            foreach (AnimationState s in States) Halt(s);
        }
        public void Stop(string name)
        {
            AnimationState s = Find(name);
            if (s != null) Halt(s);
        }

        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

        AnimationState Find(string name)
        {
            if (name == null) return null;
            foreach (AnimationState s in States) if (s.name == name) return s;
            return null;
        }

        // All states are on one layer, so StopSameLayer and StopAll both stop every other state.
        void StopOthers(AnimationState keep)
        {
            foreach (AnimationState s in States) if (!ReferenceEquals(s, keep)) Halt(s);
        }

        static void Halt(AnimationState s) { s.enabled = false; s.time = 0f; s.weight = 0f; }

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

        public int nameHash { get { return m_FullPath; } }
        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h != 0 && (h == m_FullPath || h == m_ShortName);
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;

        // The current state: its hashes, its clip's length, and the clock reading its normalized time runs from.
        bool m_HasState;
        int m_FullPath, m_ShortName;
        float m_Length = 1f;
        float m_StartNormalized;
        float m_StartTime;

        float m_Speed = 1f;

        // A new speed applies from now on.
        public float speed
        {
            get { return m_Speed; }
            set
            {
                if (m_HasState) { m_StartNormalized = CurrentNormalizedTime(); m_StartTime = Time.time; }
                m_Speed = value;
            }
        }

        // Setting a controller starts its default state (hash 0) at time 0.
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_HasState = false;
                if (value != null) SetState(0, 0, 0f, ClipLength(null));
            }
        }

        // Unity's name hash (CRC-32 of the UTF-8 text).
        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (m_Controller == null || string.IsNullOrEmpty(stateName)) return;
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            string full = dot >= 0 ? stateName : "Base Layer." + stateName;
            SetState(StringToHash(full), StringToHash(shortName), normalizedTime, ClipLength(shortName));
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (m_Controller == null) return;
            SetState(stateNameHash, stateNameHash, normalizedTime, ClipLength(null));
        }

        // No normalized time given (negative infinity): a new state starts at 0, the current one keeps its time.
        void SetState(int fullPath, int shortName, float normalizedTime, float length)
        {
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = m_HasState && fullPath == m_FullPath ? CurrentNormalizedTime() : 0f;
            m_HasState = true;
            m_FullPath = fullPath;
            m_ShortName = shortName;
            m_Length = length > 0f ? length : 1f;
            m_StartNormalized = normalizedTime;
            m_StartTime = Time.time;
        }

        float CurrentNormalizedTime()
        {
            return m_StartNormalized + (Time.time - m_StartTime) * m_Speed / m_Length;
        }

        // The length of the controller's clip of that name, else of its first clip.
        float ClipLength(string name)
        {
            if (m_Controller == null) return 0f;
            AnimationClip first = null;
            foreach (AnimationClip c in m_Controller.animationClips)
            {
                if (c == null) continue;
                if (name != null && c.name == name) return c.length;
                if (first == null) first = c;
            }
            return first != null ? first.length : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (!m_HasState || m_Controller == null) return info;
            info.m_FullPath = m_FullPath;
            info.m_ShortName = m_ShortName;
            info.m_Length = m_Length;
            info.m_NormalizedTime = CurrentNormalizedTime();
            return info;
        }

        // The stand-in has no transitions, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
    }
}
