/// <summary>
/// Static grid constants; const values are compiled into every caller that reads them.
/// </summary>
public class GameDataDef {
    public const float LOGIC_POS_CELL=0.01f; //逻辑位置格子大小  
    /// <summary>
    /// One cell spans 28 LOGIC_POS_CELL steps (0.28 / 0.01).
    /// </summary>
    public const float LOGIC_CELL_WIDTH =0.28f;
    public const float LOGIC_CELL_HIGHT =0.28f;

    public const int REGION_CELL_COUNT_X =32;
    public const int REGION_CELL_COUNT_Y =32;

    public const int MAX_DIR =64;
}
