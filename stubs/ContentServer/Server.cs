// Stand-in for the app's content server: serves a folder over HTTP on 127.0.0.1 (GET and HEAD) with an ETag
// (hash of the bytes), 304 on If-None-Match and 404 for what it lacks. In .json files the token {server}
// stands for the server's own address, so served lists can link to the server.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ContentServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        readonly string m_root;
        public string Url { get; }
        /// <summary>Paths asked for, in order, with the method ("GET /reeflist.json"); for tests.</summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
        /// <summary>How long each answer takes (a slow network); zero by default.</summary>
        public TimeSpan Delay = TimeSpan.Zero;

        Server(string root, int port)
        {
            m_root = Path.GetFullPath(root);
            Url = "http://127.0.0.1:" + port;
            m_listener.Prefixes.Add(Url + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "content-server" }.Start();
        }

        public static Server Start(string root)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new Server(root, port);
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            var req = ctx.Request; var res = ctx.Response;
            try
            {
                string rel = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
                Requests.Enqueue(req.HttpMethod + " /" + rel);
                Thread.Sleep(Delay);
                string path = Path.GetFullPath(Path.Combine(m_root, rel));
                if ((req.HttpMethod != "GET" && req.HttpMethod != "HEAD")) { res.StatusCode = 405; return; }
                if (!path.StartsWith(m_root) || !File.Exists(path)) { res.StatusCode = 404; return; }
                byte[] bytes = File.ReadAllBytes(path);
                if (path.EndsWith(".json")) bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("{server}", Url));
                string etag = "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"";
                res.Headers["ETag"] = etag;
                if (req.Headers["If-None-Match"] == etag) { res.StatusCode = 304; return; }
                res.ContentLength64 = bytes.Length;
                if (req.HttpMethod == "GET") res.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception) { try { res.StatusCode = 500; } catch (Exception) { } }
            finally { try { res.Close(); } catch (Exception) { } }
        }

        public void Dispose() { try { m_listener.Stop(); m_listener.Close(); } catch (ObjectDisposedException) { } }
    }
}
