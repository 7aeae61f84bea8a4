/*
 * Drives the scripting bridge, the world utilities, the deferred task queue, the delayed-show
 * component, the version check and the debug ini, each on the fresh engine the base class builds.
 * A test calls a game entry point, steps frames where the code under test works over time, and
 * then asserts on the game's statics, on files written or on errors the host logged. Some tests
 * set the statics they changed back at their end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AsyncBaseNP;
using CoreInterface;
using UnityEngine;
using Xunit;

public class LuaBridgeTests : EngineTest
{
    [Fact]
    public void Init_SetsGlobals_AndCallPassesTheTableAsSelf()
    {
        // Init must run first: it creates m_Lua and sets the globals read below.
        LuaManager.Init();
        Assert.Equal(1.0, Convert.ToDouble(LuaManager.m_Lua["ANDROID"]));
        Assert.Equal(true, LuaManager.m_Lua["IS_XG_SDK"]);
        Assert.Equal(SdkInterface.GetChannelId(), LuaManager.m_Lua["XG_CHANNEL_ID"]);
        Assert.Equal((double)Updater.s_nGameVesion, Convert.ToDouble(LuaManager.m_Lua["GAME_VERSION"]));

        // T:f reads self.n while T.g takes no self, so the two calls below tell the colon form
        // from the dot form.
        LuaManager.m_Lua.DoString("T = { n = 5 } function T:f(a, b) return self.n + a, b end function T.g(a) return a * 2 end");
        // The colon form passes T as self, so a is 1 and b is "x": 5 + 1 gives 6, and b comes back
        // as the second result.
        object[] ret = LuaManager.Call("T:f", 1, "x");
        Assert.Equal(6.0, Convert.ToDouble(ret[0]));
        Assert.Equal("x", ret[1]);
        // The dot form passes no self, so 4 binds to a and 4 * 2 gives 8.
        Assert.Equal(8.0, Convert.ToDouble(LuaManager.Call("T.g", 4)[0]));
    }

    [Fact]
    public void Call_MissingTableOrFunction_OrADotAfterTheColon_IsLoggedAndGivesNull()
    {
        LuaManager.Init();
        // T2.a.b does exist, so the third Call below fails only because a dot follows the colon.
        LuaManager.m_Lua.DoString("T2 = { a = {} } function T2.a.b() return 1 end");
        Assert.Null(LuaManager.Call("Nope:f"));
        Assert.Null(LuaManager.Call("T2:missing"));
        Assert.Null(LuaManager.Call("T2:a.b"));
        // Each of the three failed calls logs exactly one error with this prefix.
        Assert.Equal(3, Host.Errors.FindAll(e => e.StartsWith("[LuaManager] Call ERR")).Count);
    }
}

public class GameLoopTests : EngineTest
{
    [Fact]
    public void Utilities_TimeScaleScreenshotAndGameState()
    {
        // 0.01 is half of 0.02, so the fixed step is expected to scale with the time scale.
        GameWorld.GameWorldTimeScale(0.5f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);

        string szShot = Path.Combine(m_szTempDir, "shot.png");
        GameWorld.CaptureScreenshot(szShot);
        // The file is expected only after frames have run, so the capture is checked two frames
        // later.
        Host.Step(2);
        Assert.True(File.Exists(szShot));

        Assert.True(GameWorld.ChanageGameState(GameState.none));
        Assert.Equal(GameState.none, GameWorld.eGameState);
        Assert.True(GameWorld.GetGCTotalMemory() > 0);
    }
}

public class DeferredTaskTests : EngineTest
{
    [Fact]
    public void Tasks_FinishOnCheckDelayOrNextActivate_TenACall_AThrowingCallbackIsLogged()
    {
        // The queue is static and is emptied first so that the counts below hold.
        AsyncBase.s_lstNormalTask.Clear();
        List<object> done = new List<object>();
        bool bReady = false;
        // This task waits on bReady, which stays false until the third Activate.
        AsyncBase.AddNormalTask("checked", 1, (o, p) => done.Add(o), (o, p) => bReady);
        // The sleep before the second Activate lets this task's delay pass.
        AsyncBase.AddNormalTask("delayed", 2, (o, p) => done.Add(o), 0);
        AsyncBase.AddNormalTask("throws", 3, (o, p) => { throw new InvalidOperationException("boom"); });
        // Twelve plain tasks bring the queue to fifteen, more than one Activate finishes.
        for (int i = 0; i < 12; i++)
        {
            AsyncBase.AddNormalTask("plain" + i, i, (o, p) => done.Add(o));
        }

        AsyncBase.Activate();
        // The exception from the callback is logged, and the Activate call still returns.
        Assert.Contains(Host.Errors, e => e.Contains("boom"));
        Assert.Equal(9, done.Count);                     // ten finished, one of them threw
        Assert.DoesNotContain("checked", done);

        // The pause lets the delayed task's time elapse, and this Activate finishes the plain
        // tasks left over from the first call.
        System.Threading.Thread.Sleep(5);
        AsyncBase.Activate();
        Assert.Contains("delayed", done);
        Assert.Contains("plain11", done);
        Assert.DoesNotContain("checked", done);

        // Once the condition is true, the checked task finishes and the queue drains.
        bReady = true;
        AsyncBase.Activate();
        Assert.Contains("checked", done);
        Assert.Empty(AsyncBase.s_lstNormalTask);
    }
}

public class DelayAndVersionTests : EngineTest
{
    [Fact]
    public void Delay_HidesItsObject_ShowsItAfterDelayTime_AndPlayDelayRestarts()
    {
        GameObject obj = new GameObject("Effect");
        Delay delay = obj.AddComponent<Delay>();
        // Ten frames are taken as 1/3 s, so 0.5 s falls between ten and twenty frames.
        delay.delayTime = 0.5f;
        Host.Step();
        Assert.False(obj.activeSelf);
        Assert.True(delay.enabled);

        Host.Step(10);                                  // 1/3 s
        // Without the restart, 2/3 s would have passed by the next check and the object would
        // show; with it, only 1/3 s has passed.
        delay.PlayDelay();
        Host.Step(10);                                  // 1/3 s since the restart
        Assert.False(obj.activeSelf);
        Host.Step(10);
        // 2/3 s after the restart exceeds 0.5 s, so the object shows and the component turns
        // itself off.
        Assert.True(obj.activeSelf);
        Assert.False(delay.enabled);
    }

    [Fact]
    public void VersionCtrl_AnswersTheFlagOfTheCoreVersion()
    {
        VersionCtrl ctrl = new GameObject("Ctrl").AddComponent<VersionCtrl>();
        ctrl.version_hk = true;
        // A core version equal to the language version makes CheckVersion false, while the value 2
        // makes it true.
        CoreDll.g_Version = (VERSION)CoreDll.GetLanguageVersion();
        Assert.False(ctrl.CheckVersion());
        CoreDll.g_Version = (VERSION)2;
        Assert.True(ctrl.CheckVersion());
        // g_Version is static, so it is set back for the tests after this one.
        CoreDll.g_Version = default(VERSION);
    }
}

public class DebugSettingsTests : EngineTest
{
    [Fact]
    public void DebugIni_SetsSwitchesAndUrlOverrides()
    {
        // Kept so that the static limit can be restored at the end.
        int nMaxLoading = ResCache.CacheAssetBundle.nMaxLoadingCount;
        FtDebug.m_szDebugPath = Path.Combine(m_szTempDir, "debug.ini");
        // The ini sets switches under Res and Sdk, a script path relative to persistentDataPath, a
        // loading limit and an update URL.
        File.WriteAllText(FtDebug.m_szDebugPath,
            "[Res]\nNotCopyRes=1\nScriptPath=scripts\nMaxLoadingCount=3\n[Url]\nUpdateUrl=http://127.0.0.1:1/res/\n[Sdk]\nSkip=1\n");
        FtDebug.CheckDebug();
        Assert.True(FtDebug.bDebug);
        Assert.True(FtDebug.bNotCopyRes);
        Assert.True(FtDebug.bSkipSdk);
        Assert.Equal("http://127.0.0.1:1/res/", FtDebug.szUpdateUrl);
        Assert.Equal(Application.persistentDataPath + "/scripts/", FtDebug.szScriptPath);
        Assert.Equal(3, ResCache.CacheAssetBundle.nMaxLoadingCount);
        // bNormalVar is expected only after one frame has run, not straight after CheckDebug.
        Host.Step();
        Assert.True(FtDebug.bNormalVar);

        FtDebug.bShowDebugInfo = false;
        FtDebug.SetDebugInfo("hidden");
        // With display off, SetDebugInfo leaves the text unchanged.
        Assert.NotEqual("hidden", FtDebug.szDebugInfo);
        FtDebug.bShowDebugInfo = true;
        // The expected Rect is (0, 10, 1024, 900) for the input x -5 and width 500.
        FtDebug.SetDebugInfo("shown", -5, 10, 500, 900);
        Assert.Equal("shown", FtDebug.szDebugInfo);
        Assert.Equal(new Rect(0, 10, 1024, 900), FtDebug.rect);
        FtDebug.bShowDebugInfo = false;
        FtDebug.bNotCopyRes = false;
        ResCache.CacheAssetBundle.nMaxLoadingCount = nMaxLoading;
        FtDebug.szScriptPath = string.Empty;
        FtDebug.szUpdateUrl = string.Empty;
        FtDebug.bNormalVar = false;                     // later tests load UI resources loose
    }
}
