/*
 * One model preview node of NpcViewMgr (kept in NpcViewMgr.m_NpcViewMap by id): its root object
 * under the UI root, the parts it shows, the scale applied to parts as they load, the speed its
 * idle animations play at (1, normal speed, until NpcView.SetAnimationSpeed changes it) and the
 * weapon state applied to loaded parts (0 hides the weapon effects).
 */
using UnityEngine;

public class FeatureNode
{
    public GameObject m_GameObject;
    public NpcFeature m_NpcFeature;
    public float m_fScale = 1.0f;
    public float m_fSpeed = 1.0f;
    public int nWeaponState = 0;
}
