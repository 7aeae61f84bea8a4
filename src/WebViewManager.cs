/*
 * Wraps a single UniWebView page for the Lua scripting layer and fetches raw web data for Lua.
 * LoadUrl creates a persistent host object once, adds the view component, and stores the caller's
 * tag; that tag is then passed as the first argument to every Lua callback until Close clears it.
 * Close hides the component and destroys it, but keeps the host object so that a later LoadUrl can
 * add a fresh component. Only one HTTP fetch runs at a time, and szHttpRequest guards it.
 */
using System.Collections;
using System.Collections.Generic;
using CoreInterface;
using UnityEngine;

public static class WebViewManager
{
    /// <summary>
    /// Created once on the first LoadUrl and kept across scene loads; only its UniWebView component
    /// comes and goes.
    /// </summary>
    public static GameObject s_WebViewObj;

    /// <summary>
    /// An empty value means no page is open, so Close returns false without doing anything.
    /// </summary>
    public static string s_szClass = string.Empty;
	
	/// <summary>
	/// Holds the caller's tag while a fetch is pending; it is empty when idle.
	/// </summary>
	public static string szHttpRequest = string.Empty;

    /// <summary>
    /// 加载URL
    /// </summary>
    public static bool LoadUrl(string szClass, string szUrl, int nTop = 0, int nLeft = 0, int nBottom = 0, int nRight = 0)
    {
        if (null == GameWorld.s_MainGameObj || null == GameWorld.s_MainGameObj.transform)
        {
            CoreDll.Log(CLogType.eLogError, "WebViewManager MainGameObj IS Null");
            return false;
        }

        if (null == s_WebViewObj)
        {
            s_WebViewObj = new GameObject();
            // The host is placed beside the main game object, under the same parent.
            s_WebViewObj.transform.parent = GameWorld.s_MainGameObj.transform.parent;
            s_WebViewObj.transform.localPosition = new Vector3();
            s_WebViewObj.name = "WebView";
            GameObject.DontDestroyOnLoad(s_WebViewObj);
        }

        UniWebView tWeb = s_WebViewObj.GetComponent<UniWebView>();

        // Handlers are hooked only when the component is new, so loading again over an open view
        // changes the URL without doubling the subscriptions.
        if (null == tWeb)
        {
            tWeb = s_WebViewObj.AddComponent<UniWebView>();
            tWeb.OnReceivedMessage += OnReceivedMessage;
            tWeb.OnLoadComplete += OnLoadComplete;
            tWeb.OnWebViewShouldClose += OnWebViewShouldClose;
            tWeb.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;
        }

        // This is overwritten on every load, so later callbacks from an earlier page report the
        // new tag.
        s_szClass = szClass;

        tWeb.insets = new UniWebViewEdgeInsets(nTop, nLeft, nBottom, nRight);
        tWeb.url = szUrl;

        tWeb.SetShowSpinnerWhenLoading(false);
        
        // The view stays hidden until OnLoadComplete shows it after a successful load.
        tWeb.Load();

        return true;
    }

    public static bool Close()
    {
        if (null == s_WebViewObj)
        {
            CoreDll.Log(CLogType.eLogError, "WebViewManager CloseUrl s_WebViewObj IS Null");
            return false;
        }

        if (null == s_szClass || s_szClass == string.Empty)
            return false;

        UniWebView tWeb = s_WebViewObj.GetComponent<UniWebView>();

        if (null == tWeb)
        {
            return true;
        }

        // The handlers are removed before the component is destroyed; the host object stays for
        // the next LoadUrl.
        tWeb.Hide();

        tWeb.OnReceivedMessage -= OnReceivedMessage;
        tWeb.OnLoadComplete -= OnLoadComplete;
        tWeb.OnWebViewShouldClose -= OnWebViewShouldClose;
        tWeb.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
        s_szClass = string.Empty;

        GameObject.Destroy(tWeb);

        return true;
    }

