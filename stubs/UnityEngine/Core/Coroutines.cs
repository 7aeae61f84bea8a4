// Stand-in for the Unity engine's coroutines and yield instructions: a coroutine runs at once up to
// its first yield, then resumes by what it yielded (null: next frame; WaitForSeconds: scaled time;
// WaitForEndOfFrame: after LateUpdate and OnGUI; a Coroutine or IEnumerator: when that finishes;
// an AsyncOperation, WWW or CustomYieldInstruction: when done). It stops when its behaviour is
// destroyed or its object deactivated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        /// <summary>
        /// The deadline is fixed when the object is built and is never reset, so it counts from
        /// construction and a stored instance that is yielded again no longer waits, whereas
        /// Unity's WaitForSecondsRealtime starts counting when first checked, resets once finished
        /// so it can be reused, and exposes waitTime.
        /// </summary>
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal Coroutines.Wait m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal object m_WaitObject;
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Async, Custom }
        internal enum Phase { FixedUpdate, Normal, EndOfFrame }

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static int Count { get { return s_All.Count; } }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            s_All.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            for (int i = s_All.Count - 1; i >= 0; i--)
            {
                Coroutine c = s_All[i];
                if (ReferenceEquals(c.m_Owner, owner) && match(c))
                {
                    c.m_Done = true;
                    s_All.RemoveAt(i);
                }
            }
        }

        internal static void Clear() { s_All.Clear(); }

        // Runs the coroutine until its next yield (or its end).
        static void Advance(Coroutine c)
        {
            for (int guard = 0; guard < 100000; guard++)
            {
                if (c.m_Done) return;
                bool more;
                try
                {
                    more = c.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (c.m_Done) return;   // stopped from inside
                if (!more)
                {
                    Finish(c);
                    return;
                }
                if (!SetWait(c, c.m_Routine.Current)) return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_All.Remove(c);
            if (c.m_Waiters == null) return;
            foreach (Coroutine w in c.m_Waiters.ToArray())
                if (!w.m_Done) Advance(w);
        }

        // Records what the coroutine waits for; returns true when it should go on at once.
        static bool SetWait(Coroutine c, object y)
        {
            int frame = Time.frameCount;
            c.m_WaitObject = y;
            c.m_ResumeFrame = frame + 1;
            if (y == null)
            {
                c.m_Wait = Wait.NextFrame;
            }
            else if (y is WaitForSeconds w)
            {
                c.m_Wait = Wait.Seconds;
                c.m_ResumeTime = Time.time + w.m_Seconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.m_Wait = Wait.EndOfFrame;
                c.m_ResumeFrame = (Runtime.InStep && !Runtime.PastEndOfFrame) ? frame : frame + 1;
            }
            else if (y is WaitForFixedUpdate)
            {
                c.m_Wait = Wait.FixedUpdate;
            }
            else if (y is Coroutine other)
            {
                if (other.m_Done) return true;
                c.m_Wait = Wait.Coroutine;
                if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
                other.m_Waiters.Add(c);
            }
            else if (y is AsyncOperation)
            {
                c.m_Wait = Wait.Async;
            }
            else if (y is CustomYieldInstruction cy)
            {
                if (!cy.keepWaiting) return true;
                c.m_Wait = Wait.Custom;
            }
            else if (y is IEnumerator nested)
            {
                Coroutine child = new Coroutine { m_Owner = c.m_Owner, m_Routine = nested };
                s_All.Add(child);
                child.m_Waiters = new List<Coroutine> { c };
                c.m_Wait = Wait.Coroutine;
                c.m_WaitObject = child;
                Advance(child);
                // When the child finished at once, Finish has already advanced this coroutine.
                return false;
            }
            else
            {
                c.m_Wait = Wait.NextFrame;
            }
            return false;
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            int frame = Time.frameCount;
            switch (c.m_Wait)
            {
                case Wait.NextFrame:
                    return phase == Phase.Normal && frame >= c.m_ResumeFrame;
                case Wait.Seconds:
                    return phase == Phase.Normal && frame >= c.m_ResumeFrame && Time.time >= c.m_ResumeTime;
                case Wait.EndOfFrame:
                    return phase == Phase.EndOfFrame && frame >= c.m_ResumeFrame;
                case Wait.FixedUpdate:
                    return phase == Phase.FixedUpdate && frame >= c.m_ResumeFrame;
                case Wait.Async:
                    return phase == Phase.Normal && ((AsyncOperation)c.m_WaitObject).isDone;
                case Wait.Custom:
                    return phase == Phase.Normal && !((CustomYieldInstruction)c.m_WaitObject).keepWaiting;
                default:
                    return false;
            }
        }

        internal static void RunPhase(Phase phase)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy)
                {
                    c.m_Done = true;
                    s_All.Remove(c);
                    continue;
                }
                if (Ready(c, phase)) Advance(c);
            }
        }
    }
}
