/*
 * Runs coroutines for static code: they run on one hidden MonoBehaviour that lives on a
 * DontDestroyOnLoad GameObject created on first use (and again if it was destroyed).
 * CreateCoroutine gives a CoroutineState that can be started, stopped, paused and resumed, and
 * that tells through Finished whether it was stopped (true) or ran out (false).
 */
using System.Collections;
using UnityEngine;

public static class CoroutineManager
{
    public const string HOST_NAME = "__CoroutineManager";

    /// <summary>The component the coroutines run on.</summary>
    public class CoroutineHost : MonoBehaviour
    {
    }

    private static CoroutineHost s_Host = null;

    private static CoroutineHost Host
    {
        get
        {
            if (s_Host == null)
            {
                GameObject obj = new GameObject(HOST_NAME);
                Object.DontDestroyOnLoad(obj);
                s_Host = obj.AddComponent<CoroutineHost>();
            }
            return s_Host;
        }
    }

    /// <summary>
    /// Starts the coroutine at once (up to its first yield). Yield on the result to wait until
    /// it has ended.
    /// </summary>
    public static UnityEngine.Coroutine FTStartCoroutine(IEnumerator routine)
    {
        return Host.StartCoroutine(routine);
    }

    /// <summary>A coroutine that is not running yet; Start runs it.</summary>
    public static CoroutineState CreateCoroutine(IEnumerator routine)
    {
        return new CoroutineState(routine);
    }

    public class CoroutineState
    {
        public delegate void FinishedHandler(bool manual);

        /// <summary>Raised once per run: manual is true when Stop ended it, false when it ran out.</summary>
        public event FinishedHandler Finished;

        private IEnumerator m_Routine;
        private UnityEngine.Coroutine m_Handle;
        private bool m_bRunning;
        private bool m_bPaused;

        public CoroutineState(IEnumerator routine)
        {
            m_Routine = routine;
        }

        public bool Running { get { return m_bRunning; } }

        public bool Paused { get { return m_bPaused; } }

        /// <summary>Starts the coroutine; does nothing while it is already running.</summary>
        public void Start()
        {
            if (m_bRunning)
            {
                return;
            }
            m_bRunning = true;
            m_bPaused = false;
            m_Handle = FTStartCoroutine(Run());
        }

        /// <summary>Ends the coroutine at once and raises Finished(true).</summary>
        public void Stop()
        {
            if (!m_bRunning)
            {
                return;
            }
            m_bRunning = false;
            m_bPaused = false;
            if (m_Handle != null && s_Host != null)
            {
                s_Host.StopCoroutine(m_Handle);
            }
            m_Handle = null;
            RaiseFinished(true);
        }

        /// <summary>While paused the coroutine is not stepped (it waits frame by frame).</summary>
        public void Pause()
        {
            if (m_bRunning)
            {
                m_bPaused = true;
            }
        }

        public void Unpause()
        {
            m_bPaused = false;
        }

        private IEnumerator Run()
        {
            while (m_bRunning)
            {
                if (m_bPaused)
                {
                    yield return null;
                    continue;
                }
                if (m_Routine == null || !m_Routine.MoveNext())
                {
                    break;
                }
                // Stop may have been called from inside the step; it has already reported.
                if (!m_bRunning)
                {
                    yield break;
                }
                yield return m_Routine.Current;
            }
            if (m_bRunning)
            {
                m_bRunning = false;
                m_Handle = null;
                RaiseFinished(false);
            }
        }

        private void RaiseFinished(bool bManual)
        {
            FinishedHandler handler = Finished;
            if (handler != null)
            {
                handler(bManual);
            }
        }
    }
}
