using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public static class Updater
{
    private static Loading s_Loading = null;

    //为了求出每次包的版本号需要除去的数
    static public long s_nPackVersionIdx = 10 * 10000;
    static public long s_nServerVersion = 0;
    static public long s_nGameVesion = 0;
    static public long s_nPackVersion = 0;
    static public long s_nOutAPKVer = 0;

    static private string m_szPackUrl = string.Empty;
    static private string m_szUpdateUrl = string.Empty;
    static private string m_szNoticeUrl = string.Empty;
	static public string m_szReportDataUrl = string.Empty;

    static public string s_szPackUrl
    {
        get { return FtDebug.szPackUrl == string.Empty ? m_szPackUrl : FtDebug.szPackUrl; }
    }

    static public string s_szUpdateUrl
    {
        get { return FtDebug.szUpdateUrl == string.Empty ? m_szUpdateUrl : FtDebug.szUpdateUrl; }
    }

    static public string s_szNoticeUrl
    {
        get { return FtDebug.szNoticeUrl == string.Empty ? m_szNoticeUrl : FtDebug.szNoticeUrl; }
    }

	static public string s_szReportDataUrl
	{
		get { return FtDebug.szReportDataUrl == string.Empty ? m_szReportDataUrl : FtDebug.szReportDataUrl;}
	}
    
    static public readonly string s_szCopyList = "copylist.txt";
    static public readonly string s_szGrayUpdateFile = "GrayUpdateFile";
    static public readonly string s_szResCheckFileName = "ResNeedCheck";
    static public readonly string s_szResListFile = "ResList.txt";
    static public readonly string s_szGamePackName = "ft.apk";
    static public readonly string s_szGameVersionFileName = "GameVersion";
    static public readonly string s_szFileListName = "version.txt";
    static public readonly string s_szTmpFileName = "downloadtmp.txt";
	static public readonly string s_szAPKVerFile = "apkVer.txt";

    static public string s_szPersistentDataPath { get { return ResourceLoader.s_szPersistentDataPath; } }
    static public string s_szStreamingPath { get { return ResourceLoader.s_szStreamingPath; } }

    
    static public bool bIsDone { get { return s_bIsDone; } }
    static public int nFilesInDownload { get { return s_dicFileToDownload.Count - s_lstFileList.Count; } }
    static public int nAllFileNeedDownload { get { return s_dicFileToDownload.Count; } }
    static public double nSizeNeedDownload { get { return s_nTotalSize / 1048576.0; } }
    static private bool s_bIsDone = false;
    static private long s_nTotalSize = 1;
    static private long s_nCurDownloadSize = 0;
    static private string s_szLastDownUrl = null;
    //  FileName, Version && Length
    static Dictionary<string, KeyValuePair<long, long>> s_dicFileListInfo = null;
    static List<string> s_lstFileList = new List<string>();
    /// <summary>
    /// fileName, version
    /// </summary>
    static Dictionary<string, long> s_dicTmpInfo = new Dictionary<string, long>();
    /// <summary>
    /// fileName, Length
    /// </summary>
    static Dictionary<string, long> s_dicFileToDownload = new Dictionary<string, long>();
    static public List<string> s_lstLoadingTips = new List<string>();

    /// <summary>
    /// name, Downloader
    /// </summary>
    static KeyValuePair<string, Downloader> s_CurDownloadInfo = new KeyValuePair<string, Downloader>(string.Empty, null);

    public static void Update( Loading loading )
    {
        if (!Directory.Exists(s_szPersistentDataPath))
        {
            Directory.CreateDirectory(s_szPersistentDataPath);
        }

        if (s_Loading == null)
        {
            s_Loading = loading;
            s_Loading.SetIsUpdate( true );
            s_Loading.SetUpdateInfo(Tips.GetTips(Tips.TIP_LOADING) );
        }

        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        int nPackVer = jo.Call<int>("GetApkVersionCode");
        Debug.Log("[Update] Apk VersionCode = " + nPackVer);
        DoUpdate(null);
    }

	static IEnumerator WaitDoUpdate()
	{
		yield return new WaitForSeconds(1.0f);
		DoUpdate(null);
	}
    
	public static void DoUpdate(GameObject go)
	{
		//通过协程读取服务器地址  和 更新服务器地址
		CoroutineManager.FTStartCoroutine(DoGameInit());
	}

    static IEnumerator DoGameInit()
    {
        Result ret = new Result();
        ret.objResult = false;
        yield return CoroutineManager.FTStartCoroutine(ReadUpdateUrl(ret));
        if (!(bool)ret.objResult)
        {
            s_Loading.ShowMsg(
                Tips.GetTips(Tips.TIP_NETWORK_ERROR),
                Tips.GetTips(Tips.TIP_RETRY),
                Tips.GetTips(Tips.TIP_EXIT),
                (GameObject g) =>
                {
                    CoroutineManager.FTStartCoroutine(WaitDoUpdate());
                },
                QuitGame);
            yield break;
        }

        ReportDataBeforeLogin();
        yield return CoroutineManager.FTStartCoroutine(LoadMapLoadingTips());
        yield return CoroutineManager.FTStartCoroutine(ReadNoticeInfo());
        s_Loading.SetLoadingTips(GetLoadingTip());
        yield return CoroutineManager.FTStartCoroutine(ReadVersionInfo());
        Debug.Log(string.Format("Client Version: {0}, Server Version: {1}", s_nGameVesion, s_nServerVersion));
        long nCPackVer = s_nGameVesion / s_nPackVersionIdx;
        long nSPackVer = s_nServerVersion / s_nPackVersionIdx;
        if (nCPackVer > 0 && nSPackVer > 0 && nCPackVer < nSPackVer)
        {
            SdkInterface.ReportDataCheckUpdate("92003",
                                            m_szUpdateUrl,
                                            s_nServerVersion.ToString(),
                                            s_nGameVesion >= s_nServerVersion ? "0" : "1");
            s_Loading.ShowMsg(
                Tips.GetTips(Tips.TIP_VERSION_UPDATE),
                Tips.GetTips(Tips.TIP_GOTO_UPDATE),
                Tips.GetTips(Tips.TIP_EXIT_GAME),
                UpdatePack, QuitGame);
            yield break;
        }

        yield return CoroutineManager.FTStartCoroutine(CheckNeedCopyFile(ret));
        if ((bool)ret.objResult)
        {
            yield return CoroutineManager.FTStartCoroutine(DoCopyNeedFiles());
            bIsFirstLogin = true;
        }
        StartUpdate(null);
    }

    static void ReportDataBeforeLogin()
    {
        string strDeviceID = string.Empty;
        string strDevicePlatformType = "other";
#if UNITY_ANDROID
        {
            strDevicePlatformType = "android";
            strDeviceID = UiManager.GetEquipId();
        }
#endif
        UiManager.PostWebRequest("{\"gamename\":\"jxft\",\"accountid\":\"\",\"msg\":\"\",\"equdid\":\"" + strDeviceID + "\",\"os\":\"" + strDevicePlatformType + "\",\"channelcode\":\"" + SdkInterface.GetChannelId() + " \"," +
            "\"stat_time\":\"" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"roleid\":\"\",\"eventid\":100,\"dbname\":\"\"}");
    }

    private static IEnumerator DoCopyNeedFiles()
    {
        //先删除  旧文件  再复制
        if (Directory.Exists(s_szPersistentDataPath))
        {
            Directory.Delete(s_szPersistentDataPath, true);
        }
        Directory.CreateDirectory(s_szPersistentDataPath);
        Result ret = new Result();
        ret.objResult = true;
        //  pack.idx
        yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, "pack.idx" + ResourceLoader.s_szCompressExt, ret));
        if (!(bool)ret.objResult)
        {
            yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, "pack.idx", ret));
        }
        //  pack0.dat
        yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, "pack0.dat" + ResourceLoader.s_szCompressExt, ret));
        if (!(bool)ret.objResult)
        {
            yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, "pack0.dat", ret));
        }
        //  copydependlist.txt
        yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, ResourceLoader.s_szDependFileName, ret));
        if (!(bool)ret.objResult)
        {
            Debug.Log("TryCopyFile ERR !! " + ResourceLoader.s_szDependFileName);
        }

		//  copylist.txt
		yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, Updater.s_szCopyList, ret));
		if (!(bool)ret.objResult)
		{
			Debug.Log("TryCopyFile ERR !! " + Updater.s_szCopyList);
		}

        if (File.Exists(s_szPersistentDataPath + s_szCopyList))
        {
            TabFile copyListFile = new TabFile();

            copyListFile.LoadFile(s_szCopyList);

            for (int i = 1; i <= copyListFile.nRowCount; ++i)
            {
                string szABName = copyListFile.GetCell(i, 1);
                if (string.IsNullOrEmpty(szABName))
                {
                    continue;
                }
                yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, szABName, ret));
                if (!(bool)ret.objResult)
                {
                    Debug.LogError("TryCopyFile ERR !! |" + szABName + "|");
                }
            }
        }

        //  GameVersion
        yield return CoroutineManager.FTStartCoroutine(Updater.CopyFile(s_szStreamingPath, s_szPersistentDataPath, s_szGameVersionFileName, ret, s_szGameVersionFileName));
        if (!(bool)ret.objResult)
        {
            Debug.LogError("TryCopyFile ERR !! " + s_szGameVersionFileName);
        }
        s_nGameVesion = s_nPackVersion;
    }

    static bool bIsFirstLogin = false;

    static IEnumerator ReadVersionInfo()
    {
        s_nOutAPKVer = 0;
        if ( File.Exists( s_szPersistentDataPath + s_szAPKVerFile ) )
        {
            StreamReader sr = new StreamReader(s_szPersistentDataPath + s_szAPKVerFile);
            string szVersion = sr.ReadLine();
            sr.Close();
            long.TryParse(szVersion, out s_nOutAPKVer);
        }

        long lVersion = 0;
		if (File.Exists(s_szPersistentDataPath + s_szGameVersionFileName))
        {
            StreamReader sr = new StreamReader(s_szPersistentDataPath + s_szGameVersionFileName);
            string szVersion = sr.ReadLine();
            sr.Close();
            long.TryParse(szVersion, out lVersion);
        }

        s_nGameVesion = System.Math.Max(s_nPackVersion, lVersion);
        s_nServerVersion = s_nGameVesion;

        if (string.IsNullOrEmpty( s_szUpdateUrl ))
        {
            yield break;
        }

		Downloader dw = new Downloader(s_szUpdateUrl + s_szGameVersionFileName + "?ft=" + ToolFunction.GetTickCount(), 5);
        yield return dw.StartDownload();
        if (dw.error != null)
        {
            Debug.LogError("Read Server Version Fail !! Err is :" + dw.error);
            dw.Close();
            yield break;
        }
        Debug.Log("Server Version File Info: " + dw.text);
		
        long nServerVersion = 0;
        if (!long.TryParse(dw.text, out nServerVersion))
        {
            Debug.LogError("Server Version File ERR !! text is :" + dw.text );
            dw.Close();
            yield break;
        }
        s_nServerVersion = nServerVersion;

        dw.Close();
    }

    public static string szNoticeInfo = string.Empty;

    static IEnumerator ReadNoticeInfo()
    {
        if (string.IsNullOrEmpty(s_szNoticeUrl))
        {
            yield break;
        }
        Downloader dw = new Downloader(s_szNoticeUrl + "?ft=" + ToolFunction.GetTickCount(), 5);
        Debug.Log("read notice info:" + dw.url);
        yield return dw.StartDownload();
        if (dw.error != null)
        {
            Debug.Log("read notice info fail " + dw.error);
            dw.Close();
            yield break;
        }

        szNoticeInfo = dw.text;
        dw.Close();
    }

    #region Copy 所有的初始文件到 持久化  和资源有关    只要比较里面的 gameVersion
    static IEnumerator CheckNeedCopyFile(Result res)
    {
		if (FtDebug.bNotCopyRes)
		{
			res.objResult = false;
			yield break;
		}

        long lVersion = 0;
        if (File.Exists(s_szPersistentDataPath + s_szGameVersionFileName))
        {
            StreamReader sr = new StreamReader(s_szPersistentDataPath + s_szGameVersionFileName);
            string szVersion = sr.ReadLine();
            sr.Close();
            long.TryParse(szVersion, out lVersion);
        }
        res.objResult = ((lVersion == 0 || s_nPackVersion == 0) ? true : lVersion < s_nPackVersion);
    }
    #endregion

    public static void QuitGame(GameObject go)
    {
        Application.Quit();
    }

    public static void FinishUpdate(GameObject go)
    {
        DoFinishDownload();
    }

    public static void StartUpdate(GameObject go)
    {
        SdkInterface.ReportDataCheckUpdate("0",
                                m_szUpdateUrl,
                                s_nServerVersion.ToString(),
                                s_nGameVesion >= s_nServerVersion ? "0" : "1");
        if (s_nGameVesion >= s_nServerVersion) //游戏版本  >= 服务器版本  ---没有更新
        {
            DoFinishDownload(false);
            return;
        }

        StartDownloadFileList(null);
    }

    #region 检查更新的那个suo'suo'suo
    public static void StartDownloadFileList(GameObject go)
    {
        CoroutineManager.FTStartCoroutine( DoDownloadFiles());
    }

    private static bool DoLoadFileList( string szFileInfo )
    {
		TabFile versionFile = new TabFile();
        bool bRet = versionFile.LoadFileFromText( Updater.s_szUpdateUrl + Updater.s_szFileListName, szFileInfo );
        if (!bRet)
        {
			return false;
        }
        s_dicFileListInfo = new Dictionary<string, KeyValuePair<long, long>>();
        //  集合文件内容转字典
		int nRowCount = versionFile.nRowCount;
        for (int i = 1; i <= nRowCount; i++) 
        {
			string fileName = versionFile.GetCell(i, 1);
            if (!IsInPersistentPath(fileName))
            {
                Debug.LogError("File list entry out of data path: " + fileName);
                continue;
            }
			string szVersion = versionFile.GetCell(i, 2);
			string szLength = versionFile.GetCell(i, 4);
            long nVersion = 0;
            long nLength = 0;
            long.TryParse( szVersion, out nVersion );
            long.TryParse( szLength, out nLength );

            if (fileName == s_szGamePackName)
            {
                s_nOutAPKVer = nVersion;
            }

			s_dicFileListInfo[fileName] = new KeyValuePair<long, long>(nVersion, nLength);

			string szLengthZip = versionFile.GetCell(i, 3);
            long nLengthZip = 0;
            long.TryParse(szLengthZip, out nLengthZip);

            //  判断是否有文件需要下载
            if (nVersion > s_nGameVesion)
            {
                if (nLengthZip <= 0)
                {
                    continue;
                }
                s_dicFileToDownload[fileName] = nLengthZip;
                s_nTotalSize += nLengthZip;

                //  临时记录的文件版本小于实际需要下载的版本
                if (!s_dicTmpInfo.ContainsKey(fileName) || s_dicTmpInfo[fileName] < nVersion)
                {
                    s_lstFileList.Add(fileName);
                }
            }
        }
        return true;
    }

    private static bool IsInPersistentPath(string szFileName)
    {
        if (string.IsNullOrEmpty(szFileName))
        {
            return true;
        }
        try
        {
            string szBase = Path.GetFullPath(s_szPersistentDataPath + ".").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string szFull = Path.GetFullPath(s_szPersistentDataPath + szFileName);
            return szFull.StartsWith(szBase, System.StringComparison.Ordinal);
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    private static IEnumerator DoDownloadFiles()
    {
		Downloader dw = new Downloader(Updater.s_szUpdateUrl + Updater.s_szFileListName + "?ft=" + ToolFunction.GetTickCount() , 5);
        yield return dw.StartDownload();
        if (dw.error != null)
        {
            s_Loading.ShowMsg(
                Tips.GetTips(Tips.TIP_DOWNLOAD_FILE_LIST_FAIL),
                Tips.GetTips(Tips.TIP_RETRY),
                Tips.GetTips(Tips.TIP_EXIT),
                StartDownloadFileList, QuitGame);
            yield break;
        }

        bool bRet = false;
		if (File.Exists(Updater.s_szPersistentDataPath + Updater.s_szTmpFileName))
        {
            string strVersionInfo = ToolFunction.ReadTxtFile(Updater.s_szPersistentDataPath + Updater.s_szTmpFileName, Encoding.ASCII);
			TabFile tabTmpFile = new TabFile();
			bRet = tabTmpFile.LoadFileFromText(Updater.s_szPersistentDataPath + Updater.s_szTmpFileName, strVersionInfo);
            if (bRet)
            {
				int iCount = 1;
				while (iCount <= tabTmpFile.nRowCount)
                {
					string szFile = tabTmpFile.GetCell(iCount, 1);
					string szVersion = tabTmpFile.GetCell(iCount, 2);
                    long nVersion = 0;
                    long.TryParse( szVersion, out nVersion );
                    s_dicTmpInfo[szFile] = nVersion;
					iCount++;
                }
            }
        }

        s_lstFileList.Clear();
        s_nTotalSize = 0;
        bRet = DoLoadFileList(dw.text);
        if (!bRet)
        {
			s_Loading.ShowMsg(Tips.GetTips(Tips.TIP_DOWNLOAD_FILE_LIST_ERROR), Tips.GetTips(Tips.TIP_RETRY), Tips.GetTips(Tips.TIP_EXIT), StartDownloadFileList, QuitGame);
            yield break;
        }

        if (s_nTotalSize > 0 && 
            ToolFunction.GetNetWorkType() == 3 /*移动网络*/ &&
            Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork /* 是否wifi */
            )
        {
			s_Loading.ShowMsg(string.Format(Tips.GetTips(Tips.TIP_SHOW_UPDATE_SIZE), s_nTotalSize / 1048576.0f) , Tips.GetTips(Tips.TIP_UPDATE), Tips.GetTips(Tips.TIP_EXIT), StartDownloadFile, QuitGame);
            yield break;
        }
        
        SdkInterface.SetReportTime();//下载前调用设置一下开始下载时间数据
		
       StartDownloadFile(null);
    }

    static void StartDownloadFile(GameObject go)
    {
        if (s_lstFileList.Count <= 0)
        {
            DoFinishDownload();
            return;
        }

        s_Loading.ShowProgress(true);
        CoroutineManager.FTStartCoroutine( DoDownloadFile(s_lstFileList[0]));
    }

    private static IEnumerator DoDownloadFile( string szFileName )
    {
		Downloader dw = new Downloader(s_szUpdateUrl + szFileName + "?ft=" + ToolFunction.GetTickCount(), 5);
        s_szLastDownUrl = dw.url;
        s_CurDownloadInfo = new KeyValuePair<string, Downloader>( szFileName, dw );
        yield return dw.StartDownload();

        if (dw.error != null)
        {
            s_Loading.ShowMsg(
                Tips.GetTips(Tips.TIP_GAME_UPDATE_FAIL),
                Tips.GetTips(Tips.TIP_RETRY),
                Tips.GetTips(Tips.TIP_EXIT),
                StartDownloadFile, QuitGame);
            SdkInterface.ReportDataDownLoad(s_nServerVersion.ToString(), s_nGameVesion.ToString(), "1", "2", dw.error, s_nCurDownloadSize, s_szLastDownUrl, s_nTotalSize);
            dw.Close();
            yield break;
        }

        StreamWriter sw = null;
        bool bRet = WriteFile(szFileName, dw);
        if (bRet)
        {
            sw = new StreamWriter(s_szPersistentDataPath + s_szTmpFileName, true);
            string szWriteInfo = string.Format("{0}\t{1}", szFileName, s_nServerVersion);
            sw.WriteLine(szWriteInfo);
            sw.Close();
            sw = null;
        }
        else
        {
            s_Loading.ShowMsg(Tips.GetTips(Tips.TIP_WRITE_FILE_FAIL), Tips.GetTips(Tips.TIP_RETRY), Tips.GetTips(Tips.TIP_EXIT), StartDownloadFile, QuitGame);
            SdkInterface.ReportDataDownLoad(s_nServerVersion.ToString(), s_nGameVesion.ToString(), "1", "3", "0", s_nCurDownloadSize, s_szLastDownUrl, s_nTotalSize);
            yield break;
        }


        //移除其中某一项
        int iCount = 0;
		while (iCount < s_lstFileList.Count)
		{
			if (s_lstFileList[iCount] == szFileName)
			{
				s_lstFileList.RemoveAt(iCount);
				break;
			}
			iCount++;
		}

        if (szFileName == s_szGamePackName)
        {
			sw = new StreamWriter(s_szPersistentDataPath + s_szAPKVerFile, false);
			sw.WriteLine(s_nOutAPKVer);
            sw.Flush();
            sw.Dispose();
            sw = null;
        }

        s_CurDownloadInfo = new KeyValuePair<string, Downloader>(string.Empty, null);
        StartDownloadFile(null);
        System.GC.Collect();
    }

    static bool WriteFile( string szFileName, Downloader dw )
    {
        bool bIsSuccess = false;
        FileStream fs = null;
        try
        {
            if (szFileName.EndsWith(ResourceLoader.s_szCompressExt))
            {
                ToolFunction.DeCompressToFile(dw.bytes, s_szPersistentDataPath + szFileName.Substring(0, szFileName.Length - ResourceLoader.s_szCompressExt.Length));
            }
            else
            {
                fs = new FileStream(s_szPersistentDataPath + szFileName, FileMode.Create);
                fs.Write(dw.bytes, 0, dw.bytes.Length);
                fs.Close();
                fs = null;
            }
            dw.Close();
            dw = null;
            bIsSuccess = true;
        }
        catch (System.Exception exp)
        {
            if (fs != null)
            {
                fs.Dispose();
                fs = null;
            }
            Debug.Log(exp.ToString());
        }

        return bIsSuccess;
    }
    public static double GetDownloadSize()
    {
        s_nCurDownloadSize = 0;
        foreach ( var file in s_lstFileList )
        {
            long nLength = 0;
            if (!s_dicFileToDownload.TryGetValue(file, out nLength))
            {
                continue;
            }

            if (file == s_CurDownloadInfo.Key)
            {
                nLength = (long)(nLength * (1.0 - s_CurDownloadInfo.Value.progress));
            }

            s_nCurDownloadSize += nLength;
        }
        return (s_nTotalSize - s_nCurDownloadSize) / 1048576.0;
    }

    static void DoFinishDownload( bool bUpdateVersion = true )
    {
        if (bUpdateVersion)
        {
            //写入版本信息      GameVersion
			StreamWriter sw = new StreamWriter(Updater.s_szPersistentDataPath + Updater.s_szGameVersionFileName);
			sw.WriteLine(Updater.s_nServerVersion.ToString());
			sw.Flush();
			sw.Close();
            
            SdkInterface.ReportDataDownLoad(s_nServerVersion.ToString(), s_nGameVesion.ToString(), "0", "0", "0", s_nCurDownloadSize, s_szLastDownUrl, s_nTotalSize);
        }

		File.Delete(Updater.s_szPersistentDataPath + Updater.s_szTmpFileName);

        if (UpdateMainVersion())
        {
            return;
        }

        CoroutineManager.FTStartCoroutine(DoResCheck());
    }

    static IEnumerator DoResCheck()
    {
        string szCheckPath = Updater.s_szPersistentDataPath + Updater.s_szResCheckFileName;
        if ( File.Exists(szCheckPath) || bIsFirstLogin)
        {
            Debug.Log("[Updater] DoResCheck Start !!");
            Updater.s_Loading.SetUpdateInfo(Tips.GetTips(Tips.TIP_LOADING));

            if (s_dicFileListInfo == null)
            {
                Downloader dw = new Downloader(Updater.s_szUpdateUrl + Updater.s_szFileListName + "?ft=" + ToolFunction.GetTickCount(), 5);
                yield return dw.StartDownload();
                if (dw.error != null)
                {
                    s_Loading.ShowMsg(
                        Tips.GetTips(Tips.TIP_CONNECT_FAIL), 
                        Tips.GetTips(Tips.TIP_RETRY),
                        Tips.GetTips(Tips.TIP_SKIP),
                        (GameObject go)=>
                        {
                            CoroutineManager.FTStartCoroutine(DoResCheck());
                        },
                        CheckResFinish);
                    yield break;
                }

                bool bRet = DoLoadFileList(dw.text);
                if (!bRet)
                {
                    s_Loading.ShowMsg(
                        Tips.GetTips(Tips.TIP_LOAD_FILE_LIST_FAIL),
                        Tips.GetTips(Tips.TIP_RETRY), 
                        Tips.GetTips(Tips.TIP_SKIP),
                        (GameObject go) =>
                        {
                            CoroutineManager.FTStartCoroutine(DoResCheck());
                        },
                        CheckResFinish);
                    yield break;
                }
            }

            //本地检查　局部更新　各种包
            foreach (KeyValuePair<string, KeyValuePair<long, long>> kv in s_dicFileListInfo)
            {
                string szFileName = kv.Key;
                string szLocalFileName = szFileName.EndsWith(ResourceLoader.s_szCompressExt) ? 
                    szFileName.Substring(0, szFileName.Length - ResourceLoader.s_szCompressExt.Length) : 
                    szFileName;
                long nVersion = kv.Value.Key;
                long nFileLength = kv.Value.Value;
                FileInfo fi = new FileInfo(s_szPersistentDataPath + szLocalFileName );

                if (fi.Exists && fi.Length == nFileLength && fi.Name != "pack.idx") //长度相同
                {
                    continue;
                }
                if (nVersion == s_nPackVersion )//来自主包的文件
                {
                    Result ret = new Result();
                    ret.objResult = false;
                    yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, szFileName, ret));
                    if (!(bool)ret.objResult)
                    {
                        s_Loading.ShowMsg(
                            Tips.GetTips(Tips.TIP_WRITE_FILE_FAIL),
                            Tips.GetTips(Tips.TIP_RETRY),
                            Tips.GetTips(Tips.TIP_SKIP),
                            (GameObject go) =>
                            {
                                CoroutineManager.FTStartCoroutine(DoResCheck());
                            },
                            CheckResFinish);
                        yield break;
                    }
                }
                else
                {
                    Updater.s_Loading.SetUpdateInfo(Tips.GetTips(Tips.TIP_LOADING));

                    Downloader dw = new Downloader(s_szUpdateUrl + szFileName + "?ft=" + ToolFunction.GetTickCount(), 5);
                    s_CurDownloadInfo = new KeyValuePair<string, Downloader>(szFileName, dw);
                    yield return dw.StartDownload();
                    if (dw.error != null)
                    {
                        dw.Close();
                        s_Loading.ShowMsg(
                            Tips.GetTips(Tips.TIP_UNCOMPRESS_FAIL),
                            Tips.GetTips(Tips.TIP_RETRY),
                            Tips.GetTips(Tips.TIP_SKIP),
                            (GameObject go) =>
                            {
                                CoroutineManager.FTStartCoroutine(DoResCheck());
                            },
                            CheckResFinish);
                        yield break;
                    }

                    bool bRet = WriteFile(szFileName, dw);
                    if (!bRet)
                    {
                        s_Loading.ShowMsg(
                            Tips.GetTips(Tips.TIP_UNCOMPRESS_FAIL2),
                            Tips.GetTips(Tips.TIP_RETRY),
                            Tips.GetTips(Tips.TIP_SKIP),
                            (GameObject go) =>
                            {
                                CoroutineManager.FTStartCoroutine(DoResCheck());
                            },
                            CheckResFinish);
                        yield break;
                    }
                }
                Updater.s_Loading.SetUpdateInfo(Tips.GetTips(Tips.TIP_LOADING));
            }
            Debug.Log("[Updater] DoResCheck Finish !!");
        }
        CheckResFinish(null);
        yield break;
    }

    public static void CheckResFinish(GameObject go)
    {
        string szCheckPath = Updater.s_szPersistentDataPath + Updater.s_szResCheckFileName;
        StreamWriter sw = File.CreateText(szCheckPath);
        sw.Write("Ý, lại nghịch rồi!");
        sw.Close();

        s_bIsDone = true;
        s_nGameVesion = s_nServerVersion;
        s_Loading.SetIsUpdate( false );
        s_Loading = null;
    }

    public static void OnStartFinish()
    {
        string szCheckPath = Updater.s_szPersistentDataPath + Updater.s_szResCheckFileName;
        if (File.Exists(szCheckPath))
        {
            File.Delete(szCheckPath);
        }
    }
    #endregion

    #region 主包更新逻辑
    static private bool UpdateMainVersion()
    {
        if ( s_nPackVersion  < s_nOutAPKVer
			&& File.Exists(Path.Combine(s_szPersistentDataPath, s_szGamePackName)) )
        {
			CoroutineManager.FTStartCoroutine( DoUpdateMainVersion());
            return true;
        }
        return false;
    }

    private static void UpdatePack(GameObject obj)
    {
        //启动WEB页面 || 安装包
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("StartDownFile", s_szPackUrl);
        Updater.QuitGame(null);
    }

    private static IEnumerator DoUpdateMainVersion()
    {
        Result ret = new Result();

        ret.objResult = null;
		yield return CoroutineManager.FTStartCoroutine(ReadFile(Path.Combine(s_szStreamingPath, s_szResListFile), ret));

        s_Loading.SetUpdateInfo(Tips.GetTips(Tips.TIP_COPY_RES));
        s_Loading.ShowProgress(false);
        s_Loading.ResetProgress();

        List<string> lstResList = new List<string>();
        Encoding gbk = new GBKEncoding();
        string szResult = string.Empty;
        if (ret.objResult is byte[])
        {
            szResult = gbk.GetString(ret.objResult as byte[]);
        }
        StringReader sr = new StringReader(szResult);
        while (true)
        {
            string szLine = sr.ReadLine();
            if (szLine == null)
            {
                break;
            }
            if (szLine != string.Empty)
            {
                lstResList.Add(szLine);
            }
        }
        sr.Dispose();

        for (int iCount = 0; iCount < lstResList.Count; ++iCount)
        {
            string szFileName = lstResList[iCount];
			if (File.Exists(s_szPersistentDataPath + szFileName))
            {
                continue;
            }

            s_Loading.m_fRealPercent = 100*(iCount+1) / lstResList.Count;
            yield return CoroutineManager.FTStartCoroutine(CopyFile(s_szStreamingPath, s_szPersistentDataPath, szFileName, ret));
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

		if (File.Exists(Path.Combine(s_szPersistentDataPath, s_szGamePackName)))
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call("DoUpdate", Path.Combine(s_szPersistentDataPath, s_szGamePackName));
        }

        QuitGame(null);
    }
    #endregion

    static IEnumerator ReadUpdateUrl(Result ret)
    {
        ret.objResult = false;

        Encoding gbk = new GBKEncoding();

        string szUrlFileName = "UpdateUrl.ini";

        szUrlFileName = "UpdateUrlAndroid.ini";

        //  读更新包版本信息
        s_nPackVersion = 0;
        Result retVer = new Result();
        yield return CoroutineManager.FTStartCoroutine(ReadFile(s_szStreamingPath + s_szGameVersionFileName, retVer));
        if (retVer.objResult is byte[])
        {
            long.TryParse(gbk.GetString(retVer.objResult as byte[]), out s_nPackVersion);
        }

        //  读RemoteUpdateUrl远程地址
        Result res = new Result();
        yield return CoroutineManager.FTStartCoroutine(ReadFile(Application.streamingAssetsPath + "/" + szUrlFileName, res));
        if (!(res.objResult is byte[]))
        {
            yield break;
        }
        string szResult = gbk.GetString(res.objResult as byte[]);
        if (szResult == null)
        {
            yield break;
        }

        IniFile iniFile = new IniFile();
        iniFile.LoadFileFromText(szUrlFileName, szResult);
        //  处理远程地址
        string szRemoteUrl;
        iniFile.GetString("Url", "RemoteUpdateUrl", out szRemoteUrl);
	    iniFile.GetString("Url", "ReportDataUrl", out m_szReportDataUrl);
        iniFile.GetBool("Sdk", "ReportData", out SdkInterface.s_bIsReportData);
        if (!string.IsNullOrEmpty(FtDebug.szRemoteUpdateUrl))
        {
            szRemoteUrl = FtDebug.szRemoteUpdateUrl;
        }
        if (szRemoteUrl != null && szRemoteUrl != string.Empty)
        {
            Result retLoadRemoteUrl = new Result();
            yield return CoroutineManager.FTStartCoroutine(LoadRemoteUrl(szRemoteUrl, s_nPackVersion, iniFile, retLoadRemoteUrl));
            if (!(bool)retLoadRemoteUrl.objResult)
            {
                yield break;
            }
        }

        #region 灰度发布 推荐玩家更新 ios没有
        if (File.Exists(s_szPersistentDataPath + s_szGrayUpdateFile))
        {
            long nGrayPackVersion = 0;
            string szGrayPackVersion = ToolFunction.ReadTxtFile(s_szPersistentDataPath + s_szGrayUpdateFile);
            if (!long.TryParse(szGrayPackVersion, out nGrayPackVersion))
            {
                nGrayPackVersion = 0;
            }
            File.Delete(s_szPersistentDataPath + s_szGrayUpdateFile);

            if (nGrayPackVersion > s_nPackVersion )
            {
                Result retLoadRemoteUrl = new Result();
                yield return CoroutineManager.FTStartCoroutine(LoadRemoteUrl(szRemoteUrl, nGrayPackVersion, iniFile, retLoadRemoteUrl));
                if (!(bool)retLoadRemoteUrl.objResult)
                {
                    yield break;
                }
            }
        }
        #endregion

        //---------------以下为sdk数据配置部分---------------
        iniFile.GetBool("Sdk", "ReportData", out SdkInterface.s_bIsReportData);
        string szChannelId = SdkInterface.GetChannelId();
        m_szUpdateUrl = GetUrlValue(iniFile, "UpdateUrl", szChannelId);
        if (!m_szUpdateUrl.EndsWith("/") && !m_szUpdateUrl.EndsWith("\\"))
        {
            m_szUpdateUrl += "/";
        }
        m_szPackUrl = GetUrlValue(iniFile, "PackUrl", szChannelId);
        m_szNoticeUrl = GetUrlValue(iniFile, "NoticeUrl", szChannelId);
        //---------------以上为sdk数据配置部分---------------
        ret.objResult = true;
        Debug.Log("Load ChannelId:" + szChannelId + " Update Url:" + s_szUpdateUrl + " Pack Url: " + s_szPackUrl + " Notice Url: " + s_szNoticeUrl);
    }

    static IEnumerator LoadRemoteUrl(string szRemoteUrl, long nPackVersion, IniFile iniFile, Result ret)
    {
        ret.objResult = false;
        Downloader dw = new Downloader(szRemoteUrl + "update_" + nPackVersion + ".ini" + "?ft=" + ToolFunction.GetTickCount(), 5);
        yield return dw.StartDownload();
        if (dw.error == null)
        {
            ret.objResult = true;
            iniFile.LoadFileFromText(szRemoteUrl, dw.text);
            Debug.Log("Load RemoteUpdateUrl " + szRemoteUrl);
            Debug.Log("RemoteUpdateUrl:\n" + dw.text);
        }
        else
        {
            Debug.Log("Load RemoteUpdateUrl Fail !! " + dw.error);
        }
        dw.Close();
    }

    #region --Sdk专用--
    static string GetUrlValue(IniFile file, string szType, string szChannelId)
    {
        string szUpdateUrl = string.Empty;                  //读取默认地址             
        string szUpdateChannelUrl = string.Empty;           //默认地址对应的渠道ID地址

        file.GetString("Url", szType, out szUpdateUrl);
		if (!string.IsNullOrEmpty(szChannelId))//当渠道ID不为空时才去读取
		{
			file.GetString("Url", string.Format("{0}_{1}", szType, szChannelId), out szUpdateChannelUrl);
		}
        return (string.IsNullOrEmpty(szUpdateChannelUrl) ? szUpdateUrl : szUpdateChannelUrl);
    }
    #endregion
    /// <summary>
    /// 加载出地图加载界面的提示信息
    /// </summary>
    /// <returns></returns>
    static IEnumerator LoadMapLoadingTips()
    {
        Result res = new Result();
        yield return CoroutineManager.FTStartCoroutine(ReadFile(Application.streamingAssetsPath + "/LoadingTips.tab", res));
        string szResult = res.objResult is byte[] ? Encoding.UTF8.GetString(res.objResult as byte[]) : null;
        if (szResult == null)
        {
            yield break;
        }
        s_lstLoadingTips.Clear();

        StringReader sr = new StringReader(szResult);
        string szTips = sr.ReadLine();
        while (szTips != null)
        {
            if (szTips != string.Empty)
            {
                s_lstLoadingTips.Add(szTips);
            }
            szTips = sr.ReadLine();
        }
        sr.Close();
    }

    public static string GetLoadingTip()
    {
        if (s_lstLoadingTips.Count <= 0)
        {
            return Tips.GetTips(Tips.TIP_DEFAULT_LOADING_TIPS);
        }
        int iIdx = UnityEngine.Random.Range(0, s_lstLoadingTips.Count);
        return s_lstLoadingTips[iIdx];
    }

    public static IEnumerator ReadFile( string szPath , Result res)
    {
        res.objResult = null;
        if (!szPath.StartsWith("jar"))
        {
            szPath = "file://" + szPath;
        }
        WWW www = new WWW(szPath);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError("ReadFileWWW Fail !! " + szPath + "\n" + www.error);
            www.Dispose();
            yield break;
        }

        res.objResult = www.bytes;
        www.Dispose();
        www = null;
    }

    public static IEnumerator CopyFile(string szFrom, string szTo, string szFileName, Result ret, string szDstFileName = null )
    {
        ret.objResult = false;

        Result res = new Result();
        string szReadPath = szFrom + szFileName;
        yield return CoroutineManager.FTStartCoroutine( ReadFile( szReadPath, res));
        byte[] bytes = res.objResult as byte[];
        if (bytes == null)
        {
            yield break;
        }

        if (szDstFileName == null)
        {
            szDstFileName = szFileName;
        }

        if (szFileName.EndsWith(ResourceLoader.s_szCompressExt))
        {
            if (szDstFileName.EndsWith(ResourceLoader.s_szCompressExt))
            {
                szDstFileName = szDstFileName.Substring(0, szDstFileName.Length - ResourceLoader.s_szCompressExt.Length);
            }
            ToolFunction.DeCompressToFile( bytes, szTo + szDstFileName);
        }
        else
        {
            FileStream file = new FileStream(szTo + szDstFileName, FileMode.Create);
            file.Write(bytes, 0, bytes.Length);
            file.Close();
        }
		
        res = null;
        ret.objResult = true;
    }
}
