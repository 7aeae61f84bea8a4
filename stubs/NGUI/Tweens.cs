// Stand-in for the NGUI UI library's UITweener and the tweens the game uses (TweenPosition,
// TweenScale, TweenAlpha, TweenRotation) plus the game's TweenFillAmount (a sprite's
// fill) and TweenProgressBar (a bar's value). A tween moves its value from "from" to "to" over
// "duration" seconds after "delay", frame by frame in Update (unscaled time unless ignoreTimeScale
// is cleared); a Once tween then disables itself and runs its onFinished callbacks once.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    /// <summary>The tween whose onFinished callbacks are running.</summary>
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay = 0f;
    public float duration = 1f;
    /// <summary>Tweens on one object can be played or reset by group.</summary>
    public int tweenGroup = 0;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [NonSerialized] bool mStarted;
    [NonSerialized] float mStartTime;
    [NonSerialized] float mDuration;
    [NonSerialized] float mAmountPerDelta = 1000f;
    [NonSerialized] float mFactor;

    static UITweener()
    {
        Host.Resetting += () => current = null;
    }

    /// <summary>Factor change per second; negative while playing in reverse.</summary>
    public float amountPerDelta
    {
        get
        {
            if (mDuration != duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * (mAmountPerDelta < 0f ? -1f : 1f);
            }
            return mAmountPerDelta;
        }
    }

    /// <summary>Progress from 0 (from) to 1 (to).</summary>
    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    /// <summary>1 while playing forward, -1 in reverse.</summary>
    public int direction { get { return amountPerDelta < 0f ? -1 : 1; } }

    protected void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float time = ignoreTimeScale ? Time.unscaledTime : Time.time;

        if (!mStarted)
        {
            mStarted = true;
            mStartTime = time + delay;
            // The first frame only starts the clock.
            delta = 0f;
        }
        if (time < mStartTime) return;
        if (mStartTime > time - delta) delta = time - mStartTime;

        mFactor += amountPerDelta * delta;

        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mAmountPerDelta = -mAmountPerDelta;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mAmountPerDelta = -mAmountPerDelta;
            }
        }

        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            UITweener before = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = before;
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    /// <summary>Applies the value at factor (0..1) after the easing method.</summary>
    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        if (method == Method.EaseIn)
        {
            val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
        }
        else if (method == Method.EaseOut)
        {
            val = Mathf.Sin(0.5f * Mathf.PI * val);
        }
        else if (method == Method.EaseInOut)
        {
            const float pi2 = Mathf.PI * 2f;
            val = val - Mathf.Sin(val * pi2) / pi2;
        }
        else if (method == Method.BounceIn)
        {
            val = BounceLogic(val);
        }
        else if (method == Method.BounceOut)
        {
            val = 1f - BounceLogic(1f - val);
        }
        OnUpdate(val, isFinished);
    }

    static float BounceLogic(float val)
    {
        if (val < 0.363636f) val = 7.5685f * val * val;
        else if (val < 0.727272f) val = 7.5625f * (val -= 0.545454f) * val + 0.75f;
        else if (val < 0.909090f) val = 7.5625f * (val -= 0.818181f) * val + 0.9375f;
        else val = 7.5625f * (val -= 0.9545454f) * val + 0.984375f;
        return val;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    /// <summary>Plays toward "to" (forward) or back toward "from", from the current factor.</summary>
    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        enabled = true;
    }

    /// <summary>Goes back to the start of the current direction (and shows that value now); the delay counts again.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
    public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }
    public void RemoveOnFinished(EventDelegate del) { if (onFinished != null) onFinished.Remove(del); }
}

/// <summary>Moves the object's local (or world) position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace = false;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

/// <summary>Scales the object.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

/// <summary>Rotates the object (local Euler angles, each axis interpolated on its own).</summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value
    {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Quaternion.Euler(new Vector3(
            Mathf.Lerp(from.x, to.x, factor),
            Mathf.Lerp(from.y, to.y, factor),
            Mathf.Lerp(from.z, to.z, factor)));
    }
}

/// <summary>Fades the UIRect (widget or panel) on the object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : 1f; }
        set { UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

/// <summary>Game tween: moves the fillAmount of the UISprite on the object.</summary>
public class TweenFillAmount : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get { UISprite s = GetComponent<UISprite>(); return s != null ? s.fillAmount : 1f; }
        set { UISprite s = GetComponent<UISprite>(); if (s != null) s.fillAmount = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

/// <summary>Game tween: moves the value of the UIProgressBar (or UISlider) on the object.</summary>
public class TweenProgressBar : UITweener
{
    public float from = 0f;
    public float to = 1f;

    public float value
    {
        get { UIProgressBar b = GetComponent<UIProgressBar>(); return b != null ? b.value : 0f; }
        set { UIProgressBar b = GetComponent<UIProgressBar>(); if (b != null) b.value = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}
