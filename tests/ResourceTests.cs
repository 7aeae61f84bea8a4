using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
    readonly List<object[]> m_lstDone = new List<object[]>();   // { asset, param, frame }

    public ResourceTests()
    {
        Host.PersistentDataPath = Path.Combine(m_szTempDir, "persist");
        Host.StreamingAssetsPath = Path.Combine(m_szTempDir, "stream");
        m_szRes = Host.PersistentDataPath + "/Res/";
        m_szStream = Host.StreamingAssetsPath + "/Res/";
        Directory.CreateDirectory(m_szRes);
        Directory.CreateDirectory(m_szStream);
        ResetStatics();
        Main.m_bInit = true;
        // WWW reads on the thread pool, which the blocked test thread can starve on small machines.
        System.Threading.ThreadPool.SetMinThreads(8, 8);
        new GameObject("MainObj").AddComponent<AsyncPump>();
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
        ResourceLoader.s_bSceenNormal = true;
        CacheAssetBundle.fnOnAssetBundleLoad = null;
        CacheAssetBundle.dicCacheAB.Clear();
        CacheAssetBundle.dicABLoading.Clear();
        CacheAssetBundle.dicABRef.Clear();
        CacheAssetBundle.dicWaitingList.Clear();
        CacheAssetBundle.qCachePath.Clear();
        CacheAssetBundle.s_dicStatic.Clear();
        CacheAssetBundle.nMaxLoadingCount = 5;
        CacheAssetBundle.s_LuaApi_LoadAssetBundle = false;
        CacheResource.fnCollectFinish = null;
        CacheResource.s_dicCacheResource.Clear();
        CacheResource.m_bCollect = false;
        CacheResource.s_LuaApi_UnloadUnusedAssets = false;
        CacheResource.s_LuaApi_GetOrCacheRes = false;
        AsyncBase.s_lstNormalTask.Clear();
        FtDebug.szScriptPath = string.Empty;
        FtDebug.bNormalVar = false;
        Main.m_bQuit = false;
        Main.m_nRenderFPS = 30;
        CoreDll.SetDebugPathInfo("");
        foreach (List<RecycleAllResData> l in (List<RecycleAllResData>[])typeof(PreloadResource)
            .GetField("m_ArryRecycleQueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
        {
            l.Clear();
        }
    }

    static void Write(string szPath, string szText)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(szPath));
        File.WriteAllText(szPath, szText);
    }

    /// Main's step: the resources' Init coroutine, to its end.
    static void RunInit()
    {
        bool bDone = false;
        CoroutineManager.FTStartCoroutine(Then(ResourceLoader.Init(), () => bDone = true));
        StepUntil(() => bDone);
    }

    static IEnumerator Then(IEnumerator inner, Action done)
    {
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }

    void Load(string szPath, object param)
    {
        ResourceLoader.LoadResourceAsync(szPath, (o, p) => m_lstDone.Add(new object[] { o, p, Time.frameCount }), param);
    }

    static GameObject Prefab(string szPath, string szName)
    {
        GameObject prefab = new GameObject(szName);
        new GameObject("Child").transform.parent = prefab.transform;
        Host.PutResource(szPath, prefab);
        return prefab;
    }

    [Fact]
    public void Init_OpensPackThroughCore_ReadsDependAndStaticLists_SetsPaths()
    {
        Write(m_szRes + "depend.txt", "\tskipped.ab\nUI/Prefabs/Bag/Bag.prefab\n\tUiBag.ab\n\tUiCommon.ab\n");
        Write(m_szRes + "staticlist.txt", "UiCommon.ab.CP\n");
        Write(m_szStream + "uicommon.ab", "UI/Atlas/Common_At.prefab\n");
        Write(m_szRes + "Setting/a.txt", "packed");

        RunInit();

        Assert.Equal(m_szRes, ResourceLoader.s_szPersistentDataPath);
        Assert.Equal(m_szStream, ResourceLoader.s_szStreamingPath);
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
        string szScripts = Path.Combine(m_szTempDir, "scripts") + "/";
        FtDebug.szScriptPath = szScripts;
        Encoding gbk = new GBKEncoding();
        Write(szScripts + "a.txt", "debug");
        Write(m_szRes + "a.txt", "persistent");
        Write(m_szRes + "b.txt", "persistent");
        Write(m_szStream + "b.txt", "streaming");
        Write(m_szStream + "c.txt", "streaming");
        File.WriteAllBytes(szScripts + "gbk.txt", gbk.GetBytes("中文"));
        File.WriteAllBytes(m_szStream + "gbk2.txt", gbk.GetBytes("汉字"));
        RunInit();

        Assert.Equal("debug", ResourceLoader.LoadText("a.txt"));
        Assert.Equal("persistent", ResourceLoader.LoadText("b.txt"));
        Assert.Equal("streaming", ResourceLoader.LoadText("c.txt"));
        Assert.Equal("中文", ResourceLoader.LoadText("gbk.txt", gbk));
        Assert.Equal("汉字", ResourceLoader.LoadText("gbk2.txt", gbk));
        Assert.Equal("", ResourceLoader.LoadText("none.txt"));
        Assert.Contains("load text file none.txt fail !!", Host.Errors);
    }

    [Fact]
    public void LoadResourceAsync_FromResources_TypedByExtension_OneAtATime_ThenFromCacheThroughAsyncBase()
    {
        RunInit();
        GameObject prefab = Prefab("Effect/Fire.prefab", "Fire");
        Host.PutResource("Setting/Info.txt", new TextAsset("hello"));

        Load("Effect/Fire.prefab", "p1");
        Load("Effect/Glow.png", "p2");
        Load("Setting/Info.txt", "p3");
        Load("Effect/Fire.prefab", "p4");   // same path while loading: joins the running task
        Assert.Empty(m_lstDone);
        StepUntil(() => m_lstDone.Count == 4);

        Assert.Same(prefab, m_lstDone[0][0]);
        Assert.Equal(new object[] { "p1", "p4", "p2", "p3" }, m_lstDone.ConvertAll(d => d[1]));
        Assert.IsType<Texture2D>(m_lstDone[2][0]);
        Assert.Equal("hello", ((TextAsset)m_lstDone[3][0]).text);
        Assert.True((int)m_lstDone[0][2] < (int)m_lstDone[2][2] && (int)m_lstDone[2][2] < (int)m_lstDone[3][2]);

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
        FtDebug.bNormalVar = true;
        string szAtlasAB = ResourceLoader.GetResAssetBundleName("UI/Atlas/Common_At.prefab");
        Write(m_szRes + "depend.txt", "UI/Prefabs/Bag/Bag.prefab\n\tuibag.ab\n\t" + szAtlasAB + "\n");
        Write(m_szRes + "uibag.ab", "UI/Prefabs/Bag/Bag.prefab\n");
        Write(m_szRes + szAtlasAB, "UI/Atlas/Common_At.prefab\n");
        RunInit();
        GameObject prefab = Prefab("UI/Prefabs/Bag/Bag.prefab", "Bag");

        Load("UI/Prefabs/Bag/Bag.prefab", "bag");
        Assert.True(CacheAssetBundle.dicABLoading.ContainsKey("uibag.ab"));
        Assert.True(CacheAssetBundle.dicABLoading.ContainsKey(szAtlasAB));
        StepUntil(() => m_lstDone.Count == 1);

        Assert.Same(prefab, m_lstDone[0][0]);
        Assert.Equal("bag", m_lstDone[0][1]);
        Assert.Empty(CacheAssetBundle.dicCacheAB);
        Assert.Empty(CacheAssetBundle.dicABRef);
    }

    [Fact]
    public void LoadResourceAsync_MissingBundleMissingAssetOrNullPath_CallsBackWithNull()
    {
        FtDebug.bNormalVar = true;
        Write(m_szRes + "uibag.ab", "UI/Prefabs/Bag/Bag.prefab\n");
        RunInit();

        Load("UI/Prefabs/Bag/Other.prefab", "other");
        Load("UI/Prefabs/Shop/Shop.prefab", "shop");
        Load(null, "null");
        StepUntil(() => m_lstDone.Count == 3);

        Assert.All(m_lstDone, d => Assert.Null(d[0]));
        List<string> lstParams = m_lstDone.ConvertAll(d => (string)d[1]);
        lstParams.Sort();
        Assert.Equal(new[] { "null", "other", "shop" }, lstParams);
        Assert.True(ResourceLoader.CheckAllResLoadFinish());
    }

    [Fact]
    public void LoadResourceAsync_AtlasWithSpriteParams_SetsNameAndGrayAtlas_DropsStaleVersion()
    {
        FtDebug.bNormalVar = true;
        string szAB = ResourceLoader.GetResAssetBundleName("UI/Atlas/Icons_At.prefab");
        Assert.Matches("^at[0-9]+\\.ab$", szAB);
        Write(m_szRes + szAB, "UI/Atlas/Icons_At.prefab\n");
        RunInit();
        GameObject atlasObj = new GameObject("Icons_At");
        UIAtlas atlas = atlasObj.AddComponent<UIAtlas>();
        atlas.spriteList.Add(new UISpriteData { name = "sword", width = 10, height = 20 });
        Host.PutResource("UI/Atlas/Icons_At.prefab", atlasObj);
        UISprite gray = new GameObject("Gray").AddComponent<UISprite>();
        UISprite stale = new GameObject("Stale").AddComponent<UISprite>();

        ResourceLoader.LoadResourceAsync("UI/Atlas/Icons.prefab", WndCom.OnFinishLoadAtlas, new object[] { gray, "sword", true, true, gray.nVersion });
        ResourceLoader.LoadResourceAsync("UI/Atlas/Icons.prefab", WndCom.OnFinishLoadAtlas, new object[] { stale, "sword", false, false, stale.nVersion });
        ++stale.nVersion;
        StepUntil(() => gray.atlas != null);
        Host.Step(3);

        Assert.True(gray.atlas.isGray);
        Assert.Equal("sword", gray.spriteName);
        Assert.Equal(10, gray.width);
        Assert.Null(stale.atlas);
    }
}
