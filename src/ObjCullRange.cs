/*
 * Hides a small object's renderer when the camera manager's target is more than 8 units from a
 * sphere around the object's bounds, and shows it otherwise. AddObjCullRange adds and initialises
 * the component only when that sphere's radius is at most 2. LateUpdate checks only on odd logic
 * frames, and it turns the renderer back on when there is no target.
 */
using UnityEngine;

public class ObjCullRange : MonoBehaviour
{
    public float m_fObjExtRange = 0.0f;      //额外的直径增量
    public float m_fObjRange = 0.0f;
    private Renderer m_Render = null;
    private Transform m_Transform = null;

    public void Init()
    {
        m_Render = GetComponent<Renderer>();
        m_Transform = transform;

        if (m_Render == null)
        {
            enabled = false;
            return;
        }

        // The radius is half the diagonal of the bounds box: a 2 by 2 by 1 box has a diagonal of
        // 3, so the radius is 1.5.
        m_fObjRange = Vector3.Distance(new Vector3(0f, 0f, 0f), m_Render.bounds.size) * 0.5f;
        m_fObjExtRange = 0.0f;
    }

    public static void AddObjCullRange(GameObject gameObj)
    {
        if (gameObj.GetComponent<Renderer>() == null)
        {
            return;
        }
        Vector3 vObjSize = gameObj.GetComponent<Renderer>().bounds.size;
        float fObjRadius = Vector3.Distance(new Vector3(0f, 0f, 0f), vObjSize) * 0.5f;
        if (fObjRadius > 2f)
        {
            return;
        }
        ObjCullRange ObjCullRangeObj = gameObj.GetComponent<ObjCullRange>();
        if (ObjCullRangeObj == null)
        {
            ObjCullRangeObj = gameObj.AddComponent<ObjCullRange>();
        }
        ObjCullRangeObj.Init();
    }

    void LateUpdate()
    {
        //选择隔帧更新
        if (GameWorld.m_nLogicFrame % 2 == 0 || m_Render == null)
        {
            return;
        }

        if (CameraMgr.s_TargetObj == null)
        {
            if (m_Render.enabled == false)
            {
                m_Render.enabled = true;
            }
            return;
        }

        Vector3 vTargetPos = CameraMgr.s_TargetObj.m_Transform.position;
        Vector3 ObjPos = m_Transform.position;

        // This is the gap from the target to the sphere's surface: a target 10 away from an object
        // of radius 1.5 gives 8.5, so the renderer is hidden.
        float fDistance = Vector3.Distance(vTargetPos, ObjPos) - m_fObjRange - m_fObjExtRange;
        if (fDistance > 8f)
        {
            //可调
            m_Render.enabled = false;
        }
        else
        {
            m_Render.enabled = true;
        }
    }
}
