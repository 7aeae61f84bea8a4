// Stand-in for the XGSDK platform SDK (sign-in, billing, role reports, sharing) and its callback
// wrapper object. This build has no platform account or store: sign-in never succeeds (login and
// switchAccount answer onLoginFail), every payment is answered as unpaid (onPayFail), gift codes,
// generic calls and shares fail, and exit has no channel exit dialog (onNoChannelExiter). init
// answers onInitSuccess. Answers are queued and delivered to the callback set with setCallback on
// the main thread, once a frame, by the XGSDKCallbackWrapper object (or by DispatchCallbacks).
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class XGSDK2
{
    public const string LOCAL_CHANNEL_ID = "local";
    public const int RESULT_OK = 0;
    public const int RESULT_UNAVAILABLE = -1;

    /// <summary>The methods isMethodSupport answers true for.</summary>
    public static readonly HashSet<string> supportedMethods = new HashSet<string>()
    {
        "init", "login", "logout", "switchAccount", "pay", "exit", "onEnterGame", "onRoleLevelup", "onCreateRole"
    };

    static XGSDK2 s_Instance;

    public static XGSDK2 instance
    {
        get
        {
            if (s_Instance == null)
                s_Instance = new XGSDK2();
            return s_Instance;
        }
    }

    readonly List<Action<XGSDKCallback>> m_Pending = new List<Action<XGSDKCallback>>();
    XGSDKCallback m_Callback;

    public XGSDKCallback callback { get { return m_Callback; } }
    public bool released { get; private set; }
    /// <summary>The last role report ("enterGame", "roleLevelup" or "createRole") and its role.</summary>
    public string lastRoleReport { get; private set; }
    public XGSDKEntity.RoleInfo lastRoleInfo { get; private set; }

    // The platform SDK starts with the app: the callback set here gets its init answer.
    public void setCallback(XGSDKCallback cb) { m_Callback = cb; init(); }

    public void init()
    {
        released = false;
        Answer(cb => cb.onInitSuccess(RESULT_OK, "init finished", LOCAL_CHANNEL_ID));
    }

    public void releaseResource(string customParams)
    {
        released = true;
        m_Pending.Clear();
    }

    public string getChannelId() { return LOCAL_CHANNEL_ID; }

    public bool isMethodSupport(string methodName) { return supportedMethods.Contains(methodName); }

    public void login(string customParams)
    {
        Answer(cb => cb.onLoginFail(RESULT_UNAVAILABLE, "no platform account service in this build", LOCAL_CHANNEL_ID));
    }

    public void switchAccount(string customParams)
    {
        login(customParams);
    }

    public void logout(string customParams)
    {
        Answer(cb => cb.onLogoutFinish(RESULT_OK, "not signed in"));
    }

    public void openUserCenter(string customParams) { }

    public void exit(string customParams)
    {
        Answer(cb => cb.onNoChannelExiter(customParams ?? string.Empty));
    }

    public void pay(XGSDKEntity.PayInfo payInfo)
    {
        string result = Result("no payment service in this build: not paid", "gameTradeNo", payInfo.GameTradeNo);
        Answer(cb => cb.onPayFail(result));
    }

    public void onEnterGame(XGSDKEntity.RoleInfo role) { Report("enterGame", role); }

    public void onRoleLevelup(XGSDKEntity.RoleInfo role) { Report("roleLevelup", role); }

    public void onCreateRole(XGSDKEntity.RoleInfo role) { Report("createRole", role); }

    public void exchangeGiftCode(string uid, string roleId, string zoneId, string serverId, string cdkey)
    {
        string result = Result("no gift code service in this build", "cdkey", cdkey);
        Answer(cb => cb.onExchangeGiftCodeFinish(result));
    }

    public void callXGMethod(string methodName, string param, string customInfo)
    {
        string result = Result("method not supported: " + methodName, "customInfo", customInfo);
        Answer(cb => cb.onXGGenericCallBack(result));
    }

    public void xgShareViaChannel(XGSDKEntity.ShareInfo shareInfo)
    {
        string result = Result("no share service in this build", "shareChannel", shareInfo.ShareChannel);
        Answer(cb => cb.onShareFail(result));
    }

    /// <summary>Delivers the queued answers to the callback (none while no callback is set); returns how many.</summary>
    public int DispatchCallbacks()
    {
        if (m_Callback == null || m_Pending.Count == 0)
            return 0;
        Action<XGSDKCallback>[] now = m_Pending.ToArray();
        m_Pending.Clear();
        foreach (Action<XGSDKCallback> a in now)
            a(m_Callback);
        return now.Length;
    }

    void Answer(Action<XGSDKCallback> answer)
    {
        if (!released)
            m_Pending.Add(answer);
    }

    void Report(string kind, XGSDKEntity.RoleInfo role)
    {
        lastRoleReport = kind;
        lastRoleInfo = role;
    }

    static string Result(string msg, string key, string value)
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d["code"] = RESULT_UNAVAILABLE;
        d["msg"] = msg;
        d[key] = value ?? string.Empty;
        return JsonSerializer.Serialize(d);
    }
}

public class XGSDKCallbackWrapper : MonoBehaviour
{
    static XGSDKCallbackWrapper s_Manager;

    /// <summary>Creates the object that delivers the SDK's answers each frame (once).</summary>
    public static void CreateSDKManager()
    {
        if (s_Manager != null)
            return;
        GameObject go = new GameObject("XGSDKCallbackWrapper");
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_Manager = go.AddComponent<XGSDKCallbackWrapper>();
    }

    void Update()
    {
        XGSDK2.instance.DispatchCallbacks();
    }
}
