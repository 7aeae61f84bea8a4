// Stand-in for the NGUI UI library's UIPanel, UIRoot and UIAnchor: panels group widgets, order
// them by depth (each panel's draw call gets the next render queue from 3000 up, refreshed every
// frame and on Refresh), hold the clip region of scroll lists and an alpha that multiplies their
// widgets'. UIRoot scales the UI tree to 2 / activeHeight; UIAnchor pins an object to a screen side.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    /// <summary>Every enabled panel, sorted by depth after each refresh.</summary>
    public static List<UIPanel> list = new List<UIPanel>();

    /// <summary>First render queue given out (to the lowest panel).</summary>
    public int startingRenderQueue = 3000;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);

    [NonSerialized] UIDrawCall mDrawCall;
    static int s_LastUpdateFrame = -1;

    static UIPanel()
    {
        Host.Resetting += () => { list.Clear(); s_LastUpdateFrame = -1; };
    }

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    /// <summary>Alpha times the alpha of the panels above.</summary>
    public float finalAlpha
    {
        get { UIPanel p = parentPanel; return p != null ? mAlpha * p.finalAlpha : mAlpha; }
    }

    public int depth
    {
        get { return mDepth; }
        set { if (mDepth != value) { mDepth = value; SortPanels(); } }
    }

    public UIPanel parentPanel
    {
        get
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                UIPanel p = t.GetComponent<UIPanel>();
                if (p != null) return p;
            }
            return null;
        }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    /// <summary>Clip rectangle: x, y centre and z, w size, before clipOffset.</summary>
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    public Vector2 clipSoftness
    {
        get { return mClipSoftness; }
        set { mClipSoftness = value; }
    }

    /// <summary>The visible region: the clip rectangle moved by clipOffset, or the whole view without clipping.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping == UIDrawCall.Clipping.None)
            {
                Vector2 size = GetViewSize();
                return new Vector4(mClipOffset.x, mClipOffset.y, size.x, size.y);
            }
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    public float width { get { return GetViewSize().x; } }
    public float height { get { return GetViewSize().y; } }

    /// <summary>Clip size when clipping, else the screen in UI units.</summary>
    public Vector2 GetViewSize()
    {
        if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        float adj = root != null ? root.pixelSizeAdjustment : 1f;
        return new Vector2(Screen.width * adj, Screen.height * adj);
    }

    public UIDrawCall drawCall
    {
        get
        {
            if (mDrawCall == null)
            {
                mDrawCall = new UIDrawCall(this);
                SortPanels();
            }
            return mDrawCall;
        }
    }

    /// <summary>Sorts the panels and hands out render queues now instead of at the end of the frame.</summary>
    public void Refresh()
    {
        SortPanels();
    }

    protected void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
        SortPanels();
    }

    protected void OnDisable()
    {
        list.Remove(this);
        SortPanels();
    }

    protected void LateUpdate()
    {
        if (s_LastUpdateFrame == Time.frameCount) return;
        s_LastUpdateFrame = Time.frameCount;
        SortPanels();
    }

    static int CompareFunc(UIPanel a, UIPanel b)
    {
        if (a == b) return 0;
        if (a.mDepth != b.mDepth) return a.mDepth < b.mDepth ? -1 : 1;
        return a.GetInstanceID().CompareTo(b.GetInstanceID());
    }

    static void SortPanels()
    {
        list.RemoveAll(p => p == null);
        list.Sort(CompareFunc);
        int rq = list.Count > 0 ? list[0].startingRenderQueue : 3000;
        foreach (UIPanel p in list)
        {
            if (p.mDrawCall == null) p.mDrawCall = new UIDrawCall(p);
            p.mDrawCall.renderQueue = rq++;
        }
    }
}

/// <summary>Root of a UI tree: scales it so that activeHeight UI units fill the screen height.</summary>
public class UIRoot : MonoBehaviour
{
    public enum Scaling { PixelPerfect, FixedSize }

    public static List<UIRoot> list = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.FixedSize;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    static UIRoot()
    {
        Host.Resetting += () => list.Clear();
    }

    /// <summary>Screen height in UI units.</summary>
    public int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.FixedSize) return Mathf.Max(2, manualHeight);
            return Mathf.Max(2, Mathf.Clamp(Screen.height, minimumHeight, maximumHeight));
        }
    }

    /// <summary>UI units per screen pixel.</summary>
    public float pixelSizeAdjustment
    {
        get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; }
    }

    /// <summary>Scale of the UI root above go (or of the first root): world units per UI unit.</summary>
    public static Vector3 GetScale(GameObject go)
    {
        UIRoot root = go != null ? NGUITools.FindInParents<UIRoot>(go) : null;
        if (root == null && list.Count > 0) root = list[0];
        return root != null ? root.transform.localScale : Vector3.one;
    }

    void Awake() { UpdateScale(); }
    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }
    void Update() { UpdateScale(); }

    public void UpdateScale()
    {
        float s = 2f / activeHeight;
        if (transform.localScale != new Vector3(s, s, s)) transform.localScale = new Vector3(s, s, s);
    }
}

/// <summary>Places its object at a side of the screen (as the UI camera sees it) plus offsets.</summary>
public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

    public Camera uiCamera;
    public Side side = Side.Center;
    /// <summary>When set, the anchor places the object once and then disables itself.</summary>
    public bool runOnlyOnce = true;
    /// <summary>Offset as a fraction of the screen size.</summary>
    public Vector2 relativeOffset = Vector2.zero;
    /// <summary>Offset in pixels.</summary>
    public Vector2 pixelOffset = Vector2.zero;

    void Start()
    {
        if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        Update();
    }

    void Update()
    {
        Rect rect = uiCamera != null ? uiCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
        Vector3 v = new Vector3(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f, 0f);
        if (side == Side.Left || side == Side.TopLeft || side == Side.BottomLeft) v.x = rect.xMin;
        else if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) v.x = rect.xMax;
        if (side == Side.Top || side == Side.TopLeft || side == Side.TopRight) v.y = rect.yMax;
        else if (side == Side.Bottom || side == Side.BottomLeft || side == Side.BottomRight) v.y = rect.yMin;
        v.x += pixelOffset.x + relativeOffset.x * rect.width;
        v.y += pixelOffset.y + relativeOffset.y * rect.height;

        if (uiCamera != null)
        {
            v.z = uiCamera.WorldToScreenPoint(transform.position).z;
            Vector3 world = uiCamera.ScreenToWorldPoint(v);
            if (transform.position != world) transform.position = world;
        }
        else
        {
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float adj = root != null ? root.pixelSizeAdjustment : 1f;
            Vector3 local = new Vector3((v.x - Screen.width * 0.5f) * adj, (v.y - Screen.height * 0.5f) * adj, transform.localPosition.z);
            if (transform.localPosition != local) transform.localPosition = local;
        }
        if (runOnlyOnce) enabled = false;
    }
}
