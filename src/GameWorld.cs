/*
 * Central static hub for the game loop and lifecycle events. Init registers the logic-frame
 * Activity callback and a tick-count callback with the native core. Each Update stamps
 * m_nLogicTickTime before running the core, scene and UI, so every user in that frame reads one
 * tick value. LateUpdate moves the camera after all of this.
 */
using AppDelegate;
using UnityEngine;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using LuaInterface;

public static class GameWorld
{
    public static long m_nLogicFrame = 0;                 //游戏逻辑帧
    public static long m_nLogicTickTime = 0;          //游戏当前逻辑帧的TICK时间
    public static int m_nGameFPS = 15;                  //游戏FPS

    public static GameState eGameState;
    /// <summary>
    /// Keeps the registered delegates referenced for as long as the native core may call them.
    /// </summary>
    private static List<System.Object> m_RegDelegate = null;   //需要添加保护的回调函数
    public static String m_szUserPath = String.Empty;
    public static GameObject s_MainGameObj = null;
    public static void Init(GameObject UiRoot)
    {
        m_RegDelegate = new List<System.Object>();
        CoreInterface.CoreDll.DelegateRegActivity pDelActivity = new CoreInterface.CoreDll.DelegateRegActivity(Activity);
        CoreInterface.CoreDll.RegActivity(pDelActivity);
        m_RegDelegate.Add(pDelActivity);

        CoreInterface.CoreDll.DelegateRegGetTickCount pDelGetTickCount = new CoreInterface.CoreDll.DelegateRegGetTickCount(GetTickCount);
        CoreInterface.CoreDll.RegGetTickCount(pDelGetTickCount);
        m_RegDelegate.Add(pDelGetTickCount);
        SoundManager.Init();
    }

    public static void Start()
    {
    }

    public static void Update()
    {
        // Stamped before CoreRun. KGSpeechCallBack measures its result timeout against this value.
        m_nLogicTickTime = ToolFunction.GetTickCount();
        // Logic-frame work reaches managed code through the Activity callback registered in Init.
        CoreInterface.CoreDll.CoreRun();
        SceneMgr.Activate();
        UiManager.Activate();
        UiAnimationMgr.Update();
        // Shift+F12 opens the Commander window through Lua.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown(KeyCode.F12))
            {
                LuaManager.Call("Ui:SwitchWindow", "Commander");
            }
        }
    }

    public static void LateUpdate()
    {
        CameraMgr.Activate();
    }
    //####################################################################
    //						Main Logic	逻辑帧:15FPS
    //####################################################################
    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.DelegateRegActivity))]
    public static void Activity()
    {
        // Counts Activity calls, that is logic frames since start.
        m_nLogicFrame++;
        FrameInterpolation.UpdateFrameInterval();
        RepresentMgr.Activity();
        PreloadResource.Activity();
    }

    [MonoPInvokeCallback(typeof(CoreInterface.CoreDll.DelegateRegGetTickCount))]
    public static long GetTickCount()
    {
        return ToolFunction.GetTickCount();
    }

    public static void OnDestroy()
    {
        // Voice is stopped before the core and Lua are shut down.
        UiManager.StopVoice();
        CoreInterface.CoreDll.CoreExit();
        LuaManager.Exit();
        SoundManager.Clear();
    }

    public static void OnLevelWasLoaded()
    {      
        SceneMgr.OnLevelWasLoaded();
    }

    public static void OnApplicationPause(bool pauseStatus)
    {
        // Stops voice before passing the pause state to the core.
        UiManager.StopVoice();
        CoreInterface.CoreDll.OnApplicationPause(pauseStatus);        
    }

    public static void OnApplicationFocus(bool focusStatus)
    {   
        if (focusStatus == true)
        {
            TouchMgr.TryConnectGamesir();
        }
    }

    public static bool ChanageGameState(GameState eState)
    {
        eGameState = eState;
        return true;
    }

    /* Set Time.timeScale Time.fixedDeltaTime
         float fScale     game speed, canot be zero.
     */
    public static void GameWorldTimeScale(float fScale)
    {
        Time.timeScale = fScale;
        // The 0.02 physics step is scaled with game speed. For example, fScale 0.5 gives 0.01.
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
    }

    public static void CaptureScreenshot(string szPathFile)
    {
        Application.CaptureScreenshot(szPathFile);
    }
   
    public static long GetGCTotalMemory()
    {
        return System.GC.GetTotalMemory(false);
    }

    public static void CollectCGMemory(int nGeneration, int nMode)
    {
        // nMode is cast straight to GCCollectionMode: 0 is Default, 1 is Forced, 2 is Optimized.
        System.GC.Collect(nGeneration, (System.GCCollectionMode)nMode);
    }
}
