/*
 * Pools instantiated scene objects by asset path so they can be handed out again instead of being
 * instantiated anew, and trims those pools over time. RecycleGameObject parks a deactivated object
 * under a persistent root and queues its pool on one of three eviction lists. LoadResourceAsync
 * first tries PopResGameObj, and otherwise loads and instantiates through ResourceLoader; objects
 * the caller refuses go back to the pool. Activity, called per logic frame, evicts at most one
 * object from each list on that list's own period, and Init must run before any of this. Per-map
 * preloaded assets are kept by map id, and a static table maps GB2312 codes to characters.
 */
using System.Collections.Generic;
using UnityEngine;

internal static partial class Gb2312toUnicodeDictinary
{
    /// <summary>
    /// Expects a two-byte code with the high byte first. The bytes are swapped in place, so the
    /// caller's array is changed; they are then read as a ushort, and 0x8080 is subtracted to form
    /// the table key. Example on a little-endian machine: {0xB0,0xA1} becomes {0xA1,0xB0}, reads as
    /// 0xB0A1 and gives key 0x3021. On a miss, gbchar is 'e' and the result is false.
    /// </summary>
    public static bool TryGetChar(byte[] b,out char gbchar)
    {
        if(b.Length > 2) 
            throw new System.ArgumentOutOfRangeException(); 
        var tmp = b[0];    
        b[0] = b[1];    
        b[1] = tmp;      

        var code = (ushort)(System.BitConverter.ToUInt16(b, 0) - 0x8080);  
        if (gb2312toUnicode.TryGetValue(code, out ushort unicode))  
        {      
            // Turns the table value back into bytes and decodes them as UTF-16 little-endian,
            // which on a little-endian machine gives the char whose code unit equals the table
            // value.
            gbchar = System.Text.Encoding.Unicode.GetChars(System.BitConverter.GetBytes(unicode))[0];
            return true;    
        }   
        gbchar = 'e';
        return false;

    }
}

public class GameObjResInfo:MonoBehaviour
{
    /// <summary>
    /// Pool key: the asset path this object was made from, read by RecycleGameObject when no path
    /// is passed in.
    /// </summary>
    public string m_szPath;

    public GameObjResInfo()
    {
    }

    void OnDestroy()
    {
        if(Main.m_bQuit)
        {
            return;
        }

        m_szPath = null;
    }
}

/// <summary>
/// One pool per asset path: a FIFO of deactivated objects plus the tick times of the last add and
/// the last pop. RemoveRecycleQueue compares these times to choose which pool to evict from. A pop
/// time of 0 means nothing has been popped yet.
/// </summary>
public class RecycleAllResData
{
    List<GameObject> m_ListGameObj;

    public long m_nLastRecycleTime;
    public long m_nLastPopTime;
    public string m_szPath;

    public RecycleAllResData()
    {
        m_ListGameObj = new List<GameObject>();
        m_nLastPopTime = 0;
        m_nLastRecycleTime = 0;
        m_szPath = null;
    }

    public void AddGameObject(GameObject GameObj)
    {
        m_ListGameObj.Add(GameObj);
        m_nLastRecycleTime = ToolFunction.GetTickCount();
    }

    public int GetGameObjectCount()
    {
        return m_ListGameObj.Count;
    }

    public GameObject PopGameObect()
    {
        int nCount = GetGameObjectCount();
        if(nCount<=0)
        {
            return null;
        }

        // Hands out the oldest parked object first.
        GameObject GameObj = m_ListGameObj[0];
        m_ListGameObj.RemoveAt(0);
        m_nLastPopTime = ToolFunction.GetTickCount();
        return GameObj;
    }
}

public static class PreloadResource
{
    static GameObject m_ResMainGame = null;

    /// <summary>
    /// Static field initializers run before this body, so the three-slot array already exists here;
    /// each slot becomes an eviction list indexed by (int)RecycleResType.
    /// </summary>
    static PreloadResource()
    {
        for(int i=0; i<m_ArryRecycleQueue.Length; i++)
        {
            m_ArryRecycleQueue[i] = new List<RecycleAllResData>();
        }
    }

