/*
 * Exercises the game's resource updater end to end against a local HTTP server and checks the
 * Loading screen that reports on it. TestHttp serves files from a temporary folder and records
 * every request path, so tests can assert what was or was not downloaded. Each test first shapes
 * the shipped copy of StreamingAssets, the server folder and the persistent Res folder. It then
 * calls Updater.Update and steps engine frames with Until until the updater finishes, shows an
 * expected message box, or asks to quit. Clicking the message box buttons drives the retry and
 * cancel paths, and StartGame plus ResetUpdater simulate a fresh launch within one test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// An HTTP server on 127.0.0.1 over a folder (query strings ignored, "Range: bytes=N-" answered 206).
public sealed class TestHttp : IDisposable
{
    /// <summary>
    /// Folder the server maps URL paths onto; the constructor creates it, so the server can start
    /// before any file is written.
    /// </summary>
    public readonly string Root;
    /// <summary>
    /// Chosen when the object is built, so Url is known before Start and can be written into ini
    /// files while the server is still down.
    /// </summary>
    public readonly int Port = FreePort();
    /// <summary>
    /// Each entry is the absolute path, plus a space and the Range header when one was sent, e.g.
    /// "/res/pack0.dat.CP bytes=1000-"; lock it before reading or clearing because Serve adds to it
    /// from worker tasks.
    /// </summary>
    public readonly List<string> Requests = new List<string>();
    /// <summary>
    /// Runs after the request is recorded; returning true means the hook has answered and the file
    /// lookup is skipped.
    /// </summary>
    public Func<HttpListenerContext, bool> Hook;
    HttpListener m_Listener;

    public TestHttp(string szRoot) { Root = szRoot; Directory.CreateDirectory(szRoot); }

    public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

    public static int FreePort()
    {
        // Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped at
        // once and only the number is kept.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return nPort;
    }

    /// <summary>
    /// Prefix match, so a path also counts when it was asked for with a Range header appended.
    /// </summary>
    public bool Asked(string szPath) { lock (Requests) return Requests.Any(r => r.StartsWith(szPath)); }

    public TestHttp Start()
    {
        m_Listener = new HttpListener();
        m_Listener.Prefixes.Add(Url);
        m_Listener.Start();
        // Accept loop runs off the test thread; closing the listener in Dispose makes
        // GetContextAsync throw, which ends the loop.
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await m_Listener.GetContextAsync(); } catch (Exception) { return; }
                // Each request is served on its own task, so a slow response does not hold up
                // other accepts.
                _ = Task.Run(() => Serve(c));
            }
        });
        return this;
    }

    void Serve(HttpListenerContext c)
    {
        try
        {
            string szRange = c.Request.Headers["Range"];
            lock (Requests) Requests.Add(c.Request.Url.AbsolutePath + (szRange != null ? " " + szRange : ""));
            if (Hook != null && Hook(c)) return;
            // The path is unescaped and its leading slash dropped so Path.Combine treats it as
            // relative to Root; "/res/version.txt" maps to Root/res/version.txt.
            string szFile = Path.Combine(Root, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
            if (!File.Exists(szFile)) { c.Response.StatusCode = 404; c.Response.Close(); return; }
            byte[] data = File.ReadAllBytes(szFile);
            // Substring(6) skips "bytes=" and TrimEnd drops the trailing dash, so "bytes=1000-"
            // starts at byte 1000; only open-ended ranges are handled.
            int nStart = szRange != null ? int.Parse(szRange.Substring(6).TrimEnd('-')) : 0;
            if (szRange != null) c.Response.StatusCode = 206;
            // Length is the remaining tail: for a 300000-byte file and start 1000 the response
            // carries 299000 bytes.
            c.Response.ContentLength64 = data.Length - nStart;
            c.Response.OutputStream.Write(data, nStart, data.Length - nStart);
            c.Response.Close();
        }
        catch (Exception) { }
    }

    public void Dispose() { if (m_Listener != null) m_Listener.Close(); }
}

/// The updater as Main runs it: the start scene's Loading screen, Tips loaded, Updater.Update, then
/// frames until it is done; StreamingAssets is a copy of the shipped one pointing at a test server.
public class UpdaterTests : EngineTest
{
    /// <summary>
    /// PACK is the version the shipped package's files are listed at and SERVER the newer version
    /// the server advertises; SERVER &gt; PACK is what makes an update due.
    /// </summary>
    const long PACK = 100001, SERVER = 100002;
    readonly string m_szSA, m_szRes;
    readonly TestHttp m_Server;
    Loading m_Loading;
    /// <summary>
    /// Filled with seeded random bytes in the constructor, so every run compresses the same data
    /// and lengths computed in asserts match the server's file.
    /// </summary>
    readonly byte[] m_Pack0 = new byte[300000];
    /// <summary>
    /// One tab-separated line, 16 bytes; served uncompressed, so its listed compressed and plain
    /// lengths are equal.
    /// </summary>
    readonly byte[] m_Depend = Encoding.ASCII.GetBytes("ui.ab\tcommon.ab\n");

    public UpdaterTests()
    {
        m_szSA = Path.Combine(m_szTempDir, "sa");
        // Copies the shipped StreamingAssets tree into the temp folder so tests can rewrite the
        // ini and tips table without touching the build output.
        foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), "*", SearchOption.AllDirectories))
        {
            string szTo = Path.Combine(m_szSA, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), f));
            Directory.CreateDirectory(Path.GetDirectoryName(szTo));
            File.Copy(f, szTo);
        }
        m_Server = new TestHttp(Path.Combine(m_szTempDir, "www"));
        // Empty RemoteUpdateUrl means the URLs in this ini are used directly; a test sets it later
        // to exercise the remote ini.
        WriteIni("");
        m_szRes = Path.Combine(m_szTempDir, "p", "Res") + "/";
        ResourceLoader.szPersistentDataPath = null;
        FtDebug.bNotCopyRes = false;
        // Blanks the FtDebug URL fields before the updater runs.
        FtDebug.szRemoteUpdateUrl = FtDebug.szUpdateUrl = FtDebug.szPackUrl = FtDebug.szNoticeUrl = FtDebug.szReportDataUrl = "";
        StartGame();

        new System.Random(5).NextBytes(m_Pack0);
        Directory.CreateDirectory(Path.Combine(m_Server.Root, "res"));
        // The server is not started here; each test starts it when its scenario needs the network
        // reachable.
        ServerFile("GameVersion", Encoding.ASCII.GetBytes(SERVER + "\n"));
        ServerFile("pack0.dat.CP", Zip(m_Pack0));
        ServerFile("depend.txt", m_Depend);
        File.WriteAllText(Path.Combine(m_Server.Root, "notice.txt"), "Server notice");
        WriteList(null);
        bool bTips = false;
        // Tips.Init is a coroutine, so it is wrapped by After to set a flag and pumped by Until;
        // the assert confirms the tip table actually loaded.
        CoroutineManager.FTStartCoroutine(After(Tips.Init(), () => bTips = true));
        Until(() => bTips);
        Assert.NotEqual("", Tips.GetTips(20));
    }

    /// What a (re)start of the game gives the updater: paths, fresh statics, the start scene's Loading.
    void StartGame()
    {
        // Paths must be set before the statics are reset and the start scene is built, since those
        // read them.
        Host.StreamingAssetsPath = m_szSA;
        Host.PersistentDataPath = Path.Combine(m_szTempDir, "p");
        ResetUpdater();
        UnityEngine.Object.Destroy(Program.BuildStartScene());
        // Every restart replaces m_Loading, so WaitMsg and Click always act on the current scene's
        // screen.
        m_Loading = Program.s_MainObj.GetComponent<Main>().m_Loading;
    }

    /// The updater's statics as a new process has them.
    static void ResetUpdater()
    {
        // Clears each static dictionary and list and sets each static bool to false; static fields
        // of other types keep their values, so the next three lines reset the remaining ones by
        // name.
        foreach (FieldInfo f in typeof(Updater).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            object v = f.GetValue(null);
            if (v is IDictionary d) d.Clear();
            else if (v is IList l) l.Clear();
            else if (f.FieldType == typeof(bool)) f.SetValue(null, false);
        }
        typeof(Updater).GetField("s_dicFileListInfo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(Updater).GetField("s_CurDownloadInfo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new KeyValuePair<string, Downloader>("", null));
        Updater.szNoticeInfo = "";
    }

    public override void Dispose() { m_Server.Dispose(); base.Dispose(); }

    /// <summary>
    /// Yields the given object (a coroutine or wait) once and then runs the action, turning
    /// coroutine completion into a flag a test can poll.
    /// </summary>
    internal static IEnumerator After(object y, Action a) { yield return y; a(); }

    static byte[] Zip(byte[] data)
    {
        MemoryStream ms = new MemoryStream();
        // The ZLibStream must be disposed before ToArray so its trailer is flushed; ToArray still
        // works after the MemoryStream has been closed.
        using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal)) z.Write(data, 0, data.Length);
        return ms.ToArray();
    }

    void WriteIni(string szRemote)
    {
        string u = m_Server.Url;
        File.WriteAllText(Path.Combine(m_szSA, "UpdateUrlAndroid.ini"), "[Url]\nRemoteUpdateUrl=" + szRemote +
            "\nUpdateUrl=" + u + "res/\nPackUrl=" + u + "pack/\nNoticeUrl=" + u + "notice.txt\n[Sdk]\nReportData=0\n");
    }

    void ServerFile(string szName, byte[] data) { File.WriteAllBytes(Path.Combine(m_Server.Root, "res", szName), data); }

    /// version.txt: the package's files at PACK, pack0.dat.CP and depend.txt at SERVER, plus szExtra.
    void WriteList(string szExtra)
    {
        byte[] idx = File.ReadAllBytes(Path.Combine(m_szSA, "Res", "pack.idx.CP"));
        MemoryStream plain = new MemoryStream();
        // pack.idx.CP ships compressed, so it is inflated only to learn its plain length for the
        // list.
        new ZLibStream(new MemoryStream(idx), CompressionMode.Decompress).CopyTo(plain);
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("pack.idx.CP\t{0}\t{1}\t{2}\n", PACK, idx.Length, plain.Length);
        foreach (string n in new[] { "copylist.txt", "ui.ab" })
        {
            long nLen = new FileInfo(Path.Combine(m_szSA, "Res", n)).Length;
            // {2} appears twice because these files ship uncompressed, so both lengths are the
            // file size.
            sb.AppendFormat("{0}\t{1}\t{2}\t{2}\n", n, PACK, nLen);
        }
        sb.AppendFormat("pack0.dat.CP\t{0}\t{1}\t{2}\n", SERVER, Zip(m_Pack0).Length, m_Pack0.Length);
        // Yields "depend.txt\t100002\t16\t16".
        sb.AppendFormat("depend.txt\t{0}\t{1}\t{1}\n", SERVER, m_Depend.Length);
        ServerFile("version.txt", Encoding.ASCII.GetBytes(sb + (szExtra ?? "")));
    }

    /// Persistent data as an earlier run at nVersion left it.
    void Installed(long nVersion)
    {
        // Only the two plain files and GameVersion are written; pack.idx, pack0.dat and depend.txt
        // are absent, so anything listed at SERVER is still due.
        Directory.CreateDirectory(m_szRes);
        foreach (string n in new[] { "copylist.txt", "ui.ab" }) File.Copy(Path.Combine(m_szSA, "Res", n), m_szRes + n);
        File.WriteAllText(m_szRes + "GameVersion", nVersion + "\n");
    }

    void WaitMsg(int nTip, int nOk, int nCancel, params object[] args)
    {
        // Tips with placeholders are formatted with args, so the expected text matches what the
        // updater displays.
        string szText = args.Length > 0 ? string.Format(Tips.GetTips(nTip), args) : Tips.GetTips(nTip);
        Func<bool> shown = () => m_Loading.m_MsgBox.gameObject.activeSelf && m_Loading.m_MsgInfo.text == szText;
        // Also stops when the updater finishes, so a wrong path fails with the shown text instead
        // of the 20-second timeout.
        Until(() => shown() || Updater.bIsDone);
        Assert.True(shown(), "expected tip " + nTip + ", shown: " + m_Loading.m_MsgInfo.text);
        Assert.Equal(Tips.GetTips(nOk), m_Loading.m_BtnOkInfo.text);
        Assert.Equal(Tips.GetTips(nCancel), m_Loading.m_BtnCanelInfo.text);
    }

    /// Steps frames as the engine does, each as long as it really took, until cond holds.
    internal static void Until(Func<bool> cond)
    {
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        double fLast = 0;
        // The condition is tested before any frame, so an already-true condition returns without
        // stepping.
        while (!cond())
        {
            Assert.True(sw.Elapsed.TotalSeconds < 20, "condition not met in 20 s");
            System.Threading.Thread.Sleep(2);
            // Each frame's length is the real time since the previous one, so timers and download
            // progress advance as they would in the game.
            Host.frameTime = (float)(sw.Elapsed.TotalSeconds - fLast);
            fLast = sw.Elapsed.TotalSeconds;
            Host.Step();
        }
    }

    /// <summary>
    /// Sends OnClick to the button's GameObject, as a UI press would.
    /// </summary>
    void Click(bool bOk) { (bOk ? m_Loading.m_BtnOK : m_Loading.m_BtnCanel).gameObject.SendMessage("OnClick"); }

    void Done() { Until(() => Updater.bIsDone); }

    [Fact]
    public void FirstRun_CopiesPackage_DownloadsNewerFilesWithProgress_EndsAtServerVersion()
    {
        m_Server.Start();
        Updater.Update(m_Loading);
        List<string> texts = new List<string>();
        float fBar = 0;
        Until(() =>
        {
            texts.Add(m_Loading.m_UpdateInfo.text);
            fBar = Math.Max(fBar, m_Loading.m_UpdateProgress.value);
            return Updater.bIsDone;
        });

        Assert.Equal(SERVER, Updater.s_nGameVesion);
        Assert.Equal(SERVER.ToString(), File.ReadAllLines(m_szRes + "GameVersion")[0]);
        Assert.Equal(m_Pack0, File.ReadAllBytes(m_szRes + "pack0.dat"));
        Assert.Equal(m_Depend, File.ReadAllBytes(m_szRes + "depend.txt"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(m_szSA, "Res", "ui.ab")), File.ReadAllBytes(m_szRes + "ui.ab"));
        Assert.True(File.Exists(m_szRes + "pack.idx"));
        Assert.True(m_Server.Asked("/res/version.txt"));
        // ui.ab is listed at PACK and present in the package, so it is expected to be copied
        // locally and never requested.
        Assert.False(m_Server.Asked("/res/ui.ab"));
        // Expected total in MB with two decimals: compressed pack0 plus 16 bytes of depend.txt,
        // divided by 1048576.
        string szTotal = ((Zip(m_Pack0).Length + m_Depend.Length) / 1048576.0).ToString("0.00");
        // Accepts either decimal separator for the downloaded part, since the text depends on the
        // current culture.
        Assert.Contains(texts, t => Regex.IsMatch(t, @"\(\d+[.,]\d\dM/" + Regex.Escape(szTotal) + @"M\)$"));
        Assert.True(fBar > 0.5f);
        Assert.False(File.Exists(m_szRes + "downloadtmp.txt"));
        Assert.False(m_Loading.m_Update.gameObject.activeSelf);
    }

    [Fact]
    public void Resume_FilesRecordedByAnInterruptedRun_AreNotDownloadedAgain()
    {
        Installed(PACK);
        // Removing depend.txt makes the second download fail after pack0.dat.CP has completed,
        // leaving a partial run behind.
        File.Delete(Path.Combine(m_Server.Root, "res", "depend.txt"));
        m_Server.Start();
        Updater.Update(m_Loading);
        WaitMsg(13, 3, 4);
        Click(false);
        Assert.True(Host.QuitRequested);
        // The record of the interrupted run must name the finished file with its server version
        // for the next launch to skip it.
        Assert.Contains("pack0.dat.CP\t" + SERVER, File.ReadAllText(m_szRes + "downloadtmp.txt"));

        // The game is started again.
        Host.Reset();
        Host.WriteToConsole = false;
        StartGame();
        ServerFile("depend.txt", m_Depend);
        // Clears the first run's requests so the asserts below see only the restarted run.
        lock (m_Server.Requests) m_Server.Requests.Clear();
        Updater.Update(m_Loading);
        Done();
        Assert.True(m_Server.Asked("/res/depend.txt"));
        Assert.False(m_Server.Asked("/res/pack0.dat.CP"));
        Assert.Equal(SERVER, Updater.s_nGameVesion);
    }

    [Fact]
    public void UpToDate_SameServerVersion_DownloadsNothing()
    {
        Installed(SERVER);
        m_Server.Start();
        Updater.Update(m_Loading);
        Done();
        Assert.Equal(SERVER, Updater.s_nGameVesion);
        Assert.True(m_Server.Asked("/res/GameVersion"));
        Assert.False(m_Server.Asked("/res/version.txt"));
        // Matching versions end the update after GameVersion, with no file list and no data
        // downloads.
        Assert.False(m_Server.Asked("/res/pack0.dat.CP") || m_Server.Asked("/res/depend.txt"));
        Assert.False(File.Exists(m_szRes + "pack0.dat"));
    }

    [Fact]
    public void MajorVersion_ShowsTips7To9_UpdateHandsPackUrlToJavaAndQuits()
    {
        // A server version of 200001 is expected to need a new installer rather than a resource
        // update, per this test's name.
        ServerFile("GameVersion", Encoding.ASCII.GetBytes("200001"));
        m_Server.Start();
        Updater.Update(m_Loading);
        WaitMsg(7, 8, 9);
        Assert.False(Host.QuitRequested);
        Click(true);
        // The OK button hands PackUrl to the Java side and then quits; bIsDone stays false because
        // the updater never completes.
        Assert.Contains(AndroidJavaObject.Calls, c => c.Member == "StartDownFile" && (string)c.Args[0] == m_Server.Url + "pack/");
        Assert.True(Host.QuitRequested);
        Assert.False(Updater.bIsDone);
    }

    [Fact]
    public void ResourceCheck_WithMarker_RestoresFilesOfWrongSize_OnStartFinishRemovesMarker()
    {
        Installed(SERVER);
        // ui.ab and depend.txt get sizes that differ from the list, while pack0.dat is written
        // with its correct content and size.
        File.WriteAllText(m_szRes + "ui.ab", "truncated");
        File.WriteAllText(m_szRes + "depend.txt", "old");
        File.WriteAllBytes(m_szRes + "pack0.dat", m_Pack0);
        File.WriteAllText(m_szRes + "ResNeedCheck", "");
        m_Server.Start();
        Updater.Update(m_Loading);
        Done();
        Assert.Equal(File.ReadAllBytes(Path.Combine(m_szSA, "Res", "ui.ab")), File.ReadAllBytes(m_szRes + "ui.ab"));
        Assert.Equal(m_Depend, File.ReadAllBytes(m_szRes + "depend.txt"));
        // A file of the right size is kept, so the check itself fetches nothing for pack0.dat.
        Assert.False(m_Server.Asked("/res/pack0.dat.CP"));
        Assert.True(File.Exists(m_szRes + "ResNeedCheck"));
        // The marker outlives the update and is removed only when the game reports its start has
        // finished.
        Updater.OnStartFinish();
        Assert.False(File.Exists(m_szRes + "ResNeedCheck"));
    }

    [Fact]
    public void ResourceCheck_FailedDecompress_ShowsTip22_RetryChecksAgain()
    {
        Installed(SERVER);
        File.WriteAllText(m_szRes + "ResNeedCheck", "");
        ServerFile("pack0.dat.CP", Encoding.ASCII.GetBytes("not compressed"));
        m_Server.Start();
        Updater.Update(m_Loading);
        WaitMsg(22, 3, 18);
        // The server file is corrected before OK, so the retried check can succeed.
        ServerFile("pack0.dat.CP", Zip(m_Pack0));
        Click(true);
        Done();
        Assert.Equal(m_Pack0, File.ReadAllBytes(m_szRes + "pack0.dat"));
    }

    [Fact]
    public void UnreachableServer_ShowsTip6_RetryReadsTheUrlsAgain()
    {
        WriteIni(m_Server.Url);
        // The remote ini is named after the client version PACK and overrides only NoticeUrl.
        File.WriteAllText(Path.Combine(m_Server.Root, "update_" + PACK + ".ini"), "[Url]\nNoticeUrl=" + m_Server.Url + "remote.txt\n");
        File.WriteAllText(Path.Combine(m_Server.Root, "remote.txt"), "From the remote ini");
        // The server is down for this first attempt, so reading the remote ini fails and tip 6
        // appears.
        Updater.Update(m_Loading);
        WaitMsg(6, 3, 4);
        m_Server.Start();
        Click(true);
        Done();
        // A notice from remote.txt shows that the retry fetched the remote ini again rather than
        // reusing the first URLs.
        Assert.Equal("From the remote ini", Updater.szNoticeInfo);
        Assert.Equal(SERVER, Updater.s_nGameVesion);
    }

    [Fact]
    public void FileList_MissingThenEmpty_ShowTips10And11_RetryLoadsItAgain()
    {
        Installed(PACK);
        string szList = Path.Combine(m_Server.Root, "res", "version.txt");
        File.Move(szList, szList + ".bak");
        m_Server.Start();
        Updater.Update(m_Loading);
        WaitMsg(10, 3, 4);
        // An empty list turns the missing-file tip 10 into tip 11 on the next retry.
        File.WriteAllText(szList, "");
        Click(true);
        WaitMsg(11, 3, 4);
        File.Delete(szList);
        File.Move(szList + ".bak", szList);
        Click(true);
        Done();
        Assert.Equal(m_Depend, File.ReadAllBytes(m_szRes + "depend.txt"));
        Assert.Equal(SERVER, Updater.s_nGameVesion);
    }

    [Fact]
    public void FailedDecompressAndFailedWrite_ShowTip20_RetryDownloadsAgain()
    {
        Installed(PACK);
        ServerFile("pack0.dat.CP", Encoding.ASCII.GetBytes("not compressed"));
        // A directory at depend.txt's path makes writing that file fail even though the download
        // succeeds.
        Directory.CreateDirectory(m_szRes + "depend.txt");
        m_Server.Start();
        Updater.Update(m_Loading);
        WaitMsg(20, 3, 4);
        ServerFile("pack0.dat.CP", Zip(m_Pack0));
        Click(true);
        WaitMsg(20, 3, 4);
        // After the first retry pack0.dat is written, while depend.txt still fails and shows tip
        // 20 again.
        Assert.Equal(m_Pack0, File.ReadAllBytes(m_szRes + "pack0.dat"));
        Directory.Delete(m_szRes + "depend.txt");
        Click(true);
        Done();
        Assert.Equal(m_Depend, File.ReadAllBytes(m_szRes + "depend.txt"));
    }

    [Fact]
    public void BadServerVersionText_KeepsTheClientVersion()
    {
        Installed(PACK);
        // Non-numeric version text leaves the client at PACK and no file list is fetched.
        ServerFile("GameVersion", Encoding.ASCII.GetBytes("<html>busy</html>"));
        m_Server.Start();
        Updater.Update(m_Loading);
        Done();
        Assert.Equal(PACK, Updater.s_nGameVesion);
        Assert.False(m_Server.Asked("/res/version.txt"));
    }

    [Fact]
    public void MobileData_AsksBeforeDownloading_WifiDoesNot()
    {
        Installed(PACK);
        Host.InternetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        m_Server.Start();
        Updater.Update(m_Loading);
        // The tip's argument is the total download in MB as a float, the same sum used in the
        // first test.
        WaitMsg(12, 14, 4, (Zip(m_Pack0).Length + m_Depend.Length) / 1048576.0f);
        // Nothing is downloaded until the user confirms.
        Assert.False(m_Server.Asked("/res/depend.txt"));
        Click(true);
        Done();
        Assert.Equal(m_Depend, File.ReadAllBytes(m_szRes + "depend.txt"));
    }

    [Fact]
    public void DownloadedInstaller_RecordsItsVersionFirst_AndIsHandedToJava()
    {
        Installed(PACK);
        File.WriteAllText(m_szRes + "apkVer.txt", PACK + "\n");
        ServerFile("ft.apk", Encoding.ASCII.GetBytes("installer"));
        // "installer" is 9 bytes, matching both listed lengths.
        WriteList("ft.apk\t" + SERVER + "\t9\t9\n");
        m_Server.Start();
        Updater.Update(m_Loading);
        Until(() => Host.QuitRequested);
        // apkVer.txt must hold the installer's version by the time the quit is requested.
        Assert.Equal(SERVER.ToString(), File.ReadAllLines(m_szRes + "apkVer.txt")[0]);
        Assert.Contains(AndroidJavaObject.Calls, c => c.Member == "DoUpdate" && ((string)c.Args[0]).EndsWith("ft.apk"));
    }

    [Fact]
    public void LoadingTipsAndNotice_FillGetLoadingTipAndNoticeInfo()
    {
        // Trailing blank lines must not produce empty tips; the table's only tip is expected every
        // time.
        File.WriteAllText(Path.Combine(m_szSA, "LoadingTips.tab"), "Only tip\n\n");
        Installed(SERVER);
        m_Server.Start();
        Updater.Update(m_Loading);
        Done();
        Assert.Equal("Server notice", Updater.szNoticeInfo);
        Assert.Equal("Only tip", Updater.GetLoadingTip());
        Assert.Equal("Only tip", m_Loading.loadingTips.text);

        // Without the table and the notice: tip 25 and no notice.
        File.Delete(Path.Combine(m_szSA, "LoadingTips.tab"));
        File.Delete(Path.Combine(m_Server.Root, "notice.txt"));
        // Statics are reset without rebuilding the scene, so the same Loading screen serves the
        // second run.
        ResetUpdater();
        Updater.Update(m_Loading);
        Done();
        Assert.Equal("", Updater.szNoticeInfo);
        // With no table the loading tip falls back to tip 25.
        Assert.Equal(Tips.GetTips(25), Updater.GetLoadingTip());
    }

    [Fact]
    public void LoadingScreen_ModesProgressTextsVersion_AndEachButtonFiresOnce()
    {
        Host.frameTime = 1f / 30f;
        Host.Step();
        m_Loading.SetIsUpdate(false);
        Assert.True(m_Loading.m_Loading.gameObject.activeSelf);
        Assert.False(m_Loading.m_Update.gameObject.activeSelf);
        m_Loading.m_fRealPercent = 5;
        // The bar rises 0.01 per frame toward the target: five frames with a target of 5 give
        // 0.05.
        Host.Step(5);
        Assert.Equal(0.05f, m_Loading.m_Percent.value, 3);

        m_Loading.SetIsUpdate(true);
        Assert.True(m_Loading.m_Update.gameObject.activeSelf);
        Assert.False(m_Loading.m_Loading.gameObject.activeSelf);
        Assert.False(m_Loading.m_UpdateProgress.gameObject.activeSelf);
        m_Loading.ShowProgress(false);
        m_Loading.m_fRealPercent = 50;
        // With a target of 50, three frames give 0.03, and the progress bar becomes visible.
        Host.Step(3);
        Assert.True(m_Loading.m_UpdateProgress.gameObject.activeSelf);
        Assert.Equal(0.03f, m_Loading.m_UpdateProgress.value, 3);
        m_Loading.ResetProgress();
        Assert.Equal(0f, m_Loading.m_UpdateProgress.value);
        m_Loading.ShowProgress(true);
        Host.Step(3);
        // With the size shown, the update text ends with the downloaded and needed totals in MB,
        // two decimals each.
        Assert.EndsWith(string.Format("({0:0.00}M/{1:0.00}M)", Updater.GetDownloadSize(), Updater.nSizeNeedDownload), m_Loading.m_UpdateInfo.text);
        m_Loading.SetUpdateInfo("Step text");
        Host.Step(3);
        Assert.Equal("Step text", m_Loading.m_UpdateInfo.text);

        m_Loading.SetLoadingTips("A tip");
        Assert.Equal("A tip", m_Loading.loadingTips.text);
        // 1200345 is expected to be shown as "v1.12.345".
        m_Loading.SetVersion(1200345);
        Assert.Equal("v1.12.345", m_Loading.version.text);

        int nOk = 0, nCancel = 0;
        m_Loading.ShowMsg("Question", "Yes", "No", g => nOk++, g => nCancel++);
        Assert.True(m_Loading.m_MsgBox.gameObject.activeSelf);
        Assert.Equal("Question", m_Loading.m_MsgInfo.text);
        Assert.Equal("No", m_Loading.m_BtnCanelInfo.text);
        Click(true);
        // The second click lands after the box has closed, so each callback must run only once.
        Click(true);
        Assert.False(m_Loading.m_MsgBox.gameObject.activeSelf);
        m_Loading.ShowMsg("Again", "Yes", "No", g => nOk++, g => nCancel++);
        Click(false);
        Click(false);
        Assert.Equal(1, nOk);
        Assert.Equal(1, nCancel);
    }
}

