// Stand-in for the Wwise Unity integration's AkCallbackManager: the callback delegate types and the
// queue of engine callbacks, delivered on the main thread. A hidden object with a pump component
// delivers, once a frame, the callbacks queued in earlier frames; the host or a test may call
// PostCallbacks to deliver all queued callbacks at once.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkCallbackManager
{
    public delegate void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie);

    static readonly List<KeyValuePair<int, Action>> s_Queue = new List<KeyValuePair<int, Action>>();
    static AkCallbackPump s_Pump;

    internal static void ResetAll() { s_Queue.Clear(); }

    internal static void Enqueue(Action callback)
    {
        s_Queue.Add(new KeyValuePair<int, Action>(Time.frameCount, callback));
        if (s_Pump == null)
        {
            GameObject go = new GameObject("AkCallbackPump");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Pump = go.AddComponent<AkCallbackPump>();
        }
    }

    /// <summary>Delivers all callbacks queued so far; returns how many.</summary>
    public static int PostCallbacks()
    {
        return Deliver(int.MaxValue);
    }

    internal static int Deliver(int beforeFrame)
    {
        List<Action> now = new List<Action>();
        s_Queue.RemoveAll(delegate (KeyValuePair<int, Action> e)
        {
            if (e.Key >= beforeFrame)
                return false;
            now.Add(e.Value);
            return true;
        });
        foreach (Action a in now)
            a();
        return now.Count;
    }
}

internal class AkCallbackPump : MonoBehaviour
{
    void Update()
    {
        AkCallbackManager.Deliver(Time.frameCount);
    }
}
