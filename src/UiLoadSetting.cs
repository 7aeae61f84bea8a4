/*
 * Reads the UI configuration tables at startup into static lookups: per-window load settings,
 * floating-text curves and offsets, named colours and name styles. Each loader opens a tab file,
 * walks rows 2 through nRowCount and reads cells by column name. Init runs the loaders in a fixed
 * order and then calls UIMixLabel.LoadRes. When a file fails to load, its loader returns early;
 * some lookups are left empty and others stay null, as noted on each method.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class UiLoadSetting
{
    private static string s_szLoadTabPath = "Setting/Ui/Load.tab";
    public static Dictionary<string, UiSetting> m_DicLoadInfo;
    public static List<Dictionary<string, AnimationCurve>> m_flyCharList;
    public static List<List <Vector2>> m_flyCharAngleList;
    public static List<List<Vector2>> m_flyCharOffsetList;
    public static void Init()
    {
        LoadUiLoadSetting();
        LoadFlyCharSetting();
        InitColorSetting();
        LoadNameSetting();
        UIMixLabel.LoadRes();	
    }

    #region 特殊NameStyle
    public static void LoadNameSetting()
    {
        // The dictionary is created before the file is read, so it is empty rather than null when
        // the file is missing. A repeated Key throws from Add.
        m_NameStyle = new Dictionary<string, NameStyleSetting>();
        TabFile tab = new TabFile();
        if (!tab.LoadFile("Setting/Ui/NameStyle.tab"))
            return;
        int count = tab.nRowCount;
        for (int i = 2; i <= count; ++i)
        {
            NameStyleSetting setting;
            setting = new NameStyleSetting();
            string szKey = tab.GetCell(i, "Key");
            setting.szColorName = tab.GetCell(i, "ColorName");
            setting.szEffect = tab.GetCell(i, "Effect");
            setting.szEffectColor = tab.GetCell(i, "EffectColor");
            int nGradient = 0;
            int nFontSize = 0;
            tab.GetInteger(i, "IsGradient", out nGradient);
            tab.GetInteger(i, "FontSize", out nFontSize);
            // Only the value 1 turns the gradient on; any other number leaves it off.
            setting.bGradient = nGradient==1;
            setting.nFontSize = nFontSize;
            m_NameStyle.Add(szKey, setting);
        }

        // 特殊颜色表
        m_NameColorSetting = new Dictionary<int, Dictionary<int, string>>();
        // The same TabFile object is reused for the second table. m_NameColorSetting is created
        // first, so it stays empty if this load fails.
        if (!tab.LoadFile("Setting/Ui/NameColorSetting.tab"))
            return;
        count = tab.nRowCount;

        for (int i = 2; i <= count; ++i)
        {
            int nId = 0;
            bool bRet = tab.GetInteger(i, "NameColorId", out nId);
            if (!bRet)
                continue;

            Dictionary<int, string> dicColors;
            // Rows that share a NameColorId merge into one inner dictionary, and a later row
            // overwrites an earlier one in the same column.
            if (!m_NameColorSetting.TryGetValue(nId, out dicColors))
            {
                dicColors = new Dictionary<int, string>();
                m_NameColorSetting[nId] = dicColors;
            }
            // Columns are named 0 through 10, giving up to 11 entries per id; empty cells are
            // skipped and leave gaps in the keys.
            for (int nCol = 0; nCol <= 10; ++nCol)
            {
                string szId = tab.GetCell(i, nCol.ToString());
                if (string.IsNullOrEmpty(szId))
                    continue;
                dicColors[nCol] = szId;
            }
        }

    
    }
    #endregion


    public static Dictionary<string, Color> m_ColorDefine;
    public static Dictionary<string, NameStyleSetting> m_NameStyle;
    public static Dictionary<int, Dictionary<int, string>> m_NameColorSetting;

    public static void InitColorSetting()
    {
        m_ColorDefine = new Dictionary<string, Color>();
        TabFile tab = new TabFile();
        if (!tab.LoadFile("Setting/Ui/ColorDefine.tab"))
            return;
        int count = tab.nRowCount;
        for (int i = 2; i <= count; ++i)
        {
            int nR, nG, nB;
            tab.GetInteger(i, "nR", out nR);
            tab.GetInteger(i, "nG", out nG);
            tab.GetInteger(i, "nB", out nB);
            string szKey = tab.GetCell(i, "ColorName");
            // Channels are integers from 0 to 255, scaled to 0 to 1, and the three-argument Color
            // constructor sets alpha to 1; for example 255, 128, 0 gives (1, about 0.502, 0). A
            // repeated ColorName throws.
            m_ColorDefine.Add(szKey, new Color(nR / 255.0f, nG / 255.0f, nB / 255.0f));
        }
    }
    /// <summary>
    /// 加载Ui配置文件。
    /// </summary>
    public static void LoadUiLoadSetting()
    {
        TabFile tabFile = new TabFile();
        if (!tabFile.LoadFile(s_szLoadTabPath))
            return;
        // The dictionary is created only after a successful load, so m_DicLoadInfo stays null when
        // Load.tab is missing.
        m_DicLoadInfo = new Dictionary<string, UiSetting>();
        int count = tabFile.nRowCount;
        for (int i = 2; i <= count; ++i)
        {
            UiSetting setting;
            setting = new UiSetting();
            int nFlag = 0;
            setting.nIsPreLoad = 0;
            setting.nLayer = (int)UiManager.Ui_Layer.LAYER_NORMAL;
            // Depth follows row order, so windows listed later in the file get a larger depth.
            setting.nDepth = i;
            tabFile.GetInteger(i, "IsPreLoad", out setting.nIsPreLoad);
            tabFile.GetInteger(i, "BlackBg", out nFlag);
            setting.bBlackBg = nFlag == 1;
            tabFile.GetInteger(i, "AutoHideInFightMode", out nFlag);
            setting.bAutoHideInFight = nFlag == 1;
            tabFile.GetInteger(i, "IsStay", out nFlag);
            setting.bIsStay = nFlag == 1;
            tabFile.GetInteger(i, "BackBtnClose", out nFlag);
            setting.bCloseByGoBackBtn = nFlag == 1;
            tabFile.GetInteger(i, "OpenSound", out setting.nOpenSoundID);
            tabFile.GetInteger(i, "CloseSound", out setting.nCloseSoundID);
            setting.szPath = tabFile.GetCell(i, "Path");
            string szKey = tabFile.GetCell(i, "Name");
            string szLayer = tabFile.GetCell(i, "Layer");
            // The layer stays LAYER_NORMAL only when the Layer cell is null.
            if (szLayer != null)
                setting.nLayer = UiManager.GetLayerByName(szLayer);
            setting.szOpenAni = tabFile.GetCell(i, "OpenAni");
            setting.szCloseAni = tabFile.GetCell(i, "CloseAni");
            // A duplicate Name is logged, and the setting from the first row is kept.
            if (m_DicLoadInfo.ContainsKey(szKey))
                Debug.LogError("Repeat Key in Load.tab  :" + szKey);
            else
                m_DicLoadInfo.Add(szKey, setting);
        }
    }

    /// <summary>
    /// 加载Ui配置文件。
    /// </summary>
    public static void LoadFlyCharSetting()
    {
        TabFile tabFile = new TabFile();
        if (!tabFile.LoadFile("Setting/Ui/FlyChar.tab"))
            return;
        // The three lists are parallel: table row i lands at index i - 2 in each.
        m_flyCharList = new List<Dictionary<string, AnimationCurve>>();
        m_flyCharAngleList = new List<List<Vector2>>();
        m_flyCharOffsetList = new List<List<Vector2>>();
        int count = tabFile.nRowCount;
        for (int i = 2; i <= count; ++i)
        {
            string szScale = tabFile.GetCell(i,"Scale");
            string szAlpha = tabFile.GetCell(i,"Alpha");
            string szOffset = tabFile.GetCell(i,"Offset");
            string szAngle = tabFile.GetCell(i,"Angle");
            Dictionary<string, AnimationCurve> dicCurves = new Dictionary<string, AnimationCurve>();
            dicCurves.Add("Scale", TransFlyCharParam(szScale));
            dicCurves.Add("Alpha", TransFlyCharParam(szAlpha));
            dicCurves.Add("Offset", TransFlyCharParam(szOffset));
            m_flyCharAngleList.Add(TransFlyCharVector(szAngle));
            // The Offset column is parsed twice, as a curve under the Offset key and as a point
            // list; Angle is kept only as points.
            m_flyCharOffsetList.Add(TransFlyCharVector(szOffset));
            m_flyCharList.Add(dicCurves);
        }
    }

    private static AnimationCurve TransFlyCharParam(string szParams)
    {
        AnimationCurve curve = new AnimationCurve();
        // Input is space-separated time,value pairs; for example 0,1 0.5,1.2 adds keys (0, 1) and
        // (0.5, 1.2). Repeated spaces leave empty tokens, which are skipped.
        string[] aszPairs = szParams.Split(' ');
        foreach (string szPair in aszPairs)
        {
            if (szPair == string.Empty)
                continue;
            string[] aszValues = szPair.Split(',');
            // The invariant culture keeps the dot as the decimal separator on every locale. A
            // token without a comma throws IndexOutOfRangeException.
            curve.AddKey(float.Parse(aszValues[0], CultureInfo.InvariantCulture), float.Parse(aszValues[1], CultureInfo.InvariantCulture));
        }
        return curve;
    }

    private static List<Vector2> TransFlyCharVector(string szParams)
    {
        List<Vector2> vecList = new List<Vector2>();
        // Uses the same pair format as TransFlyCharParam, but each pair becomes a Vector2, with x
        // from the first number and y from the second.
        string[] aszPairs = szParams.Split(' ');
        foreach (string szPair in aszPairs)
        {
            if (szPair == string.Empty)
                continue;
            string[] aszValues = szPair.Split(',');
            vecList.Add(new Vector2(float.Parse(aszValues[0], CultureInfo.InvariantCulture), float.Parse(aszValues[1], CultureInfo.InvariantCulture)));
        }
        return vecList;
    }
}
