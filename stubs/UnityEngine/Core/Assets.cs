// Stand-in for the Unity engine's asset loading: Resources, AssetBundle, the asynchronous requests,
// TextAsset and ScriptableObject. An object the host or a test put under a path (Host.PutResource)
// is what a load gives; otherwise a blank placeholder of the asked type (missing art). An asset
// bundle file is a plain text file listing its asset names, one a line. Asynchronous loads complete
// on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        readonly int m_CreatedFrame;
        bool m_IsDone;
        internal float m_Progress;

        public event Action<AsyncOperation> completed;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation()
        {
            m_CreatedFrame = Time.frameCount;
            Runtime.AddPoller(Poll);
        }

        bool Poll()
        {
            if (Time.frameCount <= m_CreatedFrame) return false;
            if (!TryFinish()) return false;
            m_IsDone = true;
            Action<AsyncOperation> h = completed;
            if (h != null) h(this);
            return true;
        }

        // Does the work at completion; false means "not yet" (asked again next frame).
        internal virtual bool TryFinish() { return true; }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly string m_Path;
        readonly Type m_Type;
        Object m_Asset;

        internal ResourceRequest(string path, Type type) { m_Path = path; m_Type = type; }

        public Object asset { get { return m_Asset; } }

        internal override bool TryFinish()
        {
            m_Asset = Resources.Load(m_Path, m_Type);
            return true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly AssetBundle m_Bundle;
        readonly string m_Name;
        readonly Type m_Type;
        Object[] m_Assets = new Object[0];

        internal AssetBundleRequest(AssetBundle bundle, string name, Type type) { m_Bundle = bundle; m_Name = name; m_Type = type; }

        public Object asset { get { return m_Assets.Length > 0 ? m_Assets[0] : null; } }
        public Object[] allAssets { get { return m_Assets; } }

        internal override bool TryFinish()
        {
            if (!m_Bundle) return true;
            if (m_Name == null) m_Assets = m_Bundle.LoadAllAssets(m_Type);
            else
            {
                Object o = m_Bundle.LoadAsset(m_Name, m_Type);
                m_Assets = (object)o == null ? new Object[0] : new Object[] { o };
            }
            return true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly Func<AssetBundle> m_Load;
        AssetBundle m_Bundle;

        internal AssetBundleCreateRequest(Func<AssetBundle> load) { m_Load = load; }

        public AssetBundle assetBundle { get { return m_Bundle; } }

        internal override bool TryFinish()
        {
            m_Bundle = m_Load();
            return true;
        }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Runtime.RegisterLoose(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in SafeTypes(a))
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }

        static Type[] SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return Placeholders.Get(path, systemTypeInstance ?? typeof(Object), "res:");
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(path, type ?? typeof(Object)); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Host.NormalizePath(path);
            List<Object> list = new List<Object>();
            foreach (KeyValuePair<string, Object> kv in Host.AllResources())
            {
                if (!(kv.Key == folder || folder.Length == 0 || kv.Key.StartsWith(folder + "/"))) continue;
                Object o = Placeholders.AsType(kv.Value, systemTypeInstance);
                if ((object)o != null) list.Add(o);
            }
            return list.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> s_Loaded = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);

        string m_Key;
        readonly List<string> m_Names = new List<string>();

        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0u, 0ul); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0ul); }

        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (path == null || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            byte[] data = File.ReadAllBytes(path);
            return FromBytes(data, Path.GetFullPath(path), Path.GetFileName(path), offset);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(() => LoadFromFile(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc)
        {
            return new AssetBundleCreateRequest(() => LoadFromFile(path, crc));
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0u); }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null) return null;
            return FromBytes(binary, null, "", 0ul);
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest(() => LoadFromMemory(binary));
        }

        // A bundle is a text file listing its asset names; key identifies the file (null: none).
        internal static AssetBundle FromBytes(byte[] data, string key, string name, ulong offset)
        {
            if (key != null && s_Loaded.ContainsKey(key))
            {
                Debug.LogError("The AssetBundle '" + key + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle b = new AssetBundle();
            b.name = name ?? "";
            b.m_Key = key;
            int start = (int)Math.Min((ulong)data.Length, offset);
            string text = Encoding.UTF8.GetString(data, start, data.Length - start);
            foreach (string line in text.Split('\n'))
            {
                string n = line.Trim().Replace('\\', '/');
                if (n.Length > 0) b.m_Names.Add(n.ToLowerInvariant());
            }
            if (key != null) s_Loaded[key] = b;
            return b;
        }

        internal static void ResetAll() { s_Loaded.Clear(); }

        // The full asset name this bundle holds for a full or short name, or null.
        string Match(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string n = name.Replace('\\', '/').ToLowerInvariant();
            foreach (string full in m_Names)
                if (full == n) return full;
            foreach (string full in m_Names)
            {
                string file = Path.GetFileName(full);
                if (file == n || Path.GetFileNameWithoutExtension(full) == n) return full;
            }
            return null;
        }

        public bool Contains(string name) { return !m_Destroyed && Match(name) != null; }

        public string[] GetAllAssetNames() { return m_Names.ToArray(); }

        public string[] GetAllScenePaths()
        {
            return m_Names.FindAll(n => n.EndsWith(".unity")).ToArray();
        }

        [Obsolete] public Object mainAsset { get { return m_Names.Count > 0 ? LoadAsset(m_Names[0]) : null; } }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed) return null;
            string full = Match(name);
            if (full == null) return null;
            Object registered = Host.GetResource(full) ?? Host.GetResource(name);
            if ((object)registered != null) return Placeholders.AsType(registered, type ?? typeof(Object));
            return Placeholders.Get(full, type ?? typeof(Object), "bundle:" + m_Key + ":");
        }

        [Obsolete] public Object Load(string name) { return LoadAsset(name); }
        [Obsolete] public Object Load(string name, Type type) { return LoadAsset(name, type); }

        public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest(this, name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return new AssetBundleRequest(this, name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(this, name, type ?? typeof(Object)); }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> list = new List<Object>();
            foreach (string n in m_Names)
            {
                if (n.EndsWith(".unity")) continue;
                Object o = LoadAsset(n, type);
                if ((object)o != null) list.Add(o);
            }
            return list.ToArray();
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            Object[] all = LoadAllAssets(typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(this, null, typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return new AssetBundleRequest(this, null, type); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Destroyed) return;
            if (unloadAllLoadedObjects) Placeholders.DestroyWithPrefix("bundle:" + m_Key + ":");
            DestroyNow();
        }

        internal override void DestroyNow()
        {
            if (m_Key != null && s_Loaded.TryGetValue(m_Key, out AssetBundle b) && ReferenceEquals(b, this)) s_Loaded.Remove(m_Key);
            base.DestroyNow();
        }
    }

    // Blank assets standing for art that is not here, one per path and type.
    internal static class Placeholders
    {
        static readonly Dictionary<string, Object> s_Made = new Dictionary<string, Object>();

        internal static void Clear() { s_Made.Clear(); }

        internal static Object Get(string path, Type type, string cachePrefix)
        {
            Object registered = cachePrefix == "res:" ? Host.GetResource(path) : null;
            if ((object)registered != null)
            {
                Object asType = AsType(registered, type);
                if ((object)asType != null) return asType;
            }
            string key = cachePrefix + Host.NormalizePath(path) + "|" + type.FullName;
            Object made;
            if (s_Made.TryGetValue(key, out made) && made) return made;
            string name = Path.GetFileNameWithoutExtension(Host.NormalizePath(path));
            made = Make(type, name, 0);
            if ((object)made != null) s_Made[key] = made;
            return made;
        }

        internal static void DestroyWithPrefix(string prefix)
        {
            foreach (string k in new List<string>(s_Made.Keys))
            {
                if (!k.StartsWith(prefix)) continue;
                Object o = s_Made[k];
                s_Made.Remove(k);
                if (o) o.DestroyNow();
            }
        }

        // The object itself when it is of the type; the component on a prefab for a component type.
        internal static Object AsType(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            GameObject go = o as GameObject;
            if ((object)go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        static Object Make(Type type, string name, int depth)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name);
                go.m_IsAsset = true;
                if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                    return go.AddComponent(type);
                return go;
            }
            if (type == typeof(TextAsset)) return new TextAsset("") { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            if (type.IsAbstract || depth > 3) return null;
            Object made = Construct(type, name, depth);
            if ((object)made != null) made.name = name;
            return made;
        }

        // Builds an engine asset through its simplest constructor, with blank arguments.
        static Object Construct(Type type, string name, int depth)
        {
            ConstructorInfo best = null;
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (best == null || c.GetParameters().Length < best.GetParameters().Length) best = c;
            if (best == null) return null;
            ParameterInfo[] ps = best.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (pt == typeof(int)) args[i] = 1;
                else if (pt == typeof(string)) args[i] = name;
                else if (pt.IsValueType) args[i] = Activator.CreateInstance(pt);
                else if (typeof(Object).IsAssignableFrom(pt)) args[i] = Make(pt, name, depth + 1);
            }
            try { return (Object)best.Invoke(args); }
            catch (TargetInvocationException) { return null; }
        }
    }
}
