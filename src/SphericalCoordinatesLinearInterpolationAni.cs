/*
 * Moves a transform along a camera path built from a look-at point, a distance and a look-down
 * angle, each blended linearly from begin to end values. The transform is placed behind the
 * look-at point, along the reverse of its own forward direction, and pitched down toward that
 * point.
 */
using UnityEngine;

/// <summary>
/// implement for 球坐标差值动画
/// </summary>
public class SphericalCoordinatesLinearInterpolationAni : GameObjAniBase  
{
    Vector3 m_vBegin;
    Vector3 m_vEnd;
    Vector2 m_vDistanceChange;
    Vector2 m_vLookDownAngleChange;

    public SphericalCoordinatesLinearInterpolationAni() : base()
    {

    }
    /// <summary>
    /// Only stores the endpoints; Start must set the begin time that GetCurPos measures from.
    /// </summary>
    public void Init(float fTime, Vector3 vBegin, Vector3 vEnd, float fBeginDistance, float fEndDistance, float fLookDownAngleBegin, float fLookDownAngleEnd)
    {
        m_fTotalTime = fTime;
        m_vBegin = vBegin;
        m_vEnd = vEnd;
        m_vDistanceChange = new Vector2(fBeginDistance, fEndDistance);
        m_vLookDownAngleChange = new Vector2(fLookDownAngleBegin, fLookDownAngleEnd);
    }

    protected override void OnUpdate(Transform transform, float fPassTime)
    {
        Vector3 vPos;
        Quaternion qRotation;
        GetCurPos(transform.forward, out vPos, out qRotation);
        transform.position = vPos;
        transform.rotation = qRotation;
    }

    public bool GetCurPos(Vector3 vForward, out Vector3 vPos, out Quaternion outRotation)
    {
        float curTime = Time.time;
        Vector3 pos;
        // The blend factor is clamped at 1, and GetCurPos returns true once it gets there.
        float lerp = Mathf.Min((curTime - m_fBeginTime) / m_fTotalTime, 1f);
        float distance = m_vDistanceChange.x + (m_vDistanceChange.y - m_vDistanceChange.x) * lerp;
        float lookDownAngle = m_vLookDownAngleChange.x + (m_vLookDownAngleChange.y - m_vLookDownAngleChange.x) * lerp;
        Vector3 camLookAtPos = m_vBegin + (m_vEnd - m_vBegin) * lerp;
        UpdateCamera(vForward, lookDownAngle, distance, out outRotation, out pos);
        vPos = pos + camLookAtPos;
        if (lerp >= 1f)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Example: a forward of (0, 0, 1), an angle of 30 and a distance of 10 give an offset of (0,
    /// 5, -8.66), a heading of 0 and a rotation of (30, 0, 0), facing along +z toward the target.
    /// </summary>
    public void UpdateCamera(Vector3 vForward, float fLookDownAngle, float fDistance, out Quaternion outRotation, out Vector3 outPosition)
    {
        float heading = 0f;
        Vector3 vCamPos = CalculatePosition(-vForward, fLookDownAngle, fDistance);
        heading = -Mathf.Atan2(vCamPos.x, -vCamPos.z) * Mathf.Rad2Deg;
        Quaternion qRotation = new Quaternion();
        qRotation.eulerAngles = new Vector3(fLookDownAngle, heading, 0f);
        outRotation = qRotation;
        outPosition = vCamPos;
    }

    /// <summary>
    /// Height comes from the sine of the angle and horizontal reach from its cosine, laid along the
    /// horizontal projection of vOrgPosition; Abs keeps the offset on that side.
    /// </summary>
    private static Vector3 CalculatePosition(Vector3 vOrgPosition, float fLookDownAngle, float fDistance)
    {
        float fHeight = Mathf.Sin(fLookDownAngle / 180f * Mathf.PI) * fDistance;
        float fReach = Mathf.Cos(fLookDownAngle / 180f * Mathf.PI) * fDistance;
        // A forward vector with no horizontal part makes fXZLength zero and the x and z offsets NaN.
        float fXZLength = Mathf.Sqrt(vOrgPosition.x * vOrgPosition.x + vOrgPosition.z * vOrgPosition.z);
        float kx = vOrgPosition.x * Mathf.Abs(fReach / fXZLength);
        float kz = vOrgPosition.z * Mathf.Abs(fReach / fXZLength);
        return new Vector3(kx, fHeight, kz);
    }
}
