// Stand-in for the EasyTouch 3 touch-gesture plug-in: the static gesture events the game subscribes
// to and the slide/double-tap settings it reads. There is no touch screen: the host or a test feeds
// input through the Feed* methods, each of which builds a Gesture and raises the matching event.
using UnityEngine;

/// <summary>
/// Raises the subscribed gesture events at once, inside each Feed* call, with a Gesture built by
/// MakeGesture, which also sets the mouse position and asks the joysticks whether the point lies in
/// a reserved area; unlike the plug-in, whose EasyTouch is a scene component that reads real
/// touches, this is a plain static class, and Host.Resetting clears all eight events.
/// </summary>
public class EasyTouch
{
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void TouchDownHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);
    public delegate void SimpleTapHandler(Gesture gesture);
    public delegate void DoubleTapHandler(Gesture gesture);
    public delegate void LongTapStartHandler(Gesture gesture);
    public delegate void TouchStart2FingersHandler(Gesture gesture);
    public delegate void TouchDown2FingersHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event TouchDownHandler On_TouchDown;
    public static event TouchUpHandler On_TouchUp;
    public static event SimpleTapHandler On_SimpleTap;
    public static event DoubleTapHandler On_DoubleTap;
    public static event LongTapStartHandler On_LongTapStart;
    public static event TouchStart2FingersHandler On_TouchStart2Fingers;
    public static event TouchDown2FingersHandler On_TouchDown2Fingers;

    // Settings (seconds and pixels); settable by the host.
    public static float slideMinTime = 0.05f;
    public static float slideMaxTime = 0.5f;
    public static float slideDistance = 50.0f;
    public static float doubleTapDistance = 30.0f;

    public static float GetSlideMinTime() { return slideMinTime; }
    public static float GetSlideMaxTime() { return slideMaxTime; }
    public static float GetSlideDistance() { return slideDistance; }
    public static float GetDoubleTapDistance() { return doubleTapDistance; }

    static EasyTouch()
    {
        Host.Resetting += () =>
        {
            On_TouchStart = null; On_TouchDown = null; On_TouchUp = null; On_SimpleTap = null;
            On_DoubleTap = null; On_LongTapStart = null; On_TouchStart2Fingers = null; On_TouchDown2Fingers = null;
        };
    }

    // A touch moves the mouse position too, as on a phone.
    static Gesture MakeGesture(Vector2 position, float actionTime, int touchCount, float twoFingerDistance)
    {
        Input.mousePosition = position;
        Gesture g = new Gesture();
        g.position = position;
        g.actionTime = actionTime;
        g.touchCount = touchCount;
        g.twoFingerDistance = twoFingerDistance;
        g.isHoverReservedArea = EasyJoystick.IsInAnyReservedArea(position);
        return g;
    }

    public static Gesture FeedTouchStart(Vector2 position, int touchCount = 1)
    {
        Gesture g = MakeGesture(position, 0f, touchCount, 0f);
        if (On_TouchStart != null) On_TouchStart(g);
        return g;
    }

    public static Gesture FeedTouchDown(Vector2 position, float actionTime, int touchCount = 1)
    {
        Gesture g = MakeGesture(position, actionTime, touchCount, 0f);
        if (On_TouchDown != null) On_TouchDown(g);
        return g;
    }

    public static Gesture FeedTouchUp(Vector2 position, float actionTime, int touchCount = 1)
    {
        Gesture g = MakeGesture(position, actionTime, touchCount, 0f);
        if (On_TouchUp != null) On_TouchUp(g);
        return g;
    }

    public static Gesture FeedSimpleTap(Vector2 position, float actionTime = 0.1f)
    {
        Gesture g = MakeGesture(position, actionTime, 1, 0f);
        if (On_SimpleTap != null) On_SimpleTap(g);
        return g;
    }

    public static Gesture FeedDoubleTap(Vector2 position, int touchCount = 1)
    {
        Gesture g = MakeGesture(position, 0f, touchCount, 0f);
        if (On_DoubleTap != null) On_DoubleTap(g);
        return g;
    }

    public static Gesture FeedLongTapStart(Vector2 position, float actionTime)
    {
        Gesture g = MakeGesture(position, actionTime, 1, 0f);
        if (On_LongTapStart != null) On_LongTapStart(g);
        return g;
    }

    public static Gesture FeedTouchStart2Fingers(Vector2 center, float twoFingerDistance)
    {
        Gesture g = MakeGesture(center, 0f, 2, twoFingerDistance);
        if (On_TouchStart2Fingers != null) On_TouchStart2Fingers(g);
        return g;
    }

    public static Gesture FeedTouchDown2Fingers(Vector2 center, float twoFingerDistance, float actionTime)
    {
        Gesture g = MakeGesture(center, actionTime, 2, twoFingerDistance);
        if (On_TouchDown2Fingers != null) On_TouchDown2Fingers(g);
        return g;
    }

    /// <summary>A short single-finger tap: touch start, touch up, then simple tap, at one position.</summary>
    public static void FeedTap(Vector2 position, float duration = 0.1f)
    {
        FeedTouchStart(position);
        FeedTouchUp(position, duration);
        FeedSimpleTap(position, duration);
    }
}