    /// <summary>
    /// Maps a path to its pool; an entry is removed once its pool empties, and a later recycle of
    /// that path creates a fresh pool.
    /// </summary>
    static Dictionary<string, RecycleAllResData> m_dicResGameObj;
    static List<string> m_RecycleQueue;

    /// <summary>
    /// Every object currently parked, so a second recycle of the same object can be detected.
    /// </summary>
    static HashSet<GameObject> m_AllRecycleGameObj;

    /// <summary>
    /// When set, recycled objects are always destroyed rather than pooled, and loaded instances get
    /// no path tag.
    /// </summary>
    static public bool m_bOnceRecycle = false;

    /// <summary>
    /// Eviction lists. A pool is appended once for every object recycled into it, so the same pool
    /// can appear several times, and entries whose pool has since emptied are skipped later.
    /// </summary>
    static List<RecycleAllResData>[] m_ArryRecycleQueue = new List<RecycleAllResData>[3];

    /// <summary>
    /// Creates the persistent root that parked objects are parented to, so they survive scene
    /// loads, and resets the pool maps; call it before any other member.
    /// </summary>
    static public void Init()
    {
        if (m_ResMainGame == null)
        {
            m_ResMainGame = new GameObject();
            m_ResMainGame.name = "ResRecycleMgr";
            GameObject.DontDestroyOnLoad(m_ResMainGame);
        }

        m_dicResGameObj = new Dictionary<string, RecycleAllResData>();
        m_AllRecycleGameObj = new HashSet<GameObject>();
        m_bOnceRecycle = false;
    }

    static public void Activity()
    {
        // List 2 is serviced every m_nGameFPS/2 logic frames, which requires m_nGameFPS to be at
        // least 2 or the modulus divides by zero.
        if((GameWorld.m_nLogicFrame  % (GameWorld.m_nGameFPS/2)) == 0)
        {
            var fastlist = m_ArryRecycleQueue[(int)RecycleResType.recycle_type_fast];
            RemoveRecycleQueue(fastlist);
        }

        // List 0 is serviced every 2*m_nGameFPS frames and list 1 every 15*m_nGameFPS frames, but
        // only while Main.m_nRenderFPS is at least 10 and 15 respectively, so low render rates
        // pause these evictions.
        if ((GameWorld.m_nLogicFrame % (GameWorld.m_nGameFPS * 2)) == 0 && Main.m_nRenderFPS >= 10)
        {
            var normallist = m_ArryRecycleQueue[(int)RecycleResType.recycle_type_normal];
            RemoveRecycleQueue(normallist);
        }

        if ((GameWorld.m_nLogicFrame % (GameWorld.m_nGameFPS * 15)) == 0 && Main.m_nRenderFPS >= 15)
        {
            var slowlist = m_ArryRecycleQueue[(int)RecycleResType.recycle_type_slow];
            RemoveRecycleQueue(slowlist);
        }
    }

    /// <summary>
    /// Evicts one object from one of the first two pools in the list. Before comparing, empty pools
    /// are dropped from the front, and empty pools at position 1 are dropped too.
    /// </summary>
    static void RemoveRecycleQueue(List<RecycleAllResData> ListResData, bool bImmediate = false)
    {
        RecycleAllResData resFirst = null;
        while (true)
        {
            if(ListResData.Count <= 0)
            {
                return;
            }

            resFirst = ListResData[0];
            if(resFirst.GetGameObjectCount() <= 0)
            {
                ListResData.RemoveAt(0);
                resFirst = null;
                continue;
            }

            break;
        }

        RecycleAllResData resSecond = null;
        while (true)
        {
            if(ListResData.Count >= 2)
            {
                resSecond = ListResData[1];
                if (resSecond.GetGameObjectCount() <= 0)
                {
                    ListResData.RemoveAt(1);
                    resSecond = null;
                    continue;
                }
                break;
            }
            else
            {
                break;
            }
        }

        // The first pool is evicted when it has no rival, when the second was popped more
        // recently, or when the second was never popped but was added to more recently; otherwise
        // the second is evicted. Example: pop times 1000 and 3000 evict the first, while 3000 and
        // 1000 evict the second. Either way, the list entry is removed and one object of that path
        // is destroyed.
        if(resSecond==null || resSecond.m_nLastPopTime > resFirst.m_nLastPopTime || 
            (resSecond.m_nLastRecycleTime > resFirst.m_nLastRecycleTime && resSecond.m_nLastPopTime == 0))
        {
            ListResData.RemoveAt(0);
            DeleteResGameObj(resFirst.m_szPath ,bImmediate);
        }
        else
        {
            ListResData.RemoveAt(1);
            DeleteResGameObj(resSecond.m_szPath, bImmediate);
        }
    }

