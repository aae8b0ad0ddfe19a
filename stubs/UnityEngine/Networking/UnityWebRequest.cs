// Stand-in for the Unity engine: UnityWebRequest with its download handlers, on a real background request (see Web.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        Fetch m_fetch;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        /// <summary>Seconds before the request gives up with "Request timeout"; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_fetch != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            var op = new UnityWebRequestAsyncOperation(this);
            var fetch = new Fetch(url, method, timeout) { onDone = () => Engine.Post(op.Complete) };
            if (downloadHandler != null) downloadHandler.m_fetch = fetch;
            m_fetch = fetch;
            return op;
        }
        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() => SendWebRequest();

        public bool isDone => m_fetch != null && m_fetch.done;
        public bool isNetworkError => isDone && m_fetch.netError != null;
        public bool isHttpError => responseCode >= 400;
        public long responseCode => isDone ? m_fetch.code : 0;
        /// <summary>The system error ("Cannot connect to destination host", ...) or the HTTP status line of an HTTP error.</summary>
        public string error => !isDone ? null : m_fetch.netError ?? (isHttpError ? m_fetch.status : null);
        public float downloadProgress => m_fetch == null ? 0f : m_fetch.progress;

        public string GetResponseHeader(string name) => isDone && m_fetch.headers != null && m_fetch.headers.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => isDone && m_fetch.headers != null ? new Dictionary<string, string>(m_fetch.headers, StringComparer.OrdinalIgnoreCase) : null;

        public void Dispose()
        {
            m_fetch?.Release();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.downloadProgress;
    }

    public class DownloadHandler : IDisposable
    {
        internal Fetch m_fetch;
        public bool isDone => m_fetch != null && m_fetch.done;
        public byte[] data => isDone ? m_fetch.data : null;
        public string text => isDone ? Fetch.Text(m_fetch.data) : null;
        public virtual void Dispose() { m_fetch = null; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_readable;
        Texture2D m_texture;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_readable = readable; }

        /// <summary>The received image, decoded once; null while nothing was received.</summary>
        public Texture2D texture
        {
            get
            {
                var d = data;
                if (m_texture == null && d != null && d.Length > 0)
                {
                    m_texture = new Texture2D(2, 2);
                    m_texture.LoadImage(d, !m_readable);
                }
                return m_texture;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture(!nonReadable) };
    }
}
