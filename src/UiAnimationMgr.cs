/*
 * Plays table-driven UI animations. UiAnimationMgr loads one tab file per animation name and
 * caches it. It then builds an AniCtrl that turns each data row into a WndAniBase sub-animation
 * for a window. Running controllers live in a static dictionary keyed by an id built from the
 * animation name, the window's UiName and the call parameters. Update must be called every frame:
 * it advances each controller by the time since that controller started, and when a controller
 * reports it is done, Update removes it and notifies both the window and UiManager.
 * UiAnimationMgr.Init has to run first, because AniCtrl.Init looks up row types in mAnimationType.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AniCtrl {
    /// <summary>
    /// Time.time when the control started; 0 means not yet started, which Start relies on.
    /// </summary>
    float                               fBeginTime;
    /// <summary>
    /// Length of the whole animation in seconds: the largest end time among the loaded
    /// sub-animations, starting from the default 0.
    /// </summary>
    float                               fEndTime;
    public string                       szAniName;
    public bool                         bLoop;
    public WndCom                       mWndCom;
    public LinkedList<WndAniBase>       mSubAniList = new LinkedList<WndAniBase>();

    public bool Init(WndCom pWnd, TabFile TbFile, object[] objParam)
    {
        int nRowCount           = TbFile.nRowCount;
        mWndCom                 = pWnd;
        
        // Rows are read from 2 up to and including nRowCount; row 1 is never treated as an
        // animation entry.
        for (int i = 2; i <= nRowCount; i++)
        {
            string szAniType    = TbFile.GetCell(i, "Type");
            WndAniBase.XE_ANIMATION_TYPE eAniType;
            // An unknown type name maps to -1, which falls to the default branch, logs the name
            // and skips the row, so pNewAni is never null after the switch.
            int nAniType        = UiAnimationMgr.mAnimationType.TryGetValue(szAniType, out eAniType) ? (int)eAniType : -1;
            WndAniBase pNewAni  = null;
            switch (nAniType)
            {
                case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_MOVE:
                {
                    pNewAni     = new UiMoveAni();
                }
                break;
            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_ANCHOR_MOVE:
                {
                    pNewAni = new UiMoveAnchorAni();
                }
                break;
            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_ABSOLUTE_MOVE:
                {
                    pNewAni = new UiMoveAbsoluteAni();
                }
                break;
            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_ALPHA:
                {
                    pNewAni = new UiAlpha();
                }
                break;
            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_SCALC:
                {
                    pNewAni = new UiScalcAni();
                }
                break;

            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_COMMAND:
                {
                    pNewAni = new UiCommanderAni();
                }
                break;
            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_ROTATION:
                {
                    pNewAni = new UiRotationAni();
                }
                break;
            case (int)WndAniBase.XE_ANIMATION_TYPE.emANI_FILL:
                {
                    pNewAni = new UiFillAni();
                }
                break;
            default:
                {
                    CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "Undefine Ui Animation Type!!! " + szAniType);
                    continue;
                }
            }
            // A row whose Load fails is dropped and does not count toward fEndTime.
            if(!pNewAni.Load(TbFile, i, pWnd, objParam))
                continue;

            if (fEndTime < pNewAni.fEndTime)
                fEndTime    = pNewAni.fEndTime;
            mSubAniList.AddLast(pNewAni);
        }
        return true;
    }

    public bool Start()
    {
        // A control that already has a begin time refuses a second start.
        if (fBeginTime > 0)
            return false;
        fBeginTime      = Time.time;
        // Plays the first frame at once, with an elapsed time of 0.
        OnPlay();
        return true;
    }

    public bool OnPlay()
    {
        float fTime                 = Time.time;
        foreach (WndAniBase pSubAni in mSubAniList)
        {
            // A sub-animation whose game object is gone stops the whole control, because returning
            // false makes UiAnimationMgr.Update remove it.
            if (pSubAni.go == null)
                return false;
			// Each sub-animation receives the seconds since the control began, not a per-frame
			// delta.
			pSubAni.OnPlay(fTime - fBeginTime);
        }

        // The end check runs after the frame is played, so the last frame receives an elapsed time
        // past fEndTime. Example: begin 10.0 and fEndTime 2.0; at time 12.1, 12.0 < 12.1, so a
        // non-looping control returns false, while a looping one restarts its clock at 12.1.
        if (fBeginTime + fEndTime < fTime)
        {
            if (bLoop)
                fBeginTime      = Time.time;
            else
                return false;
        }
        return true;
    }
}

public class UiAnimationMgr {
    public static Dictionary<string, TabFile> mAnimationList    = new Dictionary<string, TabFile>();
    public static Dictionary<string, AniCtrl> mRuningAni        = new Dictionary<string, AniCtrl>();

    public static Dictionary<string, WndAniBase.XE_ANIMATION_TYPE> mAnimationType   = new Dictionary<string, WndAniBase.XE_ANIMATION_TYPE>();

    public static void Init() {
        mAnimationType["Move"]          = WndAniBase.XE_ANIMATION_TYPE.emANI_MOVE;
        mAnimationType["AnchorMove"]    = WndAniBase.XE_ANIMATION_TYPE.emANI_ANCHOR_MOVE;
        mAnimationType["AbsoluteMovie"] = WndAniBase.XE_ANIMATION_TYPE.emANI_ABSOLUTE_MOVE;
        mAnimationType["Alpha"]         = WndAniBase.XE_ANIMATION_TYPE.emANI_ALPHA;
        mAnimationType["Scalc"]         = WndAniBase.XE_ANIMATION_TYPE.emANI_SCALC;
        mAnimationType["Rotation"]      = WndAniBase.XE_ANIMATION_TYPE.emANI_ROTATION;
        mAnimationType["Fill"]          = WndAniBase.XE_ANIMATION_TYPE.emANI_FILL;
        mAnimationType["Commander"]     = WndAniBase.XE_ANIMATION_TYPE.emANI_COMMAND;
    }
    public static TabFile mUiLoadTabFile    = null;

    public static string PlayUiAnimation(WndCom pWnd, string szAniName, bool bForceReload, bool bLoop, object[] objParam)
    {
        // The parsed table is cached per name; bForceReload reads the file again even when it is
        // cached.
        if (!mAnimationList.ContainsKey(szAniName) || bForceReload)
        {
            TabFile pNewTab  = new TabFile();
            if (!pNewTab.LoadFile("Setting/Ui/Animation/" + szAniName + ".tab"))
            {
                CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, szAniName + " Animation Load Failed!!");
                return null;
            }
            // Only reached after a successful load, so a failed reload keeps the table cached
            // earlier.
            mAnimationList.Remove(szAniName);
            mAnimationList[szAniName]  = pNewTab;
        }

        // Example: name Open, window UiName Bag and parameters {1, x} give the id Open_Bag_1_x.
        // objParam must be non-null, since its Length is read.
        string szAniId = szAniName + "_" + pWnd.UiName;
        for (int i = 0; i < objParam.Length; i++)
        {
            szAniId     += "_" + objParam[i];
        }

        // Playing an id that is already running is ignored and returns null rather than restarting
        // it.
        if (mRuningAni.ContainsKey(szAniId))
            return null;

        AniCtrl pNewCtrl    = new AniCtrl();
        if (!pNewCtrl.Init(pWnd, mAnimationList[szAniName], objParam))
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, szAniName + " Animation Load Failed!!");
            return null;
        }
        pNewCtrl.szAniName  = szAniName;
        pNewCtrl.bLoop      = bLoop;
        // Start plays the first frame before the control is registered under its id.
        pNewCtrl.Start();
        mRuningAni.Add(szAniId, pNewCtrl);
        // Callers pass this id, not the bare name, to StopUiAnimation and IsAnimationPlaying.
        return szAniId;
    }

    /// <summary>
    /// Expects the id returned by PlayUiAnimation. Removing here does not fire the OnAnimationEnd
    /// callbacks that Update sends.
    /// </summary>
    public static void StopUiAnimation(string szAniName) {
        if (mRuningAni.ContainsKey(szAniName))
            mRuningAni.Remove(szAniName);
    }

    public static bool IsAnimationPlaying(string szAniName) {
        return mRuningAni.ContainsKey(szAniName);
    }

    public static LinkedList<string>   ToRemoveAni  = new LinkedList<string>();
    public static void Update() {
        if (mRuningAni.Count > 0)
        {
            // Finished keys are collected first because removing from mRuningAni while enumerating
            // it would throw.
            ToRemoveAni.Clear();
            foreach (KeyValuePair<string, AniCtrl> pair in mRuningAni)
            {
                if (!pair.Value.OnPlay())
                    ToRemoveAni.AddLast(pair.Key);
            }

            foreach (string key in ToRemoveAni)
            {
                AniCtrl pOldAni = mRuningAni[key];
                // The entry is removed before the callbacks run, so a callback sees the animation
                // as stopped and may play it again under the same id.
                mRuningAni.Remove(key);
                if (pOldAni != null)
                {
                    pOldAni.mWndCom.OnAnimationEnd(pOldAni.szAniName);
                    UiManager.OnAnimationEnd(key);
                }
            }
            ToRemoveAni.Clear();
        }
    }
}
