/*
 * Editor gizmo component for a map's walk grid: a byte value per cell of size GRID_SIZE, laid out
 * row by row (index = z * m_nGridCountX + x) in GridProperty, plus NPC spawn points per class.
 * Tool code sets the brush with SetBrushPos, which stores a position relative to m_vBeginPos, and
 * then paints cells with BrushMap or adds and removes NPC points. OnDrawGizmos draws the grid
 * lines, the painted cells, the brush area and the NPC icons. GetPathFillData floods out from the
 * border through cells with value 0; when enabled, DrawProperty shows every reached cell in the
 * barrier colour.
 */
using UnityEngine;

public class SceneProperty : MonoBehaviour
{
    public enum BrushType
    {
        none = 0,
        trap = 1,
        /// <summary>
        /// npc marks NPC spawn painting; it selects the flag icon in DrawIcon.
        /// </summary>
        npc = 2,    //npc/*怪物*/刷新点
        dynamic_obs = 200,//动态场景障碍物(只针对怪物)
        barrier_jump = 254,
        barrier = 255,
    }

    /// <summary>
    /// Cell edge in world units; cell (x, y) covers x*0.28 to (x+1)*0.28 from the origin.
    /// </summary>
    public const float GRID_SIZE = 0.28f;

    public int m_nGridCountX;
    public int m_nGridCountY;

    public GridProperty m_gridProperty;
    public Vector3 m_terrainSize;

    protected Color m_barrierColor = new Color(1.0f, 0.0f, 0.0f, 0.3f);
    protected Color m_barrierJumpColor = new Color(1.0f, 1.0f, 0.0f, 0.6f);
    protected Color m_defaultColor = new Color(0.0f, 1.0f, 0.0f, 0.3f);
    protected Color m_brushColor = new Color(0.0f, 0.0f, 1.0f, 0.5f);

    private bool m_bShowPathFill = false;

    protected Color[] m_pTrapColor = null;

    /// <summary>
    /// Brush coordinates relative to m_vBeginPos; m_fBrushPosY holds the world Z offset.
    /// </summary>
    public float m_fBrushPosX { get; set; }
    public float m_fBrushPosY { get; set; }
    public int m_nBrushSize { get; set; }
    public float m_fGridsHeight { get; set; }

    //原点
    public Vector3 m_vBeginPos { get; set; }

    public BrushType m_currentBrush = BrushType.barrier;

    public int m_nCurSelectNpcClass = 0;

    public byte m_selectedTrapData { get; set; }


    public Vector3 GetGridPosition(int gridX, int gridY)
    {
        // Returns the cell centre; cell 3 on x gives 3.5 * 0.28 = 0.98 plus the origin x.
        return new Vector3(
            (gridX + 0.5f) * GRID_SIZE + m_vBeginPos.x,
            m_fGridsHeight,
            (gridY + 0.5f) * GRID_SIZE + m_vBeginPos.z);
    }

    protected bool IsPositionInMap(Vector3 pos)
    {
        // Expects a position relative to the origin. Floor keeps small negatives out of the map:
        // -0.1 / 0.28 floors to -1.
        return IsGridInMap((int)Mathf.Floor(pos.x / GRID_SIZE), (int)Mathf.Floor(pos.z / GRID_SIZE));
    }

    protected bool IsGridInMap(int nGridX, int nGridY)
    {
        return (nGridX >= 0
            && nGridY >= 0
            && nGridX < m_nGridCountX
            && nGridY < m_nGridCountY);
    }

    protected void OnDrawGizmos()
    {
        DrawGrid();
        DrawProperty();
        DrawBrush();
        DrawIcon();
    }

    protected void DrawIcon()
    {
        if (m_gridProperty.m_NpcClassPointList == null)
            return;

        for (int i = 0; i < m_gridProperty.m_NpcClassPointList.Count; i++)
        {
            GridProperty.NpcPointClass data = m_gridProperty.m_NpcClassPointList[i];
            foreach (Point p in data.points)
            {
                // NPC points are stored in hundredths of a unit, so a stored 123 draws at 1.23
                // from the origin.
                Vector3 pos = new Vector3(
                                p.x * 0.01f + m_vBeginPos.x,
                                m_fGridsHeight,
                                p.y * 0.01f + m_vBeginPos.z);

                // Only the selected class, and only while the npc brush is active, uses the flag
                // icon; other points use an icon named by their class index.
                if (m_currentBrush == BrushType.npc && m_nCurSelectNpcClass == i)
                    Gizmos.DrawIcon(pos, "Flag.png", false);
                else
                    Gizmos.DrawIcon(pos, i.ToString(), false);
            }
            //End foreach
        }
        //End for
    }

