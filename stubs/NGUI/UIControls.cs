// Stand-in for the NGUI UI library's controls: UIButtonColor, UIButton (with the game's bCheck,
// CheckBox and m_Label), UIToggle, UIProgressBar, UISlider, UIInput, UIPopupList, UITextList,
// TypewriterEffect and SpringPanel. They react to the NGUI messages UICamera sends (OnHover,
// OnPress, OnClick, OnSelect) and run their EventDelegate lists when their value changes.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Tints the target widget by state: normal, hover, pressed or disabled.</summary>
public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    /// <summary>Object whose widget is tinted (this object when not set).</summary>
    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;

    [NonSerialized] protected State mState = State.Normal;
    [NonSerialized] protected Color mDefaultColor = Color.white;
    [NonSerialized] protected bool mInitDone;
    [NonSerialized] protected bool mHovered;

    public State state
    {
        get { return mState; }
        set { SetState(value, false); }
    }

    /// <summary>The target's colour in the normal state (read from the widget when first used).</summary>
    public Color defaultColor
    {
        get { if (!mInitDone) OnInit(); return mDefaultColor; }
        set { if (!mInitDone) OnInit(); mDefaultColor = value; if (mState == State.Normal) ApplyState(); }
    }

    public virtual bool isEnabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    protected virtual void OnInit()
    {
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        if (w != null) mDefaultColor = w.color;
    }

    protected virtual void Awake() { if (!mInitDone) OnInit(); }

    /// <summary>Switches to a state and shows it (there is no colour fade here, so instant makes no difference).</summary>
    public virtual void SetState(State state, bool instant)
    {
        if (!mInitDone) OnInit();
        if (mState == state) return;
        mState = state;
        ApplyState();
    }

    protected virtual void ApplyState()
    {
        if (tweenTarget == null) return;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        if (w == null) return;
        if (mState == State.Hover) w.color = hover;
        else if (mState == State.Pressed) w.color = pressed;
        else if (mState == State.Disabled) w.color = disabledColor;
        else w.color = mDefaultColor;
    }

    protected virtual void OnHover(bool isOver)
    {
        mHovered = isOver;
        if (isEnabled && mState != State.Pressed) SetState(isOver ? State.Hover : State.Normal, false);
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        SetState(isPressed ? State.Pressed : (mHovered ? State.Hover : State.Normal), false);
    }
}

/// <summary>A clickable button: state colours and sprites, and the onClick list.</summary>
public class UIButton : UIButtonColor
{
    /// <summary>The button whose onClick list is running.</summary>
    public static UIButton current;

    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    [SerializeField] string mNormalSprite;
    [SerializeField] bool mCheck;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Game addition: when set, each click flips bCheck.</summary>
    public bool CheckBox;

    /// <summary>Game addition: the label showing the button's caption.</summary>
    public UILabel m_Label;

    static UIButton()
    {
        Host.Resetting += () => current = null;
    }

    /// <summary>Game addition: the checked state; a checked button shows its pressed sprite when idle.</summary>
    public bool bCheck
    {
        get { return mCheck; }
        set { if (mCheck != value) { mCheck = value; ApplyState(); } }
    }

    public string normalSprite
    {
        get { if (!mInitDone) OnInit(); return mNormalSprite; }
        set
        {
            if (!mInitDone) OnInit();
            mNormalSprite = value;
            ApplyState();
        }
    }

    /// <summary>Enabled and clickable: setting it switches the collider and the Disabled state.</summary>
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            if (isEnabled == value) return;
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = value;
                SetState(value ? State.Normal : State.Disabled, false);
            }
            else
            {
                enabled = value;
            }
        }
    }

    protected override void OnInit()
    {
        base.OnInit();
        UISprite sp = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
        if (sp != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sp.spriteName;
    }

    protected override void ApplyState()
    {
        base.ApplyState();
        UISprite sp = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
        if (sp == null) return;
        string name = mNormalSprite;
        if (mState == State.Hover) name = hoverSprite;
        else if (mState == State.Pressed || mState == State.Normal && mCheck) name = pressedSprite;
        else if (mState == State.Disabled) name = disabledSprite;
        if (string.IsNullOrEmpty(name)) name = mNormalSprite;
        if (!string.IsNullOrEmpty(name)) sp.spriteName = name;
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        if (CheckBox) bCheck = !bCheck;
        EventDelegate.Execute(onClick);
        current = null;
    }
}

