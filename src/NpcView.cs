/*
 * A model preview shown in a window: put on the widget that shows NpcViewMgr's render texture.
 * It owns one NpcViewMgr node (created on first use, destroyed with the view), forwards the Lua
 * calls that WndCom's NpcView_* methods make to NpcViewMgr with that node's id, and shows its node
 * only while the view itself is active (NpcViewMgr.OpenNode/CloseNode switch between views by
 * activating their objects, and all nodes share one preview camera).
 */
using UnityEngine;

public class NpcView : MonoBehaviour
{
    /// <summary>The NpcViewMgr node id, 0 until the view is first used.</summary>
    public int m_nNodeId = 0;

    FeatureNode GetNode()
    {
        if (m_nNodeId == 0)
        {
            m_nNodeId = NpcViewMgr.CreateFeatureNode();
            NpcViewMgr.GetFeatureNode(m_nNodeId).m_GameObject.SetActive(gameObject.activeInHierarchy);
        }
        return NpcViewMgr.GetFeatureNode(m_nNodeId);
    }

    void OnEnable()
    {
        FeatureNode node = NpcViewMgr.GetFeatureNode(m_nNodeId);
        if (node != null && node.m_GameObject != null)
            node.m_GameObject.SetActive(true);
    }

    void OnDisable()
    {
        FeatureNode node = NpcViewMgr.GetFeatureNode(m_nNodeId);
        if (node != null && node.m_GameObject != null)
            node.m_GameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (Main.m_bQuit)
            return;
        NpcViewMgr.CloseNode(this);
        if (m_nNodeId != 0)
            NpcViewMgr.DestroyUiViewFeature(m_nNodeId);
        m_nNodeId = 0;
    }

    /// <summary>
    /// Shows a body part (bSingleNpc false) or a whole NPC model by NpcRes id (bSingleNpc true).
    /// </summary>
    public void ChangePartBody(int nResID, bool bSingleNpc)
    {
        GetNode();
        NpcViewMgr.ChangePartBody(m_nNodeId, nResID, bSingleNpc);
    }

    public void ChangePartHorse(int nResID)
    {
        GetNode();
        NpcViewMgr.ChangeNpcHorse(m_nNodeId, nResID);
    }

    /// <summary>nLayer 0 is the model, 1 the part's effect.</summary>
    public void ChangeNpcPart(int nPartID, int nResID, int nLayer)
    {
        GetNode();
        NpcViewMgr.ChangeNpcPart(m_nNodeId, nPartID, nResID, nLayer);
    }

    /// <summary>Places the model relative to the UI root, in front of the preview camera.</summary>
    public void SetModePos(float x, float y, float z)
    {
        GetNode().m_GameObject.transform.localPosition = new Vector3(x, y, z);
    }

    /// <summary>
    /// Sets the speed of the playing animation and of the animations played later.
    /// </summary>
    public void SetAnimationSpeed(float fSpeed)
    {
        FeatureNode node = GetNode();
        node.m_fSpeed = fSpeed;
        node.m_NpcFeature.m_fCurSpeed = fSpeed;
        NpcPart[] parts = { node.m_NpcFeature.GetBodyPart(), node.m_NpcFeature.GetHorsePart() };
        foreach (NpcPart part in parts)
        {
            if (part != null && part.m_AnimationState != null)
                part.m_AnimationState.speed = fSpeed;
        }
    }

    /// <summary>0 hides the weapon effects of the loaded parts and of parts loaded later.</summary>
    public void SetWeaponState(int nState)
    {
        FeatureNode node = GetNode();
        node.nWeaponState = nState;
        RepresentMgr.ChangeWeaponState(node.m_GameObject, nState);
    }

    public void SetScale(float fScale)
    {
        GetNode();
        NpcViewMgr.ScaleModel(m_nNodeId, fScale);
    }

    public void Open()
    {
        GetNode();
        NpcViewMgr.OpenNode(this);
    }

    public void Close()
    {
        NpcViewMgr.CloseNode(this);
    }

    /// <summary>Turns the model to nAngle degrees, or by nAngle with bAltValue.</summary>
    public void ChangeDir(int nAngle, bool bAltValue)
    {
        GetNode();
        NpcViewMgr.ChangeDir(m_nNodeId, nAngle, bAltValue);
    }

    /// <summary>
    /// Plays an animation at the view's speed, looped or once; returns its length in seconds (0
    /// while the clip is still loading).
    /// </summary>
    public float PlayAnimation(string szAni, float fCrossFade, bool bLoop)
    {
        FeatureNode node = GetNode();
        int nWrap = bLoop ? (int)WrapMode.Loop : (int)WrapMode.Once;
        return NpcViewMgr.PlayAnimation(m_nNodeId, szAni, fCrossFade, nWrap, node.m_fSpeed);
    }
}