    protected void DrawBrush()
    {
        if (IsPositionInMap(new Vector3(m_fBrushPosX, 0.0f, m_fBrushPosY)))
        {
            Point[] grids = GetBrushGrids(m_fBrushPosX, m_fBrushPosY);
            Gizmos.color = m_brushColor;
            foreach (Point p in grids)
            {
                Gizmos.DrawCube(GetGridPosition(p.x, p.y), new Vector3(GRID_SIZE, 0.0f, GRID_SIZE));
            }
        }
    }

    protected void DrawProperty()
    {
        if (m_pTrapColor == null)
            CreateTrapColor();
        
        for (int z = 0; z < m_nGridCountY; ++z)
        {
            for (int x = 0; x < m_nGridCountX; ++x)
            {
                // A null property array ends only the inner loop, so the check runs again for each
                // row.
                if (m_gridProperty.m_propertyArray == null)
                    break;

                BrushType currentType = (BrushType)m_gridProperty.m_propertyArray[z * m_nGridCountX + x];

                // When path fill is shown, cells reached from the border are drawn in the barrier
                // colour whatever their stored value.
                if (m_bShowPathFill && m_pathFill != null && m_pathFill[z * m_nGridCountX + x])
                    currentType = BrushType.barrier;

                if (currentType == BrushType.none)
                    continue;

                // Cell values index the 256-entry colour table directly, so any byte value has a
                // colour.
                Gizmos.color = m_pTrapColor[(int)currentType];

                if (currentType == BrushType.barrier || currentType == BrushType.barrier_jump)
                {
                    Gizmos.DrawCube(GetGridPosition(x, z), new Vector3(GRID_SIZE, 0.0f, GRID_SIZE));
                }
                else
                {
                    Vector3 pos = GetGridPosition(x, z);
                    // The selected trap value is marked with a sphere and a tall vertical line,
                    // but only while the trap or dynamic_obs brush is active.
                    if((byte)currentType == m_selectedTrapData)
                    {
                        //绘制当前选中adv对象位置
                        if (m_currentBrush == BrushType.trap || m_currentBrush == BrushType.dynamic_obs)
                        {
                            Gizmos.DrawWireSphere(pos, GRID_SIZE / 3);
                            Gizmos.DrawLine(pos, pos + new Vector3(0f, 1000f, 0f));
                        }
                    }
                    // Non-barrier values are drawn as a cube smaller than the cell, so they stay
                    // distinct from barrier cells.
                    Gizmos.DrawCube(pos, new Vector3(0.196f, 0.0f, 0.14f));
                }
            }
        }
    }

    protected void DrawGrid()
    {
        Vector3 startPos = m_vBeginPos;
        Vector3 endPos = startPos + Vector3.right * GRID_SIZE * m_nGridCountX;
        startPos.y = m_fGridsHeight;
        endPos.y = m_fGridsHeight;

        // Every 32nd grid line is drawn red as a block marker; the rest are blue.
        int nGridDivideSize = 32;
        // Draws m_nGridCountY + 1 lines so both the top and bottom edges of the grid are closed.
        for (int z = 0; z <= m_nGridCountY; ++z)
        {
            if (z % nGridDivideSize == 0)
            {
                Gizmos.color = Color.red;
            }
            else
            {
                Gizmos.color = Color.blue;
            }
            Gizmos.DrawLine(startPos, endPos);
            startPos.z += GRID_SIZE;
            endPos.z += GRID_SIZE;
        }

        startPos = m_vBeginPos;
        endPos = startPos + Vector3.forward * GRID_SIZE * m_nGridCountY;
        startPos.y = m_fGridsHeight;
        endPos.y = m_fGridsHeight;

        for (int x = 0; x <= m_nGridCountX; ++x)
        {
            if (x % nGridDivideSize == 0)
            {
                Gizmos.color = Color.red;
            }
            else
            {
                Gizmos.color = Color.blue;
            }
            Gizmos.DrawLine(startPos, endPos);
            startPos.x += GRID_SIZE;
            endPos.x += GRID_SIZE;
        }
    }

    private void CreateTrapColor()
    {
        // Built on first use with random colours; only value 0 and the two barrier values get
        // fixed colours.
        m_pTrapColor = new Color[256];
        for (int i = 0; i < 256; ++i)
        {
            m_pTrapColor[i] = new Color(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f),
                Random.Range(0.0f, 1.0f), 0.5f);
        
        }