/// <summary>An on/off switch; toggles sharing a non-zero group allow only one of them on.</summary>
public class UIToggle : UIWidgetContainer
{
    public static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group = 0;
    /// <summary>Widget shown while on (alpha 1) and hidden while off (alpha 0).</summary>
    public UIWidget activeSprite;
    /// <summary>Lets a grouped toggle be switched off without another one being switched on.</summary>
    public bool optionCanBeNone = false;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool mIsActive;

    static UIToggle()
    {
        Host.Resetting += () => { list.Clear(); current = null; };
    }

    public bool value
    {
        get { return mIsActive; }
        set
        {
            // A grouped toggle is not switched off directly unless optionCanBeNone allows it.
            if (!value && group != 0 && !optionCanBeNone) return;
            Set(value);
        }
    }

    public static UIToggle GetActiveToggle(int group)
    {
        foreach (UIToggle t in list)
            if (t != null && t.group == group && t.mIsActive) return t;
        return null;
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void OnClick()
    {
        if (enabled) value = !value;
    }

    void Set(bool state)
    {
        if (mIsActive == state) return;
        if (state && group != 0)
        {
            foreach (UIToggle t in list.ToArray())
                if (t != this && t != null && t.group == group) t.Set(false);
        }
        mIsActive = state;
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        UIToggle before = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = before;
    }
}

/// <summary>A bar showing a value from 0 to 1 (optionally in steps) on its foreground sprite's fill.</summary>
public class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;

    /// <summary>Number of discrete values (0 or 1 = continuous).</summary>
    public int numberOfSteps = 0;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected UIWidget mFG;
    [SerializeField] protected float mValue = 1f;

    static UIProgressBar()
    {
        Host.Resetting += () => current = null;
    }

    public UIWidget foregroundWidget
    {
        get { return mFG; }
        set { mFG = value; ForceUpdate(); }
    }

    public float value
    {
        get
        {
            if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return mValue;
        }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            float before = this.value;
            mValue = v;
            if (before == this.value) return;
            ForceUpdate();
            UIProgressBar prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    /// <summary>Shows the value on the foreground sprite's fill amount.</summary>
    public void ForceUpdate()
    {
        UISprite sp = mFG as UISprite;
        if (sp != null) sp.fillAmount = value;
    }
}

/// <summary>A progress bar the player can drag.</summary>
public class UISlider : UIProgressBar { }

/// <summary>A text field: value, default text shown while empty, character limit, typing while selected.</summary>
public class UIInput : MonoBehaviour
{
    /// <summary>The input whose onChange list is running.</summary>
    public static UIInput current;
    static UIInput mSelection;

    public UILabel label;
    /// <summary>Maximum number of characters (0 = no limit).</summary>
    public int characterLimit = 0;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText = "";

    static UIInput()
    {
        Host.Resetting += () => { current = null; mSelection = null; };
    }

    /// <summary>The input that has the keyboard focus; setting it selects that input's object.</summary>
    public static UIInput selection
    {
        get { return mSelection; }
        set
        {
            if (mSelection == value) return;
            UICamera.selectedObject = value != null ? value.gameObject : null;
            mSelection = value;
        }
    }

    public bool isSelected { get { return mSelection == this; } }

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (mValue == v) return;
            mValue = v;
            UpdateLabel();
            UIInput before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    public string defaultText
    {
        get { return mDefaultText; }
        set { mDefaultText = value ?? ""; UpdateLabel(); }
    }

    void Start() { UpdateLabel(); }

    void UpdateLabel()
    {
        if (label == null) label = GetComponentInChildren<UILabel>();
        if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
    }

    void OnSelect(bool selected)
    {
        if (selected) mSelection = this;
        else if (mSelection == this) mSelection = null;
    }

