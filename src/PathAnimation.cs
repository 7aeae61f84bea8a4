/*
 * Moves a shared offset toward a queue of path points, each at its own speed scaled by the play
 * speed. The offset lives in a ShakePosInfo that the caller passes to Play. Init must run before
 * any point is pushed, because Init creates the queue. Each frame Update steps toward the head
 * point; on arrival that point is removed and, when looping, added back at the tail, so the path
 * cycles. Playing stops once the play time has passed, and Stop zeroes the caller's offset and
 * drops the reference to it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

//运动路径信息结构
internal class PathPosInfo
{
    public Vector3 m_Pos;
    public float m_fSpeed;
};

//抖动位移信息结构
public class ShakePosInfo
{
    public Vector3 m_Pos;
};

public class PathAnimation : MonoBehaviour
{
    List<PathPosInfo> m_ShakePath;

    public float m_fCurTime;
    public float m_fPlayTime;
    public float m_fPlaySpeed;

    public bool m_bPlay;
    public bool m_bMoveLoop;
    public ShakePosInfo m_ShakePos;

    public void Init()
    {
        m_fCurTime = 0f;
        m_fPlayTime = 0f;
        m_fPlaySpeed = 1.0f;
        m_bPlay = false;
        m_bMoveLoop = true;
        m_ShakePath = new List<PathPosInfo>();
    }

    public void PushShakePos(float fX, float fY, float fZ, float fSpeed)
    {
        PathPosInfo ShakePos = new PathPosInfo();
        ShakePos.m_Pos.x = fX;
        ShakePos.m_Pos.y = fY;
        ShakePos.m_Pos.z = fZ;
        ShakePos.m_fSpeed = fSpeed;
        m_ShakePath.Add(ShakePos);
    }

    void PushShakePos(PathPosInfo ShakePos)
    {
        m_ShakePath.Add(ShakePos);
    }

    public void PopShakePos()
    {
        m_ShakePath.RemoveAt(0);
    }

    public void ClearShake()
    {
        m_ShakePath.Clear();
        if (null != m_ShakePos)
        {
            m_ShakePos.m_Pos = new Vector3(0, 0, 0);
        }
        m_ShakePos = null;
    }

    public void Play(ShakePosInfo ShakePos, float fPlayTime, float fPlaySpeed = 1.0f, bool bMoveLoop = true)
    {
        m_bPlay = true;
        m_fPlayTime = fPlayTime;
        m_fPlaySpeed = fPlaySpeed;
        m_ShakePos = ShakePos;
        // Each play starts the offset at zero, so the first leg runs from the origin to the head
        // point.
        m_ShakePos.m_Pos = new Vector3(0, 0, 0);
        m_bMoveLoop = bMoveLoop;
        m_fCurTime = 0f;
    }

    public void Stop()
    {
        m_bPlay = false;
        ClearShake();
    }

    void Update()
    {
        if (!m_bPlay || m_ShakePath.Count <= 0 || null == m_ShakePos)
        {
            return;
        }

        if (m_fCurTime >= m_fPlayTime)
        {
            Stop();
            return;
        }

        m_fCurTime += Time.deltaTime;

        PathPosInfo EndPos = m_ShakePath[0];

        m_ShakePos.m_Pos = Vector3.MoveTowards(m_ShakePos.m_Pos, EndPos.m_Pos, EndPos.m_fSpeed * m_fPlaySpeed * Time.deltaTime);
        // The head point moves to the tail only on arrival, so the path keeps its order across
        // loops.
        if (ToolFunction.Vec3Equal(ref m_ShakePos.m_Pos, ref EndPos.m_Pos))
        {
            PopShakePos();

            if (m_bMoveLoop)
            {
                PushShakePos(EndPos);
            }
        }
    }
}
