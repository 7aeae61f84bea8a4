/*
 * Holds static debug settings read from debug.ini in the persistent data folder and draws an
 * optional green text overlay. CheckDebug fills the settings: it resets bShowDebugUI, starts a
 * coroutine that sets bNormalVar, and copies keys from the Res, Url, Network and Sdk sections into
 * the fields, but only when the file exists and parses. The overlay depends on bShowDebugInfo:
 * SetDebugInfo stores the text and rectangle only while it is true, and OnGUI draws them.
 * GetDebugInfo gathers device, version and frame text for display elsewhere.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using System.IO;

public static class FtDebug
{
    public static string m_szDebugPath = Application.persistentDataPath + "/debug.ini";

    public static string szObbUrl = string.Empty;
    public static string szObbMd5Url = string.Empty;

    public static int nMaxLoadingCount = 0;

    public static bool bDebug = false;
    public static bool bShowDebugUI = false;
    public static string szLoadABType = string.Empty;
    public static bool bNormalVar = false;
    public static bool bNotCopyRes = false;
    public static bool bSkipSdk = false;
    public static bool bDoUpdate = false;
    public static string szRemoteUpdateUrl = string.Empty;
    public static string szUpdateUrl = string.Empty;
    public static string szPackUrl = string.Empty;
    public static string szNoticeUrl = string.Empty;
    public static string szReportDataUrl = string.Empty;
    public static string szScriptPath = string.Empty;
    public static string szGatewayIP = string.Empty;
    public static int nGatewayPort = 0;
    public static string szToken = string.Empty;
    /// <summary>
    /// The overlay area starts at 1024 by 768, and SetDebugInfo never makes it smaller than that.
    /// </summary>
    public static Rect rect = new Rect(0, 0, 1024, 768);
     
    public static string szDebugInfo = string.Empty;
    public static bool bShowDebugInfo = false;

    public static void OnGUI()
    {       
        if (!bShowDebugInfo)
        {
            return;
        }

        if (!string.IsNullOrEmpty(szDebugInfo))
        {
            // Saves GUI.color and restores it after the label, so the green tint does not carry
            // over to later GUI calls in the same pass.
            Color tColor = GUI.color;
            GUI.color =new Color(0.0f, 0.9f, 0.0f);           
            GUI.Label(rect, szDebugInfo);
            GUI.color = tColor;
        }
    }

    /// <summary>
    /// Negative positions clamp to 0, and the size never drops below 1024 by 768. For example, a
    /// width of 800, 0 or -5 becomes 1024, while 1280 stays 1280. When the overlay is off, the call
    /// returns before storing anything, so that text is lost.
    /// </summary>
    public static void SetDebugInfo(string szInfo, float fX = 0, float fY = 0, float fWidth = 0, float fHeight = 0)
    {
        if (!bShowDebugInfo)
        {
            return;
        }
        fX = Mathf.Max(0, fX);
        fY = Mathf.Max(0, fY);
        fWidth = fWidth <= 0 ? 1024 : Math.Max(fWidth, 1024);
        fHeight = fHeight <= 0 ? 768 : Math.Max(fHeight, 768);
        rect = new Rect(fX, fY, fWidth, fHeight);
        szDebugInfo = szInfo;
    }

    public static void CheckDebug()
    {
        bShowDebugUI = false;
        Debug.Log("FTDebug.CheckDebug");
        // debug will change bNormalVar=true;
        CoroutineManager.FTStartCoroutine(CheckResLoadType());
        // A missing file, or one that fails to parse, leaves every field below at its earlier
        // value and bDebug false.
        if (!File.Exists(m_szDebugPath))
            return;

        string szText = ToolFunction.ReadTxtFile(m_szDebugPath, null);

        IniFile iniFile = new IniFile();
        if (!iniFile.LoadFileFromText("debug.ini", szText))
            return;

        bDebug = true;

        iniFile.GetString("Res", "LoadABType", out szLoadABType);
        iniFile.GetBool("Res", "ResNormalVar", out bNormalVar);
        iniFile.GetInteger("Res", "MaxLoadingCount", out nMaxLoadingCount);
        // Only a positive value is pushed to ResCache, so 0 or a negative value keeps the cache's
        // own limit.
        if (nMaxLoadingCount > 0)
        {
            ResCache.CacheAssetBundle.nMaxLoadingCount = nMaxLoadingCount;
        }
        iniFile.GetBool("Res", "NotCopyRes", out bNotCopyRes);
        iniFile.GetString("Res", "ScriptPath", out szScriptPath);
        // Backslashes become slashes first. A non-empty path without a trailing slash gets one and
        // is then prefixed with persistentDataPath, so "lua\\src" becomes persistentDataPath +
        // "/lua/src/". A path that already ends in "/", such as "lua/", is kept exactly as
        // written, without the prefix.
        szScriptPath = szScriptPath.Replace("\\", "/");
        if (szScriptPath != string.Empty && !szScriptPath.EndsWith("/"))
        {
            szScriptPath += "/";
            szScriptPath = Application.persistentDataPath + "/" + szScriptPath;
        }

        iniFile.GetBool("Res", "DoUpdate", out bDoUpdate);
        iniFile.GetString("Url", "RemoteUpdateUrl", out szRemoteUpdateUrl);
        iniFile.GetString("Url", "UpdateUrl", out szUpdateUrl);
        iniFile.GetString("Url", "PackUrl", out szPackUrl);
        iniFile.GetString("Url", "NoticeUrl", out szNoticeUrl);
        iniFile.GetString("Url", "ReportDataUrl", out szReportDataUrl);
        iniFile.GetString("Network", "GatewayIP", out szGatewayIP);
        iniFile.GetInteger("Network", "GatewayPort", out nGatewayPort);
        iniFile.GetString("Network", "Token", out szToken);

        iniFile.GetBool("Sdk", "Skip", out bSkipSdk);

        iniFile.GetString("Url", "ObbUrl", out szObbUrl);
        iniFile.GetString("Url", "ObbMd5Url", out szObbMd5Url);
    }

    /// <summary>
    /// Waits for the end of the frame, then sets bNormalVar to true, whether or not debug.ini was
    /// found.
    /// </summary>
    public static IEnumerator CheckResLoadType()
    {
        yield return new WaitForEndOfFrame();

        bNormalVar = true;
        yield break;
    }

    /// <summary>
    /// Allocates 20 slots but fills only indices 0 to 9, so 10 to 19 stay null. Most entries start
    /// with a bare value, such as the NPC count or the screen width, followed by labelled fields.
    /// The string[] is returned as object[] through array covariance, so storing a non-string into
    /// the result throws ArrayTypeMismatchException.
    /// </summary>
    public static object[] GetDebugInfo()
    {
        string[] aszInfo = new string[20];

        string phoneMode = ToolFunction.GetPhoneModel();
        aszInfo[0] = RepresentMgr.m_NpcRepMap.Count + ",CPU:"+UiManager.GetCPUCores() + ",HZ:"+UiManager.GetCPUMaxFreqKHz() / 1024;
        aszInfo[1] = Screen.width + ",Sys:" + SystemInfo.operatingSystem + ",CPU:" + SystemInfo.processorType;
        aszInfo[2] = Screen.height + ",GPU:" + SystemInfo.graphicsDeviceName + ",Device:" + SystemInfo.deviceModel
            + ",PhoneMode:" + phoneMode;
        aszInfo[3] = ResCache.CacheAssetBundle.dicABLoading.Count + ",GrapV:" + SystemInfo.graphicsDeviceVendor + ",Version:" + SystemInfo.graphicsDeviceVersion;
        aszInfo[4] = TouchMgr.GetJoyOperationRate() + string.Empty;
        aszInfo[5] = Updater.s_nPackVersion + " / " + Updater.s_nOutAPKVer;
        aszInfo[6] = Updater.s_nGameVesion + " / " + Updater.s_nServerVersion;
        aszInfo[7] = Main.m_nPerFrameTime + string.Empty;
        aszInfo[8] = Main.m_szInfo + string.Empty;
        aszInfo[9] = Main.m_szResInfo + string.Empty;
        return aszInfo;
    }
    
    public static void LogResourceProfile()
    {
        ResourceLoader.LogResourceProfile();
    }

    /// <summary>
    /// Forwards to ResourceLoader.UnLoadResource and adds no checks of its own.
    /// </summary>
    public static void FreeResource()
    {
        ResourceLoader.UnLoadResource();
    }
}
