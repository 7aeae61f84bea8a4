// Stand-in for the HUD Text add-on of the NGUI UI library: HUDText (floating numbers, with the
// game's Add(int type, int value, float delay)) and UIFollowTarget (keeps a UI object over a scene
// object, with the game's UpdatePos). Each HUDText entry is a child UILabel that appears after its
// delay, rises and then fades out, and is recycled when done. As in the game's HUDText, a type with
// a row in the game's Setting/Ui/FlyChar.tab (UiLoadSetting.m_flyCharList, row n for type n) takes
// that row's "Scale", "Alpha" and "Offset" curves over the entry's time instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class HUDText : MonoBehaviour
{
    /// <summary>One floating number.</summary>
    public class Entry
    {
        public int type;
        public int value;
        /// <summary>Time (unscaled) at which it appears.</summary>
        public float time;
        public UILabel label;
        /// <summary>The type's FlyChar.tab curves, or null.</summary>
        public Dictionary<string, AnimationCurve> style;
    }

    static FieldInfo s_StyleTable;

    static Dictionary<string, AnimationCurve> StyleOf(int type)
    {
        if (s_StyleTable == null)
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType("UiLoadSetting");
                if (t != null) { s_StyleTable = t.GetField("m_flyCharList"); break; }
            }
        IList rows = s_StyleTable != null ? s_StyleTable.GetValue(null) as IList : null;
        return rows != null && type >= 0 && type < rows.Count ? rows[type] as Dictionary<string, AnimationCurve> : null;
    }

    static float Curve(Entry e, string key, float t, float otherwise)
    {
        AnimationCurve c;
        return e.style.TryGetValue(key, out c) && c.length > 0 ? c.Evaluate(t) : otherwise;
    }

    static float Life(Entry e)
    {
        float end = 0f;
        foreach (AnimationCurve c in e.style.Values)
            if (c.length > 0) end = Mathf.Max(end, c[c.length - 1].time);
        return end;
    }

    public int fontSize = 20;
    /// <summary>Seconds an entry stays fully visible before it fades.</summary>
    public float stayTime = 0.5f;
    /// <summary>Seconds the fade-out takes.</summary>
    public float fadeTime = 0.5f;
    /// <summary>UI units an entry rises over its life.</summary>
    public float riseDistance = 60f;
    /// <summary>Label colour per entry type (white for types without one).</summary>
    public List<Color> typeColors = new List<Color>();

    [NonSerialized] List<Entry> mList = new List<Entry>();
    [NonSerialized] List<Entry> mUnused = new List<Entry>();

    /// <summary>Entries waiting or still on screen, oldest first.</summary>
    public List<Entry> entries { get { return mList; } }

    public bool isVisible { get { return mList.Count > 0; } }

    /// <summary>Shows value as a floating number of the given type, delay seconds from now.</summary>
    public void Add(int type, int value, float delay)
    {
        if (!enabled) return;
        Entry e;
        if (mUnused.Count > 0)
        {
            e = mUnused[mUnused.Count - 1];
            mUnused.RemoveAt(mUnused.Count - 1);
        }
        else
        {
            e = new Entry();
        }
        if (e.label == null)
        {
            e.label = NGUITools.AddChild<UILabel>(gameObject);
            e.label.overflowMethod = UILabel.Overflow.ResizeFreely;
        }
        e.type = type;
        e.value = value;
        e.time = Time.unscaledTime + delay;
        e.style = StyleOf(type);
        e.label.gameObject.SetActive(true);
        e.label.fontSize = fontSize;
        e.label.text = value.ToString();
        Color c = type >= 0 && type < typeColors.Count ? typeColors[type] : Color.white;
        c.a = 0f;
        e.label.color = c;
        e.label.transform.localPosition = Vector3.zero;
        e.label.transform.localScale = Vector3.one;
        mList.Add(e);
    }

    void Update()
    {
        float now = Time.unscaledTime;
        for (int i = mList.Count - 1; i >= 0; --i)
        {
            Entry e = mList[i];
            float t = now - e.time;
            float life = e.style != null ? Life(e) : stayTime + fadeTime;
            if (e.label == null) { mList.RemoveAt(i); continue; }
            if (t < 0f) { e.label.alpha = 0f; continue; }
            if (t >= life)
            {
                Recycle(e);
                mList.RemoveAt(i);
                continue;
            }
            if (e.style != null)
            {
                e.label.alpha = Curve(e, "Alpha", t, 1f);
                e.label.transform.localScale = Vector3.one * Curve(e, "Scale", t, 1f);
                e.label.transform.localPosition = new Vector3(0f, Curve(e, "Offset", t, 0f), 0f);
                continue;
            }
            e.label.alpha = t < stayTime ? 1f : 1f - (t - stayTime) / Mathf.Max(fadeTime, 0.0001f);
            e.label.transform.localPosition = new Vector3(0f, riseDistance * t / Mathf.Max(life, 0.0001f), 0f);
        }
    }

    void Recycle(Entry e)
    {
        if (e.label != null) e.label.gameObject.SetActive(false);
        mUnused.Add(e);
    }

    void OnDisable()
    {
        foreach (Entry e in mList) Recycle(e);
        mList.Clear();
    }
}

/// <summary>Keeps this UI object over a scene object: the target's spot as the game camera sees it,
/// placed at the same spot of the UI camera's view.</summary>
public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    /// <summary>Camera showing the target (the main camera when not set).</summary>
    public Camera gameCamera;
    /// <summary>Camera showing this UI object (the one drawing its layer when not set).</summary>
    public Camera uiCamera;
    /// <summary>When set, the children are hidden while the target is off screen.</summary>
    public bool disableIfInvisible = false;

    [NonSerialized] bool mIsVisible = true;

    public bool isVisible { get { return mIsVisible; } }

    void LateUpdate() { UpdatePos(); }

    /// <summary>Moves this object over the target now.</summary>
    public void UpdatePos()
    {
        if (target == null) return;
        if (gameCamera == null) gameCamera = Camera.main;
        if (gameCamera == null) gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
        if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        if (gameCamera == null || uiCamera == null) return;

        Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
        bool visible = pos.z > 0f && pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f;
        if (disableIfInvisible && visible != mIsVisible)
        {
            for (int i = 0; i < transform.childCount; ++i)
                transform.GetChild(i).gameObject.SetActive(visible);
        }
        mIsVisible = visible;
        if (!visible) return;

        pos.z = uiCamera.nearClipPlane;
        Vector3 world = uiCamera.ViewportToWorldPoint(pos);
        Vector3 local = transform.parent != null ? transform.parent.InverseTransformPoint(world) : world;
        transform.localPosition = new Vector3(Mathf.Round(local.x), Mathf.Round(local.y), 0f);
    }
}
