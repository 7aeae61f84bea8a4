/*
 * Provides static voice chat controls that all depend on one flag, ms_bEnable, which Init fills by
 * asking the Lua side through LuaManager.Call. Init has to run before the rest. While the flag is
 * false, each guarded method returns at once with a fixed value: false for the mic and speaker
 * calls, 1 for most int calls, and 0 for the time, size, level, volume and play-state queries.
 * When the flag is true, the methods return the same fixed values or the current static flags.
 * GetEnterRoomResult alone ignores the flag and consults ms_apollo instead.
 */
using UnityEngine;
using XLua;

internal class ChatRoomMgr
{
	/// <summary>
	/// Public so callers can read the microphone state directly. OpenMic and CloseMic report this
	/// flag but do not change it.
	/// </summary>
	public static bool ms_bIsOpenMic = false;
	public static bool ms_bIsOpenSpeaker = false;

	// res
	private static bool ms_bCreatedEngine = false;

	// para
	private static bool ms_bMicStateBeforePause = false;
	private static bool ms_bSpeakerStateBeforePause = false;

	private static CApolloVoiceSys ms_apollo = null;
	private static int ms_nCurMode = 0;
	private static string ms_strCurVoiceFilePath = string.Empty;

	private static byte[] ms_arrFileId = new byte[512];

    /// <summary>
    /// Init stores IsEnable's answer here, and it stays false until then.
    /// </summary>
    public static bool ms_bEnable = false;
    /// <summary>
    /// Calls the Lua function ChatMgr:IsApolloEnable and uses only its first return value. A null
    /// or empty result, or a first value that is not a bool (for example the number 1), gives
    /// false.
    /// </summary>
    public static bool IsEnable()
    {
        bool bEnable = false;
        object[] vecRet = LuaManager.Call("ChatMgr:IsApolloEnable");
        if (vecRet != null && vecRet.Length > 0)
        {
            if (vecRet[0] is bool)
            {
                bEnable = (bool)vecRet[0];
            }
        }
        return bEnable;
    }

	public static void Init()
	{
        ms_bEnable = IsEnable();
        if (!ms_bEnable)
        {
            return;
        }
	}

	public static void UnInit()
	{
        if (!ms_bEnable)
        {
            return;
        }
	}

	public static void CreateEngine()
	{
        if (!ms_bEnable)
        {
            return;
        }
	}

	public static void DestroyEngine()
	{

        if (!ms_bEnable)
        {
            return;
        }
	}

	public static void EnterRoom(uint uRoomHighId, uint uRoomLowId, uint uRoomHighKey, uint uRoomLowKey,
		uint uBusinessId, int nIsLarge, int nPrivilege, short usMemberId, string strUrl1, string strUrl2, string strUrl3)
	{
        if (!ms_bEnable)
        {
            return;
        }
	}

	//退出房间
	public static void LeaveRoom(uint uRoomHighId, uint uRoomLowId, short usMemberId, int nIsLarge)
	{
        if (!ms_bEnable)
        {
            return;
        }
	}

	/// <summary>
	/// Returns ms_bIsOpenSpeaker as it stands, so true means the flag was already set, not that
	/// this call opened the speaker.
	/// </summary>
	public static bool OpenSpeaker()
	{
        if (!ms_bEnable)
        {
            return false;
        }

		return ms_bIsOpenSpeaker;
	}

	public static bool OpenMic()
	{
        if (!ms_bEnable)
        {
            return false;
        }

		return ms_bIsOpenMic;
	}

	public static bool CloseSpeaker()
	{
        if (!ms_bEnable)
        {
            return false;
        }

		return ms_bIsOpenSpeaker;
	}

	public static bool CloseMic()
	{
        if (!ms_bEnable)
        {
            return false;
        }

		return ms_bIsOpenMic;
	}

	public static void OnPause(bool bPause)
	{
        if (!ms_bEnable)
        {
            return;
        }
	}

	/// <summary>
	/// Checks ms_bCreatedEngine rather than ms_bEnable, and answers 4 while no engine is marked as
	/// created. Otherwise nIsLarge picks the query: exactly 1 asks for the big-room join result,
	/// and any other value, such as 0 or 2, asks for the normal join result.
	/// </summary>
	public static int GetEnterRoomResult(int nIsLarge)
	{
		if (!ms_bCreatedEngine)
			return 4;

		if (nIsLarge == 1)
			return ms_apollo.CallApolloVoiceSDK._GetJoinRoomBigResult();

		return ms_apollo.CallApolloVoiceSDK._GetJoinRoomResult();
	}

	/// <summary>
	/// Returns 1 on both paths and leaves ms_nCurMode unchanged.
	/// </summary>
	public static int SetMode(int nMode)
	{
        if (!ms_bEnable)
        {
            return 1;
        }


		return 1;
	}

	/// <summary>
	/// Skips the enable check, so it can be called before Init. The value starts at 0.
	/// </summary>
	public static int GetMode()
	{
		return ms_nCurMode;
	}

	public static int SetServiceInfo(int nIP0, int nIP1, int nIP2, int nIP3, int nPort, int nTimeout)
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		if (!ms_bCreatedEngine)
			return 1;


		return 1;
	}

	public static int SetAuthkey(byte[] arrAuthkey)
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		if (!ms_bCreatedEngine)
			return 1;


		return 1;
	}

	public static int StartRecord(string strFilePath)
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		return 1;
	}

	public static int StopRecord(bool bAutoSend)
	{
        if (!ms_bEnable)
        {
            return 1;
        }


		return 1;
	}

	/// <summary>
	/// Has no enable check and returns an empty string until ms_strCurVoiceFilePath is assigned.
	/// </summary>
	public static string GetCurVoiceFile()
	{
		return ms_strCurVoiceFilePath;
	}

	public static int GetCurVoiceFileTime()
	{
        if (!ms_bEnable)
        {
            return 0;
        }

		return 0;
	}

	public static int GetCurVoiceFileSize()
	{
        if (!ms_bEnable)
        {
            return 0;
        }


		return 0;
	}

	public static int SendVoiceFile(string strFilePath)
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		return 1;
	}

	public static int DownloadVoiceFile(string strFilePath, string strFileId)
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		return 1;
	}

	public static int GetVoiceUploadState()
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		return 1;
	}

	public static int GetVoiceDownloadState()
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		return 1;
	}

	public static string GetCurVoiceFileId()
	{
        if (!ms_bEnable)
        {
            return string.Empty;
        }

		return string.Empty;
	}

	public static int PlayeVoiceFile(string strFilePath)
	{
        if (!ms_bEnable)
        {
            return 1;
        }

		return 1;
	}

	public static int StopPlayVoiceFile()
	{
        if (!ms_bEnable)
        {
            return 1;
        }


		return 1;
	}

	public static int GetPlayVoiceState()
	{
        if (!ms_bEnable)
        {
            return 0;
        }

		return 0;
	}

	// 得到麦克风音量等级
	public static int GetMicLevel()
	{
        if (!ms_bEnable)
        {
            return 0;
        }

		return 0;
	}

	public static int SetSpeakerVolume(int nVol)
	{
        if (!ms_bEnable)
        {
            return 0;
        }

		return 0;
	}
}
