/*
 * Dispatches numbered representation events, arriving from native code, to static handlers that
 * drive NPCs, missiles, effects, sound, camera shake and scene gray. The static constructor fills
 * two delegate tables before any dispatch. m_EventType holds handlers taking five ints and
 * m_EventStrType holds handlers taking an id and two strings. OnEevent and OnEeventStr bound-check
 * the type, return 0 for bad or empty slots, and otherwise return the handler's result. Most
 * handlers look up an NpcRepresent or MissileRepresent through RepresentMgr, return 0 if it is
 * missing and 1 otherwise, and turn scaled integers into floats. OnLogicReptEvent sends events the
 * other way, into RepresentDLL.
 */
using System;
using UnityEngine;
using LuaInterface;

/// <summary>
/// 事件调用
/// </summary>
public static class ReprentEvent
{
    //物件事件
    static OnRepresentEvent[] m_EventType;
    /// <summary>
    /// Handlers for events that carry strings, indexed by the type number OnEeventStr receives; its
    /// length of 9 must equal the bound checked there.
    /// </summary>
    static OnRepresentEventStr[] m_EventStrType;
    /// <summary>
    /// Runs once before the class is first used, so both tables are filled before any callback can
    /// index them. A slot's index is the event type number the caller sends, so moving an entry
    /// changes which handler a type reaches. Growing a table also means changing the hard-coded
    /// bound in OnEevent or OnEeventStr.
    /// </summary>
    static ReprentEvent()
    {

        m_EventStrType = new OnRepresentEventStr[9];
        m_EventType = new OnRepresentEvent[59];
        // Each index from 0 through 58 is assigned below, so no slot in this table is left null.
        m_EventType[0] = RemoveRepNpc;
        m_EventType[1] = OnFlyChar;
        m_EventType[2] = OnCreateMissile;
        m_EventType[3] = RemoveMissile;
        m_EventType[4] = PlayEffect;
        m_EventType[5] = PlayCollisionEffect;
        m_EventType[6] = PlayNpcEffect;
        m_EventType[7] = ClearNpcEffect;
        m_EventType[8] = UnbindNpcEffect;
        m_EventType[9] = PushSceneShake;
        m_EventType[10] = PlaySceneShake;
        m_EventType[11] = StopSceneShake;
        m_EventType[12] = PlayCommonShake;
        m_EventType[13] = CreateNpcRepresent;
        m_EventType[14] = NpcInstantDir;
        m_EventType[15] = NpcActCrossFade;
        m_EventType[16] = ClearPosArrow;
        m_EventType[17] = SetGameWorldScale;
        m_EventType[18] = PlayNpcModelEffect;
        m_EventType[19] = OpenSceneGray;
        m_EventType[20] = CloseSceneGray;
        m_EventType[21] = SetMssileNoChangeDir;
        m_EventType[22] = ChangeNpcSize;
        m_EventType[23] = NpcPlaySound;
        m_EventType[24] = NpcStopSound;
        m_EventType[25] = MissilePlaySound;
        m_EventType[26] = MissileStopSound;
        m_EventType[27] = SetSceneInfo;
        m_EventType[28] = PlaySound;
        m_EventType[29] = PlayFrontBackShake;
        m_EventType[30] = SetNpcColor;
        m_EventType[31] = ClearNpcColor;
        m_EventType[32] = ChangeNpcBright;
        m_EventType[33] = SetNpcBrightTime;
        m_EventType[34] = SetShadowActive;
        m_EventType[35] = SetNpcFightMode;
        m_EventType[36] = ResetNpcPos;
        m_EventType[37] = SetFixCameraPos;
        m_EventType[38] = HideNpc;
        m_EventType[39] = ChangeNpcAlpha;
        m_EventType[40] = NpcLeaveMap;
        m_EventType[41] = SetNpcClearTitle;
        m_EventType[42] = InitTalk;
        m_EventType[43] = NpcHeadVisable;
        m_EventType[44] = NpcReprentActivate;
        m_EventType[45] = NpcObjVisible;
        m_EventType[46] = SetCameraTarget;
        m_EventType[47] = SetNpcCamp;
        m_EventType[48] = NpcModifyFeatureBody;
        m_EventType[49] = NpcModifyFeaturePart;
        m_EventType[50] = SetNpcNameColorId;
        m_EventType[51] = SetNpcMasterNpcID;
        m_EventType[52] = SetMapStandAlone;
        m_EventType[53] = MissileChangeRes;
        m_EventType[54] = NpcRepInitInfo;
        m_EventType[55] = NpcWeaponState;
        m_EventType[56] = NpcPartVisible;
        m_EventType[57] = NpcUpdateValidRes;
		m_EventType[58] = NpcActPreLoadAni;

        m_EventStrType[0] = SetNpcRepName;
        m_EventStrType[1] = SetNpcRepKinTitle;
        m_EventStrType[2] = SetNpcRepHonorTitle;
        m_EventStrType[3] = SetNpcSpeHeadWorld;
        // Slots are assigned out of numeric order here: index 6 is set before 4 and 5, and all
        // nine indices 0 to 8 end up filled.
        m_EventStrType[6] = ClearNpcSpeHeadWorld;
        m_EventStrType[4] = SetNpcTitleName;
        m_EventStrType[5] = SetNpcTitleImg;
        m_EventStrType[7] = BubbleTalk;
        m_EventStrType[8] = HeadWord;
        
    }

