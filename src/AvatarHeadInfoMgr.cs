/*
 * Manages floating head labels built from the RoleData prefab, which Init loads asynchronously.
 * Labels are parented under the UI root's "UiView" node. A label for a character is handed to the
 * NPC, which owns it. A scene object's label is named "HeadUi_" plus the object path, with '\' for
 * each '/' (which Find would read as a step), and follows that object's HeadUiPoint child. The
 * set, show and destroy methods find a scene label again by that name and do nothing if it is
 * missing.
 */
using UnityEngine;

public class AvatarHeadInfoMgr
{
    /// <summary>
    /// Stays unset until OnFinishAvatarHead runs, so labels should only be added after loading
    /// completes.
    /// </summary>
    static private GameObject m_HeadObj = null;

    public static void Init()
    {
        ResourceLoader.OnFinishEventHandler listener = new ResourceLoader.OnFinishEventHandler(OnFinishAvatarHead);
        ResourceLoader.LoadResourceAsync("UI/Prefabs/Login/RoleData.prefab", listener, null);
    }

    /// <summary>
    /// The label starts hidden at the parent's origin and takes the parent's layer so the UI camera
    /// draws it.
    /// </summary>
    public static void AddHeadUi(NpcRepresent Npc)
    {
        GameObject obj = GameObject.Instantiate<GameObject>(m_HeadObj);
        if (obj == null)
        {
            Debug.LogError("AvatarHeadInfoMgr GetOneAvatarHead Instantiate obj fail !! go is null !!");
            return;
        }

        AvatarHeadInfo headInfoUi = obj.GetComponent<AvatarHeadInfo>();
        obj.SetActive(false);

        Transform parentTransform = UiManager.m_UiRoot.transform.FindChild("UiView");
        Transform objTransform = obj.transform;
        objTransform.parent = parentTransform;
        objTransform.localPosition = Vector3.zero;
        objTransform.localRotation = Quaternion.identity;
        objTransform.localScale = Vector3.one;
        obj.layer = parentTransform.gameObject.layer;

        Npc.AttachHeadInfoUi(headInfoUi);
    }

    //绑定在场景中物件的HeadUI
    public static void AddHeadUiToGameObj(string szGameObj)
    {
        //为了获取位置
        Transform pointTransform = SceneMgr.MapObject.transform.Find(szGameObj + "/HeadUiPoint");
        if (!pointTransform)
        {
			Debug.LogError("AddHeadUiToGameObj not obj " + szGameObj);
            return;
        }

        Transform parentTransform = UiManager.m_UiRoot.transform.FindChild("UiView");

        Transform headUiTransform = parentTransform.Find("HeadUi_" + szGameObj.Replace('/', '\\'));
        GameObject obj;
        if (headUiTransform != null)
            obj = headUiTransform.gameObject;
        else
        {
            obj = GameObject.Instantiate<GameObject>(m_HeadObj);

            if (obj == null)
            {
                Debug.LogError("AvatarHeadInfoMgr AddHeadUiToGameObj Instantiate obj fail !! go is null !!");
                return;
            }

            obj.name = "HeadUi_" + szGameObj.Replace('/', '\\');
            Transform objTransform = obj.transform;
            objTransform.parent = parentTransform;
            objTransform.localPosition = Vector3.zero;
            objTransform.localRotation = Quaternion.identity;
            objTransform.localScale = Vector3.one;
            obj.layer = parentTransform.gameObject.layer;
        }

        // Makes the label track the scene object's HeadUiPoint in screen space through the UI
        // camera.
        UIFollowTarget pUIFollowTarget = obj.GetComponent<UIFollowTarget>();
        pUIFollowTarget.target = pointTransform;
        pUIFollowTarget.uiCamera = CameraMgr.GetUiCamera();
        pUIFollowTarget.enabled = true;

        // New and reused labels are hidden here until SetAvatarHeadInfoVisible shows them.
        obj.SetActive(false);
    }

    public static void SetAvatarHeadInfo(string szGameObj, string szName, string szFaction, string szLevel)
    {
        //找到node
        Transform parentTransform = UiManager.m_UiRoot.transform.FindChild("UiView");
        Transform headUiTransform = parentTransform.Find("HeadUi_" + szGameObj.Replace('/', '\\'));
        if (headUiTransform == null)
        {
			// A label must first exist from AddHeadUiToGameObj.
			Debug.LogError("SetAvatarHeadInfo not obj " + szGameObj);
            return;
        }

        AvatarHeadInfo info = headUiTransform.GetComponent<AvatarHeadInfo>();
        if (info == null)
        {
            Debug.LogError("SetAvatarHeadInfo not component " + szGameObj);
            return;
        }

        info.SetName(szName);
        info.SetFaction(szFaction);
        info.SetLevel(szLevel);
    }

    public static void SetAvatarHeadInfoVisible(string szGameObj, bool bActive)
    {
        //找到node
        Transform parentTransform = UiManager.m_UiRoot.transform.FindChild("UiView");
        Transform headUiTransform = parentTransform.Find("HeadUi_" + szGameObj.Replace('/', '\\'));
        if (headUiTransform == null)
        {
            return;
        }

        headUiTransform.gameObject.SetActive(bActive);
    }

    public static void DestroyAvatarHeadInfo(string szGameObj)
    {
        //找到node
        Transform parentTransform = UiManager.m_UiRoot.transform.FindChild("UiView");
        Transform headUiTransform = parentTransform.Find("HeadUi_" + szGameObj.Replace('/', '\\'));
        if (headUiTransform == null)
        {
            return;
        }

        GameObject.Destroy(headUiTransform.gameObject);
    }

    static void OnFinishAvatarHead(object obj, object param)
    {
        // If the load result is not a GameObject, the template becomes null.
        m_HeadObj = obj as GameObject;
    }

    /// <summary>
    /// Removes a label created by AddHeadUi, which is not named "HeadUi_", so DestroyAvatarHeadInfo
    /// cannot find it.
    /// </summary>
    public static void Delete(AvatarHeadInfo headUiObj)
    {
        if (headUiObj == null)
        {
            Debug.LogError("AvatarHead Delete() headUiObj == null !!");
            return;
        }

        GameObject.Destroy(headUiObj.gameObject);
    }
}
