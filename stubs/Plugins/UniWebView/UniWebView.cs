// Stand-in for the UniWebView 2 web-view plug-in component. Nothing is rendered: Load checks the url
// (a file:// url whose file exists, or an http(s):// url that answers with a success status) and
// raises OnLoadComplete on a later frame; a url whose scheme was added with AddUrlScheme raises
// OnReceivedMessage instead of loading. JavaScript is recorded but not run (no script engine), so
// EvaluatingJavaScript reports an empty result. The host or a test plays the page and the user with
// FeedNavigation (the page opens a url) and FeedBackButton (the user asks to close the view).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);

    public event ReceivedMessageDelegate OnReceivedMessage;
    public event LoadCompleteDelegate OnLoadComplete;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;

    static readonly HttpClient s_Http = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    public string url;

    readonly HashSet<string> m_Schemes = new HashSet<string>() { "uniwebview" };
    readonly List<string> m_History = new List<string>();
    readonly List<string> m_JavaScripts = new List<string>();
    readonly List<Action> m_Pending = new List<Action>();
    int m_nHistoryIndex = -1;
    Task<string> m_LoadTask;
    int m_nLoadFrame;

    public bool isShowing { get; private set; }
    public bool showSpinnerWhenLoading { get; private set; }
    public bool isLoading { get { return m_LoadTask != null; } }
    /// <summary>Scripts given to AddJavaScript and EvaluatingJavaScript, in order.</summary>
    public List<string> javaScripts { get { return m_JavaScripts; } }

    public void SetShowSpinnerWhenLoading(bool show) { showSpinnerWhenLoading = show; }

    public void Load()
    {
        Load(url, true);
    }

    public void Show() { isShowing = true; }

    public void Hide() { isShowing = false; }

    public void AddUrlScheme(string scheme) { m_Schemes.Add(scheme); }

    public void RemoveUrlScheme(string scheme) { m_Schemes.Remove(scheme); }

    public void AddJavaScript(string javaScript) { m_JavaScripts.Add(javaScript); }

    public void EvaluatingJavaScript(string javaScript)
    {
        m_JavaScripts.Add(javaScript);
        Later(delegate { if (OnEvalJavaScriptFinished != null) OnEvalJavaScriptFinished(this, string.Empty); });
    }

    public void GoBack()
    {
        if (m_nHistoryIndex > 0)
        {
            m_nHistoryIndex--;
            Load(m_History[m_nHistoryIndex], false);
        }
    }

    public void GoForward()
    {
        if (m_nHistoryIndex + 1 < m_History.Count)
        {
            m_nHistoryIndex++;
            Load(m_History[m_nHistoryIndex], false);
        }
    }

    /// <summary>The page opens a url: a message if its scheme was added, otherwise a new load.</summary>
    public void FeedNavigation(string newUrl)
    {
        if (IsMessageUrl(newUrl))
            Later(delegate { if (OnReceivedMessage != null) OnReceivedMessage(this, new UniWebViewMessage(newUrl)); });
        else
            Load(newUrl, true);
    }

    /// <summary>The user presses back: the view hides if the handlers agree (or there are none).</summary>
    public void FeedBackButton()
    {
        bool close = OnWebViewShouldClose == null || OnWebViewShouldClose(this);
        if (close)
            Hide();
    }

    bool IsMessageUrl(string s)
    {
        int i = s == null ? -1 : s.IndexOf("://", StringComparison.Ordinal);
        return i > 0 && m_Schemes.Contains(s.Substring(0, i));
    }

    void Load(string target, bool addToHistory)
    {
        url = target;
        if (IsMessageUrl(target))
        {
            FeedNavigation(target);
            return;
        }
        if (addToHistory)
        {
            m_History.RemoveRange(m_nHistoryIndex + 1, m_History.Count - m_nHistoryIndex - 1);
            m_History.Add(target);
            m_nHistoryIndex = m_History.Count - 1;
        }
        m_nLoadFrame = Time.frameCount;
        m_LoadTask = Check(target);
    }

    /// <summary>Gives null when the url can be loaded, else the error text.</summary>
    static Task<string> Check(string target)
    {
        if (string.IsNullOrEmpty(target))
            return Task.FromResult("empty url");
        if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            string path = new Uri(target).LocalPath;
            return Task.FromResult(File.Exists(path) ? null : "file not found: " + path);
        }
        if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return Fetch(target);
        return Task.FromResult("unsupported url: " + target);
    }

    static async Task<string> Fetch(string target)
    {
        try
        {
            using (HttpResponseMessage resp = await s_Http.GetAsync(target, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                return resp.IsSuccessStatusCode ? null : "HTTP " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    void Later(Action action) { m_Pending.Add(action); }

    void Update()
    {
        if (m_Pending.Count > 0)
        {
            Action[] now = m_Pending.ToArray();
            m_Pending.Clear();
            foreach (Action a in now)
                a();
        }
        if (m_LoadTask != null && m_LoadTask.IsCompleted && Time.frameCount > m_nLoadFrame)
        {
            string error = m_LoadTask.Result;
            m_LoadTask = null;
            if (OnLoadComplete != null)
                OnLoadComplete(this, error == null, error ?? string.Empty);
        }
    }
}

/// <summary>A message url opened by the page, "scheme://path?key=value&amp;key2=value2".</summary>
public struct UniWebViewMessage
{
    public readonly string rawMessage;
    public readonly string scheme;
    public readonly string path;
    public readonly Dictionary<string, string> args;

    public UniWebViewMessage(string raw)
    {
        rawMessage = raw;
        args = new Dictionary<string, string>();
        int i = raw.IndexOf("://", StringComparison.Ordinal);
        scheme = i < 0 ? string.Empty : raw.Substring(0, i);
        string rest = i < 0 ? raw : raw.Substring(i + 3);
        int q = rest.IndexOf('?');
        path = Uri.UnescapeDataString(q < 0 ? rest : rest.Substring(0, q));
        if (q < 0)
            return;
        foreach (string pair in rest.Substring(q + 1).Split('&'))
        {
            if (pair.Length == 0)
                continue;
            int e = pair.IndexOf('=');
            string key = Uri.UnescapeDataString(e < 0 ? pair : pair.Substring(0, e));
            args[key] = e < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(e + 1));
        }
    }
}

public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public enum UniWebViewOrientation
{
    Portrait,
    LandScape
}

public static class UniWebViewHelper
{
    public static int screenHeight { get { return Screen.height; } }
}
