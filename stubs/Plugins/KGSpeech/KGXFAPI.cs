// Stand-in for the Android Java speech plug-in (class com.braririx.KGSpeakerEx.KGXFAPI): there is no
// microphone, recogniser or speaker. It keeps the receiver given to InitXFForUnity and answers as the
// plug-in does, with JSON messages {"proto":..,"data":..} sent to that object on later frames (as
// UnitySendMessage delivers them): DoSpeechRecognize starts a recording (MODULE_RECORD_AUDIO_START),
// SpeechFinish ends it (MODULE_RECORD_AUDIO_END, data its length in ms; the encoded audio is what the
// KGAudio stand-in holds), playAudioBuffer plays the KGAudio buffer (MODULE_START_PLAY_AUDIO, then
// MODULE_END_PLAY_AUDIO). Nothing is recognised: a transcription is the host's or a test's to send.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

internal static class KGXFAPIStandIn
{
    static string s_szObject, s_szMethod;
    static float s_fRecordStart = -1f;
    static readonly List<KeyValuePair<int, string>> s_Queue = new List<KeyValuePair<int, string>>();

    [ModuleInitializer]
    internal static void Register()
    {
        AndroidJavaObject.Plugins["com.braririx.KGSpeakerEx.KGXFAPI"] = OnCall;
        // The receiver stays, as the Java side outlives an engine reset like the game's statics do.
        Host.Resetting += delegate { s_fRecordStart = -1f; s_Queue.Clear(); };
    }

    static object OnCall(AndroidJavaCall call)
    {
        switch (call.Member)
        {
            case "InitXFForUnity":
                s_szObject = (string)call.Args[3];
                s_szMethod = (string)call.Args[4];
                break;
            case "DoSpeechRecognize":
                s_fRecordStart = Time.time;
                Send("MODULE_RECORD_AUDIO_START", "", 1);
                break;
            case "SpeechFinish":
                if (s_fRecordStart >= 0f)
                    Send("MODULE_RECORD_AUDIO_END", ((int)((Time.time - s_fRecordStart) * 1000f)).ToString(), 1);
                s_fRecordStart = -1f;
                break;
            case "playAudioBuffer":
                Send("MODULE_START_PLAY_AUDIO", "", 1);
                Send("MODULE_END_PLAY_AUDIO", "", 2);
                break;
        }
        return null;
    }

    static void Send(string szProto, string szData, int nFrames)
    {
        if (s_szObject == null)
            return;
        if (s_Queue.Count == 0)
            Runtime.AddPoller(Deliver);
        s_Queue.Add(new KeyValuePair<int, string>(Time.frameCount + nFrames, "{\"proto\":\"" + szProto + "\",\"data\":\"" + szData + "\"}"));
    }

    static bool Deliver()
    {
        while (s_Queue.Count > 0 && s_Queue[0].Key <= Time.frameCount)
        {
            string szJson = s_Queue[0].Value;
            s_Queue.RemoveAt(0);
            GameObject go = GameObject.Find(s_szObject);
            if (go != null)
                go.SendMessage(s_szMethod, szJson);
        }
        return s_Queue.Count == 0;
    }
}
