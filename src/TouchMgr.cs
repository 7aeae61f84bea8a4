/*
 * Turns EasyTouch gestures, the movement joystick and a GameSir gamepad into Lua calls on
 * Operation. Touch start raycasts the scene once, remembering an NPC or player hit or sending a
 * map click, and that remembered object and the stored start positions decide what later tap,
 * long-tap, drag, slide and double-tap events do. Each frame, Update polls the joystick direction,
 * throttles repeated GoDirection calls and counts them for GetJoyOperationRate, then polls gamepad
 * buttons with a per-button repeat delay. InitGamesirStick must run before any gamepad input is
 * read, because m_bInitGamesir gates both the button polling and the gamepad axis in
 * GetJoyStickDir.
 */
using UnityEngine;
/// <summary>
/// Pairs a gamepad button name with the earliest Time.time at which it may fire again.
/// </summary>
public struct GameSirButton
{
    public string ButName;
    public float mTime;

    public GameSirButton(string name, float time)
    {
        ButName = name;
        mTime = time;
    }
}
public class TouchMgr : MonoBehaviour
{
    /// <summary>
    /// 最后点击的npc
    /// </summary>
    private static GameObject s_lastClickedNpcObj;

    /// <summary>
    /// 最后点击的mouse位置
    /// </summary>
    private static Vector2 s_vLastClickPosition;

    /// <summary>
    /// 最后开始触摸的位置
    /// </summary>
    private static Vector2 s_vLastTouchStartPos;

    /// <summary>
    /// 最后最后开始触摸的位置
    /// </summary>
    private static Vector2 s_vLast2TouchStartPos;

    /// <summary>
    /// Separate from SkillController's field; claimed by the first enabled instance and started
    /// disabled.
    /// </summary>
    private static EasyJoystick s_JoyStick;

    public static bool m_bInitGamesir   = false;
    /// <summary>
    /// An array of structs, so writing s_GamesirButton[i].mTime changes the stored element in
    /// place.
    /// </summary>
    static GameSirButton[] s_GamesirButton;
    /// <summary>
    /// 摇杆输入速度控制
    /// </summary>
    private bool bJoyStickRunning;
    /// <summary>
    /// Realtime after which UpdateJoyStick resends the current direction even if it barely changed.
    /// </summary>
    private float fNextRunningTime;

    /// <summary>
    /// 摇杆操作统计
    /// </summary>
    private static float fJoyOperationCounts;
    /// <summary>
    /// Seconds spent in a dynamic touch; starting at 0.01 keeps the divisor in GetJoyOperationRate
    /// above zero.
    /// </summary>
    private static float fJoyOperationTime  = 0.01f;

    /// <summary>
    /// Last direction sent to Lua; because it starts at -2, any real direction differs by at least
    /// 2 and is sent at once.
    /// </summary>
    private int nLastDir        = -2;

    // Use this for initialization
    void OnEnable()
    {
        // These are static events, so each enabled instance adds its own handlers; OnDisable and
        // OnDestroy remove them through UnsubscribeEvent.
        EasyTouch.On_TouchStart     += new EasyTouch.TouchStartHandler(On_TouchStart);
        EasyTouch.On_TouchDown      += new EasyTouch.TouchDownHandler(On_TouchDown);
        EasyTouch.On_SimpleTap      += new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_DoubleTap      += new EasyTouch.DoubleTapHandler(On_DoubleTap);
        EasyTouch.On_LongTapStart   += new EasyTouch.LongTapStartHandler(On_LongTapStart);
        EasyTouch.On_TouchStart2Fingers += new EasyTouch.TouchStart2FingersHandler(On_TouchStart2Fingers);
        EasyTouch.On_TouchDown2Fingers  += new EasyTouch.TouchDown2FingersHandler(On_TouchDown2Fingers);
        EasyTouch.On_TouchUp        += new EasyTouch.TouchUpHandler(On_TouchUp);

        EasyJoystick.On_JoystickTouchStart  += new EasyJoystick.JoystickTouchStartHandler(On_JoystickTouchStart);
        EasyJoystick.On_JoystickTouchUp     += new EasyJoystick.JoystickTouchUpHandler(On_JoystickTouchUp);

        if(s_JoyStick == null)
        {
            s_JoyStick = gameObject.GetComponent<EasyJoystick>();
            s_JoyStick.enable = false;
        }
    }

