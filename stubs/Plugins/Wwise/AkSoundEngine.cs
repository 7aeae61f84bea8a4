// Stand-in for the Wwise sound engine's AkSoundEngine: no audio is produced. It keeps in memory the
// events playing on each game object (PostEvent adds one with a new playing id; stop actions and
// StopAll remove them; pause and resume mark them) and each object's output bus volume, so the
// host or a test can read back what would be sounding.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public class PlayingEvent
    {
        public uint playingId;
        public string eventName;
        public GameObject gameObject;
        public bool paused;
    }

    static readonly List<PlayingEvent> s_Playing = new List<PlayingEvent>();
    static readonly Dictionary<GameObject, float> s_BusVolume = new Dictionary<GameObject, float>();
    static uint s_nNextPlayingId = 1;

    internal static void ResetAll() { s_Playing.Clear(); s_BusVolume.Clear(); s_nNextPlayingId = 1; }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        PlayingEvent e = new PlayingEvent();
        e.playingId = s_nNextPlayingId++;
        e.eventName = eventName;
        e.gameObject = gameObject;
        s_Playing.Add(e);
        return e.playingId;
    }

    public static void StopAll()
    {
        s_Playing.Clear();
    }

    public static void StopAll(GameObject gameObject)
    {
        s_Playing.RemoveAll(e => ReferenceEquals(e.gameObject, gameObject));
    }

    public static AKRESULT ExecuteActionOnEvent(string eventName, AkActionOnEventType actionType, GameObject gameObject)
    {
        return ExecuteActionOnEvent(eventName, actionType, gameObject, 0, AkCurveInterpolation.AkCurveInterpolation_Linear);
    }

    /// <summary>Applies the action to that event's instances on the object; the fade time has no audible effect here.</summary>
    public static AKRESULT ExecuteActionOnEvent(string eventName, AkActionOnEventType actionType, GameObject gameObject, int transitionDuration, AkCurveInterpolation fadeCurve)
    {
        if (actionType == AkActionOnEventType.AkActionOnEventType_Stop)
        {
            s_Playing.RemoveAll(e => e.eventName == eventName && ReferenceEquals(e.gameObject, gameObject));
            return AKRESULT.AK_Success;
        }
        foreach (PlayingEvent e in s_Playing)
            if (e.eventName == eventName && ReferenceEquals(e.gameObject, gameObject))
                e.paused = actionType == AkActionOnEventType.AkActionOnEventType_Pause;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetGameObjectOutputBusVolume(GameObject gameObject, float volume)
    {
        if (ReferenceEquals(gameObject, null))
            return AKRESULT.AK_Fail;
        s_BusVolume[gameObject] = volume;
        return AKRESULT.AK_Success;
    }

    // Read-back for the host and tests.

    public static List<PlayingEvent> GetPlayingEvents(GameObject gameObject)
    {
        return s_Playing.FindAll(e => ReferenceEquals(e.gameObject, gameObject));
    }

    public static bool IsPlaying(string eventName, GameObject gameObject)
    {
        return s_Playing.Exists(e => e.eventName == eventName && ReferenceEquals(e.gameObject, gameObject) && !e.paused);
    }

    /// <summary>The object's output bus volume (1 until set).</summary>
    public static float GetGameObjectOutputBusVolume(GameObject gameObject)
    {
        float v;
        return s_BusVolume.TryGetValue(gameObject, out v) ? v : 1f;
    }
}
