// Stand-in for the EasyTouch 3 plug-in's Gesture: the data of one touch gesture as the events
// deliver it (screen position in pixels, seconds since the touch began, finger count, spread of two
// fingers, and whether the touch lies in a joystick's reserved area).
using UnityEngine;

public class Gesture
{
    public Vector2 position;
    public float actionTime;
    public int touchCount;
    public float twoFingerDistance;
    public bool isHoverReservedArea;
}