    void OnDisable()
    { UnsubscribeEvent(); }

    void OnDestroy()
    {
        if(Main.m_bQuit)
            return;

        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EasyTouch.On_TouchStart     -= new EasyTouch.TouchStartHandler(On_TouchStart);
        EasyTouch.On_TouchDown      -= new EasyTouch.TouchDownHandler(On_TouchDown);
        EasyTouch.On_SimpleTap      -= new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_DoubleTap      -= new EasyTouch.DoubleTapHandler(On_DoubleTap);
        EasyTouch.On_LongTapStart   -= new EasyTouch.LongTapStartHandler(On_LongTapStart);
        EasyTouch.On_TouchStart2Fingers -= new EasyTouch.TouchStart2FingersHandler(On_TouchStart2Fingers);
        EasyTouch.On_TouchDown2Fingers  -= new EasyTouch.TouchDown2FingersHandler(On_TouchDown2Fingers);
        EasyTouch.On_TouchUp        -= new EasyTouch.TouchUpHandler(On_TouchUp);
        EasyJoystick.On_JoystickTouchStart  -= new EasyJoystick.JoystickTouchStartHandler(On_JoystickTouchStart);
        EasyJoystick.On_JoystickTouchUp     -= new EasyJoystick.JoystickTouchUpHandler(On_JoystickTouchUp);
    }
    void On_JoystickTouchUp(MovingJoystick move)
    {
        if (move.joystick == s_JoyStick)
        {
            // Only this class's stick triggers the fake-joystick calls: hidden on touch start,
            // shown again on release.
            LuaManager.Call("Operation:ShowFakeJoystick");
        }
    }

    void On_JoystickTouchStart(MovingJoystick move)
    {
        if (move.joystick == s_JoyStick)
        {
            LuaManager.Call("Operation:HideFakeJoystick");
        }
    }

    public static void SetJoyStick(bool bEnable)
    { if (s_JoyStick != null) { s_JoyStick.enable = bEnable; } }

    public static void SetJoyStickUp()
    { if (s_JoyStick != null) { s_JoyStick.SetJoyStickUp(); } }

    public static void SetJoyStickIgnoreUI(bool bIgnoreUi)
    { if (s_JoyStick != null) { s_JoyStick.SetIgnoreUI(bIgnoreUi); } }

    public static float SetJoyStickStartMovingRate(float fRate)
    {
        float fR = 0;
        if(s_JoyStick != null)
        { fR = s_JoyStick.SetJoyStickStartMovingRate(fRate);}
        // Returns 0 when there is no stick, otherwise whatever the stick returns.
        return fR;
    }

    void Update()
    {
        // Joystick first, then gamepad buttons, then the Escape key, once per frame.
        UpdateJoyStick();
        UpdateGamesirStick();
        // 相应返回键
        if (Input.GetKeyDown(KeyCode.Escape))
        { UiManager.OnEscape(); }
    }

    void KeyboardDebug()
    {
        // Input.inputString holds this frame's typed characters; a frame with none sends nothing.
        if (Input.inputString != string.Empty)
        { 
			LuaManager.Call("Operation:KeyDown", Input.inputString);
        }
    }

