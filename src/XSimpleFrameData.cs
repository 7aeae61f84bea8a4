/*
 * One recorded logic frame in XSimpleFrameBuffer's ring: the frame's tick time and its single
 * scaled value.
 */
public struct XSimpleFrameData
{
    public double m_lfTickCount;
    public float m_fValue;
}
