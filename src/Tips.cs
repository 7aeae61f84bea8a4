/*
 * Loads tip texts keyed by integer id from Tips.tab in StreamingAssets and returns them by id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CoreInterface;

public static class Tips
{
    public const int TIP_OK = 1;
    public const int TIP_CANCLE = 2;
    public const int TIP_RETRY = 3;
    public const int TIP_EXIT = 4;
    public const int TIP_LOADING = 5;
    public const int TIP_NETWORK_ERROR = 6;
    public const int TIP_VERSION_UPDATE = 7;
    public const int TIP_GOTO_UPDATE = 8;
    public const int TIP_EXIT_GAME = 9;
    public const int TIP_DOWNLOAD_FILE_LIST_FAIL = 10;
    public const int TIP_DOWNLOAD_FILE_LIST_ERROR = 11;
    public const int TIP_SHOW_UPDATE_SIZE = 12;
    public const int TIP_GAME_UPDATE_FAIL = 13;
    public const int TIP_UPDATE = 14;
    public const int TIP_WRITE_FAIL = 15;
    public const int TIP_CONNECT_FAIL = 16;
    public const int TIP_LOAD_FILE_LIST_FAIL = 17;
    public const int TIP_SKIP = 18;
    public const int TIP_LOAD_FILE_FAIL = 19;
    public const int TIP_WRITE_FILE_FAIL = 20;
    public const int TIP_UNCOMPRESS_FAIL = 21;
    public const int TIP_UNCOMPRESS_FAIL2 = 22;
    public const int TIP_UPDATE_TEST = 23;
    public const int TIP_COPY_RES = 24;
    public const int TIP_DEFAULT_LOADING_TIPS = 25;

    static Dictionary<int, string> s_dicTips = new Dictionary<int, string>();

    /// <summary>
    /// Runs as a coroutine; until it finishes the dictionary may be empty and GetTips returns empty
    /// strings.
    /// </summary>
    public static IEnumerator Init()
    {
        string szPath = Application.streamingAssetsPath + "/Tips.tab";
        if (!szPath.StartsWith("jar:"))
        {
            szPath = "file://" + szPath;
        }
        Debug.Log("Load Tips.tab :" + szPath);
        WWW www = new WWW(szPath);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            // A load failure is only logged, and parsing still runs on whatever bytes WWW
            // returned.
            Debug.LogError("Load Tips.tab Fail !! " + www.error);
        }
        System.Text.Encoding encoding = new System.Text.UTF8Encoding();
        TabFile tabFile = new TabFile();
        tabFile.LoadFileFromText("Tips.tab", encoding.GetString(www.bytes));
        int nRowCount = tabFile.nRowCount;
        // Rows are read from 2 up to nRowCount inclusive; rows without an integer nId are skipped,
        // and for a repeated id the first text is kept.
        for (int i = 2; i <= nRowCount; i++)
        {
            int nId = 0;
            bool bRet = tabFile.GetInteger(i, "nId", out nId);
            if (!bRet)
            {
                continue;
            }
            if (s_dicTips.ContainsKey(nId))
            {
                Debug.LogWarning("[Tips] Repeat TipId :" + nId);
                continue;
            }
            s_dicTips[nId] = tabFile.GetCell(i, "szTips");
           
        }
    }

    /// <summary>
    /// Unknown ids yield an empty string.
    /// </summary>
    public static string GetTips(int nTipsId)
    {
        string szTips = null;
        if (!s_dicTips.TryGetValue(nTipsId, out szTips))
        {
            return string.Empty;
        }

        return szTips;
    }
}
