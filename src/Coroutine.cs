/*
 * Wraps a coroutine state from CoroutineManager so callers can start, stop, pause, resume and
 * query it, and passes the manager's finished signal on through its own Finished event.
 */
using System.Collections;
using System.Collections.Generic;

public class Coroutine
{
    public delegate void FinishedHandler(bool manual);

    private CoroutineManager.CoroutineState task;

    public event FinishedHandler Finished;

    public Coroutine(IEnumerator c, bool autoStart = true)
    {
        task = CoroutineManager.CreateCoroutine(c);
        task.Finished += TaskFinished;
        // With autoStart false, nothing runs until Start is called.
        if (autoStart)
        {
            Start();
        }
    }

    public bool Running
    {
        get
        {
            return task.Running;
        }
    }

    public bool Paused
    {
        get
        {
            return task.Paused;
        }
    }

    public void Start()
    {
        task.Start();
    }

    public void Stop()
    {
        task.Stop();
    }

    public void Pause()
    {
        task.Pause();
    }

    public void Unpause()
    {
        task.Unpause();
    }

    private void TaskFinished(bool manual)
    {
        // The handler goes into a local first, so a subscriber leaving between the check and the
        // call can't cause a null call.
        FinishedHandler handler = Finished;
        if (handler != null)
        {
            handler(manual);
        }
    }
}
