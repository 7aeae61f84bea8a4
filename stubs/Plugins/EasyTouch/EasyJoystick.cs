// Stand-in for the EasyTouch 3 plug-in's EasyJoystick (an on-screen stick component) and the
// MovingJoystick event data, with the game's additions (SetJoyStickUp, SetIgnoreUI,
// SetJoyStickStartMovingRate, IsOnDynamicTouch, IsInJoyStickArea). No screen: the host or a test
// drives the stick with FeedTouchStart / FeedMove / FeedTouchUp, which update JoystickAxis and raise
// the static events as the stick would. A disabled stick (enable == false) takes no input.
using System.Collections.Generic;
using UnityEngine;

public class MovingJoystick
{
    public EasyJoystick joystick;
}

public class EasyJoystick : MonoBehaviour
{
    public delegate void JoystickTouchStartHandler(MovingJoystick move);
    public delegate void JoystickTouchUpHandler(MovingJoystick move);
    public delegate void JoystickMoveStartHandler(MovingJoystick move);
    public delegate void JoystickMoveHandler(MovingJoystick move);
    public delegate void JoystickMoveEndHandler(MovingJoystick move);

    public static event JoystickTouchStartHandler On_JoystickTouchStart;
    public static event JoystickTouchUpHandler On_JoystickTouchUp;
    public static event JoystickMoveStartHandler On_JoystickMoveStart;
    public static event JoystickMoveHandler On_JoystickMove;
    public static event JoystickMoveEndHandler On_JoystickMoveEnd;

    static readonly List<EasyJoystick> s_Sticks = new List<EasyJoystick>();

    static EasyJoystick()
    {
        Host.Resetting += () =>
        {
            s_Sticks.Clear();
            On_JoystickTouchStart = null; On_JoystickTouchUp = null;
            On_JoystickMoveStart = null; On_JoystickMove = null; On_JoystickMoveEnd = null;
        };
    }

    bool m_bEnable = true;
    bool m_bTouching;
    bool m_bMoving;
    bool m_bIgnoreUI;
    float m_fStartMovingRate = 0.1f;
    Vector2 m_vAxis;

    /// <summary>Reserved screen area of the stick, in pixels (x, y from the bottom left).</summary>
    public Rect reservedArea;

    public bool enable
    {
        get { return m_bEnable; }
        set
        {
            if (!value && m_bTouching)
                SetJoyStickUp();
            m_bEnable = value;
        }
    }

    public Vector2 JoystickAxis { get { return m_vAxis; } }

    public bool ignoreUI { get { return m_bIgnoreUI; } }

    void Awake() { s_Sticks.Add(this); }

    void OnDestroy() { s_Sticks.Remove(this); }

    public bool IsOnDynamicTouch() { return m_bTouching; }

    public bool IsInJoyStickArea(Vector2 position)
    {
        return position.x >= reservedArea.x && position.x <= reservedArea.x + reservedArea.width
            && position.y >= reservedArea.y && position.y <= reservedArea.y + reservedArea.height;
    }

    internal static bool IsInAnyReservedArea(Vector2 position)
    {
        foreach (EasyJoystick stick in s_Sticks)
            if (stick != null && stick.m_bEnable && stick.IsInJoyStickArea(position))
                return true;
        return false;
    }

    public void SetIgnoreUI(bool bIgnore) { m_bIgnoreUI = bIgnore; }

    /// <summary>Sets the share of the stick's travel (0..1) past which a move starts; returns the value now in force.</summary>
    public float SetJoyStickStartMovingRate(float fRate)
    {
        m_fStartMovingRate = Mathf.Clamp01(fRate);
        return m_fStartMovingRate;
    }

    /// <summary>Releases the stick as if the finger were lifted.</summary>
    public void SetJoyStickUp()
    {
        if (!m_bTouching)
            return;
        m_bTouching = false;
        m_vAxis = Vector2.zero;
        if (m_bMoving)
        {
            m_bMoving = false;
            if (On_JoystickMoveEnd != null) On_JoystickMoveEnd(Moving());
        }
        if (On_JoystickTouchUp != null) On_JoystickTouchUp(Moving());
    }

    public void FeedTouchStart()
    {
        if (!m_bEnable || m_bTouching)
            return;
        m_bTouching = true;
        if (On_JoystickTouchStart != null) On_JoystickTouchStart(Moving());
    }

    /// <summary>Moves the held stick to an axis (length clamped to 1).</summary>
    public void FeedMove(Vector2 axis)
    {
        if (!m_bEnable)
            return;
        if (!m_bTouching)
            FeedTouchStart();
        float len = Mathf.Sqrt(axis.x * axis.x + axis.y * axis.y);
        m_vAxis = len > 1f ? new Vector2(axis.x / len, axis.y / len) : axis;
        if (!m_bMoving)
        {
            if (len < m_fStartMovingRate)
                return;
            m_bMoving = true;
            if (On_JoystickMoveStart != null) On_JoystickMoveStart(Moving());
        }
        if (On_JoystickMove != null) On_JoystickMove(Moving());
    }

    public void FeedTouchUp()
    {
        if (!m_bEnable)
            return;
        SetJoyStickUp();
    }

    MovingJoystick Moving()
    {
        MovingJoystick move = new MovingJoystick();
        move.joystick = this;
        return move;
    }
}
