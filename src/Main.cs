/*
 * The start-up MonoBehaviour on "MainObj", which Launcher activates after the splash. It brings up
 * the SDK, the debug settings and the start-up strings, runs the updater on the Loading screen until
 * it is done, then starts Lua, the native core, the resources and every manager, and from then on
 * forwards each frame and lifecycle message to GameWorld.
 */
using System.Collections;
using UnityEngine;
using CoreInterface;
using AsyncBaseNP;

public class Main : MonoBehaviour
{
    /// <summary>Set while the application quits; callbacks and OnDestroy clean-up check it.</summary>
    public static bool m_bQuit = false;

    /// <summary>Set once the start-up has finished (memory collection waits for it).</summary>
    public static bool m_bInit = false;

    /// <summary>Measured render frames per second; starts at the 30 frames the game aims for.</summary>
    public static int m_nRenderFPS = 30;

    /// <summary>Time of the last rendered frame, in milliseconds.</summary>
    public static int m_nPerFrameTime = 0;

    /// <summary>Free text shown in the debug info.</summary>
    public static string m_szInfo = string.Empty;

    /// <summary>Resource text shown in the debug info.</summary>
    public static string m_szResInfo = string.Empty;

    // Set in the start scene.
    public GameObject m_UiRoot = null;
    public Loading m_Loading = null;

    private int m_nFrames = 0;
    private float m_fFpsTime = 0f;

    void Awake()
    {
        GameWorld.s_MainGameObj = gameObject;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(m_UiRoot);
        gameObject.AddComponent<MSDKMessage>();
    }

    IEnumerator Start()
    {
        Debug.Log("[Main] Start: debug settings and tips");
        FtDebug.CheckDebug();
        yield return StartCoroutine(Tips.Init());
        yield return StartCoroutine(SdkInterface.ReadOuterChannelInfo());

        Debug.Log("[Main] Update");
        Updater.Update(m_Loading);
        while (!Updater.bIsDone)
        {
            yield return null;
        }
        m_Loading.SetVersion(Updater.s_nGameVesion);

        Debug.Log("[Main] Lua and core");
        LuaManager.Init();
        GameWorld.m_szUserPath = Application.persistentDataPath;
        CoreDll.LogOpenExt(GameWorld.m_szUserPath, false);
        CoreDll.CoreInit(LuaManager.m_Lua.L, GameWorld.m_szUserPath, SdkInterface.IsXgSdk(), SdkInterface.GetChannelId());
        CoreDll.g_Version = (VERSION)CoreDll.GetLanguageVersion();

        Debug.Log("[Main] Resources");
        yield return StartCoroutine(ResourceLoader.Init());

        Debug.Log("[Main] Managers");
        GameWorld.Init(m_UiRoot);
        UiManager.Init(m_UiRoot);
        SceneMgr.Init();
        RepresentMgr.Init();
        ItemObjMgr.Init();
        PreloadResource.Init();
        AvatarHeadMgr.Init();
        AvatarHeadInfoMgr.Init();
        FrameInterpolation.Init(GameWorld.m_nGameFPS);
        KGSpeechCallBack.CreateSDKManager();
        ChatRoomMgr.Init();
        gameObject.AddComponent<EasyJoystick>();
        gameObject.AddComponent<TouchMgr>();
        m_bInit = true;
        Debug.Log("[Main] Started");
    }

    void Update()
    {
        m_nPerFrameTime = (int)(Time.unscaledDeltaTime * 1000);
        m_nFrames++;
        m_fFpsTime += Time.unscaledDeltaTime;
        if (m_fFpsTime >= 1f)
        {
            m_nRenderFPS = (int)(m_nFrames / m_fFpsTime);
            m_nFrames = 0;
            m_fFpsTime = 0f;
        }
        if (m_bInit)
        {
            GameWorld.Update();
        }
        AsyncBase.Activate();
    }

    void LateUpdate()
    {
        if (m_bInit)
        {
            GameWorld.LateUpdate();
        }
    }

    void OnGUI()
    {
        FtDebug.OnGUI();
    }

    void OnDestroy()
    {
        m_bQuit = true;
        if (m_bInit)
        {
            GameWorld.OnDestroy();
        }
    }

    void OnApplicationPause(bool bPause)
    {
        if (m_bInit)
        {
            GameWorld.OnApplicationPause(bPause);
        }
    }

    void OnApplicationFocus(bool bFocus)
    {
        if (m_bInit)
        {
            GameWorld.OnApplicationFocus(bFocus);
        }
    }

    void OnLevelWasLoaded(int nLevel)
    {
        if (m_bInit)
        {
            GameWorld.OnLevelWasLoaded();
        }
    }
}
