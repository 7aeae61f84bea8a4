/*
 * Tests two downloaders against a local test HTTP server whose "www" root the constructor fills
 * with 10000 seeded random bytes as main.obb and a short text file. Fetch runs a Downloader as a
 * coroutine and waits on a flag that its completion callback sets. FDownloader is started directly
 * and polled for up to 10 s. Partial seeds the three side files next to the destination so the
 * tests can cover resuming, reusing a finished temp file and refetching a corrupt one, and
 * AssertDone checks the result byte for byte with every side file gone.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class DownloadTests : EngineTest
{
    readonly TestHttp m_Server;
    readonly byte[] m_Data = new byte[10000];
    readonly string m_szMd5, m_szDst;

    public DownloadTests()
    {
        m_Server = new TestHttp(Path.Combine(m_szTempDir, "www")).Start();
        // Seed 7 gives the same bytes on every run, so m_szMd5 is stable.
        new System.Random(7).NextBytes(m_Data);
        File.WriteAllBytes(Path.Combine(m_Server.Root, "main.obb"), m_Data);
        File.WriteAllText(Path.Combine(m_Server.Root, "a.txt"), "hello");
        // Lowercase hex MD5 of the served file, the form the tests pass to FDownloader.Init.
        m_szMd5 = Convert.ToHexString(MD5.HashData(m_Data)).ToLowerInvariant();
        m_szDst = Path.Combine(m_szTempDir, "main.obb");
    }

    public override void Dispose() { m_Server.Dispose(); base.Dispose(); }

    Downloader Fetch(string szUrl, float fTimeout = 5)
    {
        Downloader dw = new Downloader(szUrl, fTimeout);
        bool bDone = false;
        // The flag flips only after the StartDownload coroutine has finished, which is what the
        // wait below blocks on.
        CoroutineManager.FTStartCoroutine(UpdaterTests.After(dw.StartDownload(), () => bDone = true));
        UpdaterTests.Until(() => bDone);
        return dw;
    }

    [Fact]
    public void Downloader_FetchesUrlOrFile_NoProgressWithinTimeoutStopsWithTimeoutError()
    {
        Downloader dw = Fetch(m_Server.Url + "a.txt?ft=1");
        Assert.Null(dw.error);
        Assert.Equal("hello", dw.text);
        Assert.Equal(1f, dw.progress);

        dw = Fetch("file://" + Path.Combine(m_Server.Root, "main.obb"));
        Assert.Equal(m_Data, dw.bytes);

        Assert.Contains("404", Fetch(m_Server.Url + "none.txt").error);

        // A server that takes the connection and never answers.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
        string szUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/GameVersion";
        float fStart = Time.time;
        dw = Fetch(szUrl, 1);
        silent.Stop();
        Assert.Equal("download " + szUrl + " time out !", dw.error);
        Assert.Null(dw.bytes);
        // With a 1 s timeout the error must come between 0.9 and 2 s of game time.
        Assert.InRange(Time.time - fStart, 0.9f, 2f);
    }

    FDownloader Download(string szMd5, string szName = "main.obb")
    {
        FDownloader f = new FDownloader();
        Assert.True(f.Init(m_Server.Url + szName, m_szDst, szMd5));
        Assert.False(f.isDone);
        Assert.True(f.StartDownload());
        Assert.True(SpinWait.SpinUntil(() => f.isDone, 10000));
        return f;
    }

    void Partial(byte[] data, string szMd5)
    {
        File.WriteAllBytes(m_szDst + ".FDownloaderTmp", data);
        // The index file holds the full length, 10000, while the resume point is expected to
        // follow the temp file's own length.
        File.WriteAllText(m_szDst + ".FDownloaderIdx", m_Data.Length.ToString());
        File.WriteAllText(m_szDst + ".FDownloaderMd5", szMd5);
    }

    void AssertDone(FDownloader f)
    {
        Assert.Null(f.error);
        Assert.Equal(1f, f.progress);
        Assert.Equal(m_Data, File.ReadAllBytes(m_szDst));
        Assert.False(File.Exists(m_szDst + ".FDownloaderTmp") || File.Exists(m_szDst + ".FDownloaderIdx") || File.Exists(m_szDst + ".FDownloaderMd5"));
    }

    [Fact]
    public void FDownloader_ResumesFromTheTempFile_ChecksMd5_MovesToDst()
    {
        // A 5000-byte temp file should make the resume request start at byte 5000.
        Partial(m_Data[..5000], m_szMd5);
        FDownloader f = Download(m_szMd5);
        AssertDone(f);
        Assert.Equal(m_Data.Length, f.BytesReceived);
        Assert.Equal(m_Data.Length, f.TotalBytesToReceive);
        Assert.True(m_Server.Asked("/main.obb bytes=5000-"));
    }

    [Fact]
    public void FDownloader_CompleteTempFile_GoodOneReplacesDst_CorruptOneIsFetchedAgain()
    {
        File.WriteAllText(m_szDst, "older version");
        Partial(m_Data, m_szMd5);
        AssertDone(Download(m_szMd5));
        // A complete temp file whose MD5 matches replaces the older destination without any range
        // request.
        Assert.False(m_Server.Asked("/main.obb bytes="));

        byte[] bad = (byte[])m_Data.Clone();
        // Flipping one bit at index 100 breaks the MD5, so the whole file is expected to be
        // fetched again from byte 0.
        bad[100] ^= 1;
        Partial(bad, m_szMd5);
        FDownloader f = Download(m_szMd5);
        AssertDone(f);
        Assert.Equal(m_Data.Length, f.TotalBytesToReceive);
        Assert.True(m_Server.Asked("/main.obb bytes=0-"));
    }

    [Fact]
    public void FDownloader_WrongMd5_FailedRangeRequest_MissingFile_AreErrors()
    {
        // An MD5 that doesn't match the served data fails the download, leaves no destination and
        // truncates the temp file to 0 bytes.
        FDownloader f = Download("00000000000000000000000000000000");
        Assert.Contains("md5", f.error);
        Assert.False(File.Exists(m_szDst));
        Assert.Equal(0, new FileInfo(m_szDst + ".FDownloaderTmp").Length);
        Assert.False(File.Exists(m_szDst + ".FDownloaderMd5") || File.Exists(m_szDst + ".FDownloaderIdx"));

        // Only requests carrying a Range header get 503, and others fall through with false, so
        // the second download fails on its range request.
        m_Server.Hook = c =>
        {
            if (c.Request.Headers["Range"] == null) return false;
            c.Response.StatusCode = 503;
            c.Response.Close();
            return true;
        };
        f = Download(m_szMd5);
        Assert.Contains("503", f.error);
        Assert.False(File.Exists(m_szDst));

        // An empty MD5 for a file the server lacks ends in the server's 404.
        Assert.Contains("404", Download("", "none.obb").error);
    }
}
