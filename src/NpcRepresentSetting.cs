/*
 * Loads the NPC presentation configuration from tab and ini files into static lookup tables, and
 * exposes getters that read those tables. RepresentSetting.Init runs each loader once. Most table
 * loaders read rows 2 onward, and a later row with the same key replaces an earlier one. The
 * getters return null, an empty string, zero or opaque white when a key is absent. Some tables
 * feed nested objects: resource templates get ride and expression data from secondary tables, the
 * animation main table shares cached per-file animation sets, and NpcResAttrib parses per-slot
 * tint schemes from one attribute row. Render-queue helpers turn shader Queue tags such as
 * "Transparent+10" into numbers using the base values seeded by LoadRenderQueue.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

// 行为特效表格
public class NpcRepresentSet
{
    public float m_fNpcHeightHead; //NPC头顶高位置       
    public float m_fNpcCollEffectPerHeight; //碰撞特效所在NPC高度比例
    public float m_fRoateSpeed; //转身速度
    public float m_fFightRoateSpeed; //战斗转身速度 
    public float m_fMissileRoateSpeed; //子弹转向速度       
    public string m_strShadowImage; //阴影图片
    public float m_fColloEffectZ; //碰撞ZOrder
    public float m_fFloatRotateSpeed; //NPc脚底旋转特效
    public int m_nSceneColorID; //场景颜色ID
    public int m_nPlayerMaskColorID; //角色遮罩颜色ID
    public string m_strOtherShadow; //动态阴影图片
    public string m_strSceneGray; //场景置灰
    public float m_fFlyCharIntervalTime; //飘字出现延迟
    public float m_fFlyCharDelayTime; //飘字摆动时间
    public float m_fMinModeHight;//角色高于这个比列参加碰撞lookAt
    /// <summary>
    /// LoadNpcRepresentSet fills six entries from keys 0 to 5 of the Series section, and
    /// GetSeriesSprite indexes them.
    /// </summary>
    public string[] m_arrSeriesSprite; // 五行图标
    /// <summary>
    /// Holds ten colour IDs read from Camp0 to Camp9 of the CampColor section. GetCampColor
    /// resolves each ID through the colour table, so an ID of 0 gives white unless that table
    /// defines ID 0.
    /// </summary>
    public int[] m_arrCampColor; //阵营颜色
}
// 动作信息
public class ActionInfo
{
    /// <summary>
    /// Set from the table's ActId cell cast to byte. The dictionary key keeps the int value.
    /// </summary>
    public byte m_byId;
    public string m_strName;
    public string m_strRide;
    /// <summary>
    /// True only when the HideWeapon cell is exactly 1.
    /// </summary>
    public bool m_bHideWeapon;
    public bool m_bRideHideWeapon;
    public ActionInfo()
    {
        m_byId = 0;
        m_strName = string.Empty;
        m_strRide = string.Empty;
        m_bHideWeapon = false;
        m_bRideHideWeapon = false;
    }
}
//表情动作信息 简化版就隐藏武器不带坐骑
public class OtherActionInfo
{
    public byte m_byId;
    public string m_strName;
    public bool m_bHideWeapon;
    public OtherActionInfo()
    {
        m_byId = 0;
        m_strName = string.Empty;
        m_bHideWeapon = false;
    }
}
//动作具体信息
public class AnimationResInfo
{
    public string m_szAniPath;
    public AnimationResInfo()
    {
         m_szAniPath = string.Empty;
     }
}
//资源动作
public class NpcResAnimation
{
    /// <summary>
    /// Maps an animation name to its clip info. RepresentSetting.GetAnimationResInfo fills it from
    /// one animation table, and a repeated AniName keeps the last row.
    /// </summary>
    public Dictionary<string, AnimationResInfo> m_dicAllAni;

    public NpcResAnimation()
    {
        m_dicAllAni = new Dictionary<string, AnimationResInfo>();
    }

    /// <summary>
    /// Returns the clip path for an animation name. An unknown name gives an empty string rather
    /// than null.
    /// </summary>
    public string GetAniClipPath(string szAni)
    {
        AnimationResInfo CurInfo = null;
        m_dicAllAni.TryGetValue(szAni, out CurInfo);
        if(null == CurInfo)
        {
            return string.Empty;
        }
        return CurInfo.m_szAniPath;
    }
}

//Npc的讲话信息
public class TalkContent
{
    public string szContent;
    /// <summary>
    /// Read with a fallback of 3 when the Duration cell gives no value.
    /// </summary>
    public int nDuration;
    public int nActID;
}

public class TalkInfo
{   
    /// <summary>
    /// Lower bound for the random pick in GetTalkInterval. It comes from the first table row of its
    /// map and template pair.
    /// </summary>
    public int nIntervalMin;
    public int nIntervalMax;
    public int nDistance;
    /// <summary>
    /// Holds one entry per table row of the map and template pair, in row order.
    /// </summary>
    public List<TalkContent> talkList;
}    

// 特效资源表
public class EffectResInfo
{
	public string m_szRes;
    /// <summary>
    /// Optional lower-quality path. GetEffectRes returns it only when low resolution is requested
    /// and the path is non-empty.
    /// </summary>
    public string m_szLowRes;

	public EffectResInfo()
	{
		m_szRes = string.Empty;
        m_szLowRes = string.Empty;
	}
}

// 灯光颜色配置
public class LightCastColor
{
    public Color m_Color;
    public float m_Light;
    public LightCastColor()
    {
        m_Color = new Color(1, 1, 1, 1);
        // A light of 0 is the default. NpcResAttrib overwrites it from the SlotNLightM column.
        m_Light = 0;
    }
}
// 染色方案单元
public class SlotColourInfo
{
    public float                m_fGrayValue;
    public float                m_fMinCastValue;
    /// <summary>
    /// The constructor always creates three entries, each starting as opaque white with zero light.
    /// NpcResAttrib fills them from the SlotNColor1 to SlotNColor3 cells.
    /// </summary>
    public LightCastColor[]     m_ArryCastColor; 
    public SlotColourInfo()
    {
        m_fGrayValue = 0;
        m_fMinCastValue = 0.1f;
        m_ArryCastColor = new LightCastColor[3];
        for(int i=0;i<m_ArryCastColor.Length;i++)
        {
            m_ArryCastColor[i] = new LightCastColor();
        }
    }
}
// 资源染色方案
public class NpcResAttrib
{
    public readonly int                                     m_nAttribID;
    /// <summary>
    /// Defaults to (1, 1, 1) when the Scale cell is empty. Each axis is clamped to at least 0.001.
    /// </summary>
    public readonly Vector3                                 m_SizeScale;
    /// <summary>
    /// Keyed by the text of the SlotNameN cell.
    /// </summary>
    private Dictionary<string, SlotColourInfo>              m_AllSlotColor; 
    /// <summary>
    /// Reads one ResAttrib row: the Scale cell, then up to nine numbered slot groups. Scanning
    /// stops at the first empty SlotName cell, so an empty SlotName3 hides slots 4 to 9 even when
    /// they are filled.
    /// </summary>
    public NpcResAttrib(TabFile TbFile, int nLine)
    {
        m_AllSlotColor = new Dictionary<string, SlotColourInfo>();
        TbFile.GetInteger(nLine, "AttribID", 0, out m_nAttribID);
        m_SizeScale = new Vector3(1, 1, 1);
        string szScale = TbFile.GetCell(nLine, "Scale");
        if(szScale!=null && szScale != string.Empty)
        {
            // Missing components are padded with 1, so a Scale of "2" gives (2, 1, 1). Zero or
            // negative values become 0.001, so the model never collapses to zero size or flips.
            float[] arrScale = AnalysisFloatArry(szScale);
            m_SizeScale = new Vector3(Mathf.Max(0.001f, arrScale[0]), Mathf.Max(0.001f, arrScale[1]), Mathf.Max(0.001f, arrScale[2]));
        }
        // i runs from 1 to 9, matching column names SlotName1 to SlotName9.
        for (int i=1;i<10;i++)
        {
            string szSlotName = "SlotName"+i.ToString();
            string szSlotValue = TbFile.GetCell(nLine,szSlotName);
            if (szSlotValue == null || szSlotValue == string.Empty)
            {
                break;
            }
            // A fresh SlotColourInfo starts with three white, zero-light colours that the loop
            // below overrides where cells exist.
            SlotColourInfo CurColor = new SlotColourInfo();
            szSlotName = "SlotGray"+i.ToString();
            TbFile.GetFloat(nLine, szSlotName,0, out CurColor.m_fGrayValue);
            szSlotName = "SlotMinCast" + i.ToString();
            TbFile.GetFloat(nLine, szSlotName, 0, out CurColor.m_fMinCastValue);
            LightCastColor[] arryCurColor = CurColor.m_ArryCastColor;
            for (int j = 1; j <= 3; j++)
            {
                szSlotName = "Slot"+i.ToString()+"Color"+j.ToString();
                string szColor = TbFile.GetCell(nLine, szSlotName);
                // The light column is read for each of the three colours even when the colour cell
                // is empty. A light value can therefore apply to the default white colour.
                float fLight = 0;
                szSlotName = "Slot" + i.ToString() + "Light" + j.ToString();
                TbFile.GetFloat(nLine, szSlotName, out fLight);
                arryCurColor[j - 1].m_Light = fLight;
                if (szColor == null || szColor == string.Empty)
                {
                    continue;
                }
                float[] fArry = AnalysisFloatArry(szColor);
                // Colour cells hold 0 to 255 channel values split by '|'. For example,
                // "255|128|0|255" gives (1, about 0.502, 0, 1); a cell without alpha is opaque.
                float fAlpha = szColor.Split('|').Length > 3 ? fArry[3] / 255.0f : 1.0f;
                Color CurCastColor = new Color(fArry[0] / 255.0f, fArry[1] / 255.0f, fArry[2] / 255.0f, fAlpha);
                arryCurColor[j - 1].m_Color = CurCastColor;
            }
            // A repeated slot name in the same row replaces the earlier scheme.
            m_AllSlotColor[szSlotValue] = CurColor;
        }
    }
    // 是否有染色方案
    public bool HaveSlotColor()
    {
        // True when at least one slot scheme was parsed from the row.
        if(m_AllSlotColor.Count>0)
        {
            return true;
        }
        return false;
    }
    // 得到染色方案
    public bool GetSlotColor(string szSlot,out SlotColourInfo CurColor)
    {
        // Returns false, with CurColor left null, when the slot has no scheme.
        if(m_AllSlotColor.TryGetValue(szSlot,out CurColor))
        {
            return true;
        }
        return false;
    }
    // 颜色
    public float[] AnalysisFloatArry(string szFloat)
    {
        // Splits on '|' and always returns four floats. Missing positions become 1 and extra
        // positions are ignored, so "0.5|2" gives [0.5, 2, 1, 1]. Each part goes through
        // float.Parse, which throws on non-numeric text.
        string[] arrValue = szFloat.Split('|');
        float[] arrFloat = new float[4];
        int nLength = arrValue.Length;
        for (int i = 0; i < arrFloat.Length; i++)
        {
            if (nLength > i)
            {
                arrFloat[i] = float.Parse(arrValue[i]);
            }
            else
            {
                arrFloat[i] = 1;
            }
        }
        return arrFloat;
    }
}
/**************Start npc资源模板*****************/
//全局表现配置
public static class RepresentSetting
{
    /// <summary>
    /// Keyed by NpcResId. LoadNpcResOther later adds ride and expression data to these same
    /// template objects.
    /// </summary>
    private static Dictionary<int, NpcResTemplate> m_NpcAllRes;
    public static Dictionary<int, ActionInfo> m_DicAction;//动作
    public static Dictionary<int, OtherActionInfo> m_DicBQAction;//表情动作
    private static Dictionary<int, EffectResInfo> m_DicEffectRes;
    public static Dictionary<string, int> m_RenderQueueValue;
    public static NpcRepresentSet m_NpcRepSet;
    //              资源类型，npc类型
    private static Dictionary<int, Dictionary<int, NpcPartRes>>[] m_NpcPartRes;
    //槽口
    private static Dictionary<int, string> m_DicPartSlot = null;
    //颜色设置表(1为普通Npc)
    private static Dictionary<int, Color> m_DicColorSet = null;
    //Npc的讲话信息   MapID   NpcID
    public static Dictionary<int, Dictionary<int, TalkInfo>> m_DicTalk;
    //资源属性表
    private static Dictionary<int, NpcResAttrib> m_DicAllResAttrib;
    //动作资源表
    private static Dictionary<string, NpcResAnimation> m_AllAniRes;
    /// <summary>
    /// Maps a model resource path (ResPath) to its animation set. Several paths can share one
    /// NpcResAnimation instance through the m_AllAniRes cache.
    /// </summary>
    private static Dictionary<string, NpcResAnimation> m_AllNpcAnimation;
    //预加载动作表
    private static Dictionary<int, HashSet<string>> m_DicPreLoadAni;

