/*
 * Plays a UI sound through SoundManager when the NGUI event chosen by trigger reaches this object.
 * It plays only while the component is enabled and any UIButton on the same object is enabled.
 * Hover and press events are filtered so that repeating the same state does not replay the sound,
 * and Play plays it directly from script.
 */
using UnityEngine;

public class UISound : MonoBehaviour
{
    public enum Trigger
    {
        /// <summary>
        /// Play on mouse click.
        /// </summary>

        OnClick,

        /// <summary>
        /// Play when hovering on the object.
        /// </summary>

        OnMouseOver,

        /// <summary>
        /// Play when hovering off the object.
        /// </summary>

        OnMouseOut,

        /// <summary>
        /// Play on mouse down.
        /// </summary>

        OnPress,

        /// <summary>
        /// Play on mouse up.
        /// </summary>

        OnRelease,

        /// <summary>
        /// Custom event, set through script.
        /// </summary>

        Custom,
    }

    /// <summary>
    /// Sound to be played.
    /// </summary>

    public int soundID;

    /// <summary>
    /// Event that will trigger the sound.
    /// </summary>

    public Trigger trigger = Trigger.OnClick;

    /// <summary>
    /// Last state seen for the OnMouseOver or OnPress trigger. One flag serves both, since only one
    /// trigger is active at a time.
    /// </summary>
    bool mIsOver = false;

    /// <summary>
    /// Returns whether the object can currently play the sound.
    /// </summary>

    bool canPlay
    {
        get
        {
            // Looks up the UIButton on every check, so enabling or disabling the button takes
            // effect at once.
            if (!enabled) return false;
            UIButton btn = GetComponent<UIButton>();
            return (btn == null || btn.isEnabled);
        }
    }

    /// <summary>
    /// Mouse ENTER event will result in "play" if the mouse over option is chosen.
    /// Mouse EXIT event will result in "play" if the mouse out option is chosen.
    /// </summary>

    void OnHover(bool isOver)
    {
        // With the hover trigger a repeated state is ignored, so two hover-in events in a row play
        // the sound once.
        if (trigger == Trigger.OnMouseOver)
        {
            if (mIsOver == isOver) return;
            mIsOver = isOver;
        }

        if (canPlay && (isOver && trigger == Trigger.OnMouseOver || !isOver && trigger == Trigger.OnMouseOut))
        {
            SoundManager.PlayUISound(soundID);
        }
    }

    /// <summary>
    /// Mouse DOWN event will result in "play" if the press option is chosen.
    /// Mouse UP event will result in "play" if the release option is chosen.
    /// </summary>

    void OnPress(bool isPressed)
    {
        // Applies the same filtering to the press trigger, stored in the same flag.
        if (trigger == Trigger.OnPress)
        {
            if (mIsOver == isPressed) return;
            mIsOver = isPressed;
        }

        if (canPlay && (isPressed && trigger == Trigger.OnPress || !isPressed && trigger == Trigger.OnRelease))
        {
            SoundManager.PlayUISound(soundID);
        }
    }

    /// <summary>
    /// Mouse CLICK event will result in a single shot if the click option is chosen.
    /// </summary>

    void OnClick()
    {
        if (canPlay && trigger == Trigger.OnClick)
        {
            SoundManager.PlayUISound(soundID);
        }
    }

    /// <summary>
    /// When the object gets selected, play a "hover" sound.
    /// </summary>

    void OnSelect(bool isSelected)
    {
        // Deselection is always passed on as hover-out, while selection counts as hover-in only
        // under the controller scheme.
        if (canPlay && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
            OnHover(isSelected);
    }

    /// <summary>
    /// Play the sound.
    /// </summary>
    public void Play()
    {
        // Ignores both trigger and canPlay.
        SoundManager.PlayUISound(soundID);
    }
}
