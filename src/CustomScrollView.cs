/*
 * The project's scroll view: put on the object that carries a clipping UIPanel. Dragging (through
 * CustomDragScrollView on the children) or the mouse wheel moves the object along its movement
 * axis while the panel's clip offset moves back by the same amount, so the clip stays where it was
 * on screen and the contents scroll through it. The contents' extent is `bounds`, in this object's
 * local space: set by its users (CustomGrid, WndCom) or, until set, measured from the child widgets.
 * RestrictWithinBounds brings the contents back inside the clip, at once or with a spring;
 * releasing a drag springs back. `direction` tells which way a grid's rows grow.
 */
using UnityEngine;

public class CustomScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
    }

    public enum Direction
    {
        Positive,
        Negative,
    }

    public Movement movement = Movement.Vertical;
    public Direction direction = Direction.Negative;
    /// <summary>UI units moved per unit of mouse wheel.</summary>
    public float scrollWheelFactor = 50.0f;
    /// <summary>How fast a spring closes the gap (fraction per second, exponential).</summary>
    public float springStrength = 8.0f;
    /// <summary>Optional bars that show the scroll position (0 at the start, 1 at the end).</summary>
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    private UIPanel mPanel;
    private Bounds mBounds;
    private bool mBoundsSet = false;
    private bool mBoundsMeasured = false;
    private bool mPressed = false;
    private bool mHasLastPos = false;
    private Vector3 mLastPos;
    private bool mSpring = false;
    private Vector3 mSpringLeft;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
                mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>
    /// The contents' extent in local space. Setting it replaces the measured extent for good.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            if (!mBoundsSet && !mBoundsMeasured)
            {
                mBounds = MeasureChildren();
                mBoundsMeasured = true;
            }
            return mBounds;
        }
        set
        {
            mBounds = value;
            mBoundsSet = true;
        }
    }

    // The extent of the child widgets (width by height around each widget's position).
    Bounds MeasureChildren()
    {
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        bool bFirst = true;
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>(false))
        {
            Vector3 center = transform.InverseTransformPoint(w.transform.position);
            Bounds wb = new Bounds(center, new Vector3(w.width, w.height, 0));
            if (bFirst)
                b = wb;
            else
                b.Encapsulate(wb);
            bFirst = false;
        }
        return b;
    }

    // The visible area in local space: the clip region moved by the clip offset, less the soft edge.
    void GetView(out Vector2 vMin, out Vector2 vMax)
    {
        UIPanel p = panel;
        Vector4 clip = p.baseClipRegion;
        Vector2 center = new Vector2(clip.x, clip.y) + p.clipOffset;
        Vector2 half = new Vector2(clip.z * 0.5f - p.clipSoftness.x, clip.w * 0.5f - p.clipSoftness.y);
        vMin = center - half;
        vMax = center + half;
    }

    // Moves the contents by delta inside the clip (the clip stays put on screen).
    void MoveRelative(Vector3 delta)
    {
        transform.localPosition += delta;
        Vector2 offset = panel.clipOffset;
        panel.clipOffset = new Vector2(offset.x - delta.x, offset.y - delta.y);
        UpdateScrollbars(false);
    }

    // Offset along one axis that brings [cMin, cMax] inside [vMin, vMax]; contents smaller than
    // the view line up with the view's start (top for vertical, left for horizontal).
    static float AxisOffset(float cMin, float cMax, float vMin, float vMax, bool bAlignMax)
    {
        if (cMax - cMin <= vMax - vMin)
            return bAlignMax ? vMax - cMax : vMin - cMin;
        if (cMin > vMin)
            return vMin - cMin;
        if (cMax < vMax)
            return vMax - cMax;
        return 0.0f;
    }

    public bool RestrictWithinBounds(bool instant)
    {
        return RestrictWithinBounds(instant, movement == Movement.Horizontal, movement == Movement.Vertical);
    }

    /// <summary>
    /// Brings the contents inside the view on the chosen axes, at once or with a spring. Returns
    /// false when they were inside already.
    /// </summary>
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        if (panel == null)
            return false;
        Vector2 vMin, vMax;
        GetView(out vMin, out vMax);
        Bounds b = bounds;
        Vector3 delta = Vector3.zero;
        if (horizontal)
            delta.x = AxisOffset(b.min.x, b.max.x, vMin.x, vMax.x, false);
        if (vertical)
            delta.y = AxisOffset(b.min.y, b.max.y, vMin.y, vMax.y, true);
        if (delta.sqrMagnitude < 0.0001f)
            return false;
        if (instant)
        {
            DisableSpring();
            MoveRelative(delta);
        }
        else
        {
            mSpringLeft = delta;
            mSpring = true;
        }
        return true;
    }

    /// <summary>Stops a running spring (this view's and a SpringPanel's on the object).</summary>
    public void DisableSpring()
    {
        mSpring = false;
        mSpringLeft = Vector3.zero;
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null)
            sp.enabled = false;
    }

    /// <summary>
    /// Sets the scroll bars to the view's place in the contents; recalcBounds measures the child
    /// widgets again when the bounds were never set.
    /// </summary>
    public void UpdateScrollbars(bool recalcBounds)
    {
        if (recalcBounds && !mBoundsSet)
            mBoundsMeasured = false;
        if (panel == null || (horizontalScrollBar == null && verticalScrollBar == null))
            return;
        Vector2 vMin, vMax;
        GetView(out vMin, out vMax);
        Bounds b = bounds;
        if (horizontalScrollBar != null)
            horizontalScrollBar.value = Fraction(vMin.x - b.min.x, b.size.x - (vMax.x - vMin.x));
        if (verticalScrollBar != null)
            verticalScrollBar.value = Fraction(b.max.y - vMax.y, b.size.y - (vMax.y - vMin.y));
    }

    static float Fraction(float fPassed, float fRange)
    {
        return fRange > 0.0f ? Mathf.Clamp01(fPassed / fRange) : 0.0f;
    }

    /// <summary>Start (true) or end (false) of a drag; the end springs the contents back inside.</summary>
    public void Press(bool pressed)
    {
        mPressed = pressed;
        mHasLastPos = false;
        if (pressed)
        {
            DisableSpring();
            TouchPos(out mLastPos);
            mHasLastPos = true;
        }
        else
        {
            RestrictWithinBounds(false);
        }
    }

    /// <summary>Moves the contents by the touch's movement since the last press or drag.</summary>
    public void Drag()
    {
        Vector3 pos;
        if (!TouchPos(out pos))
            return;
        if (!mHasLastPos)
        {
            mLastPos = pos;
            mHasLastPos = true;
            return;
        }
        Vector3 delta = pos - mLastPos;
        mLastPos = pos;
        MoveRelative(AlongAxis(delta));
    }

    /// <summary>Mouse wheel: moves the contents and keeps them inside.</summary>
    public void Scroll(float delta)
    {
        DisableSpring();
        float fMove = delta * scrollWheelFactor;
        MoveRelative(movement == Movement.Vertical ? new Vector3(0, -fMove, 0) : new Vector3(fMove, 0, 0));
        RestrictWithinBounds(true);
    }

    Vector3 AlongAxis(Vector3 delta)
    {
        return movement == Movement.Vertical ? new Vector3(0, delta.y, 0) : new Vector3(delta.x, 0, 0);
    }

    // The current touch in the parent's local space (stable while this object moves).
    bool TouchPos(out Vector3 pos)
    {
        pos = Vector3.zero;
        if (UICamera.currentTouch == null)
            return false;
        Vector3 screen = new Vector3(UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 0);
        Camera cam = UICamera.currentCamera;
        if (cam == null || transform.parent == null)
        {
            pos = screen;
            return true;
        }
        pos = transform.parent.InverseTransformPoint(cam.ScreenToWorldPoint(screen));
        return true;
    }

    void Update()
    {
        if (!mSpring || mPressed)
            return;
        float fStep = 1.0f - Mathf.Exp(-springStrength * Time.deltaTime);
        Vector3 move = mSpringLeft * fStep;
        if ((mSpringLeft - move).sqrMagnitude < 0.0001f)
        {
            move = mSpringLeft;
            mSpring = false;
        }
        mSpringLeft -= move;
        MoveRelative(move);
    }
}