    /// <summary>
    /// Call this before any getter, because most getters dereference their dictionary without a
    /// null check. LoadNpcRes fills the base templates itself before applying the ride and
    /// expression tables, so that dependency is kept inside one step.
    /// </summary>
    public static void Init()
    {
        LoadActionName();
        LoadRenderQueue();
        LoadNpcRes();
        LoadEffectRes();
        LoadNpcRepresentSet();
        LoadNpcPartRes();
        LoadPartSlot();
        LoadColorSetting();
        LoadTalkSetting();
        LoadResAttribSetting();
        LoadNpcAnimation();
        LoadPreLoadNpcAni();
    }
    //获取预加载动作集合
    public static HashSet<string> GetPreLoadNpcAni(int nPreType)
    {
        HashSet<string> aniSet = null;
        // Null when no row has this PreType.
        m_DicPreLoadAni.TryGetValue(nPreType, out aniSet);
        return aniSet;
    }
    //动作预加载表
    private static void LoadPreLoadNpcAni()
    {
        m_DicPreLoadAni = new Dictionary<int, HashSet<string>>();
        TabFile tabFile = new TabFile();
        if (!tabFile.LoadFile("Setting/Npc/Res/Animation/PreLoadAni.tab"))
        {
            return;
        }
        int nRow = tabFile.nRowCount;
        // Loops start at row 2, so row 1 is not read as data; the other table loaders here follow
        // the same rule. Rows are grouped by PreType into one set per type.
        for (int i = 2; i <= nRow; ++i)
        {
            int nPreType;
            tabFile.GetInteger(i, "PreType", out nPreType);
            HashSet<string> aniSet = null;
            if (!m_DicPreLoadAni.TryGetValue(nPreType, out aniSet))
            {
                aniSet = new HashSet<string>();
                m_DicPreLoadAni[nPreType] = aniSet;
            }
            string szAni = tabFile.GetCell(i, "AniName");
            // A name listed twice for one type is stored once.
            if (!aniSet.Contains(szAni))
            {
                aniSet.Add(szAni);
            }
        }
    }

