/*
 * In LateUpdate, places this object at the target's position plus vecOffset; with no target it
 * stays where it is, and Awake clears both fields.
 */
using UnityEngine;

class FollowTarget : MonoBehaviour
{
    public Transform target;
    public Vector3 vecOffset;
    void Awake()
    {
        target = null;
        vecOffset = Vector3.zero;
    }
    void LateUpdate()
    {
        UpdatePos();
    }
    public void UpdatePos()
    {
        if (target == null)
            return;

        transform.position = target.position + vecOffset;
    }
}
