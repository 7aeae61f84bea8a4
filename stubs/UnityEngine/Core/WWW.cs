// Stand-in for the Unity engine's WWW and WWWForm: really reads file:// URLs and plain paths from disk
// and http(s):// URLs with HttpClient, in the background; the result shows on a later frame (isDone,
// bytes, text, error such as "404 Not Found" or a connection failure).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        readonly int m_CreatedFrame;
        Task m_Task;

        // Written by the background task.
        volatile int m_Received;
        volatile int m_Expected = -1;
        volatile bool m_TaskDone;
        byte[] m_TaskBytes;
        string m_TaskError;
        Dictionary<string, string> m_TaskHeaders = new Dictionary<string, string>();

        // Seen by the game: set on the main thread at the start of a frame.
        bool m_IsDone;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        AssetBundle m_AssetBundle;
        bool m_AssetBundleMade;
        Texture2D m_Texture;
        bool m_Disposed;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url ?? "";
            m_CreatedFrame = Time.frameCount;
            m_Task = Task.Run(() => Fetch(postData, headers));
            Runtime.AddPoller(Poll);
        }

        public string url { get { return m_Url; } }
        public bool isDone { get { return m_IsDone; } }
        public override bool keepWaiting { get { return !m_IsDone; } }
        public string error { get { return m_IsDone ? m_Error : null; } }
        public byte[] bytes { get { return m_IsDone ? m_Bytes : new byte[0]; } }
        public string text { get { return m_IsDone ? DecodeText(m_Bytes) : ""; } }
        public int bytesDownloaded { get { return m_IsDone ? m_Bytes.Length : m_Received; } }
        public Dictionary<string, string> responseHeaders { get { return m_IsDone ? m_Headers : new Dictionary<string, string>(); } }
        /// <summary>
        /// This stub reports 0 until the whole request is done and then 1; Unity reports how much
        /// of the upload has been sent as it goes.
        /// </summary>
        public float uploadProgress { get { return m_IsDone ? 1f : 0f; } }

        public float progress
        {
            get
            {
                if (m_IsDone) return 1f;
                int expected = m_Expected;
                if (expected <= 0) return 0f;
                return Math.Min(0.99f, (float)m_Received / expected);
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!m_IsDone || m_Error != null) return null;
                if (!m_AssetBundleMade)
                {
                    m_AssetBundleMade = true;
                    m_AssetBundle = AssetBundle.FromBytes(m_Bytes, "www:" + m_Url, Path.GetFileName(m_Url), 0ul);
                }
                return m_AssetBundle;
            }
        }

        public Texture2D texture
        {
            get
            {
                if ((object)m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    if (m_IsDone && m_Error == null) m_Texture.LoadImage(m_Bytes);
                }
                return m_Texture;
            }
        }

        public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }
        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            m_Cancel.Cancel();
        }

        static string DecodeText(byte[] data)
        {
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                return Encoding.UTF8.GetString(data, 3, data.Length - 3);
            return Encoding.UTF8.GetString(data);
        }

        bool Poll()
        {
            if (m_Disposed) return true;
            if (Time.frameCount <= m_CreatedFrame || !m_TaskDone) return false;
            m_Bytes = m_TaskBytes ?? new byte[0];
            m_Error = m_TaskError;
            m_Headers = m_TaskHeaders;
            m_IsDone = true;
            return true;
        }

        // Path on disk for file:// URLs and plain paths; null for network URLs.
        static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return Uri.UnescapeDataString(url.Substring(7));
            if (url.Contains("://")) return null;
            return url;
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                string path = LocalPath(m_Url);
                if (path != null)
                {
                    if (!File.Exists(path)) m_TaskError = "Couldn't open file " + path;
                    else
                    {
                        m_TaskBytes = await File.ReadAllBytesAsync(path, m_Cancel.Token);
                        m_Received = m_TaskBytes.Length;
                    }
                    return;
                }
                if (!m_Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !m_Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    m_TaskError = "Unsupported protocol";
                    return;
                }
                HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                {
                    Dictionary<string, string> hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    hs["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    m_TaskHeaders = hs;
                    long? len = resp.Content.Headers.ContentLength;
                    if (len.HasValue) m_Expected = (int)len.Value;
                    MemoryStream ms = new MemoryStream();
                    using (Stream s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token))
                    {
                        byte[] buf = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            m_Received += n;
                        }
                    }
                    m_TaskBytes = ms.ToArray();
                    if (!resp.IsSuccessStatusCode) m_TaskError = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                m_TaskError = "Aborted";
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                m_TaskError = string.IsNullOrEmpty(inner.Message) ? "Cannot connect to destination host" : inner.Message;
            }
            finally
            {
                m_TaskDone = true;
            }
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? "")));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents ?? new byte[0]));
        }

        public Dictionary<string, string> headers
        {
            // This stub always gives the URL-encoded type and folds binary fields into the
            // URL-encoded body as UTF-8 text; Unity's WWWForm switches to multipart/form-data once
            // AddBinaryData has been used.
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, byte[]> f in m_Fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value)));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