    /// <summary>
    /// 摇杆操作
    /// </summary>
    void UpdateJoyStick()
    {
        // While the stick is disabled nothing is sent or counted.
        if (!s_JoyStick.enable)
        { return; }

        // 计算时间因子
        if(s_JoyStick.IsOnDynamicTouch())
        { fJoyOperationTime += Time.deltaTime; }

        // 获得摇杆输入方向
        int curDir = GetJoyStickDir(s_JoyStick);

        // 判断是否需要通知逻辑层走动操作
        float time = Time.realtimeSinceStartup;
        // A change of at most one step is only resent after 0.5 s of realtime; e.g. last 10 and
        // now 11 within 0.5 s is skipped, while now 13 is sent at once. Steps 63 and 0 differ by
        // 63, so crossing that boundary is always sent.
        if (Mathf.Abs(curDir - nLastDir) <= 1 && fNextRunningTime > time)
        { return; }

        fNextRunningTime = time + 0.5f;

        // Only the change from a direction to none sends StopGoDir; while idle at -2 it is not
        // repeated.
        if (curDir < 0 && nLastDir >= 0)
        { LuaManager.Call("Operation:StopGoDir"); }

        if (curDir >= 0)
        { LuaManager.Call("Operation:GoDirection", curDir); }
        bJoyStickRunning = curDir >= 0;
        nLastDir = curDir;

        // Counts each sent direction, not each frame.
        if (curDir >= 0)
        { fJoyOperationCounts += 1.0f; }
    }

    public static float GetJoyOperationRate()
    {
        // Past 5 s both values halve, keeping the ratio while older input weighs less; e.g. 300
        // calls over 6 s becomes 150 over 3, still 50.
        if (fJoyOperationTime > 5.0f)
        {
            fJoyOperationTime /= 2.0f;
            fJoyOperationCounts /= 2.0f;
        }
        return fJoyOperationCounts / fJoyOperationTime;
    }

    /// <summary>
    /// 摇杆根据camera调整方向
    /// </summary>
    public static int GetJoyStickDir(EasyJoystick joyStick)
    {
        // Result is -2 in the dead zone or without a scene camera, otherwise 0 to 63.
        int curDir = -2; // -2无效指令, -1松开指令
        Vector2 joyStickAxis;
        Gamesir.GamesirInput GamesirIns = Gamesir.GamesirInput.Instance();
        // The gamepad axis replaces the on-screen stick only when it is initialised, UiManager
        // does not forbid operation and the state query returns 3; its Y sign is flipped.
        if (m_bInitGamesir && !UiManager.m_bForbidenOperation && GamesirIns.GetGameSirState() == 3)
        {
            float fx = (GamesirIns.GetAxis(Gamesir.GamesirInput.AXIS_X));
            float fy = (GamesirIns.GetAxis(Gamesir.GamesirInput.AXIS_Y));
            joyStickAxis = new Vector2(fx, -1 * fy);
        }
        else
            joyStickAxis = joyStick.JoystickAxis;
        // A squared length below 0.01 means an axis shorter than 0.1.
        if (joyStickAxis.sqrMagnitude < 0.01f || CameraMgr.s_CurSceneCamera == null)
        { return curDir; }

        // Vector2.Angle is unsigned (0 to 180), so left-pointing axes are mirrored to give a
        // clockwise angle from up: right 90, down 180, left 270.
        float angle = Vector2.Angle(Vector2.up, joyStickAxis);
        if (joyStickAxis.x < 0)
        { angle = 360.0f - angle; }

        float cameraEuler = CameraMgr.s_CurSceneCamera.transform.rotation.eulerAngles.y;
        // Maps 0 to 360 and negative yaw into 0 to 360; the sum then stays below 720, so the
        // single subtraction brings it under 360.
        cameraEuler = (cameraEuler > 0.0f) ? cameraEuler : (360.0f + cameraEuler);
        angle += cameraEuler;
        angle = (angle < 360.0f) ? angle : (angle - 360.0f);

        // E.g. stick right (90) with camera yaw 45 gives 135, and 135 * 64 / 360 = 24; each step
        // is 5.625 degrees.
        curDir = (int)(angle * 64 / 360);
        return curDir;
    }

