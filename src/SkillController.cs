/*
 * Drives a skill-aiming effect from a drag joystick. BindNpcEffect stores which NPC, effect,
 * motion type and radius to use, and while the joystick is enabled each move event either turns
 * that effect or places it around the NPC. All state is static, so every instance and the static
 * helpers share one joystick reference and one binding. A touch start resets first-move tracking,
 * and moves are ignored until the stick travels past a threshold. Touch up notifies Lua and
 * disables the stick, so SetJoyStick(true) must be called again before the next aim.
 */
using UnityEngine;

/// <summary>
/// 拖动施放 技能摇杆
/// </summary>
public class SkillController : MonoBehaviour
{
    /// <summary>
    /// 绑定的特效移动类型
    /// </summary>
    private enum EffectMoveType
    {
        /// <summary>
        /// BindNpcEffect casts its int argument to this enum, so 0 rotates the effect and 1 moves
        /// it; any other number matches no case in UpdateEffect and the effect stays still.
        /// </summary>
        Rotate  = 0,
        Move    = 1
    }

    /// <summary>
    /// Set by the first instance enabled while it is null; every handler compares event joysticks
    /// against it, so events from other EasyJoystick components are ignored.
    /// </summary>
    static EasyJoystick s_JoyStick = null;

    static EffectMoveType s_emEffectMoveType    = EffectMoveType.Rotate;
    static int s_nBindNpcId                     = -1;
    /// <summary>
    /// Passed to the NpcRepresent effect setters to pick which effect on the bound NPC is driven.
    /// </summary>
    static int s_nBindEffectResId               = -1;
    /// <summary>
    /// Scales the camera-rotated axis in Move mode before it becomes the effect's x and z.
    /// </summary>
    static int s_nSkillRadius                   = 0;
    /// <summary>
    /// Minimum axis distance from the first recorded axis before the effect starts following;
    /// BindNpcEffect overwrites it, default 0.1.
    /// </summary>
    static float s_fFirstUpdateDistance         = 0.1f;

    /// <summary>
    /// Set once the threshold is passed in the current touch; reset together with
    /// s_bRecordFirstAxis on touch start.
    /// </summary>
    static bool s_bAlreadyFirstUpdate   = false;
    static bool s_bRecordFirstAxis      = false;
    /// <summary>
    /// Axis read on the first move of a touch, the reference point for the threshold.
    /// </summary>
    static Vector2 s_vecTouchStartAxis  = Vector2.zero;

    /// <summary>
    /// 摇杆是否可用
    /// </summary>
    public static bool IsStickEnable()
    { return s_JoyStick != null && s_JoyStick.enable; }

    /// <summary>
    /// 是否在摇杆的区域内按下
    /// </summary>
    public static bool IsInStickArea(Gesture gesture)
    { return IsStickEnable() && gesture.isHoverReservedArea; }

    /// <summary>
    /// 是否有在动态摇杆区按下
    /// </summary>
    public static bool IsOnDynamicTouch()
    { return s_JoyStick && s_JoyStick.enable && s_JoyStick.IsOnDynamicTouch(); }

    // Use this for initialization
    void OnEnable()
    {
        EasyJoystick.On_JoystickTouchStart  += new EasyJoystick.JoystickTouchStartHandler(On_JoystickTouchStart);
        EasyJoystick.On_JoystickTouchUp     += new EasyJoystick.JoystickTouchUpHandler(On_JoystickTouchUp);

        EasyJoystick.On_JoystickMoveStart   += new EasyJoystick.JoystickMoveStartHandler(On_JoystickMoveStart);
        EasyJoystick.On_JoystickMove        += new EasyJoystick.JoystickMoveHandler(On_JoystickMove);
        EasyJoystick.On_JoystickMoveEnd     += new EasyJoystick.JoystickMoveEndHandler(On_JoystickMoveEnd);

        // Only the first enabled instance claims the stick on its own GameObject and starts it
        // disabled; later instances reuse it.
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
        // Removing a freshly built delegate works because delegate removal matches on target and
        // method, not on the instance.
        EasyJoystick.On_JoystickTouchStart  -= new EasyJoystick.JoystickTouchStartHandler(On_JoystickTouchStart);
        EasyJoystick.On_JoystickTouchUp     -= new EasyJoystick.JoystickTouchUpHandler(On_JoystickTouchUp);

        EasyJoystick.On_JoystickMoveStart   -= new EasyJoystick.JoystickMoveStartHandler(On_JoystickMoveStart);
        EasyJoystick.On_JoystickMove        -= new EasyJoystick.JoystickMoveHandler(On_JoystickMove);
        EasyJoystick.On_JoystickMoveEnd     -= new EasyJoystick.JoystickMoveEndHandler(On_JoystickMoveEnd);
    }

    void On_JoystickTouchStart(MovingJoystick move)
    {
        // Every handler filters on the shared stick and its enable flag, so touches on other
        // sticks and touches while aiming is off do nothing.
        if (move.joystick == s_JoyStick && s_JoyStick.enable)
        {
            s_bRecordFirstAxis      = false;
            s_bAlreadyFirstUpdate   = false;
        }
    }

    void On_JoystickTouchUp(MovingJoystick move)
    {
        if (move.joystick == s_JoyStick && s_JoyStick.enable)
        {
            // Lua is notified before the stick is disabled, so during that call the stick still
            // reports enabled.
            LuaManager.Call("Operation:OnSkillControllerTouchUp");
            // From here on every handler ignores the stick until SetJoyStick(true) is called
            // again.
            s_JoyStick.enable = false;
        }
    }

