// Stand-in for the Unity engine: WWW and Ping, on a real background request (HttpClient for http(s), the disk for file://).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // One request running in the background; isDone flips from that thread once the result is published.
    internal sealed class Fetch
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        volatile bool m_done;
        public Action onDone;
        public byte[] data;
        public long code, received, length = -1;
        public string status, reason, netError;
        public Dictionary<string, string> headers;

        public bool done => m_done;
        public float progress => m_done ? 1f : length > 0 ? (float)Interlocked.Read(ref received) / length : 0f;

        public Fetch(string url, string method, int timeoutSeconds)
        {
            if (timeoutSeconds > 0) m_cancel.CancelAfter(timeoutSeconds * 1000);
            Task.Run(() => Run(url, method));
        }

        async Task Run(string url, string method)
        {
            byte[] body = null; long c = 0; string st = null, re = null, err = null;
            Dictionary<string, string> h = null;
            var token = m_cancel.Token;
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = url.Substring(7);
                    if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
                    body = await File.ReadAllBytesAsync(path, token);
                    length = received = body.Length;
                }
                else
                {
                    using var req = new HttpRequestMessage(new HttpMethod(method), url);
                    using var resp = await s_client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token);
                    c = (long)resp.StatusCode; re = resp.ReasonPhrase;
                    st = "HTTP/" + resp.Version + " " + c + " " + re;
                    h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var kv in resp.Headers) h[kv.Key] = string.Join(", ", kv.Value);
                    foreach (var kv in resp.Content.Headers) h[kv.Key] = string.Join(", ", kv.Value);
                    length = resp.Content.Headers.ContentLength ?? -1;
                    using var stream = await resp.Content.ReadAsStreamAsync(token);
                    var ms = new MemoryStream();
                    var buf = new byte[65536];
                    for (int n; (n = await stream.ReadAsync(buf, 0, buf.Length, token)) > 0;) { ms.Write(buf, 0, n); Interlocked.Add(ref received, n); }
                    body = ms.ToArray();
                }
            }
            catch (Exception e)
            {
                err = token.IsCancellationRequested ? "Request timeout"
                    : e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host"
                    : (e.InnerException as SocketException ?? e as SocketException)?.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host"
                    : e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
                body = null; h = null;
            }
            Publish(body, c, st, re, err, h);
        }

        void Publish(byte[] body, long c, string st, string re, string err, Dictionary<string, string> h)
        {
            lock (m_cancel)
            {
                if (m_done) return;
                data = body; code = c; status = st; reason = re; netError = err; headers = h;
                m_done = true;
            }
            onDone?.Invoke();
        }

        public void Abort()
        {
            Publish(null, 0, null, null, "Request aborted", null);
            m_cancel.Cancel();
        }

        public void Release() { Abort(); data = null; }

        public static string Text(byte[] d) => d == null ? "" :
            d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? Encoding.UTF8.GetString(d, 3, d.Length - 3) : Encoding.UTF8.GetString(d);
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public class WWW : CustomYieldInstruction, IDisposable
    {
        Fetch m_fetch;
        AssetBundle m_bundle;
        bool m_bundleRead;

        public WWW(string url) { this.url = url; m_fetch = new Fetch(url, "GET", 0); }

        public string url { get; }
        public bool isDone => m_fetch.done;
        public override bool keepWaiting => !isDone;
        public float progress => m_fetch.progress;
        public int size => bytes.Length;
        /// <summary>Null on success; "404 Not Found" on an HTTP error; the connection error otherwise.</summary>
        public string error => !isDone ? null : m_fetch.netError ?? (m_fetch.code >= 400 ? m_fetch.code + " " + m_fetch.reason : null);
        public byte[] bytes => isDone && m_fetch.data != null ? m_fetch.data : new byte[0];
        public string text => isDone ? Fetch.Text(m_fetch.data) : "";

        /// <summary>The response headers (case-insensitive) with Unity's "STATUS" line; empty for files and before a response.</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!isDone || m_fetch.headers == null) return h;
                foreach (var kv in m_fetch.headers) h[kv.Key] = kv.Value;
                h["STATUS"] = m_fetch.status;
                return h;
            }
        }

        /// <summary>A new texture on every read, as Unity's; null while nothing was received.</summary>
        public Texture2D texture => MakeTexture(false);
        public Texture2D textureNonReadable => MakeTexture(true);
        Texture2D MakeTexture(bool nonReadable)
        {
            if (!isDone || m_fetch.data == null || m_fetch.data.Length == 0) return null;
            var tex = new Texture2D(2, 2);
            tex.LoadImage(m_fetch.data, nonReadable);
            return tex;
        }

        /// <summary>The bundle in the downloaded data, loaded once per WWW (null on error or when the data is no bundle).</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_bundleRead && isDone && error == null && m_fetch.data != null)
                {
                    m_bundleRead = true;
                    string dir = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Path.GetDirectoryName(url.Substring(7)) : null;
                    m_bundle = AssetBundle.Open(m_fetch.data, dir, url);
                }
                return m_bundle;
            }
        }

        /// <summary>Unity's: every later read of the request throws.</summary>
        public void Dispose() { m_fetch?.Release(); m_fetch = null; }

        /// <summary>Form-style escaping in UTF-8: "Fish & Chips" gives "Fish+%26+Chips".</summary>
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    /// <summary>Answers only for loopback addresses (127.x.x.x, ::1); any other address never answers, as offline.</summary>
    public sealed class Ping
    {
        volatile int m_time = -1;
        volatile bool m_done;
        public Ping(string address)
        {
            if (!IPAddress.TryParse(address, out var a) && IPEndPoint.TryParse(address, out var ep)) a = ep.Address;
            if (a == null || !IPAddress.IsLoopback(a)) return;
            Task.Run(() =>
            {
                // The time stays -1 unless the answer came back.
                try { var r = new System.Net.NetworkInformation.Ping().Send(a, 1000); if (r.Status == System.Net.NetworkInformation.IPStatus.Success) m_time = (int)r.RoundtripTime; }
                catch (Exception) { }
                m_done = true;
            });
        }
        public bool isDone => m_done;
        public int time => m_time;
    }
}
