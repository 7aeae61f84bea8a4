/*
 * Keeps one static registry of NGUI panels that are loaded by name from UiLoadSetting. CreateUi or
 * MountUi loads a prefab asynchronously. OnFinishLoadUi then instantiates it hidden under UiView
 * or AutoHideUiView and records it in ms_UiList. ShowUi and HideUi move each panel's MainPanel in
 * and out of the per-layer Layer_Info stacks. Along the way they update shared state: TopPanel,
 * the list of panels wanting a black background, and the list of hidden panels that Activate
 * prunes about once a second. Init must run before the UI members, because they use the objects it
 * finds under the UI root. The rest of the class wraps platform services: web posts, Android
 * notifications and device info, voice playback and cached web images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;
using CoreInterface;
using LuaInterface;

public class UiManager {
    /// <summary>
    /// Values run from 1 to 10 in stacking order. Init passes i * LAYER_OFFSET to each Layer_Info,
    /// so LAYER_NORMAL gets 30000 and LAYER_POPUP gets 60000. LAYER_COUNT (11) sizes m_aLayer and
    /// is one past the last real layer.
    /// </summary>
    public enum Ui_Layer {
        LAYER_BG = 1,
        LAYER_HOME = 2,
        LAYER_NORMAL = 3,
        LAYER_PANDORA = 4,      // 潘多拉的宝盒
        LAYER_EXCLUSIVE = 5,
        LAYER_POPUP = 6,
        LAYER_GUIDE = 7,
        LAYER_INFO = 8,
        LAYER_LOADING = 9,
        LAYER_DEBUG = 10,
        LAYER_COUNT = LAYER_DEBUG + 1,
    }

    /// <summary>
    /// Fixed depths are built from this base. The drag panel gets 10000 * 11 = 110000, the guide
    /// mask 69999, and a locked guide window 70000.
    /// </summary>
    public const int LAYER_OFFSET = 10000;
    public const int PANEL_DEPTH_STEP = 2;

    public static GameObject m_UiRoot = null;
    /// <summary>
    /// Holds the most recently shown panel on the highest occupied layer from LAYER_NORMAL to
    /// LAYER_GUIDE, with m_nCurMaxLayer holding that layer or 0. IsTouchOverUI, GetTopPanelName and
    /// OnEscape read it.
    /// </summary>
    private static MainPanel TopPanel = null;

    private static UISprite m_DragSprite = null;

    private static UIPanel m_BlackBg = null;
    private static UITexture m_BgTexture = null;
    private static UIPanel m_ForbiddenOperation = null;
    private static UIPanel m_GuideBlackBg = null;
    public static Dictionary<string, GameObject> ms_UiList = new Dictionary<string, GameObject>();
    /// <summary>
    /// Filled by Init. LAYER_PANDORA has no entry, so GetLayerByName returns 0 for it.
    /// </summary>
    private static Dictionary<string, int> ms_Name2Layer = new Dictionary<string, int>();
    /// <summary>
    /// Maps a close-animation key to the panel being hidden. ms_HidingUi holds the reverse mapping.
    /// Both are written together in HideUi and cleared together in OnAnimationEnd or ShowUi.
    /// </summary>
    private static Dictionary<string, string> ms_WaitingHide = new Dictionary<string, string>();
    private static Dictionary<string, string> ms_HidingUi = new Dictionary<string, string>();
    /// <summary>
    /// Visible LAYER_NORMAL panels with m_bBlackBg, in show order. Only the last one gets the black
    /// background.
    /// </summary>
    private static LinkedList<MainPanel> m_BlackBgUiList = new LinkedList<MainPanel>();
    /// <summary>
    /// Hidden panels not marked bIsStay, oldest first. These are the only panels CheckUiSurvive may
    /// destroy.
    /// </summary>
    private static LinkedList<MainPanel> m_HideUiList = new LinkedList<MainPanel>();
    private static int m_nCurMaxLayer = 0;
    public static int nClickSoundID = 8001;

    public static bool m_bDisableSceneControl = false;
    public static bool m_bForbidScrollView = false;

    /// <summary>
    /// Pruning starts only when m_HideUiList holds more than this many panels, so 21 or more with
    /// the default of 20.
    /// </summary>
    public static int m_nMaxUiCount = 20;
    private static float m_fNextCheckTime = 0.0f;

    private static Transform m_AutoHideUiView = null;
    private static Transform m_UiView = null;

    public static Transform m_HeadUiPanel = null;

    public static UIPanel mLockGuideWnd = null;

    public static bool m_bForbidenOperation = false;

    /// <summary>
    /// Index 0 is never filled, so every layer used to index this array must be between 1 and 10.
    /// </summary>
    public static Layer_Info[] m_aLayer = new Layer_Info[(int)Ui_Layer.LAYER_COUNT];

    static string fullClassName = "com.tencent.tmgp.jxqy.UnityNotificationManager";

    #region ui base function
    /// <summary>
    /// Expects UiRoot to have the children BlackBg (with a BackTexture child), GuideBlackBg,
    /// ForbiddenOperation, AutoHideUiView and UiView. The layers are built before preloading
    /// starts, because a preloaded panel may be shown as soon as it arrives.
    /// </summary>
    public static void Init(GameObject UiRoot) {
        m_UiRoot = UiRoot;

        // drag sprite
        GameObject goDragSprite = new GameObject();
        UIPanel dragPanel = goDragSprite.AddComponent<UIPanel>();
        dragPanel.gameObject.layer = m_UiRoot.layer;
        // 10000 * 11 = 110000 lies above every layer band, so the dragged image draws over all
        // panels.
        dragPanel.depth = LAYER_OFFSET * (int)Ui_Layer.LAYER_COUNT;
        dragPanel.name = "DragSprite";
        m_DragSprite = goDragSprite.AddComponent<UISprite>();
        m_DragSprite.transform.parent = UiRoot.transform;
        m_DragSprite.transform.localScale = Vector3.one;
        m_DragSprite.transform.localRotation = Quaternion.identity;
        m_DragSprite.gameObject.SetActive(false);

        Transform trans = UiRoot.transform.FindChild("BlackBg");
        m_BlackBg = trans.GetComponent<UIPanel>();
        m_BlackBg.gameObject.SetActive(false);
        m_BgTexture = trans.FindChild("BackTexture").GetComponent<UITexture>();

        trans = UiRoot.transform.FindChild("GuideBlackBg");
        m_GuideBlackBg = trans.GetComponent<UIPanel>();
        m_GuideBlackBg.gameObject.SetActive(false);
        // 10000 * 7 - 1 = 69999, one below the depth LockWndToGuideLayer gives a locked window, so
        // the mask covers everything except that window.
        m_GuideBlackBg.depth = LAYER_OFFSET * (int)Ui_Layer.LAYER_GUIDE - 1;

        // 操作锁屏遮罩
        Transform trForbiddenOperation = UiRoot.transform.FindChild("ForbiddenOperation");
        m_ForbiddenOperation = trForbiddenOperation.GetComponent<UIPanel>();
        m_ForbiddenOperation.gameObject.SetActive(false);

        m_AutoHideUiView = m_UiRoot.transform.FindChild("AutoHideUiView");

        m_UiView = m_UiRoot.transform.FindChild("UiView");

        GameObject headUiPanel = NGUITools.AddChild(m_UiView.gameObject);
        headUiPanel.name = "HeadUiPanel";
        headUiPanel.AddComponent<UIPanel>();
        m_HeadUiPanel = headUiPanel.transform;

        ms_Name2Layer["LAYER_BG"] = (int)Ui_Layer.LAYER_BG;
        ms_Name2Layer["LAYER_HOME"] = (int)Ui_Layer.LAYER_HOME;
        ms_Name2Layer["LAYER_NORMAL"] = (int)Ui_Layer.LAYER_NORMAL;
        ms_Name2Layer["LAYER_EXCLUSIVE"] = (int)Ui_Layer.LAYER_EXCLUSIVE;
        ms_Name2Layer["LAYER_POPUP"] = (int)Ui_Layer.LAYER_POPUP;
        ms_Name2Layer["LAYER_GUIDE"] = (int)Ui_Layer.LAYER_GUIDE;
        ms_Name2Layer["LAYER_INFO"] = (int)Ui_Layer.LAYER_INFO;
        ms_Name2Layer["LAYER_LOADING"] = (int)Ui_Layer.LAYER_LOADING;
        ms_Name2Layer["LAYER_DEBUG"] = (int)Ui_Layer.LAYER_DEBUG;

        // Starts at 1 to match the enum values, leaving m_aLayer[0] null.
        for (int i = 1; i < (int)Ui_Layer.LAYER_COUNT; i++) {
            m_aLayer[i] = new Layer_Info();
            m_aLayer[i].Init(i * LAYER_OFFSET);
        }
        NpcViewMgr.Init();

        UiLoadSetting.Init();
        // Preloads are only requested here. The panels arrive later, hidden, through
        // OnFinishLoadUi.
        foreach (string szUiName in UiLoadSetting.m_DicLoadInfo.Keys) {
            UiSetting loadData = UiLoadSetting.m_DicLoadInfo[szUiName];
            //预加载UI
            if (loadData.nIsPreLoad == 1) {
                CreateUi(loadData.szPath, szUiName);
            }
        }
        // Runs after the preload requests are issued, not after they finish, so preloaded panels
        // may not be in ms_UiList yet.
        LuaManager.Call("Ui:InitGame");
        UiAnimationMgr.Init();
    }

    public static GameObject GetUiView() {
        return m_UiView.gameObject;
    }

    /// <summary>
    /// Unknown names give 0. That is not a valid layer, and OnFinishLoadUi resets such a value to
    /// LAYER_NORMAL.
    /// </summary>
    public static int GetLayerByName(string szLayerName) {
        if (ms_Name2Layer.ContainsKey(szLayerName))
            return ms_Name2Layer[szLayerName];
        else
            return 0;
    }

    //////////////////////////////////////////////////////////////////////////
    /// 函数：
    ///		挂载一个 Ui , 这个函数必须和 ShowUi 结合使用
    ///	参数：
    ///		MountUi 为动态生成的 Ui，如果该 Ui 存在则不做任何操作， 如果不存在则生成。
    ///		目的为了提高 Ui 的运行效率. 该函数执行后，此时 Ui 应处于隐藏状态。
    //////////////////////////////////////////////////////////////////////////
    // 挂载ui
    public static bool MountUi(string szUiName) {
        // Returns true once the load is requested. Until the load finishes, the panel is not in
        // ms_UiList, so an immediate ShowUi quietly does nothing.
        bool bIsFind = UiLoadSetting.m_DicLoadInfo.ContainsKey(szUiName);
        if (bIsFind) {
            if (!ms_UiList.ContainsKey(szUiName)) {
                CreateUi(UiLoadSetting.m_DicLoadInfo[szUiName].szPath, szUiName);
            }
            return true;
        } else {
            Debug.LogError("ui doesn't exist in the Load.tab");
            return false;
        }
    }

    // 创建 UI
    public static void CreateUi(string szPrefab, string szUiName) {
        // No duplicate check happens here. If two loads for one name complete, OnFinishLoadUi
        // keeps the first and drops the second.
        ResourceLoader.OnFinishEventHandler onLoadFinish = OnFinishLoadUi;
        ResourceLoader.LoadResourceAsync(szPrefab, onLoadFinish, szUiName);
    }

    public static UIWidget GetWidgetByName(string szUiName) {
        GameObject uiPanel = GetUiGameObject(szUiName);
        if (uiPanel == null)
            return null;
        return uiPanel.transform.GetComponent<UIWidget>();
    }

    /// <summary>
    /// TryGetValue leaves uiPanel null for an unknown name. Callers get null, and an error is
    /// logged.
    /// </summary>
    public static GameObject GetUiGameObject(string szUiName) {
        GameObject uiPanel;
        ms_UiList.TryGetValue(szUiName, out uiPanel);
        if (uiPanel == null) {
            Debug.LogError("game object is not found!! " + szUiName);
            return null;
        }
        return uiPanel;
    }

    /// <summary>
    /// Load callback for CreateUi, with the UI name carried in param. A panel is registered only if
    /// its prefab has both a UIPanel and a MainPanel; otherwise the copy is destroyed and nothing
    /// is recorded.
    /// </summary>
    private static void OnFinishLoadUi(System.Object obj, System.Object param) {
        GameObject prefab = obj as GameObject;
        string szUiName = (string)param;
        if (prefab == null) {
            Debug.LogError("Ui Prefab is not found!! " + szUiName + "   " + (obj == null ? "null" : obj.GetType().ToString()));
            return;
        }
        // A late duplicate load is ignored, so the first instance stays registered.
        if (ms_UiList.ContainsKey(szUiName))
            return;
        GameObject newUi = GameObject.Instantiate(prefab) as GameObject;
        // Saved because assigning a new parent keeps the world position and changes localPosition;
        // the prefab's local position is restored below.
        Vector3 orgPosition = newUi.transform.localPosition;

        UiSetting loadData = UiLoadSetting.m_DicLoadInfo[szUiName];

        GameObject.DontDestroyOnLoad(newUi);

        UIPanel uiPanel = newUi.GetComponent<UIPanel>();
        if (uiPanel == null) {
            Debug.LogError("UiManager.ShowUi UiPanel.GetComponent<UIPanel>() is null !!");
            GameObject.Destroy(newUi);
            return;
        }
        MainPanel mainPanel = newUi.GetComponent<MainPanel>();
        if (mainPanel == null) {
            Debug.LogError(szUiName + " did not Add Component MainPanel!!!");
            GameObject.Destroy(newUi);
            return;
        }
        mainPanel.m_nLayer = loadData.nLayer;
        mainPanel.m_bBlackBg = loadData.bBlackBg;
        // Out-of-range table layers fall back to LAYER_NORMAL. For example, 0 or 11 would
        // otherwise index the unused m_aLayer[0] or run past the array.
        if (loadData.nLayer <= 0 || loadData.nLayer >= (int)Ui_Layer.LAYER_COUNT) {
            mainPanel.m_nLayer = (int)Ui_Layer.LAYER_NORMAL;
            Debug.LogError(szUiName + " Layer is invailable!!!");
        }

        Transform parent;
        // Panels flagged bAutoHideInFight go under AutoHideUiView, so SwitchAutoHide can hide them
        // all at once.
        if (loadData.bAutoHideInFight)
            parent = m_UiRoot.transform.FindChild("AutoHideUiView");
        else
            parent = m_UiRoot.transform.FindChild("UiView");
        Transform trNewUi = newUi.transform;

        trNewUi.parent = parent;

        trNewUi.localScale = Vector3.one;
        trNewUi.localRotation = Quaternion.identity;
        newUi.layer = m_UiRoot.layer;
        newUi.name = szUiName;

        newUi.transform.localPosition = orgPosition;
        newUi.SetActive(false);

        ms_UiList[szUiName] = newUi;
        if (!loadData.bIsStay)
            m_HideUiList.AddLast(mainPanel);

        mainPanel.m_fCreateTime = Time.realtimeSinceStartup;
        // A newly created panel starts hidden and, unless marked to stay, on the hide list, so it
        // can be freed before it is ever shown.
        mainPanel.Init(szUiName, null, string.Empty);
    }

    /// <summary>
    /// Hides the panel first if it is active, so the layer stack, TopPanel and black background are
    /// updated. It then takes the panel off m_HideUiList, because HideUi re-adds non-staying panels
    /// and a destroyed panel must not stay a pruning candidate.
    /// </summary>
    public static bool DestroyUi(string szUiName) {
        if (!ms_UiList.ContainsKey(szUiName))
            return false;
        GameObject uiGameObject = ms_UiList[szUiName];
        MainPanel mainPanel = uiGameObject.GetComponent<MainPanel>();
        if (mainPanel) {
            if (uiGameObject.activeSelf)
                HideUi(szUiName);
            if (m_HideUiList.Contains(mainPanel))
                m_HideUiList.Remove(mainPanel);
            LuaManager.Call("Ui:OnDestroyUi", mainPanel.name);
        }
        GameObject.Destroy(uiGameObject);
        ms_UiList.Remove(szUiName);
        return true;
    }

    /// <summary>
    /// Moves a panel to another layer by hiding it and showing it again at its current position.
    /// The panel ends up visible even if it was hidden before.
    /// </summary>
    public static void ChangeUiLayer(string szUiName, int nLayer) {
        if (!ms_UiList.ContainsKey(szUiName))
            return;
        GameObject uiGameObject = ms_UiList[szUiName];
        MainPanel mainPanel = uiGameObject.GetComponent<MainPanel>();
        if (mainPanel.m_nLayer == nLayer)
            return;
        HideUi(szUiName);
        mainPanel.m_nLayer = nLayer;
        ShowUi(szUiName, -1, -1);
    }

    /// <summary>
    /// Passing -1 for both coordinates keeps the current position. If only one is -1, both are
    /// applied: (-1, 50) moves the panel to x = -1, y = 50.
    /// </summary>
    public static void ShowUi(string szUiName, int nPosX, int nPosY, bool bShowAnimation = false) {
        if (!ms_UiList.ContainsKey(szUiName))
            return;
        UiSetting loadData = UiLoadSetting.m_DicLoadInfo[szUiName];
        GameObject uiGameObject = ms_UiList[szUiName];
        Transform uiTransform = uiGameObject.transform;

        if (nPosX != -1 || nPosY != -1)
            uiTransform.localPosition = new Vector3(nPosX, nPosY, 0);
        MainPanel mainPanel = uiGameObject.GetComponent<MainPanel>();
        // Each show lowers this panel's pruning score in CheckUiSurvive.
        mainPanel.nShowTimes++;

        // A pending close animation is cut short. The panel is hidden at once and its animation
        // key is dropped, so the later OnAnimationEnd finds nothing and cannot hide the panel
        // after this show.
        if (ms_HidingUi.ContainsKey(szUiName)) {
            HideUi(szUiName);
            ms_WaitingHide.Remove(ms_HidingUi[szUiName]);
            ms_HidingUi.Remove(szUiName);
        }

        // A visible panel must not be pruned, so it leaves the candidate list.
        if (m_HideUiList.Contains(mainPanel))
            m_HideUiList.Remove(mainPanel);

        uiGameObject.SetActive(true);
        m_aLayer[mainPanel.m_nLayer].Enter(mainPanel);

        // Only layers LAYER_NORMAL to LAYER_GUIDE compete for TopPanel, and an equal layer
        // replaces the current one. With a popup (6) on top, showing a normal (3) panel leaves
        // TopPanel unchanged.
        if (mainPanel.m_nLayer >= m_nCurMaxLayer && mainPanel.m_nLayer < (int)Ui_Layer.LAYER_INFO && mainPanel.m_nLayer >= (int)Ui_Layer.LAYER_NORMAL) {
            m_nCurMaxLayer = mainPanel.m_nLayer;
            TopPanel = mainPanel;
        }

        // The contains check keeps a panel from being listed twice when it is shown again while
        // already visible.
        if (mainPanel.m_nLayer == (int)Ui_Layer.LAYER_NORMAL && mainPanel.m_bBlackBg && !m_BlackBgUiList.Contains(mainPanel)) {
            m_BlackBgUiList.AddLast(mainPanel);
            UpdateBlackBg();
        }

        if (bShowAnimation && !string.IsNullOrEmpty(loadData.szOpenAni))
            mainPanel.PlayUiAnimation(loadData.szOpenAni, true, false);

        // 播放音效
        if (loadData.nOpenSoundID > 0)
            SoundManager.PlayUISound(loadData.nOpenSoundID);
    }

    /// <summary>
    /// With bShowAnimation and a close animation set, hiding is deferred. The panel stays visible
    /// until OnAnimationEnd calls back with the key. If PlayUiAnimation returns null, the panel
    /// hides at once instead.
    /// </summary>
    public static void HideUi(string szUiName, bool bShowAnimation = false) {
        if (!ms_UiList.ContainsKey(szUiName))
            return;
        UiSetting loadData = UiLoadSetting.m_DicLoadInfo[szUiName];
        GameObject uiGameObject = ms_UiList[szUiName];
        MainPanel mainPanel = uiGameObject.GetComponent<MainPanel>();
        if (!mainPanel) {
            Debug.LogError("Ui " + szUiName + " is not MainPanel!!!");
            return;
        }

        if (bShowAnimation && !string.IsNullOrEmpty(loadData.szCloseAni)) {
            // A second animated hide while one is pending is ignored, so the first key stays
            // valid.
            if (ms_HidingUi.ContainsKey(szUiName))
                return;
            string szKey = mainPanel.PlayUiAnimation(loadData.szCloseAni, true, false);
            if (szKey != null) {
                ms_WaitingHide[szKey] = szUiName;
                ms_HidingUi[szUiName] = szKey;
                return;
            }
        }
        uiGameObject.SetActive(false);
        m_aLayer[mainPanel.m_nLayer].Leave(mainPanel);
        // Finds the new top by scanning down from the hidden panel's layer to LAYER_NORMAL. For
        // example, hiding the only popup (6) with layer 5 empty and panels on layer 3 gives
        // TopPanel = the last layer-3 panel and m_nCurMaxLayer = 3. If no layer in that range has
        // a panel, m_nCurMaxLayer stays 0.
        if (mainPanel.m_nLayer == m_nCurMaxLayer) {
            m_nCurMaxLayer = 0;
            for (int i = mainPanel.m_nLayer; i >= (int)Ui_Layer.LAYER_NORMAL; i--) {
                TopPanel = m_aLayer[i].GetLastPanel();
                if (TopPanel) {
                    m_nCurMaxLayer = i;
                    break;
                }
            }
        }

        if (mainPanel.m_nLayer == (int)Ui_Layer.LAYER_NORMAL && mainPanel.m_bBlackBg) {
            m_BlackBgUiList.Remove(mainPanel);
            UpdateBlackBg();
        }

        // Removing and re-adding at the tail keeps the list ordered by hide time. CheckUiSurvive
        // looks only at the first entries.
        if (m_HideUiList.Contains(mainPanel))
            m_HideUiList.Remove(mainPanel);
        UiSetting data = UiLoadSetting.m_DicLoadInfo[szUiName];
        if (!data.bIsStay)
            m_HideUiList.AddLast(mainPanel);

        // 播放音效
        if (data.nCloseSoundID > 0)
            SoundManager.PlayUISound(data.nCloseSoundID);
    }

    /// <summary>
    /// Keys that were not registered by an animated HideUi are ignored. HideUi runs without the
    /// animation flag, so the panel hides at once before both pending entries are cleared.
    /// </summary>
    public static void OnAnimationEnd(string szAniKey) {
        if (!ms_WaitingHide.ContainsKey(szAniKey))
            return;
        string szUiName = ms_WaitingHide[szAniKey];
        HideUi(szUiName);
        ms_WaitingHide.Remove(szAniKey);
        ms_HidingUi.Remove(szUiName);
    }
    #endregion

    /// <summary>
    /// Uses unscaled real time, so the once-per-second pruning check does not depend on
    /// Time.timeScale.
    /// </summary>
    public static void Activate() {
        if (m_fNextCheckTime <= Time.realtimeSinceStartup) {
            CheckUiSurvive();
            m_fNextCheckTime = Time.realtimeSinceStartup + 1f;
        }
    }

    /// <summary>
    /// Destroys at most one hidden panel per call, and only when more than m_nMaxUiCount are
    /// hidden. Among the first five candidates it picks the highest age / (nShowTimes + 1). For
    /// example, a panel created 100 s ago and shown 3 times scores 25, while one created 40 s ago
    /// and never shown scores 40, so the second is destroyed.
    /// </summary>
    public static void CheckUiSurvive() {
        int nIter = 0;
        MainPanel mainPanel = null;
        float fMaxLivingTime = 0.0f;
        float fCurTime = Time.realtimeSinceStartup;
        float fLivingTime = 0.0f;

        if (m_HideUiList.Count > m_nMaxUiCount) {
            foreach (MainPanel uiPanel in m_HideUiList) {
                ++nIter;
                if (nIter > 5)
                    break;
                fLivingTime = (fCurTime - uiPanel.m_fCreateTime) / (uiPanel.nShowTimes + 1);
                if (fLivingTime > fMaxLivingTime) {
                    mainPanel = uiPanel;
                    fMaxLivingTime = fLivingTime;
                }
            }
        }
        if (mainPanel)
            UiManager.DestroyUi(mainPanel.name);
    }

    /// <summary>
    /// Moves the shared black panel next to the last panel in m_BlackBgUiList, one depth below it.
    /// This dims everything under that panel but not the panel itself.
    /// </summary>
    public static void UpdateBlackBg() {
        MainPanel mainPanel = null;
        if (m_BlackBgUiList.Last != null) {
            // 既然需要一个黑底板，那么一定要在显示着的底板之后显示
            mainPanel = m_BlackBgUiList.Last.Value;
            m_BlackBg.gameObject.SetActive(true);
            UIPanel uiPanel = mainPanel.GetComponent<UIPanel>();
            m_BlackBg.depth = uiPanel.depth - 1;
            m_BlackBg.transform.parent = uiPanel.transform.parent;
        } else {
            m_BlackBg.gameObject.SetActive(false);
        }
        // activeInHierarchy is false when the new parent is inactive, for example AutoHideUiView
        // switched off. In that case the camera texture is closed even though BlackBg itself is
        // active.
        if (m_BlackBg.gameObject.activeSelf && m_BlackBg.gameObject.activeInHierarchy) {
            CameraMgr.UpdateCameraTexture(m_BgTexture);
        } else {
            CameraMgr.CloseCameraTexture();
        }
    }

    // 设置操作锁定
    public static void SetForbiddenOperation(bool bIsForbidden) {
        // 99999 sits just below the LAYER_DEBUG base of 100000, so while active the mask covers
        // every other layer band.
        m_ForbiddenOperation.gameObject.SetActive(bIsForbidden);
        m_bForbidenOperation = bIsForbidden;
        if (bIsForbidden)
            m_ForbiddenOperation.depth = 99999;
    }

    public static string GetTopPanelName() {

        if (TopPanel)
            return TopPanel.name;
        return string.Empty;
    }

    /// <summary>
    /// Returns true when scene input should be blocked. If bScreenClickNotify is set and TopPanel
    /// asks for screen clicks, any touch outside TopPanel is reported to it, including one that
    /// hits nothing, and the touch counts as over the UI. Otherwise the result is whether the UI
    /// raycast hit a collider.
    /// </summary>
    public static bool IsTouchOverUI(bool bScreenClickNotify) {
        if (m_bDisableSceneControl)
            return true;

        Vector3 mousePosition = Input.mousePosition;
        bool bHit = UICamera.Raycast(mousePosition);
        GameObject hitObj = null;
        if (bHit) {
            hitObj = UICamera.lastHit.collider.gameObject;
        }
        
        if (bScreenClickNotify && TopPanel && TopPanel.m_bScreenClickNotify) {
            MainPanel clickMainPanel = null;
            if (hitObj)
                clickMainPanel = NGUITools.FindInParents<MainPanel>(hitObj);
            if (TopPanel != clickMainPanel)
                TopPanel.OnScreenClick(clickMainPanel);
            return true;
        }

        if (hitObj != null)
            return true;

        return false;
    }

    //drag sprite func
    public static void EnableDragSprite(string szAtlas, string szSprite) {
        m_DragSprite.gameObject.SetActive(true);
        ResourceLoader.OnFinishEventHandler onLoad = WndCom.OnFinishLoadAtlas;
        ResourceLoader.LoadResourceAsync(szAtlas, onLoad, new object[] { m_DragSprite, szSprite, true, false, m_DragSprite.nVersion });
        UpdateDragImagePos();
    }

    public static void DisableDragSprite() {
        m_DragSprite.gameObject.SetActive(false);
    }

    public static void SetClick() {
    }

    public static void UpdateDragImagePos() {
        //get the ui camera to calculate the correct position
        CameraMgr.GetUiCamera();
        // Reads UICamera.currentTouch, so this only gives a position while a touch or click is
        // being processed.
        Vector3 pos = new Vector3(UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 0);
        Vector3 worldPos = UICamera.currentCamera.ScreenToWorldPoint(pos);
        m_DragSprite.transform.position = worldPos;
    }

    //autohideUiview 管理
    public static bool SwitchAutoHide(bool bHide) {
        // Returns false without doing anything when the view is already in the requested state.
        // Otherwise it toggles the view and refreshes the black background, whose parent may be
        // that view.
        if (m_AutoHideUiView.gameObject.activeSelf == !bHide)
            return false;
        m_AutoHideUiView.gameObject.SetActive(!bHide);
        UpdateBlackBg();
        return true;
    }

    public static void SetAllUiVisiable(bool bShow, bool isAutoHideShow) {
        m_UiView.gameObject.SetActive(bShow);
        m_AutoHideUiView.gameObject.SetActive(isAutoHideShow);
    }

    //置某区域升到引导层上，不让玩家点这个区域以外的地方(需要控件继承自WndCom)
    // src:WndCom 
    // szWndName 待转换一级子节点 
    // bDisableClick 转换后是否无法点击其他区域的其他子节点
    // bbackBg 是否需要使用镂空
    public static bool LockWndToGuideLayer(WndCom pPanel, string szWndName, bool bDisableClick, bool bBackBg) {
        // 如果有之前被锁定的页面，先归还
        Transform newTransform = pPanel.FindChildTransform(szWndName);
        // The child is looked up before any earlier lock is released, so a missing child leaves
        // the current lock in place.
        if (newTransform == null) {
            return false;
        }
        if (mLockGuideWnd) {
            ReleaseWndFromGuideLayer();
        }
        UIPanel newPanel = newTransform.GetComponent<UIPanel>();
        // 已经归类到层级列表里的UIPanel不可以重复被添加引导层
        if (newPanel) {
            CoreDll.Log(CLogType.eLogError, "Change Widget to Guide Layer can not have UIPanel Component!!! " + pPanel.name + " " + szWndName);
            return false;
        }
        newPanel = newTransform.gameObject.AddComponent<UIPanel>();
        newPanel.depth = LAYER_OFFSET * (int)Ui_Layer.LAYER_GUIDE;
        mLockGuideWnd = newPanel;
        // With bDisableClick, the mask at 69999 sits under the window at 70000 and blocks clicks
        // on everything else. bBackBg only switches the mask's visible BackGround child.
        if (bDisableClick) {
            m_GuideBlackBg.gameObject.SetActive(true);
            Transform BgTransform = m_GuideBlackBg.transform.FindChild("BackGround");
            if (BgTransform) {
                BgTransform.gameObject.SetActive(bBackBg);
            }
        } else {
            m_GuideBlackBg.gameObject.SetActive(false);
        }

        newTransform.gameObject.layer = LayerMask.NameToLayer("UI");

        // Toggling the object off and on re-runs its widgets' enable handling, so they attach to
        // the newly added panel.
        newPanel.gameObject.SetActive(false);
        newPanel.gameObject.SetActive(true);
        m_bForbidScrollView = true;

        return true;
    }

    public static void ReleaseWndFromGuideLayer() {
        if (mLockGuideWnd == null) {
            return;
        }
        m_bForbidScrollView = false;
        // Only the added UIPanel component is destroyed; the child object stays where it is.
        GameObject.Destroy(mLockGuideWnd);
        mLockGuideWnd = null;
        m_GuideBlackBg.gameObject.SetActive(false);
    }
    #region Remote Map
    /// <summary>
    /// Does nothing when no report URL is configured. The post runs as a coroutine and its response
    /// is never read.
    /// </summary>
    public static void PostWebRequest(string paramData)
    {
        if (string.IsNullOrEmpty(Updater.s_szReportDataUrl))
        {
            return;
        }
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "text/json");
        headers.Add("Content-Length", Encoding.UTF8.GetByteCount(paramData).ToString());
        CoroutineManager.FTStartCoroutine(PostWWW(Updater.s_szReportDataUrl, Encoding.UTF8.GetBytes(paramData), headers));
    }


    /// <summary>
    /// The callback is called with no arguments when loading finishes, whatever was loaded.
    /// </summary>
    public static void LoadResources(string szPath, LuaFunction callback) {
        ResourceLoader.LoadResourceAsync(szPath, (obj, param) => {
            callback.Call();
        }, null);
    }

    static IEnumerator PostWWW(string szUrl, byte[] byData, Dictionary<string, string> dicHeaders)
    {
        WWW request = new WWW(szUrl, byData, dicHeaders);
        yield return request;
    }
#endregion

#region Notification
    /// <summary>
    /// Calls static methods on the Java class named by fullClassName, which applies only on
    /// Android.
    /// </summary>
    public static void CleanNotification(int id)
    {
        AndroidJavaClass jo = new AndroidJavaClass(fullClassName);
        if (null != jo)
            jo.CallStatic("CancelNotification", id);
    }

    public static void NotificationMessage(string message, int hour, int nMinute, bool isRepeatDay,int id)
    {
        NotificationMessageWithName(message, hour, nMinute, isRepeatDay, id, "app_icon", string.Empty);
    }

    /// <summary>
    /// Builds the target time as today at hour:nMinute local time. A passed daily reminder moves to
    /// tomorrow, and a month-end day rolls into the next month: at a past time on Dec 31, the first
    /// of December plus one month gives Jan 1 of the next year.
    /// </summary>
    public static void NotificationMessageWithName(string message, int hour, int nMinute, bool isRepeatDay, int id, string iconSmallName, string iconLargeName)
    {
        int year = System.DateTime.Now.Year;
        int month = System.DateTime.Now.Month;
        int day = System.DateTime.Now.Day;
        DateTime dt = new System.DateTime(year, month, day, hour, nMinute, 0);

        if (isRepeatDay && dt < System.DateTime.Now)
        {
            int nDayNum = DateTime.DaysInMonth(year, month);
            if (day == nDayNum)
            {
                dt = new System.DateTime(year, month, 1, hour, nMinute, 0).AddMonths(1);
            }
            else
            {
                dt = new System.DateTime(year, month, day+1, hour, nMinute, 0);
            }
                       
        }
        // The target is today at hour:nMinute local time. For a one-off reminder whose time has
        // already passed, the delay is negative.
        TimeSpan diff = new TimeSpan(dt.Ticks);
        TimeSpan nowTime = new TimeSpan(System.DateTime.Now.Ticks);
        TimeSpan delay = diff.Subtract(nowTime);
        long millis = (long)delay.TotalMilliseconds;
        // Reminders already past or due within five seconds are dropped. A daily reminder set
        // within five seconds of now is skipped completely, not moved on by a day.
        if (millis <= 5000)
        {
            return;
        }
        AndroidJavaClass jo = new AndroidJavaClass(fullClassName);
        if (null != jo)
        {
            int sound = 1;
            int vibrate = 1;
            int lights = 1;
            string szTicker = System.String.Empty;
            if (isRepeatDay)
            {
                // 86400000 ms is 24 hours, the repeat interval for daily reminders. The icon names
                // are passed large first, then small.
                jo.CallStatic("SetRepeatingNotification", id, millis, szTicker, message, message, 86400000L, sound, vibrate, lights,iconLargeName,iconSmallName);
            }
            else
            {
                jo.CallStatic("SetNotification", id, millis, szTicker, message, message, sound, vibrate, lights,iconLargeName,iconSmallName);
            }
        }
    }
#endregion

#region kgspeech
    /// <summary>
    /// Starts the callback side with the file id before starting recognition, and always returns 0.
    /// </summary>
    public static int StartListen(uint uFileIdHigh, uint uFileIdLow)
    {
        KGSpeechCallBack.StartListen(uFileIdHigh, uFileIdLow);
        ValnoBex.instance.SpeechRecognize();
        return 0;
    }

    public static void StopListen()
    {
        ValnoBex.instance.SpeechFinish();
    }

    /// <summary>
    /// Reads the whole file, sizing the buffer by seeking to its end, and passes the bytes to the
    /// player. Any exception, such as a missing file, is logged and gives false.
    /// </summary>
    public static bool PlayVoice(uint uFileIdHigh, uint uFileIdLow)
    {
        bool bSuccess = false;
        string szFilePath = KGSpeechCallBack.GetVoiceFilePath(uFileIdHigh, uFileIdLow);
        FileStream fs = null;
        try
        {
            fs = File.OpenRead(szFilePath);
            fs.Seek(0, SeekOrigin.End);
            byte[] fileData = new byte[fs.Position];
            fs.Seek(0, SeekOrigin.Begin);
            fs.Read(fileData, 0, fileData.Length);
            fs.Close();
            ValnoBex.instance.PlayAudioBufferFromByte(fileData);
            bSuccess = true;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
        return bSuccess;
    }

    public static void StopVoice()
    {
        ValnoBex.instance.StopPlayAudioBuffer();
    }

    public static string GetLastVoice2TxtResult()
    {
        return KGSpeechCallBack.GetCurVoiceText();
    }

    public static void InitKGSpeach(string strAppId, string strKeyWordFile, bool bUse8K, int nAudioQuality)
    {
        ValnoBex.instance.Init(strAppId, ValnoBex.instance.LoadKeyWordFromTabFile(strKeyWordFile, "word"), bUse8K, nAudioQuality);
    }

    public static void UnInitKGSpeach()
    {
        ValnoBex.instance.UnInit();
    }

    /// <summary>
    /// The wait timeout is set to 4000 when recognition is on and to 0 when it is off.
    /// </summary>
    public static void SetKGSpeachRecognize(bool bEnableRecognize)
    {
        ValnoBex.instance.SetRecognize(bEnableRecognize);
        if (bEnableRecognize)
            KGSpeechCallBack.WAIT_RESULT_TIME_OUT = 4000;
        else
            KGSpeechCallBack.WAIT_RESULT_TIME_OUT = 0;
    }
#endregion
#region Info
    /// <summary>
    /// Each device query asks the current Android activity to run a method of the given name and
    /// returns its result.
    /// </summary>
    public static string GetEquipId()
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        return playerActivityContext.Call<string>("GetEquipId");
    }
    public static string GetMacAddress()
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        return playerActivityContext.Call<string>("GetLocalMacAddress");
    }
    public static string GetICCID()
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        return playerActivityContext.Call<string>("GetICCID");
    }
    public static float GetBatteryLevel()
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        return playerActivityContext.Call<float>("GetBatteryLevel");
    }

    public static int GetCPUCores()
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        return playerActivityContext.Call<int>("getNumberOfCPUCores");
    }

    public static int GetCPUMaxFreqKHz()
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject playerActivityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        return playerActivityContext.Call<int>("getCPUMaxFreqKHz");
    }

    public static string GetDeviceModel()
    {
        return ToolFunction.GetPhoneModel();
    }
#endregion
#region LoadWWWImage
    /// <summary>
    /// Cache files live under ImgCache in ToolFunction.LibarayPath, named by the URL string's hash
    /// code. The folder is created on first use.
    /// </summary>
    private static string GetImgFilePath(string szImgUrl)
    {
        string szRootPath = ToolFunction.LibarayPath + "/ImgCache/";
        if (!Directory.Exists(szRootPath))
        {
            Directory.CreateDirectory(szRootPath);
        }
        return szRootPath + szImgUrl.GetHashCode();
    }

    /// <summary>
    /// bRemote forces a download even when a cached file exists. Each successful download rewrites
    /// the cache file.
    /// </summary>
    public static void LoadWebTexture(string szImgUrl, UITexture texture, bool bRemote)
    {
        string szLocalPath = GetImgFilePath(szImgUrl);
        if (bRemote || !File.Exists(szLocalPath))
        {
            CoroutineManager.FTStartCoroutine(LoadRemoteImg(szImgUrl, texture));
        }
        else
        {
            CoroutineManager.FTStartCoroutine(LoadLocalImg(szLocalPath, texture));
        }
    }

    static IEnumerator LoadLocalImg(string szFilePath, UITexture texture)
    {
        WWW www = new WWW("file:///"+szFilePath);
        yield return www;
        texture.mainTexture = www.texture;
    }

    static IEnumerator LoadRemoteImg(string szImgUrl, UITexture texture)
    {
        WWW www = new WWW(szImgUrl);
        yield return www;
        string szPath = GetImgFilePath(szImgUrl);
        Texture2D img = www.texture as Texture2D;
        // Downloads are always saved as PNG, whatever format they came in. A failed download
        // gives the error placeholder, which is not cached.
        if (string.IsNullOrEmpty(www.error))
        {
            byte[] imgData = img.EncodeToPNG();
            File.WriteAllBytes(szPath, imgData);
        }
        texture.mainTexture = img;
    }
#endregion
    public static void SetRedPointActive(int nId, bool bActive)
    {
        RedPoint.SetRedPointActive(nId, bActive);
    }

    /// <summary>
    /// Forwards the back action to Lua with the top panel's name and whether its table entry allows
    /// closing by the back button. A panel missing from the table passes false, and with no top
    /// panel the call has no arguments.
    /// </summary>
    public static void OnEscape() {
        if (TopPanel != null) {
            if (UiLoadSetting.m_DicLoadInfo.ContainsKey(TopPanel.name) && UiLoadSetting.m_DicLoadInfo[TopPanel.name].bCloseByGoBackBtn) {
                LuaManager.Call("Operation:OnTouchReturn", TopPanel.name, true);
            } else {
                LuaManager.Call("Operation:OnTouchReturn", TopPanel.name, false);
            }
        } else {
            LuaManager.Call("Operation:OnTouchReturn");
        }
    }
}
