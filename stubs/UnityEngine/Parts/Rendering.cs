// Stand-in for the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, TrailRenderer),
// Mesh and MeshFilter: materials and settings that are set and read back, bounds from the mesh and the
// transform. Nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly Material[] s_None = new Material[0];

        // Replaced whole, never changed in place, so copies made by Instantiate never share a change.
        Material[] m_Materials = s_None;
        bool m_Instanced;
        bool m_Enabled = true;

        public bool castShadows = true;
        public bool receiveShadows = true;
        public int sortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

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

        // Local-space bounds of what is drawn: the mesh of the object's MeshFilter, else empty.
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
                return WorldBounds(t, local);
            }
        }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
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

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_Mesh;
        bool m_HasLocalBounds;
        Bounds m_LocalBounds;

        // Never null: a renderer without a mesh gets an empty one.
        public Mesh sharedMesh
        {
            get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; }
            set { m_Mesh = value; }
        }

        // The mesh's bounds unless set.
        public Bounds localBounds
        {
            get { return m_HasLocalBounds ? m_LocalBounds : (m_Mesh != null ? m_Mesh.bounds : new Bounds()); }
            set { m_LocalBounds = value; m_HasLocalBounds = true; }
        }

        internal override Bounds LocalBounds() { return localBounds; }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Bounds m_Bounds;

        public Mesh() { }

        // Setting the vertices recomputes the bounds, as Unity does.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
