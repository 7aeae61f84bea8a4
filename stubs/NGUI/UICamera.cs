// Stand-in for the NGUI UI library's UICamera, UIEventListener and EventDelegate. UICamera sits on
// the UI camera: each frame the first enabled one reads the mouse (Input), raycasts the colliders
// under it and sends the NGUI messages to the object hit (OnHover, OnPress, OnSelect, OnClick,
// OnDoubleClick, OnDragStart, OnDrag, OnDragEnd, OnDrop, and the game's OnLongPress). Any code may
// send the same messages with UICamera.Notify or SendMessage; UIEventListener turns them into
// delegate calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme { Mouse, Touch, Controller }

    /// <summary>State of one pointer (here: the mouse).</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public Camera pressedCam;
        public float pressTime;
        public float clickTime = -1000f;
        public bool dragStarted;
        public bool longPressed;
    }

    /// <summary>Every enabled UICamera, the highest camera depth first.</summary>
    public static List<UICamera> list = new List<UICamera>();

    public static ControlScheme currentScheme = ControlScheme.Mouse;
    public static UICamera current;
    public static Camera currentCamera;
    /// <summary>The pointer of the event being handled (the mouse; never null).</summary>
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static RaycastHit lastHit;
    public static Vector3 lastWorldPosition = Vector3.zero;
    public static GameObject hoveredObject;
    public static bool isDragging;
    /// <summary>Pixels the pointer must travel while pressed before a drag starts.</summary>
    public static float mouseDragThreshold = 4f;
    /// <summary>Seconds between two clicks that make a double click.</summary>
    public static float doubleClickTime = 0.25f;
    /// <summary>Seconds a press must be held, without dragging, to send OnLongPress (no click follows it).</summary>
    public static float longPressTime = 0.5f;

    static GameObject s_Selected;
    static MouseOrTouch s_Mouse = currentTouch;

    /// <summary>Layers this camera sends events to (together with the camera's culling mask).</summary>
    public LayerMask eventReceiverMask = -1;
    /// <summary>Raycast length; 0 or less uses the camera's clip range.</summary>
    public float rangeDistance = -1f;
    public bool useMouse = true;

    static UICamera()
    {
        Host.Resetting += () =>
        {
            list.Clear();
            currentScheme = ControlScheme.Mouse;
            current = null;
            currentCamera = null;
            currentTouch = s_Mouse = new MouseOrTouch();
            lastHit = new RaycastHit();
            lastWorldPosition = Vector3.zero;
            hoveredObject = null;
            isDragging = false;
            s_Selected = null;
        };
    }

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    /// <summary>The UICamera whose camera draws the given layer, or null.</summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        foreach (UICamera c in list)
        {
            Camera cam = c.cachedCamera;
            if (cam != null && (cam.cullingMask & (1 << layer)) != 0) return c;
        }
        return null;
    }

    /// <summary>The selected object; changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.</summary>
    public static GameObject selectedObject
    {
        get { return s_Selected; }
        set
        {
            if (s_Selected == value) return;
            GameObject old = s_Selected;
            s_Selected = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    /// <summary>Sends an NGUI event message to go (if it is active).</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Raycasts the UI colliders under a screen position. On a hit, lastHit, lastWorldPosition
    /// and currentCamera describe it; among several hits the one with the highest widget depth wins.</summary>
    public static bool Raycast(Vector3 inPos)
    {
        List<UICamera> cams = new List<UICamera>(list);
        foreach (UICamera uc in cams)
        {
            if (uc == null || !uc.isActiveAndEnabled) continue;
            Camera cam = uc.cachedCamera;
            if (cam == null || !cam.enabled) continue;
            Vector3 vp = cam.ScreenToViewportPoint(inPos);
            if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f) continue;
            Ray ray = cam.ScreenPointToRay(inPos);
            int mask = cam.cullingMask & (int)uc.eventReceiverMask;
            float dist = uc.rangeDistance > 0f ? uc.rangeDistance : cam.farClipPlane - cam.nearClipPlane;
            RaycastHit[] hits = Physics.RaycastAll(ray, dist, mask);
            if (hits.Length == 0) continue;
            int best = -1, bestDepth = int.MinValue;
            for (int i = 0; i < hits.Length; ++i)
            {
                int d = RaycastDepth(hits[i].collider.gameObject);
                if (best < 0 || d > bestDepth || d == bestDepth && hits[i].distance < hits[best].distance)
                {
                    best = i;
                    bestDepth = d;
                }
            }
            lastHit = hits[best];
            lastWorldPosition = lastHit.point;
            currentCamera = cam;
            return true;
        }
        return false;
    }

    /// <summary>Depth used to pick among hits: the object's widget depth, else the highest widget depth below it.</summary>
    static int RaycastDepth(GameObject go)
    {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null) return w.depth;
        int depth = int.MinValue;
        foreach (UIWidget cw in go.GetComponentsInChildren<UIWidget>())
            depth = Math.Max(depth, cw.depth);
        return depth;
    }

    void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
        list.Sort((a, b) =>
        {
            Camera ca = a.cachedCamera, cb = b.cachedCamera;
            float da = ca != null ? ca.depth : 0f, db = cb != null ? cb.depth : 0f;
            return db.CompareTo(da);
        });
    }

    void OnDisable() { list.Remove(this); }

    void Update()
    {
        // Only the first UI camera handles input, once per frame.
        if (list.Count == 0 || list[0] != this || !useMouse) return;
        current = this;
        ProcessMouse();
        current = null;
    }

    void ProcessMouse()
    {
        MouseOrTouch m = s_Mouse;
        Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        m.lastPos = m.pos;
        m.delta = pos - m.pos;
        m.pos = pos;
        currentTouch = m;

        bool down = Input.GetMouseButtonDown(0);
        bool up = Input.GetMouseButtonUp(0);
        bool held = Input.GetMouseButton(0);
        if (down || up) currentScheme = ControlScheme.Mouse;

        GameObject hit = Raycast(pos) ? lastHit.collider.gameObject : null;
        if (currentCamera == null) currentCamera = cachedCamera;
        m.current = hit;

        if (!held && !up && hit != hoveredObject)
        {
            if (hoveredObject != null) Notify(hoveredObject, "OnHover", false);
            hoveredObject = hit;
            if (hit != null) Notify(hit, "OnHover", true);
        }

        float now = Time.unscaledTime;
        if (down)
        {
            m.pressed = hit;
            m.pressedCam = currentCamera;
            m.pressTime = now;
            m.totalDelta = Vector2.zero;
            m.dragStarted = false;
            m.longPressed = false;
            if (hit != null) Notify(hit, "OnPress", true);
            selectedObject = hit;
        }
        else if (held && m.pressed != null)
        {
            m.totalDelta += m.delta;
            if (!m.dragStarted && !m.longPressed && m.totalDelta.magnitude > mouseDragThreshold)
            {
                m.dragStarted = true;
                m.dragged = m.pressed;
                isDragging = true;
                Notify(m.dragged, "OnDragStart", null);
            }
            if (m.dragStarted && m.delta != Vector2.zero) Notify(m.dragged, "OnDrag", m.delta);
            if (!m.dragStarted && !m.longPressed && now - m.pressTime >= longPressTime)
            {
                m.longPressed = true;
                Notify(m.pressed, "OnLongPress", null);
            }
        }

        if (up && m.pressed != null)
        {
            GameObject pressed = m.pressed;
            if (m.dragStarted)
            {
                Notify(m.dragged, "OnDragEnd", null);
                if (hit != null && hit != m.dragged) Notify(hit, "OnDrop", m.dragged);
                isDragging = false;
            }
            Notify(pressed, "OnPress", false);
            if (!m.dragStarted && !m.longPressed && hit == pressed)
            {
                Notify(pressed, "OnClick", null);
                if (now - m.clickTime < doubleClickTime) Notify(pressed, "OnDoubleClick", null);
                m.clickTime = now;
            }
            m.pressed = null;
            m.dragged = null;
            m.dragStarted = false;
        }
    }
}

/// <summary>Turns the NGUI event messages an object receives into delegate calls.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);

    public object parameter;

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public VoidDelegate onLongPress;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public VectorDelegate onDrag;
    public VoidDelegate onDragEnd;
    public ObjectDelegate onDrop;

    void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
    void OnLongPress() { if (onLongPress != null) onLongPress(gameObject); }
    void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
    void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
    void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

    /// <summary>The listener on go, added when missing.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

/// <summary>A callback kept in a list (button clicks, tween ends, value changes).</summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>Removed from its list after it has run once.</summary>
    public bool oneShot;

    [NonSerialized] Callback mCallback;

    public EventDelegate() { }
    public EventDelegate(Callback call) { mCallback = call; }

    public bool isValid { get { return mCallback != null; } }

    public void Set(Callback call) { mCallback = call; }

    public bool Execute()
    {
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    bool Matches(Callback call) { return mCallback != null && mCallback == call; }

    /// <summary>Runs every callback in the list; one-shot ones are removed afterwards. The list may change while it runs.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            ++i;
        }
    }

    /// <summary>Replaces the list's contents with this one callback.</summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    /// <summary>Appends the callback unless the same one is already in the list.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list)
            if (d != null && d.Matches(callback)) return d;
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Matches(callback))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