	/// <summary>
	/// 设置Visible
	/// </summary>
	/// <param name="nNpcID"></param>
	/// <param name="nVisible"></param>
	/// <param name="nParam3">没有使用</param>
	/// <param name="nParam4">没有使用</param>
	/// <param name="nParam5">没有使用</param>
	/// <returns></returns>
	public static int NpcObjVisible(int nNpcID, int nVisible, int nParam3, int nParam4, int nParam5)
	{
		NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
		if (npc == null)
		{
			return 0;
		}

		// An NPC that exists but is not a representation NPC still returns 1, so the caller sees
		// success while nothing changes.
		if (npc.m_bNpcRepresent == false)
		{
			//不是一个表现层Npc 不使用
			return 1;
		}

		// Zero or any negative value hides; only positive values show.
		bool bVisible = true;
		if (nVisible <= 0)
			bVisible = false;

		// Acts only when the visibility really changes, so repeated calls with the same value do
		// nothing. When showing, ResetRepData runs after SetFeatureVisible, so the reset happens
		// on the now-visible feature.
		if (npc.m_NpcFeature.m_bVisible != bVisible)
		{
			npc.SetFeatureVisible(bVisible);
			if (bVisible)
			{
				npc.ResetRepData();
			}
		}

		return 1;
	}

    public static int NpcReprentActivate(int nNpcID, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // Representation data is updated before Activity runs, so activation works on the current
        // data.
        npc.UpdateRepData();
        npc.Activity();

        return 1;
    }

    public static int NpcHeadVisable(int nNpcID, int nVisible, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        // Only positive values show the head UI; zero and negatives hide it.
        bool bVisible = false;
        if (nVisible > 0)
            bVisible = true;
        npc.ShowHeadUI(bVisible);

        return 1;
    }


    public static int NpcLeaveMap(int nNpcID, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.OnLeaveMap();
        return 1;
    }

    public static int ChangeNpcAlpha(int nNpcID, int nAlphaValue, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        float fAlpha = nAlphaValue / 1000.0f; //从1000分比转换为0到1的float型
        // For example, 250 arrives here as 0.25f and 1000 as 1.0f; no clamping is done before
        // ChangeAlpha.
        npc.ChangeAlpha(fAlpha);
        return 1;
    }

    private static int SetFixCameraPos(int nUse, int nX, int nY, int nCrossTime, int nParam5)
    {
        // When following, Pos stays the zero vector; it is passed only because SetCameraFixPos
        // takes a position in both cases.
        Vector3 Pos = new Vector3();
        // Thousandths: a cross time of 500 becomes 0.5f.
        float fCrossTime = nCrossTime / 1000.0f;
        if (nUse > 0)//固定镜头
        { 
            // Logic coordinates are converted to map space before the camera is fixed there.
            Pos = SceneMgr.LogicPos2MapPos(nX, nY, false);
            CameraMgr.SetCameraFixPos(true, Pos);
            if (nCrossTime > 0)
            {
                CameraMgr.CreateCross(fCrossTime);
            }else{
                // Without a positive cross time, s_Cross is cleared so that no cross from an
                // earlier call remains.
                CameraMgr.s_Cross = null;
            }
        }
        else if (nUse <= 0)//跟随镜头
        {
            CameraMgr.SetCameraFixPos(false, Pos);
        }

        return 1;
    }

    private static int SetCameraTarget(int nTargetId, int nCrossTime, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent Target = RepresentMgr.GetNpcRepresent(nTargetId);
        float fCrossTime = nCrossTime / 1000.0f;

        // A missing target is logged and still returns 1, while most handlers here return 0 for a
        // missing NPC.
        if(Target == null)
        {
            Debug.LogError("SetCameraTarget is null "+nTargetId);
            return 1;
        }
        // The target is set first, then a cross is created or cleared; both branches use the same
        // thousandths conversion as SetFixCameraPos.
        CameraMgr.s_TargetObj = Target;
        if (fCrossTime > 0)
        {
            CameraMgr.CreateCross(fCrossTime);
        }
        else
        {
            CameraMgr.s_Cross = null;
        }
        //跟随目标时，不给其他人添加特效
        RepresentMgr.AddDirectionEffectToPlayer(nTargetId);
       
        return 1;
    }

    private static int SetNpcCamp(int nNpcID, int nCamp, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.SetCamp(nCamp);
        return 1;
    }

    private static int NpcModifyFeaturePart(int nNpcID, int nPart, int nResId, int nLayer, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.ModifyFeaturePart(nPart, nResId, nLayer);
        return 1;
    }

    private static int NpcModifyFeatureBody(int nNpcID, int nNpcResID, int nBodyResId, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.ModifyFeatureBody(nNpcResID, nBodyResId);
        return 1;
    }

    private static int ResetNpcPos(int nNpcID, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.RetsetPos();
        return 1;
    }

    private static int SetNpcFightMode(int nNpcID, int nFightMode, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        npc.SetFightMode(nFightMode);
        return 1;
    }

