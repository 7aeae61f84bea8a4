/*
 * One NPC's representation state, shared with the native core: NpcRepresent allocates a block of
 * this size (CreatedRepDataPtr), hands it to the core with RepresentDLL.OnCreateNpcRepFinish, and
 * copies it back each logic tick (UpdateRepData). The layout is sequential and blittable, so the
 * core must write the same fields in this order: action (id, frame, frame count, resource type),
 * position in hundredths of a map unit (x, y, height), direction in 64ths of a turn, the doing
 * state (enumNPC_DOING), the ignore-obstacle jump flag, blood type and hit points.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct NpcRepresentData
{
    public byte m_byActId;
    public int m_nActFrame;
    public int m_nTotalFrame;
    public byte m_byActResType;
    public int m_nX;
    public int m_nY;
    public int m_nHeight;
    public int m_nDir;
    public byte m_byDoing;
    public byte m_byIgnoreObstacleJump;
    public byte m_byBloodType;
    public int m_nCurHP;
    public int m_nMaxHP;
}
