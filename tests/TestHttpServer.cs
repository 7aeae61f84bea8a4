// A static file server on 127.0.0.1 (a free port) over a folder, for tests that need an HTTP server.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class TestHttpServer : IDisposable
{
    private readonly HttpListener m_Listener = new HttpListener();
    private readonly string m_szRoot;
    public readonly int Port;
    public int Requests;

    public TestHttpServer(string szRoot, int nPort = 0)
    {
        m_szRoot = szRoot;
        Port = nPort != 0 ? nPort : FreePort();
        m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        m_Listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int nPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return nPort;
    }

    private void Serve()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = m_Listener.GetContext(); } catch (Exception) { return; }
            Interlocked.Increment(ref Requests);
            string szPath = Path.Combine(m_szRoot, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/')));
            if (File.Exists(szPath))
            {
                byte[] data = File.ReadAllBytes(szPath);
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
            }
            else
            {
                ctx.Response.StatusCode = 404;
            }
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        m_Listener.Close();
    }
}