    /// <summary>
    /// Returns null before the first load or after Close, so each wrapper below does nothing then.
    /// </summary>
    public static UniWebView GetUniWebView()
    {
        if (null == s_WebViewObj)
            return null;

        return s_WebViewObj.GetComponent<UniWebView>();
    }

    /// <summary>
    /// URL协议
    /// </summary>
    public static void AddUrlScheme(string szUrlScheme)
    {
        UniWebView tWeb = GetUniWebView();
        if (null == tWeb)
            return;

        tWeb.AddUrlScheme(szUrlScheme);
    }

    public static void RemoveUrlScheme(string szUrlScheme)
    {
        UniWebView tWeb = GetUniWebView();
        if (null == tWeb)
            return;

        tWeb.RemoveUrlScheme(szUrlScheme);
    }

    public static void EvaluatingJavaScript(string szJavaScript)
    {
        UniWebView tWeb = GetUniWebView();
        if (null == tWeb)
            return;

        tWeb.EvaluatingJavaScript(szJavaScript);
    }

    public static void AddJavaScript(string szJavaScript)
    {
        UniWebView tWeb = GetUniWebView();
        if (null == tWeb)
            return;

        tWeb.AddJavaScript(szJavaScript);
    }

    public static void GoBack()
    {
        UniWebView tWeb = GetUniWebView();
        if (null == tWeb)
            return;

        tWeb.GoBack();
    }

    public static void GoForward()
    {
        UniWebView tWeb = GetUniWebView();
        if (null == tWeb)
            return;

        tWeb.GoForward();
    }

    private static void OnLoadComplete(UniWebView webView, bool bSuccess, string szErrorMessage)
    {
        if (null == webView)
            return;

        // On failure the view stays hidden but is not removed; the error is logged and Lua is
        // still told.
        if (bSuccess)
        {
            webView.Show();
        }
        else
        {
            CoreDll.Log(CLogType.eLogError, "Something wrong in webview loading: " + szErrorMessage);
        }

        LuaManager.Call("WebView:OnLoadComplete", s_szClass, bSuccess, szErrorMessage);
    }

    private static void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {
        if (null == webView)
            return;

        LuaManager.Call("WebView:OnReceivedMessage", s_szClass, message.rawMessage);
    }

    private static void OnEvalJavaScriptFinished(UniWebView webView, string szResult)
    {
        if (null == webView)
            return;

        LuaManager.Call("WebView:OnEvalJavaScriptFinished", s_szClass, szResult);
    }

    private static bool OnWebViewShouldClose(UniWebView webView)
    {
        if (null == webView)
            return true;

        LuaManager.Call("WebView:OnWebViewShouldClose", s_szClass);

        // True is returned in every case, after Lua has been notified.
        return true;
    }

    private static UniWebViewEdgeInsets InsetsForScreenOrientation(UniWebView webView, UniWebViewOrientation orientation)
    {
        int topMargin = (int)(UniWebViewHelper.screenHeight * 0.5f);

        if (orientation == UniWebViewOrientation.Portrait)
        {
            return new UniWebViewEdgeInsets(5, 5, topMargin, 5);
        }
        else
        {
            return new UniWebViewEdgeInsets(5, 5, topMargin, 5);
        }
    }
	
	static IEnumerator WWWHttpRequestData(string szUrl)
	{
		WWW www = new WWW(szUrl);
		// Resumes once the download finishes or fails.
		yield return www;
		
		LuaManager.Call("WebView:OnHttpRequestData", szHttpRequest, www.text, www.error);
		
		www.Dispose();
		// Clearing the tag here allows the next HttpRequestData call to start.
		szHttpRequest = string.Empty;
	}
	
	public static void HttpRequestData(string szClass, string szUrl)
	{
		// A request made while another is pending is dropped without notice; nothing is queued.
		if (szHttpRequest != string.Empty && szHttpRequest != null)
			return;
		
		szHttpRequest = szClass;
		
		// Started through CoroutineManager because this static class cannot run coroutines itself.
		CoroutineManager.FTStartCoroutine(WWWHttpRequestData(szUrl));
	}
}
