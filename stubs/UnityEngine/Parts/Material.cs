// Stand-in for the Unity engine's Shader and Material: a shader is a named handle (Find by name, one per
// name); a material keeps the property values set on it and reads them back (HasProperty: has a value).
// Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();

        // The queue a material of this shader draws in when it sets none (2000: "Geometry").
        public int renderQueue = 2000;

        public Shader() { }

        public static int globalMaximumLOD { get; set; } = 600;

        public bool isSupported { get { return true; } }

        // Gives the project's shader of that name (one instance per name).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!s_ByName.TryGetValue(name, out s) || !s)
            {
                s = new Shader();
                s.name = name;
                s_ByName[name] = s;
            }
            return s;
        }

        internal static void ResetAll() { s_ByName.Clear(); globalMaximumLOD = 600; }
    }

    public class Material : Object
    {
        Shader m_Shader;
        int m_RenderQueue = -1;

        // Property values by name. A copy made by Instantiate gets its own table when it first touches it.
        Dictionary<string, object> m_PropsTable = new Dictionary<string, object>();
        Material m_TableOwner;

        public Material() { }

        public Material(Shader shader)
        {
            m_Shader = shader;
            if (shader != null) name = shader.name;
        }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            foreach (KeyValuePair<string, object> kv in source.Props) Props[kv.Key] = kv.Value;
        }

        Dictionary<string, object> Props
        {
            get
            {
                if (!ReferenceEquals(m_TableOwner, this))
                {
                    if ((object)m_TableOwner != null) m_PropsTable = new Dictionary<string, object>(m_PropsTable);
                    m_TableOwner = this;
                }
                return m_PropsTable;
            }
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        // -1 (the default) means "the shader's queue".
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public bool HasProperty(string propertyName) { return propertyName != null && Props.ContainsKey(propertyName); }

        public void SetColor(string propertyName, Color color) { Props[propertyName] = color; }
        public Color GetColor(string propertyName) { return Get(propertyName, default(Color)); }

        public void SetFloat(string propertyName, float value) { Props[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }

        public void SetTexture(string propertyName, Texture texture) { Props[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

        // The stand-in's shaders carry no tags: a tag set on the material (SetOverrideTag), else the default.
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) { return Get("tag:" + tag, defaultValue); }
        public void SetOverrideTag(string tag, string val) { Props["tag:" + tag] = val; }

        T Get<T>(string propertyName, T fallback)
        {
            object v;
            if (propertyName != null && Props.TryGetValue(propertyName, out v) && v is T) return (T)v;
            return fallback;
        }
    }
}