    public void On_TouchStart(Gesture gesture)
    {
        if(CameraMgr.s_CurSceneCamera == null)
        { return; }

        // reset
        s_lastClickedNpcObj = null;

        // set
        s_vLast2TouchStartPos = s_vLastTouchStartPos;
        // The previous start moves to s_vLast2TouchStartPos for the double-tap distance check;
        // this one is the slide origin in On_TouchUp.
        s_vLastTouchStartPos = gesture.position;

        // 定位点击
        s_fDragNextClickTime = float.MaxValue;

        // 不响应界面上的触发事件
        if (UiManager.IsTouchOverUI(true))
        { return; }

        // 判断是否点击到 npc
        RaycastHit hit;
        Ray ray = CameraMgr.s_CurSceneCamera.ScreenPointToRay(gesture.position);
        // Separate raycasts, so an NPC anywhere within 200 units on the ray wins over a player,
        // even a nearer one.
        int layerMask = 1 << LayerMask.NameToLayer("Npc");
        if (Physics.Raycast(ray, out hit, 200.0f, layerMask))
        {
            // Kept for On_SimpleTap and On_LongTapStart; it also blocks drag clicks and double
            // taps for this touch.
            s_lastClickedNpcObj = hit.collider.gameObject;
            return;
        }

        layerMask = 1 << LayerMask.NameToLayer("Player");
        if (Physics.Raycast(ray, out hit, 200.0f, layerMask))
        {
            s_lastClickedNpcObj = hit.collider.gameObject;
            return;
        }

        // 摇杆未起效时
        if (s_JoyStick.enable && s_JoyStick.IsInJoyStickArea(gesture.position))
        { return; }

        // 遥感是否可以起效
        if (SkillController.IsStickEnable() || SkillController.IsInStickArea(gesture))
        { return; }

        // 判断是否能点击到 Map
        layerMask = 1 << LayerMask.NameToLayer("Map");
        if (Physics.Raycast(ray, out hit, 200.0f, layerMask))
        {
            // Hit point minus map origin, divided by the cell size and truncated toward zero; e.g.
            // with a cell size of 0.5, x 12.3 on a map starting at 10 gives cell 4.
            int x = (int)((hit.point.x - SceneMgr.s_vCurMapInfo.x) / GameDataDef.LOGIC_POS_CELL);
            int y = (int)((hit.point.z - SceneMgr.s_vCurMapInfo.z) / GameDataDef.LOGIC_POS_CELL);
            // Kept as the reference for the slide delta in On_TouchUp.
            s_vLastClickPosition.x = x;
            s_vLastClickPosition.y = y;
			LuaManager.Call("Operation:ClickMap", x, y, true);
        }

        // Only a touch that reaches here arms drag clicking at 0.5 s; every earlier return leaves
        // float.MaxValue from above, so NPC, UI and joystick touches never drag-click.
        s_fDragNextClickTime = 0.5f;
    }

    /// <summary>
    /// Gesture action time at which On_TouchDown may next send a map click.
    /// </summary>
    static float s_fDragNextClickTime = 0;
    public void On_TouchDown(Gesture gesture)
    {
        if(CameraMgr.s_CurSceneCamera == null)
        { return; }

        // 判断是否点击到 npc
        if (SkillController.IsOnDynamicTouch())
        { return; }

        // A touch that began on an NPC or player, or a dynamic touch on the stick, never
        // drag-clicks.
        if (s_lastClickedNpcObj != null || s_JoyStick.IsOnDynamicTouch())
        {return;}

        // After an armed start, drag clicks come at 0.5 s, 0.6, 0.7 and so on.
        if(gesture.actionTime < s_fDragNextClickTime)
        { return; }

        // 不响应界面上的触发事件
        if (UiManager.IsTouchOverUI(false))
        { return; }

        // Advanced before the raycast, so a miss still waits the next 0.1 s.
        s_fDragNextClickTime += 0.1f;

        // 判断是否能点击到 Map
        RaycastHit hit;
        Ray ray = CameraMgr.s_CurSceneCamera.ScreenPointToRay(gesture.position);
        int layerMask = 1 << LayerMask.NameToLayer("Map");
        if (Physics.Raycast(ray, out hit, 200.0f, layerMask))
        {
            int x = (int)((hit.point.x - SceneMgr.s_vCurMapInfo.x) / GameDataDef.LOGIC_POS_CELL);
            int y = (int)((hit.point.z - SceneMgr.s_vCurMapInfo.z) / GameDataDef.LOGIC_POS_CELL);
            // Unlike the touch-start click, no third argument is passed.
            LuaManager.Call("Operation:ClickMap", x, y);
        }
    }

