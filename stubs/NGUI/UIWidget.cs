// Stand-in for the NGUI UI library's UIRect, UIWidget, UIDrawCall, UIWidgetContainer and NGUIMath:
// a widget is a rectangle (width, height, pivot) with a colour and a depth inside the nearest UIPanel
// above it. Nothing is drawn; the panel hands out one draw call per panel whose render queue follows
// the panel order (see UIPanel).
using System;
using UnityEngine;

/// <summary>Base of widgets and panels: alpha, and optional edge anchors that UpdateAnchors applies.</summary>
public abstract class UIRect : MonoBehaviour
{
    /// <summary>One edge anchor: the edge follows target's edge at "relative" (0 = left/bottom, 1 = right/top) plus "absolute" pixels.</summary>
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    public bool isAnchored
    {
        get { return leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target; }
    }

    /// <summary>Moves and resizes this rectangle so that its anchored edges follow their targets.</summary>
    public void UpdateAnchors()
    {
        if (isAnchored) OnAnchor();
    }

    protected virtual void OnAnchor() { }

    /// <summary>Edge position (in this rect's parent space) that an anchor asks for; horizontal picks x, else y.</summary>
    protected static bool GetAnchorEdge(AnchorPoint ap, Transform parent, bool horizontal, out float edge)
    {
        edge = 0f;
        if (!ap.target) return false;
        UIWidget w = ap.target.GetComponent<UIWidget>();
        Vector3 min, max;
        if (w != null)
        {
            Vector2 po = w.pivotOffset;
            min = new Vector3(-po.x * w.width, -po.y * w.height, 0f);
            max = new Vector3(min.x + w.width, min.y + w.height, 0f);
        }
        else
        {
            min = max = Vector3.zero;
        }
        Vector3 a = ap.target.TransformPoint(min);
        Vector3 b = ap.target.TransformPoint(max);
        if (parent != null)
        {
            a = parent.InverseTransformPoint(a);
            b = parent.InverseTransformPoint(b);
        }
        edge = horizontal ? Mathf.Lerp(a.x, b.x, ap.relative) : Mathf.Lerp(a.y, b.y, ap.relative);
        edge += ap.absolute;
        return true;
    }
}

/// <summary>A rectangle with colour, depth and pivot, drawn (here: counted) by its panel.</summary>
public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    /// <summary>When set, ResizeCollider (and every size change) keeps a BoxCollider on the object the widget's size.</summary>
    public bool autoResizeBoxCollider = false;

    [NonSerialized] int mChangeCount;

    public Color color
    {
        get { return mColor; }
        set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set
        {
            if (mColor.a == value) return;
            Color c = mColor;
            c.a = value;
            mColor = c;
            MarkAsChanged();
        }
    }

    /// <summary>Alpha times the alpha of the panels above it.</summary>
    public float finalAlpha
    {
        get { UIPanel p = panel; return p != null ? mColor.a * p.finalAlpha : mColor.a; }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth == value) return;
            mDepth = value;
            MarkAsChanged();
        }
    }

    public virtual int width
    {
        get { return mWidth; }
        set { SetDimensions(value, mHeight); }
    }

    public virtual int height
    {
        get { return mHeight; }
        set { SetDimensions(mWidth, value); }
    }

    public void SetDimensions(int w, int h)
    {
        if (mWidth == w && mHeight == h) return;
        mWidth = w;
        mHeight = h;
        if (autoResizeBoxCollider) ResizeCollider();
        MarkAsChanged();
    }

    /// <summary>Changing the pivot keeps the rectangle where it is and moves the transform instead.</summary>
    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot == value) return;
            Vector2 before = NGUIMath.GetPivotOffset(mPivot);
            Vector2 after = NGUIMath.GetPivotOffset(value);
            mPivot = value;
            Transform t = transform;
            Vector3 d = new Vector3((after.x - before.x) * mWidth, (after.y - before.y) * mHeight, 0f);
            t.localPosition += t.localRotation * Vector3.Scale(t.localScale, d);
            MarkAsChanged();
        }
    }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public virtual Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    /// <summary>The nearest UIPanel on this object or above it.</summary>
    public UIPanel panel
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                UIPanel p = t.GetComponent<UIPanel>();
                if (p != null) return p;
            }
            return null;
        }
    }

    /// <summary>The draw call this widget is batched into: its panel's, while the widget is shown.</summary>
    public UIDrawCall drawCall
    {
        get
        {
            if (!isActiveAndEnabled) return null;
            UIPanel p = panel;
            return p != null && p.isActiveAndEnabled ? p.drawCall : null;
        }
    }

    /// <summary>Number of visible changes (colour, size, depth, content) since creation.</summary>
    public int changeCount { get { return mChangeCount; } }

    public virtual void MarkAsChanged() { mChangeCount++; }

    /// <summary>Fits the BoxCollider on this object to the widget's rectangle.</summary>
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector2 po = pivotOffset;
        box.center = new Vector3((0.5f - po.x) * mWidth, (0.5f - po.y) * mHeight, box.center.z);
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    public virtual void MakePixelPerfect()
    {
        Transform t = transform;
        Vector3 p = t.localPosition;
        t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
        t.localScale = new Vector3(1f, 1f, t.localScale.z);
    }

    protected override void OnAnchor()
    {
        Transform parent = transform.parent;
        Vector2 po = pivotOffset;
        Vector3 pos = transform.localPosition;
        float left = pos.x - po.x * mWidth, right = left + mWidth;
        float bottom = pos.y - po.y * mHeight, top = bottom + mHeight;
        float e;
        if (GetAnchorEdge(leftAnchor, parent, true, out e)) left = e;
        if (GetAnchorEdge(rightAnchor, parent, true, out e)) right = e;
        if (GetAnchorEdge(bottomAnchor, parent, false, out e)) bottom = e;
        if (GetAnchorEdge(topAnchor, parent, false, out e)) top = e;
        int w = Mathf.RoundToInt(right - left), h = Mathf.RoundToInt(top - bottom);
        transform.localPosition = new Vector3(left + po.x * w, bottom + po.y * h, pos.z);
        SetDimensions(w, h);
    }
}

/// <summary>One batch of widgets sent to the renderer. Here one per panel; renderQueue is assigned by UIPanel.</summary>
public class UIDrawCall
{
    public enum Clipping { None = 0, SoftClip = 3, ConstrainButDontClip = 4 }

    public UIPanel manager;
    public int renderQueue;

    public UIDrawCall(UIPanel manager) { this.manager = manager; }
}

/// <summary>Base class of scripts that hold widgets (grids, tables, scroll lists).</summary>
public class UIWidgetContainer : MonoBehaviour { }

/// <summary>Layout helpers.</summary>
public static class NGUIMath
{
    /// <summary>Pivot as a fraction of the rectangle: (0,0) is bottom-left, (1,1) top-right.</summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    /// <summary>Frame-rate independent spring factor for one step of deltaTime.</summary>
    public static float SpringLerp(float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        return 1f - Mathf.Exp(-strength * deltaTime);
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
    }
}