        m_pTrapColor[0] = m_defaultColor;
        m_pTrapColor[(byte)BrushType.barrier_jump] = m_barrierJumpColor;
        m_pTrapColor[(byte)BrushType.barrier] = m_barrierColor;        
    }

    public void SetBrushPos(Vector3 pos)
    {
        Vector3 centerPos = pos - m_vBeginPos;
        m_fBrushPosX = centerPos.x;
        m_fBrushPosY = centerPos.z;
    }

    public void BrushMap(Vector3 position, byte brushType)
    {
        // Reuses the brush position from the last SetBrushPos, so that call must come first. A
        // cell may be written more than once, because out-of-map cells in the brush are replaced
        // by the centre cell.
        if (IsPositionInMap(new Vector3(m_fBrushPosX, 0.0f, m_fBrushPosY)))
        {
            Point[] brushGrids = GetBrushGrids(m_fBrushPosX, m_fBrushPosY);
            foreach (Point p in brushGrids)
            {               
                m_gridProperty.SetGridData(p.y * m_nGridCountX + p.x, brushType);
            }
        }
    }

    public void AddNpcPoint(Vector3 position,int nNpcClassIdx)
    {
        // Only the upper bound of the class index is checked.
        if(nNpcClassIdx< m_gridProperty.m_NpcClassPointList.Count)
        {
            // Stored in hundredths of a unit: a brush x of 1.234 becomes 123.
            int nX=(int)(m_fBrushPosX/0.01f);
            int nY = (int)(m_fBrushPosY / 0.01f);
            if(IsGridInMap((int)(m_fBrushPosX / GRID_SIZE), (int)(m_fBrushPosY / GRID_SIZE)))
            {
                m_gridProperty.m_NpcClassPointList[nNpcClassIdx].points.Add(new Point(nX, nY));
            }           
        }
    }

    public void RemoveNpcPoint(Vector3 position, int nNpcClassIdx)
    {
        if (nNpcClassIdx < m_gridProperty.m_NpcClassPointList.Count)
        {
            GridProperty.NpcPointClass pClass = m_gridProperty.m_NpcClassPointList[nNpcClassIdx];
            
            // i advances only when nothing was removed, because RemoveAt moves the next point into
            // slot i.
            for (int i = 0; i < pClass.points.Count;)
            {
                Point p = pClass.points[i];
                if (IsInBrush(p.x * 0.01f, p.y * 0.01f))
                {
                    pClass.points.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Strict half-width test over the m_nBrushSize cells' width centred on the brush.
    /// </summary>
    public bool IsInBrush(float fX,float fY)
    {
        // A brush size of 3 gives a half width of 1.5 cells = 0.42; points exactly on the edge are
        // outside.
        float fHalfWidth = m_nBrushSize / 2.0f * GRID_SIZE;
        return Mathf.Abs(m_fBrushPosX - fX) < fHalfWidth
                && Mathf.Abs(m_fBrushPosY - fY) < fHalfWidth;
    }

    public bool IsBarrier(int nIth)
    {
        BrushType brushType = (BrushType)m_gridProperty.m_propertyArray[nIth];
        // Only value 255 counts here; barrier_jump (254) does not.
        return brushType == BrushType.barrier;
    }

    private Point[] GetBrushGrids(float fBrushPosX,float fBrushPosY)
    {
        // Converts to cell indices with integer truncation; callers first check with
        // IsPositionInMap.
        int centerIndexX = (int)(fBrushPosX / GRID_SIZE);
        int centerIndexY = (int)(fBrushPosY / GRID_SIZE);

        int nSize = m_nBrushSize * m_nBrushSize;
        Point[] grids = new Point[nSize];
        // For odd sizes the square is centred. For size 4, nHalfGrid is 1, so the offsets run from
        // -1 to +2 and the square reaches one cell further on the positive side.
        int nHalfGrid = (m_nBrushSize - 1) / 2;

        int nDisplayIndex = 0;
        for (int j = 0; j < m_nBrushSize; ++j)
        {
            for (int i = 0; i < m_nBrushSize; ++i)
            {
                nDisplayIndex = j * m_nBrushSize + i;
                grids[nDisplayIndex].x = centerIndexX + i - nHalfGrid;                
                grids[nDisplayIndex].y = centerIndexY + j - nHalfGrid;

                
                // Out-of-map cells are replaced by the centre cell, so the array always holds
                // size² entries, some of them repeats.
                if (!IsGridInMap(grids[nDisplayIndex].x, grids[nDisplayIndex].y))
                {
                    grids[nDisplayIndex].x = centerIndexX;
                    grids[nDisplayIndex].y = centerIndexY;
                }
            }
        }

        return grids;
    }


    public void Clear()
    {
        // Reinitialises the property data for the full grid size.
        m_gridProperty.Init(m_nGridCountX * m_nGridCountY);
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void ShowFillPoint(bool bShowPathFill)
    {
        m_bShowPathFill = bShowPathFill;

        int nCount = m_nGridCountX * m_nGridCountY;
        if(bShowPathFill)
        {
            // Recomputes only when there is no cached result or its size differs from the grid, so
            // an existing result of the same size is kept.
            if(m_pathFill == null || m_pathFill.Length!= nCount)
            {
                GetPathFillData();
            }
        }
    }

    public struct Point
    {
        public int x, y;

        public Point(int nX, int nY)
        {
            x = nX;
            y = nY;
        }

        public void Set(int nX, int nY)
        {
            x = nX;
            y = nY;
        }

        public override string ToString()
        {
            return x.ToString() + "," + y.ToString();
        }
    }

    /// <summary>
    /// Static buffers shared by every instance: m_stack is the work queue for FillPath, and
    /// m_pathFill holds its result, which DrawProperty reads.
    /// </summary>
    private static Point[] m_stack = null;

    private static bool[] m_pathFill = null;

    public bool[] GetPathFillData()
    {
        // Seeds every border cell; corners appear twice, and FillPoint rejects the second copy
        // because the cell is already marked.
        Point[] points 
            = new Point[(m_nGridCountX + m_nGridCountY) * 2];

        int nPointIndex = 0;
        for (int x = 0; x < m_nGridCountX; x++)
        {
            points[nPointIndex++].Set(x, 0);
            points[nPointIndex++].Set(x, m_nGridCountY - 1);
        }

        for (int z = 0; z < m_nGridCountY; z++)
        {
            points[nPointIndex++].Set(0, z);
            points[nPointIndex++].Set(m_nGridCountX - 1, z);
        }

        return FillPath(m_gridProperty.m_propertyArray, points, m_nGridCountX, m_nGridCountY);
    }

    public bool[] FillPath(byte[] array, Point[] points, int nSizeX, int nSizeY)
    {
        int count = nSizeX * nSizeY;
        int x = 0;
        int z = 0;

        // Every cell is marked before it is queued and is queued at most once, so count entries
        // always fit.
        if (m_stack == null || m_stack.Length <= count)
        {
            m_stack = new Point[count];
        }

        if (m_pathFill == null || m_pathFill.Length <= count)
        {
            m_pathFill = new bool[count];
        }

        for (int i = 0; i < count; ++i)
        {
            m_stack[i].Set(-1, -1);
            m_pathFill[i] = false;
        }

        int nStackTail = 0;
        foreach(Point p in points)
        {
            
            if(FillPoint(array, p.x, p.y, nSizeX, nSizeY))
            {
                m_stack[nStackTail++].Set(p.x, p.y);
            }
        }

        int nStackTop = 0;
        // m_stack is used as a FIFO queue, read from nStackTop and written at nStackTail, so the
        // fill is breadth-first in four directions.
        while (nStackTop < nStackTail)
        {
            x = m_stack[nStackTop].x;
            z = m_stack[nStackTop].y;
            ++nStackTop;

            if (FillPoint(array, x + 1, z, nSizeX, nSizeY))
                m_stack[nStackTail++].Set(x + 1, z);
            if (FillPoint(array, x-1, z, nSizeX, nSizeY))
                m_stack[nStackTail++].Set(x-1, z);
            if (FillPoint(array, x, z+1, nSizeX, nSizeY))
                m_stack[nStackTail++].Set(x, z+1);
            if (FillPoint(array, x, z-1, nSizeX, nSizeY))
                m_stack[nStackTail++].Set(x, z-1);
        }

        return m_pathFill;
    }

    private bool FillPoint(byte[] array, int nPosX, int nPosY,int nSizeX, int nSizeY)
    {
        int nIdx = nPosY * nSizeX + nPosX;
        // The index is computed first, but the short-circuit order reads the array only after the
        // bounds checks pass; only cells with value 0 that are not yet marked are accepted.
        if (nPosX < 0 || nPosY < 0 || nPosX >= nSizeX
            || nPosY >= nSizeY || array[nIdx] != 0
            || m_pathFill[nIdx])
        {
            return false;
        }
        // Marking here, before the caller queues the cell, is what stops a cell from being queued
        // twice.
        m_pathFill[nIdx] = true;

        return true;
    }
}
