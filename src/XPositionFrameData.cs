/*
 * One recorded logic frame in XPositionFrameBuffer's ring: the frame's tick time and the four
 * scaled values (position x, y, z and the height above ground) interpolated between frames.
 */
public struct XPositionFrameData
{
    public double m_lfTickCount;
    public float m_fX;
    public float m_fY;
    public float m_fZ;
    public float m_fW;
}
