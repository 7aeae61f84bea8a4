/*
 * Each frame, projects two marker transforms through a source camera and fits this camera's
 * normalized viewport to the screen area between them, scaling its orthographic size by that
 * area's height fraction.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 c0 = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 c1 = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Screen y grows upward, so the rect starts at the bottom-right marker's y and its
			// height is the top-left y minus that.
			Rect rect = new Rect(c0.x / Screen.width, c1.y / Screen.height,
				(c1.x - c0.x) / Screen.width, (c0.y - c1.y) / Screen.height);

			float fSize = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != fSize) mCam.orthographicSize = fSize;
		}
	}
}
