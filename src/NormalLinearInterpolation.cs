/*
 * Moves a transform's local position and Euler rotation linearly, from their values at Init to the
 * given targets, over a set time.
 */
using UnityEngine;

/// <summary>
///  实现xy的 线性插值
/// </summary>
public class NormalLinearInterpolation : GameObjAniBase
{

    Vector3 m_StartPos = Vector3.zero;
    Vector3 m_EndPos = Vector3.zero;
    Vector3 m_PosSpeed = Vector3.zero;

    Vector3 m_StartRotation = Vector3.zero;
    Vector3 m_EndRotation = Vector3.zero;
    Vector3 m_RotationSpeed = Vector3.zero;

    public NormalLinearInterpolation()
    {

    }
    /// <summary>
    /// Captures the start pose and per-second rates; Start must still be called to set the begin
    /// time, and it overwrites the total time.
    /// </summary>
    public void Init(float fTotalTime, Transform transform, Vector3 vEndPos, Vector3 vEndRotation)
    {
        m_fTotalTime = fTotalTime;
        m_StartPos = transform.localPosition;
        m_EndPos = vEndPos;

        m_StartRotation = transform.localRotation.eulerAngles;
        m_EndRotation = vEndRotation;

        m_PosSpeed = (m_EndPos - m_StartPos) / fTotalTime;
        m_RotationSpeed = (m_EndRotation - m_StartRotation) / fTotalTime;
    }
    
    protected override void OnUpdate(Transform transform, float fPassTime)
    {
        if (fPassTime >= m_fTotalTime)
        {
            transform.localPosition = m_EndPos;
            transform.localRotation = Quaternion.Euler(m_EndRotation);
        }
        else
        {
            // Each Euler component advances on its own; for example, a 2 second move from x 0 to
            // 10 is at x 5 after 1 second.
            transform.localPosition = m_StartPos + fPassTime * m_PosSpeed;
            transform.localRotation = Quaternion.Euler(m_StartRotation + fPassTime * m_RotationSpeed);
        }
    }

}
