/*
 * Manages previews of UI models. A single camera renders the "UiModel" layer into a shared render
 * texture, and numbered feature nodes hold the GameObjects whose body, horse, part and effect
 * resources are swapped in. A Create method returns an integer id that keys m_NpcViewMap, and most
 * later calls look the node up by that id and do nothing if it is gone. Resource changes are
 * asynchronous: a Change or Play method records what it wants, then calls
 * ResourceLoader.LoadResourceAsync with an object[] of parameters, and the matching Finish
 * callback unpacks them by position. A stack of NpcView windows decides which view is shown and
 * whether the camera runs, and Init must run before any camera or view method.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CoreInterface;

public class NpcViewMgr
{
    /// <summary>
    /// Node table keyed by ids from m_nKey. Ids start at 1 and are never reused, and all three
    /// Create methods share the counter, so 0 never names a node.
    /// </summary>
    public static Dictionary<int, FeatureNode> m_NpcViewMap = new Dictionary<int, FeatureNode>();
    /// <summary>
    /// Last id handed out. It is pre-incremented, so the first node gets 1.
    /// </summary>
    static int m_nKey = 0;
    static Camera m_ViewCamera = null;
    static public RenderTexture m_RT;
    /// <summary>
    /// Open views in the order they were opened. Only the last entry is shown, and earlier ones
    /// stay inactive until the views above them close.
    /// </summary>
    static LinkedList<NpcView> m_ViewList = new LinkedList<NpcView>();
    public static string szModelCamera = "UiModelCamera";
    /// <summary>
    /// Builds the model camera and its texture. The culling mask holds only the UiModel layer and
    /// the clear colour is fully transparent, so only model nodes land in m_RT, over a see-through
    /// background. It needs CameraMgr's UI camera and UiManager.m_UiRoot to exist already, and it
    /// leaves the camera inactive until OpenNode or SetCameraActive turns it on.
    /// </summary>
    static public void Init()
    {
        GameObject CameraObj = new GameObject();
        Camera uiCamera = CameraMgr.GetUiCamera();
        m_ViewCamera = CameraObj.AddComponent<Camera>();        
        m_ViewCamera.cullingMask = 1 << LayerMask.NameToLayer("UiModel");
        m_ViewCamera.clearFlags = CameraClearFlags.SolidColor;
        m_ViewCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        m_ViewCamera.depth = uiCamera.depth;        

        Quaternion rotation = new Quaternion();        
        rotation.eulerAngles = new Vector3(-1.2f, 0, 0);

        // These are assigned while the camera has no parent, and assigning transform.parent later
        // keeps the world pose, so they act as world position and rotation.
        m_ViewCamera.transform.localPosition = new Vector3(0f, 0.859f, -3.9f);
        m_ViewCamera.fieldOfView = 36.6f;
        
        m_ViewCamera.transform.localRotation = rotation;
        // A square aspect matches the square 768 by 768 texture created below.
        m_ViewCamera.aspect = 1.0f;

        m_ViewCamera.renderingPath = RenderingPath.UsePlayerSettings;
        m_ViewCamera.name = szModelCamera;

        m_ViewCamera.transform.parent = UiManager.m_UiRoot.transform;
        // The texture comes from Unity's temporary pool. A 16-bit depth buffer is set so the
        // models depth-sort inside the texture.
        m_RT = RenderTexture.GetTemporary(768, 768);

        m_RT.depth = 16;
        m_ViewCamera.targetTexture = m_RT;

        m_ViewCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the model camera in world space and returns its previous pose as {x, y, z, rx, ry,
    /// rz}, which a caller can later pass back to restore it. The angles come back in Unity's 0 to
    /// 360 form (an rx of -1.2 reads back as 358.8), and field of view is not saved. A fov of zero
    /// or less falls back to 36.6.
    /// </summary>
    static public float[] SetCameraWorldPos(float x, float y, float z, float rx, float ry, float rz, float  fov = 36.6f)
    {
        Vector3 oldPos = m_ViewCamera.transform.position;
        Vector3 oldRot = m_ViewCamera.transform.eulerAngles;
        float[] save = new float[6] { oldPos.x, oldPos.y, oldPos.z, oldRot.x, oldRot.y, oldRot.z };
        m_ViewCamera.transform.position = new Vector3(x, y, z);
        m_ViewCamera.transform.eulerAngles = new Vector3(rx, ry, rz);
		m_ViewCamera.fieldOfView = fov > 0 ? fov : 36.6f;
        return save;
    }

    static public void SetCameraActive(bool bActive)
    {
        m_ViewCamera.gameObject.SetActive(bActive);
    }

    /// <summary>
    /// Pushes a view onto the top of the stack. A view already in the list is closed first, so it
    /// moves to the top instead of appearing twice. Example: with [A, B], OpenNode(A) runs
    /// CloseNode(A), leaving [B] with B active, then hides B and appends A, giving [B, A] with only
    /// A shown.
    /// </summary>
    static public void OpenNode(NpcView View)
    {
        if (m_ViewList.Contains(View))
        {
            CloseNode(View);
        }


        if (m_ViewList.Last != null)
        {
            m_ViewList.Last.Value.gameObject.SetActive(false);
        }

        m_ViewList.AddLast(View);
        View.gameObject.SetActive(true);
        m_ViewCamera.gameObject.SetActive(true);        
    }

    /// <summary>
    /// Removes a view, hides it and reveals the new top view. When the list becomes empty, the
    /// camera is switched off as well. Closing a view that is not in the list has no effect, so
    /// closing twice changes nothing.
    /// </summary>
    static public void CloseNode(NpcView View)
    {
        if (m_ViewList.Contains(View) == false)
        {
            return;
        }
        m_ViewList.Remove(View);

        View.gameObject.SetActive(false);

        if (m_ViewList.Last != null)
        {
            NpcView newView = m_ViewList.Last.Value;
            newView.gameObject.SetActive(true);
        }
        else
        {
            m_ViewCamera.gameObject.SetActive(false);
        }        
    }

    /// <summary>
    /// Creates an empty node under the UI root on the UiModel layer, with a scale factor of 1 and a
    /// fresh NpcFeature, and returns its id. Children attached later are moved to the node's layer
    /// through ChangeLayersRecursively or ChangeAllChildLayer, so the same camera draws them.
    /// </summary>
    static public int CreateFeatureNode()
    {
        int nId = ++m_nKey;
        FeatureNode node = new FeatureNode();
        node.m_GameObject = new GameObject();
        node.m_GameObject.transform.parent = UiManager.m_UiRoot.transform;
        node.m_GameObject.name = "UiModel" + nId;
        node.m_GameObject.transform.localRotation = new Quaternion(0, 180, 0, 0);
        node.m_GameObject.layer = LayerMask.NameToLayer("UiModel");
        node.m_NpcFeature = new NpcFeature();
        node.m_fScale = 1.0f;
        m_NpcViewMap[nId] = node;
        return nId;
    }

    /// <summary>
    /// Like CreateFeatureNode, but it places the node at the given local position and Euler
    /// rotation and puts it on the "UI" layer. That layer is outside the model camera's culling
    /// mask.
    /// </summary>
    static public int CreateUiViewFeature(float fx, float fy, float fz, float rX = 0, float rY = 0, float rZ = 0)
    {
        int nId = ++m_nKey;
        FeatureNode node = new FeatureNode();
        node.m_GameObject = new GameObject();
        GameObject go = node.m_GameObject;
        go.transform.parent = UiManager.m_UiRoot.transform;
        go.name = "UiViewModel" + nId;
        go.layer = LayerMask.NameToLayer("UI");
        node.m_NpcFeature = new NpcFeature();
        m_NpcViewMap[nId] = node;
        go.transform.localPosition = new Vector3(fx, fy, fz);
        go.transform.localRotation = Quaternion.Euler(rX, rY, rZ);
        node.m_fScale = 1.0f;
        return nId;
    }

    /// <summary>
    /// Identical to CreateUiViewFeature except for the UiModel layer, so the model camera draws
    /// this node. Both methods use the "UiViewModel" name prefix.
    /// </summary>
    static public int CreateSceneViewFeature(float fx, float fy, float fz, float rX = 0, float rY = 0, float rZ = 0)
    {
        int nId = ++m_nKey;
        FeatureNode node = new FeatureNode();
        node.m_GameObject = new GameObject();
        GameObject go = node.m_GameObject;
        go.transform.parent = UiManager.m_UiRoot.transform;
        go.name = "UiViewModel" + nId;
        go.layer = LayerMask.NameToLayer("UiModel");
        node.m_NpcFeature = new NpcFeature();
        m_NpcViewMap[nId] = node;
        go.transform.localPosition = new Vector3(fx, fy, fz);
        go.transform.localRotation = Quaternion.Euler(rX, rY, rZ);
        node.m_fScale = 1.0f;
        return nId;
    }

    /// <summary>
    /// Sets the layer on the given transform, then recurses depth-first into every descendant. A
    /// GameObject's layer is not inherited by its children.
    /// </summary>
    public static void ChangeLayersRecursively(Transform trans, int nLayer)
    {
        trans.gameObject.layer = nLayer;
        foreach (Transform t in trans)
        {
            ChangeLayersRecursively(t, nLayer);
        }
    }

    /// <summary>
    /// Callback for PlayNpcEffectBullect. Params must hold the nine boxed values in the order that
    /// method packs them, because each cast unboxes to an exact type and a different type throws.
    /// The instance is named "Effect", which HideEffect always removes. With a positive bullet time
    /// it moves from the first point to the second; otherwise it plays in place and registers loop
    /// value 0, which EffectEnd treats as destroy.
    /// </summary>
    private static void LoadEffectFinishBullect(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] Params = (object[])param;
        int nFeatureId = (int)Params[0];
        int nEffectResID = (int)Params[1];
        float fBulletTime = (float)Params[2];
        float fx1 = (float)Params[3];
        float fy1 = (float)Params[4];
        float fz1 = (float)Params[5];
        float fx2 = (float)Params[6];
        float fy2 = (float)Params[7];
        float fz2 = (float)Params[8];

        FeatureNode node = GetFeatureNode(nFeatureId);
        if (node == null)
        {
            Debug.LogError("NpcView LoadEffectFinishBullect ERR ?? ChildWnd is null !! " + nFeatureId);
            return;
        }

        GameObject effect = GameObject.Instantiate((GameObject)obj);

        // Records the scale before the node factor is applied. Only a newly added EffectPlay
        // receives it.
        Vector3 orgSize = effect.transform.localScale;
        effect.transform.localScale *= node.m_fScale;
        effect.transform.parent = node.m_GameObject.transform;
        effect.name = "Effect";
        effect.transform.localPosition = new Vector3(0, 0, 0);
        effect.transform.localEulerAngles = new Vector3(0, 0, 0);
        ChangeLayersRecursively(effect.transform, node.m_GameObject.layer);

        // If the prefab already carries a MoveEffect, its own settings stay. The time and the two
        // points are written only to a newly added one.
        if (fBulletTime > 0)
        {
            MoveEffect moveEffect = effect.GetComponent<MoveEffect>();
            if (moveEffect == null)
            {
                moveEffect = effect.AddComponent<MoveEffect>();
                moveEffect.m_fMoveTime = fBulletTime;
                moveEffect.m_VFrom = new Vector3(fx1, fy1, fz1);
                moveEffect.m_VTo = new Vector3(fx2, fy2, fz2);
            }
        }
        else
        {
            EffectPlay effectPlay = effect.GetComponent<EffectPlay>();
            if (effectPlay == null)
            {
                effectPlay = effect.AddComponent<EffectPlay>();
                effectPlay.InitInfo();
                effectPlay.m_veOrgSize = orgSize;
            }
            effectPlay.RegisterEndCallback(EffectEnd, 0);
        }    
    }

    /// <summary>
    /// Callback for PlayNpcEffect. The instance is named "EffectNormal", so HideEffect removes it
    /// only when bAll is set, and SetUiViewFeatureActive(false) also removes it. nLoop is
    /// registered with the end callback for EffectEnd. When both a window name and an object name
    /// were passed, the node also gets render-queue ordering against that widget.
    /// </summary>
    private static void LoadEffectFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] Params = (object[])param;
        int nFeatureId = (int)Params[0];
        int nEffectResID = (int)Params[1];
        int nLoop = (int)Params[2];
        FeatureNode node = GetFeatureNode(nFeatureId);
        if (node == null)            
        {
            Debug.LogError("NpcView LoadEffectFinish ERR ?? ChildWnd is null !! " + nFeatureId);
            return;
        }

        GameObject effect = GameObject.Instantiate((GameObject)obj);

        EffectPlay effectPlay = effect.GetComponent<EffectPlay>();
        if (effectPlay == null)
        {
            effectPlay = effect.AddComponent<EffectPlay>();
            effectPlay.InitInfo();
        }

        effect.transform.localScale *= node.m_fScale;
        effect.transform.parent = node.m_GameObject.transform;
        effect.name = "EffectNormal";
        // With a zero offset and rotation and the node's layer, the effect sits at the node origin
        // and is drawn by the same camera as the model.
        effect.transform.localPosition = new Vector3(0, 0, 0);
        effect.transform.localEulerAngles = new Vector3(0, 0, 0);
        ChangeLayersRecursively(effect.transform, node.m_GameObject.layer);
        effectPlay.RegisterEndCallback(EffectEnd, nLoop);

        if (Params[3] != null && Params[4] != null)
        {
            string szUiName = (string)Params[3];
            string szObjectName = (string)Params[4];
            AddEffectRendQue(szUiName, szObjectName, node);
        }
    }

    /// <summary>
    /// Finds a UI window by name, then a named child through its WndCom. If that child has a
    /// UIWidget, it adds or reuses an EffectRenderQueue on the node's root GameObject and points it
    /// at the widget. A null argument or a missing window stops silently; a missing child is
    /// logged; a child without a widget does nothing.
    /// </summary>
    static public void AddEffectRendQue(string szUiName, string szObjectName, FeatureNode node)
    {
        if (szUiName == null || szObjectName == null || node == null)
        {
            return;
        }

        GameObject parentUi = UiManager.GetUiGameObject(szUiName);
        if (parentUi == null)
        {
            return;
        }

        WndCom wc = parentUi.GetComponent<WndCom>();
        Transform parentTrans = wc.FindChildTransform(szObjectName);
        if (parentTrans == null)
        {
            Debug.LogError("LoadEffectFinish can not find transform " + szObjectName);
            return;
        }

        UIWidget parentWidget = parentTrans.GetComponent<UIWidget>();
        if (parentWidget != null)
        {
            EffectRenderQueue renderQue = node.m_GameObject.GetComponent<EffectRenderQueue>();
            if (renderQue == null)
            {
                renderQue = node.m_GameObject.AddComponent<EffectRenderQueue>();
            }
            renderQue.ParentWidget = parentWidget;
            renderQue.nRenderQueue = 0;
        }
    }

    /// <summary>
    /// End handler for both effect paths. Param is the loop value boxed as int. Exactly 1 calls
    /// PlayAnimation(1f) again; every other value, including the 0 the bullet path registers,
    /// destroys the effect's GameObject.
    /// </summary>
    private static void EffectEnd(EffectPlay EffPlay, object Param)
    {
        int nLoop = (int)Param;
        if (nLoop == 1)
        {
            EffPlay.PlayAnimation(1f);
        }
        else
        {
            GameObject.Destroy(EffPlay.gameObject);
        }
    }

    /// <summary>
    /// Turns the effect id into a resource path and starts an async load. The five-element array
    /// must keep the order LoadEffectFinish reads. The node is checked again in the callback,
    /// because it can be destroyed while the load runs.
    /// </summary>
    static public void PlayNpcEffect(int nFeatureId, int nEffectResID,int nLoop = 0, string szUiName = null, string szObjectName = null)    
    {
        FeatureNode node = NpcViewMgr.GetFeatureNode(nFeatureId);
        if (node == null)
        {
            return;
        }

        string szResPath = RepresentSetting.GetEffectRes(nEffectResID, false);
        if (szResPath == null)
        {
            Debug.LogError("No Effect Res" + nEffectResID);
            return;
        }


        ResourceLoader.OnFinishEventHandler handler = LoadEffectFinish;
        ResourceLoader.LoadResourceAsync(szResPath, handler, new System.Object[] { nFeatureId, nEffectResID, nLoop, szUiName, szObjectName });
    }

    /// <summary>
    /// Same flow for moving effects. The nine values must keep the order LoadEffectFinishBullect
    /// unpacks, all coordinates stay floats, and a bullet time of 0 makes it an in-place effect at
    /// the node origin.
    /// </summary>
    static public void PlayNpcEffectBullect(int nFeatureId, int nEffectResID, float fBulletTime = 0, float x1 = 0, float y1 = 0, float z1 = 0, float x2 = 0, float y2 = 0, float z2 = 0)
    {
        FeatureNode node = NpcViewMgr.GetFeatureNode(nFeatureId);
        if (node == null)
        {
            return;
        }

        string szResPath = RepresentSetting.GetEffectRes(nEffectResID, false);
        if (szResPath == null)
        {
            UnityEngine.Debug.LogError("No Effect Res" + nEffectResID);
            return;
        }

        ResourceLoader.OnFinishEventHandler handler = LoadEffectFinishBullect;
        ResourceLoader.LoadResourceAsync(szResPath, handler, new System.Object[] { nFeatureId, nEffectResID, fBulletTime, x1, y1, z1, x2, y2, z2 });
    }

    /// <summary>
    /// Destroys the node's direct children by name: "Effect" always, and "EffectNormal" only when
    /// bAll is set. Other children, such as model parts, are kept. Unity defers Destroy until the
    /// end of the frame, so removing children while iterating the transform does not disturb the
    /// loop.
    /// </summary>
    static public void HideEffect(int nFeatureId, bool bAll = false)
    {
        FeatureNode node = GetFeatureNode(nFeatureId);
        if (node == null)
        {
            return;
        }
        foreach (Transform t in node.m_GameObject.transform)
        {
            if (t.gameObject.name == "Effect")
            {
                GameObject.Destroy(t.gameObject);
            }
            else if (bAll && t.gameObject.name == "EffectNormal")
            {
                GameObject.Destroy(t.gameObject);
            }
        }
    }

    /// <summary>
    /// Works for nodes from any Create method. It destroys the root GameObject together with
    /// everything parented under it and drops the id from the map. Loads still pending for that id
    /// then find no node in their callback and return.
    /// </summary>
    static public void DestroyUiViewFeature(int nId)
    {
        FeatureNode node = GetFeatureNode(nId);
        if (node == null)
        {
            return;
        }

        GameObject.Destroy(node.m_GameObject);
        node.m_GameObject = null;
        m_NpcViewMap.Remove(nId);
    }

    /// <summary>
    /// Shows or hides the node root. Hiding also destroys one direct child named "EffectNormal",
    /// found by name; "Effect" children are left in place.
    /// </summary>
    static public void SetUiViewFeatureActive(int nId, bool bActive)
    {
        FeatureNode node = GetFeatureNode(nId);
        if (node == null)
        {
            return;
        }
        node.m_GameObject.SetActive(bActive);
        if (bActive == false)
        {
            Transform effectNormal = node.m_GameObject.transform.FindChild("EffectNormal");
            if (effectNormal)
            {
                GameObject.Destroy(effectNormal.gameObject);
            }
        }
    }

    /// <summary>
    /// Sets a uniform local scale on the node root, which scales everything under it at once.
    /// Unlike m_fScale, which is multiplied into each newly loaded body, horse or effect, this
    /// value is not stored.
    /// </summary>
    static public void ScaleModel(int nId, float fScale)
    {
        FeatureNode node = GetFeatureNode(nId);
        if (node == null)
        {
            return;
        }
        node.m_GameObject.transform.localScale = new Vector3(fScale, fScale, fScale);
    }

    /// <summary>
    /// Plays a named main animation and returns its length from GetMainAniTime, or 0 on failure. A
    /// wrap of 0 means Loop, and a speed of 0 or less means 1, so (id, "run") plays looping at
    /// speed 1. On failure the clip is requested for the body and horse, and it is restarted when
    /// it arrives if it is still the current animation.
    /// </summary>
    static public float PlayAnimation(int nId,  string szAni, float fCrossFade = 0, int nWrap = 0, float fSpeed = 0)
    {
        nWrap = nWrap == 0 ? (int)WrapMode.Loop : nWrap;
        fSpeed = fSpeed > 0 ? fSpeed : 1.0f;

        FeatureNode node = NpcViewMgr.GetFeatureNode(nId);
        if (node == null)
        {
            return 0f;
        }

        bool bPlay = node.m_NpcFeature.PlayMainAnimation(szAni, fCrossFade, (WrapMode)nWrap, fSpeed);
        if (bPlay == false)
        {
            PlayAnimationFaild(nId, szAni);
            return 0f;
        }
        return node.m_NpcFeature.GetMainAniTime();
    }

    /// <summary>
    /// Returns null for an unknown id, which callers use to ignore stale ids.
    /// </summary>
    static public FeatureNode GetFeatureNode(int nViewId)
    {
        if (m_NpcViewMap.ContainsKey(nViewId) == false)
        {
            return null;
        }
        return m_NpcViewMap[nViewId];
    }

    /// <summary>
    /// Recovery after a failed play. It requests the missing clip for the default-layer body and
    /// horse parts, with reset enabled.
    /// </summary>
    public static void PlayAnimationFaild(int nNodeID, string stAni)
    {
        LoadPartAniClip(nNodeID, (int)NpcPartType.def_part_body, stAni, true);
        LoadPartAniClip(nNodeID, (int)NpcPartType.def_part_horse, stAni, true);
    }

    /// <summary>
    /// Locates the clip through the part's model: the part's resource file selects an
    /// NpcResAnimation, which maps the animation name to a clip path. It stops if the part has no
    /// animation or resource, already owns the clip, or no path is known. The request carries the
    /// part's resource id and file so the callback can detect a swap in the meantime.
    /// </summary>
    public static void LoadPartAniClip(int nNodeID, int nPart, string stAni, bool bResetAni)
    {
        FeatureNode node = GetFeatureNode(nNodeID);
        if (node == null)
        {
            return;
        }

        NpcPart npcPart = node.m_NpcFeature.GetLayerPart(nPart, (int)NpcPartLayer.def_layer_default);
        if (npcPart.m_Animation == null || npcPart.m_Res == null)
        {
            return;
        }

        AnimationClip aniClip = npcPart.m_Animation.GetClip(stAni);
        if (aniClip != null)
        {
            return;
        }
        string stModelFile = npcPart.m_Res.m_ResFile;

        if (stModelFile == null || stModelFile == string.Empty)
        {
            return;
        }

        NpcResAnimation Res = RepresentSetting.GetNpcAniResByPrefab(stModelFile);
        if (Res == null)
        {
            return;
        }

        string stAniFile = Res.GetAniClipPath(stAni);
        if (stAniFile == null || stAniFile == string.Empty)
        {
            return;
        }
        ResourceLoader.OnFinishEventHandler handler = LoadPartAniClipFinish;
        ResourceLoader.LoadResourceAsync(stAniFile, handler, new System.Object[] { nNodeID, npcPart.m_Res.m_nID, stModelFile, stAni, nPart, bResetAni });
    }

    /// <summary>
    /// Adds the loaded clip only if the node and part still exist, the part still has the same
    /// resource id and file as at request time, and no earlier request already added the clip. An
    /// object that is not an AnimationClip is ignored. If reset was requested and this is the
    /// node's current animation, the main animation restarts so the new clip plays.
    /// </summary>
    private static void LoadPartAniClipFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] Params = (object[])param;
        int nNodeID = (int)Params[0];
        int nResID = (int)Params[1];
        string stModelFile = (string)Params[2];
        string stAniName = (string)Params[3];
        int nPart = (int)Params[4];
        bool bResetAni = (bool)Params[5];
        FeatureNode node = GetFeatureNode(nNodeID);
        if (node == null)
        {
            return;
        }

        NpcPart np = node.m_NpcFeature.GetLayerPart(nPart, (int)NpcPartLayer.def_layer_default);
        if (np == null)
        {
            return;
        }

        if (np.m_Animation == null || np.m_Res == null)
        {
            return;
        }

        if (np.m_Res.m_nID != nResID || np.m_Res.m_ResFile != stModelFile)
        {
            return;
        }

        AnimationClip aniClip = np.m_Animation.GetClip(stAniName);
        if (aniClip != null)
        {
            return;
        }

        aniClip = obj as AnimationClip;
        if (aniClip == null)
        {
            return;
        }
        np.m_Animation.AddClip(aniClip, stAniName);
        if (bResetAni && stAniName == node.m_NpcFeature.m_strCurAni)
        {
            node.m_NpcFeature.ResetPlayMainAnimation();
        }
    }

    /// <summary>
    /// Callback for ChangeNpcPart, run once for each resource file. The result is dropped if the
    /// part's resource id changed after the request. Slot 1 becomes the part's main object and
    /// starts an animation; any other slot becomes the extra object. Both are bound to the body's
    /// GameObject under the slot name, moved to the node's layer and given the node's weapon state.
    /// </summary>
    public static void LoadNpcPartFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] Params = (object[])param;
        int nNodeID = (int)Params[0];
        int nPart = (int)Params[1];
        int nResID = (int)Params[2];
        int nSlot = (int)Params[3];
        int nLayer = (int)Params[4];
        int nModelAttrib = (int)Params[5];
        FeatureNode node = GetFeatureNode(nNodeID);
        if (node == null)
        {
            return;
        }

        NpcPart np = node.m_NpcFeature.GetLayerPart(nPart, nLayer);
        if (np == null)
        {
            return;
        }

        if (np.m_Res.m_nID != nResID)
        {
            return;
        }
        GameObject go = GameObject.Instantiate((GameObject)obj);
        string stSlot = string.Empty;
        NpcPart bodyPart = node.m_NpcFeature.GetBodyPart();
        // Part 2 binds to slot name 3; for part 1 the index flips, as in NpcRepresent: the first
        // file binds to slot name 2 and is stored as the extra object, the second binds to slot
        // name 1 and becomes the main object. Other parts use an empty slot name.
        if (nPart == (int)NpcPartType.def_part_weapon)
        {
            stSlot = RepresentSetting.GetSlotName(3);
        }
        else if (nPart == (int)NpcPartType.def_part_barb)
        {
            if (nSlot == 1)
            {
                stSlot = RepresentSetting.GetSlotName(2);
                nSlot = 2;
            }
            else
            {
                stSlot = RepresentSetting.GetSlotName(1);
                nSlot = 1;
            }
        }
        // This runs after the remap above. Parts other than weapon and barb keep the nSlot value
        // from the request and bind with an empty slot name.
        if (nSlot == 1)
        {
            np.Init(go, true);
            np.ChangeResAttrib(nModelAttrib, false);
            RepresentMgr.CloseShadowGameObj(go, false, false);
            RepresentMgr.ChangeAllChildLayer(go, node.m_GameObject.layer);
            np.BindGameObjSlot(bodyPart.m_GameObject, stSlot);

            np.PlayAnimation(string.Empty, 0.1f, WrapMode.Loop, 1);
        }
        else
        {
            np.SetGameObjExt(go);
            np.ChangeResAttribExt(nModelAttrib, false);
            RepresentMgr.CloseShadowGameObj(go, false, false);
            RepresentMgr.ChangeAllChildLayer(go, node.m_GameObject.layer);
            np.BindGameObjExtSlot(bodyPart.m_GameObject, stSlot);
        }
        RepresentMgr.ChangeWeaponState(go, node.nWeaponState);
    }

    /// <summary>
    /// Callback for ChangePartBody. It is ignored if the body's resource id or the node's
    /// single-NPC flag no longer match the request. Otherwise it unbinds parts from the old body,
    /// clears the old object, places the new one at the node origin scaled by m_fScale, binds it
    /// under the horse's body slot and rebinds the parts. It then plays "st", or "hst" when riding,
    /// and raises rep_feature_finish with the node id.
    /// </summary>
    public static void LoadPartBodyFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] Params = (object[])param;
        int nNodeID = (int)Params[0];
        int nResID = (int)Params[1];
        bool bSingleNpc = (bool)Params[2];
        int nModelAttrib = (int)Params[3];

        FeatureNode node = GetFeatureNode(nNodeID);
        if (node == null)
        {
            return;
        }

        NpcPart np = node.m_NpcFeature.GetLayerPart((int)NpcPartType.def_part_body, (int)NpcPartLayer.def_layer_default);
        if (np.m_Res.m_nID != nResID || node.m_NpcFeature.m_bSingleNpc != bSingleNpc)
        {
            return;
        }
        node.m_NpcFeature.UnbindPartFromBody(node.m_GameObject);
        np.ClearObj(false);
        GameObject go = GameObject.Instantiate((GameObject)obj);
        np.Init(go, false);
        np.ChangeResAttrib(nModelAttrib, false);
        go.transform.localScale *= node.m_fScale;
        go.transform.parent = node.m_GameObject.transform;
        go.transform.localPosition = new Vector3();
        go.transform.localRotation = new Quaternion();
        string stSlot = RepresentSetting.GetSlotName((int)NpcSlot.slot_body_supper_0);
        string stAni = "st";
        NpcPart horsePart = node.m_NpcFeature.GetHorsePart();
        np.BindGameObjSlot(horsePart.m_GameObject, stSlot);
        RepresentMgr.CloseShadowGameObj(go, false, false);
        RepresentMgr.ChangeAllChildLayer(go, node.m_GameObject.layer);
        node.m_NpcFeature.ResetBindPartFromBody();
        if (node.m_NpcFeature.IsRide())
        {
            stAni = "hst";
        }

        bool bPlay = node.m_NpcFeature.PlayMainAnimation(stAni, 0f, WrapMode.Loop, node.m_fSpeed);
        if (bPlay == false)
        {
            PlayAnimationFaild(nNodeID, stAni);
        }

        RepresentMgr.ChangeWeaponState(go, node.nWeaponState);

        EventAgent.UiNotify((int)EventRepID.rep_feature_finish, nNodeID);
    }

    /// <summary>
    /// If the flag and resource id already match, nothing loads: the idle animation replays and
    /// rep_feature_finish is raised at once, just as the load path would. An id of 0 removes the
    /// body. A single NPC takes its file and attribute from the NPC template; otherwise the
    /// default-layer body table is used. m_Res and the flag are set before loading, so requests for
    /// 5 and then 7 leave m_Res at 7 and the late result for 5 fails the id check.
    /// </summary>
    static public void ChangePartBody(int nNodeId, int nResID, bool bSingleNpc = false)
    {
        FeatureNode node = GetFeatureNode(nNodeId);
        NpcPart bodyPart = node.m_NpcFeature.GetLayerPart((int)NpcPartType.def_part_body, (int)NpcPartLayer.def_layer_default);
        if (node.m_NpcFeature.m_bSingleNpc == bSingleNpc && bodyPart.m_Res.m_nID == nResID)
        {
            string stAni = "st";
            if (node.m_NpcFeature.IsRide())
            {
                stAni = "hst";
            }
            bool bPlay = node.m_NpcFeature.PlayMainAnimation(stAni, 0f, WrapMode.Loop, node.m_fSpeed);
            if (bPlay == false)
            {
                PlayAnimationFaild(nNodeId, stAni);
            }
            EventAgent.UiNotify((int)EventRepID.rep_feature_finish, nNodeId);
            return;
        }
        if (nResID == 0)
        {
            node.m_NpcFeature.UnbindPartFromBody(node.m_GameObject);
            bodyPart.Clear(false);
            return;
        }

        NpcPartRes pr = null;
        int nResAttrib = 0;
        if (bSingleNpc == true)
        {
            NpcResTemplate npc = RepresentSetting.GetNpcRes(nResID);
            string stResFile = npc.m_szResFile;
            if (stResFile == null || stResFile == string.Empty)
            {
                return;
            }
            pr = new NpcPartRes(nResID, stResFile);
            nResAttrib = npc.m_nResAttribID;
        }
        else
        {
            pr = RepresentSetting.GetPartRes((int)NpcPartType.def_part_body, nResID, (int)NpcPartLayer.def_layer_default);
            nResAttrib = pr != null ? pr.m_ResAttribID : 0;
        }
        if (pr == null)
        {
            return;
        }

        bodyPart.m_Res = pr;
        node.m_NpcFeature.m_bSingleNpc = bSingleNpc;
        ResourceLoader.OnFinishEventHandler handler = LoadPartBodyFinish;
        ResourceLoader.LoadResourceAsync(pr.m_ResFile, handler, new System.Object[] { nNodeId, nResID, bSingleNpc, nResAttrib });
    }

    /// <summary>
    /// Callback for ChangeNpcHorse, ignored if the horse's resource id changed. It follows the body
    /// steps: unbind parts from the horse, clear it, instantiate at the node origin scaled by
    /// m_fScale, rebind the parts and play "hst".
    /// </summary>
    private static void LoadPartHorseFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        object[] Params = (object[])param;
        int nNodeID = (int)Params[0];
        int nResID = (int)Params[1];
        int nModelAttrib = (int)Params[2];
        FeatureNode node = GetFeatureNode(nNodeID);
        if (node == null)
        {
            return;
        }

        NpcPart np = node.m_NpcFeature.GetHorsePart();
        if (np.m_Res.m_nID != nResID)
        {
            return;
        }

        node.m_NpcFeature.UnbindPartFromHorse(node.m_GameObject);
        np.ClearObj(false);
        GameObject go = GameObject.Instantiate((GameObject)obj);
        np.Init(go, true);
        np.ChangeResAttrib(nModelAttrib, false);
        go.transform.localScale *= node.m_fScale;
        go.transform.parent = node.m_GameObject.transform;
        go.transform.localPosition = new Vector3();
        go.transform.localRotation = new Quaternion();
        RepresentMgr.CloseShadowGameObj(go, false, false);
        RepresentMgr.ChangeAllChildLayer(go, node.m_GameObject.layer);

        node.m_NpcFeature.ResetBindPartFromHorse();

        bool bPlay = node.m_NpcFeature.PlayMainAnimation("hst", 0f, WrapMode.Loop, node.m_fSpeed);
        if (bPlay == false)
        {
            PlayAnimationFaild(nNodeID, "hst");
        }
    }

    /// <summary>
    /// Does nothing if the id is unchanged. An id of 0 unmounts: parts are unbound from the horse,
    /// the part is cleared and "st" plays at speed 1 rather than m_fSpeed. Otherwise the new
    /// resource is stored before the load, so stale results are dropped.
    /// </summary>
    static public void ChangeNpcHorse(int nNodeId, int nResID)
    {
        FeatureNode node = GetFeatureNode(nNodeId);
        if (node == null)
        {
            return;
        }
        NpcPart np = node.m_NpcFeature.GetHorsePart();
        if (np.m_Res.m_nID == nResID)
        {
            return;
        }
        if (nResID == 0)
        {
            node.m_NpcFeature.UnbindPartFromHorse(node.m_GameObject);
            np.Clear(false);
            bool bPlay = node.m_NpcFeature.PlayMainAnimation("st", 0f, WrapMode.Loop, 1);
            if (bPlay == false)
            {
                PlayAnimationFaild(nNodeId, "st");
            }
            return;
        }
        NpcPartRes pr = RepresentSetting.GetPartRes((int)NpcPartType.def_part_horse, nResID, (int)NpcPartLayer.def_layer_default);
        if (pr == null)
        {
            return;
        }

        np.m_Res = pr;

        ResourceLoader.OnFinishEventHandler handler = LoadPartHorseFinish;
        ResourceLoader.LoadResourceAsync(pr.m_ResFile, handler, new System.Object[] { nNodeId, nResID, pr.m_ResAttribID });
    }

    /// <summary>
    /// Body and horse are refused here because they have their own methods. The current part is
    /// cleared, the new resource is stored, and up to two loads start, one per non-empty file. The
    /// first is tagged change_type_part_obj_one with the first attribute, the second
    /// change_type_part_obj_two with the second.
    /// </summary>
    static public void ChangeNpcPart(int nNodeId, int nPartID, int nResID, int nLayer = 0)
    {
        FeatureNode node = GetFeatureNode(nNodeId);
        if (node == null)
        {
            return;
        }
        if (nPartID == (int)NpcPartType.def_part_body || nPartID == (int)NpcPartType.def_part_horse)
        {
            Debug.LogError("ChangeNpcPart " + nPartID + " , ResId" + nResID);
            return;
        }

        NpcPart np = node.m_NpcFeature.GetLayerPart(nPartID, nLayer);
        if (np == null)
        {
            Debug.LogError("ChangeNpcPart " + nPartID + " , ResId" + nResID);
            return;
        }

        if (np.m_Res.m_nID == nResID)
        {
            return;
        }
        if (nResID == 0)
        {
            np.Clear(false);
            return;
        }

        NpcPartRes pr = RepresentSetting.GetPartRes(nPartID, nResID, nLayer);
        if (pr == null)
        {
            return;
        }
        np.Clear(false);
        np.m_Res = pr;
        if (pr.m_ResFile != string.Empty && pr.m_ResFile != null)
        {
            ResourceLoader.OnFinishEventHandler handler = LoadNpcPartFinish;
            ResourceLoader.LoadResourceAsync(pr.m_ResFile, handler, new System.Object[] { nNodeId, nPartID, nResID, (int)enumPartChangeType.change_type_part_obj_one, nLayer, pr.m_ResAttribID });
        }

        if (pr.m_ResFile2 != string.Empty && pr.m_ResFile2 != null)
        {
            ResourceLoader.OnFinishEventHandler handler = LoadNpcPartFinish;
            ResourceLoader.LoadResourceAsync(pr.m_ResFile2, handler, new System.Object[] { nNodeId, nPartID, nResID, (int)enumPartChangeType.change_type_part_obj_two, nLayer, pr.m_ResAttribID2 });
        }
    }

    /// <summary>
    /// Turns the node about Y only. When bAltValue is false nAngle is the absolute yaw; when true
    /// it is added, so a yaw of 90 plus 30 gives 120. X and Z rotation reset to 0 either way.
    /// </summary>
    static public void ChangeDir(int nNodeId, int nAngle, bool bAltValue)
    {
        FeatureNode node = GetFeatureNode(nNodeId);
        if (bAltValue == false)
        {
            node.m_GameObject.transform.localRotation = Quaternion.Euler(0f, nAngle, 0f);
        }
        else
        {
            Vector3 eulerAngles = node.m_GameObject.transform.localRotation.eulerAngles;
            node.m_GameObject.transform.localRotation = Quaternion.Euler(0f, eulerAngles.y + nAngle, 0f);
        }
    }
}
