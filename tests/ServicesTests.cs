// Web view, HTTP fetch for Lua, voice to text and voice messages, voice chat rooms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using CoreInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test sets up only the Lua callbacks it needs with StartLua, drives the engine with Host
/// steps or direct plug-in messages, and then compares the ordered lines in Got or the native log
/// with what the services should have reported.
/// </summary>
public class ServicesTests : EngineTest
{
    /// <summary>
    /// Sets the bytes KGAudio returns as the encoded recording; the voice tests set them before a
    /// recording ends and then compare the saved .voice file with them, and null with size 0 makes
    /// a recording end with no data.
    /// </summary>
    [DllImport("KGAudio")] static extern void StubSetEncodeData(byte[] data, int size);
    /// <summary>
    /// Counts playbacks handed to KGAudio; the playback test reads it before and after PlayVoice
    /// and expects exactly one more.
    /// </summary>
    [DllImport("KGAudio")] static extern int StubGetPlayCount();

    // Starts Lua and makes each named "Table.Function" record its call in Got as "Function|arg|arg".
    static void StartLua(params string[] functions)
    {
        // Init has to run before m_Lua is used by the DoString below.
        LuaManager.Init();
        // Rec(n) returns a method taking self, then joins n and each later argument through
        // tostring with '|' and appends the result to Got. Calls made with ':' therefore record
        // only their real arguments, and a nil shows as "nil". For example,
        // WebView:OnLoadComplete("notice", true, "") records "OnLoadComplete|notice|true|", where
        // the empty third argument leaves the trailing bar.
        StringBuilder lua = new StringBuilder("Got = {} function Rec(n) return function(self, ...) local t = {n} "
            + "for i = 1, select('#', ...) do t[#t + 1] = tostring((select(i, ...))) end Got[#Got + 1] = table.concat(t, '|') "
            + "return true end end ");
        foreach (string f in functions)
        {
            // "WebView.OnLoadComplete" gives the table name "WebView"; a name without a dot makes
            // IndexOf return -1 and Substring throw.
            string table = f.Substring(0, f.IndexOf('.'));
            // "table = table or {}" keeps a table that already exists, so several functions on one
            // table do not wipe each other; the example appends "WebView = WebView or {}
            // WebView.OnLoadComplete = Rec('OnLoadComplete')".
            lua.Append(table + " = " + table + " or {} " + f + " = Rec('" + f.Substring(table.Length + 1) + "') ");
        }
        LuaManager.m_Lua.DoString(lua.ToString());
    }

    static List<string> Got()
    {
        // The lines are joined with newlines in Lua and split again here, so a recorded argument
        // that contains a newline would come back as two entries.
        string s = (string)LuaManager.m_Lua.DoString("return table.concat(Got, '\\n')")[0];
        // An empty Got joins to "", which becomes an empty list instead of one empty entry.
        return new List<string>(s.Length == 0 ? new string[0] : s.Split('\n'));
    }

    // The native core's log, written under the temp folder from now on.
    string OpenNativeLog()
    {
        // The returned folder is the Log subfolder of the temp folder, which ReadNativeLog reads.
        CoreDll.LogOpenExt(m_szTempDir, false);
        return Path.Combine(m_szTempDir, "Log");
    }

