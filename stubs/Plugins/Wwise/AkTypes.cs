// Stand-in for the Wwise sound engine's Unity integration: result codes and action enums, and the
// components the game looks for (AkGameObj on sounding objects, AkAudioListener on the listener).
// A reset of the engine stand-in (Host.Reset) also clears the sound engine's state.
using System.Runtime.CompilerServices;
using UnityEngine;

internal static class AkReset
{
    [ModuleInitializer]
    internal static void Register()
    {
        Host.Resetting += delegate { AkSoundEngine.ResetAll(); AkBankManager.ResetAll(); AkCallbackManager.ResetAll(); };
    }
}

public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
    AK_IDNotFound = 15,
}

public enum AkActionOnEventType
{
    AkActionOnEventType_Stop = 0,
    AkActionOnEventType_Pause = 1,
    AkActionOnEventType_Resume = 2,
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Linear = 4,
}

public class AkGameObj : MonoBehaviour
{
}

public class AkAudioListener : MonoBehaviour
{
}
