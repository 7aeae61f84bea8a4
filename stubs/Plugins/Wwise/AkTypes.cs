// Stand-in for the Wwise sound engine's Unity integration: result codes and action enums, and the
// components the game looks for (AkGameObj on sounding objects, AkAudioListener on the listener).
using UnityEngine;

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