    public void On_TouchUp(Gesture gesture)
    {
        if (CameraMgr.s_CurSceneCamera == null)
        { return; }

        // 制定速度内的移动
        if (gesture.actionTime < EasyTouch.GetSlideMinTime() || gesture.actionTime > EasyTouch.GetSlideMaxTime())
        { return; }

        // 单指移动
        if (gesture.touchCount != 1)
        { return; }

        // 移动距离足够
        if (Vector2.Distance(gesture.position, s_vLastTouchStartPos) < EasyTouch.GetSlideDistance())
        { return; }

        // 不响应界面上的触发事件
        if (UiManager.IsTouchOverUI(false))
        { return; }

        // 判断是否能点击到 Map
        RaycastHit hit;
        // Reached only by a single-finger swipe that fits EasyTouch's slide time window, has moved
        // at least the slide distance from this touch's start and is not over UI.
        Ray ray = CameraMgr.s_CurSceneCamera.ScreenPointToRay(gesture.position);
        int layerMask = 1 << LayerMask.NameToLayer("Map");
        if (Physics.Raycast(ray, out hit, 200.0f, layerMask))
        {
            int x = (int)((hit.point.x - SceneMgr.s_vCurMapInfo.x) / GameDataDef.LOGIC_POS_CELL);
            int y = (int)((hit.point.z - SceneMgr.s_vCurMapInfo.z) / GameDataDef.LOGIC_POS_CELL);
            // The delta is measured from s_vLastClickPosition, which only a touch start that hits
            // the map updates.
            LuaManager.Call("Operation:Slide", x - s_vLastClickPosition.x, y - s_vLastClickPosition.y);
        }
    }

    public void On_SimpleTap(Gesture gesture)
    {
        // 返回如果没有 clicked object
        if (s_lastClickedNpcObj == null)
        { return; }

        // 不响应界面上的触发事件
        if (UiManager.IsTouchOverUI(false))
        { return; }

        // Acts only if the object captured at touch start has an NpcRepresent.
        NpcRepresent npcRepresent = s_lastClickedNpcObj.GetComponent<NpcRepresent>();
        if (npcRepresent != null)
        {
            LuaManager.Call("Operation:SimpleTap", npcRepresent.m_nNpcID);
        }
    }

    public void On_DoubleTap(Gesture gesture)
    {
        if(CameraMgr.s_CurSceneCamera == null)
        { return; }

        // 多指双击无效果
        if (gesture.touchCount != 1)
        { return; }

        // 判断是否点击到 npc
        if (s_lastClickedNpcObj != null)
        {return;}

        // 不响应界面上的触发事件
        if(UiManager.IsTouchOverUI(false))
        {return;}

        // Compares with the touch before the current one, which On_TouchStart moved into
        // s_vLast2TouchStartPos.
        if (Vector2.Distance(gesture.position, s_vLast2TouchStartPos) > EasyTouch.GetDoubleTapDistance())
        {return;}

        // 判断是否能点击到 Map
        RaycastHit hit;
        Ray ray = CameraMgr.s_CurSceneCamera.ScreenPointToRay(gesture.position);
        int layerMask = 1 << LayerMask.NameToLayer("Map");
        if (Physics.Raycast(ray, out hit, 200.0f, layerMask))
        {
            int x = (int)((hit.point.x - SceneMgr.s_vCurMapInfo.x) / GameDataDef.LOGIC_POS_CELL);
            int y = (int)((hit.point.z - SceneMgr.s_vCurMapInfo.z) / GameDataDef.LOGIC_POS_CELL);
            LuaManager.Call("Operation:DoubleTap", x, y);
        }
    }

