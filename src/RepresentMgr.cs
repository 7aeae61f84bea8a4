/*
 * Keeps the Unity-side visual objects for game NPCs and missiles in static maps keyed by logic id,
 * and drives the effects, markers, scene animations and quality settings around them. Creation
 * converts logic cell positions to world positions, registers the object, then asks RepresentDLL
 * to confirm it, and removes it again if the DLL answers 0. Activity, called per frame, refreshes
 * every NPC and missile and periodically re-sorts NPCs by distance to the player so that only the
 * nearest ones up to a cap stay visible. A layer registry records each object's previous layer so
 * that a whole layer can later be restored. Init must run first, because it creates the maps and
 * sets every other method's shared state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CoreInterface;
using AvatarData;
using LivingData;

/// <summary>
/// All members are static, so this class holds one shared state for the whole game; the maps stay
/// null until Init runs.
/// </summary>
public class RepresentMgr
{
    /// <summary>
    /// NPC representations keyed by NPC id; AddNpcRepresent keeps at most one per id.
    /// </summary>
    public static Dictionary<int, NpcRepresent> m_NpcRepMap;
    /// <summary>
    /// Missile representations keyed by missile id, filled and emptied only by AddMissileRepresent
    /// and RemoveMissileRepresent.
    /// </summary>
    private static Dictionary<int, MissileRepresent> m_MissileRepMap;
    /// <summary>
    /// Holds the delegates passed to RepresentDLL so that managed references to them stay alive for
    /// as long as the native side may call them.
    /// </summary>
    private static List<object> m_RegDelegate;
    /// <summary>
    /// Layer number to the LayerObj components currently moved into that layer by AddLayerObj.
    /// </summary>
    private static Dictionary<int, HashSet<LayerObj>> m_DicLayerObj;

    /// <summary>
    /// Instanced once by the preload callback and then reparented under the selected NPC; its
    /// parent is what GetTargetSelectNpcId reads.
    /// </summary>
    public static GameObject m_targetPeopleCircleGreen;
    /// <summary>
    /// Ground arrow at the move target, instanced once and moved and toggled by
    /// SetTargetPositionEffect.
    /// </summary>
    public static GameObject m_targetPositionArrow;

    /// <summary>
    /// Frames left before UpdateCloseSceneGray fires; zero or below means no countdown is running.
    /// </summary>
    public static int m_nCloseGrayFrame;
    public static int m_nCloseGrayNpcId ;
    /// <summary>
    /// When above zero, ShowAllRepresentObj replays the gray-scene event for this NPC with
    /// m_nSelfGray.
    /// </summary>
    public static int m_nGrayNpcID;
    public static int m_nSelfGray;

    public static bool m_bNotUpdateMapLayer;

    /// <summary>
    /// The representation created with bIsPlayer set; RemoveNpc clears it when that object is
    /// removed.
    /// </summary>
    public static NpcRepresent m_Player;
    /// <summary>
    /// Reset to 0 by each distance re-sort in Activity; CreateNpcRepresent adds 1 to it to get a
    /// new NPC's rank.
    /// </summary>
    public static int m_nUpdateShowNpcCount;
    
    /// <summary>
    /// Ids in the show set; adding or clearing it marks m_bUpateShowRepNpc so the next Activity
    /// re-sorts.
    /// </summary>
    static private HashSet<int> m_hashShowRepNpc;
    public static bool m_bUpateShowRepNpc;
    static private bool m_bUseLowRes;

    /// <summary>
    /// Buckets of allowed resource paths keyed by faction modulo m_nCanLoadMaxFaction, with
    /// m_TotalLoadResPath holding every path in any bucket.
    /// </summary>
    public static Dictionary<int, HashSet<string>> m_dicCanLoadResPath;   // 记录允许加载的各门派资源路径
    public static HashSet<string> m_TotalLoadResPath;

    /// <summary>
    /// Raised by SetCanLoadResPath when either limit changes and cleared after a distance re-sort
    /// in Activity.
    /// </summary>
    public static bool m_bUpdateLoadResPath;

    //---------test---------
    public static bool m_bShowAllObj = true;
    /// <summary>
    /// Base visibility cap for NPCs that Activity ranks by distance; low render FPS can halve it.
    /// </summary>
    public static int m_nMaxShowNpcCount = 20;
    public static bool m_bShowNpcClearRes = true;
    public static int m_nShowNpcClearType = 1;
    public static int m_nEffectRootPosType = 1;
    /// <summary>
    /// FPS-based override for the cap: -1 means no override, otherwise it replaces
    /// m_nMaxShowNpcCount in Activity.
    /// </summary>
    private static int m_nLastFPSShowNpcCount = -1;
    /// <summary>
    /// Cap used in the last Activity pass; starts at 100 so NPCs created before the first pass
    /// count as within the cap.
    /// </summary>
    private static int m_nLastShowNpcCount = 100;
    /// <summary>
    /// Render FPS at or below this makes IsUseLowRes return true whatever m_bUseLowRes says.
    /// </summary>
    public static int m_nUseLowEffectFPS = 25; // 使用低清特效FPS
    public static int m_nCanLoadMaxFaction = 4;
    /// <summary>
    /// Together with m_nCanLoadMaxFaction, compared in SetCanLoadResPath to decide whether the path
    /// limits changed.
    /// </summary>
    public static int m_nCanLoadResPath = 2; // 每个门派允许加载的资源个数

    public static bool m_bOpenCanLoadResPath = true;

    public static bool m_bGameObjectTrueName = true; // 是否记录对象的名字(只有在有错误时才能打开记录)
    //---------test---------

    public static void CreateNpcRepresent(int nNpcId, int nX, int nY, int nNpcResID, bool bIsPlayer = false)
    {
        // The GameObject is created bare; NpcRepresent.Init runs before any field is set on the
        // component.
        GameObject goNpc = new GameObject(); 
        NpcRepresent RepNpc = goNpc.AddComponent<NpcRepresent>();
        RepNpc.Init();
        RepNpc.m_nNpcID = nNpcId;
        // m_Player is set before AddNpcRepresent, so if an old object with the same id is
        // replaced, RemoveNpc sees it is not m_Player and leaves the new player reference in
        // place.
        RepNpc.SetIsPlayer(bIsPlayer);
        if (bIsPlayer)
        {
            m_Player = RepNpc;
        }

        // Logic cells become world units from the current map origin; for example, with a cell
        // size of 0.5 and map origin x of 100, nX = 20 gives fX = 110. The logic Y axis maps to
        // world Z.
        float fX = nX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
		float fY = nY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
        float fHeight = RepNpc.GetHeight(fX, fY);
        RepNpc.m_Transform.position = new Vector3(fX, fHeight, fY);
        // Registration comes before the DLL call so that RemoveNpc can find and destroy the object
        // if the DLL answers 0.
        AddNpcRepresent(nNpcId, RepNpc);

        // 这里需要返回一个状态，有些时候如果在添加到逻辑后在下面的流程中逻辑对象已被删除，那么需要销毁再处理
        RepNpc.CreatedRepDataPtr();
        // Active state follows the global show-all flag before any resources load.
        RepNpc.gameObject.SetActive(m_bShowAllObj);
        int nResult = RepresentDLL.OnCreateNpcRepFinish(nNpcId, RepNpc.m_RepDataPtr);
        // A result of 0 means the logic side rejected the object, so it is destroyed and none of
        // the loading steps below run.
        if (nResult == 0)
        {
            RemoveNpc(nNpcId);
            return;
        }
        // Order matters here: rep data is pulled from the DLL first, then the resource id is set
        // and loaded, and only then is the NPC set up from that data.
        RepNpc.UpdateRepData();
        RepNpc.SetNpcRes(nNpcResID);
        RepNpc.LoadRes();
        RepNpc.InitNpcRepByData();

        // Only NPCs of the ranked kind are capped. The new NPC gets rank m_nUpdateShowNpcCount +
        // 1; for example, with that count at 0 it is visible if the last cap was 1 or more, and
        // hidden if the cap was 0.
        if (RepNpc.IsShowActivityKind())
        {
            int nNumber = m_nUpdateShowNpcCount + 1;
            RepNpc.SetNpcRepVisible((m_nLastShowNpcCount >= nNumber));
        }
    }

    /// <summary>
    /// Builds a display-only NPC without RepresentDLL: no rep data pointer is created and no
    /// creation callback is made, so position and kind are written straight into its fields.
    /// </summary>
    public static void CreateModelNpcRepresent(int nNpcId, int nX, int nY, int nNpcResID, int nBodyResId = 0, int nWeaponResId = 0)
    {
        GameObject goNpc = new GameObject();
        NpcRepresent RepNpc = goNpc.AddComponent<NpcRepresent>();
        RepNpc.Init();
        RepNpc.m_nNpcID = nNpcId;
        RepNpc.m_bRealShadow = false;
        RepNpc.SetIsPlayer(false);

        float fX = nX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
        float fY = nY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
        float fHeight = RepNpc.GetHeight(fX, fY);
        RepNpc.m_Transform.position = new Vector3(fX, fHeight, fY);
        AddNpcRepresent(nNpcId, RepNpc);

        // The logic cell coordinates are stored as given, since no UpdateRepData call fills them
        // for this kind of NPC.
        RepNpc.m_RepData.m_nX = nX;
        RepNpc.m_RepData.m_nY = nY;

        RepNpc.m_nBloodStyle = 0;
        RepNpc.m_nKind = 2; // 模型怪物
        RepNpc.SetNpcRes(nNpcResID);
        RepNpc.LoadRes();
        AvatarHeadInfoMgr.AddHeadUi(RepNpc);

        // Body and weapon are applied after LoadRes; the weapon goes to part slot 1 with 0 as the
        // last argument.
        RepNpc.ModifyFeatureBody(nNpcResID, nBodyResId);
        RepNpc.ModifyFeaturePart(1, nWeaponResId, 0);
    }

    /// <summary>
    /// Returns the absolute product of a skinned mesh's local bounds width (x) and the object's
    /// local y scale, or 0 when there is no skinned mesh.
    /// </summary>
    public static float GetGameObjSkinHeight(GameObject CurObj)
    {
        SkinnedMeshRenderer MeshRender = CurObj.GetComponent<SkinnedMeshRenderer>();
        if (MeshRender == null)
        {
            // Without a renderer on the root, the child giving the largest value is chosen; fSize
            // starts at -1 so the first non-null child is always taken, and on a tie the later
            // child wins.
            SkinnedMeshRenderer[] MeshRenderArr = CurObj.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (MeshRenderArr != null)
            {
                int nCount = MeshRenderArr.Length;
                float fSize = -1;
                for(int i = 0; i < nCount; i++)
                {
                    SkinnedMeshRenderer CurMeshRender = MeshRenderArr[i];
                    if(CurMeshRender == null)
                    {
                        continue;
                    }

                    float fValue = Mathf.Abs(CurMeshRender.localBounds.size.x * CurObj.transform.localScale.y);
                    if(fSize > fValue)
                    {
                        continue;
                    }

                    fSize = fValue;
                    MeshRender = CurMeshRender;
                }
            }
        }
        
        if (MeshRender)
        {
            return Mathf.Abs(MeshRender.localBounds.size.x * CurObj.transform.localScale.y);
        }
        return 0;
    }

    /// <summary>
    /// The two delegates are stored in the static list right after registration; without that
    /// reference the managed delegate could be collected while native code still holds it.
    /// </summary>
    public static void RegisterCallBack()
    {
        m_RegDelegate = new List<object>();
        // 注册回调
        RepresentEventDelegate OnEventFunction = new RepresentEventDelegate(ReprentEvent.OnEevent);
        RepresentDLL.RegRepresentEvent(OnEventFunction);
        m_RegDelegate.Add(OnEventFunction);

        RepresentEventStrDelegate OnEventStrFunction = new RepresentEventStrDelegate(ReprentEvent.OnEeventStr);
        RepresentDLL.RegRepresentStrEvent(OnEventStrFunction);
        m_RegDelegate.Add(OnEventStrFunction);
    }

    /// <summary>
    /// Several test-section fields are set back to their defaults here, so calling Init again
    /// resets them too.
    /// </summary>
    public static void Init()
    {
        m_bShowNpcClearRes = true;
        m_nShowNpcClearType = 1;
        m_nEffectRootPosType = 1;
        m_nUseLowEffectFPS = 25; // 使用低清特效FPS
        m_bNotUpdateMapLayer = false;

        m_NpcRepMap = new Dictionary<int, NpcRepresent>();
        m_MissileRepMap = new Dictionary<int, MissileRepresent>();
        m_DicLayerObj = new Dictionary<int, HashSet<LayerObj>>();
        m_hashShowRepNpc = new HashSet<int>(); // 需要显示的列表
        m_bUpateShowRepNpc = false;
        m_bUseLowRes = false; // 是否使用低画质
        m_dicCanLoadResPath = new Dictionary<int, HashSet<string>>();
        m_nCanLoadResPath = 2;
        m_nCanLoadMaxFaction = 4;
        m_bUpdateLoadResPath = false;
        m_TotalLoadResPath = new HashSet<string>();
        m_bOpenCanLoadResPath = true;
        m_bGameObjectTrueName = true;

        // RepresentSetting.Init must come before PreLoadEffectRes, which looks up effect paths
        // through RepresentSetting.GetEffectRes.
        RegisterCallBack();

        RepresentSetting.Init();

        PreLoadEffectRes();
        Debug.Log("RepresentMgr Init");
    }

    /// <summary>
    /// Timed wrapper around the recursive search; it logs a warning with the number of nodes
    /// visited when the search takes 300 or more ticks as counted by ToolFunction.GetTickCount.
    /// </summary>
    public static GameObject FindChild(GameObject GameObj, string szChildName)
    {
        int nCount = 0;
        long nTick = ToolFunction.GetTickCount();
        GameObject FindObj = FindChild(GameObj, szChildName, ref nCount);
        long nResultTick = ToolFunction.GetTickCount() - nTick;
        if(nResultTick >= 300)
        {
            CoreInterface.CoreDll.Log(CLogType.eLogWarning, "FindChild Tick " + nResultTick + " Count:" 
                                                          + nCount);
        }

        return FindObj;
    }

    /// <summary>
    /// Depth-first, pre-order search: the node itself is checked before its children, and the first
    /// match in child order is returned. nChildCount counts every node visited, including the root.
    /// </summary>
    public static GameObject FindChild(GameObject GameObj, string szChildName, ref int nChildCount)
    {
        ++nChildCount;
        if (GameObj.name == szChildName)
        {
            return GameObj;
        }

        int nChildObjCount = GameObj.transform.childCount;
        for (int i = 0; i < nChildObjCount; i++ )
        {
            Transform ChildObj = GameObj.transform.GetChild(i);
            GameObject FindObj = FindChild(ChildObj.gameObject, szChildName, ref nChildCount);
            if (FindObj != null)
            {
                return FindObj;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a string with a comma before each material's render queue, such as ",2000,3000";
    /// returns an empty string when the object or its renderer is missing.
    /// </summary>
    static public string GetObjRenderQueue(string strName)
    {
        string strRenderQueues = string.Empty;
        GameObject FindGameObj = GameObject.Find(strName);
        if (FindGameObj)
        {
            if (FindGameObj.GetComponent<Renderer>())
            {
                for (int i = 0; i < FindGameObj.GetComponent<Renderer>().materials.Length; i++)
                {
                    strRenderQueues = strRenderQueues + "," + FindGameObj.GetComponent<Renderer>().materials[i].renderQueue;
                }
            }
        }
        return strRenderQueues;
    }

    /// <summary>
    /// Returns the game FPS as a float with no other calculation.
    /// </summary>
    public static float Logic2RenderPer()
    {
        return GameWorld.m_nGameFPS;
    }

    /// <summary>
    /// If the root is already in nLayer nothing changes, not even its children. Otherwise the root
    /// and each object with a Renderer below it, active or not, are moved through the registry so
    /// their previous layer is recorded.
    /// </summary>
    public static void ChangeAllChildLayer(GameObject GameObj, int nLayer)
    {
        if (GameObj.layer == nLayer)
        {
            return;
        }
        // 设置自己和所有的子对象功能
        RemoveLayerObj(GameObj);
        AddLayerObj(nLayer, GameObj);
        // GetComponentsInChildren also returns the root's own renderer; the layer check below
        // skips it because the root was already moved.
        Renderer[] ChildRens = GameObj.GetComponentsInChildren<Renderer>(true);
        if (ChildRens != null && ChildRens.Length > 0)
        {
            int nCount = ChildRens.Length;
            for (int i = 0; i < nCount; i++)
            {
                GameObject ChildObj = ChildRens[i].gameObject;
                if(ChildObj.layer != nLayer)
                {
                    RemoveLayerObj(ChildObj);
                    AddLayerObj(nLayer, ChildObj);
                }
            }
        }
    }

    /// <summary>
    /// Picks the skinned mesh with the most vertices among the root and its children, active or
    /// inactive; a root renderer is the starting candidate and is replaced only by a child with
    /// strictly more vertices.
    /// </summary>
    public static GameObject GetMainSkinMeshObj(GameObject GameObj)
    {
        SkinnedMeshRenderer[] ChildSkins = GameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        SkinnedMeshRenderer MainSkin = GameObj.GetComponent<SkinnedMeshRenderer>();
        if (ChildSkins != null && ChildSkins.Length > 0)
        {
            int nCount = ChildSkins.Length;
            for (int i = 0; i < nCount; i++)
            {
                if(MainSkin == null)
                {
                    MainSkin = ChildSkins[i];
                }
                else if(ChildSkins[i].sharedMesh.vertexCount > MainSkin.sharedMesh.vertexCount)
                {
                    MainSkin = ChildSkins[i];
                }
            }
        }
        return MainSkin.gameObject;
    }


    #region LayerProcess

    /// <summary>
    /// Moves the object to nLayer and records its previous layer in its LayerObj, adding and
    /// initialising that component if it is missing.
    /// </summary>
    public static void AddLayerObj(int nLayer, GameObject GameObj)
    {
        LayerObj CurObj = GameObj.GetComponent<LayerObj>();
        if(CurObj == null)
        {
            CurObj = GameObj.AddComponent<LayerObj>();
            CurObj.Init();
        }

        HashSet<LayerObj> hashLayer = GetDicLayer(nLayer);
        // If the object is already registered under nLayer, it returns before changing anything,
        // so m_nLastLayer keeps the first recorded layer.
        if(hashLayer.Contains(CurObj))
        {
            return;
        }
        hashLayer.Add(CurObj);

        CurObj.m_nLastLayer = CurObj.gameObject.layer;
        CurObj.gameObject.layer = nLayer;
    }

    /// <summary>
    /// Unregisters the object from the set of its current layer only; its layer and m_nLastLayer
    /// are left unchanged.
    /// </summary>
    public static void RemoveLayerObj(GameObject GameObj)
    {
        LayerObj CurObj = GameObj.GetComponent<LayerObj>();
        if (CurObj == null)
        {
            return;
        }

        int nCurLayer = GameObj.layer;
        HashSet<LayerObj> hashLayer = GetDicLayer(nCurLayer);
        if (!hashLayer.Contains(CurObj))
        {
            return;
        }

        hashLayer.Remove(CurObj);
    }

    /// <summary>
    /// Returns at once when the root has no LayerObj, even if children have one. The child list
    /// includes the root again, and that second removal does nothing.
    /// </summary>
    public static void RemoveAllChildLayer(GameObject GameObj)
    {
        LayerObj CurObj = GameObj.GetComponent<LayerObj>();
        if (CurObj == null)
        {
            return;
        }

        // 删除自己和所有的子对象层级
        RemoveLayerObj(GameObj);
        LayerObj[] ChildObjs = GameObj.GetComponentsInChildren<LayerObj>(true);
        if (ChildObjs != null && ChildObjs.Length > 0)
        {
            int nCount = ChildObjs.Length;
            for (int i = 0; i < nCount; i++)
            {
                GameObject ChildObj = ChildObjs[i].gameObject;
                RemoveLayerObj(ChildObj);
            }
        }
    }

    /// <summary>
    /// Sends every object registered under nLayer back to its recorded previous layer through
    /// AddLayerObj, then empties the set. Entries whose GameObject has been destroyed compare equal
    /// to null in Unity and are skipped.
    /// </summary>
    public static void ResetRemoveLayerAllObj(int nLayer)
    {
        HashSet<LayerObj> hashLayer = GetDicLayer(nLayer);

        foreach (LayerObj Layer in hashLayer)
        {
            if (Layer == null)
            {
                continue;
            }

            // AddLayerObj records the layer being left as the new m_nLastLayer; if the object is
            // already registered under its earlier layer, AddLayerObj returns without moving it.
            if (Layer.m_nLastLayer != Layer.gameObject.layer)
            {
                AddLayerObj(Layer.m_nLastLayer, Layer.gameObject);
            }
        }

        hashLayer.Clear();
    }

    /// <summary>
    /// Creates an empty set for a layer the first time it is asked for, so callers never receive
    /// null.
    /// </summary>
    public static HashSet<LayerObj> GetDicLayer(int nLayer)
    {
        if(!m_DicLayerObj.ContainsKey(nLayer))
        {
            m_DicLayerObj[nLayer] = new HashSet<LayerObj>();
        }
        return m_DicLayerObj[nLayer];
    }
    #endregion
    #region Guide

    public static void PreLoadEffectRes()
    {
        // Both markers load asynchronously; they stay null until the callback runs, and the code
        // that uses them skips them until then.
        int nTargetPosEffectID = (int)EToEffect.TargetPosition;
        int nTargetPeopleEffectID = (int)EToEffect.TargetPeopleCircleGreen;

        string strTargetPositionEffect = RepresentSetting.GetEffectRes(nTargetPosEffectID, false);
        string strTargetPeopleEffect = RepresentSetting.GetEffectRes(nTargetPeopleEffectID, false);

        // The tag passed as the last argument comes back as param, and OnFinishLoadTargetEffectRes
        // compares it with these exact strings to choose the field.
        ResourceLoader.OnFinishEventHandler OnFinishPos = new ResourceLoader.OnFinishEventHandler(OnFinishLoadTargetEffectRes);
        ResourceLoader.LoadResourceAsync(strTargetPositionEffect, OnFinishPos, "TargetPosition");

        ResourceLoader.OnFinishEventHandler OnFinishPeople = new ResourceLoader.OnFinishEventHandler(OnFinishLoadTargetEffectRes);
        ResourceLoader.LoadResourceAsync(strTargetPeopleEffect, OnFinishPeople, "TargetPeopleCircleGreen");
    }

    /// <summary>
    /// Instances the loaded prefab once, stores it by tag, hides it, and keeps it across scene
    /// loads with DontDestroyOnLoad.
    /// </summary>
    private static void OnFinishLoadTargetEffectRes(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }
        string strEffectKind = (string)param;
        GameObject CreateObj = GameObject.Instantiate(obj as GameObject) as GameObject;
        if(strEffectKind == "TargetPosition")
        {
            m_targetPositionArrow = CreateObj;
        }
        else if(strEffectKind == "TargetPeopleCircleGreen")
        {
            m_targetPeopleCircleGreen = CreateObj;
        }

        CreateObj.SetActive(false);
        GameObject.DontDestroyOnLoad(CreateObj);
    }

    // 设置目标点标记
    public static void SetTargetPositionEffect(bool bShow, int nX = 0, int nY = 0)
    {
        if (m_targetPositionArrow == null)
        {
            return;
        }
        // When hiding, the arrow keeps its last position; only showing moves it. The arrow is
        // raised 0.2 above the map height at the target.
        if(bShow)
        {
            float fX = nX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
            float fY = nY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
            float fHeight = SceneMgr.GetMapHeight(fX, fY) + 0.2f;
            m_targetPositionArrow.transform.position = new Vector3(fX, fHeight, fY);
        }
        m_targetPositionArrow.SetActive(bShow);
    }

    // 获取目标点标记位置
    public static Vector2 GetTargetEffectPos()
    {
        // Returns (-1, -1) unless the arrow exists and is active itself. Otherwise it reverses the
        // cell-to-world conversion, so the result is in cells and can be fractional.
        Vector2 vPos = new Vector2(-1, -1);
        if (m_targetPositionArrow && m_targetPositionArrow.activeSelf)
        {
            Vector3 vPosition = m_targetPositionArrow.transform.position;
            vPos.x = (vPosition.x - SceneMgr.s_vCurMapInfo.x) / GameDataDef.LOGIC_POS_CELL;
            vPos.y = (vPosition.z - SceneMgr.s_vCurMapInfo.z) / GameDataDef.LOGIC_POS_CELL;
        }
        return vPos;
    }

    // 增加玩家朝向光圈
    public static void AddDirectionEffectToPlayer(int nPlayerID)
    {
        int nTargetPosEffectID = (int)EToEffect.PlayerDirectionEffect;
        string strDirectionEffect = RepresentSetting.GetEffectRes(nTargetPosEffectID, false);
        ResourceLoader.OnFinishEventHandler OnFinish = new ResourceLoader.OnFinishEventHandler(OnFinishLoadDirectionEffect);
        // The NPC id rides along as the callback param, so the effect can be attached to whichever
        // object has that id when loading finishes.
        ResourceLoader.LoadResourceAsync(strDirectionEffect, OnFinish, nPlayerID);
    }

    private static void OnFinishLoadDirectionEffect(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        int nNpcID = (int)param;
        NpcRepresent RepNpc = GetNpcRepresent(nNpcID);
        // The NPC may have been removed during the asynchronous load; the loaded object is then
        // dropped without being instanced.
        if(RepNpc == null)
        {
            return;
        }

        GameObject CreateObj = GameObject.Instantiate(obj as GameObject) as GameObject;
        // Parented under the NPC 0.2 above its origin, stored as m_directionEffect, and left
        // hidden for code that uses the NPC to turn on.
        CreateObj.transform.parent = RepNpc.gameObject.transform;
        CreateObj.transform.localPosition = new Vector3(0, 0.2f, 0);
        CreateObj.transform.localRotation = new Quaternion();
        RepNpc.m_directionEffect = CreateObj;
        CreateObj.SetActive(false);
    }

    #endregion

    # region Represent

    /// <summary>
    /// Passes the event straight to RepresentDLL and returns its result; unused parameters default
    /// to 0.
    /// </summary>
    public static int OnLogicReptEvent(int nType, int nParam1 = 0, int nParam2 = 0, int nParam3 = 0, int nParam4 = 0)
    {
        return RepresentDLL.OnLogicReptEvent(nType, nParam1, nParam2, nParam3, nParam4);
    }

	//--------------------------Missile---------------------------
    public static void CreateMissile(int nMissileID, int nX, int nY, int nLaunchNpcID)
    {
        // The missile is split into a root holding MissileRepresent and the position, and a child
        // m_RepObj that starts inactive and is later handed to the recycle pool.
        GameObject goMissile = new GameObject(); 
        MissileRepresent RepMissile = goMissile.GetComponent<MissileRepresent>();
        if (RepMissile == null)
        {
            RepMissile = goMissile.AddComponent<MissileRepresent>();
        }
        RepMissile.Init();

        GameObject RepObj = new GameObject();
        RepObj.transform.parent = goMissile.transform;
        RepObj.transform.localPosition = new Vector3();
        RepObj.transform.localRotation = new Quaternion();
        
        goMissile.name = "Missile:" + nMissileID;
        RepMissile.m_RepObj = RepObj;
        RepMissile.m_RepObj.SetActive(false);
        RepMissile.m_nMissileID = nMissileID;
        // As for NPCs, the missile is registered before the DLL confirmation so that
        // RemoveMissileRepresent can clean it up on a 0 result.
        AddMissileRepresent(nMissileID, RepMissile);

        float fX = nX * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.x;
        float fY = nY * GameDataDef.LOGIC_POS_CELL + SceneMgr.s_vCurMapInfo.z;
        float fHeight = RepMissile.GetHeight(fX, fY);
        RepMissile.m_Transform.position = new Vector3(fX, fHeight, fY);

        RepMissile.SetLaunchNpc(nLaunchNpcID);

        RepMissile.CreatedRepDataPtr();
        int nResult = RepresentDLL.OnCreateMissileRepFinish(nMissileID, RepMissile.m_RepDataPtr);
        if (nResult == 0)
        {
            RemoveMissileRepresent(nMissileID);
            return;
        }

        RepMissile.UpdateRepData();
        RepMissile.LoadRes(); //加载Missile
        RepMissile.UpdatePos();
        if(!RepMissile.m_bNoChangeDir)
        {
            // A very large turn speed, set only when the missile may change direction, so it takes
            // its heading at once instead of rotating towards it.
            RepMissile.m_fDirRotaSpeed = 9999999.0f; //设置快速旋转
        }
        RepMissile.gameObject.SetActive(m_bShowAllObj);
    }

    // 判断是否使用低质量的Npc显示
    public static bool IsUseLowResNpc(NpcRepresent RepNpc)
    {
        if(!IsUseLowRes())
        {
            return false;
        }

        if(m_Player == null || RepNpc == null)
        {
            return true;
        }
        bool bResult = IsSelfRepresentNpc(RepNpc);

        if(!bResult)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks IsUseLowRes before the map lookup, so the lookup is skipped when low-res mode is off;
    /// an unknown id counts as low-res through the null branch.
    /// </summary>
    public static bool IsUseLowResNpcByID(int nNpcID)
    {
        if (!IsUseLowRes())
        {
            return false;
        }

        NpcRepresent RepNpc = GetNpcRepresent(nNpcID);
        return IsUseLowResNpc(RepNpc);
    }

    // 判断是否是与自己相关的Npc(宠物，召唤兽)
    public static bool IsSelfRepresentNpc(NpcRepresent RepNpc)
    {
        if (m_Player == null || RepNpc == null)
        {
            return false;
        }

        if (RepNpc.m_nNpcID != m_Player.m_nNpcID && RepNpc.m_nMasterNpcID != m_Player.m_nNpcID)
        {
            return false;
        }

        return true;
    }

	//-------------------NpcRepresent-------------------
	public static void AddNpcRepresent(int nNpcId, NpcRepresent NpcRep)
    {
        // A duplicate id fully removes and destroys the old object before the new one is stored,
        // and the event is logged.
        if (m_NpcRepMap.ContainsKey(nNpcId))
        {
            RemoveNpc(nNpcId);
            Debug.Log("Error AddNpcRepresent Have NpcID " + nNpcId);
        }
        m_NpcRepMap[nNpcId] = NpcRep;
    }

    /// <summary>
    /// Applies to every Renderer under the object, including inactive ones; with the defaults it
    /// turns both casting and receiving shadows off.
    /// </summary>
    public static void CloseShadowGameObj(GameObject GameObj, bool bCastShadows = false, bool bReceiveShadows = false)
    {
        Renderer[] ChildRens = GameObj.GetComponentsInChildren<Renderer>(true);
        if (ChildRens != null && ChildRens.Length > 0)
        {
            int nCount = ChildRens.Length;
            for (int i = 0; i < nCount; i++)
            {
                ChildRens[i].castShadows = bCastShadows;
                ChildRens[i].receiveShadows = bReceiveShadows;
            }
        }
    }

    public static NpcRepresent GetNpcRepresent(int nNpcID)
    {
        NpcRepresent Rep = null;
        m_NpcRepMap.TryGetValue(nNpcID, out Rep);
        return Rep;
    }

    /// <summary>
    /// Reads the height from the NPC's resource template and returns 0 for an unknown id.
    /// </summary>
    public static float GetNpcHeight(int nNpcId)
    {
        NpcRepresent Npc = GetNpcRepresent(nNpcId);
        if (Npc == null)
        {
            return 0;
        }
        return Npc.m_NpcResTemplate.m_fHeight;
    }

    public static void RemoveNpc(int nNpcId)
    {
        NpcRepresent NpcRep = GetNpcRepresent(nNpcId);
        if(NpcRep == null)
        {
            return;
        }

        // The shared selection ring is detached and hidden first; left as a child, it would be
        // destroyed together with the NPC.
        if (m_targetPeopleCircleGreen != null && m_targetPeopleCircleGreen.transform.parent == NpcRep.gameObject.transform)
        {
            m_targetPeopleCircleGreen.transform.parent = null;
            m_targetPeopleCircleGreen.SetActive(false);
        }

        if(m_Player == NpcRep)
        {
            m_Player = null;
        }

        // The entry leaves the map before cleanup, so lookups made during cleanup no longer find
        // this NPC.
        m_NpcRepMap.Remove(nNpcId);
        RemoveAllChildLayer(NpcRep.gameObject);
        // Passes false for the player, so the player's parts are not destroyed outright, as the
        // note at the end of this line explains.
        NpcRep.m_NpcFeature.ClearAllPart(!NpcRep.m_bIsPlayer); // 如果是主角会将资源直接销毁，这样在有地图的时候游戏可能会崩溃
        NpcRep.ClearRep();
        GameObject.Destroy(NpcRep.gameObject);
    }

    // 清除被选中光圈
    public static void ClearTargetPeopleFlag()
    {
        if (m_targetPeopleCircleGreen)
        {
            m_targetPeopleCircleGreen.transform.parent = null;
            m_targetPeopleCircleGreen.SetActive(false);
        }
    }

    // 获取当前选中的NPC ID
    public static int GetTargetSelectNpcId()
    {
        int nNpcID = 0;
        Transform ParentTran = null;

        if (m_targetPeopleCircleGreen != null && m_targetPeopleCircleGreen.transform.parent != null)
        {
            ParentTran = m_targetPeopleCircleGreen.transform.parent;
        }

        if (ParentTran != null)
        {
            NpcRepresent NpcRep = ParentTran.gameObject.GetComponent<NpcRepresent>();
            if (NpcRep != null)
            {
                nNpcID = NpcRep.m_nNpcID;
            }
        }

        return nNpcID;
    }

    //----Missile----
    public static MissileRepresent GetMissileRepresent(int nMissileId)
    {
        MissileRepresent Rep = null;
        m_MissileRepMap.TryGetValue(nMissileId, out Rep);
        return Rep;
    }

    public static void AddMissileRepresent(int nMissileId, MissileRepresent MissileRep)
    {
        if (m_MissileRepMap.ContainsKey(nMissileId))
        {
            RemoveMissileRepresent(nMissileId);
            Debug.Log("Error AddMissileRepresent Have MissileId " + nMissileId);
        }
        m_MissileRepMap[nMissileId] = MissileRep;
    }

    public static void RemoveMissileRepresent(int nMissileId)
    {
        MissileRepresent MissileRep = GetMissileRepresent(nMissileId);
        if (MissileRep == null)
        {
            return;
        }
        m_MissileRepMap.Remove(nMissileId);

        // Layer registrations are removed and m_RepObj goes back to the recycle pool before the
        // root is destroyed; the field is then cleared so the pooled object is no longer
        // referenced from here.
        RemoveAllChildLayer(MissileRep.gameObject);
        MissileRep.ClearRep();
        PreloadResource.RecycleGameObject(MissileRep.m_RepObj, RecycleResType.recycle_type_normal);
        MissileRep.m_RepObj = null;
        GameObject.Destroy(MissileRep.gameObject);
    }

    #endregion

    #region NpcShow

    static public bool IsShowRepNpc(int nNpcID)
    {
        if (m_hashShowRepNpc.Contains(nNpcID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Any change to the show set forces a distance re-sort in the next Activity call.
    /// </summary>
    static public void AddShowRepNpc(int nNpcID)
    {
        m_hashShowRepNpc.Add(nNpcID);
        m_bUpateShowRepNpc = true;
    }

    static public void ClearShowRepNpc()
    {
        m_hashShowRepNpc.Clear();
        m_bUpateShowRepNpc = true;
    }

    public static void ClearCanLoadResPath()
    {
        if (m_dicCanLoadResPath == null || m_TotalLoadResPath == null)
        {
            return;
        }
        m_dicCanLoadResPath.Clear();
        m_TotalLoadResPath.Clear();
    }

    /// <summary>
    /// Marks an update only when a value actually changes, then stores both values.
    /// </summary>
    public static void SetCanLoadResPath(int nFactionCount, int nCount)
    {
        if (nCount != m_nCanLoadResPath || nFactionCount != m_nCanLoadMaxFaction)
        {
            m_bUpdateLoadResPath = true;
        }
        m_nCanLoadMaxFaction = nFactionCount;
        m_nCanLoadResPath = nCount;
    }

    public static void SetOpenCanLoadResPath(bool bOpen)
    {
        m_bOpenCanLoadResPath = bOpen;
    }

    public static void SetGameObjectTrueName(bool bOpen)
    {
        m_bGameObjectTrueName = bOpen;
    }

    /// <summary>
    /// Buckets paths by nFaction % m_nCanLoadMaxFaction, creating empty buckets on demand. For
    /// example, with a limit of 4, faction 6 shares bucket 2 with faction 2; a negative faction
    /// gives a negative remainder and its own bucket, and a limit of 0 throws
    /// DivideByZeroException.
    /// </summary>
    public static HashSet<string> GetHashCanLoadResPath(int nFaction)
    {
        if (m_dicCanLoadResPath == null)
        {
            return null;
        }

        int nIndex = nFaction % m_nCanLoadMaxFaction;
        HashSet<string> hashPath = null;
        if (!m_dicCanLoadResPath.TryGetValue(nIndex, out hashPath))
        {
            hashPath = new HashSet<string>();
            m_dicCanLoadResPath[nIndex] = hashPath;
        }

        return hashPath;
    }

    /// <summary>
    /// A path is allowed if it is in any bucket (through the total set) or in this faction's
    /// bucket; null or empty paths never are. The lookup creates the faction's bucket when it does
    /// not exist.
    /// </summary>
    public static bool IsCanLoadResPath(int nFaction, string szPath)
    {
        if (szPath == null || szPath == String.Empty || m_TotalLoadResPath == null)
        {
            return false;
        }

        HashSet<string> hashPath = GetHashCanLoadResPath(nFaction);

        if (hashPath == null)
        {
            return false;
        }

        if (m_TotalLoadResPath.Contains(szPath) || hashPath.Contains(szPath))
        {
            return true;
        }
        return false;
    }

    public static int CanLoadResPathCount(int nFaction)
    {
        HashSet<string> hashPath = GetHashCanLoadResPath(nFaction);
        if (hashPath == null)
        {
            return 0;
        }

        return hashPath.Count;
    }

    /// <summary>
    /// Adds the path both to the faction's bucket and to the total set; the Contains checks only
    /// skip adding what is already present.
    /// </summary>
    public static void AddCanLoadResPath(int nFaction, string szPath)
    {
        if (szPath == null || szPath == String.Empty)
        {
            return;
        }

        HashSet<string> hashPath = GetHashCanLoadResPath(nFaction);

        if (hashPath == null)
        {
            return;
        }

        if (!hashPath.Contains(szPath))
        {
            hashPath.Add(szPath);
        }

        if (!m_TotalLoadResPath.Contains(szPath))
        {
            m_TotalLoadResPath.Add(szPath);
        }
    }

    public static void SetMaxShowNpcCount(int nCount)
    {
        m_nMaxShowNpcCount = nCount;
    }

    public static void SetUseLowRes(bool bUseLowRes)
    {
        m_bUseLowRes = bUseLowRes;
    }

    public static void SetShowNpcClearRes(bool bShowClear)
    {
        m_bShowNpcClearRes = bShowClear;
    }

    public static void SetShowNpcClearType(int nType)
    {
        m_nShowNpcClearType = nType;
    }

    public static void SetEffectRootPosType(int nType)
    {
        m_nEffectRootPosType = nType;
    }

    /// <summary>
    /// Low frame rate forces low-res: at the default limit of 25, a render FPS of 25 or less
    /// returns true even when m_bUseLowRes is false.
    /// </summary>
    public static bool IsUseLowRes()
    {
        if (Main.m_nRenderFPS <= m_nUseLowEffectFPS)
        {
            return true;
        }
        return m_bUseLowRes;
    }

    // 设置显示是哪些npc
    public static void Activity()
    {
        // Every m_nGameFPS * 30 logic frames the render FPS is sampled; at 15 or below the cap
        // becomes half the base, for example 20 gives 10, and otherwise the override is cleared.
        // Between samples the last decision stays in force.
        int nMaxShowCount = m_nMaxShowNpcCount;
        if (GameWorld.m_nLogicFrame % (GameWorld.m_nGameFPS * 30) == 0)
        {
            if (Main.m_nRenderFPS <= 15)
            {
                m_nLastFPSShowNpcCount = m_nMaxShowNpcCount / 2;
                m_nLastFPSShowNpcCount = Math.Max(0, m_nLastFPSShowNpcCount);

            }
            else
            {
                m_nLastFPSShowNpcCount = -1;
            }
        }

        if(m_nLastFPSShowNpcCount >= 0)
        {
            nMaxShowCount = m_nLastFPSShowNpcCount;
        }

        SortedList<double, int> SortedDistList = null;
        int nNpcCount = m_NpcRepMap.Count;
        // A full re-sort happens when the cap changed since the last pass, every m_nGameFPS * 20
        // logic frames, or when the show set is dirty, and never while m_bShowAllObj is false; the
        // dirty flag is cleared only when the re-sort actually runs.
        if (m_nLastShowNpcCount != nMaxShowCount || GameWorld.m_nLogicFrame % (GameWorld.m_nGameFPS * 20) == 0 || m_bUpateShowRepNpc)
        {
            if(m_bShowAllObj)
            {
                SortedDistList = new SortedList<double, int>();
                m_bUpateShowRepNpc = false;
            }
        }

        // Each NPC pulls its rep data before animating, so Activity works on the current frame's
        // state.
        foreach (NpcRepresent Rep in m_NpcRepMap.Values)
        {
            // 处理数据变量的更新
            Rep.UpdateRepData();

            // 处理动画
            Rep.Activity();

            if(SortedDistList != null && m_Player != null && Rep.IsShowActivityKind())
            {
                // The key is squared distance plus SortedDistList.Count / nNpcCount, a fraction
                // below 1 that separates equal distances. For example, with 4 NPCs, the third
                // added at distance squared 25 gets key 25.5.
                float fDist = ToolFunction.GetDistSquare(ref Rep.m_vePos, ref m_Player.m_vePos);
                float fOrder = SortedDistList.Count;
                fDist += (fOrder / nNpcCount);
                // An NPC whose key still collides is left out of the list, so its visibility is
                // not changed in this pass.
                if (!SortedDistList.ContainsKey(fDist))
                {
                    SortedDistList.Add(fDist, Rep.m_nNpcID);
                }
            }
        }

        if (SortedDistList != null)
        {
            IList<int> Values = SortedDistList.Values;
            int nCount = Values.Count;
            m_nUpdateShowNpcCount = 0;
            // Entries come in ascending distance order; the first nMaxShowCount are shown and the
            // rest hidden. For example, with a cap of 10, index 9 is visible and index 10 is
            // hidden. The player counts if it is of the ranked kind, at distance 0.
            for (int i = 0; i < nCount; i++)
            {
                NpcRepresent RepObj = GetNpcRepresent(Values[i]);
                if (RepObj != null)
                {
                    RepObj.SetNpcRepVisible((nMaxShowCount >= i + 1));
                }
            }
            m_bUpdateLoadResPath = false;
        }

        m_nLastShowNpcCount = nMaxShowCount;

        // Missiles are refreshed but are never capped or sorted.
        foreach (MissileRepresent Rep in m_MissileRepMap.Values)
        {
            Rep.UpdateRepData();
            Rep.Activity();
        }

        // 关闭场景的灰屏问题
        UpdateCloseSceneGray();
    }

    // 关闭场景的灰屏问题
    public static void UpdateCloseSceneGray()
    {
        if(m_nCloseGrayFrame <= 0)
        {
            return;
        }
        --m_nCloseGrayFrame;
        if (m_nCloseGrayFrame <= 0)
        {
            ReprentEvent.CloseSceneGray(m_nCloseGrayNpcId, (int)ECloseSceneGray.EM_CellBoxAnimationFinish, 0, 0, 0);
        }
    }

    #endregion

    // 目前只用一个材质
    public static Material GetMaterialByRender(Renderer pRenderer)
    {
        return pRenderer.sharedMaterial;
    }
    public static Material[] GetMaterialsByRender(Renderer pRenderer)
    {
        return pRenderer.sharedMaterials;
    }

    // 设置是否显示场景雾效
    public static void ShowFog(bool bShow)
    {
        RenderSettings.fog = bShow;
    }

    /// <summary>
    /// vSync is turned off first, since Unity ignores targetFrameRate while vSyncCount is above 0.
    /// </summary>
    public static void SetVSyncFPS(int nFPS)
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = nFPS;
    }

    // 设置分辨率
    public static void SetResolution(double fScale)
    {
        int nWidth = Screen.width;
        int nHeight = Screen.height;
        nWidth = (int)(nWidth * fScale);
        if(nWidth % 2 != 0)
        {
            nWidth -= 1;
        }
        nHeight = (int)(nHeight * fScale);
        if(nHeight % 2 != 0)
        {
            nHeight -= 1;
        }
        Screen.SetResolution(nWidth, nHeight, true);
    }

    #region EventProcess

    //---------------------Effect-------------------------
    private static void EffectEnd(EffectPlay EffPlay, System.Object Param)
    {
        int nLoop = (int)Param;
        if (nLoop == 1)
        {
            EffPlay.PlayAnimation(1);
        }
        else
        {
            PreloadResource.RecycleGameObject(EffPlay.gameObject, RecycleResType.recycle_type_normal);
        }  
    }

    // 当播放特效的时候，资源加载完成后
    private static void LoadEffectFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] ParamArr = param as object[];
        int nLoop = (int)ParamArr[0];
        float fX = (float)ParamArr[1];
        float fY = (float)ParamArr[2];
        float fHeight = (float)ParamArr[3];
        int nFollowNpc = (int)ParamArr[4];
        float fExtX = (float)ParamArr[5];
        float fExtY = (float)ParamArr[6];
        bool bCollEffect = (bool)ParamArr[7];
        string szEffect = (string)ParamArr[8];

        if(obj == null || !(obj is GameObject))
        {
            Debug.Log("[RepresentMgr] LoadEffectFinish Load Res Fail !! " + szEffect);
            return;
        }

        GameObject CreateObj = GameObject.Instantiate(obj as GameObject) as GameObject;
        EffectPlay pEffPlay = CreateObj.GetComponent<EffectPlay>();
        if (pEffPlay == null)
        {
            pEffPlay = CreateObj.AddComponent<EffectPlay>();
            pEffPlay.InitInfo();
        }

        // fX and fY are world offsets from the map origin, not cells; the height is added on top
        // of the map height at that point.
        Vector3 vPos = new Vector3();
        vPos.x = fX + SceneMgr.s_vCurMapInfo.x;
        vPos.z = fY + SceneMgr.s_vCurMapInfo.z;
        vPos.y = SceneMgr.GetMapHeight(vPos.x, vPos.z) + fHeight;

        CreateObj.transform.position = vPos;
        pEffPlay.m_bCollEffect = bCollEffect;
        // 当有回调的时候，是否一直需要自己播放动画的问题，在这里需要处理下
        pEffPlay.RegisterEndCallback(EffectEnd, nLoop);
        // The extra offset packs fExtX and fExtY into x and z, with fHeight as y.
        pEffPlay.m_VeExtPos = new Vector3(fExtX , fHeight, fExtY);
        pEffPlay.FollowNpc(nFollowNpc);
    }

    // 播放逻辑特效
    public static void PlayEffect(int nEffectId, int nX, int nY, int nZ)
    {
        float fX = nX * 0.01f;
        float fY = nY * 0.01f;

        CreateEffect(nEffectId, 0, fX, fY, nZ, 0);
    }

    // 当播放特效的时候，资源加载完成后
    private static void LoadRenderEffectFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] ParamArr = param as object[];
        int nLoop = (int)ParamArr[0];
        Vector3 vOffset = (Vector3)ParamArr[1];
        int bCamera = (int)ParamArr[2];

        GameObject CreateObj = GameObject.Instantiate(obj as GameObject) as GameObject;
        EffectPlay pEffPlay = CreateObj.GetComponent<EffectPlay>();
        if (pEffPlay == null)
        {
            pEffPlay = CreateObj.AddComponent<EffectPlay>();
            pEffPlay.InitInfo();
        }

        Transform ParentTran = null;
        if (CameraMgr.s_CurSceneCamera && bCamera == 1)
        {
            ParentTran = CameraMgr.s_CurSceneCamera.transform;
        }

        CreateObj.transform.parent = ParentTran;
        CreateObj.transform.localPosition = vOffset;
        CreateObj.transform.localRotation = new Quaternion();

        // 当有回调的时候，是否一直需要自己播放动画的问题，在这里需要处理下
        pEffPlay.RegisterEndCallback(EffectEnd, nLoop);
    }

    // 播放渲染层特效
    public static void PlayRenderEffect(int nEffectID, int bCamera = 0, int nX = 0, int nY = 0, int nZ = 0, int bLoop = 0)
    {
        // 设置渲染层的特效
        string szEffectRes = RepresentSetting.GetEffectRes(nEffectID, false);
        if(szEffectRes == null)
        {
            Debug.LogError("PlayCamera No Effect Res" + nEffectID);
            return;
        }

        // All three coordinates are in hundredths; the three-slot array order of loop, offset and
        // camera must match LoadRenderEffectFinish.
        float fX = nX * 0.01f;
        float fY = nY * 0.01f;
        float fZ = nZ * 0.01f;
        Vector3 vPos = new Vector3(fX, fY, fZ);

        ResourceLoader.OnFinishEventHandler OnFinish = new ResourceLoader.OnFinishEventHandler(LoadRenderEffectFinish);
        ResourceLoader.LoadResourceAsync(szEffectRes, OnFinish, new object[3] {bLoop, vPos, bCamera});
    }

    public static void CreateEffect(int nEffectID, int bLoop, float fX, float fY, 
                                    float fHeight = 0, int nFollowNpc = 0, float fExtX = 0, float fExtY = 0, 
                                    bool bCollEffect = false, bool bUseLowRes = false)
    {
        // bUseLowRes chooses the low-res variant of the effect path; a null path logs an error and
        // loads nothing.
        string szEffectRes = RepresentSetting.GetEffectRes(nEffectID, bUseLowRes);
        if (szEffectRes == null)
        {
            Debug.LogError("No Effect Res" + nEffectID);
            return;
        }

        ResourceLoader.OnFinishEventHandler OnFinish = new ResourceLoader.OnFinishEventHandler(LoadEffectFinish);
        ResourceLoader.LoadResourceAsync(szEffectRes, OnFinish, new object[9] {bLoop, fX, fY, fHeight, 
                                            nFollowNpc, fExtX, fExtY, bCollEffect, szEffectRes});
    }

    // 播放场景动画
    public static void PlaySceneAnimation(string szSubObjName, string szAnimationName, float fSpeed = 1.0f, bool bFinishHide = false, bool bCallback = false)
    {
        if (SceneMgr.MapObject == null)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("play scene animation [{0}, {1}] fail !! SceneMgr.MapObject is null !!", szSubObjName, szAnimationName));
            return;
        }

        if (!SceneMgr.s_dicAniMap.ContainsKey(szSubObjName))
        {
            CoreDll.Log(CLogType.eLogError, String.Format("play scene animation [{0}, {1}] fail !! animation obj can not find !!", szSubObjName, szAnimationName));
            return;
        }

        SceneAniCache sceneAni = SceneMgr.s_dicAniMap[szSubObjName];
        sceneAni.gameObject.SetActive(true);
        
        // A speed of zero or below falls back to 1.
        sceneAni.animation[szAnimationName].speed = (fSpeed> 0.0f ? fSpeed : 1.0f);
        sceneAni.animation.CrossFade(szAnimationName);

		if(bFinishHide || bCallback)
        {
			// The finish time is the clip length divided by the speed; for example, a 3-second
			// clip at speed 1.5 finishes after 2 seconds.
			sceneAni.sceneAniControl.SetFinishTime(szAnimationName, 
                     sceneAni.animation[szAnimationName].length / sceneAni.animation[szAnimationName].speed,
                     bFinishHide,
                     bCallback);
		}
	}

    /// <summary>
    /// Uses GameObject.Find, which only finds active objects. It returns the clip's unscaled length
    /// whatever the speed, and 0 when the object or component is missing.
    /// </summary>
    public static float PlayActivedSceneAnimation(string szSubObjName, string szAnimationName, bool bInQueue = false, float fCrossFade=0, float fSpeed = 0.0f)
    {
        GameObject AniObj = GameObject.Find(szSubObjName);
        if (!AniObj)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("PlayActivedSceneAnimation [{0}, {1}] fail !! animation obj can not find !!", szSubObjName, szAnimationName));
            return 0.0f;
        }

        Animation Ani = AniObj.GetComponent<Animation>();
        if (!Ani)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("PlayActivedSceneAnimation [{0}, {1}] fail !! animation componet can not find !!", szSubObjName, szAnimationName));
            return 0.0f;
        }

        Ani[szAnimationName].speed = (fSpeed > 0.0f ? fSpeed : 1.0f);

        if(bInQueue)
        {
            // A crossfade time below 0.1 is treated as none and simply queues the clip.
            if(fCrossFade < 0.1)
            {
                Ani.PlayQueued(szAnimationName);
            }
            else
            {
                Ani.CrossFadeQueued(szAnimationName, fCrossFade);
            }
        }
        else
        {
            Ani.Play(szAnimationName);
        }
        
        return Ani[szAnimationName].clip.length;
    }

    // Activeness场景动画时强行结束到最后一帧 （主要是为了播放起来的时候不会看到起始帧的闪跳效果）
    public static void SetActivedSceneAnimationEnd(string szSubObjName, string szAnimationName)
    {
		GameObject AniObj = GameObject.Find(szSubObjName);
		if(!AniObj)
        {
			CoreDll.Log(CLogType.eLogError, String.Format("SetActivedSceneAnimationEnd[{0}, {1}] fail !! animation obj can not find !!", szSubObjName, szAnimationName));
			return;
        }

        Animation Ani = AniObj.GetComponent<Animation>();
        if (!Ani)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetActivedSceneAnimationEnd [{0}, {1}] fail !! animation componet can not find !!", szSubObjName, szAnimationName));
            return;
        }

        AnimationState aniState = Ani[szAnimationName];
        if (aniState == null)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetActivedSceneAnimationEnd [{0}, {1}] fail !! aniState Name can not find !!", szSubObjName, szAnimationName));
            return;
        }

        // Setting time to the full length puts the state on its last frame without playing it.
        aniState.time = aniState.length;      
    }

    // 改变播放方式
    public static void ChangeSceneAnimationWrapMode(string szSubObjName, string szAnimationName,int wrapMode)
    {
        GameObject AniObj = GameObject.Find(szSubObjName);
        if (!AniObj)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("ChangeSceneAnimationWrapMode [{0}, {1}] fail !! animation obj can not find !!", szSubObjName, szAnimationName));
            return;
        }

        Animation Ani = AniObj.GetComponent<Animation>();
        if (!Ani)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("ChangeSceneAnimationWrapMode [{0}, {1}] fail !! animation componet can not find !!", szSubObjName, szAnimationName));
            return;
        }
        // The int is cast directly to UnityEngine.WrapMode, so callers must pass that enum's
        // numeric values.
        Ani[szAnimationName].wrapMode = (WrapMode)wrapMode;
        
    }

    // 设置场景动画激活激活
    public static void SetSceneObjAnimatorEnable(string szSubObjName, bool bEnable, string szAniName = null)
    {
        if (SceneMgr.MapObject == null || szSubObjName == null)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetSceneObjAnimatorEnable [{0}] fail !! SceneMgr.MapObject is null !!", szSubObjName));
            return;
        }

        // Transform.Find takes a path relative to the map root and, unlike GameObject.Find, also
        // finds inactive children.
        Transform AniTransform = SceneMgr.MapObject.transform.Find(szSubObjName);
        if (AniTransform != null)
        {
            Animator ani = AniTransform.GetComponent<Animator>();
            if (ani != null)
            {
                ani.enabled = bEnable;
                if(bEnable)
                {
                    // Enabling restarts the named state from normalized time 0 on any layer;
                    // disabling leaves the Animator where it stopped.
                    ani.Play(szAniName, -1, 0.0f);
                }
            } 
        }
    }

    // 设置场景模型显示
    public static void SetSceneObjActive(string szSubObjName, bool bActive)
    {
        if(SceneMgr.MapObject == null || szSubObjName == null)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetSceneObjActive [{0}] fail !! SceneMgr.MapObject is null !!", szSubObjName));
            return;
        }

        Transform SubObj = SceneMgr.MapObject.transform.Find(szSubObjName);
        if(SubObj != null)
        {
            SubObj.gameObject.SetActive(bActive);
            if(bActive)
            {
                // Delay components, including inactive ones, are started again only when the
                // object is shown.
                Delay[] arrDelay = SubObj.GetComponentsInChildren<Delay>(true);
                if(arrDelay != null)
                {
                    for(int i = 0; i < arrDelay.Length; i++)
                    {
                        Delay delay = arrDelay[i];
                        delay.PlayDelay();
                    }
                }
            }
        }
    }
    // 设置场景模型是否显示
    public static void SetActivedChildObjActive(string szObjName, bool bActive)
    {
        GameObject SubObj = GameObject.Find(szObjName);
        if (!SubObj)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetActivedChildObjActive [{0}] fail !! animation obj can not find !!", szObjName));
            return;
        }
        // Only direct children are toggled; the named object and deeper descendants keep their own
        // active state.
        foreach (Transform child in SubObj.transform)
        {
            child.gameObject.SetActive(bActive);
        }
    }
    // 设置场景模型位置
    public static void SetSceneObjPostion(string szSubObjName, float x, float y, float z, float rX, float rY, float rZ)
    {
        GameObject SubObj = GameObject.Find(szSubObjName);
        if (!SubObj)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetSceneObjPostion [{0}] fail !! SceneMgr.MapObject is null !!", szSubObjName));
            return;
        }
        // Position and Euler rotation are both local to the object's parent.
        SubObj.transform.localPosition = new Vector3(x, y, z);
        SubObj.transform.localEulerAngles = new Vector3(rX, rY, rZ);
    }

    // 获取场景对象相对于父物体的位置
    public static Vector3 GetSceneObjPostion(string szSubObjName)
    {
        GameObject SubObj = GameObject.Find(szSubObjName);
        if (!SubObj)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetSceneObjPostion [{0}] fail !! SceneMgr.MapObject is null !!", szSubObjName));
            return new Vector3();
        }
        // A missing object returns a zero vector, which cannot be told apart from a real local
        // position at the origin.
        return SubObj.transform.localPosition;
    }

    // 获取场景对象相对于父物体的旋转角度
    public static Vector3 GetSceneObjRotation(string szSubObjName)
    {
        GameObject SubObj = GameObject.Find(szSubObjName);
        if (!SubObj)
        {
            CoreDll.Log(CLogType.eLogError, String.Format("SetSceneObjPostion [{0}] fail !! SceneMgr.MapObject is null !!", szSubObjName));
            return new Vector3();
        }
        return SubObj.transform.localEulerAngles;
    }

    // 设置npc头顶
    public static void SetAvatarHeadVisable(int nNpcID, bool bShow)
    {
        NpcRepresent RepNpc = GetNpcRepresent(nNpcID);
        if (RepNpc == null)
        {
            return;
        }

        RepNpc.ShowHeadUI(bShow);
    }

    // 是否绑定血条
    public static void SetNpcBloodVisable(int nNpcID, bool bShow)
    {
        NpcRepresent RepNpc = GetNpcRepresent(nNpcID);
        if (RepNpc == null)
        {
            return;
        }

        RepNpc.SetBloodVisable(bShow);
    }
    #endregion

    //------------------测试功能-------------------
    public static void TestSceneRep(int nNpcID, int nEffect)
    {
        NpcRepresent RepNpc = GetNpcRepresent(nNpcID);
        if(RepNpc)
        {
            RepNpc.ChangeAllLayer(LayerMask.NameToLayer("SceneRep"));
            RepNpc.SetSceneMaskColor(new Color(0,0,0,0));
        }

        if(nEffect > 0)
        {
            CameraMgr.CreateSceneRepCamera();
        }
    }

	public static bool HaveShaderByName(string szShaderName)
	{
		Shader pShader = Shader.Find(szShaderName);
		if(pShader == null)
		{
			return false;
		}
		return true;
	}

    public static Vector3 GetNpcScreenPosToUi(int nNpcId)
    {
        Vector3 vResult = new Vector3(0, 0, 0);
        NpcRepresent RepNpc = GetNpcRepresent(nNpcId);

        if (RepNpc == null)
        {
            return vResult;
        }

        // The NPC's position is mapped into the scene camera's viewport and back out through the
        // UI camera; the viewport z, the distance from the scene camera, becomes the depth used by
        // the UI camera.
        Vector3 vViewPort = CameraMgr.s_CurSceneCamera.WorldToViewportPoint(RepNpc.gameObject.transform.position);
        Camera UiCamera = CameraMgr.GetUiCamera();
        vResult = UiCamera.ViewportToWorldPoint(vViewPort);

        return vResult;
    }
    // 显示隐藏当前所有的物体
    public static void ShowAllRepresentObj(bool bShow)
    {
        // The flag is held true while every SetVisible call runs and only then set to bShow.
        m_bShowAllObj = true;
        foreach(NpcRepresent RepNpc in m_NpcRepMap.Values)
        {
            RepNpc.SetVisible(bShow);
        }

        foreach(MissileRepresent RepMissile in m_MissileRepMap.Values)
        {
            RepMissile.SetVisible(bShow);
        }
        m_bShowAllObj = bShow;

        // Hiding or showing everything also stops the other sounds and the camera shake, and
        // replays the gray-scene event if a gray NPC is recorded.
        SoundManager.StopOtherAllSound();

        CameraMgr.StopShake();

        if(m_nGrayNpcID > 0)
        {
            ReprentEvent.OnEevent((int)EReptFunc.GraySceneEffect, m_nGrayNpcID, m_nSelfGray, 0, 0, 0);
        }
    }

    // 显示隐藏当前所有的物体
    public static void ShowNpcRepresentObj(int nNpcId, bool bShow)
    {
        NpcRepresent RepNpc = GetNpcRepresent(nNpcId);
        if(RepNpc == null)
        {
            return;
        }

        // The global flag is saved, held true during this one SetVisible call, and then put back.
        bool bCurShowAllObj = m_bShowAllObj;
        m_bShowAllObj = true;
        RepNpc.SetVisible(bShow);
        m_bShowAllObj = bCurShowAllObj;
    }

    // 获取画质的设置实际是质量的设置
    public static int GetQualityLevel()
    {
        return QualitySettings.GetQualityLevel();
    }

    //设置质量名字对应的值
    public static void ApplyQualityLevel(int nIndex)
    {
        int nCurLvl = GetQualityLevel();
        // Calls SetQualityLevel with applyExpensiveChanges set to true, and only when the index
        // differs from the current level.
        if (nIndex != nCurLvl)
        {
            QualitySettings.SetQualityLevel(nIndex, true);
        }
    }

    //根据质量名字获取对应的值
    public static int GetQualityIndex(string szName)
    {
        // Returns 0 when the name is not found, the same value as the first quality level.
        string[] qualityNames = QualitySettings.names;
        for (int n = 0; n < qualityNames.Length; n++)
        {
            if (qualityNames[n] == szName)
                return n;
        }
        return 0;
    }

    //设置全局shader LOD值（可根据硬件来做LOD等级）
    public static void SetShaderGlobalMaximumLOD(int nLOD)
    {
        Shader.globalMaximumLOD = nLOD;
    }

    //显示隐藏武器插槽特效
    public static void ChangeWeaponState(GameObject obj, int nWeaponState)
    {
        if (obj == null)
            return;
        
        // Includes inactive WeaponEffect objects; any non-zero state shows them and 0 hides them.
        WeaponEffect[] weapons = obj.GetComponentsInChildren<WeaponEffect>(true);
        for (int i = 0; i < weapons.Length; ++i)
        {
            weapons[i].gameObject.SetActive((nWeaponState != 0));
        }
    }
}