    /// <summary>While selected, applies the typed characters: backspace deletes, return sends OnSubmit to this object.</summary>
    void Update()
    {
        if (!isSelected) return;
        string typed = Input.inputString;
        if (string.IsNullOrEmpty(typed)) return;
        string v = mValue;
        foreach (char c in typed)
        {
            if (c == '\b') { if (v.Length > 0) v = v.Substring(0, v.Length - 1); }
            else if (c == '\n' || c == '\r')
            {
                value = v;
                UICamera.Notify(gameObject, "OnSubmit", null);
                v = mValue;
            }
            else if (characterLimit == 0 || v.Length < characterLimit) v += c;
        }
        value = v;
    }
}

/// <summary>A choice among a list of strings.</summary>
public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem;

    static UIPopupList()
    {
        Host.Resetting += () => current = null;
    }

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (value == null) return;
            UIPopupList before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

/// <summary>A label showing the latest paragraphs added, one a line.</summary>
public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    /// <summary>Oldest paragraphs are dropped beyond this count.</summary>
    public int paragraphHistory = 100;

    [NonSerialized] List<string> mParagraphs = new List<string>();

    public int paragraphCount { get { return mParagraphs.Count; } }

    public void Add(string text)
    {
        mParagraphs.Add(text ?? "");
        while (paragraphHistory > 0 && mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
        UpdateVisibleText();
    }

    public void Clear()
    {
        mParagraphs.Clear();
        UpdateVisibleText();
    }

    void UpdateVisibleText()
    {
        if (textLabel == null) textLabel = GetComponent<UILabel>();
        if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
    }
}

/// <summary>Reveals the label's text a few characters at a time (markup appears at once).</summary>
public class TypewriterEffect : MonoBehaviour
{
    public static TypewriterEffect current;

    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [NonSerialized] UILabel mLabel;
    [NonSerialized] string mFullText = "";
    [NonSerialized] int mCurrentOffset;
    [NonSerialized] float mNextChar;
    [NonSerialized] bool mReset = true;
    [NonSerialized] bool mActive;

    static TypewriterEffect()
    {
        Host.Resetting += () => current = null;
    }

    public bool isActive { get { return mActive; } }

    void OnEnable()
    {
        mReset = true;
        mActive = true;
    }

    /// <summary>Starts again from an empty label with the label's current text.</summary>
    public void ResetToBeginning()
    {
        mReset = true;
        mActive = true;
        Update();
    }

    /// <summary>Shows the whole text at once and ends the effect.</summary>
    public void Finish()
    {
        if (!mActive) return;
        if (mReset) { mActive = false; return; }
        mCurrentOffset = mFullText.Length;
        if (mLabel != null) mLabel.text = mFullText;
        End();
    }

    void End()
    {
        mActive = false;
        TypewriterEffect before = current;
        current = this;
        EventDelegate.Execute(onFinished);
        current = before;
    }

    void Update()
    {
        if (!mActive) return;
        float now = Time.unscaledTime;
        if (mReset)
        {
            mReset = false;
            mCurrentOffset = 0;
            mLabel = GetComponent<UILabel>();
            mFullText = mLabel != null ? mLabel.text : "";
            mNextChar = now;
        }
        if (mLabel == null) { mActive = false; return; }
        float delay = charsPerSecond > 0 ? 1f / charsPerSecond : 0f;
        while (mCurrentOffset < mFullText.Length && mNextChar <= now)
        {
            int sym = NGUIText.ParseSymbol(mFullText, mCurrentOffset);
            if (sym > 0) { mCurrentOffset += sym; continue; }
            ++mCurrentOffset;
            mNextChar += delay;
            if (delay == 0f) mNextChar = now;
        }
        mLabel.text = mFullText.Substring(0, mCurrentOffset);
        if (mCurrentOffset >= mFullText.Length) End();
    }
}

/// <summary>Springs a panel's position to a target, keeping its clip region where it was on screen.</summary>
public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done) after = target;
        transform.localPosition = after;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 offset = after - before;
            Vector2 co = panel.clipOffset;
            co.x -= offset.x;
            co.y -= offset.y;
            panel.clipOffset = co;
        }
        if (done) enabled = false;
    }
}
