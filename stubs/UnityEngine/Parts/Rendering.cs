// Stand-in for the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, TrailRenderer,
// LineRenderer), Mesh and MeshFilter: materials and settings that are set and read back, bounds from the
// mesh and the transform. Nothing is drawn.
using System;

namespace UnityEngine
{
    namespace Rendering
    {
        public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    }

    public class Renderer : Component
    {
        static readonly Material[] s_None = new Material[0];

        // Replaced whole, never changed in place, so copies made by Instantiate never share a change.
        Material[] m_Materials = s_None;
        bool m_Instanced;
        bool m_Enabled = true;

        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public int lightmapIndex = -1;
        public Vector4 lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
        public bool useLightProbes = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool castShadows
        {
            get { return shadowCastingMode != Rendering.ShadowCastingMode.Off; }
            set { shadowCastingMode = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; }
        }

        // Visible when enabled on an active object; the stand-in has no view frustum test.
        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] a = (Material[])(m_Materials.Length > 0 ? m_Materials.Clone() : new Material[1]);
                a[0] = value;
                m_Materials = a;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : s_None; m_Instanced = false; }
        }

        // As in Unity, the first read gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }

        void Instance()
        {
            if (m_Instanced) return;
            Material[] a = new Material[m_Materials.Length];
            for (int i = 0; i < a.Length; i++)
            {
                Material src = m_Materials[i];
                if (src == null) continue;
                a[i] = new Material(src);
                a[i].name = src.name + " (Instance)";
            }
            m_Materials = a;
            m_Instanced = true;
        }

        // Local-space bounds of what is drawn; empty when there is no mesh.
        internal virtual Bounds LocalBounds()
        {
            MeshFilter mf = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            if (mf != null && mf.sharedMesh != null) return mf.sharedMesh.bounds;
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        // World-space axis-aligned bounds of the local bounds under the transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Transform t = transform;
                if (t == null) return local;
                Vector3 c = local.center, e = local.extents;
                Bounds world = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                    world.Encapsulate(t.TransformPoint(c + corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_Mesh;
        bool m_HasLocalBounds;
        Bounds m_LocalBounds;

        public Transform rootBone;
        public Transform[] bones = new Transform[0];
        public SkinQuality quality = SkinQuality.Auto;
        public bool updateWhenOffscreen;

        // Never null: a renderer without a mesh gets an empty one.
        public Mesh sharedMesh
        {
            get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Bounds localBounds
        {
            get { return m_HasLocalBounds ? m_LocalBounds : (m_Mesh != null ? m_Mesh.bounds : new Bounds()); }
            set { m_LocalBounds = value; m_HasLocalBounds = true; }
        }

        internal override Bounds LocalBounds() { return localBounds; }

        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null) return;
            mesh.vertices = sharedMesh.vertices;
            mesh.triangles = sharedMesh.triangles;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public bool autodestruct;
        public float minVertexDistance = 0.1f;

        public void Clear() { }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }
        public int vertexCount { get { return m_Vertices.Length; } }
        public int subMeshCount { get { return 1; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }
        public void RecalculateNormals() { normals = new Vector3[m_Vertices.Length]; }
        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Triangles = new int[0];
            normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0];
            m_Bounds = new Bounds();
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

        // As in Unity, reading gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    Mesh copy = new Mesh();
                    if (m_Mesh != null)
                    {
                        copy.name = m_Mesh.name + " Instance";
                        copy.vertices = m_Mesh.vertices;
                        copy.triangles = m_Mesh.triangles;
                        copy.bounds = m_Mesh.bounds;
                    }
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
