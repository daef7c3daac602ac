using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace MonitoringService.Tests
{
    /// <summary>
    /// Plays the web service's part on a free 127.0.0.1 port for the four endpoints the service calls:
    /// Token, GetWindowsFolderList, ProcessXmlChunk and StartArchiving2. Every request is recorded.
    /// </summary>
    public sealed class FakeWebService : IDisposable
    {
        public sealed class Request
        {
            public string Method, Path, Authorization, Body;
            public DateTime At;
        }

        readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        /// <summary>The folder list returned by GetWindowsFolderList.</summary>
        public object Folders = new object[0];
        int _tokens, _same;

        public FakeWebService()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                // A service process that stops mid-request resets its connection; that request is dropped.
                try { Answer(context); } catch (Exception e) when (e is IOException || e is HttpListenerException) { }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = new Request
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath,
                Authorization = context.Request.Headers["Authorization"],
                Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                At = DateTime.Now
            };
            Requests.Enqueue(request);
            string reply = null;
            if (request.Path == "/Token")
                reply = JsonConvert.SerializeObject(new { access_token = "token-" + Interlocked.Increment(ref _tokens), token_type = "bearer", expires_in = 86399 });
            else if (request.Path == "/breeze/master/0/GetWindowsFolderList")
                reply = JsonConvert.SerializeObject(Folders);
            else if (request.Path.EndsWith("/ProcessXmlChunk"))
            {
                // As PostDataController does: a JSON string, "Success: <guid>" or "Error: <message>". The first two
                // "Same" records get one GUID, which the service takes for a stalled watcher.
                var chunk = (string)Newtonsoft.Json.Linq.JObject.Parse(request.Body)["XmlChunk"];
                reply = JsonConvert.SerializeObject(chunk.Contains("Rejected") ? "Error: Unknown Application Id: XX" : chunk.Contains("Missing") ? "Error: Specified File in XML does not exist."
                    : chunk.Contains("Lsa") ? "Error: The Local Security Authority cannot be contacted"
                    : "Success: " + (chunk.Contains("Same") && Interlocked.Increment(ref _same) <= 2 ? Guid.Empty : Guid.NewGuid()));
            }
            if (reply == null)
                context.Response.StatusCode = 204;
            else
            {
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        public void Dispose() { _listener.Close(); }
    }
}
