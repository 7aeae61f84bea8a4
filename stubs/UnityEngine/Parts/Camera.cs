// Stand-in for the Unity engine's Camera: view settings that are set and read back, Camera.main and
// allCameras from the cameras in the scene, and a real perspective/orthographic projection from the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Camera : Behaviour
    {
        float m_Aspect = -1f;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        // The enabled cameras of the active objects in the scene.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled) list.Add(c);
                }
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public static int GetAllCameras(Camera[] cameras)
        {
            Camera[] all = allCameras;
            int n = System.Math.Min(all.Length, cameras.Length);
            for (int i = 0; i < n; i++) cameras[i] = all[i];
            return n;
        }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        /// <summary>
        /// A set value above zero overrides the pixelRect ratio. There is no ResetAspect here,
        /// unlike Unity, so only setting zero or less brings back the computed ratio, and an empty
        /// pixelRect then gives 1.
        /// </summary>
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // World to camera space: Unity's camera space looks down -z.
        public Matrix4x4 worldToCameraMatrix
        {
            // This is recomputed from the transform on every read and has no setter. Unity's
            // camera also accepts an assigned matrix, which it keeps until
            // ResetWorldToCameraMatrix is called.
            get
            {
                Transform t = transform;
                Matrix4x4 world = Matrix4x4.TRS(t.position, t.rotation, Vector3.one);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * world.inverse;
            }
        }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        /// <summary>
        /// This has no setter either, so it always follows the orthographic and perspective fields.
        /// Unity allows assigning a custom projection and restoring it with ResetProjectionMatrix.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float hw = orthographicSize * aspect;
                    return Matrix4x4.Ortho(-hw, hw, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w != 0f ? clip.w : 1E-06f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        // position.z is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, d = position.z;
            float hh = orthographic ? orthographicSize : d * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 view = new Vector3(nx * hh * aspect, ny * hh, -d);
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            renderingPath = other.renderingPath; targetTexture = other.targetTexture; rect = other.rect; m_Aspect = other.m_Aspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }
}