    //获取资源动作表 Model路径
    public static NpcResAnimation GetNpcAniResByPrefab(string szPath)
    {
        NpcResAnimation CurValue = null;
        m_AllNpcAnimation.TryGetValue(szPath, out CurValue);
        return CurValue;
    }

    //动作主表
    public static void LoadNpcAnimation()
    {
        // Both dictionaries are recreated, so calling this again drops earlier cached animation
        // sets and rereads each file.
        m_AllAniRes = new Dictionary<string, NpcResAnimation>();
        m_AllNpcAnimation = new Dictionary<string, NpcResAnimation>();
        TabFile TbFile = new TabFile();
        if (!TbFile.LoadFile("Setting/Npc/Res/Animation/Main.tab"))
        {
            return;
        }
        int nRowCount = TbFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            string szResPath = TbFile.GetCell(i, "ResPath");
            string szAniFileName = TbFile.GetCell(i, "AniFile");
            // Rows without an AniFile are skipped, leaving their ResPath unmapped.
            if (szAniFileName == null || szAniFileName == string.Empty)
            {
                continue;
            }
            NpcResAnimation AniRes = GetAnimationResInfo(szAniFileName);
            // A file that fails to load stores null here. Looking up that path then returns null,
            // the same as an unmapped path.
            m_AllNpcAnimation[szResPath] = AniRes;
        }

    }

    //单个动作表
    private static NpcResAnimation GetAnimationResInfo(string szAniFile)
    {
        // Returns the cached set when this file name was already read. For example, two ResPath
        // rows naming the same AniFile share one parsed table. A failed load is not cached, so it
        // is retried on the next request for that file.
        if(szAniFile==null || szAniFile == string.Empty)
        {
            return null;
        }
        NpcResAnimation Cur = null;
        if (m_AllAniRes.TryGetValue(szAniFile, out Cur))
        {
            return Cur;
        }
        TabFile TbFile = new TabFile();
        string szPath = "Setting/Npc/Res/Animation/"+szAniFile+".tab";
        if (!TbFile.LoadFile(szPath))
        {
            return null;
        }
        Cur = new NpcResAnimation();
        int nRowCount= TbFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            string szAniName = TbFile.GetCell(i, "AniName");
            AnimationResInfo CurInfo = new AnimationResInfo();
            CurInfo.m_szAniPath = TbFile.GetCell(i, "AniPath");
            Cur.m_dicAllAni[szAniName] = CurInfo;
        }
        m_AllAniRes[szAniFile] = Cur;
        return Cur;
    }

    // 特定资源模版
    public static NpcResTemplate GetNpcRes(int nResId)
    {
        NpcResTemplate Cur = null;
        // Null for an unknown resource ID.
        m_NpcAllRes.TryGetValue(nResId, out Cur);
        return Cur;
    }

    // 得到资源染色方案 NpcTemplate中的索引属性
    public static NpcResAttrib GetNpcResAttrib(int nAttribID)
    {
        NpcResAttrib Cur = null;
        m_DicAllResAttrib.TryGetValue(nAttribID, out Cur);
        return Cur;
    }
    // 得到特效资源 xxx_1 table表ID
    public static string GetEffectRes(int nResID, bool bLowRes = false)
    {
        if (m_DicEffectRes == null)
        {
            return null;
        }
        EffectResInfo info;
        if (!m_DicEffectRes.TryGetValue(nResID, out info))
        {
            return null;
        }

        // When bLowRes is true but the low path is empty, the code falls through to the main path.
        if (bLowRes && info.m_szLowRes != null && info.m_szLowRes != string.Empty)
        {
            return info.m_szLowRes;
        }
        // An empty main path returns null, the same as an unknown ID.
        if (string.Empty == info.m_szRes)
        {
            return null;
        }
        return info.m_szRes;
    }
    // 加载模版数值
    private static void LoadNpcRes()
    {
        m_NpcAllRes = new Dictionary<int, NpcResTemplate>();
        TabFile TbFile = new TabFile();
        //Npc资源
        if (!TbFile.LoadFile("Setting/Npc/Res/NpcRes.tab"))
        {
            return;
        }
        int nRowCount = TbFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nNpcResId;
            TbFile.GetInteger(i, "NpcResId", out nNpcResId);
            NpcResTemplate npcRes = new NpcResTemplate(TbFile, i);
            m_NpcAllRes[nNpcResId] = npcRes;
        }
        // The ride table (nType 1) goes to LoadRideInfo and the expression table (nType 2) goes to
        // LoadBQInfo. Both need the templates just built above.
        LoadNpcResOther("Setting/Npc/Res/NpcResRide.tab",1);
        LoadNpcResOther("Setting/Npc/Res/NpcResBQ.tab",2);
    }
    private static void LoadNpcResOther(string szPath,int nType)
    {
        TabFile NpcTabFile = new TabFile();
        if (!NpcTabFile.LoadFile(szPath))
        {
            return;
        }
        int nRowCount = NpcTabFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nId = 0;
            NpcTabFile.GetInteger(i, "NpcResId", out nId);
            NpcResTemplate CurRes = GetNpcRes(nId);
            if (null != CurRes)
            {
                if(nType==1)
                    CurRes.LoadRideInfo(NpcTabFile, i);
                else if (nType == 2)
                    CurRes.LoadBQInfo(NpcTabFile, i);
            }
            else
            {
                // An ID with no base template is logged and its row is skipped.
                Debug.LogError("LoadRideInfo Not ResID " + nId);
            }
        }
    }
    //动作表
    private static void LoadActionName()
    {
        m_DicAction = new Dictionary<int, ActionInfo>();
        TabFile TbFile = new TabFile();
        if (!TbFile.LoadFile("Setting/Npc/Action/ActionName.tab"))
        {
            return;
        }

        int nRowCount = TbFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nActId;
            TbFile.GetInteger(i, "ActId", out nActId);
            ActionInfo Action = new ActionInfo();
            Action.m_strName = TbFile.GetCell(i, "ActName");
            Action.m_strRide = TbFile.GetCell(i, "RideActName");
            Action.m_byId = (byte)nActId;
            int nHide;
            TbFile.GetInteger(i, "HideWeapon", 0, out nHide);
            Action.m_bHideWeapon = false;
            // Only the value 1 hides the weapon; 0, 2 or a missing cell leaves it shown.
            if (nHide == 1)
            {
                Action.m_bHideWeapon = true;
            }
            TbFile.GetInteger(i, "RideHideWeapon", 0, out nHide);
            Action.m_bRideHideWeapon = false;
            if (nHide == 1)
            {
                Action.m_bRideHideWeapon = true;
            }
            m_DicAction[nActId] = Action;
        }
        // The expression action table is loaded as part of this step, so Init needs no separate
        // call for it.
        LoadActionNameBQ();
    }
    //表情动作表
    private static void LoadActionNameBQ()
    {
        m_DicBQAction = new Dictionary<int, OtherActionInfo>();
        TabFile TbFile = new TabFile();
        if (!TbFile.LoadFile("Setting/Npc/Action/ActionNameBQ.tab"))
        {
            return;
        }

        int nRowCount = TbFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nActId;
            TbFile.GetInteger(i, "ActId", out nActId);
            OtherActionInfo Action = new OtherActionInfo();
            Action.m_strName = TbFile.GetCell(i, "ActName");
            Action.m_byId = (byte)nActId;
            int nHide;
            TbFile.GetInteger(i, "HideWeapon", 0, out nHide);
            Action.m_bHideWeapon = false;
            if (nHide == 1)
            {
                Action.m_bHideWeapon = true;
            }
            m_DicBQAction[nActId] = Action;
        }

    }
    public static ActionInfo GetActionInfo(int nActId)
    {
        ActionInfo Info = null;
        m_DicAction.TryGetValue(nActId, out Info);
        return Info;
    }
    //获取表情动作
    public static OtherActionInfo GetActionBQInfo(int nActId)
    {
        OtherActionInfo Info = null;
        m_DicBQAction.TryGetValue(nActId, out Info);
        return Info;
    }
    // 加载特效资源
    public static void LoadEffectRes()
    {
        TabFile TbFile = new TabFile();
        if (!TbFile.LoadFile("Setting/EffectRes.tab"))
        {
            return;
        }
        // The dictionary exists only after a successful load. GetEffectRes checks for null for
        // this reason.
        m_DicEffectRes = new Dictionary<int, EffectResInfo>();
        int nRowCount = TbFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nResId;
            TbFile.GetInteger(i, "ResID", out nResId);
            EffectResInfo ResInfo = new EffectResInfo();
            ResInfo.m_szRes = TbFile.GetCell(i, "ResFilePath");
            ResInfo.m_szLowRes = TbFile.GetCell(i, "LowResFilePath");
            m_DicEffectRes[nResId] = ResInfo;
        }
    }
    // 加载全局表现配置
    public static void LoadNpcRepresentSet()
    {
        m_NpcRepSet = new NpcRepresentSet();
        IniFile iniFile = new IniFile();
        // When the ini file fails to load, m_NpcRepSet stays a fresh object with zero numbers and
        // null strings and arrays. GetCampColor and GetSeriesSprite therefore rely on a successful
        // load.
        if (!iniFile.Load("Setting/Npc/NpcRepresent.ini", true))
        {
            return;
        }
        // The third argument is the fallback passed to IniFile for a missing key; for example,
        // Head falls back to 0.15.
        iniFile.GetFloat("Represent", "Head", 0.15f, out m_NpcRepSet.m_fNpcHeightHead);
        iniFile.GetFloat("Represent", "CollEffectPerHeight", 0.45f, out m_NpcRepSet.m_fNpcCollEffectPerHeight);
        iniFile.GetFloat("Represent", "RoateSpeed", 360, out m_NpcRepSet.m_fRoateSpeed);
        iniFile.GetFloat("Represent", "FightRoateSpeed", 360, out m_NpcRepSet.m_fFightRoateSpeed);
        iniFile.GetFloat("Represent", "MissileRoateSpeed", 360, out m_NpcRepSet.m_fMissileRoateSpeed);
        iniFile.GetString("Represent", "ShadowImge", out m_NpcRepSet.m_strShadowImage);
        iniFile.GetString("Represent", "OtherShadowImge", out m_NpcRepSet.m_strOtherShadow);
        iniFile.GetString("Represent", "SceneGray", out m_NpcRepSet.m_strSceneGray);
        iniFile.GetFloat("Represent", "ColloEffectZ", 0.35f, out m_NpcRepSet.m_fColloEffectZ);
        iniFile.GetFloat("Represent", "FloatRotateSpeed", 360, out m_NpcRepSet.m_fFloatRotateSpeed);
        iniFile.GetInteger("Represent", "SceneColorID", 0, out m_NpcRepSet.m_nSceneColorID);
        iniFile.GetInteger("Represent", "PlayerMaskColorID", 0, out m_NpcRepSet.m_nPlayerMaskColorID);
        iniFile.GetFloat("Represent", "FlyCharIntervalTime", 0.2f, out m_NpcRepSet.m_fFlyCharIntervalTime);
        iniFile.GetFloat("Represent", "FlyCharDelayTime", 0.1f, out m_NpcRepSet.m_fFlyCharDelayTime);
        iniFile.GetFloat("Represent", "MinModeHight", 0.68f, out m_NpcRepSet.m_fMinModeHight);

        m_NpcRepSet.m_arrCampColor = new int[10];
        for (int i = 0; i < m_NpcRepSet.m_arrCampColor.Length; i++)
        {
            int nColorID;
            string szKey = "Camp" + i.ToString();
            iniFile.GetInteger("CampColor", szKey, 0, out nColorID);
            m_NpcRepSet.m_arrCampColor[i] = nColorID;
        }
        m_NpcRepSet.m_arrSeriesSprite = new string[6];
        for (int i = 0; i < m_NpcRepSet.m_arrSeriesSprite.Length; i++)
        {
            iniFile.GetString("Series", i.ToString(), out m_NpcRepSet.m_arrSeriesSprite[i]);
        }
        
    }
    //得到阵营颜色 Camp  阵营  OwnerFlag
    public static Color GetCampColor(int nCamp)
    {
        // A camp outside 0 to 9 returns opaque white without consulting the colour table.
        if (nCamp < 0 || nCamp >= m_NpcRepSet.m_arrCampColor.Length)
        {
            return new Color(1, 1, 1, 1);
        }
        int nColorID = m_NpcRepSet.m_arrCampColor[nCamp];
        return GetColorSet(nColorID);
    }
    public static string GetSeriesSprite(int nSeries)
    {
        // Only series 0 to 5 exist; any other value returns null.
        if (nSeries < 0 || nSeries >= 6)
        {
            return null;
        }
        return m_NpcRepSet.m_arrSeriesSprite[nSeries];
    }
    public static void LoadRenderQueue()
    {
        // Only the first call seeds the table; later calls keep the existing values.
        if (m_RenderQueueValue != null)
        {
            return;
        }
        m_RenderQueueValue = new Dictionary<string, int>();
        // These are Unity's built-in base values for the named render queues.
        m_RenderQueueValue["Background"] = 1000;
        m_RenderQueueValue["Geometry"] = 2000;
        m_RenderQueueValue["AlphaTest"] = 2450;
        m_RenderQueueValue["Transparent"] = 3000;
        m_RenderQueueValue["Overlay"] = 4000;
    }
    // 得到材质渲染顺序
    public static int GetMaterialQueue(Material Mat)
    {
        // Reads the shader's Queue tag, also searching fallback shaders. "Geometry" is used when
        // no tag is found.
        string szQueue = Mat.GetTag("Queue", true, "Geometry");
        return GetRenderQueueTag(szQueue);
    }
    // 解析渲染顺序标签
    public static int GetRenderQueueTag(string szName)
    {
        // An offset after the sign is applied to the base value. "Transparent+10" gives 3000 + 10
        // = 3010, and "Geometry-5" gives 2000 - 5 = 1995. The '+' check runs first. int.Parse
        // throws when the text after the sign is not an integer.
        if (szName.IndexOf("+") >= 0)
        {
            string[] arrSub = szName.Split('+');
            int nSubValue = int.Parse(arrSub[1]);
            int nMaterialValue = GetRenderQueue(arrSub[0]);
            return nMaterialValue + nSubValue;
        }
        if (szName.IndexOf("-") >= 0)
        {
            string[] arrSub = szName.Split('-');
            int nSubValue = int.Parse(arrSub[1]);
            int nMaterialValue = GetRenderQueue(arrSub[0]);
            return nMaterialValue - nSubValue;
        }
        return GetRenderQueue(szName);
    }
    // 解析渲染顺序标签数值
    public static int GetRenderQueue(string szName)
    {
        int nValue = 0;
        // An unknown base name falls back to the Geometry value, so "Opaque" gives 2000. The
        // literal 2000 covers a table without a Geometry entry.
        if (!m_RenderQueueValue.TryGetValue(szName, out nValue))
        {
            if (!m_RenderQueueValue.TryGetValue("Geometry", out nValue))
            {
                nValue = 2000;
            }
        }
        return nValue;
    }
    // 得到资源组装配置
    public static NpcPartRes GetPartRes(int nPartID, int nResID, int nLayer = 0)
    {
        // Layer 0 reads the model part tables and layer 1 the effect tables; any other layer
        // returns null.
        if (nLayer < 0 || nLayer >= 2)
        {
            return null;
        }
        Dictionary<int, NpcPartRes> TypeResAll = null;
        // nPartID 0 to 3 selects body, weapon, wing or horse, in the order of the path table
        // below. Any other part ID returns null.
        m_NpcPartRes[nLayer].TryGetValue(nPartID, out TypeResAll);
        if (TypeResAll == null)
        {
            return null;
        }
        NpcPartRes Cur = null;
        TypeResAll.TryGetValue(nResID, out Cur);
        return Cur;
    }

    public static void LoadNpcPartRes()
    {
        m_NpcPartRes = new Dictionary<int, Dictionary<int, NpcPartRes>>[2];
        for (int i = 0; i < m_NpcPartRes.Length;i++ )
        {
            m_NpcPartRes[i] = new Dictionary<int, Dictionary<int, NpcPartRes>>();
        }
        string[,] szAllPath = 
        {
            {"Setting/Npc/Res/PartBody.tab","Setting/Npc/Res/PartWeapon.tab",
            "Setting/Npc/Res/PartWing.tab","Setting/Npc/Res/PartHorse.tab"},
            {"Setting/Npc/Res/PartBodyEffect.tab","Setting/Npc/Res/PartWeaponEffect.tab",
            "Setting/Npc/Res/PartWingEffect.tab","Setting/Npc/Res/PartHorseEffect.tab"}
        };
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 4; ++j)
            {
                TabFile TbFile = new TabFile();
                // Each of the eight inner dictionaries is created whatever LoadFile returns.
                // GetPartRes therefore finds a dictionary for every part type 0 to 3 on both
                // layers.
                TbFile.LoadFile(szAllPath[i, j]);
                if (!m_NpcPartRes[i].ContainsKey(j))
                {
                    m_NpcPartRes[i][j] = new Dictionary<int, NpcPartRes>();
                }
                Dictionary<int, NpcPartRes> TypeResAll = m_NpcPartRes[i][j];
                int nRowCount = TbFile.nRowCount;
                for (int nLine = 2; nLine <= nRowCount; ++nLine)
                {
                    int nResId = 0;
                    TbFile.GetInteger(nLine, "ResId", 0, out nResId);
                    // Rows whose ResId is zero, negative or missing (fallback 0) are skipped.
                    if (nResId <= 0)
                    {
                        continue;
                    }
                    NpcPartRes PartRes = new NpcPartRes(TbFile, nLine);
                    TypeResAll[nResId] = PartRes;
                }
            }
        }
    }
    // 颜色预设表
    private static void LoadColorSetting()
    {
        m_DicColorSet = new Dictionary<int, Color>();
        TabFile colorTabFile = new TabFile();
        if (!colorTabFile.LoadFile("Setting/ColorSetting.tab"))
        {
            return;
        }
        int nRowCount = colorTabFile.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nColorID = 0;
            int nRed = 0;
            int nGreen = 0;
            int nBlue = 0;
            // The alpha fallback is 0, so a row without an Alpha cell is fully transparent. For
            // example, 255, 128, 0, 255 gives (1, about 0.502, 0, 1).
            int nAlpha = 0;
            colorTabFile.GetInteger(i, "ColorID", 0, out nColorID);
            colorTabFile.GetInteger(i, "Red", 0, out nRed);
            colorTabFile.GetInteger(i, "Green", 0, out nGreen);
            colorTabFile.GetInteger(i, "Blue", 0, out nBlue);
            colorTabFile.GetInteger(i, "Alpha", 0, out nAlpha);
            m_DicColorSet[nColorID] = new Color(nRed / 255.0f, nGreen / 255.0f, nBlue / 255.0f, nAlpha / 255.0f);
        }
    }
    //获取颜色ID 
    public static Color GetColorSet(int nID)
    {
        Color curColor;
        // An unknown ID gives opaque white. This is also what camp colours get when their ID is
        // missing from the table.
        if (!m_DicColorSet.TryGetValue(nID, out curColor))
        {
            return new Color(1, 1, 1, 1);
        }
        return curColor;
    }
    //创建颜色
    public static Color CreateColor(float r, float g, float b, float a)
    {
        return new Color(r, g, b, a);
    }
    // 资源属性表
    private static void LoadResAttribSetting()
    {
        m_DicAllResAttrib = new Dictionary<int, NpcResAttrib>();
        TabFile ResAttrib = new TabFile();
        if (!ResAttrib.LoadFile("Setting/Npc/Res/ResAttrib.tab"))
        {
            return;
        }

        int nRowCount = ResAttrib.nRowCount;
        for (int i=2;i<=nRowCount;++i)
        {
            int nID;
            ResAttrib.GetInteger(i, "AttribID", 0, out nID);
            // The key is read here from the AttribID column. NpcResAttrib reads the same column
            // into m_nAttribID, both with a fallback of 0.
            m_DicAllResAttrib[nID] = new NpcResAttrib(ResAttrib, i);
        }
    }

    // 槽口表
    private static void LoadPartSlot()
    {        
        m_DicPartSlot = new Dictionary<int, string>();
        TabFile PartSlot = new TabFile();
        if (!PartSlot.LoadFile("Setting/Npc/Res/PartSlot.tab"))
        {
            return;
        }
        int nRowCount = PartSlot.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nSlotId;
            PartSlot.GetInteger(i, "SlotId", 0, out nSlotId);
            m_DicPartSlot[nSlotId] = PartSlot.GetCell(i, "SlotName");
        }
    }
    //获取槽口名字
    public static string GetSlotName(int nID)
    {
        string szName = string.Empty;
        // An unknown slot ID returns null, not the empty string assigned above.
        if (!m_DicPartSlot.TryGetValue(nID, out szName))
        {
            return null;
        }
        return szName;
    }
    // Npc的讲话信息
    private static void LoadTalkSetting()
    {
        m_DicTalk = new Dictionary<int, Dictionary<int, TalkInfo>>();
        TabFile TalkSetting = new TabFile();
        if (!TalkSetting.LoadFile("Setting/Npc/NpcTalk.tab"))
        {
            return;
        }

        int nRowCount = TalkSetting.nRowCount;
        for (int i = 2; i <= nRowCount; ++i)
        {
            int nTemplateID = 0;
            int nIntervalMin = 0;
            int nIntervalMax = 0;
            int nDuration = 3;
            int nMapID = 0;
            int nDistance = 0;
            string szContent = TalkSetting.GetCell(i, "Content");
            TalkSetting.GetInteger(i, "TemplateID", 0, out nTemplateID);
            TalkSetting.GetInteger(i, "IntervalMin", 0, out nIntervalMin);
            TalkSetting.GetInteger(i, "IntervalMax", 0, out nIntervalMax);
            TalkSetting.GetInteger(i, "Duration", 3, out nDuration);
            TalkSetting.GetInteger(i, "Distance", 0, out nDistance);
            TalkSetting.GetInteger(i, "MapID", 0, out nMapID);
            // Rows are grouped first by MapID, then by TemplateID.
            if (!m_DicTalk.ContainsKey(nMapID))
            {
                m_DicTalk[nMapID] = new Dictionary<int, TalkInfo>();
            }
            // Interval and distance come from the first row of each map and template pair. Later
            // rows of the same pair only add a TalkContent, so their IntervalMin, IntervalMax and
            // Distance cells are ignored.
            if (!m_DicTalk[nMapID].ContainsKey(nTemplateID))
            {
                m_DicTalk[nMapID][nTemplateID] = new TalkInfo();
                m_DicTalk[nMapID][nTemplateID].nIntervalMax = nIntervalMax;
                m_DicTalk[nMapID][nTemplateID].nIntervalMin = nIntervalMin;
                m_DicTalk[nMapID][nTemplateID].nDistance = nDistance;
                m_DicTalk[nMapID][nTemplateID].talkList = new List<TalkContent>();
            }
            TalkContent content = new TalkContent();
            content.nDuration = nDuration;
            content.szContent = szContent;
            TalkSetting.GetInteger(i, "ActID", 0, out content.nActID);
            // The order of talk entries follows the order of rows in the file.
            m_DicTalk[nMapID][nTemplateID].talkList.Add(content);
        }
    }

    //获取间隔时间
    public static int GetTalkInterval(int nMapTemplateID, int nNpcTemplateID)
    {
        // An unknown map or NPC template returns 0.
        if (!m_DicTalk.ContainsKey(nMapTemplateID))
        {
            return 0;
        }
        if (!m_DicTalk[nMapTemplateID].ContainsKey(nNpcTemplateID))
        {
            return 0;
        }
        TalkInfo talk = m_DicTalk[nMapTemplateID][nNpcTemplateID];
        // The int overload of Random.Range includes the minimum and excludes the maximum.
        // IntervalMin 5 and IntervalMax 10 give a value from 5 to 9, and equal bounds return that
        // value.
        return UnityEngine.Random.Range(talk.nIntervalMin, talk.nIntervalMax);
    }

    //获取说话距离
    public static int GetTalkDistance(int nMapTemplateID, int nNpcTemplateID)
    {
        // An unknown map or NPC template returns a distance of 0.
        if (!m_DicTalk.ContainsKey(nMapTemplateID))
        {
            return 0;
        }
        if (!m_DicTalk[nMapTemplateID].ContainsKey(nNpcTemplateID))
        {
            return 0;
        }
        TalkInfo talk = m_DicTalk[nMapTemplateID][nNpcTemplateID];
        return talk.nDistance;
    }

    //获取说话内容
    public static List<TalkContent> GetTalkList(int nMapTemplateID, int nNpcTemplateID)
    {
        // Returns the list held in the table itself, so changes a caller makes to it also show in
        // later lookups. An unknown map or template returns null.
        if (!m_DicTalk.ContainsKey(nMapTemplateID))
        {
            return null;
        }
        if (!m_DicTalk[nMapTemplateID].ContainsKey(nNpcTemplateID))
        {
            return null;
        }
        TalkInfo talk = m_DicTalk[nMapTemplateID][nNpcTemplateID];
        return talk.talkList;
    }
}
/**************End npc资源模板*****************/
