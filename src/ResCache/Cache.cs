/*
 * Keeps a process-wide cache of Unity AssetBundles keyed by relative name, loading each from the
 * persistent data path when the file exists there and otherwise from the streaming path. Bundles
 * in the static list are loaded synchronously at Init and are skipped by unloading. Other bundles
 * are requested per resource through LoadAssetBundle, which starts coroutine loads up to
 * nMaxLoadingCount and queues the rest. Each finished LoadABRes caches its bundle, fires
 * fnOnAssetBundleLoad for waiting resources that no longer have a bundle loading, then starts the
 * next queued path. TryUnloadAssetBundle drops a resource's reference and unloads bundles no
 * remaining resource depends on.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UI_3DEngine;

namespace ResCache
{
    /// <summary>
    /// Completion callback signature: the resource name and an object info, which LoadABRes passes
    /// as null.
    /// </summary>
    public delegate void OnAssetBundleLoad(string szRes, CoreInterface.ObjectInfo opCoreInfo);
	/// <summary>
	/// CacheAssetBundle 是缓存AssetBundle的静态工具类.
	/// </summary>
    public static class CacheAssetBundle
    {
        //UI的公共包
        public static AssetBundle uiCommonAB;

        /// <summary>
        /// Must be assigned before any group load finishes, since both completion paths call it
        /// directly.
        /// </summary>
        public static OnAssetBundleLoad fnOnAssetBundleLoad = null;
        #region 以下是AssetBundle缓存相关的内容

        public static string s_szStaticList = "staticlist.txt";     //该表中的AssetBundle，一直不释放
        /// <summary>
        /// Names of static bundles after lower-casing and stripping the compression extension;
        /// TryUnloadAssetBundle never unloads a name found here.
        /// </summary>
        public static Dictionary<string, bool> s_dicStatic = new Dictionary<string, bool>();

        public static Dictionary<string, AssetBundle> dicCacheAB = new Dictionary<string, AssetBundle>();   //缓存的AssetBundle，本质是一个从文件名到AssetBundle的映射
        /// <summary>
        /// Queued names are also added here, so its entry count, which LoadAssetBundle compares
        /// with nMaxLoadingCount, includes queued bundles as well as running ones.
        /// </summary>
        public static Dictionary<string, bool> dicABLoading = new Dictionary<string, bool>();              //正在加载的AssetBundle，本质是一个从文件名到加载状态的映射，true为正在加载，加载完成后移除该记录
        /// <summary>
        /// Values are only ever set to 1; TryUnloadAssetBundle uses the key set alone to decide
        /// which resources still hold bundles.
        /// </summary>
        public static Dictionary<string, int> dicABRef = new Dictionary<string, int>();                     //记录每个Res中记录的AssetBundle引用计数，本质是一个从Res名到引用计数的映射
        /// <summary>
        /// Maps a resource name to the bundle list it waits for; LoadABRes scans it after every
        /// finished load.
        /// </summary>
        public static Dictionary<string, List<string>> dicWaitingList = new Dictionary<string, List<string>>(); //等待加载的Res
        /// <summary>
        /// Holds full file paths rather than names; LoadABRes turns each back into a cache key by
        /// stripping the root prefix.
        /// </summary>
        public static Queue<string> qCachePath = new Queue<string>();       //因为加载时数量过多被缓存的资源路径
        public static int nMaxLoadingCount = 5;                             //最大可以同时下载的数量

        /// <summary>
        /// When set, the matching method first offers the call to the Lua handler
        /// Ui:OnCallFromUnity and may skip its own work depending on the result.
        /// </summary>
        public static bool s_LuaApi_LoadAssetBundle = false;
        public static bool s_LuaApi_TryUnloadAssetBundle = false;
        public static bool s_LuaApi_LoadABRes = false;

        public static string s_szPersistentDataPath
        {
            get { return ResourceLoader.s_szPersistentDataPath; }
        }

        public static string s_szStreamingPath
        {
            get { return ResourceLoader.s_szStreamingPath; }
        }

        /// <summary>
        /// 初始化AssetBundle相关的内容
        /// </summary>
        public static void Init()
        {
            InitStaticAB();
        }

        /// <summary>
        /// 初始化公共的AssetBundle
        /// </summary>
        public static void InitStaticAB()
        {
            TabFile static_file = new TabFile();
            static_file.LoadFile(s_szStaticList);
            // Rows run from 1 to nRowCount inclusive and only column 1 is read; empty cells are
            // skipped.
            for (int i = 1; i <= static_file.nRowCount; i++)
            {
                string szABName = static_file.GetCell(i, 1);
                if (string.IsNullOrEmpty(szABName))
                    continue;

                LoadStaticAB(szABName);
            }
        }

        /// <summary>
        /// 加载公共的AssetBundle包，并记录在s_dicStatic中
        /// </summary>
        /// <param name="szABName"></param>
        public static void LoadStaticAB(string szABName)
        {
            // Lower-casing makes the static key match the keys that LoadAssetBundle(string)
            // produces.
            szABName = szABName.ToLower();
            if (szABName.EndsWith(ResourceLoader.s_szCompressExt.ToLower())) //判断是不是压缩格式，是的话去除后缀，方法名没有LoadCompress的原因是使用时路径均自动加后缀
            {
                szABName = szABName.Substring(0, szABName.Length - ResourceLoader.s_szCompressExt.Length);
            }
            // Marked static before the cache check, so a name already cached as an ordinary bundle
            // still becomes exempt from unloading.
            s_dicStatic[szABName] = true;
            string szStaticPath = s_szPersistentDataPath + szABName;
            if (!File.Exists(szStaticPath))
                szStaticPath = s_szStreamingPath + szABName;
            if (dicCacheAB.ContainsKey(szABName))
                return;
            // Synchronous load; on null the name stays marked static but nothing is cached, so a
            // later request loads it through the normal path.
            AssetBundle pStaticAB = AssetBundle.LoadFromFile(szStaticPath);
            if (pStaticAB != null)
                dicCacheAB[szABName] = pStaticAB;
        }

        // 开始AssetBundle的加载(单个AssetBundle) 
        static bool LoadAssetBundle(string szABName)
        {
            // A non-null result with at least one element is returned as the answer; a null or
            // empty result falls through to the C# path.
            if (s_LuaApi_LoadAssetBundle)
            {
                object[] ret = LuaManager.Call("Ui:OnCallFromUnity", "CacheAssetBundle_LoadAssetBundleByName", szABName);
                if (ret != null && ret.Length >= 1)
                {
                    return (bool)ret[0];
                }
            }
            szABName = szABName.ToLower();
            if (dicCacheAB.ContainsKey(szABName))       //已经有了就啥也不做
                return true;
            bool bOldLoading = false;
            dicABLoading.TryGetValue(szABName, out bOldLoading);
            if (bOldLoading)                            //已经正在加载的不再重复加载
                return true;
            // The persistent data path takes priority, so a file there is used instead of the
            // packaged one in the streaming path.
            string szOutPath = s_szPersistentDataPath + szABName;
            if (!File.Exists(szOutPath))
                szOutPath = s_szStreamingPath + szABName;
            // Once anything is queued, every new request joins the queue too, so queued bundles
            // still load in request order. Loads start directly only while the queue is empty and
            // the loading map holds fewer than nMaxLoadingCount entries.
            if (qCachePath.Count > 0 || dicABLoading.Count >= nMaxLoadingCount)    //如果有缓存的就放入缓存队列中，并且记录当前AssetBundle为正在加载
            {
                // The request returns true even though nothing has started; the queued path is
                // loaded later by a finishing LoadABRes.
                qCachePath.Enqueue(szOutPath);
                dicABLoading[szABName] = true;
                return true;
            }
            //没有缓存队列时加载
            dicABLoading[szABName] = true;
            // The coroutine keys the cache by the same lower-cased name used in dicABLoading here,
            // subfolders included.
            CoroutineManager.FTStartCoroutine(LoadABRes(szOutPath, szABName));
            // Every C# path here returns true; only the Lua override can report false.
            return true;
        }

        /// <summary>
        /// 加载一组AssetBundle
        /// </summary>
        /// <param name="lstABInfo">需要加载的AssetBundle信息列表</param>
        /// <param name="szRes">加载该信息的原因，为了记录引用关系</param>
        public static bool LoadAssetBundle(List<string> lstABInfo, string szRes)
        {
            if (s_LuaApi_LoadAssetBundle)
            {
                object[] ret = LuaManager.Call("Ui:OnCallFromUnity", "CacheAssetBundle_LoadAssetBundleByRes", lstABInfo, szRes);
                if (ret != null && ret.Length >= 1)
                {
                    return (bool)ret[0];
                }
            }
            // A resource already waiting is not registered again and its reference entry is left
            // as it is.
            if (dicWaitingList.ContainsKey(szRes))       //正在加载的就啥也不做
                return true;
            bool bAllDone = true;               //AssetBundle是否全部已经加载完成
            for (int i = 0; i < lstABInfo.Count; i++)        //轮询每个AssetBundle
            {
                string szABName = lstABInfo[i];

                if (dicCacheAB.ContainsKey(szABName))        //已经加载的就啥也不做
                    continue;
                bAllDone = false;               //至少有一个没有加载完成
                bool bOldLoading = false;
                dicABLoading.TryGetValue(szABName, out bOldLoading);
                if (bOldLoading)                //已经在加载中的跳过
                    continue;
                // Because the single-name overload returns true on its C# path, this early false
                // can only come from a Lua override.
                if (!LoadAssetBundle(szABName))
                    return false;
            }
            dicABRef[szRes] = 1;                //引用加1
            if (bAllDone)                       //如果已经全部加载完成的，直接进入完成加载阶段
            {
                // When everything is cached, completion is scheduled as a task through AsyncBase
                // rather than called inline, and the resource never enters dicWaitingList.
                AsyncBaseNP.AsyncBase.AddNormalTask(szRes, null, new ResourceLoader.OnFinishEventHandler((o, p) => fnOnAssetBundleLoad((string)o, (CoreInterface.ObjectInfo)p)), null);
                return true;
            }
            // The caller's list object itself is stored; LoadABRes reads it on every later
            // completion check.
            dicWaitingList[szRes] = lstABInfo;      //记录该Res为正在加载中
            return true;
        }

        // 尝试释放一组AssetBundle,当一个AssetBundle不再被需要时，将其释放(lst格式{"ResourceBuild.k3u3d", "Dynamic/models/npcs/npc_160001/Prefabs/npc_160001.k3u3d"})
        public static void TryUnloadAssetBundle(string[] lstABList, string szRes)
        {
            if (s_LuaApi_TryUnloadAssetBundle)
            {
                object[] ret = LuaManager.Call("Ui:OnCallFromUnity", "CacheAssetBundle_TryUnloadAssetBundle", lstABList, szRes);
                // Only an explicit true from Lua skips the C# release; any other result lets it
                // run.
                if (ret != null && ret.Length >= 1 && (ret[0] is bool) && ((bool)ret[0]))
                {
                    return;
                }
            }
            // The key is removed first so this resource's own dependencies do not keep its bundles
            // alive in the scan below.
            dicABRef.Remove(szRes);             //引用 -1
            for (int i = 0; i < lstABList.Length; i++)   //轮询每个AssetBundle，一个一个的释放
            {
                bool bNeedRelease = true;       //默认需要释放
                string szABName = lstABList[i];
                // Example: if resources A and B both depend on bundle X and A is released, B's
                // dependency list still contains X, so X stays cached.
                foreach (string szLoadedRes in dicABRef.Keys)  //轮询所有已被引用的AssetBundle信息，判断当前AssetBundle是否被其他使用
                {
                    List<string> lstDependAB = ResourceLoader.GetDependAB(szLoadedRes);
                    for (int j = 0; j < lstDependAB.Count; j++)
                    {
                        if (szABName == lstDependAB[j])
                        {
                            bNeedRelease = false;
                            break;
                        }
                    }
                    if (!bNeedRelease)
                        break;
                }

                AssetBundle pLoadedAB = null;   //释放该AssetBundle
                // A bundle still loading is not in dicCacheAB yet, so it is left alone here.
                if (bNeedRelease && !s_dicStatic.ContainsKey(szABName) && dicCacheAB.TryGetValue(szABName, out pLoadedAB))
                {
                    // Removed from the cache before unloading, so even if Unload throws the name
                    // is free for a fresh load.
                    dicCacheAB.Remove(szABName);
                    try
                    {
                        // Unload(false) frees the bundle while leaving objects already loaded from
                        // it in place.
                        pLoadedAB.Unload(false);
                        GameObject.DestroyImmediate(pLoadedAB);
                    }
                    catch (Exception e)
                    {
                        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[ResCache] TryUnloadAssetBundle Cacth Exception:" + szABName + "\n" + e.ToString());
                    }
                }
            }
        }

        // 加载AssetBundle
        public static IEnumerator LoadABRes(string szABPath, string szABName)
        {
            yield return new WaitForEndOfFrame();
            if (s_LuaApi_LoadABRes)
            {
                object[] vecRet = LuaManager.Call("Ui:OnCallFromUnity", "CacheAssetBundle_LoadABRes", szABPath, szABName);
                // On an explicit true the coroutine ends without clearing dicABLoading or starting
                // a queued load, leaving that bookkeeping to the Lua side.
                if (vecRet != null && vecRet.Length >= 1 && (vecRet[0] is bool) && ((bool)vecRet[0]))
                {
                    yield break;
                }
            }
            bool bLoadFromFile = false;
            AssetBundle ab = null;
            if (File.Exists(szABPath))
            {
                FileInfo finfo = new FileInfo(szABPath);
                if (finfo.Directory.Name == "Res")
                {
                    if (finfo.Name.StartsWith("ui") || finfo.Name.StartsWith("Ui"))
                    {
                        bLoadFromFile = true;
                    }
                }
            }
            if (bLoadFromFile)
            {
                try
                {
                    ab = AssetBundle.LoadFromFile(szABPath);
                }
                catch (Exception e)
                {
                    ab = null;
                    CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[ResCache] AssetBundle.LoadFromFile Catch Exception:" + szABPath + "\n" + e.ToString());
                }
            }
            else
            {
                if(!szABPath.StartsWith("jar:"))
                {
                    szABPath = "file:///" + szABPath;
                }                
                WWW www = new WWW(szABPath);
                yield return www;
                if (www.error == null)
                {
                    try
                    {
                        ab = www.assetBundle;
                    }
                    catch (Exception e)
                    {
                        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[ResCache] Load AssetBundle Catch Exception:\n" + e.ToString());
                    }
                }
                else
                {
                    CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[ResCache] Load AssetBundle Fail !! ", szABName, www.error);
                }
                try
                {
                    // Disposed on both the success and the failure path.
                    www.Dispose();
                }
                catch (Exception e)
                {
                    CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[ResCache] www.Dispose Catch Exception:\n" + e.ToString());
                }
            }

            // A failed load caches nothing but still clears the loading mark below, so a later
            // request tries again.
            if (ab != null)
            {
                dicCacheAB[szABName] = ab;
            }
            dicABLoading.Remove(szABName);
            //加载完成后，轮询等待队列，看有没有需要直接结束的

            List<string> lstToRemove = new List<string>();
            // A waiting resource completes when none of its bundles is marked loading; a bundle
            // that failed also counts as done, so the callback can fire while it is missing.
            foreach (var kv in dicWaitingList)
            {
                bool bNotFinish = false;
                int i = 0;
                while (i < kv.Value.Count)
                {
                    // Names absent from dicABLoading leave bNotFinish false and count as finished.
                    dicABLoading.TryGetValue(kv.Value[i], out bNotFinish);
                    if (bNotFinish)
                        break;
                    i++;
                }
                if (!bNotFinish)
                {
                    fnOnAssetBundleLoad(kv.Key, null);
                    lstToRemove.Add(kv.Key);
                }
            }
            {
                // Removal happens after the loop because changing a Dictionary during its foreach
                // would throw.
                int i = 0;
                while (i < lstToRemove.Count)
                {
                    dicWaitingList.Remove(lstToRemove[i]);
                    i++;
                }
            }
            //轮询缓存加载队列，如果有东西的话，开始加载

            if (qCachePath.Count > 0)
            {
                // One queued path is started per finished load, so the number of running
                // coroutines stays the same.
                string szNextABPath = qCachePath.Dequeue();
                // Example: with persistent root P, the path P + "ui/a" gives cache key "ui/a"; any
                // path not under P is treated as under the streaming root.
                string szRoot = szNextABPath.StartsWith(s_szPersistentDataPath) ? s_szPersistentDataPath : s_szStreamingPath;
                CoroutineManager.FTStartCoroutine(LoadABRes(szNextABPath, szNextABPath.Substring(szRoot.Length)));
            }
        }

        public static bool HasAssetBundle(string szAssetBundle)
        {
            // Exact, case-sensitive key match against the cache.
            return dicCacheAB.ContainsKey(szAssetBundle);
        }
        public static AssetBundle GetAssetBundle(string szABName)
        {
            AssetBundle ab;
            // Returns null when the bundle is not cached, including while it is still loading.
            dicCacheAB.TryGetValue(szABName, out ab);
            return ab;
        }       
        #endregion            //以上是AssetBundle缓存相关的内容

    }
}