    /// <summary>
    /// Immediately destroys one object per entry of lists 0 and 2, then runs RemoveRecycleQueue on
    /// list 1 until about a fifth of its entries are used up.
    /// </summary>
    static public void ClearRecycleQueue()
    {
        var normallist = m_ArryRecycleQueue[(int)RecycleResType.recycle_type_normal];
        for (int j = 0; j < normallist.Count; j++)
        {
            DeleteResGameObj(normallist[j].m_szPath, true);
        }
        normallist.Clear();

        var fastlist = m_ArryRecycleQueue[(int)RecycleResType.recycle_type_fast];
        for (int j = 0; j < fastlist.Count; j++)
        {
            DeleteResGameObj(fastlist[j].m_szPath, true);
        }
        fastlist.Clear();

        var slowlist = m_ArryRecycleQueue[(int)RecycleResType.recycle_type_slow];
        int slowcount = slowlist.Count / 5;
        while (true)
        {
            int curslowcount = slowlist.Count;
            RemoveRecycleQueue(slowlist);
            int checkcount = curslowcount - slowlist.Count;
            // Every pass charges at least one entry against the budget, and dropped empty entries
            // count too, so the loop always ends. Example: 23 entries give a budget of 4; with
            // fewer than 5 entries the budget is 0, yet one eviction still runs before the check.
            checkcount = Mathf.Max(1, checkcount);
            slowcount -= checkcount;
            if (slowcount <= 0 || slowlist.Count <= 0)
            {
                break;
            }
        }
    }

    static public RecycleAllResData GetRecycleAllResData(string szRes)
    {
        RecycleAllResData resdata = null;
        if(!m_dicResGameObj.TryGetValue(szRes,out resdata))
        {
            return null;
        }
        return resdata;
    }

    /// <summary>
    /// True means destroy instead of pool: there is no path to key the pool, pooling is switched
    /// off globally, or the hierarchy holds any TrailRenderer, inactive ones included.
    /// </summary>
    static bool CheckOnceRecycleObj(GameObject GameObj, string szPath)
    {
        if (szPath == null || m_bOnceRecycle)
        {
            return true;
        }

        var arrytrail = GameObj.GetComponentsInChildren<TrailRenderer>(true);
        if(arrytrail != null && arrytrail.Length > 0)
        {
            return true;
        }

        return false;
    }

