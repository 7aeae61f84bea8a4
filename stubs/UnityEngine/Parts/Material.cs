// Stand-in for the Unity engine's Shader and Material: a shader is a named handle (Find by name, one per
// name); a material keeps the property values set on it and reads them back. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, string> s_PropertyNames = new Dictionary<int, string>();
        static readonly Dictionary<int, float> s_GlobalFloats = new Dictionary<int, float>();
        static readonly Dictionary<int, Color> s_GlobalColors = new Dictionary<int, Color>();

        public int maximumLOD = 600;
        public int renderQueue = 2000;

        public Shader() { }

        public static int globalMaximumLOD { get; set; } = 600;

        public bool isSupported { get { return true; } }

        // Gives the project's shader of that name (one instance per name).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!s_ByName.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                s_ByName[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_PropertyIds.TryGetValue(name, out id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds[name] = id;
                s_PropertyNames[id] = name;
            }
            return id;
        }

        internal static string IDToName(int id)
        {
            string n;
            return s_PropertyNames.TryGetValue(id, out n) ? n : "#" + id;
        }

        public static void SetGlobalFloat(string name, float value) { s_GlobalFloats[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name)
        {
            float v;
            return s_GlobalFloats.TryGetValue(PropertyToID(name), out v) ? v : 0f;
        }
        public static void SetGlobalColor(string name, Color value) { s_GlobalColors[PropertyToID(name)] = value; }
        public static Color GetGlobalColor(string name)
        {
            Color v;
            return s_GlobalColors.TryGetValue(PropertyToID(name), out v) ? v : default(Color);
        }
    }

    public class Material : Object
    {
        Shader m_Shader;
        int m_RenderQueue = -1;
        // Copies made by Instantiate get their own tables when they first touch them.
        Dictionary<string, object> m_PropsTable = new Dictionary<string, object>();
        HashSet<string> m_KeywordsTable = new HashSet<string>();
        Material m_TablesOwner;

        Dictionary<string, object> m_Props { get { Own(); return m_PropsTable; } }
        HashSet<string> m_Keywords { get { Own(); return m_KeywordsTable; } }

        void Own()
        {
            if (ReferenceEquals(m_TablesOwner, this)) return;
            if ((object)m_TablesOwner != null)
            {
                m_PropsTable = new Dictionary<string, object>(m_PropsTable);
                m_KeywordsTable = new HashSet<string>(m_KeywordsTable);
            }
            m_TablesOwner = this;
        }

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
            foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value;
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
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
        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }
        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public bool HasProperty(string propertyName) { return propertyName != null && m_Props.ContainsKey(propertyName); }
        public bool HasProperty(int nameID) { return HasProperty(NameOf(nameID)); }

        public void SetColor(string propertyName, Color color) { m_Props[propertyName] = color; }
        public void SetColor(int nameID, Color color) { SetColor(NameOf(nameID), color); }
        public Color GetColor(string propertyName) { return Get(propertyName, default(Color)); }
        public Color GetColor(int nameID) { return GetColor(NameOf(nameID)); }

        public void SetFloat(string propertyName, float value) { m_Props[propertyName] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(NameOf(nameID), value); }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public float GetFloat(int nameID) { return GetFloat(NameOf(nameID)); }

        public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }
        public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }

        public void SetVector(string propertyName, Vector4 vector) { m_Props[propertyName] = vector; }
        public Vector4 GetVector(string propertyName) { return Get(propertyName, default(Vector4)); }

        public void SetTexture(string propertyName, Texture texture) { m_Props[propertyName] = texture; }
        public void SetTexture(int nameID, Texture texture) { SetTexture(NameOf(nameID), texture); }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public Texture GetTexture(int nameID) { return GetTexture(NameOf(nameID)); }

        public void SetTextureOffset(string propertyName, Vector2 offset) { m_Props[propertyName + "_ST.offset"] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST.offset", Vector2.zero); }
        public void SetTextureScale(string propertyName, Vector2 scale) { m_Props[propertyName + "_ST.scale"] = scale; }
        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST.scale", Vector2.one); }

        // The stand-in's shaders carry no tags, so the default is given back.
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) { return defaultValue; }
        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public string[] shaderKeywords
        {
            get { string[] a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; }
            set { m_Keywords.Clear(); if (value != null) foreach (string k in value) m_Keywords.Add(k); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (KeyValuePair<string, object> kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
        }

        T Get<T>(string propertyName, T fallback)
        {
            object v;
            if (propertyName != null && m_Props.TryGetValue(propertyName, out v) && v is T) return (T)v;
            return fallback;
        }

        static string NameOf(int nameID)
        {
            return Shader.IDToName(nameID);
        }
    }
}
