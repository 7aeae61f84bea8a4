/*
 * Resolves resource paths to loaded Unity assets. It tries a cache first, then merges repeat
 * requests for a path that is already loading, then loads either from asset bundles (UI paths when
 * m_bIsNormalVer is true) or through Resources. Actual loads, including scene loads, go into one
 * queue, s_lstLoadResAsync, which a chain of coroutines drains one entry at a time. Every load
 * ends in OnResLoaded, which caches the result, runs the callbacks stored in s_RuningTask and
 * removes that entry. Init must run first: it registers DoLoadResource and OnCollectFinish as
 * handlers, fills s_DependInfo and chooses scene-bundle mode. Several steps can be taken over by
 * Lua through the s_LuaApi_* flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using System.Linq;
using AsyncBaseNP;
using ResCache;
using CoreInterface;


// 资源加载
public static class ResourceLoader
{
    /// <summary>
    /// Requests that arrive while CacheResource.IsCollect() is true; each entry is an object[] of
    /// {path, callback, param} and is replayed by OnCollectFinish.
    /// </summary>
    public static List<object> s_lstCacheLoadAsyncCmd = new List<object>();
    /// <summary>
    /// Loads in flight, keyed by the normalized path (trimmed, with atlas renaming applied); while
    /// a key is present, later requests for it only add a callback.
    /// </summary>
    public static Dictionary<string, TaskInfo> s_RuningTask = new Dictionary<string, TaskInfo>();
    /// <summary>
    /// Keys are compared case-sensitively, which is why both ".TGA" and ".tga" are listed;
    /// extensions not found here fall back to UnityEngine.Object in GetResInfo.
    /// </summary>
    public static Dictionary<string, Type> s_ResExtNameToType = new Dictionary<string, Type>();
    public static Dictionary<string, AssetBundle> s_CacheAssetBundleMap = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Maps a lowercased resource path to its lowercased bundle names, filled by LoadDependInfo and
    /// read by GetDependAB.
    /// </summary>
    public static Dictionary<string, List<string>> s_DependInfo = new Dictionary<string, List<string>>();
    public static string szPersistentDataPath = null;
    public static string s_szPersistentDataPath
    {
        get
        {
            // Built once on first read and then reused, so ToolFunction.LibarayPath is only read
            // on that first access.
            if (szPersistentDataPath == null)
            {
                szPersistentDataPath = ToolFunction.LibarayPath + "/Res/";
            }

            return szPersistentDataPath;
        }
    }
    public static string s_szResourcesPath { get { return Application.dataPath + "/Resources/"; } }
    public static string s_szStreamingPath { get { return (Application.streamingAssetsPath + "/Res/"); } }
    public static string s_szSceneResPath { get { return s_szStreamingPath; } }
    public static string s_szAudioResPath = @"Audio/GeneratedSoundBanks/SoundBanks/";
    public static string s_szAudioResList = @"AudioResList.txt";
    public static string s_szDependFileName = "depend.txt";
    public static string s_szAtlasExt = "_At";
    public static string s_szCompressExt = ".CP";

    /// <summary>
    /// Scene bundle mode expects this many shared bundles, named SceneCommon1 through SceneCommon8.
    /// </summary>
    public static int s_nSceneCommonABCount = 8;
    public static string s_szSceneCommonABName = "SceneCommon";
    public static List<AssetBundle> s_lstSceneCommonAB = new List<AssetBundle>();
    /// <summary>
    /// True means scenes are addressed by their "Scenes/Maps/" relative path; Init sets it to false
    /// when the shared scene bundles are found.
    /// </summary>
    public static bool s_bSceenNormal = true;

    /// <summary>
    /// The bundle of the current scene, replaced by LoadSceneAB.
    /// </summary>
    public static AssetBundle s_curSceneAB = null;

    // lua 可以干涉
    public static bool s_LuaApi_DoLoadResource = false;
    /// <summary>
    /// Each flag, when true, makes its method first call the Lua function "Ui:OnCallFromUnity" with
    /// its own name; a first return value of true means Lua handled the call and the C# body is
    /// skipped.
    /// </summary>
    public static bool s_LuaApi_AddLoadResAsyncTask = false;
    public static bool s_LuaApi_LoadResAsync = false;
    public static bool s_LuaApi_OnResLoaded = false;
    public static bool s_LuaApi_LoadResourceAsync = false;

    public static List<Res2LoadInfo> s_lstRes2Load = new List<Res2LoadInfo>();

    /// <summary>
    /// Single load queue: index 0 is the entry being loaded, and LoadResAsync removes it when that
    /// load ends.
    /// </summary>
    public static List<KeyValuePair<ELoadResType, object[]>> s_lstLoadResAsync = new List<KeyValuePair<ELoadResType, object[]>>();

    public static Dictionary<string, string> s_dicABPathCache = new Dictionary<string, string>();

    /// <summary>
    /// ASCII gap between cases: 'A' (65) + 0x20 = 'a' (97); GetFileNameHash uses it to fold
    /// upper-case letters.
    /// </summary>
    public static ulong nCharSpace = 0x20;

    /// <summary>
    /// Cached delegate for OnFinish, so one instance can be passed as a callback.
    /// </summary>
    private static OnFinishEventHandler s_fnOnFinish = new OnFinishEventHandler(OnFinish);

    static ResourceLoader()
    {
        s_ResExtNameToType[".txt"] = typeof(TextAsset);
        s_ResExtNameToType[".TTF"] = typeof(Font);
        s_ResExtNameToType[".ttf"] = typeof(Font);
        s_ResExtNameToType[".controller"] = typeof(RuntimeAnimatorController);
        s_ResExtNameToType[".shader"] = typeof(Shader);
        s_ResExtNameToType[".jpg"] = typeof(Texture2D);
        s_ResExtNameToType[".anim"] = typeof(AnimationClip);
        s_ResExtNameToType[".mat"] = typeof(Material);
        s_ResExtNameToType[".TGA"] = typeof(Texture2D);
        s_ResExtNameToType[".FBX"] = typeof(GameObject);
        s_ResExtNameToType[".tga"] = typeof(Texture2D);
        s_ResExtNameToType[".png"] = typeof(Texture2D);
        s_ResExtNameToType[".prefab"] = typeof(GameObject);
    }

    /// <summary>
    /// Tries the packed resource file first, then a loose file under the persistent path, then
    /// under the streaming path; returns string.Empty and logs an error if none exists.
    /// </summary>
    public static string LoadText(string szPath, Encoding encoding = null)
    {
        byte[] btData = null;

        // A size of zero or less means the pack does not hold this path, so control falls through
        // to the loose-file search.
        int nSize = CoreDll.GetResFileSize(szPath);
        if (nSize > 0)
        {
            btData = new byte[nSize];
            if (CoreDll.ReadResFile(szPath, btData, btData.Length))
            {
                if(encoding == null)
                {
                    // Only this packed branch swaps a null encoding for Encoding.Default; the
                    // loose-file branch passes encoding on as given.
                    encoding = Encoding.Default;
                }
                return encoding.GetString(btData);
            }
        }

        // not found in res file
        string szFullPath = s_szPersistentDataPath + szPath;
        if (!File.Exists(szFullPath))
        {
             szFullPath = s_szStreamingPath + szPath;
             if (!File.Exists(szFullPath))
             {
                 Debug.LogError("load text file " + szPath + " fail !!");
                 return string.Empty;
             }
        }

        return ReadTextFile(szFullPath, encoding);
    }
    static string ReadTextFile(string szFullPath, Encoding encoding = null)
    {
        if (!File.Exists(szFullPath))
        {
            return string.Empty;
        }

        return ToolFunction.ReadTxtFile(szFullPath, encoding);
    }
	
	

    /// <summary>
    /// Records the start time, then queues a priority scene load; both branches reach
    /// OnLoadSceneAB, which strips directory and extension, so "Town" and "Scenes/Maps/Town.unity"
    /// both load scene "Town".
    /// </summary>
    public static void LoadSceneAsync(string szLevelName, bool bUnloadRes = false)
    {
        SceneMgr.s_StartLoadTime = ToolFunction.GetTickCount();
        if (s_bSceenNormal)
        {
            string szScenePath = "Scenes/Maps/" + szLevelName + ".unity";
            AddLoadResAsyncTask(ELoadResType.eLoadResType_scene, new object[] { szScenePath, bUnloadRes }, true);
        }
        else
        {
            AddLoadResAsyncTask(ELoadResType.eLoadResType_scene, new object[] { szLevelName, bUnloadRes }, true);
        }
    }

    /// <summary>
    /// Unload(false) releases the previous scene bundle but keeps objects already loaded from it;
    /// the new "&lt;name&gt;.unity3d" bundle is then fetched from the streaming path and kept
    /// before the scene load is queued.
    /// </summary>
    public static System.Collections.IEnumerator LoadSceneAB(string szLevelName, bool bUnloadRes = false)
    {
        if(s_curSceneAB != null)
        {
            s_curSceneAB.Unload(false);
            s_curSceneAB = null;
        }
        WWW www = new WWW(s_szSceneResPath + szLevelName + ".unity3d");
        yield return www;
        s_curSceneAB = www.assetBundle;
        www.Dispose();
        AddLoadResAsyncTask(ELoadResType.eLoadResType_scene, new object[] { "Scenes/Maps/" + szLevelName + ".unity", bUnloadRes }, true);
    }

    public delegate void OnFinishEventHandler(object obj, object param);

    /// <summary>
    /// The entry point for asset requests. A null path still calls finish, with a null object, so
    /// callers always get a reply. During collection the request is deferred. Otherwise the path is
    /// normalized, answered from cache, merged with an in-flight load, or registered and started.
    /// </summary>
    public static void LoadResourceAsync(string szPath, OnFinishEventHandler finish, object param)
    {
        if(Main.m_bQuit)
        {
            return;
        }
        if (s_LuaApi_LoadResourceAsync)
        {
            object[] objRet = LuaManager.Call("Ui:OnCallFromUnity", "LoadResourceAsync", szPath, finish, param);
            if (objRet != null && objRet.Length >= 1 && objRet[0] is bool && (bool)objRet[0] == true)
            {
                return;
            }
        }

        if (szPath == null)
        {
            Debug.LogError("[ResourceLoader] LoadResourceAsync szPath is null !!");
            AsyncBase.AddNormalTask(null, param, finish);
            return;
        }
        if (CacheResource.IsCollect())
        {
            s_lstCacheLoadAsyncCmd.Add(new object[] { szPath, finish, param });
            return;
        }

        szPath = szPath.Trim();
        if (m_bIsNormalVer && szPath.StartsWith("UI/Atlas/"))
        {         
            // Adds the atlas suffix before the extension: "UI/Atlas/Icons.png" becomes
            // "UI/Atlas/Icons_At.png". The path needs a '.' for LastIndexOf to give a valid index.
            szPath = szPath.Substring(0, szPath.LastIndexOf(".")) + s_szAtlasExt + Path.GetExtension(szPath);
        }

        // 检查是否已经有缓存 资源
        object resCache = CacheResource.GetCacheResource(szPath);
        // Cache hits still reply through AsyncBase.AddNormalTask rather than calling finish
        // directly.
        if (resCache != null)
        {
            AsyncBase.AddNormalTask(resCache, param, finish);                
            return;
        }

        // 检查是否正在加载
        if (s_RuningTask.ContainsKey(szPath))
        {
            s_RuningTask[szPath].AddCallBack(finish, param);
            return;
        }

        // Registered before the load starts, so any request for the same path made meanwhile joins
        // this TaskInfo.
        s_RuningTask[szPath] = new TaskInfo(finish, param);

        if(m_bIsNormalVer && szPath.StartsWith("UI/"))
        {
            // UI bundle mode loads the path's dependency bundles first; Init hooks DoLoadResource
            // to CacheAssetBundle.fnOnAssetBundleLoad, which continues from there.
            List<string> vecAssetNames = GetDependAB(szPath);
            CacheAssetBundle.LoadAssetBundle(vecAssetNames, szPath);
            return;
        }

        DoLoadResource(szPath);
    }

    /// <summary>
    /// Replays each deferred request through LoadResourceAsync in arrival order, then empties the
    /// list; Init registers this as the handler for the end of collection.
    /// </summary>
    public static void OnCollectFinish()
    {
        int nCount = 0;
        for (int i = 0; i < s_lstCacheLoadAsyncCmd.Count; i++)
        {
            object[] objs = s_lstCacheLoadAsyncCmd[i] as object[];
            LoadResourceAsync(objs[0] as string, objs[1] as ResourceLoader.OnFinishEventHandler, objs[2]);
            nCount++;
        }
        s_lstCacheLoadAsyncCmd.Clear();
        UnityEngine.Debug.Log("[ResourcesLoader] Recovery LoadAsyncCmd Count: " + nCount);
    }


    /// <summary>
    /// True once every registered load has been through OnResLoaded, which removes its entry.
    /// </summary>
    public static bool CheckAllResLoadFinish()
    {
        return s_RuningTask.Count <= 0;
    }

    public static void LogRuningRes()
    {
        foreach (string item in s_RuningTask.Keys)
        {
            CoreDll.Log(CLogType.eLogInfo, "s_RuningRes>>",item);
        }
    }
    /// <summary>
    /// Holds the callbacks waiting on one path as (callback, param) pairs in an untyped ArrayList.
    /// </summary>
    public class TaskInfo
    {
        private System.Collections.ArrayList m_lstTask;
        public TaskInfo()
        {
            m_lstTask = new System.Collections.ArrayList();
        }

        public TaskInfo(OnFinishEventHandler finish, object param)
        {
            m_lstTask = new System.Collections.ArrayList();
            AddCallBack(finish, param);
        }

        /// <summary>
        /// Null callbacks are dropped here, so FinishTask never has to check for them.
        /// </summary>
        public void AddCallBack(OnFinishEventHandler finish, object param)
        {
            if(finish == null)
            {
                return;
            }
            m_lstTask.Add(new KeyValuePair<OnFinishEventHandler, object>(finish, param));
        }

        /// <summary>
        /// Calls the callbacks in the order they were added. Each call has its own try/catch, so
        /// one throwing callback is logged and the rest still run. Nothing runs once Main.m_bQuit
        /// is set.
        /// </summary>
        public void FinishTask(string szPath, object obj)
        {
            if (Main.m_bQuit)
            {
                return;
            }
            for(int i = 0; i < m_lstTask.Count; i++)
            {               
                KeyValuePair<OnFinishEventHandler, object> _pair = (KeyValuePair<OnFinishEventHandler, object>)m_lstTask[i];
                try
                {
                    _pair.Key.Invoke(obj, _pair.Value);
                }
                catch (System.Exception e)
                {
                    string szDebug = "null obj";
                    if (_pair.Value != null)
                    {
                        szDebug = _pair.Value.ToString();
                    }
                    if(szPath == null)
                    {
                        szPath = "null path";
                    }
                    Debug.LogError("load res finish callback catch exception !! info = "
                        + e.ToString() + ", szPath = " + szPath + ", param = " + szDebug);
                    CoreDll.Log(CLogType.eLogError, "load resource OnFinish callback fail !! \n" + e.ToString() + "\nC# StackTrace:\n" + e.StackTrace);
                }
            }
        }
    }

    public static void UnLoadResource()
    {
        ResCache.CacheResource.UnloadUnusedAssets();
    }

    /// <summary>
    /// Coroutine that must finish before loading begins, since it opens the file source, hooks the
    /// bundle and collection handlers and loads the dependency table. It then decides scene-bundle
    /// mode and loads the shared scene bundles.
    /// </summary>
    public static IEnumerator Init()
    {
        Debug.Log("[ResourceLoader] Init() ");

        // A non-empty debug script path sends file access there; otherwise the pack index under
        // the persistent path is opened.
        if (FtDebug.szScriptPath != string.Empty)
        {
            CoreDll.SetDebugPathInfo(FtDebug.szScriptPath);
            Debug.Log("set tmp path >>" + FtDebug.szScriptPath);
        }
        else
        {
            CoreDll.FilePackOpenInfo(s_szPersistentDataPath + "pack.idx");
        }

        CacheAssetBundle.Init();
        CacheAssetBundle.fnOnAssetBundleLoad += DoLoadResource;
        CacheResource.fnCollectFinish += OnCollectFinish;

        LoadDependInfo();

        yield return new WaitForEndOfFrame();

        // If SceneCommon1 is not yet in the persistent folder, a successful fetch of it from the
        // streaming folder still turns on bundle mode.
        if (!File.Exists(s_szPersistentDataPath + s_szSceneCommonABName + "1"))
        {
            Debug.Log("Check Scene Common Path:" + s_szSceneResPath + s_szSceneCommonABName + "1");
            WWW www = new WWW(s_szSceneResPath + s_szSceneCommonABName + "1");
            yield return www;
            if (www.error == null)
            {
                s_bSceenNormal = false;
            }
            else
            {   
                Debug.Log(">>>>>>>>>>>>>>" + www.error);
            }
            www.Dispose();
        }
        else
        {
            s_bSceenNormal = false;
        }

        // Copies all shared scene bundles from streaming to persistent storage one at a time, so
        // AssetBundle.LoadFromFile below can read them from the persistent path.
        if (s_bSceenNormal == false && !File.Exists(s_szPersistentDataPath + s_szSceneCommonABName + "1"))
        {
            for(int i = 1; i <= s_nSceneCommonABCount; i++)
            {
                Result ret = new Result();
                yield return CoroutineManager.FTStartCoroutine(Updater.CopyFile(s_szStreamingPath, s_szPersistentDataPath, s_szSceneCommonABName + i, ret));
            }
        }

        if (s_bSceenNormal == false)
        {
            for (int i = 1; i <= s_nSceneCommonABCount; i++)
            {
                s_lstSceneCommonAB.Add(AssetBundle.LoadFromFile(s_szPersistentDataPath + s_szSceneCommonABName + i));
            }
        }
    }
    /// <summary>
    /// Reads a two-column table. A non-empty first column starts a group, and later rows with an
    /// empty first column add their second column to that group. Example: rows
    /// ("UI/Prefabs/Bag.prefab", ""), ("", "UiBag.ab"), ("", "At12.ab") give
    /// "ui/prefabs/bag.prefab" → ["uibag.ab", "at12.ab"]. Rows before the first group start are
    /// skipped.
    /// </summary>
    public static void LoadDependInfo()
    {   
        TabFile tf = new TabFile();
        string szInfo = ReadTextFile(s_szPersistentDataPath + s_szDependFileName);
        tf.LoadFileFromText(s_szDependFileName, szInfo); 
        string szStart = null;
        for (int i = 1; i <= tf.nRowCount; i++)
        {
            string szStartAB = tf.GetCell(i, 1);
            if (szStartAB != null && szStartAB != string.Empty)
            {
                szStart = szStartAB;
                continue;
            }
            string szDependAB = tf.GetCell(i, 2);
            if (szStart == null || szDependAB == null || szDependAB == string.Empty)
            {
                continue;
            }                        
            szStart = szStart.ToLower();
            List<string> vecDepend = null;         
            if(!s_DependInfo.TryGetValue(szStart, out vecDepend))
            {
                vecDepend = new List<string>();
                s_DependInfo[szStart] = vecDepend;
            }
            vecDepend.Add(szDependAB.ToLower());
        }
    }
    /// <summary>
    /// Runs once for each new load, either straight from LoadResourceAsync or as the bundle-loaded
    /// handler. It routes scene paths to the scene queue, non-bundle paths to Resources, and UI
    /// paths to an asset already in a loaded bundle.
    /// </summary>
    static void DoLoadResource(object szResPathObj, object param = null)
    {
        string szResPath = szResPathObj as string;

        if (s_LuaApi_DoLoadResource)
        {
            object[] objRet = LuaManager.Call("Ui:OnCallFromUnity", "DoLoadResource", szResPath, param);
            if (objRet != null && objRet.Length >= 1 && objRet[0] is bool && (bool)objRet[0] == true)
            {
                return;
            }
        }


        // Scene paths skip type lookup and go to the queue without priority, with no unload before
        // the load.
        if (szResPath.EndsWith(".unity"))
        {
            AddLoadResAsyncTask(ELoadResType.eLoadResType_scene, new object[] { szResPath, false }, true);
            return;
        }

        string szName = string.Empty;
        Type resType;
        GetResInfo(szResPath, out szName, out resType);
        resType = resType == null ? typeof(UnityEngine.Object) : resType;

        // Outside UI bundle mode the asset comes from Resources; the Res2LoadInfo is also appended
        // to s_lstRes2Load.
        if (!m_bIsNormalVer || !szResPath.StartsWith("UI/"))
        {
            Res2LoadInfo info;
            info.szPath = szResPath;
            info.tType = resType;
            s_lstRes2Load.Add(info);
            AddLoadResAsyncTask(ELoadResType.eLoadResType_res, new object[] { info });
            return;
        }


        string abKey = GetResAssetBundleName(szResPath);
        AssetBundle ab = CacheAssetBundle.GetAssetBundle(abKey);
        // A missing bundle or asset still goes through OnResLoaded with a null object, so the
        // waiting callbacks fire and the s_RuningTask entry is removed.
        if (ab == null)
        {
            Debug.LogError("[ResourcesLoader] DoLoadResFromAB ab is null !!" + szResPath);
            AsyncBase.AddNormalTask(null, szResPath, OnResLoaded);
            return;
        }

        if (!ab.Contains(szName))
        {
            Debug.LogError("[ResourcesLoader] DoLoadResFromAB find res in ab fail !!" + szResPath);
            AsyncBase.AddNormalTask(null, szResPath, OnResLoaded);
            return;
        }
        AddLoadResAsyncTask(ELoadResType.eLoadResType_ab, new object[] { ab, szName, szResPath, resType });
    }
    /// <summary>
    /// A priority entry goes to index 1, just behind the load in progress, but only when at least
    /// two entries are queued; otherwise it is appended. A coroutine starts only when this entry is
    /// the only one queued, because an active chain picks up later entries itself.
    /// </summary>
    public static void AddLoadResAsyncTask(ELoadResType eType, object[] vecParam, bool bPriority = false)
    {
        if (s_LuaApi_AddLoadResAsyncTask)
        {
            object[] objRet = LuaManager.Call("Ui:OnCallFromUnity", "AddLoadResAsyncTask", eType, vecParam, bPriority);
            if (objRet != null && objRet.Length >= 1 && objRet[0] is bool && (bool)objRet[0] == true)
            {
                return;
            }
        }
        if(s_lstLoadResAsync.Count > 1 && bPriority == true)
        {
            s_lstLoadResAsync.Insert(1, new KeyValuePair<ELoadResType, object[]>(eType, vecParam));
        }
        else
        {
            s_lstLoadResAsync.Add(new KeyValuePair<ELoadResType, object[]>(eType, vecParam));
        }
        if(s_lstLoadResAsync.Count == 1)
        {
            CoroutineManager.FTStartCoroutine(LoadResAsync(s_lstLoadResAsync[0].Key, s_lstLoadResAsync[0].Value));
        }
    }
    /// <summary>
    /// Waits for the end of the frame, runs the load for its type, then removes the head entry and
    /// starts a coroutine for the next one, so only one load runs at a time. When the Lua hook
    /// returns true, the coroutine ends at that point, before the head entry is removed.
    /// </summary>
    public static IEnumerator LoadResAsync(ELoadResType eType, object[] vecParam)
    {
        yield return new WaitForEndOfFrame();
        if (s_LuaApi_LoadResAsync)
        {
            object[] vecRet = LuaManager.Call("Ui:OnCallFromUnity", "LoadResAsync", eType, vecParam);
            if (vecRet != null && vecRet.Length >= 1 && vecRet[0] is bool && (bool)vecRet[0] == true)
            {
                yield break;
            }
        }

        switch (eType)
        {
            case ELoadResType.eLoadResType_ab:
                yield return CoroutineManager.FTStartCoroutine(LoadResCoroutine((AssetBundle)vecParam[0], (string)vecParam[1], (string)vecParam[2], (Type)vecParam[3]));
                break;
            case ELoadResType.eLoadResType_res:
                yield return CoroutineManager.FTStartCoroutine(SyncLoadRes((Res2LoadInfo)vecParam[0]));
                break;
            case ELoadResType.eLoadResType_scene:
                yield return CoroutineManager.FTStartCoroutine(OnLoadSceneAB((string)vecParam[0], (bool)vecParam[1]));
                break;
            default:
                Debug.LogError("[ResourceLoader] LoadResAsync Unknow Type: " + eType.ToString());
                break;
        }

        s_lstLoadResAsync.RemoveAt(0);
        if (s_lstLoadResAsync.Count > 0 )
        {
            CoroutineManager.FTStartCoroutine(LoadResAsync(s_lstLoadResAsync[0].Key, s_lstLoadResAsync[0].Value));
        }
    }

    /// <summary>
    /// Passes rq.asset, not the request, to OnResLoaded, with the full path as the key.
    /// </summary>
    public static IEnumerator LoadResCoroutine(AssetBundle ab, string szResName, string szResPath, Type resType)
    {
        AssetBundleRequest rq = ab.LoadAssetAsync(szResName, resType);
        yield return rq;
        OnResLoaded(rq.asset, szResPath);
    }

    /// <summary>
    /// When bUnloadRes is true, CacheResource.CollectMemory runs to completion before the scene
    /// load starts. The AsyncOperation is kept in SceneMgr.s_LoadMapAsyncOperation so other code
    /// can read its progress.
    /// </summary>
    public static IEnumerator OnLoadSceneAB(string szScene, bool bUnloadRes = false)
    {
        if(bUnloadRes == true)
        {
            yield return CoroutineManager.FTStartCoroutine(CacheResource.CollectMemory());
        }
        
        SceneMgr.s_LoadMapAsyncOperation = null;
        string szResName = Path.GetFileNameWithoutExtension(szScene);
        SceneMgr.s_LoadMapAsyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(szResName);
        yield return SceneMgr.s_LoadMapAsyncOperation;
    }

    /// <summary>
    /// Resets the load timers and asks CacheAssetBundle to release the bundles the finished scene
    /// depended on.
    /// </summary>
    public static void OnSceneLoadOver(string szScene)
    {
        SceneMgr.s_StartLoadTime = 0;
        SceneMgr.s_EndLoadTime = 0;
        string szRelativePath = "Scenes/Maps/" + szScene + ".unity";
        List<string> vecDependAB = GetDependAB(szRelativePath);
        CacheAssetBundle.TryUnloadAssetBundle(vecDependAB.ToArray(), szRelativePath);
    }

    /// <summary>
    /// Returns isDone of the object cast to AsyncOperation, so obj must be one.
    /// </summary>
    public static bool CheckResLoaded(object obj, object param)
    {
        return (obj as AsyncOperation).isDone;
    }

    public enum ELoadResType
    {
        eLoadResType_ab = 0,
        eLoadResType_res = 1,
        eLoadResType_scene = 2,
    }

    public struct Res2LoadInfo
    {
        public string szPath;
        public Type tType;
    }
    /// <summary>
    /// Resources paths carry no extension, so the path is cut at its last '.': "Effect/Fire.prefab"
    /// loads "Effect/Fire". The request itself is passed to OnResLoaded, which unwraps it.
    /// </summary>
    private static IEnumerator SyncLoadRes(Res2LoadInfo res)
    {
        ResourceRequest rrq = Resources.LoadAsync(res.szPath.Substring(0, res.szPath.LastIndexOf('.')), res.tType);
        yield return rrq;
        OnResLoaded(rrq, res.szPath);
    }

    /// <summary>
    /// Final step for every load, whether it worked or not. Request objects are unwrapped to their
    /// asset, dependency bundles are released in UI bundle mode, and the result is cached even when
    /// null. The stored callbacks then run and the s_RuningTask entry is removed.
    /// </summary>
    public static void OnResLoaded(object obj, object param)
    {
        string szPath = param as string;

        if (obj != null && obj is AsyncOperation)
        {
            if(obj is AssetBundleRequest)
            {
                try
                {
                    AssetBundleRequest rq = obj as AssetBundleRequest;
                    obj = rq.asset;
                }
                catch (System.Exception e)
                {
                    CoreDll.Log(CLogType.eLogError, string.Format("[ResourceLoader] OnResLoaded 1 Catch Exception:{0}\n{1}", szPath, e.ToString()));
                }
            }
            else if(obj is ResourceRequest)
            {
                try
                {
                    ResourceRequest rq = obj as ResourceRequest;
                    obj = rq.asset;
                }
                catch (System.Exception e)
                {
                    CoreDll.Log(CLogType.eLogError, string.Format("[ResourceLoader] OnResLoaded 2 Catch Exception:{0}\n{1}", szPath, e.ToString()));
                }               
            }            
        }

        if (s_LuaApi_OnResLoaded)
        {
            object[] objRet = LuaManager.Call("Ui:OnCallFromUnity", "OnResLoaded", szPath, obj);
            if (objRet != null && objRet.Length >= 1 && objRet[0] is bool && (bool)objRet[0]==true)
            {
                return;
            }
        }
        
        if(m_bIsNormalVer && szPath.StartsWith("UI/"))
        {
            List<string> vecDependAB = GetDependAB(szPath);
            CacheAssetBundle.TryUnloadAssetBundle(vecDependAB.ToArray(), szPath);
        }

        CacheResource.DoCacheResource(szPath, obj);
        if(obj == null)
        {
            CoreDll.Log(CLogType.eLogError, "Load Resource Failed!!! " + szPath);
        }

        // The entry must still exist here, since the Dictionary indexer throws for a missing key.
        TaskInfo task = s_RuningTask[szPath];
        if (task != null)
        {
            task.FinishTask(szPath, obj);
        }
        else
        {
            CoreDll.Log(CLogType.eLogError, "[ResourceLoader] task is null !! " + szPath);
        }
        // Removed only after the callbacks have run, so requests made during them still find this
        // path registered.
        s_RuningTask.Remove(szPath);
    }


    public static string GetScenePath()
    {
        return "file://" + s_szStreamingPath;
    }

    /// <summary>
    /// Looks up the lowercased path in s_DependInfo and returns the stored list itself, not a copy.
    /// A path not in the table gets a new list holding just its own bundle name.
    /// </summary>
    public static List<string> GetDependAB(string szPath)
    {
        List<string> vecDependAB = null;
        if (!s_DependInfo.TryGetValue(szPath.ToLower(), out vecDependAB))
        {
            vecDependAB = new List<string>();
            vecDependAB.Add(GetResAssetBundleName(szPath));
        }
        return vecDependAB;
    }

    public enum ResType
    {
        Unknow,
        Scene,
        Scene_Res,
        Scene_LightMap,
        Camera_Ani,
        Ui_Atalas,
        Ui_Prefab,
        Ui_Font,
        Ui_Texture,
        Model,
        Effect,
    }
    /// <summary>
    /// The checks run in a fixed order, and each returns on the first matching prefix. szTip only
    /// changes before some checks, so Scene returns "", while Scene_LightMap, Camera_Ani and
    /// Scene_Res all return "LM". szPrePath is the prefix that matched, and the caller uses it to
    /// cut the path.
    /// </summary>
    public static ResType GetResType(string szResPath, out string szPrePath, out string szTip)
    {
        szTip = string.Empty;
        szPrePath = "Scenes/Maps/";
        if (szResPath.StartsWith(szPrePath) && Path.GetExtension(szResPath) == ".unity")
        {
            return ResType.Scene;
        }
        szTip = "LM";
        szPrePath = "Scenes/LightMapping";
        if (szResPath.StartsWith(szPrePath) && szResPath.EndsWith(".exr"))
        {
            return ResType.Scene_LightMap;
        }
        szPrePath = "Scenes/camera";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Camera_Ani;
        }
        szPrePath = "Scenes/Meshes/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Scene_Res;
        }
        szTip = "At";
        szPrePath = "UI/Atlas/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Ui_Atalas;
        }
        szTip = "Ui";
        szPrePath = "UI/Prefabs/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Ui_Prefab;
        }
        szTip = "Fo";
        szPrePath = "UI/Fonts/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Ui_Font;
        }
        szTip = "Te";
        szPrePath = "UI/Textures/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Ui_Texture;
        }
        szTip = "Mo";
        szPrePath = "Player/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Model;
        }
        szTip = "Ef";
        szPrePath = "Effect/Prefabs/JueSe/";
        if (szResPath.StartsWith(szPrePath))
        {
            return ResType.Effect;
        }
        return ResType.Unknow;
    }

    /// <summary>
    /// Maps a resource path to its lowercase bundle name. "Scenes/Maps/Town.unity" →
    /// "town.unity3d"; "Scenes/Meshes/Forest/Tree.fbx" → "forest.ab"; "UI/Prefabs/Bag/Main.prefab"
    /// → "uibag.ab"; "UI/Prefabs/Login.prefab" → "ui.ab". Paths that fit no case, or a Scene_Res
    /// path with no subfolder, give string.Empty.
    /// </summary>
    public static string GetResAssetBundleName(string szResPath)
    {
        string szABName = null;
        // A path already in s_dicABPathCache returns its stored name as is, without the
        // lowercasing applied at the end.
        if (s_dicABPathCache.TryGetValue(szResPath, out szABName))
        {
            return szABName;
        }

        string szABExt = ".ab";
        string szStartPath = string.Empty;
        string szPreInfo = string.Empty;
        ResType eResType = GetResType(szResPath, out szStartPath, out szPreInfo);
        switch (eResType)
        {
            case ResType.Scene:
                szABName = Path.GetFileNameWithoutExtension(szResPath) + ".unity3d";
                break;
            case ResType.Scene_Res:
                string szIndex = szResPath.Replace(szStartPath, string.Empty);
                if (szIndex.IndexOf("/") != -1)
                {
                    szABName = szIndex.Substring(0, szIndex.IndexOf("/")) + szABExt;
                }
                break;
            case ResType.Ui_Prefab:
                string szUIIndex = szResPath.Substring(szStartPath.Length);
                if(szUIIndex.IndexOf("/") == -1)
                {
                    szABName = szPreInfo + szABExt;
                }
                else
                {
                    szABName = szPreInfo + szUIIndex.Substring(0, szUIIndex.IndexOf("/")) + szABExt;
                }                
                break;
            case ResType.Scene_LightMap:
            case ResType.Ui_Atalas:
            case ResType.Ui_Font:
            case ResType.Ui_Texture:
            case ResType.Model:
                szABName = GetABNameByExtInfo(szResPath, szStartPath, szPreInfo, szABExt);
                break;
            case ResType.Effect:
                // Keeps the folder part under the effect prefix. "Fire/Big.prefab" → "effire.ab".
                // A deeper folder such as "Fire/Big/A.prefab" gives "Fire/Big", which is replaced
                // by its GetFileNameHash value. A file right under the prefix → "ef.ab".
                string szEfInfo = szResPath.Substring(szStartPath.Length);
                if (szEfInfo.IndexOf("/") == -1)
                {
                    szEfInfo = string.Empty;
                }
                else
                {
                    szEfInfo = szEfInfo.Substring(0, szEfInfo.LastIndexOf("/"));
                    if(szEfInfo.IndexOf("/") > 0)
                    {
                        szEfInfo = GetFileNameHash(szEfInfo).ToString();
                    }                    
                }
                szABName = szPreInfo + szEfInfo + szABExt;
                break;
            case ResType.Camera_Ani:
                szABName = "CameraAni.ab";
                break;
            default:
                break;
        }
        if (szABName == null)
        {
            szABName = string.Empty;
        }
        return szABName.ToLower();
    }
    
    /// <summary>
    /// Prefix + hash of the path below the matched prefix + extension, e.g. "At" +
    /// GetFileNameHash("Icons_At.png") + ".ab".
    /// </summary>
    public static string GetABNameByExtInfo(string szResPath, string szStart, string szPreInfo, string szABExt)
    {
        return szPreInfo + GetFileNameHash(szResPath.Substring(szStart.Length)) + szABExt;
    }

    /// <summary>
    /// Splits a path into its file name without extension and the Unity type registered for its
    /// extension, or UnityEngine.Object if none is registered.
    /// </summary>
    public static void GetResInfo(string szPath, out string szResName, out Type type)
    {
        szResName = Path.GetFileNameWithoutExtension(szPath);
        string szExt = Path.GetExtension(szPath);
        if (s_ResExtNameToType.ContainsKey(szExt))
        {
            type = s_ResExtNameToType[szExt];
        }
        else
        {
            type = typeof(UnityEngine.Object);
        }
    }

    /// <summary>
    /// Polynomial hash with base 131 that ignores case and treats '\' as '/'. "ab" and "AB" both
    /// give 97 * 131 + 98 = 12805. The ulong arithmetic wraps on overflow, and the mask keeps the
    /// low 31 bits, so the result is never negative as an int.
    /// </summary>
    public static ulong GetFileNameHash(string szPath)
    {
        ulong p = 131;
        ulong hash = 0;
        for (int i = 0; i < szPath.Length; i++)
        {
            ulong cur = szPath[i];
            if (szPath[i] >= 'A' && szPath[i] <= 'Z')
            {
                cur += nCharSpace;
            }
            else if (cur == '\\')
            {
                cur = '/';
            }
            hash = hash * p + cur;
        }

        return hash & 0x7fffffff;
    }
	
	

    /// <summary>
    /// True turns on the asset-bundle route for "UI/" paths in LoadResourceAsync, DoLoadResource
    /// and OnResLoaded.
    /// </summary>
    public static bool m_bIsNormalVer
    {
        get
        {
            
            return FtDebug.bNormalVar;
        }
    }


    public static void Test(string szInfo)
    {
    }

    /// <summary>
    /// Treats the loaded object as a GameObject and instantiates it; the cast throws if it is
    /// anything else.
    /// </summary>
    public static void OnFinish(System.Object o, System.Object p)
    {
        GameObject asset = UnityEngine.Object.Instantiate<GameObject>((GameObject)o);
        Animator ani = asset.GetComponent<Animator>();  
    }

    /// <summary>
    /// Only logs that profiling is unavailable.
    /// </summary>
    public static void LogResourceProfile()
    {
        Debug.Log("profiler can not use !!");
    }
}