    static public void RecycleGameObject(GameObject GameObj,RecycleResType eType= RecycleResType.recycle_type_normal ,string szRes=null)
    {
        if(GameObj == null)
        {
            return;
        }

        // The path comes from szRes when given, else from the object's GameObjResInfo.
        string szPath = szRes;
        GameObjResInfo ObjResInfo = GameObj.GetComponent<GameObjResInfo>();
        if (szPath==null && ObjResInfo!=null)
        {
            szPath = ObjResInfo.m_szPath;
        }

        bool bOnceRes = CheckOnceRecycleObj(GameObj, szPath);
        if(bOnceRes)
        {
            UnityEngine.Object.Destroy(GameObj);
            return;
        }

        // An object that is already parked is only deactivated and reported, never added a second
        // time.
        if (m_AllRecycleGameObj.Contains(GameObj))
        {
            GameObj.SetActive(false);

            Debug.LogError("Error m_AllRecycleGameObj Has GameObj :" + (szPath == null ? GameObj.name : szPath));
            return;
        }

        // The object is detached before registration and ends up inactive under the persistent
        // root at the origin.
        GameObj.transform.parent = null;
        if(ObjResInfo==null)
        {
            ObjResInfo = GameObj.AddComponent<GameObjResInfo>();
        }

        EffectPlay ep = GameObj.GetComponent<EffectPlay>();
        if(ep!=null)
        {
            ep.ClearEffectPlay(true);
        }

        ObjResInfo.m_szPath = szPath;

        RecycleAllResData resData = null;
        if(!m_dicResGameObj.TryGetValue(szPath,out resData))
        {
            resData = new RecycleAllResData();
            resData.m_szPath = szPath;
            m_dicResGameObj.Add(szPath, resData);
        }
        m_AllRecycleGameObj.Add(GameObj);
        resData.AddGameObject(GameObj);
        GameObj.SetActive(false);
        GameObj.transform.parent = m_ResMainGame.transform;
        GameObj.transform.position = Vector3.zero;

        // Crowded pools go to faster lists regardless of eType: 7 or more parked objects force
        // recycle_type_fast, 4 to 6 force recycle_type_normal, and fewer keep eType. Example: the
        // seventh object of one path queues its pool on the fast list.
        var realType = eType;
        var objCount = resData.GetGameObjectCount();
        if(objCount >= 7)
        {
            realType = RecycleResType.recycle_type_fast;
        }
        else if(objCount>= 4)
        {
            realType = RecycleResType.recycle_type_normal;
        }
        m_ArryRecycleQueue[(int)realType].Add(resData);
    }

    /// <summary>
    /// Returns the oldest parked object for the path, or null when none is pooled; the object stays
    /// inactive until the caller reactivates it.
    /// </summary>
    static public GameObject PopResGameObj(string szRes)
    {
        var resData = GetRecycleAllResData(szRes);
        if(resData==null)
        {
            return null;
        }

        GameObject GameObj = resData.PopGameObect();
        if(GameObj==null)
        {
            Debug.LogError("Error PopResGameObj GameObj Null : " + szRes);
            return null;
        }

        m_AllRecycleGameObj.Remove(GameObj);
        int nCount = resData.GetGameObjectCount();
        if (nCount <= 0)
        {
            // An emptied pool leaves the map, but its eviction-list entries remain and are skipped
            // later as empty.
            m_dicResGameObj.Remove(szRes);
        }
        return GameObj;
    }

    /// <summary>
    /// Destroys one parked object of the path and returns false when none was pooled; bImmediate
    /// chooses DestroyImmediate over the deferred Destroy.
    /// </summary>
    static public bool DeleteResGameObj(string szRes,bool bImmediate=false)
    {
        GameObject GameObj = PopResGameObj(szRes);
        if(GameObj == null)
        {
            return false;
        }

        if (!bImmediate)
        {
            GameObject.Destroy(GameObj);
        }
        else
        {
            GameObject.DestroyImmediate(GameObj);
        }

        return true;
    }

    static public void LoadResourceAsync(string szPath, OnPreResFinishHandler finish, object param)
    {
        // A pool hit is reactivated, has its layers reset to LayerObj.m_nOrgLayer, and is handed
        // to finish synchronously; a miss is loaded asynchronously instead.
        GameObject GameObj = PopResGameObj(szPath);
        if(GameObj!=null)
        {
            GameObj.SetActive(true);

            LayerObj CurLayerObj = GameObj.GetComponent<LayerObj>();
            if (CurLayerObj != null)
            {
                RepresentMgr.ChangeAllChildLayer(GameObj, CurLayerObj.m_nOrgLayer);
            }

            PreResFinishHandler(GameObj, finish, param);
            return;
        }
        // The order param, path, finish must match the indexes unpacked in LoadPreloadResFinish.
        object[] arryParam = new object[] { param, szPath, finish};
        ResourceLoader.LoadResourceAsync(szPath, LoadPreloadResFinish, arryParam);
    }

