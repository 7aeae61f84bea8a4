// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement): loading a scene
// destroys every root object not kept by DontDestroyOnLoad, runs the builder the host registered for
// that scene name (Host.RegisterScene), then sends OnLevelWasLoaded(index) to every script.
// LoadScene takes effect at the start of the next frame; LoadSceneAsync on a later frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string m_Name;
        internal int m_Index;
        internal bool m_Loaded;

        public string name { get { return m_Name; } }
        public int buildIndex { get { return m_Index; } }
        public bool isLoaded { get { return m_Loaded; } }
        public string path { get { return m_Name == null ? "" : "Assets/" + m_Name + ".unity"; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return m_Name != null; }

        public GameObject[] GetRootGameObjects()
        {
            // This returns the roots of every scene object, including those kept by
            // DontDestroyOnLoad or added additively, unlike Unity, which returns only this scene's
            // roots.
            return m_Loaded ? Runtime.SceneRoots().ToArray() : new GameObject[0];
        }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { m_Name = "", m_Index = 0, m_Loaded = true };
        internal static int s_Loading;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// This is always 1 in this stub, even after an additive load; Unity counts every loaded
        /// scene.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return Math.Max(1, Host.SceneCount); } }

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_Loading++;
            Runtime.AddPoller(() => { s_Loading--; DoLoad(sceneName, mode); return true; });
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadScene(Host.SceneName(sceneBuildIndex) ?? ("Scene" + sceneBuildIndex), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return LoadSceneAsync(Host.SceneName(sceneBuildIndex) ?? ("Scene" + sceneBuildIndex), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            s_Loading++;
            return new SceneLoadOperation(sceneName, mode);
        }

        sealed class SceneLoadOperation : AsyncOperation
        {
            readonly string m_Scene;
            readonly LoadSceneMode m_Mode;

            internal SceneLoadOperation(string scene, LoadSceneMode mode) { m_Scene = scene; m_Mode = mode; }

            internal override bool TryFinish()
            {
                m_Progress = 0.9f;
                if (!allowSceneActivation) return false;
                s_Loading--;
                DoLoad(m_Scene, m_Mode);
                return true;
            }
        }

        static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in Runtime.SceneRoots())
                    if (!root.m_DontDestroyOnLoad && root) root.DestroyNow();
            }
            int index = Host.SceneIndexOrAdd(sceneName);
            Scene scene = new Scene { m_Name = sceneName, m_Index = index, m_Loaded = true };
            if (mode == LoadSceneMode.Single) s_Active = scene;
            Action builder = Host.GetSceneBuilder(sceneName);
            if (builder != null)
            {
                try { builder(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (mode == LoadSceneMode.Single) Time.MarkLevelLoaded();
            Runtime.SendToAll("OnLevelWasLoaded", index);
            Action<Scene, LoadSceneMode> h = sceneLoaded;
            if (h != null) h(scene, mode);
        }

        internal static void ResetAll()
        {
            s_Active = new Scene { m_Name = "", m_Index = 0, m_Loaded = true };
            s_Loading = 0;
            sceneLoaded = null;
        }
    }
}