    public void On_LongTapStart(Gesture gesture)
    {
        if (s_lastClickedNpcObj == null)
        { return; }

        NpcRepresent npcRepresent = s_lastClickedNpcObj.GetComponent<NpcRepresent>();
        if(npcRepresent != null)
        { LuaManager.Call("Operation:LongTapStart", npcRepresent.m_nNpcID, gesture.position.x, gesture.position.y); }
    }
    bool b2FingerWorked = false;
    /// <summary>
    /// twoFingerDistance when two fingers first touch.
    /// </summary>
    float fTwoFingerStartDistance;
    /// <summary>
    /// Spreading or pinching beyond this much changes the screen once.
    /// </summary>
    float fTwoFingerEdge = 100.0f;
    public void On_TouchStart2Fingers(Gesture gesture)
    {
        b2FingerWorked = false;
        fTwoFingerStartDistance = gesture.twoFingerDistance;
    }

    public void On_TouchDown2Fingers(Gesture gesture)
    {
        float fDistance = gesture.twoFingerDistance - fTwoFingerStartDistance;
        // E.g. with a start of 200, a distance of 320 sends ClearScreen and 70 sends
        // RecoverScreen, each once per gesture.
        if(fDistance > fTwoFingerEdge) 
        {
            if(b2FingerWorked) return;
            b2FingerWorked = true;
            LuaManager.Call("Operation:ClearScreen");
        }
        else if(fDistance < -fTwoFingerEdge)
        {
            if(b2FingerWorked) return;
            b2FingerWorked = true;
            LuaManager.Call("Operation:RecoverScreen");
        }
        else
        {
            // Coming back within 100 of the start re-arms both calls.
            b2FingerWorked = false;
        }
    }
    public static void InitGamesirStick()
    {
        string[] arrButtonName = new string[]
        {
            Gamesir.GamesirInput.BTN_R1, Gamesir.GamesirInput.BTN_R2, Gamesir.GamesirInput.BTN_L1, Gamesir.GamesirInput.BTN_L2,
            Gamesir.GamesirInput.BTN_A, Gamesir.GamesirInput.BTN_B, Gamesir.GamesirInput.BTN_X, Gamesir.GamesirInput.BTN_Y,
            Gamesir.GamesirInput.BTN_SELECT, Gamesir.GamesirInput.BTN_START
        };
        // Filled before m_bInitGamesir is set, so UpdateGamesirStick never reads an unfilled
        // array.
        s_GamesirButton = new GameSirButton[arrButtonName.Length];

        for (int i = 0; i < arrButtonName.Length; i++)
            s_GamesirButton[i] = new GameSirButton(arrButtonName[i], 0.0f);

        Gamesir.GamesirInput.Instance().setHiddenConnectIcon();
        Gamesir.GamesirInput.Instance().onStart();
        m_bInitGamesir = true;
        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, "GameSir Stick Init");
    }

    public static void TryConnectGamesir()
    {
        // Retries only after initialisation and while the state query is not 3.
        if (m_bInitGamesir && Gamesir.GamesirInput.Instance().GetGameSirState() != 3)
        {
            Gamesir.GamesirInput.Instance().AutoConnectToGCM();
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, "GameSir Stick Try Connect!");
        }
    }

    public static void UpdateGamesirStick()
    {
        if (m_bInitGamesir && Gamesir.GamesirInput.Instance().GetGameSirState() == 3)
        {
            float time = Time.time;
            for (int i = 0; i < s_GamesirButton.Length; i++)
                if (time > s_GamesirButton[i].mTime && Gamesir.GamesirInput.Instance().GetButton(s_GamesirButton[i].ButName))
                {
                    // A held button repeats its Lua call at most every 0.1 s of Time.time.
                    s_GamesirButton[i].mTime = time+0.1f;
                    LuaManager.Call("Operation:OnGamesirStickClick", s_GamesirButton[i].ButName);
                }
        }
    }
}