    /// <summary>
    /// When finish returns false, the object is refused and gets recycled under the path stored on
    /// its GameObjResInfo.
    /// </summary>
    static void PreResFinishHandler(GameObject CurGame, OnPreResFinishHandler finish, object param)
    {
        if(CurGame==null)
        {
            return;
        }

        bool bRes = finish.Invoke(CurGame, param);
        if(!bRes)
        {
            RecycleGameObject(CurGame);

        }
    }

    static void LoadPreloadResFinish(object obj, object param)
    {
        if(obj == null)
        {
            Debug.LogError("Error LoadPreloadResFinish Is Null");
            return;
        }

        GameObject res = obj as GameObject;
        if (res == null)
        {
            Debug.LogError("Error LoadPreloadResFinish as GameObject Is Null");
            return;
        }

        // The loaded asset serves as a template; a fresh instance is made and tagged with its path
        // so that a later recycle finds the right pool.
        GameObject CurGame = UnityEngine.Object.Instantiate(res);

        object[] arry = (object[])param;
        object oParam = arry[0];
        string szPath = (string)arry[1];

        if (!m_bOnceRecycle)
        {
            GameObjResInfo ObjResInfo = CurGame.GetComponent<GameObjResInfo>();
            if (ObjResInfo == null)
            {
                ObjResInfo = CurGame.AddComponent<GameObjResInfo>();
            }

            ObjResInfo.m_szPath = szPath;
        }
        

        OnPreResFinishHandler finish = (OnPreResFinishHandler)arry[2];
        PreResFinishHandler(CurGame, finish, oParam);
    }

    /// <summary>
    /// Maps a map id to a path and its loaded asset; holding them keeps the assets referenced.
    /// Entries under map id -1 survive ChangeMap.
    /// </summary>
    static Dictionary<int,Dictionary<string, object>> m_dicMapPreloadObj = new Dictionary<int, Dictionary<string, object>>();
    /// <summary>
    /// Only successful loads are stored, but Lua is notified with the map id and path on every
    /// completion, failed loads included.
    /// </summary>
    static void LoadResFinish(object obj, object param)
    {
        object[] arryParam = (object[])param;
        int nMapTID = (int)arryParam[0];
        string szPath = (string)arryParam[1];
        if (obj != null)
        {
            Dictionary<string, object> dicRes = null;
            if (!m_dicMapPreloadObj.TryGetValue(nMapTID, out dicRes))
            {
                dicRes = new Dictionary<string, object>();
                m_dicMapPreloadObj[nMapTID] = dicRes;
            }
            dicRes[szPath] = obj;
        }

        LuaManager.Call("PreloadResource:OnLoadResFinish", nMapTID, szPath);
    }

    static public void ChangeMap(int nMapTID)
    {
        // The keys are copied first because a dictionary cannot be changed while its key
        // collection is being enumerated.
        List<int> listkey = new List<int>(m_dicMapPreloadObj.Keys);
        for (int i = 0; i < listkey.Count; i++)
        {
            int curkey = listkey[i];
            if (curkey == -1)
            {
                continue;
            }

            m_dicMapPreloadObj.Remove(curkey);
        }
    }

    static public void ClearAllRes()
    {
        m_dicMapPreloadObj.Clear();
    }

    static public void AddPreloadRes(int nMapTID,string szPath)
    {
        ResourceLoader.LoadResourceAsync(szPath, LoadResFinish, new object[] {nMapTID,szPath});
    }

    static public void AddPreloadEffectRes(int nMapTID, int nEffectID,bool bUseLowRes=false)
    {
        // Resolves the effect's path, optionally the low-resolution one; an unknown effect is
        // logged and nothing is loaded.
        string szPath = RepresentSetting.GetEffectRes(nEffectID, bUseLowRes);
        if(szPath == null)
        {
            Debug.LogError("No Effect Res"+nEffectID);
            return;
        }

        AddPreloadRes(nMapTID, szPath);
    }
}
