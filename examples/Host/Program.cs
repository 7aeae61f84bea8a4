/*
 * Does the engine's part of the start and no more: sets the stand-in's screen, creates what the start
 * scene holds (the splash, the inactive MainObj with Main and its __TmpCamera, the UI root on the UI
 * layer with its orthographic camera and the children UiManager looks up, the Loading screen's
 * widgets, Wwise's global object), then steps frames until Application.Quit or the frame count given
 * on the command line (default 300), with the log printed as it goes.
 */
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int nFrames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Screen.SetResolution(1280, 720, true);
        GameObject splash = BuildStartScene();
        GameObject mainObj = s_MainObj;

        bool bHandedOver = false;
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < nFrames && !Host.QuitRequested; i++)
        {
            // Frames run at the engine's frame rate in real time.
            int nWait = (int)((i + 1) * Host.frameTime * 1000 - clock.ElapsedMilliseconds);
            if (nWait > 0)
            {
                System.Threading.Thread.Sleep(nWait);
            }
            Host.Step();
            if (!bHandedOver && mainObj.activeSelf)
            {
                bHandedOver = true;
                Debug.Log("[Host] frame " + Time.frameCount + ": splash handed over to MainObj (splash destroyed: " + (splash == null) + ")");
            }
        }
        Debug.Log("[Host] stopped after " + Time.frameCount + " frames" + (Host.QuitRequested ? " (Application.Quit)" : "")
            + ", Main.m_bInit = " + global::Main.m_bInit + ", logic frames = " + GameWorld.m_nLogicFrame);
        return 0;
    }

    /// <summary>The start scene's MainObj, inactive until the splash hands over.</summary>
    public static GameObject s_MainObj;

    /// <summary>Creates the start scene's objects and returns the splash object.</summary>
    public static GameObject BuildStartScene()
    {
        GameObject uiRoot = new GameObject("UIRoot");
        uiRoot.layer = LayerMask.NameToLayer("UI");
        uiRoot.AddComponent<UIRoot>();
        GameObject uiCamera = Child(uiRoot, "Camera");
        Camera camera = uiCamera.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 1f;
        camera.nearClipPlane = -10f;
        camera.farClipPlane = 10f;
        camera.cullingMask = 1 << uiRoot.layer;
        uiCamera.AddComponent<UICamera>();
        GameObject blackBg = Child(uiRoot, "BlackBg");
        blackBg.AddComponent<UIPanel>();
        Child(blackBg, "BackTexture").AddComponent<UITexture>();
        Child(uiRoot, "GuideBlackBg").AddComponent<UIPanel>();
        Child(uiRoot, "ForbiddenOperation").AddComponent<UIPanel>();
        Child(uiRoot, "AutoHideUiView");
        Child(uiRoot, "UiView");

        GameObject loadingObj = Child(uiRoot, "Loading");
        Loading loading = loadingObj.AddComponent<Loading>();
        loading.m_Loading = Child(loadingObj, "Loading").transform;
        loading.m_Percent = Child(loading.m_Loading.gameObject, "Percent").AddComponent<UIProgressBar>();
        loading.loadingTips = Child(loading.m_Loading.gameObject, "Tips").AddComponent<UILabel>();
        loading.version = Child(loadingObj, "Version").AddComponent<UILabel>();
        loading.m_Update = Child(loadingObj, "Update").transform;
        loading.m_UpdateInfo = Child(loading.m_Update.gameObject, "Info").AddComponent<UILabel>();
        loading.m_UpdateProgress = Child(loading.m_Update.gameObject, "Progress").AddComponent<UIProgressBar>();
        loading.m_MsgBox = Child(loadingObj, "MsgBox").transform;
        loading.m_MsgInfo = Child(loading.m_MsgBox.gameObject, "Info").AddComponent<UILabel>();
        loading.m_BtnOK = Child(loading.m_MsgBox.gameObject, "BtnOK").transform;
        loading.m_BtnOkInfo = Child(loading.m_BtnOK.gameObject, "Label").AddComponent<UILabel>();
        loading.m_BtnCanel = Child(loading.m_MsgBox.gameObject, "BtnCancel").transform;
        loading.m_BtnCanelInfo = Child(loading.m_BtnCanel.gameObject, "Label").AddComponent<UILabel>();

        // Wwise's initializer keeps its global object across scene loads.
        GameObject wwiseGlobal = new GameObject("WwiseGlobal");
        wwiseGlobal.AddComponent<AkAudioListener>();
        Object.DontDestroyOnLoad(wwiseGlobal);

        GameObject mainObj = new GameObject("MainObj");
        mainObj.SetActive(false);
        Child(mainObj, "__TmpCamera").AddComponent<Camera>();
        global::Main main = mainObj.AddComponent<global::Main>();
        main.m_UiRoot = uiRoot;
        main.m_Loading = loading;
        s_MainObj = mainObj;

        GameObject splash = new GameObject("Splash");
        Launcher launcher = splash.AddComponent<Launcher>();
        launcher.mTexture = Child(splash, "Texture").AddComponent<UITexture>();
        launcher.MainObj = mainObj;
        launcher.StartTime = 30;
        launcher.ShowTime = 60;
        launcher.EndTime = 30;
        return splash;
    }

    private static GameObject Child(GameObject parent, string szName)
    {
        GameObject obj = new GameObject(szName);
        obj.layer = parent.layer;
        obj.transform.SetParent(parent.transform, false);
        return obj;
    }
}
