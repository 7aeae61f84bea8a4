/*
 * Plays, stops and pauses Wwise events by numeric ID, using a table loaded from Setting/Sound.tab
 * that maps each ID to a bank and an event name. Banks are loaded on first use and tracked per
 * name in SoundAsyncBank (none, loading, finish); plays requested while a bank is loading are
 * queued on the target object's SoundObj and posted later from BankCallback. Each posted ID is
 * recorded on the SoundObj so it can be stopped when that object is destroyed. Sounds go to UI,
 * scene, dialogue and other child objects of the audio listener; Init loads the table before
 * UpdateWwiseGlobal creates those objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CoreInterface;

/// <summary>
/// One row of Sound.tab: the SoundID, Bank and Sound columns give the lookup key, the bank to load
/// and the event to post.
/// </summary>
public class SoundTemplate
{
    public readonly int m_nID;
    public readonly string m_szBank;
    public readonly string m_szSoundEvent;

    public SoundTemplate(TabFile TbFile,int nLine)
    {
        TbFile.GetInteger(nLine, "SoundID", 0, out this.m_nID);
        this.m_szBank = TbFile.GetCell(nLine, "Bank");
        this.m_szSoundEvent = TbFile.GetCell(nLine, "Sound");
    }
}

/// <summary>
/// Load state of one bank plus the plays waiting for it, keyed by async ID and pointing at the
/// SoundObj that holds each queued template.
/// </summary>
public class SoundAsyncBank
{
    public string m_szBank;
    public SoundDataState m_eState;
    public Dictionary<int, SoundObj> m_LoadSoundObj;

    public SoundAsyncBank()
    {
        this.m_szBank = string.Empty;
        this.m_eState = SoundDataState.none;
        this.m_LoadSoundObj = new Dictionary<int, SoundObj>();
    }

    public void AddSoundAsyncObj(GameObject GameObj, SoundTemplate SoundTemp)
    {
        SoundObj SoundObjTemp = SoundManager.CheckSoundObj(GameObj);

        // A single global counter, so each queued play gets a key unique across all banks. The
        // same key is used in the object's m_SoundEvent and in this bank's m_LoadSoundObj: two
        // queued plays on one object get keys 1 and 2, both mapping back to that object.
        SoundManager.m_nAsyncID++;

        SoundObjTemp.m_SoundEvent[SoundManager.m_nAsyncID] = SoundTemp;
        this.m_LoadSoundObj[SoundManager.m_nAsyncID] = SoundObjTemp;
    }
}

public class SoundManager
{
    /// <summary>
    /// Null until LoadSoundSetting runs; IsCanPlaySound treats null as "not ready".
    /// </summary>
    private static Dictionary<int, SoundTemplate> m_DicSoundSet;

    /// <summary>
    /// Entries are created lazily by GetASynBankInfo and removed on unload or on a failed load.
    /// </summary>
    private static Dictionary<string, SoundAsyncBank> m_SoundBank = new Dictionary<string, SoundAsyncBank>();

    /// <summary>
    /// Listener object and default emitter when a caller passes no GameObject; the four channel
    /// objects below are its children.
    /// </summary>
    public static GameObject m_WwiseGlobal;
    public static GameObject m_WwiseUI;
    public static GameObject m_SceneSound;
    public static GameObject m_OtherSound;
    public static GameObject m_DialogueSound;

    /// <summary>
    /// Kept only so PlayUISound and PlayOtherSound can skip posting when the volume is at or below
    /// 0.01.
    /// </summary>
    private static float m_fOtherVolume;
    private static float m_fUIVolume;

    public static int m_nAsyncID;

    public static bool m_bClearSoundBank;

    public static void Init()
    {
        m_bClearSoundBank = true;

        m_fOtherVolume = 1.0f;
        m_fUIVolume = 1.0f;

        if (m_SoundBank == null)
        {
            m_SoundBank = new Dictionary<string, SoundAsyncBank>();
        }

        m_nAsyncID = 0;

        // Order matters: UpdateWwiseGlobal plays and stops sound ID 1 on new channel objects,
        // which needs the table loaded.
        LoadSoundSetting();
        UpdateWwiseGlobal();
    }

    public static void Clear()
    {
        if (m_SoundBank == null)
        {
            return;
        }

        // Stops every playing sound before the banks behind them are unloaded.
        StopUIAllSound();
        StopSceneAllSound();
        StopOtherAllSound();
        StopAllDialogueSound();
        StopAllSound();

        // The keys are copied first because RemoveASynBankInfo changes the dictionary inside the
        // loop.
        List<string> DelBank = new List<string>(m_SoundBank.Keys);
        int Count = DelBank.Count;
        for (int i = 0; i < Count; ++i)
        {
            string szBank = DelBank[i];
            if (szBank == null)
            {
                continue;
            }

            SoundAsyncBank AsyncInfo = GetASynBankInfo(szBank);
            if (AsyncInfo == null)
            {
                continue;
            }

            // Only fully loaded banks are unloaded and forgotten; banks that are loading or were
            // never loaded keep their entries.
            if (AsyncInfo.m_eState != SoundDataState.finish)
            {
                continue;
            }

            AkBankManager.UnloadBank(szBank);
            RemoveASynBankInfo(szBank);
        }

        // Processes the unloads queued by UnloadBank above.
        AkBankManager.DoUnloadBanks();
    }

    public static bool IsCanPlaySound()
    {
        if (m_DicSoundSet == null)
        {
            return false;
        }

        return true;
    }

    public static void LoadSoundSetting()
    {
        m_DicSoundSet = new Dictionary<int, SoundTemplate>();

        TabFile TbTempFile = new TabFile();

        // On load failure the dictionary stays empty but non-null, so IsCanPlaySound still returns
        // true and every lookup misses and logs an error.
        if( !TbTempFile.LoadFile("Setting/Sound.tab" ) )
            return;

        // Starts at row 2, so row 1 is never read as a sound; rows run up to nRowCount inclusive.
        // A repeated SoundID keeps the later row.
        for (int i = 2; i <= TbTempFile.nRowCount; i++)
        {
            SoundTemplate Temp = new SoundTemplate(TbTempFile, i);
            m_DicSoundSet[Temp.m_nID] = Temp;
        }
    }

    public static SoundTemplate GetSoundTemplate(int nSoundID)
    {
        SoundTemplate SoundTemp = null;

        // Unknown IDs return null. LoadSoundSetting must have run first, or the dictionary is null
        // here.
        m_DicSoundSet.TryGetValue(nSoundID, out SoundTemp);

        return SoundTemp;
    }

    public static void PlayUISound(int nSoundID)
    {
        // Non-positive IDs and a muted UI channel (volume at or below 0.01) return without posting
        // anything.
        if (nSoundID <= 0 )
        {
            return;
        }

        if (m_fUIVolume <= 0.01f)
        {
            return;
        }

        PlaySound(nSoundID, m_WwiseUI);
    }

    public static void StopUIAllSound()
    {
        if (m_WwiseUI == null)
        {
            return;
        }

        AkSoundEngine.StopAll(m_WwiseUI);
    }

    public static void StopAllSound()
    {
        AkSoundEngine.StopAll();
    }

    public static void PlaySound(int nSoundID, GameObject GameObj = null)
    {
        if (!IsCanPlaySound())
        {
            return;
        }

        SoundTemplate SoundTemp = GetSoundTemplate(nSoundID);
        if (SoundTemp == null)
        {
            CoreInterface.CoreDll.Log(CLogType.eLogError, "PlaySound Not Sound ID", nSoundID);
            return;
        }

        // A null target falls back to the listener object, as in StopSound, PauseSound and
        // ResumeSound.
        if (GameObj == null)
        {
            GameObj = m_WwiseGlobal;
        }

        // Created even when the play is queued, since the queue lives on this component.
        SoundObj SoundObjTemp = CheckSoundObj(GameObj);
        SoundAsyncBank AsyncInfo = GetASynBankInfo(SoundTemp.m_szBank);
        if (AsyncInfo.m_eState == SoundDataState.none)
        {
            AkCallbackManager.BankCallback BankCB = new AkCallbackManager.BankCallback(BankCallback);
            // A true result marks the bank finished and the event posts at once; false marks it
            // loading and the play waits for BankCallback.
            bool bLoaded = AkBankManager.LoadBankAsync(SoundTemp.m_szBank, BankCB);

            SoundDataState eState = SoundDataState.loading;
            if (bLoaded)
            {
                eState = SoundDataState.finish;
            }

            AsyncInfo.m_eState = eState;
        }

        if (AsyncInfo.m_eState == SoundDataState.loading)
        {
            // Queued under a new async ID; BankCallback posts it once the bank is ready.
            AsyncInfo.AddSoundAsyncObj(GameObj, SoundTemp);
        }
        else
        {
            AkSoundEngine.PostEvent(SoundTemp.m_szSoundEvent, GameObj);
            // Recorded so SoundObj.OnDestroy can stop it later.
            SoundObjTemp.AddPlaySound(SoundTemp.m_nID);
        }
    }

    /// <summary>
    /// Adds the component on first use and calls Init, because its collections are created in Init
    /// rather than in field initializers.
    /// </summary>
    public static SoundObj CheckSoundObj(GameObject GameObj)
    {
        SoundObj SoundObjTemp = GameObj.GetComponent<SoundObj>();
        if (SoundObjTemp == null)
        {
            SoundObjTemp = GameObj.AddComponent<SoundObj>();
            SoundObjTemp.Init();
        }

        return SoundObjTemp;
    }

    public static void RemoveAsyncObj(string szBank, int nId)
    {
        // Called from SoundObj.OnDestroy so a destroyed object is no longer posted to when the
        // bank finishes. An unknown bank name creates an empty entry.
        SoundAsyncBank AsyncInfo = GetASynBankInfo(szBank);
        if (AsyncInfo.m_LoadSoundObj.ContainsKey(nId))
        {
            AsyncInfo.m_LoadSoundObj.Remove(nId);
        }
    }

    /// <summary>
    /// The bank name arrives as the cookie. On failure the bank entry is dropped so the next play
    /// retries the load; queued plays on its objects are dropped, not posted.
    /// </summary>
    static void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie)
    {
        string szBank = (string)in_Cookie;
        if (szBank == null)
        {
            return;
        }

        SoundAsyncBank AsyncInfo = GetASynBankInfo(szBank);

        if (in_eLoadResult != AKRESULT.AK_Success)
        {
            // Each queued async ID is removed from the object that held it, so those plays never
            // post.
            foreach (KeyValuePair<int, SoundObj> kv in AsyncInfo.m_LoadSoundObj)
            {
                kv.Value.m_SoundEvent.Remove(kv.Key);
            }
            AsyncInfo.m_eState = SoundDataState.none;
            RemoveASynBankInfo(szBank);
            return;
        }

        AsyncInfo.m_eState = SoundDataState.finish;

        foreach (SoundObj SoundObjTemp in AsyncInfo.m_LoadSoundObj.Values)
        {
            // Keys are copied because entries are removed inside the loop. Only entries for this
            // bank are posted; an object waiting on two banks keeps the entries for the other one.
            // An object queued twice appears twice in Values, but the second pass finds its
            // entries already removed.
            List<int> DelId = new List<int>(SoundObjTemp.m_SoundEvent.Keys);
            int Count = DelId.Count;
            for (int i = 0; i < Count; ++i)
            {
                int nId = DelId[i];
                SoundTemplate SoundTemp = SoundObjTemp.m_SoundEvent[nId];
                if (SoundTemp.m_szBank == szBank)
                {
                    AkSoundEngine.PostEvent(SoundTemp.m_szSoundEvent, SoundObjTemp.gameObject);

                    SoundObjTemp.m_SoundEvent.Remove(nId);
                    SoundObjTemp.AddPlaySound(SoundTemp.m_nID);
                }
            }
        }

        // All waiting plays for this bank have now been posted or belonged elsewhere, so the queue
        // is emptied.
        AsyncInfo.m_LoadSoundObj.Clear();
    }

    public static SoundAsyncBank GetASynBankInfo(string szBank)
    {
        SoundAsyncBank AsyncInfo = null;
        // Get-or-create: the result is never null, but a null bank name makes the dictionary
        // throw.
        if (!m_SoundBank.TryGetValue(szBank, out AsyncInfo))
        {
            AsyncInfo = new SoundAsyncBank();
            AsyncInfo.m_szBank = szBank;

            m_SoundBank[szBank] = AsyncInfo;
        }

        return AsyncInfo;
    }

    public static void RemoveASynBankInfo(string szBank)
    {
        if (!m_SoundBank.ContainsKey(szBank))
        {
            return;
        }

        m_SoundBank.Remove(szBank);
    }

    /// <summary>
    /// nDuration is the stop fade passed to Wwise, in milliseconds, with a linear curve.
    /// bRemoveSelf false skips the SoundObj bookkeeping; OnDestroy relies on that while it
    /// enumerates its own set.
    /// </summary>
    public static void StopSound(int nSoundID, GameObject GameObj = null, int nDuration = 1 , bool bRemoveSelf = true)
    {
        SoundTemplate SoundTemp = GetSoundTemplate(nSoundID);
        if (SoundTemp == null)
        {
            CoreInterface.CoreDll.Log(CLogType.eLogError, "StopSound Not Sound ID", nSoundID);
            return;
        }

        if (GameObj == null)
        {
            GameObj = m_WwiseGlobal;
        }

        if (bRemoveSelf)
        {
            SoundObj SoundObjTemp = CheckSoundObj(GameObj);
            // Removal happens even if the ID was never recorded; RemoveSound ignores unknown IDs.
            SoundObjTemp.RemoveSound(nSoundID);
        }

        AkSoundEngine.ExecuteActionOnEvent(SoundTemp.m_szSoundEvent, AkActionOnEventType.AkActionOnEventType_Stop, GameObj, nDuration, AkCurveInterpolation.AkCurveInterpolation_Linear);
    }

    public static void PauseSound(int nSoundID, GameObject GameObj = null)
    {
        SoundTemplate SoundTemp = GetSoundTemplate(nSoundID);
        if (SoundTemp == null)
        {
            CoreInterface.CoreDll.Log(CLogType.eLogError, "PauseSound Not Sound ID", nSoundID);
            return;
        }

        if (GameObj == null)
        {
            GameObj = m_WwiseGlobal;
        }

        // Pause and resume act only on the event for that object and leave the SoundObj tracking
        // unchanged.
        AkSoundEngine.ExecuteActionOnEvent(SoundTemp.m_szSoundEvent, AkActionOnEventType.AkActionOnEventType_Pause,  GameObj);
    }

    public static void ResumeSound(int nSoundID,  GameObject GameObj = null)
    {
        SoundTemplate SoundTemp = GetSoundTemplate(nSoundID);
        if (SoundTemp == null)
        {
            CoreInterface.CoreDll.Log(CLogType.eLogError, "ResumeSound Not Sound ID", nSoundID);
            return;
        }

        if (GameObj == null)
        {
            GameObj = m_WwiseGlobal;
        }

        AkSoundEngine.ExecuteActionOnEvent(SoundTemp.m_szSoundEvent, AkActionOnEventType.AkActionOnEventType_Resume, GameObj);
    }
    
    public static void SetAllVoiceVolume(float fValue)
    {
        // Searches the whole scene for AkGameObj components on each call and sets the output bus
        // volume on each one.
        AkGameObj[] Objs = UnityEngine.Object.FindObjectsOfType<AkGameObj>();
        if (Objs != null && Objs.Length > 0)
        {
            for (int i = 0, iCount = Objs.Length; i < iCount; ++i)
            {
                SetObjVoiceVolum(Objs[i].gameObject, fValue);
            }
        }
    }

    public static void SetObjVoiceVolum(GameObject GameObj, float fValue)
    {
        AkSoundEngine.SetGameObjectOutputBusVolume(GameObj, fValue);
    }

    public static void SetUIVolume(float fValue)
    {
        AkSoundEngine.SetGameObjectOutputBusVolume(m_WwiseUI, fValue);

        // Also stored so PlayUISound can skip posting while the volume is at or below 0.01.
        m_fUIVolume = fValue;
    }

    public static void PlaySceneSound(int nSoundID)
    {
        PlaySound(nSoundID, m_SceneSound);
    }

    public static void StopSceneSound(int nSoundID, int nDuration)
    {
        StopSound(nSoundID, m_SceneSound, nDuration);
    }

    public static void StopSceneAllSound()
    {
        if (m_SceneSound == null)
        {
            return;
        }

        AkSoundEngine.StopAll(m_SceneSound);
    }

    public static void SetSceneVolume(float fValue)
    {
        AkSoundEngine.SetGameObjectOutputBusVolume(m_SceneSound, fValue);
    }

    public static void PlayDialogueSound(int nSoundID)
    {
        PlaySound(nSoundID, m_DialogueSound);
    }

    public static void StopDialogueSound(int nSoundID, int nDuration)
    {
        StopSound(nSoundID, m_DialogueSound, nDuration);
    }

    public static void StopAllDialogueSound()
    {
        if (m_DialogueSound == null)
        {
            return;
        }

        AkSoundEngine.StopAll(m_DialogueSound);
    }

    public static void SetDialogueVolume(float fValue)
    {
        AkSoundEngine.SetGameObjectOutputBusVolume(m_DialogueSound, fValue);
    }


    public static void PlayOtherSound(int nSoundID)
    {
        // Other-object sounds are dropped while RepresentMgr.m_bShowAllObj is false, or while
        // their volume is at or below 0.01.
        if (!RepresentMgr.m_bShowAllObj)
        {
            return;
        }

        if (m_fOtherVolume <= 0.01f)
        {
            return;
        }

        PlaySound(nSoundID, m_OtherSound);
    }

    public static void StopOtherAllSound()
    {
        if (m_OtherSound == null)
        {
            return;
        }

        AkSoundEngine.StopAll(m_OtherSound);
    }

    public static void StopOtherSound(int nSoundID)
    {
        StopSound(nSoundID, m_OtherSound);
    }

    public static void SetOtherVolume(float fValue)
    {
        AkSoundEngine.SetGameObjectOutputBusVolume(m_OtherSound, fValue);

        // Also stored so PlayOtherSound can skip posting while the volume is at or below 0.01.
        m_fOtherVolume = fValue;
    }

    public static void UpdateWwiseGlobal()
    {
        // Returns at once once the listener is known, so children are found or created only on the
        // first successful call; with no AkAudioListener in the scene nothing is set up.
        if (m_WwiseGlobal != null)
        {
            return;
        }

        AkAudioListener AkAudio = GameObject.FindObjectOfType<AkAudioListener>();
        if (AkAudio != null)
        {
            m_WwiseGlobal = AkAudio.gameObject;
        }
        else
        {
            Debug.LogError("Not WwiseGlobal");
            return;
        }

        if (m_WwiseUI == null)
        {
            m_WwiseUI = RepresentMgr.FindChild(m_WwiseGlobal, "WwiseUI");
            if (m_WwiseUI == null)
            {
                m_WwiseUI = new GameObject("WwiseUI");
                m_WwiseUI.transform.parent = m_WwiseGlobal.transform;
                m_WwiseUI.transform.localPosition = new Vector3();
                m_WwiseUI.transform.localRotation = new Quaternion();

                // A newly created child gets sound 1 posted and stopped at once, which loads sound
                // 1's bank synchronously if needed and attaches a SoundObj to the child. The same
                // step is repeated for each channel below.
                PlayOnceSound(1, m_WwiseUI);
                StopSound(1, m_WwiseUI);
            }
        }

        if (m_SceneSound == null)
        {
            m_SceneSound = RepresentMgr.FindChild(m_WwiseGlobal, "SceneSound");
            if (m_SceneSound == null)
            {
                m_SceneSound = new GameObject("SceneSound");
                m_SceneSound.transform.parent = m_WwiseGlobal.transform;
                m_SceneSound.transform.localPosition = new Vector3();
                m_SceneSound.transform.localRotation = new Quaternion();

                PlayOnceSound(1, m_SceneSound);
                StopSound(1, m_SceneSound);
            }
        }

        if (m_DialogueSound == null)
        {
            m_DialogueSound = RepresentMgr.FindChild(m_WwiseGlobal, "DialogueSound");
            if (m_DialogueSound == null)
            {
                m_DialogueSound = new GameObject("DialogueSound");
                m_DialogueSound.transform.parent = m_WwiseGlobal.transform;
                m_DialogueSound.transform.localPosition = new Vector3();
                m_DialogueSound.transform.localRotation = new Quaternion();

                PlayOnceSound(1, m_DialogueSound);
                StopSound(1, m_DialogueSound);
            }
        }

        if (m_OtherSound == null)
        {
            m_OtherSound = RepresentMgr.FindChild(m_WwiseGlobal, "OtherSound");
            if (m_OtherSound == null)
            {
                m_OtherSound = new GameObject("OtherSound");
                m_OtherSound.transform.parent = m_WwiseGlobal.transform;
                m_OtherSound.transform.localPosition = new Vector3();
                m_OtherSound.transform.localRotation = new Quaternion();

                PlayOnceSound(1, m_OtherSound);
                StopSound(1, m_OtherSound);
            }
        }
    }

    //只用在更新Wwise根节点的时候用， Not Use!!!
    static void PlayOnceSound(int nSoundID, GameObject GameObj = null)
    {
        SoundTemplate SoundTemp = GetSoundTemplate(nSoundID);
        if (SoundTemp == null)
        {
            CoreInterface.CoreDll.Log(CLogType.eLogError, "PlaySound Not Sound ID", nSoundID);
            return;
        }

        if (GameObj == null)
        {
            GameObj = m_WwiseGlobal;
        }

        SoundObj SoundObjTemp = CheckSoundObj(GameObj);
        SoundAsyncBank AsyncInfo = GetASynBankInfo(SoundTemp.m_szBank);
        if (AsyncInfo.m_eState == SoundDataState.none)
        {
            AkBankManager.LoadBank(SoundTemp.m_szBank);
            AsyncInfo.m_eState = SoundDataState.finish;
        }

        if (AsyncInfo.m_eState == SoundDataState.loading)
        {
            AsyncInfo.AddSoundAsyncObj(GameObj, SoundTemp);
        }
        else
        {
            AkSoundEngine.PostEvent(SoundTemp.m_szSoundEvent, GameObj);
            SoundObjTemp.AddPlaySound(SoundTemp.m_nID);
        }
    }
}
