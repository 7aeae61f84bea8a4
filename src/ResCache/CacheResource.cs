/*
 * Keeps loaded assets by path and periodically releases the ones nothing else still holds. Each
 * public operation can be taken over by Lua when its s_LuaApi flag is set, and Lua's first return
 * value decides whether the C# path runs. UnloadUnusedAssets starts the CollectMemory coroutine,
 * which drops every cached reference, lets Unity unload unused assets and the GC run, and then
 * re-caches what survived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ResCache
{
    public static class CacheResource
    {
        public delegate void OnCollectFinish();
        /// <summary>
        /// Invoked at the end of every completed collection, so it must be assigned before one
        /// runs.
        /// </summary>
        public static OnCollectFinish fnCollectFinish;
        public static bool m_bCollect = false;
        public static Dictionary<string, object> s_dicCacheResource = new Dictionary<string, object>();

        public static bool s_LuaApi_CollectMemory = false;
        public static bool s_LuaApi_UnloadUnusedAssets = false;
        public static bool s_LuaApi_GetOrCacheRes = false;

        public static void DoCacheResource(string szPath, object obj)
        {
            // With the Lua hook on, a true first return means Lua handled the call and nothing is
            // cached here. Null objects are never cached, and an existing path is overwritten.
            if (s_LuaApi_GetOrCacheRes)
            {
                object[] vecRet = LuaManager.Call("Ui:OnCallFromUnity", "CacheResource_DoCacheResource", szPath, obj);
                if (vecRet != null && vecRet.Length >= 1 && vecRet[0] is bool && (bool)vecRet[0]) return;
            }

            if (obj == null) return;
            s_dicCacheResource[szPath] = obj;
        }

        public static object GetCacheResource(string szPath)
        {
            if (s_LuaApi_GetOrCacheRes)
            {
                object[] vecRet = LuaManager.Call("Ui:OnCallFromUnity", "CacheResource_GetCacheResource", szPath);
                // Any non-empty Lua result wins, even a null first element, and the local cache is
                // then not read.
                if (vecRet != null && vecRet.Length >= 1) return vecRet[0];
            }

            object obj = null;
            if (!s_dicCacheResource.TryGetValue(szPath, out obj))
                return null;

            return obj;
        }

        public static bool IsCollect()
        {
            return m_bCollect;
        }

        public static IEnumerator CollectMemory()
        {
            // Returns at once while a collection is running or before Main.m_bInit is set, so
            // collections never overlap.
            if (m_bCollect || !Main.m_bInit) yield break;
            if (s_LuaApi_CollectMemory)
            {
                object[] vecRet = LuaManager.Call("Ui:OnCallFromUnity", "CacheResource_CollectMemory");
                if (vecRet != null && vecRet.Length >= 1 && vecRet[0] is bool && (bool)vecRet[0]) yield break;
            }

            m_bCollect = true;
            // Cached entries are moved to weak references and the strong dictionary is cleared, so
            // only objects held elsewhere survive the unload and GC.
            Dictionary<string, System.WeakReference> dicWeakCache = new Dictionary<string, System.WeakReference>();
            foreach (KeyValuePair<string, object> kv in s_dicCacheResource)
            {
                dicWeakCache.Add(kv.Key, new System.WeakReference(kv.Value));
            }
            s_dicCacheResource.Clear();

            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();

            // Counts entries that are not restored: each entry is counted, and restored ones are
            // taken back off. Example: 10 cached and 7 restored gives 3.
            int nCollectResCount = 0;
            foreach (KeyValuePair<string, System.WeakReference> kv in dicWeakCache)
            {
                nCollectResCount++;

                if (!kv.Value.IsAlive)
                {
                    continue;
                }

                // A destroyed Unity object keeps a live managed wrapper but compares equal to
                // null, so it is not restored.
                if (kv.Value.Target is Object && (kv.Value.Target as Object) == null)
                {
                    continue;
                }

                // Entries cached while the coroutine was waiting take precedence over the old
                // ones.
                if (s_dicCacheResource.ContainsKey(kv.Key))
                {
                    continue;
                }

                s_dicCacheResource.Add(kv.Key, kv.Value.Target);
                nCollectResCount--;
            }
            dicWeakCache.Clear();
            m_bCollect = false;

            fnCollectFinish();
            Debug.Log("[ResCache] collect res count :" + nCollectResCount);
        }
        public static void UnloadUnusedAssets()
        {
            if (s_LuaApi_UnloadUnusedAssets)
            {
                object[] vecRet = LuaManager.Call("Ui:OnCallFromUnity", "CacheResource_UnloadUnusedAssets");
                if (vecRet != null && vecRet.Length >= 1 && vecRet[0] is bool)
                {
                    if ((bool)vecRet[0]) return;
                }
            }
            CoroutineManager.FTStartCoroutine(CollectMemory());
        }
    }
}
