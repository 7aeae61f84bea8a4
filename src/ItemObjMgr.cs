/*
 * Shows dropped items and buff pickups on the map for the native core. Init loads two tab tables,
 * ObjID to prefab path and buff template to ObjID, before it registers three callbacks that the
 * core calls. Each add request resolves a prefab path and starts an asynchronous load, passing an
 * ObjParam along. The matching completion callback instantiates the prefab, sets it 0.2 above the
 * sampled map height and attaches an ItemObjBehaviour. Only buff objects are recorded in
 * m_ObjList, which is what lets DeleteObj find and destroy them later.
 */
using UnityEngine;
using System;
using LuaInterface;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;


public static class ItemObjMgr
{
    /// <summary>
    /// Kept in static fields so the delegates handed to native code stay referenced and are not
    /// garbage collected while the core can still call them.
    /// </summary>
    private static CoreInterface.CoreDll.AddItemObjCallback s_AddItemObjCallback = null;
    private static CoreInterface.CoreDll.AddObjCallback s_AddObjCallback = null;
    private static CoreInterface.CoreDll.DeleteObjCallback s_DeleteObjCallback = null;

    public static void Init()
    {
        // Tables are loaded before the callbacks are registered because every add path indexes
        // m_dicResPath.
        LoadSetting();
        s_AddItemObjCallback = new CoreInterface.CoreDll.AddItemObjCallback(AddItemObj);
        CoreInterface.CoreDll.RegisterAddItemObjCallback(s_AddItemObjCallback);
        s_AddObjCallback = new CoreInterface.CoreDll.AddObjCallback(AddObj);
        CoreInterface.CoreDll.RegisterAddObjCallback(s_AddObjCallback);
        s_DeleteObjCallback = new CoreInterface.CoreDll.DeleteObjCallback(DeleteObj);
        CoreInterface.CoreDll.RegisterDeleteObjCallback(s_DeleteObjCallback);
    }

    enum OBJ_TYPE
    {
        OBJ_TYPE_BUFF = 1,
    }
    struct BuffInfo
    {
        public int nObjId;
    }
    /// <summary>
    /// Buff template id (the nBuffId column) to the ObjID whose prefab represents it.
    /// </summary>
    static Dictionary<int, BuffInfo> m_dicBuff = new Dictionary<int, BuffInfo>();
    
    /// <summary>
    /// Buff objects keyed by the core's object id. AddObj records a null entry while the load is
    /// in flight, OnLoadObjFinish fills it in, DeleteObj removes it.
    /// </summary>
    private static Dictionary<int, GameObject> m_ObjList = new Dictionary<int, GameObject>();
    /// <summary>
    /// Cache filled lazily by GetQualityColor, so Lua is asked at most once per quality that yields
    /// a colour name.
    /// </summary>
    private static Dictionary<int, Color> m_dicQualityColor = new Dictionary<int, Color>();
    /// <summary>
    /// ObjID to prefab path. Every load looks its path up here.
    /// </summary>
    static Dictionary<int, string> m_dicResPath = new Dictionary<int, string>();

    private static void LoadSetting()
    {
        TabFile pFile = new TabFile();

        #region ObjData
        {
            // If ObjData fails to load, the method returns before DropBuffList is read, and both
            // tables keep their earlier contents.
            if (pFile.LoadFile("Setting/Item/ObjData.tab") == false)
            {
                return;
            }
            m_dicResPath.Clear();
            int nRowCount = pFile.nRowCount;
            // Rows are 1-based and data starts at row 2. A row with no integer ObjID or an empty
            // path is skipped, and for a repeated ObjID the later row wins.
            for (int j = 2; j <= nRowCount; j++)
            {
                int nID = -1;
                bool bOK = pFile.GetInteger(j, "ObjID", out nID);
                if (bOK == false)
                {
                    continue;
                }
                string szPath = pFile.GetCell(j, "PrefabPath");
                if (szPath == string.Empty)
                {
                    continue;
                }
                m_dicResPath[nID] = szPath;
            }
        }
        #endregion

        #region DropBuffList
        {
            if (pFile.LoadFile("Setting/Item/DropBuffList.tab") == false)
            {
                return;
            }
            m_dicBuff.Clear();
            int nRowCount = pFile.nRowCount;
            for (int j = 2; j <= nRowCount; j++)
            {
                int nBuffId = -1;
                if (pFile.GetInteger(j, "nBuffId", out nBuffId)==false)
                {
                    continue;
                }
                int nObjId = -1;
                if (pFile.GetInteger(j, "nObjId", out nObjId)==false)
                {
                    continue;
                }
                BuffInfo TempBuffInfo;
                TempBuffInfo.nObjId = nObjId;
                // For a repeated nBuffId the later row overwrites the earlier one.
                m_dicBuff[nBuffId] = TempBuffInfo; 
            }
        }
        #endregion
    }
 
