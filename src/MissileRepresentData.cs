/*
 * One missile's representation state, shared with the native core the same way as
 * NpcRepresentData (MissileRepresent allocates it, RepresentDLL.OnCreateMissileRepFinish hands it
 * over, and it is copied back each tick): position and destination in hundredths of a map unit,
 * height, direction in 64ths of a turn, and the state (1 keeps a hidden missile hidden).
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct MissileRepresentData
{
    public int m_nX;
    public int m_nY;
    public int m_nHeight;
    public int m_nDstX;
    public int m_nDstY;
    public int m_nDir;
    public int m_nMissileState;
}
