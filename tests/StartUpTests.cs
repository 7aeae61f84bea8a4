/*
 * Runs the whole start-up in one test: the start scene meets an update server that is down, shows
 * the retry box, and then updates once the local server is up. It then checks the version data,
 * the 15-a-second logic loop, a key combination handled in Lua, pad focus, a map load, frames
 * while paused and the shutdown when the main object is destroyed. Every step works on the state
 * left by the one before, so the order of the steps matters.
 */
using System;
using System.IO;
using CoreInterface;
using UnityEngine;
using Xunit;

public class StartUpTests : EngineTest
{
    /// <summary>
    /// Asks ClientScene to load a map in the way the core does; the test expects 1 back.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ClientScene")] static extern int StubRaiseSubWorld(int nType, string sz1, string sz2, string sz3, int nParam);

    /// <summary>
    /// Walks up from the build folder to the first ancestor that holds stubs/UpdateServer/www; if
    /// none does, dir becomes null at the root and the loop throws.
    /// </summary>
    private static string UpdateServerFiles()
    {
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "UpdateServer", "www")))
        {
            dir = dir.Parent;
        }
        return Path.Combine(dir.FullName, "stubs", "UpdateServer", "www");
    }

    private static void Click(Transform button)
    {
        // DontRequireReceiver keeps SendMessage quiet when nothing handles OnClick.
        button.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    [Fact]
    public void Start_RetriesWhileTheServerIsDown_ThenUpdatesAndRunsTheGameLoop()
    {
        string szPersistent = Application.persistentDataPath;
        // Starts with an empty persistent folder, so the update finds no files left from an
        // earlier run.
        if (Directory.Exists(szPersistent))
        {
            Directory.Delete(szPersistent, true);
        }
        Directory.CreateDirectory(szPersistent);
        // The server is created but not yet started, so the first attempt fails; debug.ini points
        // every URL at it.
        TestHttp server = new TestHttp(UpdateServerFiles());
        string szUrl = server.Url;
        FtDebug.m_szDebugPath = Path.Combine(szPersistent, "debug.ini");
        File.WriteAllText(FtDebug.m_szDebugPath, "[Url]\nRemoteUpdateUrl=" + szUrl + "\nUpdateUrl=" + szUrl + "res/\nPackUrl=" + szUrl + "pack/\nNoticeUrl=" + szUrl + "notice.txt\n");

        Program.BuildStartScene();
        Loading loading = Program.s_MainObj.GetComponent<global::Main>().m_Loading;
        Host.Step();
        // The message box shows once the failed attempt gives up, with the error text and retry
        // and exit buttons.
        StepUntil(() => loading.m_MsgBox.gameObject.activeSelf, 600);
        Assert.Equal(Tips.GetTips(Tips.TIP_NETWORK_ERROR), loading.m_MsgInfo.text);
        Assert.Equal(Tips.GetTips(Tips.TIP_RETRY), loading.m_BtnOkInfo.text);
        Assert.Equal(Tips.GetTips(Tips.TIP_EXIT), loading.m_BtnCanelInfo.text);
        Assert.False(global::Main.m_bInit);

        // The server runs only while the retry is clicked and the game finishes its update.
        using (server.Start())
        {
            Click(loading.m_BtnOK);
            StepUntil(() => global::Main.m_bInit, 3000);
        }
        // These version values come from the server's files.
        Assert.Equal(100002, Updater.s_nGameVesion);
        Assert.Equal("v1.1.2", loading.version.text);
        Assert.Same(Program.s_MainObj, GameWorld.s_MainGameObj);
        Assert.Equal((VERSION)CoreDll.GetLanguageVersion(), CoreDll.g_Version);
        object[] info = FtDebug.GetDebugInfo();
        Assert.StartsWith(RepresentMgr.m_NpcRepMap.Count + ",CPU:", (string)info[0]);
        Assert.Equal("100002 / " + Updater.s_nServerVersion, info[6]);

        // The game loop: logic frames follow the tick count, 15 a second.
        Host.Step();
        long nFrame = GameWorld.m_nLogicFrame;
        long nTick = ToolFunction.GetTickCount();
        // About one second of wall clock, stepping every 5 ms or so; at 15 logic frames a second
        // this gives 15, with a tolerance of 2.
        while (ToolFunction.GetTickCount() - nTick < 1000)
        {
            Host.Step();
            System.Threading.Thread.Sleep(5);
        }
        Assert.InRange(GameWorld.m_nLogicFrame - nFrame, 13, 17);
        Assert.Empty(Host.Log.FindAll(l => l.Contains("Exception")));

        // Shift+F12 opens the Commander window through Lua.
        LuaManager.m_Lua.DoString("Ui = Ui or {} function Ui:SwitchWindow(name) switched = name end");
        Input.SetKey(KeyCode.LeftShift, true);
        Input.SetKey(KeyCode.F12, true);
        Host.Step();
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetKey(KeyCode.F12, false);
        Assert.Equal("Commander", LuaManager.m_Lua["switched"]);

        // Focus tries the pad (which the game's Lua turns on); a loaded level reaches the scene manager.
        TouchMgr.InitGamesirStick();
        Gamesir.GamesirInput.Instance().padInRange = true;
        // The pad state is not 3 before the focus and is expected to be 3 after Host.Focus(true).
        Assert.NotEqual(3, Gamesir.GamesirInput.Instance().GetGameSirState());
        Host.Focus(true);
        Assert.Equal(3, Gamesir.GamesirInput.Instance().GetGameSirState());
        // The core loads a map: the UI root (windows, heads, drag icon) and Wwise's object outlive it.
        GameObject uiRoot = Program.s_MainObj.GetComponent<global::Main>().m_UiRoot;
        // Loading the Town map must leave the UI root, the head panel, the temporary camera and
        // the UI sound object in place.
        Assert.Equal(1, StubRaiseSubWorld(1, "Town", "SceneCamera", "Town", 5));
        StepUntil(() => !SceneMgr.s_bOnLoadingScene);
        Assert.Contains("[SceneMgr] OnLevelWasLoaded: Town", Host.Log);
        Assert.True(uiRoot != null && UiManager.m_HeadUiPanel != null && CameraMgr.s_TmpCamera != null);
        SoundManager.PlayUISound(1);
        StepUntil(() => AkSoundEngine.IsPlaying("Play_UI_Click", SoundManager.m_WwiseUI), 10);

        // A paused application runs no logic frames (the game's Lua starts the voice plug-in first).
        UiManager.InitKGSpeach("app", "Setting/NoKeyWords.tab", false, 1);
        Host.Pause(true);
        nFrame = GameWorld.m_nLogicFrame;
        Host.Step(3);
        // Without the pause, 200 ms would be worth about three logic frames, so an unchanged frame
        // count shows that none ran.
        System.Threading.Thread.Sleep(200);
        Host.Step();
        Assert.Equal(nFrame, GameWorld.m_nLogicFrame);
        Host.Pause(false);

        // Destroying the main object shuts the core and Lua down.
        UnityEngine.Object.Destroy(Program.s_MainObj);
        Host.Step();
        Assert.True(global::Main.m_bQuit);
        Assert.Null(LuaManager.m_Lua);
    }
}