    static string ReadNativeLog(string dir)
    {
        StringBuilder sb = new StringBuilder();
        // FileShare.ReadWrite lets the read open a file that another handle still has open for
        // writing.
        foreach (string f in Directory.GetFiles(dir))
            using (StreamReader r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                sb.Append(r.ReadToEnd());
        return sb.ToString();
    }

    // ---- web view ---------------------------------------------------------------------------------

    string PageUrl()
    {
        string page = Path.Combine(m_szTempDir, "page.html");
        File.WriteAllText(page, "<html></html>");
        return "file://" + page;
    }

    [Fact]
    public void WebView_LoadsBesideMainObj_EventsReachLuaWithTag_CloseKeepsHost_LoadsAgain()
    {
        // The four WebView callbacks all record into Got, so the order of the list is the order in
        // which Lua heard them.
        StartLua("WebView.OnLoadComplete", "WebView.OnReceivedMessage", "WebView.OnEvalJavaScriptFinished", "WebView.OnWebViewShouldClose");
        // MainObj sits under Root so the test can check that the web view host becomes MainObj's
        // sibling, with Root as its parent.
        GameObject root = new GameObject("Root");
        GameObject mainObj = new GameObject("MainObj");
        mainObj.transform.parent = root.transform;
        GameWorld.s_MainGameObj = mainObj;
        string url = PageUrl();

        // The four numbers are insets; the check below shows that the third one, 30, becomes the
        // bottom inset.
        Assert.True(WebViewManager.LoadUrl("notice", url, 10, 20, 30, 40));
        GameObject host = WebViewManager.s_WebViewObj;
        UniWebView view = host.GetComponent<UniWebView>();
        Assert.Equal("WebView", host.name);
        Assert.Same(root.transform, host.transform.parent);
        Assert.Equal(url, view.url);
        Assert.Equal(30, view.insets.bottom);
        // The view stays hidden until the load completes.
        Assert.False(view.isShowing);

        // OnLoadComplete is the first entry, and the view is only expected to show after it.
        StepUntil(() => Got().Count == 1);
        Assert.True(view.isShowing);
        view.FeedNavigation("uniwebview://buy?item=3");
        WebViewManager.EvaluatingJavaScript("getScore()");
        // The navigation message and the JavaScript result together bring Got to 3.
        StepUntil(() => Got().Count == 3);
        // The back button asks Lua through OnWebViewShouldClose; Got is read right after without a
        // step, so this call reaches Lua at once.
        view.FeedBackButton();
        Assert.Equal(new List<string> { "OnLoadComplete|notice|true|", "OnReceivedMessage|notice|uniwebview://buy?item=3",
            "OnEvalJavaScriptFinished|notice|", "OnWebViewShouldClose|notice" }, Got());

        // Close hides the view at once, while the component is gone only after the next step and
        // the host object stays; with nothing open, a second Close returns false.
        Assert.True(WebViewManager.Close());
        Assert.False(view.isShowing);
        Host.Step();
        // Unity's bool conversion is false for a destroyed component.
        Assert.False(view);
        Assert.True(host);
        Assert.Null(WebViewManager.GetUniWebView());
        Assert.False(WebViewManager.Close());

        // Loading again with default insets reuses the same host object; Got()[4] is the fifth
        // record, the second OnLoadComplete.
        Assert.True(WebViewManager.LoadUrl("help", url));
        Assert.Same(host, WebViewManager.s_WebViewObj);
        StepUntil(() => Got().Count == 5);
        Assert.Equal("OnLoadComplete|help|true|", Got()[4]);
    }

    [Fact]
    public void WebView_NoMainObjLogsAndFails_FailedPageStaysHiddenAndLuaIsTold()
    {
        // The log is opened before the call so that the refusal lands where ReadNativeLog looks.
        string log = OpenNativeLog();
        StartLua("WebView.OnLoadComplete");
        GameWorld.s_MainGameObj = null;
        Assert.False(WebViewManager.LoadUrl("notice", PageUrl()));
        Assert.Contains("WebViewManager MainGameObj IS Null", ReadNativeLog(log));

        GameWorld.s_MainGameObj = new GameObject("MainObj");
        // A missing file still makes LoadUrl return true; the failure reaches Lua through
        // OnLoadComplete with false and a message, and the view stays hidden.
        Assert.True(WebViewManager.LoadUrl("notice", "file://" + m_szTempDir + "/missing.html"));
        StepUntil(() => Got().Count == 1);
        Assert.StartsWith("OnLoadComplete|notice|false|file not found", Got()[0]);
        Assert.False(WebViewManager.GetUniWebView().isShowing);
    }

    // ---- HTTP fetch ---------------------------------------------------------------------------------

    [Fact]
    public void HttpFetch_TextReachesLua_SecondRequestRefusedWhileOneRuns_ErrorPassedOn()
    {
        int nPort;
        // Binding to port 0 lets the OS choose a free loopback port, which is then released so
        // that HttpListener can take the same number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        nPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string url = "http://127.0.0.1:" + nPort + "/";
        List<string> served = new List<string>();
        using (HttpListener server = new HttpListener())
        {
            server.Prefixes.Add(url);
            server.Start();
            // Serves until Stop: once the listener stops, GetContextAsync throws and the task
            // returns. Every reply carries the body score=42, but only /data.txt gets 200 and
            // every other path gets 404, so the error case still has a body.
            Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await server.GetContextAsync(); } catch (Exception) { return; }
                    // The lock is needed because the test thread reads served while this task
                    // writes it.
                    lock (served) served.Add(ctx.Request.Url.AbsolutePath);
                    byte[] body = Encoding.UTF8.GetBytes("score=42");
                    ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/data.txt" ? 200 : 404;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            StartLua("WebView.OnHttpRequestData");

            WebViewManager.HttpRequestData("first", url + "data.txt");
            // The second request is made while the first one still runs; the assertions below
            // expect it to be dropped rather than queued, since the server sees only /data.txt and
            // Got has one entry.
            WebViewManager.HttpRequestData("second", url + "other.txt");
            StepUntil(() => Got().Count == 1, 3000);
            // Five more steps give a queued second request time to show up before the check.
            Host.Step(5);
            // The fields are tag, body and error; on success the error argument is nil, which is
            // recorded as "nil".
            Assert.Equal(new List<string> { "OnHttpRequestData|first|score=42|nil" }, Got());
            lock (served) Assert.Equal(new List<string> { "/data.txt" }, served);

            WebViewManager.HttpRequestData("third", url + "missing.txt");
            StepUntil(() => Got().Count == 2, 3000);
            // A 404 still passes the body on, with the status at the start of the error field.
            Assert.StartsWith("OnHttpRequestData|third|score=42|404", Got()[1]);
            // Stopping the listener makes the serving task's GetContextAsync throw, which ends
            // that loop.
            server.Stop();
        }
    }

