/*
 * Tests the game's resource layer (text loading, async asset loads, the bundle cache, the resource
 * cache, the object pool and scene loads) on an EngineTest host whose persistent and streaming
 * roots point into a temp directory. Each test writes fixture files, runs ResourceLoader.Init to
 * completion as a coroutine, issues loads and steps frames until the recorded callbacks arrive. An
 * AsyncPump object calls AsyncBase.Activate every frame, so work handed to AsyncBase keeps
 * completing. The game's static state is reset in both the constructor and Dispose, so each test
 * starts from Main's starting state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AsyncBaseNP;
using CoreInterface;
using ResCache;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ResourceTests : EngineTest
{
    /// Main's per-frame AsyncBase.Activate.
    class AsyncPump : MonoBehaviour { void Update() { AsyncBase.Activate(); } }

    readonly string m_szRes;     // <persistent>/Res/
    readonly string m_szStream;  // <streaming>/Res/
    /// <summary>
    /// The frame count lets a test check that separate loads finished on strictly increasing
    /// frames. The Bag callback in the bundle queue test adds only two items.
    /// </summary>
    readonly List<object[]> m_lstDone = new List<object[]>();   // { asset, param, frame }

    public ResourceTests()
    {
        // Both roots must be set before RunInit, because Init reads them from Host.
        Host.PersistentDataPath = Path.Combine(m_szTempDir, "persist");
        Host.StreamingAssetsPath = Path.Combine(m_szTempDir, "stream");
        // The trailing slash matters: the Init test compares ResourceLoader's paths to these exact
        // strings, and Write appends file names directly to them.
        m_szRes = Host.PersistentDataPath + "/Res/";
        m_szStream = Host.StreamingAssetsPath + "/Res/";
        Directory.CreateDirectory(m_szRes);
        Directory.CreateDirectory(m_szStream);
        // The reset comes before m_bInit is set, so nothing left over from an earlier test is
        // visible once the game counts as initialised.
        ResetStatics();
        Main.m_bInit = true;
        GameObject mainObj = new GameObject("MainObj");
        // Without this, loading the Forest scene in the scene tests would unload the pump.
        UnityEngine.Object.DontDestroyOnLoad(mainObj);
        mainObj.AddComponent<AsyncPump>();
    }

    public override void Dispose()
    {
        ResetStatics();
        Main.m_bInit = false;
        base.Dispose();
    }

    /// Game statics outlive a test: each starts from the state Main starts from.
    static void ResetStatics()
    {
        ResourceLoader.szPersistentDataPath = null;
        ResourceLoader.s_RuningTask.Clear();
        ResourceLoader.s_lstLoadResAsync.Clear();
        ResourceLoader.s_lstCacheLoadAsyncCmd.Clear();
        ResourceLoader.s_DependInfo.Clear();
        ResourceLoader.s_lstSceneCommonAB.Clear();
        // Scene mode starts as normal; the scene bundle test expects Init to switch it to false
        // once scene common bundles are present.
        ResourceLoader.s_bSceenNormal = true;
        CacheAssetBundle.fnOnAssetBundleLoad = null;
        CacheAssetBundle.dicCacheAB.Clear();
        CacheAssetBundle.dicABLoading.Clear();
        CacheAssetBundle.dicABRef.Clear();
        CacheAssetBundle.dicWaitingList.Clear();
        CacheAssetBundle.qCachePath.Clear();
        CacheAssetBundle.s_dicStatic.Clear();
        // This restores the concurrent bundle load limit to 5; the queue test lowers it to 1.
        CacheAssetBundle.nMaxLoadingCount = 5;
        CacheAssetBundle.s_LuaApi_LoadAssetBundle = false;
        CacheResource.fnCollectFinish = null;
        CacheResource.s_dicCacheResource.Clear();
        CacheResource.m_bCollect = false;
        CacheResource.s_LuaApi_UnloadUnusedAssets = false;
        CacheResource.s_LuaApi_GetOrCacheRes = false;
        // ClearAllRes also empties the per-map preload dictionary, as the per-map test asserts.
        PreloadResource.ClearAllRes();
        AsyncBase.s_lstNormalTask.Clear();
        FtDebug.szScriptPath = string.Empty;
        FtDebug.bNormalVar = false;
        Main.m_bQuit = false;
        // Render FPS and the logic frame counter drive the pool's eviction timing, and the
        // eviction test changes both.
        Main.m_nRenderFPS = 30;
        GameWorld.m_nLogicFrame = 0;
        CoreDll.SetDebugPathInfo("");
        // The recycle queues are private, so reflection reaches the array; clearing each list
        // stops objects parked by an earlier test from being counted by Parked.
        foreach (List<RecycleAllResData> l in (List<RecycleAllResData>[])typeof(PreloadResource)
            .GetField("m_ArryRecycleQueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
        {
            l.Clear();
        }
    }

    static void Write(string szPath, string szText)
    {
        // The parent directory is created first, so nested paths such as Setting/a.txt or
        // sub/uicommon.ab can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(szPath));
        File.WriteAllText(szPath, szText);
    }

    /// Main's step: the resources' Init coroutine, to its end.
    static void RunInit()
    {
        bool bDone = false;
        // Init is a coroutine; Then sets bDone only after Init has fully run, and StepUntil
        // advances frames until that happens.
        CoroutineManager.FTStartCoroutine(Then(ResourceLoader.Init(), () => bDone = true));
        StepUntil(() => bDone);
    }

    static IEnumerator Then(IEnumerator inner, Action done)
    {
        // Yielding the started coroutine makes this one wait for it to finish, so done runs after
        // the inner coroutine's last step.
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }

    void Load(string szPath, object param)
    {
        // Every result, including a null, arrives through this lambda, so m_lstDone holds the
        // callbacks in the order they fired.
        ResourceLoader.LoadResourceAsync(szPath, (o, p) => m_lstDone.Add(new object[] { o, p, Time.frameCount }), param);
    }

    static GameObject Prefab(string szPath, string szName)
    {
        // The child lets the pool test confirm that an instantiated copy keeps the prefab's
        // hierarchy.
        GameObject prefab = new GameObject(szName);
        new GameObject("Child").transform.parent = prefab.transform;
        Host.PutResource(szPath, prefab);
        return prefab;
    }

    /// SceneMgr is internal to the game.
    static FieldInfo SceneMgrField(string szName)
    {
        // GetField without binding flags finds only public fields. The fields used here are
        // static, so they are read and written with a null target.
        return typeof(ResourceLoader).Assembly.GetType("SceneMgr").GetField(szName);
    }

    [Fact]
    public void Init_OpensPackThroughCore_ReadsDependAndStaticLists_SetsPaths()
    {
        // A line without a tab names a resource, and the tab-indented lines after it name its
        // bundles. The tab line before any path belongs to no resource, so the test expects
        // exactly one entry, lowercased.
        Write(m_szRes + "depend.txt", "\tskipped.ab\nUI/Prefabs/Bag/Bag.prefab\n\tUiBag.ab\n\tUiCommon.ab\n");
        // The test expects this entry to register the bundle as uicommon.ab in the static
        // dictionary.
        Write(m_szRes + "staticlist.txt", "UiCommon.ab.CP\n");
        // Here a bundle file is plain text with one asset path per line.
        Write(m_szStream + "uicommon.ab", "UI/Atlas/Common_At.prefab\n");
        Write(m_szRes + "Setting/a.txt", "packed");

        RunInit();

        Assert.Equal(m_szRes, ResourceLoader.s_szPersistentDataPath);
        Assert.Equal(m_szStream, ResourceLoader.s_szStreamingPath);
        // The file holds six bytes ("packed"), so a size of 6 shows that Init opened the
        // persistent folder through CoreDll.
        Assert.Equal(6, CoreDll.GetResFileSize("Setting/a.txt"));
        Assert.Equal(new[] { "uibag.ab", "uicommon.ab" }, ResourceLoader.GetDependAB("UI/Prefabs/Bag/Bag.prefab"));
        Assert.Single(ResourceLoader.s_DependInfo);
        Assert.True(CacheAssetBundle.HasAssetBundle("uicommon.ab"));
        Assert.True(CacheAssetBundle.s_dicStatic.ContainsKey("uicommon.ab"));
        Assert.True(ResourceLoader.s_bSceenNormal);
    }

    [Fact]
    public void LoadText_ScriptPathThenPersistentThenStreaming_InTheEncodingAsked_MissingIsEmpty()
    {
        // The script path is searched first, so a.txt, which also exists in the persistent folder,
        // must come back as "debug".
        string szScripts = Path.Combine(m_szTempDir, "scripts") + "/";
        FtDebug.szScriptPath = szScripts;
        Encoding gbk = new GBKEncoding();
        Write(szScripts + "a.txt", "debug");
        Write(m_szRes + "a.txt", "persistent");
        Write(m_szRes + "b.txt", "persistent");
        Write(m_szStream + "b.txt", "streaming");
        Write(m_szStream + "c.txt", "streaming");
        File.WriteAllBytes(szScripts + "gbk.txt", gbk.GetBytes("中文"));
        // These bytes round-trip only if LoadText decodes with the encoding passed in, both in the
        // script folder and in the streaming folder.
        File.WriteAllBytes(m_szStream + "gbk2.txt", gbk.GetBytes("汉字"));
        RunInit();

        Assert.Equal("debug", ResourceLoader.LoadText("a.txt"));
        Assert.Equal("persistent", ResourceLoader.LoadText("b.txt"));
        Assert.Equal("streaming", ResourceLoader.LoadText("c.txt"));
        Assert.Equal("中文", ResourceLoader.LoadText("gbk.txt", gbk));
        Assert.Equal("汉字", ResourceLoader.LoadText("gbk2.txt", gbk));
        // A missing file yields an empty string and logs an error instead of throwing.
        Assert.Equal("", ResourceLoader.LoadText("none.txt"));
        Assert.Contains("load text file none.txt fail !!", Host.Errors);
    }

    [Fact]
    public void LoadResourceAsync_FromResources_TypedByExtension_OneAtATime_ThenFromCacheThroughAsyncBase()
    {
        RunInit();
        GameObject prefab = Prefab("Effect/Fire.prefab", "Fire");
        Host.PutResource("Setting/Info.txt", new TextAsset("hello"));

        // Four requests go in one frame. The fourth reuses the first path while it is still
        // loading, so it joins that task rather than starting its own.
        Load("Effect/Fire.prefab", "p1");
        Load("Effect/Glow.png", "p2");
        Load("Setting/Info.txt", "p3");
        Load("Effect/Fire.prefab", "p4");   // same path while loading: joins the running task
        // No callback runs synchronously, even though Fire.prefab is already registered with the
        // host.
        Assert.Empty(m_lstDone);
        StepUntil(() => m_lstDone.Count == 4);

        Assert.Same(prefab, m_lstDone[0][0]);
        // p4 fires right after p1 because it shares p1's task; the other two follow in request
        // order.
        Assert.Equal(new object[] { "p1", "p4", "p2", "p3" }, m_lstDone.ConvertAll(d => d[1]));
        // Glow.png was never put into the host, yet the test expects a Texture2D for that path.
        Assert.IsType<Texture2D>(m_lstDone[2][0]);
        Assert.Equal("hello", ((TextAsset)m_lstDone[3][0]).text);
        // Strictly increasing frames show that the three distinct loads ran one at a time.
        Assert.True((int)m_lstDone[0][2] < (int)m_lstDone[2][2] && (int)m_lstDone[2][2] < (int)m_lstDone[3][2]);

        // The padded path is expected to hit the cached asset. The request goes to AsyncBase's
        // normal task list, not to the loader's queue, and still calls back on a later frame.
        Load(" Effect/Fire.prefab ", "p5");
        Assert.Single(AsyncBase.s_lstNormalTask);
        Assert.Empty(ResourceLoader.s_lstLoadResAsync);
        StepUntil(() => m_lstDone.Count == 5);
        Assert.Same(prefab, m_lstDone[4][0]);
        Assert.Equal("p5", m_lstDone[4][1]);
        Assert.True(ResourceLoader.CheckAllResLoadFinish());
    }

    [Fact]
    public void LoadResourceAsync_UiFromBundles_WaitsForItsDependencies_ThenReleasesThem()
    {
        // With this flag set, UI paths load from asset bundles.
        FtDebug.bNormalVar = true;
        // The atlas bundle name comes from the naming rules, so depend.txt lists exactly the name
        // the loader will compute.
        string szAtlasAB = ResourceLoader.GetResAssetBundleName("UI/Atlas/Common_At.prefab");
        Write(m_szRes + "depend.txt", "UI/Prefabs/Bag/Bag.prefab\n\tuibag.ab\n\t" + szAtlasAB + "\n");
        Write(m_szRes + "uibag.ab", "UI/Prefabs/Bag/Bag.prefab\n");
        Write(m_szRes + szAtlasAB, "UI/Atlas/Common_At.prefab\n");
        RunInit();
        GameObject prefab = Prefab("UI/Prefabs/Bag/Bag.prefab", "Bag");

        Load("UI/Prefabs/Bag/Bag.prefab", "bag");
        // Both dependency bundles are already loading as soon as the request returns.
        Assert.True(CacheAssetBundle.dicABLoading.ContainsKey("uibag.ab"));
        Assert.True(CacheAssetBundle.dicABLoading.ContainsKey(szAtlasAB));
        StepUntil(() => m_lstDone.Count == 1);

        Assert.Same(prefab, m_lstDone[0][0]);
        Assert.Equal("bag", m_lstDone[0][1]);
        // Once the asset has been delivered, both bundles are released and no reference counts
        // remain.
        Assert.Empty(CacheAssetBundle.dicCacheAB);
        Assert.Empty(CacheAssetBundle.dicABRef);
    }

    [Fact]
    public void LoadResourceAsync_MissingBundleMissingAssetOrNullPath_CallsBackWithNull()
    {
        FtDebug.bNormalVar = true;
        Write(m_szRes + "uibag.ab", "UI/Prefabs/Bag/Bag.prefab\n");
        RunInit();

        // Other.prefab is missing from uibag.ab, Shop's bundle has no file at all, and the third
        // path is null; each case is expected to call back with a null asset.
        Load("UI/Prefabs/Bag/Other.prefab", "other");
        Load("UI/Prefabs/Shop/Shop.prefab", "shop");
        Load(null, "null");
        StepUntil(() => m_lstDone.Count == 3);

        Assert.All(m_lstDone, d => Assert.Null(d[0]));
        List<string> lstParams = m_lstDone.ConvertAll(d => (string)d[1]);
        // The three failures may finish in any order, so the params are sorted before comparing.
        lstParams.Sort();
        Assert.Equal(new[] { "null", "other", "shop" }, lstParams);
        Assert.True(ResourceLoader.CheckAllResLoadFinish());
    }

    [Fact]
    public void LoadResourceAsync_AtlasWithSpriteParams_SetsNameAndGrayAtlas_DropsStaleVersion()
    {
        FtDebug.bNormalVar = true;
        string szAB = ResourceLoader.GetResAssetBundleName("UI/Atlas/Icons_At.prefab");
        // Atlas bundles follow the form "at", digits, ".ab".
        Assert.Matches("^at[0-9]+\\.ab$", szAB);
        Write(m_szRes + szAB, "UI/Atlas/Icons_At.prefab\n");
        RunInit();
        GameObject atlasObj = new GameObject("Icons_At");
        UIAtlas atlas = atlasObj.AddComponent<UIAtlas>();
        atlas.spriteList.Add(new UISpriteData { name = "sword", width = 10, height = 20 });
        Host.PutResource("UI/Atlas/Icons_At.prefab", atlasObj);
        UISprite gray = new GameObject("Gray").AddComponent<UISprite>();
        UISprite stale = new GameObject("Stale").AddComponent<UISprite>();

        // The param array holds the sprite, the sprite name, two flags and the sprite's version at
        // the time of the request.
        ResourceLoader.LoadResourceAsync("UI/Atlas/Icons.prefab", WndCom.OnFinishLoadAtlas, new object[] { gray, "sword", true, true, gray.nVersion });
        ResourceLoader.LoadResourceAsync("UI/Atlas/Icons.prefab", WndCom.OnFinishLoadAtlas, new object[] { stale, "sword", false, false, stale.nVersion });
        // Bumping stale's version after its request makes the captured version out of date, so its
        // callback is expected to leave the sprite untouched.
        ++stale.nVersion;
        StepUntil(() => gray.atlas != null);
        // Three extra frames give stale's callback time to run before the assertion that it
        // changed nothing.
        Host.Step(3);

        Assert.True(gray.atlas.isGray);
        Assert.Equal("sword", gray.spriteName);
        // The width of 10 comes from the sprite data added to the atlas.
        Assert.Equal(10, gray.width);
        Assert.Null(stale.atlas);
    }

    [Fact]
    public void Scene_BundleMode_InitCopiesAndLoadsCommonBundles_LoadSceneAsyncLoadsSceneByName()
    {
        for (int i = 1; i <= 8; i++)
        {
            // Eight common scene bundles go into the streaming folder only; the test expects Init
            // to copy them to the persistent folder and load all eight.
            Write(m_szStream + "SceneCommon" + i, "Scenes/Common/part" + i + ".prefab\n");
        }
        RunInit();
        Assert.False(ResourceLoader.s_bSceenNormal);
        Assert.True(File.Exists(m_szRes + "SceneCommon8"));
        Assert.Equal(8, ResourceLoader.s_lstSceneCommonAB.FindAll(ab => ab != null).Count);

        Host.RegisterScene("Forest", () => new GameObject("Tree"));
        ResourceLoader.LoadSceneAsync("Forest");
        // LoadSceneAsync records a start time before the scene finishes loading.
        Assert.True((long)SceneMgrField("s_StartLoadTime").GetValue(null) > 0);
        StepUntil(() => SceneManager.GetActiveScene().name == "Forest");
        Assert.True(((AsyncOperation)SceneMgrField("s_LoadMapAsyncOperation").GetValue(null)).isDone);
        // The host runs the registered factory when the scene loads, which creates Tree.
        Assert.NotNull(GameObject.Find("Tree"));
    }

    [Fact]
    public void Scene_BundlesLoadedThroughCache_LoadTheScene_OnSceneLoadOverReleasesThem()
    {
        Write(m_szRes + "depend.txt", "Scenes/Maps/Forest.unity\n\tforest.unity3d\n\ttree.ab\n");
        Write(m_szRes + "forest.unity3d", "Scenes/Maps/Forest.unity\n");
        Write(m_szRes + "tree.ab", "Scenes/Meshes/tree/oak.prefab\n");
        RunInit();
        Host.RegisterScene("Forest", () => new GameObject("Tree"));

        // Loading the depend list with the scene's path is enough for the scene to become active
        // once both bundles are cached.
        CacheAssetBundle.LoadAssetBundle(ResourceLoader.GetDependAB("Scenes/Maps/Forest.unity"), "Scenes/Maps/Forest.unity");
        StepUntil(() => SceneManager.GetActiveScene().name == "Forest");
        Assert.True(CacheAssetBundle.HasAssetBundle("forest.unity3d") && CacheAssetBundle.HasAssetBundle("tree.ab"));

        // A nonzero end time shows that OnSceneLoadOver resets both timestamps to 0 rather than
        // leaving them alone.
        SceneMgrField("s_EndLoadTime").SetValue(null, 5L);
        ResourceLoader.OnSceneLoadOver("Forest");
        Assert.Equal(0L, SceneMgrField("s_StartLoadTime").GetValue(null));
        Assert.Equal(0L, SceneMgrField("s_EndLoadTime").GetValue(null));
        // Finishing the scene load releases the scene's bundles from the cache.
        Assert.Empty(CacheAssetBundle.dicCacheAB);
    }

    [Fact]
    public void BundleNames_FollowThePathRules_HashIgnoresCaseAndSeparator_UnlistedPathDependsOnItsOwnBundle()
    {
        // A fixed expected value pins the hash function, so any change to it shows up here.
        Assert.Equal(12805UL, ResourceLoader.GetFileNameHash("ab"));
        // The hash ignores case and treats backslash and slash as equal.
        Assert.Equal(ResourceLoader.GetFileNameHash("x/y"), ResourceLoader.GetFileNameHash("X\\Y"));
        Assert.Equal("forest.unity3d", ResourceLoader.GetResAssetBundleName("Scenes/Maps/Forest.unity"));
        // Lightmaps hash the part of the path after "LightMapping", prefixed with "lm".
        Assert.Equal("lm" + ResourceLoader.GetFileNameHash("_1/a.exr") + ".ab", ResourceLoader.GetResAssetBundleName("Scenes/LightMapping_1/a.exr"));
        Assert.Equal("cameraani.ab", ResourceLoader.GetResAssetBundleName("Scenes/camera/fly.anim"));
        // A Meshes subfolder gives its lowercased name plus .ab, while a file directly under
        // Meshes gets no bundle.
        Assert.Equal("tree.ab", ResourceLoader.GetResAssetBundleName("Scenes/Meshes/Tree/oak.prefab"));
        Assert.Equal("", ResourceLoader.GetResAssetBundleName("Scenes/Meshes/oak.prefab"));
        // Atlases, fonts and textures hash only the file name, each with its own two-letter
        // prefix.
        Assert.Equal("at" + ResourceLoader.GetFileNameHash("Icons_At.prefab") + ".ab", ResourceLoader.GetResAssetBundleName("UI/Atlas/Icons_At.prefab"));
        Assert.Equal("uibag.ab", ResourceLoader.GetResAssetBundleName("UI/Prefabs/Bag/Bag.prefab"));
        // UI prefabs in a folder use "ui" plus the folder name; a prefab directly under Prefabs
        // uses ui.ab.
        Assert.Equal("ui.ab", ResourceLoader.GetResAssetBundleName("UI/Prefabs/Top.prefab"));
        Assert.Equal("fo" + ResourceLoader.GetFileNameHash("a.ttf") + ".ab", ResourceLoader.GetResAssetBundleName("UI/Fonts/a.ttf"));
        Assert.Equal("te" + ResourceLoader.GetFileNameHash("b.png") + ".ab", ResourceLoader.GetResAssetBundleName("UI/Textures/b.png"));
        // Player assets hash the path after Player/.
        Assert.Equal("mo" + ResourceLoader.GetFileNameHash("hero/h.prefab") + ".ab", ResourceLoader.GetResAssetBundleName("Player/hero/h.prefab"));
        Assert.Equal("efsword.ab", ResourceLoader.GetResAssetBundleName("Effect/Prefabs/JueSe/Sword/hit.prefab"));
        // Under JueSe, one folder gives "ef" plus its name, deeper folders give "ef" plus a hash
        // of the folder path, and no folder gives ef.ab.
        Assert.Equal("ef" + ResourceLoader.GetFileNameHash("a/b") + ".ab", ResourceLoader.GetResAssetBundleName("Effect/Prefabs/JueSe/a/b/hit.prefab"));
        Assert.Equal("ef.ab", ResourceLoader.GetResAssetBundleName("Effect/Prefabs/JueSe/hit.prefab"));
        Assert.Equal("", ResourceLoader.GetResAssetBundleName("Sound/click.wav"));
        // Init was not run, so nothing is listed in depend.txt; an unlisted path depends only on
        // its own computed bundle.
        Assert.Equal(new[] { "uishop.ab" }, ResourceLoader.GetDependAB("UI/Prefabs/Shop/Shop.prefab"));
    }

    [Fact]
    public void BundleCache_StartsAtMostMaxLoadingCount_QueuesTheRest_KeepsABundleWhileAnotherResNeedsIt()
    {
        FtDebug.bNormalVar = true;
        // Bag needs four bundles and Shop needs two. sub/uicommon.ab is shared, and two of the
        // bundles sit in a subfolder.
        Write(m_szRes + "depend.txt", "UI/Prefabs/Bag/Bag.prefab\n\tuibag.ab\n\tsub/uicommon.ab\n\tuiicon.ab\n\tsub/uifont.ab\n"
            + "UI/Prefabs/Shop/Shop.prefab\n\tuishop.ab\n\tsub/uicommon.ab\n");
        foreach (string szAB in new[] { "uibag.ab", "sub/uicommon.ab", "uiicon.ab", "sub/uifont.ab", "uishop.ab" })
        {
            Write(m_szRes + szAB, "UI/Prefabs/Bag/Bag.prefab\nUI/Prefabs/Shop/Shop.prefab\n");
        }
        RunInit();
        // One load at a time: the queue drains as one chain (the subfolder bundles through WWW), so
        // Bag's last bundle is cached before uishop.ab starts and Bag's asset task runs before Shop's.
        CacheAssetBundle.nMaxLoadingCount = 1;
        bool bCommonKeptForShop = false;
        ResourceLoader.LoadResourceAsync("UI/Prefabs/Bag/Bag.prefab", (o, p) =>
        {
            // When Bag's callback runs, its own bundle is already released but the shared bundle
            // must still be cached for Shop.
            bCommonKeptForShop = CacheAssetBundle.HasAssetBundle("sub/uicommon.ab") && !CacheAssetBundle.HasAssetBundle("uibag.ab");
            m_lstDone.Add(new object[] { o, p });
        }, "bag");
        Load("UI/Prefabs/Shop/Shop.prefab", "shop");

        // With a limit of 1, uibag.ab is loading and everything else waits in the queue. The
        // shared bundle is queued only once, even though both resources need it. The queue holds
        // paths, so only the file names are compared.
        Assert.Equal(new[] { "uicommon.ab", "uiicon.ab", "uifont.ab", "uishop.ab" }, CacheAssetBundle.qCachePath.ToArray().Select(Path.GetFileName));
        StepUntil(() => m_lstDone.Count == 2);
        Assert.True(bCommonKeptForShop);
        // Once both callbacks have run, no bundle is left in the cache.
        Assert.Empty(CacheAssetBundle.dicCacheAB);
    }

    /// <summary>
    /// Keeping this out of line means no local in the test method refers to the cached list, so the
    /// cache is the list's only holder.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void CacheUnowned(string szPath)
    {
        CacheResource.DoCacheResource(szPath, new List<int>());
    }

    [Fact]
    public void UnloadUnusedAssets_CollectsMemory_RecachesWhatStillHasAnOwner_ParksLoadsUntilDone()
    {
        RunInit();
        object owned = new List<int>();
        CacheResource.DoCacheResource("owned", owned);
        CacheUnowned("unowned");
        GameObject destroyed = new GameObject("gone");
        CacheResource.DoCacheResource("destroyed", destroyed);
        UnityEngine.Object.DestroyImmediate(destroyed);
        Prefab("Effect/Fire.prefab", "Fire");

        // UnLoadResource starts a collection. The load requested while it runs is expected to be
        // parked in the cache command list and run once the collection ends.
        ResourceLoader.UnLoadResource();
        Load("Effect/Fire.prefab", "parked");
        Assert.True(CacheResource.IsCollect());
        Assert.Single(ResourceLoader.s_lstCacheLoadAsyncCmd);
        StepUntil(() => m_lstDone.Count == 1);

        Assert.False(CacheResource.IsCollect());
        Assert.Same(owned, CacheResource.GetCacheResource("owned"));
        Assert.Null(CacheResource.GetCacheResource("unowned"));
        // The cached object destroyed with DestroyImmediate compares as null and is not cached
        // again.
        Assert.Null(CacheResource.GetCacheResource("destroyed"));
        Assert.Equal("parked", m_lstDone[0][1]);
        // This keeps owned reachable through the collection, so it still has an owner and is
        // cached again.
        GC.KeepAlive(owned);
    }

    [Fact]
    public void LuaFlags_SendTheOperationToLuaFirst_LuasFirstReturnDecides()
    {
        RunInit();
        LuaManager.Init();
        // The Lua handler records each operation with its argument. For GetCacheResource it
        // returns "lua:" plus the path, for LoadAssetBundleByRes it returns nothing when bByName
        // is set, and otherwise it returns bTake.
        LuaManager.m_Lua.DoString("Ui = {} bTake = true bByName = false calls = '' function Ui:OnCallFromUnity(op, a) "
            + "calls = calls .. op .. '(' .. tostring(a) .. ')' if op == 'CacheAssetBundle_LoadAssetBundleByRes' and bByName then return end "
            + "if op == 'CacheResource_GetCacheResource' then return 'lua:' .. a end return bTake end");
        try
        {
            CacheResource.s_LuaApi_UnloadUnusedAssets = true;
            // While Lua returns true, Lua handles the unload and no collection starts; once it
            // returns false, the C# collection runs.
            CacheResource.UnloadUnusedAssets();
            Assert.False(CacheResource.IsCollect());
            LuaManager.m_Lua.DoString("bTake = false");
            CacheResource.UnloadUnusedAssets();
            Assert.True(CacheResource.IsCollect());
            StepUntil(() => !CacheResource.IsCollect());

            CacheAssetBundle.s_LuaApi_LoadAssetBundle = true;
            // With Lua taking the call, LoadAssetBundle returns false and no bundle reference is
            // taken.
            Assert.False(CacheAssetBundle.LoadAssetBundle(new List<string> { "uibag.ab" }, "UI/Prefabs/Bag/Bag.prefab"));
            Assert.Empty(CacheAssetBundle.dicABRef);

            CacheResource.s_LuaApi_GetOrCacheRes = true;
            CacheResource.DoCacheResource("Effect/Fire.prefab", "asset");
            // Lua's return value replaces the value cached in C#, and the call record shows the
            // cache call followed by the lookup.
            Assert.Equal("lua:Effect/Fire.prefab", CacheResource.GetCacheResource("Effect/Fire.prefab"));
            Assert.EndsWith("CacheResource_DoCacheResource(Effect/Fire.prefab)CacheResource_GetCacheResource(Effect/Fire.prefab)",
                (string)LuaManager.m_Lua["calls"]);
            LuaManager.m_Lua.DoString("bByName = true");
            // When the ByRes call returns nothing, a ByName call with the bundle name follows.
            Assert.False(CacheAssetBundle.LoadAssetBundle(new List<string> { "uibag.ab" }, "UI/Prefabs/Bag/Bag.prefab"));
            Assert.EndsWith("CacheAssetBundle_LoadAssetBundleByName(uibag.ab)", (string)LuaManager.m_Lua["calls"]);
        }
        finally
        {
            // This removes the Ui table even when an assertion fails, so no later test sees the
            // handler.
            LuaManager.m_Lua.DoString("Ui = nil");
        }
    }

    [Fact]
    public void Pool_RecycleParksUnderRoot_LoadHandsTheParkedObjectBack_MissLoadsAndInstantiates()
    {
        RunInit();
        PreloadResource.Init();
        Prefab("Effect/Fire.prefab", "Fire");
        GameObject got = null;
        object gotParam = null;
        // In this pool API the callback returns whether it accepts the object. The first request
        // misses the pool, so the object arrives on a later frame.
        PreloadResource.LoadResourceAsync("Effect/Fire.prefab", (go, p) => { got = go; gotParam = p; return true; }, 7);
        Assert.Null(got);
        StepUntil(() => got != null);
        Assert.Equal(7, gotParam);
        Assert.NotNull(got.transform.Find("Child"));
        // The instantiated copy carries its source path in GameObjResInfo, which lets the pool
        // park it later under that path.
        Assert.Equal("Effect/Fire.prefab", got.GetComponent<GameObjResInfo>().m_szPath);

        got.transform.parent = new GameObject("Npc").transform;
        got.transform.position = new Vector3(5, 0, 5);
        PreloadResource.RecycleGameObject(got, RecycleResType.recycle_type_slow);
        Assert.False(got.activeSelf);
        Assert.Equal("ResRecycleMgr", got.transform.parent.name);
        // Recycling deactivates the object, moves it under the ResRecycleMgr root and resets its
        // position.
        Assert.Equal(Vector3.zero, got.transform.position);

        GameObject again = null;
        PreloadResource.LoadResourceAsync("Effect/Fire.prefab", (go, p) => { again = go; return true; }, null);
        // A pool hit calls back synchronously with the same object and reactivates it.
        Assert.Same(got, again);
        Assert.True(again.activeSelf);
    }

    [Fact]
    public void Pool_RefusedObjectGoesBack_ObjectWithoutPathOrWithTrailIsDestroyed()
    {
        PreloadResource.Init();
        GameObject obj = new GameObject("Fire");
        PreloadResource.RecycleGameObject(obj, RecycleResType.recycle_type_normal, "Effect/Fire.prefab");
        // A callback that returns false sends the object back to the pool, where it stays inactive
        // and can still be popped.
        PreloadResource.LoadResourceAsync("Effect/Fire.prefab", (go, p) => false, null);
        Assert.False(obj.activeSelf);
        Assert.Same(obj, PreloadResource.PopResGameObj("Effect/Fire.prefab"));

        GameObject noPath = new GameObject("NoPath");
        GameObject trail = new GameObject("Trail");
        new GameObject("T").AddComponent<TrailRenderer>().transform.parent = trail.transform;
        PreloadResource.RecycleGameObject(noPath);
        // An object recycled without a path, and one with a TrailRenderer in its hierarchy, are
        // destroyed instead of being parked.
        PreloadResource.RecycleGameObject(trail, RecycleResType.recycle_type_normal, "Effect/Trail.prefab");
        Host.Step();
        // Destroyed objects compare equal to null only after the frame step.
        Assert.True(noPath == null && trail == null);
        Assert.Null(PreloadResource.PopResGameObj("Effect/Trail.prefab"));
    }

    static int Parked(string szPath)
    {
        RecycleAllResData data = PreloadResource.GetRecycleAllResData(szPath);
        // A path with no data counts as 0 parked objects.
        return data == null ? 0 : data.GetGameObjectCount();
    }

    /// Logic frames as GameWorld.Activity counts them and hands them to the pool.
    static void LogicFrames(int nCount)
    {
        for (int i = 0; i < nCount; i++)
        {
            // The counter is incremented before Activity runs, so the first call sees logic frame
            // 1.
            GameWorld.m_nLogicFrame++;
            PreloadResource.Activity();
        }
    }

    [Fact]
    public void Pool_ActivityEvictsOnePerListOnItsPeriod_NormalAndSlowListsWaitForRenderFps()
    {
        PreloadResource.Init();
        PreloadResource.RecycleGameObject(new GameObject(), RecycleResType.recycle_type_fast, "Fast");
        PreloadResource.RecycleGameObject(new GameObject(), RecycleResType.recycle_type_fast, "Fast");
        PreloadResource.RecycleGameObject(new GameObject(), RecycleResType.recycle_type_normal, "Normal");
        PreloadResource.RecycleGameObject(new GameObject(), RecycleResType.recycle_type_slow, "Slow");
        GameWorld.m_nGameFPS = 15;
        GameWorld.m_nLogicFrame = 0;
        // With 15 game FPS and 12 render FPS: Fast loses one object at frame 7 and the other at
        // 14, and Normal's object goes at frame 30. Slow's object stays through frame 225, and
        // goes within 225 frames once render FPS is 30 and the counter restarts.
        Main.m_nRenderFPS = 12;

        LogicFrames(6);
        Assert.Equal(new[] { 2, 1, 1 }, new[] { Parked("Fast"), Parked("Normal"), Parked("Slow") });
        LogicFrames(1);
        Assert.Equal(1, Parked("Fast"));
        LogicFrames(7);
        Assert.Equal(0, Parked("Fast"));
        LogicFrames(15);
        Assert.Equal(1, Parked("Normal"));
        LogicFrames(1);
        Assert.Equal(0, Parked("Normal"));
        LogicFrames(195);
        Assert.Equal(1, Parked("Slow"));
        Main.m_nRenderFPS = 30;
        GameWorld.m_nLogicFrame = 0;
        LogicFrames(225);
        Assert.Equal(0, Parked("Slow"));
    }

    [Fact]
    public void Pool_PerMapPreloadsKeptByMapId_ChangeMapKeepsMapMinusOne_LuaToldEvenOnFailure()
    {
        FtDebug.bNormalVar = true;
        RunInit();
        LuaManager.Init();
        // The handler appends each finished preload's id and path, followed by a semicolon.
        LuaManager.m_Lua.DoString("PreloadResource = {} loaded = '' "
            + "function PreloadResource:OnLoadResFinish(id, path) loaded = loaded .. math.floor(id) .. path .. ';' end");
        try
        {
            PreloadResource.AddPreloadRes(5, "Effect/Fire.prefab");
            PreloadResource.AddPreloadRes(-1, "Effect/Glow.png");
            PreloadResource.AddPreloadRes(6, "UI/Prefabs/None/x.prefab");
            // Three finished preloads give four parts when split, the last one empty after the
            // final semicolon.
            StepUntil(() => ((string)LuaManager.m_Lua["loaded"]).Split(';').Length == 4);
            // Lua is told about the failed preload for map 6 as well.
            Assert.Contains("6UI/Prefabs/None/x.prefab;", (string)LuaManager.m_Lua["loaded"]);
            Dictionary<int, Dictionary<string, object>> maps = (Dictionary<int, Dictionary<string, object>>)typeof(PreloadResource)
                .GetField("m_dicMapPreloadObj", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Only successful preloads are kept, grouped by map id, so the failed load leaves no
            // entry for 6.
            Assert.Equal(new[] { -1, 5 }, maps.Keys.OrderBy(k => k));
            Assert.IsType<Texture2D>(maps[-1]["Effect/Glow.png"]);

            PreloadResource.ChangeMap(9);
            // Changing to map 9 drops map 5 and keeps the entries stored under -1.
            Assert.Equal(new[] { -1 }, maps.Keys);
            PreloadResource.ClearAllRes();
            Assert.Empty(maps);
        }
        finally
        {
            LuaManager.m_Lua.DoString("PreloadResource = nil");
        }
    }

    [Fact]
    public void Gb2312_MapsCodesToTheirCharacters_UnassignedCodeMissesWithE()
    {
        // The table type is internal, so it is found by name in the game assembly and called
        // through reflection.
        Type table = typeof(PreloadResource).Assembly.GetType("Gb2312toUnicodeDictinary");
        MethodInfo tryGetChar = table.GetMethod("TryGetChar");
        Func<byte, byte, object[]> look = (hi, lo) =>
        {
            object[] args = { new byte[] { hi, lo }, null };
            // Invoke writes TryGetChar's out parameter back into args[1], which is how the mapped
            // character is read out.
            return new object[] { tryGetChar.Invoke(null, args), args[1] };
        };
        Assert.Equal(new object[] { true, '啊' }, look(0xB0, 0xA1));
        Assert.Equal(new object[] { true, '中' }, look(0xD6, 0xD0));
        Assert.Equal(new object[] { true, '\u3000' }, look(0xA1, 0xA1));
        // A code pair with no mapping returns false and sets the character to 'e'.
        Assert.Equal(new object[] { false, 'e' }, look(0xAA, 0xA1));
    }
}