    /// <summary>
    /// Checks the cache first. On a miss it asks Lua for a colour name and maps it through
    /// UiLoadSetting.m_ColorDefine. The result is cached only when Lua returned a string, even if
    /// that name is not defined, in which case default(Color) is cached. If Lua returned nothing,
    /// default(Color) is returned and not cached.
    /// </summary>
    private static Color GetQualityColor(int nQuality)
    {
        Color TempColor;
        if (m_dicQualityColor.TryGetValue(nQuality, out TempColor))
        {
            return TempColor;
        }
        object[] pFunRtn = LuaManager.Call("Item:GetQualityColor", nQuality);
        if (pFunRtn != null && pFunRtn.Length > 0)
        {
            if (pFunRtn[0] is string)
            {
                UiLoadSetting.m_ColorDefine.TryGetValue(pFunRtn[0] as string, out TempColor);
                m_dicQualityColor[nQuality] = TempColor;
            }
        }
        return TempColor;
    }
  
   
    /// <summary>
    /// Carries one request through the asynchronous load to its completion callback. When
    /// bIsFollowObj is true, fPosX and fPosY are already world coordinates.
    /// </summary>
    class ObjParam
    {
        public bool bIsFollowObj;
        public int   nId;
        public float fPosX;
        public float fPosY;
        public int nObjID;
        public string szName;
        public Color color;
    }
  

