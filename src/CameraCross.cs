/*
 * Interpolates linearly over a frame range from a start position fixed at construction to an end
 * position supplied on each GetCrossPos call.
 */
using UnityEngine;

public class CameraCross
{
    public float m_fBeginFrame;

    public float m_fEndFrame;

    public Vector3 m_vBeginPos;

    public CameraCross(float fBeginFrame, float fEndFrame, Vector3 vBeginPos)
    {
        this.m_fBeginFrame = fBeginFrame;
        this.m_fEndFrame = fEndFrame;
        this.m_vBeginPos = vBeginPos;
    }

    public Vector3 GetCrossPos(float fTime, Vector3 vEndPos)
    {
        // Clamping times past the end makes the fraction exactly 1, so the result holds at
        // vEndPos.
        if (fTime > this.m_fEndFrame)
        {
            fTime = this.m_fEndFrame;
        }
        // Each axis adds the elapsed fraction of its distance: for frames 0 to 10 and x from 0 to
        // 20, time 5 gives x 10.
        return new Vector3(this.m_vBeginPos.x + (vEndPos.x - this.m_vBeginPos.x) * (fTime - this.m_fBeginFrame) / (this.m_fEndFrame - this.m_fBeginFrame), this.m_vBeginPos.y + (vEndPos.y - this.m_vBeginPos.y) * (fTime - this.m_fBeginFrame) / (this.m_fEndFrame - this.m_fBeginFrame), this.m_vBeginPos.z + (vEndPos.z - this.m_vBeginPos.z) * (fTime - this.m_fBeginFrame) / (this.m_fEndFrame - this.m_fBeginFrame));
    }
}