    void On_JoystickMoveStart(MovingJoystick move)
    {
        if (move.joystick == s_JoyStick && s_JoyStick.enable)
        { Debug.Log("SkillController JoystickMoveStart"); }
    }

    void On_JoystickMove(MovingJoystick move)
    {
        if (move.joystick == s_JoyStick && s_JoyStick.enable)
        { CheckUpdateEffect(); }
    }

    void On_JoystickMoveEnd(MovingJoystick move)
    {
        if (move.joystick == s_JoyStick && s_JoyStick.enable)
        { Debug.Log("SkillController JoystickMoveEnd"); }
    }

    void CheckUpdateEffect()
    {
        if(!s_bRecordFirstAxis)
        {
            s_vecTouchStartAxis = GetJoyStickAxis();
            s_bRecordFirstAxis = true;
        }

        if(!s_bAlreadyFirstUpdate)
        {
            // With the default 0.1, an axis of (0.05, 0.05) against a start of (0, 0) is about
            // 0.07 away and is skipped; (0.1, 0.05) is about 0.11 and starts updates.
            if(System.Math.Abs(Vector2.Distance(GetJoyStickAxis(), s_vecTouchStartAxis)) < s_fFirstUpdateDistance)
            { return; }

            // Once passed, every later move in the same touch updates the effect without
            // rechecking.
            s_bAlreadyFirstUpdate = true;
        }

        UpdateEffect();
    }

    void UpdateEffect()
    {
        NpcRepresent rep = RepresentMgr.GetNpcRepresent(s_nBindNpcId);
        if (rep == null)
        { return; }

        switch(s_emEffectMoveType)
        {
            case EffectMoveType.Rotate:
                {
                    int nDir = GetJoyStickDir();
                    // GetJoyStickDir returns -2 inside the dead zone, without a camera or without
                    // a stick, so the effect keeps its last direction.
                    if (nDir >= 0)
                    {
                        // Adding 32 of the 64 steps turns the direction by 180 degrees, e.g. stick
                        // direction 10 gives 42 and 40 gives 8.
                        rep.SetEffectDir(s_nBindEffectResId, (nDir + 32) % 64);
                    }
                }
                break;
            case EffectMoveType.Move:
                {
                    Vector2 vAxis = GetJoyStickAxis();
                    // Without a scene camera the effect is not moved.
                    if (CameraMgr.s_CurSceneCamera != null)
                    {
                        // Rotates the stick axis by the negated camera yaw; e.g. yaw 90 gives sin
                        // -1 and cos 0, so stick (0, 1) becomes (1, 0).
                        float angle = -CameraMgr.s_CurSceneCamera.transform.rotation.eulerAngles.y;
                        float sin   = Mathf.Sin(angle * Mathf.Deg2Rad);
                        float cos   = Mathf.Cos(angle * Mathf.Deg2Rad);
                        Vector2 vWorldAxis = new Vector2(cos * vAxis.x - sin * vAxis.y, sin * vAxis.x + cos * vAxis.y);
                        // Height is always passed as 0; e.g. rotated axis (1, 0) with radius 5
                        // gives (5, 0, 0).
                        rep.SetEffectPosition(s_nBindEffectResId, vWorldAxis.x * s_nSkillRadius, 0, vWorldAxis.y * s_nSkillRadius);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// old
    /// </summary>
    public static void SetJoyStick(bool bEnable)
    { if (s_JoyStick != null) { s_JoyStick.enable = bEnable; } }

    /// <summary>
    /// old
    /// </summary>
    public static void SetJoyStickUp()
    { if (s_JoyStick != null) { s_JoyStick.SetJoyStickUp(); } }

    /// <summary>
    /// old
    /// </summary>
    public static void SetJoyStickIgnoreUI(bool bIgnoreUi)
    { if (s_JoyStick != null) { s_JoyStick.SetIgnoreUI(bIgnoreUi); } }

    /// <summary>
    /// 获取摇杆方向
    /// </summary>
    public static int GetJoyStickDir()
    {
        // -2 is the same no-direction value TouchMgr returns, so callers test for a negative
        // result.
        if (s_JoyStick == null)
        {return -2;}
        return TouchMgr.GetJoyStickDir(s_JoyStick);
    }

    /// <summary>
    /// 获取摇杆方向
    /// </summary>
    public static Vector2 GetJoyStickAxis()
    {
        if(s_JoyStick == null)
        {
            return Vector2.zero;
        }
        return s_JoyStick.JoystickAxis;
    }

    /// <summary>
    /// 绑定npc与特效
    /// </summary>
    public static void BindNpcEffect(int nMoveType, int nNpcId, int nEffectResId, int nSkillRadius, float fUpdateDis = 0.1f)
    {
        // No range check is made on nMoveType; see EffectMoveType.
        s_emEffectMoveType      = (EffectMoveType)nMoveType;
        s_nBindNpcId            = nNpcId;
        s_nBindEffectResId      = nEffectResId;
        s_nSkillRadius          = nSkillRadius;
        s_fFirstUpdateDistance  = fUpdateDis;
    }

    public static Vector2 GetTargetPos()
    {
        NpcRepresent rep = RepresentMgr.GetNpcRepresent(s_nBindNpcId);
        if(rep == null)
        { return Vector2.zero; }

        Vector3 vpos = rep.GetEffectPosition(s_nBindEffectResId);
        // Uses only the effect's x and z; zero is returned when the bound NPC has no represent.
        return SceneMgr.MapPos2LogicPos(vpos.x, vpos.z);
    }
}