    /// <summary>
    /// Only forgets the tracked buff objects. The GameObjects themselves are not destroyed here;
    /// loads still in flight then show nothing.
    /// </summary>
    public static void OnChangeMap()
    {
        m_ObjList.Clear();
    }


    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.AddObjCallback))]
    public static void AddObj(int nId, int nType, int nTemplateId, int nPosX, int nPosY)
    {
        // Stays -1 when the template id is not listed in m_dicBuff. The prefab path is then looked
        // up under -1, and the request is dropped with an error if that has no path either.
        int nObjID = -1;
        if (nType == (int)OBJ_TYPE.OBJ_TYPE_BUFF)
        {
            BuffInfo TempInfo;
            if (m_dicBuff.TryGetValue(nTemplateId, out TempInfo))
            {
                nObjID = TempInfo.nObjId;
            }
        }
        else
        {
            Debug.LogError(string.Format("[ObjMgr] ERR ?? unknow obj type {0}, {1}", nType, nTemplateId));
            return;
        }
        ObjParam TempObj = new ObjParam();
        TempObj.nId = nId;
        TempObj.nObjID = nObjID;
        // Core positions are scaled by 0.01 and offset by the map origin. For example, nPosX 1250
        // on a map whose x is 100 gives 112.5.
        TempObj.fPosX = nPosX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
        TempObj.fPosY = nPosY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
        if (m_dicResPath.ContainsKey(nObjID) == false)
        {
            Debug.LogError("[ItemObjMgr] AddObj ERR ?? m_dicResPath[nObjID] is null !! nObjID = " + nObjID);
            return;
        }
        m_ObjList[nId] = null;
        ResourceLoader.LoadResourceAsync(m_dicResPath[TempObj.nObjID], OnLoadObjFinish, TempObj);
    }

    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.DeleteObjCallback))]
    public static void DeleteObj(int nId)
    {
        // Unknown ids are ignored. An id whose load has not finished yet is only forgotten, so the
        // load drops its object. SetActive(false) hides the object at once, because Destroy only
        // takes effect at the end of the frame.
        GameObject pObj = null;
        if (m_ObjList.TryGetValue(nId, out pObj) == false)
        {
            return;
        }
        m_ObjList.Remove(nId);
        if (pObj != null)
        {
            pObj.SetActive(false);
            GameObject.Destroy(pObj);
        }
    }

    

    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.AddItemObjCallback))]
    public static void AddItemObj(int nObjID, string szName, int nQuality, int nPosX, int nPosY)
    {
        // A negative ObjID becomes a follow object. Its position is converted here, because
        // OnLoadItemObjFinish does not convert follow positions.
        if (nObjID < 0)
        {
            float fPosX = nPosX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
            float fPosY = nPosY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
            CreateFllowObj(fPosX, fPosY, nObjID);
            return;
        }
        // An unknown ObjID falls back to ObjID 1, and the request is dropped with an error only if
        // 1 is also missing.
        if (m_dicResPath.ContainsKey(nObjID) == false)
        {
            nObjID = 1;
        }
        if (m_dicResPath.ContainsKey(nObjID) == false)
        {
            Debug.LogError("[ItemObjMgr] AddItemObj ERR ?? m_dicResPath[nObjID] is null !! nObjID = " + nObjID);
            return;
        }
        ObjParam TempObj = new ObjParam();
        TempObj.bIsFollowObj = false;
        // Raw core values are stored here and converted in OnLoadItemObjFinish, because
        // bIsFollowObj is false.
        TempObj.fPosX = nPosX;
        TempObj.fPosY = nPosY;
        TempObj.nObjID = nObjID;
        TempObj.szName = szName;        
        TempObj.color = GetQualityColor(nQuality);        
        ResourceLoader.LoadResourceAsync(m_dicResPath[nObjID], OnLoadItemObjFinish, TempObj);
    }

    /// <summary>
    /// Takes world coordinates. An ObjID with no prefab path becomes -1, and with no path under -1
    /// either nothing is shown. nObjID, szName and color keep their defaults, so a failed load
    /// logs ObjID 0.
    /// </summary>
    public static void CreateFllowObj(float fPosX, float fPosY, int nObjId = -1)
    {
        if (m_dicResPath.ContainsKey(nObjId) == false)
        {
            nObjId = -1;
        }
        if (m_dicResPath.ContainsKey(nObjId) == false)
        {
            Debug.LogError("[ItemObjMgr] CreateFllowObj ERR ?? m_dicResPath[nObjId] is null !! nObjId = " + nObjId);
            return;
        }
        ObjParam TempObj = new ObjParam();
        TempObj.bIsFollowObj = true;
        TempObj.fPosX = fPosX;
        TempObj.fPosY = fPosY;
        ResourceLoader.LoadResourceAsync(m_dicResPath[nObjId], OnLoadItemObjFinish, TempObj);
    }

    private static void OnLoadItemObjFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("[ItemObjMgr] OnLoadItemObjFinish ERR ?? obj is null !! nObjID = " + (param as ObjParam).nObjID);
            return;
        }
        // Called with a null obj when the load failed. In that case the request is only logged.
        GameObject pGameObj = GameObject.Instantiate((GameObject)obj) as GameObject;
        ObjParam TempParam = (ObjParam)param;
        float fPosX = TempParam.fPosX;
        float fPosY = TempParam.fPosY;
        if (TempParam.bIsFollowObj == false)
        {
            fPosX = TempParam.fPosX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
            fPosY = TempParam.fPosY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
        }
        // The map height is sampled at (x, y), and the map's y becomes world z. The extra 0.2
        // lifts the object above the ground.
        float fMapHeight  = SceneMgr.GetMapHeight(fPosX, fPosY, false) + 0.2f;
        pGameObj.transform.position = new Vector3(fPosX, fMapHeight, fPosY);
        pGameObj.SetActive(true);
        pGameObj.AddComponent<ItemObjBehaviour>();
        ItemObjBehaviour pItemObjBehaviour = pGameObj.GetComponent<ItemObjBehaviour>();
        pItemObjBehaviour.szTitle = TempParam.szName;
        pItemObjBehaviour.m_bIsFllow = TempParam.bIsFollowObj;
        pItemObjBehaviour.color = TempParam.color;        
    }

    private static void OnLoadObjFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("[ItemObjMgr] OnLoadObjFinish ERR ?? obj is null !! nObjID = " + (param as ObjParam).nObjID);
            return;
        }
        // Deleted (or forgotten by a map change) while loading, or already filled by another load:
        // the object is not shown.
        GameObject pLoaded = null;
        if (m_ObjList.TryGetValue((param as ObjParam).nId, out pLoaded) == false || pLoaded != null)
        {
            return;
        }
        GameObject pGameObj = GameObject.Instantiate((GameObject)obj) as GameObject;
        ObjParam TempParam = (ObjParam)param;
        float fPosX = TempParam.fPosX;
        float fPosY = TempParam.fPosY;
        float fMapHeight = SceneMgr.GetMapHeight(fPosX, fPosY, false) + 0.2f;
        pGameObj.transform.position = new Vector3(fPosX, fMapHeight, fPosY);
        pGameObj.SetActive(true);
        pGameObj.AddComponent<ItemObjBehaviour>();
        ItemObjBehaviour pItemObjBehaviour = pGameObj.GetComponent<ItemObjBehaviour>();
        pItemObjBehaviour.m_bIsFllow = false;
        // Buff objects get m_fLeaveTime set to 99999, while item objects keep the component's own
        // value.
        pItemObjBehaviour.m_fLeaveTime = 99999;
        // Registered so DeleteObj can remove it. A repeated AddObj for an nId forgets the stored
        // reference.
        m_ObjList[TempParam.nId] = pGameObj;
    }
}
