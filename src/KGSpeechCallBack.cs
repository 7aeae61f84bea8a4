/*
 * Receives the Java speech plugin's JSON messages and reports each voice session to Lua.
 * CreateSDKManager builds the single instance that the static methods use, and it must run before
 * them. StartListen marks recording and transcription as both pending. MODULE_RECORD_AUDIO_END and
 * MODULE_XF_GET_TEXT (or its error) each complete one half. When both halves are done,
 * Ui:OnVoice2TxtResult is called at once. When only one is done, Update reports whatever there is
 * once WAIT_RESULT_TIME_OUT has passed.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine;

public class KGSpeechCallBack : MonoBehaviour
{
    /// <summary>
    /// Compared with differences of GameWorld.m_nLogicTickTime.
    /// </summary>
    public static double WAIT_RESULT_TIME_OUT = 4000;//毫秒
    string m_strListenResult = string.Empty;
    uint m_uFileIdHigh = 0;
    uint m_uFileIdLow = 0;
    long m_lVoiceTime = 0;

    string m_strVoiceFilePath = string.Empty;
    // 这个是在超时的时候考虑的添加的条件。超时的时候就判断是否语音结束以及翻译是否结束，
    // 然后给lua层设置已经结束了，这样在点击发送的时候就可以保证语音停止。现在发现，如果没有这些检查，
    // 容易出现，翻译没有完成就发送了（发送空文本），然后导致翻译结果需要一会才能返回。然后由于语音退出被取消了，
    // 所以翻译结果都不处理，发送的消息给的就是空白内容。

    bool m_bTranslateEnd = true;
    bool m_bVoiceRecordEnd = true;

    /// <summary>
    /// 0 means no timeout is pending. Otherwise it holds the tick at which the first half finished.
    /// </summary>
    double m_fLastResultTick = 0;

    private void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // For example, a half that finished at tick 10000 is reported once the tick passes 14000,
        // possibly with empty text, and the timer is then cleared.
        if (m_fLastResultTick > 0 &&
           GameWorld.m_nLogicTickTime - m_fLastResultTick > WAIT_RESULT_TIME_OUT)
        {
            LuaManager.Call("Ui:OnVoice2TxtResult", m_strListenResult, m_uFileIdHigh,
                m_uFileIdLow, m_strVoiceFilePath, m_lVoiceTime);
            m_fLastResultTick = 0;
        }
    }

    public static void CreateSDKManager()
    {
        ms_obj = new GameObject("KGSpeechCallBack");
        ms_callback = ms_obj.AddComponent<KGSpeechCallBack>();
        DontDestroyOnLoad(ms_obj);
    }

    static GameObject ms_obj = null;
    static KGSpeechCallBack ms_callback = null;

    public static string GetVoiceFilePath(uint uFileIdHigh, uint uFileIdLow)
    {
        // The two ids are joined in decimal with an underscore between them. For example, 12 and
        // 345 give voice/12_345.voice.
        return ToolFunction.LibarayPath + "/voice/" + uFileIdHigh + "_" + uFileIdLow + ".voice";
    }

    public static void ClearVoiceFiles()
    {
        string szDir = ToolFunction.LibarayPath + "/voice/";
        if (Directory.Exists(szDir))
        {
            // Removes the whole directory recursively, then recreates it empty.
            Directory.Delete(szDir, true);
        }
        Directory.CreateDirectory(szDir);
    }

    public static void StartListen(uint uFileIdHigh, uint uFileIdLow)
    {
        // `&&` binds tighter than `||`, so this is true when exactly one flag is set. The previous
        // session is half finished, so its partial result is reported before the state is
        // overwritten.
        if (ms_callback.m_bTranslateEnd
            && !ms_callback.m_bVoiceRecordEnd
            || !ms_callback.m_bTranslateEnd
            && ms_callback.m_bVoiceRecordEnd)
        {
            LuaManager.Call("Ui:OnVoice2TxtResult", ms_callback.m_strListenResult, ms_callback.m_uFileIdHigh, ms_callback.m_uFileIdLow, 
                ms_callback.m_strVoiceFilePath, ms_callback.m_lVoiceTime);
        }

        ms_callback.m_fLastResultTick = 0;
        ms_callback.m_uFileIdHigh = uFileIdHigh;
        ms_callback.m_uFileIdLow = uFileIdLow;
        ms_callback.m_strListenResult = string.Empty;
        ms_callback.m_strVoiceFilePath = GetVoiceFilePath(uFileIdHigh, uFileIdLow);
        // Ensures the directory exists before MODULE_RECORD_AUDIO_END writes the file.
        Directory.CreateDirectory(ToolFunction.LibarayPath + "/voice/");
        ms_callback.m_bTranslateEnd = false;
        ms_callback.m_bVoiceRecordEnd = false;
    }

    public static string GetCurRecordVoicePath()
    {
        return ms_callback.m_strVoiceFilePath;
    }

    public static string GetCurVoiceText()
    {
        return ms_callback.m_strListenResult;
    }

    /// <summary>
    /// Runs after each half finishes. It either reports immediately or starts the timeout that
    /// Update checks.
    /// </summary>
    void OnResultCheck()
    {
        if (m_bTranslateEnd && m_bVoiceRecordEnd)
        {
            m_fLastResultTick = 0;
            LuaManager.Call("Ui:OnVoice2TxtResult", m_strListenResult, m_uFileIdHigh,
                m_uFileIdLow, m_strVoiceFilePath, m_lVoiceTime);
        }
        else
        {
            m_fLastResultTick = GameWorld.m_nLogicTickTime;
        }
    }

    private void SpeechCallback(string jsonMsg)
    {
        LitJson.JsonData pJsonData = LitJson.JsonMapper.ToObject(jsonMsg);
        //模块标识，当初约定好的标识
        string strProto = (string)pJsonData["proto"];
        switch (strProto)
        {
            case "MODULE_ON_LEXICON_UPDATE_RESULT":
                string szResult = (string)pJsonData["data"];
                Debug.Log(string.Format("MODULE_ON_LEXICON_UPDATE_RESULT:{0}", szResult));
                break;
            case "MODULE_XF_GET_TEXT":
                m_strListenResult = (string)pJsonData["data"];
                m_bTranslateEnd = true;
                OnResultCheck();
                break;
            case "MODULE_RECORD_AUDIO_START":
                break;
            case "MODULE_AUDIO_TEXT":
                //do nothing
                break;
            case "MODULE_RECORD_AUDIO_END":
                {
                    string szVoiceTime = (string)pJsonData["data"];
                    // A value that cannot be parsed leaves m_lVoiceTime at 0.
                    long.TryParse(szVoiceTime, out m_lVoiceTime);
                    FileStream fs = null;
                    // GetEncodeData must run first, because it updates the length that
                    // GetEncodeDataLen returns.
                    IntPtr pEncodeData = ValnoBex.instance.GetEncodeData();
                    int nLen = ValnoBex.instance.GetEncodeDataLen();
                    if (nLen > 0 && pEncodeData != IntPtr.Zero)
                    {
                        try
                        {
                            byte[] btClipData = new byte[nLen];
                            Marshal.Copy(pEncodeData, btClipData, 0, nLen);
                            // A write failure is only logged, and the ids and path are kept.
                            fs = File.Create(m_strVoiceFilePath);
                            fs.Write(btClipData, 0, btClipData.Length);
                            fs.Close();
                        }
                        catch (Exception e)
                        {
                            Debug.Log("voice file exception");
                            Debug.LogError(e.Message);
                            if (fs != null)
                                fs.Close();
                        }
                    }
                    else
                    {
                        // With no encoded data, the report carries zero ids and an empty path.
                        m_uFileIdHigh = 0;
                        m_uFileIdLow = 0;
                        m_strVoiceFilePath = string.Empty;
                    }
                    if(pEncodeData != IntPtr.Zero)
                    {
                        // The unmanaged buffer is freed whether or not the file write succeeded.
                        ValnoBex.instance.FreeEncodeData(pEncodeData);
                    }
                    // The recording half counts as done even when no file was written.
                    m_bVoiceRecordEnd = true;
                    OnResultCheck();
                    break;
                }
            case "MODULE_START_PLAY_AUDIO":
                LuaManager.Call("ChatMgr:OnVoicePlayStart");
                break;
            case "MODULE_END_PLAY_AUDIO":
                LuaManager.Call("ChatMgr:OnVoicePlayEnd");
                break;
            case "MODULE_ON_RECORD_CHANGED_VOLUME":
                {
                    //音量变化回调，收音机当前音强（注意：数值已经归一化处理，开发者可直接映射为音柱或者音浪BToast进度条等UI显示效果）音强范围（0~100）
                    string szVolume = (string)pJsonData["data"];
                    int nVolume = 0;
                    // The volume is 0 to 100. Unparsable text gives 0.
                    int.TryParse(szVolume, out nVolume);
                    LuaManager.Call("ChatMgr:OnVoiceRecordChangeVolume", nVolume);
                    break;
                }
            case "MODULE_ON_PLAY_CHANGED_VOLUME":
                {
                    //音量变化回调，收音机当前音强（注意：数值已经归一化处理，开发者可直接映射为音柱或者音浪BToast进度条等UI显示效果）音强范围（0~100）
                    string szVolume = (string)pJsonData["data"];
                    int nVolume = 0;
                    int.TryParse(szVolume, out nVolume);
                    LuaManager.Call("ChatMgr:OnVoicePlayChangeVolume", nVolume);
                    break;
                }
            case "MODULE_XF_ON_ERROR":
                // A recognition error still completes the transcription half, so the report goes
                // out with whatever text is held.
                m_bTranslateEnd = true;
                OnResultCheck();
                break;
            case "MODULE_RECORD_AUDIO_ERROR":
                {
                    string szError = (string)pJsonData["data"];
                    LuaManager.Call("ChatMgr:OnVoiceError", szError);
                    break;
                }
            default:
                break;
        }
    }
}
