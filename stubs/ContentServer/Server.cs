// Stand-in for the app's content server: serves a folder over HTTP on 127.0.0.1 (GET and HEAD) with an ETag
// (hash of the bytes; none while ETags is off), 304 on If-None-Match and 404 for what it lacks. In .json files the token {server}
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
        // A plain socket listener, one request a connection: HttpListener's managed accept loop can crash the process
        // when it is closed while a connection comes in, and tests start and stop servers often.
        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string m_root;
        public string Url { get; }
        /// <summary>Paths asked for, in order, with the method ("GET /reeflist.json"); for tests.</summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
        /// <summary>How long each answer takes (a slow network); zero by default.</summary>
        public TimeSpan Delay = TimeSpan.Zero;
        /// <summary>Whether answers carry the ETag (a server may send none); on by default.</summary>
        public bool ETags = true;

        Server(string root)
        {
            m_root = Path.GetFullPath(root);
            m_listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true, Name = "content-server" }.Start();
        }

        public static Server Start(string root) => new Server(root);

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => { using (client) Answer(client.GetStream()); });
            }
        }

        void Answer(NetworkStream stream)
        {
            try
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                string method = request[0], ifNoneMatch = null, line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    if (line.StartsWith("If-None-Match:", StringComparison.OrdinalIgnoreCase)) ifNoneMatch = line.Substring(14).Trim();
                string rel = Uri.UnescapeDataString(request.Length > 1 ? request[1].Split('?')[0] : "/").TrimStart('/');
                Requests.Enqueue(method + " /" + rel);
                Thread.Sleep(Delay);
                string path = Path.GetFullPath(Path.Combine(m_root, rel));
                if (method != "GET" && method != "HEAD") { Reply(stream, "405 Method Not Allowed"); return; }
                if (!path.StartsWith(m_root) || !File.Exists(path)) { Reply(stream, "404 Not Found"); return; }
                byte[] bytes = File.ReadAllBytes(path);
                if (path.EndsWith(".json")) bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("{server}", Url));
                string etag = "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"";
                if (ifNoneMatch == etag) { Reply(stream, "304 Not Modified", etag); return; }
                Reply(stream, "200 OK", ETags ? etag : null, bytes, method == "GET");
            }
            catch (Exception) { }
        }

        static void Reply(Stream stream, string status, string etag = null, byte[] body = null, bool sendBody = false)
        {
            string head = "HTTP/1.1 " + status + "\r\n" + (etag != null ? "ETag: " + etag + "\r\n" : "") +
                "Content-Length: " + (body?.Length ?? 0) + "\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
            if (sendBody) stream.Write(body);
        }

        public void Dispose() => m_listener.Stop();
    }
}