    // ---- voice to text ------------------------------------------------------------------------------

    // The start as Main and Lua make it, in a fresh process's state: the voice folder under the
    // temp folder, the plug-in initialised with the keyword table.
    void StartVoice()
    {
        // Voice files then go under <temp>/voice, as the paths in the tests show.
        Host.PersistentDataPath = m_szTempDir;
        // m_bInit is a private static field, so it is set through reflection with a null target,
        // and every test starts with it false.
        typeof(ValnoBex.instance).GetField("m_bInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // With 4000, a recording that ends at logic tick 10000 is still waiting at 14000, and its
        // result is reported only once the tick passes 14000 (for example at 14001).
        KGSpeechCallBack.WAIT_RESULT_TIME_OUT = 4000;
        StartLua("Ui.OnVoice2TxtResult", "ChatMgr.OnVoiceError", "ChatMgr.OnVoiceRecordChangeVolume",
            "ChatMgr.OnVoicePlayStart", "ChatMgr.OnVoicePlayEnd", "ChatMgr.OnVoicePlayChangeVolume");
        // Creates the KGSpeechCallBack object, which Plugin finds by name and which InitXFForUnity
        // is told to call back.
        KGSpeechCallBack.CreateSDKManager();
        Directory.CreateDirectory(Path.Combine(m_szTempDir, "Res"));
        // A header row and then two keywords; the init JSON is expected to list them as the words
        // "alpha" and "beta".
        File.WriteAllText(Path.Combine(m_szTempDir, "Res", "KeyWord.tab"), "id\tword\n1\talpha\n2\tbeta\n");
        // The path is swapped only for InitKGSpeach, so that it reads KeyWord.tab from
        // <temp>/Res/, and the finally block restores it even if the call throws.
        string szOld = ResourceLoader.szPersistentDataPath;
        ResourceLoader.szPersistentDataPath = m_szTempDir + "/Res/";
        try { UiManager.InitKGSpeach("appkey", "KeyWord.tab", false, 6); }
        finally { ResourceLoader.szPersistentDataPath = szOld; }
    }

    static void Plugin(string proto, string data)
    {
        // Delivers a JSON message to SpeechCallback the way the plug-in would. SendMessage runs
        // the handler synchronously, so the tests read Got right after without a step. proto and
        // data are pasted in as they are and must not contain quotes or backslashes.
        GameObject.Find("KGSpeechCallBack").SendMessage("SpeechCallback", "{\"proto\":\"" + proto + "\",\"data\":\"" + data + "\"}");
    }

    static List<string> JavaCalls()
    {
        // Returns only the member names of recorded calls on the com.braririx.KGSpeakerEx.KGXFAPI
        // target, in call order.
        return AndroidJavaObject.Calls.FindAll(c => c.Target == "com.braririx.KGSpeakerEx.KGXFAPI").ConvertAll(c => c.Member);
    }

    [Fact]
    public void Voice_RecordingAndTranscription_ReportToLuaOnceBothAreDone()
    {
        StartVoice();
        AndroidJavaCall init = AndroidJavaObject.Calls.Find(c => c.Member == "InitXFForUnity");
        // Exactly two Java calls, in this order, with 6 from InitKGSpeach's last argument as the
        // compression.
        Assert.Equal(new List<string> { "setSpeexCompression", "InitXFForUnity" }, JavaCalls());
        Assert.Equal(6, AndroidJavaObject.Calls.Find(c => c.Member == "setSpeexCompression").Args[0]);
        // Args[2..] skips the first two arguments and compares the rest: app key, callback object,
        // method name, the keyword JSON built from the table, and false.
        Assert.Equal(new object[] { "appkey", "KGSpeechCallBack", "SpeechCallback",
            "{\"userword\":[{ \"name\":\"default\", \"words\": [\"alpha\",\"beta\"]}]}", false }, init.Args[2..]);

        byte[] audio = { 7, 1, 2, 3, 4, 5 };
        StubSetEncodeData(audio, audio.Length);
        // With 0.25 s frames, two steps make 0.5 s of recording, which reaches Lua as 500.
        Host.frameTime = 0.25f;
        UiManager.StartListen(12, 345);
        Host.Step(2);
        UiManager.StopListen();
        // A voice file is named <first id>_<second id>.voice inside the voice folder.
        string path = m_szTempDir + "/voice/12_345.voice";
        StepUntil(() => File.Exists(path));
        Assert.Equal(audio, File.ReadAllBytes(path));
        // Nothing is reported yet, because the result waits for both the file and the text.
        Assert.Empty(Got());

        Plugin("MODULE_XF_GET_TEXT", "hello");
        // The arguments are the text, the two ids, the file path and the duration in milliseconds.
        Assert.Equal(new List<string> { "OnVoice2TxtResult|hello|12|345|" + path + "|500" }, Got());
        Assert.Equal(path, KGSpeechCallBack.GetCurRecordVoicePath());
    }

    [Fact]
    public void Voice_NewListenReportsHalfDoneSession_ErrorEndsTranscription_NoDataClearsIds_OneHalfAfterTimeout()
    {
        StartVoice();
        // Text arrives for session 1/2 before its recording ended; the next StartListen reports
        // that half-done session at once, with duration 0.
        UiManager.StartListen(1, 2);
        Plugin("MODULE_XF_GET_TEXT", "hi");
        UiManager.StartListen(3, 4);
        Assert.Equal(new List<string> { "OnVoice2TxtResult|hi|1|2|" + m_szTempDir + "/voice/1_2.voice|0" }, Got());

        // No encoded data, so the recording end below leaves no file.
        StubSetEncodeData(null, 0);
        Plugin("MODULE_RECORD_AUDIO_END", "800");
        Plugin("MODULE_XF_ON_ERROR", "10118");
        // The error closes the transcription: the text is empty, the ids are 0 and 0 and the path
        // is empty, while the 800 ms duration is kept.
        Assert.Equal("OnVoice2TxtResult||0|0||800", Got()[1]);

        byte[] audio = { 1, 2, 3 };
        StubSetEncodeData(audio, audio.Length);
        UiManager.StartListen(5, 6);
        // Starting 5/6 reports nothing new, because the earlier session is already closed.
        Assert.Equal(2, Got().Count);
        // The recording ends at tick 10000 with 300 ms; at 14000 the timeout has not passed yet,
        // and at 14001 the result is sent with empty text.
        GameWorld.m_nLogicTickTime = 10000;
        Plugin("MODULE_RECORD_AUDIO_END", "300");
        GameWorld.m_nLogicTickTime = 14000;
        Host.Step();
        Assert.Equal(2, Got().Count);
        GameWorld.m_nLogicTickTime = 14001;
        Host.Step(2);
        Assert.Equal(new List<string> { "OnVoice2TxtResult||5|6|" + m_szTempDir + "/voice/5_6.voice|300" }, Got().GetRange(2, Got().Count - 2));
    }

    [Fact]
    public void Voice_PluginMessagesReachChatMgr_PlayVoiceHandsBytesOn_TinyBufferRefused_ClearEmptiesFolder()
    {
        StartVoice();
        Plugin("MODULE_ON_RECORD_CHANGED_VOLUME", "35");
        Plugin("MODULE_ON_PLAY_CHANGED_VOLUME", "x");
        Plugin("MODULE_RECORD_AUDIO_ERROR", "no mic");
        // Volume and error messages reach ChatMgr at once; a volume that is not a number ("x")
        // arrives as 0.
        Assert.Equal(new List<string> { "OnVoiceRecordChangeVolume|35", "OnVoicePlayChangeVolume|0", "OnVoiceError|no mic" }, Got());

        Directory.CreateDirectory(m_szTempDir + "/voice");
        byte[] audio = { 9, 8, 7, 6 };
        File.WriteAllBytes(KGSpeechCallBack.GetVoiceFilePath(7, 8), audio);
        int nPlays = StubGetPlayCount();
        Assert.True(UiManager.PlayVoice(7, 8));
        // PlayVoice hands the file's bytes to KGAudio once and then ends with a playAudioBuffer
        // Java call.
        Assert.Equal(nPlays + 1, StubGetPlayCount());
        Assert.Equal("playAudioBuffer", JavaCalls()[^1]);
        StepUntil(() => Got().Count == 5);
        // Entries 3 and 4 follow the three earlier messages; start and end arrive over the next
        // frames.
        Assert.Equal(new List<string> { "OnVoicePlayStart", "OnVoicePlayEnd" }, Got().GetRange(3, 2));

        // The KGAudio stand-in hands back what it was given to play.
        UiManager.StartListen(7, 9);
        Plugin("MODULE_RECORD_AUDIO_END", "1");
        // The recording is saved as soon as it ends, and its content equals the bytes last played
        // (9 8 7 6).
        Assert.Equal(audio, File.ReadAllBytes(KGSpeechCallBack.GetVoiceFilePath(7, 9)));

        // A 2-byte file counts as too small: PlayVoice still returns true but makes no Java call,
        // while a missing file (4/4) returns false.
        File.WriteAllBytes(KGSpeechCallBack.GetVoiceFilePath(1, 1), new byte[2]);
        int nJava = JavaCalls().Count;
        Assert.True(UiManager.PlayVoice(1, 1));
        Assert.Equal(nJava, JavaCalls().Count);
        Assert.False(UiManager.PlayVoice(4, 4));

        // The files are removed but the folder is kept.
        KGSpeechCallBack.ClearVoiceFiles();
        Assert.True(Directory.Exists(m_szTempDir + "/voice"));
        Assert.Empty(Directory.GetFileSystemEntries(m_szTempDir + "/voice"));
    }

    // ---- voice chat rooms ---------------------------------------------------------------------------

    static object Room(string method, params object[] args)
    {
        // Calls a public static ChatRoomMgr method by name through reflection, finding the type in
        // LuaManager's assembly. The result comes back boxed, so the tests compare it with int,
        // bool or string values.
        return typeof(LuaManager).Assembly.GetType("ChatRoomMgr").GetMethod(method).Invoke(null, args);
    }

    [Fact]
    public void ChatRooms_InitAsksLua_EveryCallAnswersAsWithNoEngine()
    {
        // With no names, this only sets up Got and Rec.
        StartLua();
        LuaManager.m_Lua.DoString("ChatMgr = {} function ChatMgr:IsApolloEnable() return true end");
        // Init asks ChatMgr:IsApolloEnable, and a true result turns the manager on.
        Room("Init");
        Assert.True((bool)Room("IsEnable"));
        Assert.True(ChatRoomMgr_Enable());
        // Even while enabled, every call answers as if no voice room engine were present: an enter
        // result of 4, mic and speaker false, SetMode and StartRecord returning 1, and getters
        // returning 0 or "".
        Room("EnterRoom", 1u, 2u, 3u, 4u, 5u, 0, 1, (short)1, "a", "b", "c");
        Assert.Equal(4, Room("GetEnterRoomResult", 1));
        Assert.Equal(4, Room("GetEnterRoomResult", 0));
        Assert.False((bool)Room("OpenMic"));
        Assert.False((bool)Room("OpenSpeaker"));
        Assert.Equal(1, Room("SetMode", 2));
        Assert.Equal(0, Room("GetMode"));
        Assert.Equal(1, Room("StartRecord", "x.voice"));
        Assert.Equal(0, Room("GetCurVoiceFileTime"));
        Assert.Equal("", Room("GetCurVoiceFile"));
        Assert.Equal("", Room("GetCurVoiceFileId"));
        Assert.Equal(0, Room("GetMicLevel"));

        // Anything but a true bool counts as disabled, a missing function too.
        LuaManager.m_Lua.DoString("function ChatMgr:IsApolloEnable() return 1 end");
        // A Lua 1 is a number rather than the boolean true, so Init leaves the manager off.
        Room("Init");
        Assert.False(ChatRoomMgr_Enable());
        // With ChatMgr gone the function is missing, and calls still return the same answers.
        LuaManager.m_Lua.DoString("ChatMgr = nil");
        Room("Init");
        Assert.False(ChatRoomMgr_Enable());
        Assert.Equal(1, Room("SendVoiceFile", "x.voice"));
        Assert.Equal(4, Room("GetEnterRoomResult", 1));
    }

    static bool ChatRoomMgr_Enable()
    {
        // Reads the public static ms_bEnable field directly, next to IsEnable.
        return (bool)typeof(LuaManager).Assembly.GetType("ChatRoomMgr").GetField("ms_bEnable").GetValue(null);
    }
}