    private static int ClearNpcSpeHeadWorld(int nNpcId, string szHeadWorld, string szParam2)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.RemoveSpecialWorld(szHeadWorld);
        return 1;
    }

    private static int SetNpcSpeHeadWorld(int nNpcId, string szHeadWorld, string szParam2)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.AddSpecialWorld(szHeadWorld);
        return 1;
    }

    private static int SetNpcRepHonorTitle(int nNpcId, string szTitle, string szParam2)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.SetHonorTitle(szTitle);
        return 1;
    }

    private static int SetNpcRepKinTitle(int nNpcId, string szKinTitle, string szParam2)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.SetKinTitle(szKinTitle);
        return 1;
    }

    private static int SetMapStandAlone(int nStandAlone, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // Positive values turn standalone on; zero or negative values turn it off.
        SceneMgr.s_bStandAlone = nStandAlone > 0;
        return 1;
    }

    private static int MissileChangeRes(int nMissile, int nRes, int nParam3, int nParam4, int nParam5)
    {
        MissileRepresent miss = RepresentMgr.GetMissileRepresent(nMissile);
        if (miss == null)
        {
            return 0;
        }
        miss.ChangeRes(nRes);
        return 1;
    }

    private static int NpcRepInitInfo(int nNpcId, int nKind, int nBloodStyle, int nSeries, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        // Kind, blood style and series are written straight into the NPC's fields, with no refresh
        // call here.
        npc.m_nKind = nKind;
        npc.m_nBloodStyle = nBloodStyle;
        npc.m_nSeries = nSeries;
        return 1;
    }

    private static int NpcPartVisible(int nNpcId, int nPart, int nVisible, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        // Only a value of exactly 1 shows the part. Any other value, including 2, hides it, unlike
        // the > 0 tests used by other handlers.
        npc.m_NpcFeature.SetPartVisible(nPart, nVisible == 1);
        return 1;
    }

    private static int NpcUpdateValidRes(int nNpcID, int nNpcResID, int nBodyResId, int nFaction, int nForce)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.UpdateValidFeatureRes(nNpcResID, nBodyResId, nFaction, nForce);
        return 1;
    }

	private static int NpcActPreLoadAni(int nNpcID, int nActID, int nActResType, int nParam4, int nParam5)
	{
		NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
		if (npc == null)
		{
			return 0;
		}

		// actName stays empty when the lookup returns null, which ends the handler at the
		// empty-name check below.
		string actName = string.Empty;
		// Resource type 1 reads the BQ action table; every other value, including 0 and negatives,
		// reads the normal action table.
		if (nActResType == 1)
		{
			OtherActionInfo actBQInfo = RepresentSetting.GetActionBQInfo(nActID);
			if (actBQInfo != null)
			{
				actName = actBQInfo.m_strName;
			}
		}
		else
		{
			ActionInfo actInfo = RepresentSetting.GetActionInfo(nActID);
			if (actInfo != null)
			{
				actName = actInfo.m_strName;
			}

		}
		
		// An action with no name still counts as handled and returns 1, so a missing action never
		// reports failure.
		if (actName == null || actName == string.Empty)
		{
			return 1;
		}
		// The clip is loaded for part index 0, with false as the third argument.
		npc.LoadPartAniClip(0, actName, false);
		return 1;
	}

    private static int NpcWeaponState(int nNpcId, int nWeaponState, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.SetWeaponState(nWeaponState);
        return 1;
    }

    private static int SetNpcMasterNpcID(int nNpcId, int nMasterNpcID, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        // Only the master id is stored; nothing else on the NPC is refreshed here.
        npc.m_nMasterNpcID = nMasterNpcID;
        return 1;
    }

    private static int SetNpcNameColorId(int nNpcId, int nColorId, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.SetNameColorId(nColorId);
        return 1;
    }

    private static int SetNpcRepName(int nNpcId, string szName, string szParam2)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);    
        if(npc == null)
        {
            return 0;
        }
        npc.SetName(szName);
        return 1;
    }

    private static int SetNpcTitleName(int nNpcId, string szTitleName, string szColorID)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        // szColorID must hold at least four comma-separated integers in r,g,b,a order, for example
        // "255,128,0,255". Fewer parts throw IndexOutOfRangeException and non-numeric text throws
        // FormatException, and either escapes the handler. Parts beyond the fourth are ignored.
        string[] arrColor = szColorID.Split(',');
        int r = int.Parse(arrColor[0]);
        int g = int.Parse(arrColor[1]);
        int b = int.Parse(arrColor[2]);
        int a = int.Parse(arrColor[3]);

        npc.SetNpcTitleTxt(szTitleName, r, g, b, a);
        return 1;
    }

    private static int SetNpcTitleImg(int nNpcId, string szImgAtlas, string szImgPrefix)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        npc.SetNpcTitleImg(szImgAtlas, szImgPrefix);
        return 1;
    }

    private static int BubbleTalk(int nNpcId, string szContent, string szDuration)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            // A missing NPC is logged at info level before 0 is returned.
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, new object[] { "zero" });
            return 0;
        }
        // The duration arrives as decimal text, so "3" gives 3. It is parsed only after the NPC is
        // found, and non-numeric text throws FormatException before BubbleTalk is called.
        int nDuration = int.Parse(szDuration);
        npc.BubbleTalk(szContent, nDuration);
        return 1;
    }

    private static int HeadWord(int nNpcId, string szHeadWord, string szDuration)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            // The head word text is logged when no NPC matches the id.
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, new object[] { "HeadWord" + szHeadWord });
            return 0;
        }
        // Only the text is applied; szDuration is not read by this handler.
        npc.SetHeadWord(szHeadWord);
        return 1;
    }

    public static int SetNpcClearTitle(int nNpcID, int nAct, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.SetNpcClearTitle();
        return 1;
    }

    public static int InitTalk(int nNpcID, int nTemplateId, int nMapTemplateId, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.InitTalk(nTemplateId, nMapTemplateId);
        return 1;
    }

    public static int SetShadowActive(int nNpcID, int nActive, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        // Positive enables the shadow; zero or negative disables it.
        bool bActive = true;
        if (nActive <= 0)
            bActive = false;

        npc.SetShadowActive(bActive);
        return 1;
    }

    public static int SetNpcBrightTime(int nNpcID, int nBright, int nTime, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        float fTime = nTime / 100.0f;//逻辑层的时间单位为百分之一秒
        // Hundredths of a second become whole milliseconds: nTime 150 gives fTime 1.5 and
        // nFrameTime 1500. The int cast truncates toward zero.
        int nFrameTime = (int)(fTime * 1000);
        // Brightness is in hundredths, so 120 becomes 1.2f.
        float fBright = nBright / 100.0f;
        npc.SetBrigthTime(fBright, nFrameTime);
        return 1;
    }

    public static int ChangeNpcBright(int nNpcID, int nBright, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // Same hundredths scale as SetNpcBrightTime: 80 becomes 0.8f, applied at once with no
        // duration.
        float fBright = nBright / 100.0f;
        npc.ChangeBright(fBright);
        return 1;
    }

    public static int SetNpcColor(int nNpcID, int nColorID, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // The colour id is resolved through RepresentSetting, and the resulting colour is handed
        // to ChangeColor.
        Color setCol = RepresentSetting.GetColorSet(nColorID);
        npc.ChangeColor(setCol);   
        return 1;
    }

    public static int ClearNpcColor(int nNpcID, int nColorID, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // Looks up the same table colour as SetNpcColor and passes its negated r, g and b to
        // ChangeColor. For example, a set colour of (0.2, 0, 0.1) is sent as (-0.2, 0, -0.1).
        // Alpha stays at 0, the default of a new Color.
        Color setCol = RepresentSetting.GetColorSet(nColorID);
        Color oppoColor = new Color();
        oppoColor.r = -setCol.r;
        oppoColor.g = -setCol.g;
        oppoColor.b = -setCol.b;
        npc.ChangeColor(oppoColor);
        return 1;
    }

    /// <summary>
    /// 播放场景音效
    /// </summary>
    /// <param name="nSoundID"></param>
    /// <param name="nParam2"></param>
    /// <param name="nParam3"></param>
    /// <param name="nParam4"></param>
    /// <param name="nParam5"></param>
    /// <returns></returns>
    public static int PlaySound(int nSoundID, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        SoundManager.PlaySceneSound(nSoundID);
        return 1;
    }

    public static int SetSceneInfo(int nEnvironmentID, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // Only stores the environment id in SceneMgr's static state.
        SceneMgr.s_nEnvironmentID = nEnvironmentID;
        return 1;
    }

    public static int MissileStopSound(int nMissileID, int nSoundID, int nParam3, int nParam4, int nParam5)
    {
        MissileRepresent missile = RepresentMgr.GetMissileRepresent(nMissileID);
        if (missile == null)
        {
            return 0;
        }
        missile.StopSound(nSoundID);
        return 1;
    }

    public static int MissilePlaySound(int nMissileID, int nSoundID, int nParam3, int nParam4, int nParam5)
    {
        MissileRepresent missile = RepresentMgr.GetMissileRepresent(nMissileID);
        if (missile == null)
        {
            return 0;
        }
        missile.PlaySound(nSoundID);
        return 1;
    }

    public static int NpcStopSound(int nNpcID, int nSoundID, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.StopSound(nSoundID);
        return 1;
    }

    public static int NpcPlaySound(int nNpcID, int nSoundID, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.PlaySound(nSoundID);
        return 1;
    }

    public static int ChangeNpcSize(int nNpcID, int nSize, int nSpeed, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        // Size is in hundredths: 150 gives 1.5f.
        float fSize = nSize / 100.0f;
        // A speed of zero or below leaves the 999999 default. A positive speed is also in
        // hundredths, so 50 gives 0.5f.
        float fSpeed = 999999;
        if (nSpeed > 0)
        {
            fSpeed = nSpeed / 100.0f;
        }
        npc.ChangeSize(fSize, fSpeed);
        return 1;
    }

    public static int SetMssileNoChangeDir(int nMissileID, int nNoChangeDir, int nParam3, int nParam4, int nParam5)
    {
        MissileRepresent missile = RepresentMgr.GetMissileRepresent(nMissileID);
        if (missile == null)
        {
            return 0;
        }
        // Positive values set no-change-dir; zero or negative values clear it.
        missile.SetNoChangeDir(nNoChangeDir > 0);
        return 1;
    }

    public static int OpenSceneGray(int nNpcID, int nSelfGray, int nParam3, int nParam4, int nParam5)
    {
        // When not all objects are shown, the request is ignored but still returns 1. In that case
        // the camera gray and the RepresentMgr gray fields below are left unchanged.
        if (RepresentMgr.m_bShowAllObj == false)
        {
            return 1;
        }
        CameraMgr.SetCameraGray(true);
        if (nSelfGray > 0)//设置npc灰度
        {
            // With self gray, the scene-rep camera is created before the NPC's layers are moved to
            // SceneRep, and the NPC's mask becomes transparent black. If the NPC is not found this
            // step is skipped, but the gray state is still recorded.
            NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
            if (npc)
            {
                CameraMgr.CreateSceneRepCamera();
                npc.ChangeAllLayer(LayerMask.NameToLayer("SceneRep"));
                npc.SetSceneMaskColor(new Color(0, 0, 0, 0));
            }
        }
        // Resets any delayed close left by an earlier CloseSceneGray, setting the frame to -1 and
        // the NPC to 0. It then records which NPC opened the gray and its self-gray value.
        RepresentMgr.m_nCloseGrayFrame = -1;
        RepresentMgr.m_nCloseGrayNpcId = 0;
        RepresentMgr.m_nGrayNpcID = nNpcID;
        RepresentMgr.m_nSelfGray = nSelfGray;
        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, new object[] { "OpenSceneGray", nNpcID, nSelfGray });

        return 1;
    }

    public static int CloseSceneGray(int nNpcID, int nSelfGray, int nCloseFrame, int nParam4, int nParam5)
    {
        // A positive nCloseFrame only records the close frame and NPC id and returns 1. The camera
        // stays gray, and the fields below are cleared only by a call with nCloseFrame of zero or
        // less.
        if (nCloseFrame > 0)
        {
            RepresentMgr.m_nCloseGrayFrame = nCloseFrame;
            RepresentMgr.m_nCloseGrayNpcId = nNpcID;
            return 1;
        }
        // An immediate close clears all four gray fields to the same values OpenSceneGray uses for
        // a reset, then turns the camera gray off.
        RepresentMgr.m_nCloseGrayFrame = -1;
        RepresentMgr.m_nCloseGrayNpcId = 0;
        RepresentMgr.m_nGrayNpcID = 0;
        RepresentMgr.m_nSelfGray = 0;

        CameraMgr.SetCameraGray(false);
        // This depends on the nSelfGray passed in this call, not on the stored m_nSelfGray, which
        // was just zeroed. It closes the scene-rep camera and hands the SceneRep layer to
        // ResetRemoveLayerAllObj. The NPC then gets the player mask colour from settings in place
        // of the transparent one OpenSceneGray set.
        if (nSelfGray > 0)//设置npc灰度
        {
            CameraMgr.CloseSceneRepCamera();
            int nLayer = LayerMask.NameToLayer("SceneRep");
            RepresentMgr.ResetRemoveLayerAllObj(nLayer);
            NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
            if (npc)
            {
                Color maskColor = RepresentSetting.GetColorSet(RepresentSetting.m_NpcRepSet.m_nPlayerMaskColorID);
                npc.SetSceneMaskColor(maskColor);
            }
        }
        return 1;
    }

    public static int PlayNpcModelEffect(int nNpcID, int nResId, int nLoop, int nHead, int nScenePos)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // nHead takes priority: when positive, only the head flag is set and nScenePos is ignored.
        // Otherwise a positive nScenePos sets the scene-position and model-scene flags and clears
        // bAbsPos. With neither, all three flags stay false and bAbsPos stays true.
        bool bHeadEffect = false;
        bool bScenePosEffect = false;
        bool bModelScene = false;
        bool bAbsPos = true;
        if (nHead > 0)
        {
            bHeadEffect = true;
        }
        else if (nScenePos > 0)
        {
            bAbsPos = false;
            bScenePosEffect = true;
            bModelScene = true;
        }
        // The scale time is fixed at 1 and the slot at 0, and nLoop is reduced to a boolean.
        npc.PlayNpcEffect(nResId, 1, nLoop > 0, 0, bHeadEffect, bScenePosEffect, bModelScene, bAbsPos);
        return 1;
    }

    public static int SetGameWorldScale(int nScale, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // Ten-thousandths: 10000 gives a timeScale of 1 and 5000 gives 0.5. This writes Unity's
        // global Time.timeScale, so every time-scaled update in the game changes, not only the
        // representation layer.
        float fScale = nScale / 10000.0f;
        Time.timeScale = fScale;

        return 1;
    }


    public static int ClearPosArrow(int nParam1, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // Turns the target position effect off, with both coordinates passed as 0.
        RepresentMgr.SetTargetPositionEffect(false, 0, 0);
        return 1;
    }
    public static int NpcActCrossFade(int nNpcID, int nCrossFade, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        // Ten-thousandths: 2500 is stored as 0.25f. Only the field is set; no animation starts
        // here.
        npc.m_fCurCrossFade = nCrossFade / 10000.0f;
        return 1;
    }

    public static int NpcInstantDir(int nNpcID, int nDir, int nSpeed, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // Without a positive speed the 999999 default is stored. A positive speed is stored as
        // given, not divided by 100 as in ChangeNpcSize.
        float fSpeed = 999999;
        if (nSpeed > 0)
        {
            fSpeed = nSpeed;
        }
        npc.m_fChangerDirSpeed = fSpeed;
        return 1;
    }

    public static int CreateNpcRepresent(int nNpcID, int nX, int nY, int nNpcResID, int nIsPlayer)
    {
        // nIsPlayer is reduced to a boolean, and only positive values count as a player.
        RepresentMgr.CreateNpcRepresent(nNpcID, nX, nY, nNpcResID, nIsPlayer > 0);

        return 1;
    }

    public static int PlayFrontBackShake(int nShake, int nSpeed, int nCount, int nParam4, int nParam5)
    {
        // Returns 0 when objects are hidden, whereas OpenSceneGray returns 1 in the same state.
        if (RepresentMgr.m_bShowAllObj == false)
        {
            return 0;
        }
        //正方体既然是前后震动的就是一个直接的缩进差
        float fBoxLength = nShake * 0.01f;
        // Amplitude is nShake in hundredths. Speed is nSpeed in hundredths, scaled by
        // Logic2RenderPer from logic to render units.
        float fSpeedMove = nSpeed  * 0.01f * RepresentMgr.Logic2RenderPer();
        //总震动时间
        float fTotalShakeTime = 4 * fBoxLength / fSpeedMove * nCount;
        // The duration is four box lengths per count divided by speed. For example, nShake 20,
        // nSpeed 100, Logic2RenderPer 1 and nCount 3 give 4 * 0.2 / 1.0 * 3 = 2.4. A zero nSpeed
        // makes fSpeedMove zero, so the division has no finite result. Any running shake is
        // stopped before the new points are pushed.
        CameraMgr.StopShake();
        //震动首先从当前点出发
        Vector3 SubVec3 = new Vector3(0, 0, -fBoxLength);
        Vector3 AddVec3 = new Vector3(0, 0, fBoxLength);

        // Offsets are built on local Z and rotated by the camera's orientation, so the shake moves
        // along the camera's viewing direction rather than world Z.
        SubVec3 =  CameraMgr.s_CurSceneCamera.transform.rotation * SubVec3;
        AddVec3 = CameraMgr.s_CurSceneCamera.transform.rotation * AddVec3;

        // The forward point is pushed before the backward one, so the sequence starts away from
        // the viewer along the camera's Z.
        CameraMgr.PushShakePos(AddVec3.x, AddVec3.y,AddVec3.z, fSpeedMove);
        CameraMgr.PushShakePos(SubVec3.x, SubVec3.y, SubVec3.z, fSpeedMove);

        CameraMgr.PlayShake(fTotalShakeTime, 1);

        return 1;
    }

    public static int PlayCommonShake(int nShake, int nSpeed, int nCount, int nParam4, int nParam5)
    {
        if (RepresentMgr.m_bShowAllObj == false)
        {
            return 0;
        }
        // Amplitude, speed and total duration use the same formulas as PlayFrontBackShake,
        // including the zero-speed case.
        float fBoxLength = nShake *0.01f;
        float fSpeedMove = nSpeed  * 0.01f * RepresentMgr.Logic2RenderPer();
        //总震动时间
        float fTotalShakeTime = 4 * fBoxLength / fSpeedMove * nCount;
        // Any current shake is stopped. Then the downward point is queued before the upward one,
        // on world Y with no camera rotation.
        CameraMgr.StopShake();
        //震动首先从当前点出发

        CameraMgr.PushShakePos(0, -fBoxLength, 0, fSpeedMove);
        CameraMgr.PushShakePos(0, fBoxLength, 0, fSpeedMove);

        CameraMgr.PlayShake(fTotalShakeTime, 1);

        return 1;
    }

    public static int StopSceneShake(int nParam1, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        CameraMgr.StopShake();
        return 1;
    }

    public static int PlaySceneShake(int nFrame, int nSpeed, int nParam3, int nParam4, int nParam5)
    {
        // A frame count becomes seconds through the game FPS, so 30 frames at 30 FPS give 1.0. The
        // float cast avoids integer division.
        float fTime = (float)nFrame / GameWorld.m_nGameFPS;
        float fSpeed = 1.0f;    //运动快慢
        // A speed of zero or below keeps 1.0. Otherwise it is in hundredths, so 200 gives 2.0, a
        // faster shake.
        if (nSpeed > 0)
        {
            fSpeed = nSpeed * 0.01f;//级大了运动越快，小了越慢
        }
        CameraMgr.PlayShake(fTime, fSpeed);

        return 1;
    }

    public static int PushSceneShake(int nPosX, int nPosY, int nPosZ, int nSpeed, int nParam5)
    {
        // All four values are in hundredths, so (50, 0, -25, 100) queues offset (0.5, 0, -0.25) at
        // speed 1.0. This only queues a point and does not call PlayShake; PlaySceneShake does
        // that.
        float fChangePosX = nPosX * 0.01f;
        float fChangePosY = nPosY * 0.01f;
        float fChangePosZ = nPosZ * 0.01f;
        float fSpeed = nSpeed * 0.01f;

        CameraMgr.PushShakePos(fChangePosX, fChangePosY, fChangePosZ, fSpeed);

        return 1;
    }

    public static int UnbindNpcEffect(int nNpcID, int nResId, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        // An unknown effect id is not treated as an error and returns 1.
        NpcEffectInfo npcEffInfo = npc.GetNpcEffectInfo(nResId);
        if (npcEffInfo == null)
            return 1;
        // Marks the info as unbound. Each of the two effect objects, if present, is then detached
        // from its parent, which keeps its world position. Its active state is set to match
        // m_bShowAllObj, and the two objects are handled independently.
        npcEffInfo.m_bUnbind = true;
        if (npcEffInfo.m_EffectPlay != null)
        {
            npcEffInfo.m_EffectPlay.gameObject.transform.parent = null;
            npcEffInfo.m_EffectPlay.gameObject.SetActive(RepresentMgr.m_bShowAllObj);
        }
        if (npcEffInfo.m_EffectPlay2 != null)
        {
            npcEffInfo.m_EffectPlay2.gameObject.transform.parent = null;
            npcEffInfo.m_EffectPlay2.gameObject.SetActive(RepresentMgr.m_bShowAllObj);
        }
        return 1;
    }

    public static int ClearNpcEffect(int nNpcID, int nResId, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }
        npc.ClearPlayNpcEffect(nResId);
        return 1;
    }
    
    public static int PlayNpcEffect(int nNpcID, int nResId, int nScaleTime, int nLoop, int nSlotID)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        // A scale time of zero means the default 10000, so fScaleTime becomes 1.0. Other values
        // are ten-thousandths, so 5000 gives 0.5.
        if(nScaleTime == 0)
            nScaleTime = 10000;
        float fScaleTime = nScaleTime / 10000.0f;
        // All four placement flags are false here, unlike PlayNpcModelEffect, which sets them from
        // its head and scene-position arguments.
        npc.PlayNpcEffect(nResId, fScaleTime, nLoop > 0, nSlotID, false, false, false, false);
        return 1;
    }

    //播放碰撞心特效
    public static int PlayCollisionEffect(int nNpcID, int nEffectID, int nTarget,int nLaunchNpcID, int nParam5)
    {
        // When objects are hidden, the handler returns 1 without creating anything.
        if (RepresentMgr.m_bShowAllObj == false)
        {
            return 1;
        }

        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcID);
        if (npc == null)
        {
            return 0;
        }

        if (npc.m_bNpcRepresent == false)
        {
            //不是一个表现层Npc 不使用
            return 1;
        }

        // In low-res mode the effect is shown only if IsSelfRepresentNpc holds for the hit NPC or
        // for the launching NPC, and then it is flagged low-res. Every other collision returns 1
        // with no effect.
        bool bLowRes = false;
        if (RepresentMgr.IsUseLowRes() == true)
        {
            bool bNpcIsSelf = RepresentMgr.IsSelfRepresentNpc(npc);
            NpcRepresent launchNpc = RepresentMgr.GetNpcRepresent(nLaunchNpcID);
            bool bLaunchIsSelf = RepresentMgr.IsSelfRepresentNpc(launchNpc);
            if (bLaunchIsSelf == false && bNpcIsSelf == false)
            {
                return 1;
            }
            bLowRes = true;
        }

        Camera cameraObj = CameraMgr.s_CurSceneCamera;
        // The offset starts as minus m_fColloEffectZ on Z. It is rotated by the camera so that it
        // points back toward the viewer; without a camera it stays on world Z.
        Vector3 vec3Offset = new Vector3(0, 0, -RepresentSetting.m_NpcRepSet.m_fColloEffectZ);
        if (cameraObj != null)
        {
            vec3Offset = cameraObj.transform.rotation * vec3Offset;
        }
        // The logic position is in hundredths, so m_nX 1200 gives 12.0 plus the offset's x. Logic
        // Y maps to world Z, and the height is body height times the configured ratio plus the
        // offset's y.
        float fEffectX = npc.m_RepData.m_nX * 0.01f + vec3Offset.x;
        float fEffectZ = npc.m_RepData.m_nY * 0.01f + vec3Offset.z;
        float fEffectY = npc.m_fNpcBodyHeight * RepresentSetting.m_NpcRepSet.m_fNpcCollEffectPerHeight + vec3Offset.y;

        int nFollowNpc = nNpcID;
        // A target of zero or less passes 0 as the NPC to follow, so the effect is not tied to
        // the NPC.
        if (nTarget <= 0)
        {
            nFollowNpc = 0;
        }

        // Passes loop 0, the follow id, and the offset's x and z a second time, with true as the
        // ninth argument and the low-res flag last.
        RepresentMgr.CreateEffect(nEffectID, 0, fEffectX, fEffectZ, fEffectY, nFollowNpc, vec3Offset.x, vec3Offset.z, true, bLowRes);
        return 1;
    }

    //播放效果
    public static int PlayEffect(int nEffectID, int nLoop, int nX, int nY, int nLaunchNpcID)
    {
        // Logic coordinates are in hundredths, so 350 becomes 3.5. Height, follow id and offsets
        // are all 0 and the ninth argument is false, unlike PlayCollisionEffect.
        float fX = nX * 0.01f;
        float fY = nY * 0.01f;
        bool bLowRes = false;
        // Low-res is checked only for a positive launcher id; otherwise the effect is created at
        // normal resolution.
        if (nLaunchNpcID > 0)
        {
            bLowRes = RepresentMgr.IsUseLowResNpcByID(nLaunchNpcID);
        }
        RepresentMgr.CreateEffect(nEffectID, nLoop, fX, fY, 0, 0, 0, 0, false, bLowRes);
        return 1;
    }

    /// <summary>
    /// 移除投射物
    /// </summary>
    /// <param name="nMissileId"></param>
    /// <param name="nParam2"></param>
    /// <param name="nParam3"></param>
    /// <param name="nParam4"></param>
    /// <param name="nParam5"></param>
    /// <returns></returns>
    public static int RemoveMissile(int nMissileId, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // A non-positive id is logged, but removal is still attempted and 1 is returned.
        if (nMissileId <= 0)
        {
            Debug.Log("Error RemoveMissile ID:" + nMissileId);
        }
        RepresentMgr.RemoveMissileRepresent(nMissileId);
        return 1;
    }

    /// <summary>
    /// 移除Npc
    /// </summary>
    /// <param name="nNpcId"></param>
    /// <param name="nParam2"></param>
    /// <param name="nParam3"></param>
    /// <param name="nParam4"></param>
    /// <param name="nParam5"></param>
    /// <returns></returns>
    public static int RemoveRepNpc(int nNpcId, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // As in RemoveMissile, a non-positive id is only logged, and RemoveNpc still runs.
        if (nNpcId <= 0)
        {
            Debug.Log("Error RemoveRepNpc ID:" + nNpcId);
        }
        RepresentMgr.RemoveNpc(nNpcId);
        return 1;
    }

    public static int OnFlyChar(int nNpcId, int nType, int nValue, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }

        npc.DoFlyChar(nType, nValue);
        return 1;
    }

    /// <summary>
    /// 创建投射物
    /// </summary>
    /// <param name="nMissileId"></param>
    /// <param name="nX"></param>
    /// <param name="nY"></param>
    /// <param name="nLaunchNpcID"></param>
    /// <param name="nParam5"></param>
    /// <returns></returns>
    public static int OnCreateMissile(int nMissileId, int nX, int nY, int nLaunchNpcID, int nParam5)
    {
        // Coordinates are passed through unscaled, while PlayEffect divides its coordinates by
        // 100.
        RepresentMgr.CreateMissile(nMissileId, nX, nY, nLaunchNpcID);
        return 1;
    }

    /// <summary>
    /// 隐藏/显示NPC
    /// </summary>
    /// <param name="nNpcId">NPC ID</param>
    /// <param name="nHide">1为隐藏，非1为显示</param>
    /// <param name="nParam3"></param>
    /// <param name="nParam4"></param>
    /// <param name="nParam5"></param>
    /// <returns></returns>
    private static int HideNpc(int nNpcId, int nHide, int nParam3, int nParam4, int nParam5)
    {
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(nNpcId);
        if (npc == null)
        {
            return 0;
        }
        // Activity is called before hiding and after showing, so in both directions it runs while
        // the NPC is visible. Only a value of exactly 1 hides; any other value shows.
        if (nHide == 1)
        {
            npc.Activity();
        }
        npc.SetVisible(nHide == 1 ? false : true);
        if (nHide != 1)
        {
            npc.Activity();
        }
        return 1;
    }

    /// <summary>
    /// MonoPInvokeCallback marks this static method as callable from native code under AOT
    /// compilation. Types outside 0 to 58 and null slots return 0; otherwise the handler's own
    /// result is returned, usually 0 for a missing object and 1 for handled.
    /// </summary>
    [MonoPInvokeCallback(typeof(RepresentEventDelegate))]
    public static int OnEevent(int nType, int nParam1, int nParam2, int nParam3, int nParam4, int nParam5)
    {
        // The bound of 59 is hard-coded and must stay equal to m_EventType's length.
        if (nType < 0 || nType >= 59)
        {
            return 0;
        }
        
        // Every slot is filled by the static constructor, so this check only matters if an entry
        // is dropped from that table.
        if (m_EventType[nType] == null)
        {
            return 0;
        }
        return m_EventType[nType](nParam1, nParam2, nParam3, nParam4, nParam5);
    }

    [MonoPInvokeCallback(typeof(RepresentEventStrDelegate))]
    public static int OnEeventStr(int nType, int nParam1, string strParam1, string strParam2)
    {
        // The bound of 9 is hard-coded and must stay equal to m_EventStrType's length.
        if (nType < 0 || nType >= 9)
        {
            return 0;
        }

        if (m_EventStrType[nType] == null)
        {
            return 0;
        }
        // Only the first int parameter reaches the handler, together with both strings.
        return m_EventStrType[nType](nParam1, strParam1, strParam2);
    }

    /// <summary>
    /// Sends an event from this side into the logic DLL, the opposite direction to the two
    /// callbacks. The enum is cast to int, and any parameters left out default to 0.
    /// </summary>
    public static int OnLogicReptEvent(LogicRepEventDef eType, int nParam1 = 0, int nParam2 = 0, int nParam3 = 0, int nParam4 = 0)
    {
        return RepresentDLL.OnLogicReptEvent((int)eType, nParam1, nParam2, nParam3, nParam4);
    }
}
