/*
 * Loads game maps on requests from the native core, converts between logic grid positions and
 * world positions, and prepares each newly loaded scene. Init registers LoadMap, BindPlayerObj and
 * IsLoadScene as native callbacks and reads the environment table. LoadMap records the target
 * scene and its origin, then either loads it directly or first loads the "Loading" scene.
 * OnLevelWasLoaded runs once per scene load: on "Loading" it starts the real load, and on the real
 * map it sets layers, animations, lights and cull objects, then reports completion. Environment
 * changes load lightmap textures asynchronously and apply them once the last one arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LuaInterface;
using CoreInterface;


class SceneMgr
{
    /// <summary>
    /// The ray in GetMapHeight starts at height 100 and goes down for this length, so it can hit
    /// map surfaces between y = 100 and y = -100.
    /// </summary>
    public const float RAY_MAX_LENGTH = 200.0f;

    /// <summary>
    /// Stays -1 until the first LoadMap; 0 marks the stand-alone map, which loads directly and is
    /// handled differently in IsStandAlone, UpdateLight and OnLevelWasLoaded.
    /// </summary>
    public static int s_nMapTemplateID = -1;
    public static int s_nEnvironmentID = 0;
    public static int s_nCurUseEnvID = 0;

    /// <summary>
    /// Set by LoadMap and cleared by OnLevelWasLoaded when the real map finishes; the native core
    /// reads it through IsLoadScene.
    /// </summary>
    public static bool s_bOnLoadingScene = false;

    /// <summary>
    /// The delegates are kept in static fields so they are not garbage collected while native code
    /// still holds them as callbacks.
    /// </summary>
    static CoreInterface.CoreDll.SubWorldCallback m_fnLoadMap;
    static CoreInterface.CoreDll.SubWorldCallback m_fnBindPlayerObj;
    static CoreInterface.CoreDll.IsLoadSceneCallback m_fnIsLoadSceneCallback;

    /// <summary>
    /// x and z are the world origin of logic coordinate (0,0), and y is the fallback height when
    /// the ground raycast misses; filled from the map's info.ini.
    /// </summary>
    public static Vector3 s_vCurMapInfo;
    public static GameObject MapObject = null;
    /// <summary>
    /// Keyed by GameObject name, so two animated objects with the same name keep only the one found
    /// last.
    /// </summary>
    public static Dictionary<string, SceneAniCache> s_dicAniMap = new Dictionary<string, SceneAniCache>();
    public static long s_LoadTime = 0;
    public static long s_StartLoadTime = 0;
    public static long s_EndLoadTime = 0;

    //--------------------------------------------
    //  Init
    //--------------------------------------------
    public static void Init()
    {
        // Resets the cull and lightmap state before the callbacks are registered, so the first map
        // load starts from a known state.
        s_nEnvironmentID = 0;
        s_nCurUseEnvID = 0;
        s_ArryCullGameObj = null;
        s_bCullObjVisible = true;
        s_nLoadLightCount = 0;
        s_bStandAlone = true;

        // Must run before any ChangeEnvironment, because GetLightMappingTemplate reads the
        // dictionary it creates.
        LoadEnvironment();

        m_fnLoadMap = new CoreInterface.CoreDll.SubWorldCallback(LoadMap);
        // Ids 1 and 2 select which native sub-world event each delegate receives: 1 loads a map
        // and 2 binds the player object.
        CoreInterface.CoreDll.RegisterSubWorldCallback(1, m_fnLoadMap);
        m_fnBindPlayerObj = new CoreInterface.CoreDll.SubWorldCallback(BindPlayerObj);
        CoreInterface.CoreDll.RegisterSubWorldCallback(2, m_fnBindPlayerObj);
        m_fnIsLoadSceneCallback = new CoreInterface.CoreDll.IsLoadSceneCallback(IsLoadScene);
        CoreInterface.CoreDll.RegisterIsLoadSceneCallback(m_fnIsLoadSceneCallback);
        CameraMgr.Init();
    }
    public static void Activate()
    {
    }

    public static bool IsStandAlone()
    {
        // Template 0 always counts as stand-alone; every other map uses the s_bStandAlone flag.
        if (s_nMapTemplateID == 0)
        {
            return true;
        }
        return s_bStandAlone;
    }

    public static float GetMapHeight(float fPosX, float fPosZ, bool bQGLayer = false)
    {
        // Starts with the map's default height, so the result falls back to that height when
        // nothing on the Map layer (or MapQG layer, if requested) is under the point.
        float fMapHeight = s_vCurMapInfo.y;
        RaycastHit hitInfo;
        Ray ray = new Ray(new Vector3(fPosX, 100, fPosZ), Vector3.down);
        int mask = 1 << LayerMask.NameToLayer("Map");
        if (bQGLayer)
            mask |= 1 << LayerMask.NameToLayer("MapQG");
        if (Physics.Raycast(ray, out hitInfo, RAY_MAX_LENGTH, mask))
        {
            fMapHeight = hitInfo.point.y;
        }
        return fMapHeight;
    }

    public static Vector3 LogicPos2MapPos(float fPosX, float fPosY, bool bQGLayer = false)
    {
        // Scales logic units by LOGIC_POS_CELL and offsets by the map origin; the logic Y axis
        // becomes world Z, and the height comes from a downward raycast at that spot.
        float fMapX = fPosX * GameDataDef.LOGIC_POS_CELL + s_vCurMapInfo.x;
        float fMapZ = fPosY * GameDataDef.LOGIC_POS_CELL + s_vCurMapInfo.z;
        float fMapHeight = GetMapHeight(fMapX, fMapZ, bQGLayer);
        return new Vector3(fMapX, fMapHeight, fMapZ);
    }

    public static Vector2 MapPos2LogicPos(float fPosX,float fPosZ)
    {
        // Inverse of LogicPos2MapPos for x and z only; the height is dropped, and results can be
        // fractional.
        float fLogicX = (fPosX - s_vCurMapInfo.x)/GameDataDef.LOGIC_POS_CELL;
        float fLogicZ = (fPosZ - s_vCurMapInfo.z) / GameDataDef.LOGIC_POS_CELL;
        return new Vector2(fLogicX, fLogicZ);
    }

    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.IsLoadSceneCallback))]
    public static bool IsLoadScene()
    {
        return s_bOnLoadingScene;
    }


    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.SubWorldCallback))]
    public static void BindPlayerObj(string szParam1, string szParam2, string szParam3, int nPlayerID)
    {
        // The represent must already exist for this player ID; otherwise an error is logged and
        // the camera target stays as it was.
        NpcRepresent npcRep = RepresentMgr.GetNpcRepresent(nPlayerID);
        if (npcRep == null)
        {
            Debug.LogError("BindPlayerObj is null " + nPlayerID);
            return;
        }
        CameraMgr.s_TargetObj = npcRep;
        RepresentMgr.AddDirectionEffectToPlayer(nPlayerID);
    }

    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.SubWorldCallback))]
    public static void LoadMap(string szMapName, string szCameraName, string szInfoName, int nMapTemplateID)
    {
        //Logic call this func to load map
        s_LoadTime = ToolFunction.GetTickCount();//计算加载时间(包括黑屏和display更新时间)

        s_nMapTemplateID = nMapTemplateID;
        s_bOnLoadingScene = true;
        // Both environment IDs are zeroed, so the new map starts with no environment applied until
        // one is requested.
        s_nEnvironmentID = 0;
        s_nCurUseEnvID = 0;

        CameraMgr.s_CurSceneCameraName = szCameraName;
        CameraMgr.s_CurSceneCamera = null;

        //通知Represent 切换场景了  清空所有的目标角色flag  player将会再次隐藏
        RepresentMgr.ClearTargetPeopleFlag();
        //资源被切换了 需要把缓冲队列中的资源回收 删除
        PreloadResource.ClearRecycleQueue();
     
        //只要不是单机 都需要加载场景中间跳转过场景
        szDstLevelName = szMapName;
        // Template 0 loads its scene directly. Other maps first load the "Loading" scene
        // synchronously, and OnLevelWasLoaded then starts the async load of szDstLevelName, which
        // is why that field is set just above.
        if (0 == nMapTemplateID)
        {
            ResourceLoader.LoadSceneAsync(szMapName);
        }
        else
        {
            SceneManager.LoadScene("Loading");
        }

        //Change Map时 及时清除Npc额外效果
        ItemObjMgr.OnChangeMap();

        //加载地图信息
        if (0 != nMapTemplateID)
        {
            // Only non-zero templates read an info.ini; for template 0 the previous s_vCurMapInfo
            // values stay. BeginPosY is stored in z because logic Y maps to world Z.
            IniFile infoIni = new IniFile();
            infoIni.Load("Setting/Map/" + szInfoName + "/info.ini", true);

            infoIni.GetFloat("Setting", "BeginPosX", out s_vCurMapInfo.x);
            infoIni.GetFloat("Setting", "BeginPosY", out s_vCurMapInfo.z);
            infoIni.GetFloat("Setting", "Height", out s_vCurMapInfo.y);
        }
    }

    public static void OnLevelWasLoaded()
    {
        string szCurScene = SceneManager.GetActiveScene().name;
        Debug.Log("[SceneMgr] OnLevelWasLoaded: " + szCurScene);

        // The first callback on the two-step path: it starts the real map load and returns, so the
        // setup below runs only when the real map's scene is active.
        if (szCurScene == "Loading")
        {
            ResourceLoader.LoadSceneAsync(szDstLevelName, true);
            LuaManager.Call("Loading:StartLoadScene");
            return;
        }

        if (SoundManager.m_bClearSoundBank)
            SoundManager.Clear();
        System.GC.Collect();

        s_LoadMapAsyncOperation = null;
        // Clearing this here ends the loading state that the native side sees through IsLoadScene.
        s_bOnLoadingScene = false;

        // Zeroing the current ID lets ChangeEnvironment reapply the same environment to the new
        // scene instead of returning early because the ID is unchanged.
        s_nCurUseEnvID = 0;
        if (s_nEnvironmentID > 0)
            ChangeEnvironment(s_nEnvironmentID);

        {
            // UpdateMapObjLayer must run first, because it sets MapObject, which
            // UpdateMapAnimationInfo reads.
            UpdateMapObjLayer();
            UpdateMapAnimationInfo();
            UpdateLight();
            UpdateCullObj();
            CameraMgr.InitSceneCamera();
        }

        //通知上层逻辑已经换图完成
        if (0 == s_nMapTemplateID)
            LuaManager.Call("Map:OnMapLoaded", s_nMapTemplateID);

        // Now the ticks from LoadMap to this point, covering the Loading scene and display
        // updates.
        s_LoadTime = ToolFunction.GetTickCount() - s_LoadTime;
        ReprentEvent.OnLogicReptEvent(LogicRepEventDef.logic_rep_load_map_finish, 0, 0, 0, 0);

        ResourceLoader.OnSceneLoadOver(szDstLevelName);
    }
    //--------------------------------------------
    //  更新地图动画
    //--------------------------------------------
    public static void UpdateMapAnimationInfo()
    {
        //动画都放在场景对象下
        if (MapObject == null)
            return;

        // Cleared before filling, so entries from the previous map do not remain.
        s_dicAniMap.Clear();

        //获得动画控制对象脚本
        Animation[] aniArry = MapObject.GetComponentsInChildren<Animation>();
        for(int i=0;i<aniArry.Length;i++)
        {
            SceneAniCache sceneAni = new SceneAniCache();
            sceneAni.animation = aniArry[i];
            sceneAni.gameObject = aniArry[i].gameObject;
            // A SceneAniControl is added to every animated object each time this runs; the cache
            // keeps the animation, its object and the new control together.
            sceneAni.sceneAniControl = sceneAni.gameObject.AddComponent(typeof(SceneAniControl)) as SceneAniControl;
            s_dicAniMap[sceneAni.gameObject.name] = sceneAni;
        }
    }

    //--------------------------------------------
    //  更新地图对象层级
    //--------------------------------------------
    public static void UpdateMapObjLayer()
    {
        long lStartTime = ToolFunction.GetTickCount();

        // The first of these root names that exists in the scene becomes MapObject, tried in this
        // order.
        string[] szFindName = new string[]{"/scene","/Scene","/scenes","/Scenes"};
        int count=szFindName.Length;
  
        MapObject = null;
        for(int i=0;i<count && MapObject == null;i++)
        {
            MapObject=GameObject.Find(szFindName[i]);
        }
        if(MapObject==null)
        {
            Debug.LogError("map object can not find !!");
            return;
        }

        // MapObject stays set even when the layer update is skipped, so the animation update still
        // works.
        if(RepresentMgr.m_bNotUpdateMapLayer)
        {
            return ;
        }
        
        // Passing true includes inactive children, so renderers that are hidden at load time are
        // also changed.
        Renderer[] pArryRenderer = MapObject.GetComponentsInChildren<Renderer>(true);
        if (pArryRenderer != null && pArryRenderer.Length > 0)
        {
            int nCount = pArryRenderer.Length;
            // i counts down from the array length while j indexes forward, so every renderer is
            // visited exactly once.
            for (int i = nCount, j = 0; i > 0; --i, ++j)
            {
                Renderer pRenderer = pArryRenderer[j];
                pRenderer.castShadows = false;
                pRenderer.receiveShadows = false;
                pRenderer.sortingOrder = -1;
            }
        }

        long lCostTime = ToolFunction.GetTickCount() - lStartTime;

        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, "UpdateMapObjLayer Tick Time : ", lCostTime);
    }

    public static void UpdateLight()
    {
        int nLightCount = 0;
        // The stand-alone map allows 3 per-pixel lights; every other map allows none.
        if (0 == s_nMapTemplateID)
        {
            nLightCount = 3;
        }
        if (QualitySettings.pixelLightCount != nLightCount)
        {
            QualitySettings.pixelLightCount = nLightCount;
        }

        // FindObjectsOfType returns only active lights, and all of them are switched off.
        UnityEngine.Light[] pArryLight = UnityEngine.Object.FindObjectsOfType<Light>();
        if (pArryLight == null || pArryLight.Length <= 0)
        {
            return;
        }
        int nLightArryCount = pArryLight.Length;
        for (int i = 0; i < nLightArryCount; i++)
        {
            pArryLight[i].gameObject.SetActive(false);
        }

        // Only templates 0 and 1 turn the lights under the Npclight root back on; other maps keep
        // all scene lights off.
        if (0 == s_nMapTemplateID || 1 == s_nMapTemplateID)
        {
            string[] szFindName = new string[] { "/Npclight", "/NpcLight" };
            int count = szFindName.Length;

            GameObject pNpclight = null;
            for (int i = 0; i < count && pNpclight == null; i++)
            {
                pNpclight = GameObject.Find(szFindName[i]);
            }
            if (pNpclight != null)
            {
                Light[] pArryNpclight = pNpclight.GetComponentsInChildren<Light>(true);
                if (pArryNpclight != null)
                {
                    for (int i = 0; i < pArryNpclight.Length; ++i)
                    {
                        pArryNpclight[i].gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    //--------------------------------------------
    //  更新碰撞对象
    //--------------------------------------------
    public static void UpdateCullObj()
    {
        // The array is cached so later SetAllCullObj calls can act on these objects without
        // another tag search.
        s_ArryCullGameObj = GameObject.FindGameObjectsWithTag("CullObj");
        // A hide request made before or during the load is applied to the new scene's objects.
        if (!s_bCullObjVisible)
            SetAllCullObj(s_bCullObjVisible);
    }

    //------------------------------------------------
    //  设置场景碰撞对象可见 可见隐藏
    //------------------------------------------------
    public static void SetAllCullObj(bool bVisible)
    {
        // The flag is stored even when no objects are cached, so UpdateCullObj can apply it after
        // the next load.
        s_bCullObjVisible = bVisible;

        if (s_ArryCullGameObj == null || s_ArryCullGameObj.Length <= 0)
        {
            return;
        }

        int nCount = s_ArryCullGameObj.Length;
        for (int i = 0; i < nCount; i++)
        {
            s_ArryCullGameObj[i].SetActive(bVisible);
        }
    }
    //--------------------------------------------
    //  环境光照处理
    //--------------------------------------------
    public static Dictionary<int, EnvironmentTemplate> s_EnvironmentSetting;

    public static void LoadEnvironment()
    {
        s_EnvironmentSetting = new Dictionary<int, EnvironmentTemplate>();
        TabFile TbFile = new TabFile();
        // If the table cannot be loaded the dictionary stays empty, so every ChangeEnvironment
        // call logs an error and changes nothing.
        if (!TbFile.LoadFile("Setting/Map/Environment.tab")) return;
        int nRowCount = TbFile.nRowCount;
        // Reading starts at row 2 and includes nRowCount; a later row with the same EnvID replaces
        // the earlier one.
        for (int i = 2; i <= nRowCount; i++)
        {
            EnvironmentTemplate pTemplate = new EnvironmentTemplate(TbFile, i);
            s_EnvironmentSetting[pTemplate.m_nID] = pTemplate;
        }
    }

    public static UnityEngine.AsyncOperation s_LoadMapAsyncOperation = null;
    public static string szDstLevelName = "";
    //------------------------------------------------------
    //光照贴图结构
    //------------------------------------------------------
    public static GameObject[] s_ArryCullGameObj = null;     //场景切换  资源还没有加载完成时  锁定场景中的CullObj对象
    public static bool s_bCullObjVisible = true;        //场景加载完成前  是否隐藏碰撞对象

    /// <summary>
    /// Counts lightmap loads still pending; it is set to -1 after the lightmaps are applied.
    /// </summary>
    public static int s_nLoadLightCount = 0;
    public static LightmapData[] s_ArryLightmapData = null;
    public static bool s_bStandAlone = true;

    //------------------------------------------------------
    //加载光照贴图
    //------------------------------------------------------
    public static void LoadLightMappingFinish(System.Object obj, System.Object param)
    {
        // Params come from ChangeEnvironment as {far/near flag, lightmap index}; a flag of 0 means
        // far, any other value means near.
        object[] Params = (object[])param;
        int nIdx = (int)Params[1];
        int nFarNear = (int)Params[0];
        // Decremented for every callback, even when the texture is null, so a failed load does not
        // keep the lightmaps from being applied.
        s_nLoadLightCount--;

        if (obj != null && s_ArryLightmapData != null)
        {
            Texture2D tex = (Texture2D)obj;
            if (s_ArryLightmapData[nIdx] == null)
            {
                s_ArryLightmapData[nIdx] = new LightmapData();
            }
            if (nFarNear == 0)
            {
                s_ArryLightmapData[nIdx].lightmapFar = tex;
            }
            else
            {
                s_ArryLightmapData[nIdx].lightmapNear = tex;
            }
        }

        //贴图数据加载完成,激活贴图
        if (s_nLoadLightCount == 0)
        {
            // Applied only when the last pending load finishes. The array is then released and the
            // counter is set to -1, so a later stray callback lands on -2 and does not apply
            // anything again.
            LightmapSettings.lightmaps = s_ArryLightmapData;
            s_ArryLightmapData = null;
            s_nLoadLightCount = -1;
        }
    }

    //------------------------------------------------------
    //切换场景贴图方式
    //------------------------------------------------------
    public static void ChangeEnvironment(int nEnvID)
    {
        // Asking for the environment that is already in use does nothing.
        if (s_nCurUseEnvID == nEnvID)
        {
            return;
        }

        EnvironmentTemplate pTemplate = GetLightMappingTemplate(nEnvID);
        if (pTemplate == null)
        {
            Debug.LogError("ChangeEnvironment EnvID" + nEnvID.ToString());
            return;
        }
        s_nCurUseEnvID = nEnvID;
        s_nLoadLightCount = 0;

        // The array holds as many entries as the larger of the two counts. For example, far 3 and
        // near 2 gives 3 entries and 5 pending loads: slots 0 and 1 get both textures and slot 2
        // only a far one.
        int nCount = pTemplate.m_nLightNearCount;
        if (pTemplate.m_nLightFarCount > nCount)
        {
            nCount = pTemplate.m_nLightFarCount;
        }
        if (nCount <= 0)
        {
            Debug.LogError("ChangeSceneMapping Count" + nCount.ToString());
            return;
        }

        s_ArryLightmapData = new LightmapData[nCount];

        if (pTemplate.m_nLightFarCount > 0)
        {
            for (int i = 0; i < pTemplate.m_nLightFarCount; ++i)
            {
                // The counter goes up before each request, so its total matches the number of
                // LoadLightMappingFinish callbacks expected.
                s_nLoadLightCount++;
                string loadName = pTemplate.m_strResPath + "/LightmapFar-" + i.ToString() + ".exr";
                ResourceLoader.LoadResourceAsync(loadName, LoadLightMappingFinish, new object[] { 0, i });
            }
        }
        if (pTemplate.m_nLightNearCount > 0)
        {
            for (int i = 0; i < pTemplate.m_nLightNearCount; ++i)
            {
                s_nLoadLightCount++;
                string loadName = pTemplate.m_strResPath + "/LightmapNear-" + i.ToString() + ".exr";
                ResourceLoader.LoadResourceAsync(loadName, LoadLightMappingFinish, new object[] { 1, i });
            }
        }
    }

    //------------------------------------------------------
    //获得场景光照数据
    //------------------------------------------------------
    public static EnvironmentTemplate GetLightMappingTemplate(int nEnvID)
    {
        // Returns null for an unknown ID; the dictionary must already exist, which Init ensures by
        // calling LoadEnvironment.
        if (!s_EnvironmentSetting.ContainsKey(nEnvID))
        {
            return null;
        }
        return s_EnvironmentSetting[nEnvID];
    }
}

public class EnvironmentTemplate
{
    public readonly int m_nID;
    public readonly string m_strResPath;
    public readonly int m_nLightFarCount;
    public readonly int m_nLightNearCount;

    /// <summary>
    /// Reads one row of Environment.tab; the integer columns use 0 when a value is missing.
    /// </summary>
    public EnvironmentTemplate( TabFile TbFile, int nLine )
    {
        TbFile.GetInteger(nLine, "EnvID", 0, out m_nID);
        m_strResPath = TbFile.GetCell(nLine, "LightResPath");
        TbFile.GetInteger(nLine, "LightFarCount", 0, out m_nLightFarCount);
        TbFile.GetInteger(nLine, "LightNearCount", 0, out m_nLightNearCount);
    }
}
/// <summary>
/// Links an animated scene object, its Animation and the SceneAniControl added to it, for lookup by
/// object name in s_dicAniMap.
/// </summary>
public class SceneAniCache
{
    public GameObject gameObject;
    public Animation animation;
    public SceneAniControl sceneAniControl;
}
