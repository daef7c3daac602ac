// Stand-in for IIS (a host program): HttpListener on 127.0.0.1 passes each request to ASP.NET in the site's application
// domain through a SimpleWorkerRequest. Usage: AspNetHost.exe <site folder> [port, default 8080]. The site's bin/ must hold
// AspNetHost.exe (ASP.NET loads the Host class from there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace AspNetHost
{
    [Serializable]
    public class Req
    {
        public string Method, RawPath, Path, Query, Remote, Protocol;
        public int LocalPort;
        public string[][] Headers;
        public byte[] Body;
    }

    [Serializable]
    public class Resp
    {
        public int Status = 200;
        public string Description = "OK";
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body;
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: AspNetHost.exe <site folder> [port]");
                return 1;
            }
            string site = Path.GetFullPath(args[0]);
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + site + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        private static void Serve(Host host, HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var req = new Req
                {
                    Method = request.HttpMethod,
                    RawPath = request.Url.AbsolutePath,
                    Path = Uri.UnescapeDataString(request.Url.AbsolutePath),
                    Query = request.Url.Query.TrimStart('?'),
                    Remote = request.RemoteEndPoint.Address.ToString(),
                    Protocol = "HTTP/" + request.ProtocolVersion,
                    LocalPort = request.LocalEndPoint.Port,
                    Headers = request.Headers.AllKeys.Select(k => new[] { k, request.Headers[k] }).ToArray(),
                    Body = body.ToArray(),
                };
                Resp resp = host.Process(req);
                var response = context.Response;
                response.StatusCode = resp.Status;
                response.StatusDescription = resp.Description;
                foreach (var header in resp.Headers)
                {
                    // ASP.NET's Content-Length, Transfer-Encoding and Connection headers are
                    // dropped, and the length of the whole buffered body is sent instead.
                    if (string.Equals(header[0], "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.Equals(header[0], "Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = header[1];
                    else if (string.Equals(header[0], "Transfer-Encoding", StringComparison.OrdinalIgnoreCase) || string.Equals(header[0], "Connection", StringComparison.OrdinalIgnoreCase)) continue;
                    else response.AddHeader(header[0], header[1]);
                }
                response.ContentLength64 = resp.Body.Length;
                response.OutputStream.Write(resp.Body, 0, resp.Body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }
    }

    /// <summary>Lives in the site's application domain.</summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService() => null;

        public Resp Process(Req req)
        {
            var worker = new Worker(req);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            worker.Resp.Body = worker.Output.ToArray();
            return worker.Resp;
        }
    }

    internal class Worker : SimpleWorkerRequest
    {
        private readonly Req _req;
        public readonly Resp Resp = new Resp();
        public readonly MemoryStream Output = new MemoryStream();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public Worker(Req req) : base(req.Path.TrimStart('/'), req.Query, TextWriter.Null) { _req = req; }

        // A chunked body (HttpClient's JSON posts) comes without Content-Length, which ASP.NET reads the body by.
        private string Header(string name) => _req.Headers.FirstOrDefault(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase))?[1]
            ?? (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase) && _req.Body.Length > 0 ? _req.Body.Length.ToString() : null);

        public override string GetHttpVerbName() => _req.Method;
        public override string GetRawUrl() => _req.RawPath + (_req.Query.Length > 0 ? "?" + _req.Query : "");
        public override string GetUriPath() => _req.Path;
        public override string GetQueryString() => _req.Query;
        public override string GetHttpVersion() => _req.Protocol;
        public override string GetRemoteAddress() => _req.Remote;
        public override string GetLocalAddress() => "127.0.0.1";
        public override int GetLocalPort() => _req.LocalPort;
        public override string GetServerName() => "127.0.0.1";
        public override string GetKnownRequestHeader(int index) => Header(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) => Header(name);
        public override string[][] GetUnknownRequestHeaders() =>
            _req.Headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).Select(h => new[] { h[0], h[1] }).ToArray();
        public override byte[] GetPreloadedEntityBody() => _req.Body;
        public override int GetPreloadedEntityBodyLength() => _req.Body.Length;
        public override int GetTotalEntityBodyLength() => _req.Body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Resp.Status = statusCode;
            Resp.Description = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) => Resp.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
        public override void SendUnknownResponseHeader(string name, string value) => Resp.Headers.Add(new[] { name, value });
        public override void SendResponseFromMemory(byte[] data, int length) => Output.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename)) SendFromStream(file, offset, length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read)) SendFromStream(file, offset, length);
        }

        private void SendFromStream(Stream file, long offset, long length)
        {
            file.Seek(offset, SeekOrigin.Begin);
            var buffer = new byte[length < 0 ? file.Length - offset : length];
            int read = 0, n;
            while (read < buffer.Length && (n = file.Read(buffer, read, buffer.Length - read)) > 0) read += n;
            Output.Write(buffer, 0, read);
        }

        /// <summary>
        /// Flushing does nothing here: all output stays in Output until EndOfRequest and reaches
        /// the client in one piece, whereas IIS sends flushed output to the client while the
        /// request is still running.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() => Done.Set();
    }
}
