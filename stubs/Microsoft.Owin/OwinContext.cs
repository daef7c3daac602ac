// Stand-in for Microsoft.Owin (Katana): the OWIN environment wrapped as context, request and response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }

        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
            Authentication = new AuthenticationManager(this);
        }

        public IDictionary<string, object> Environment { get; }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }
        public IAuthenticationManager Authentication { get; }

        public T Get<T>(string key)
        {
            // A stored value of another type gives default(T) here, whereas Katana's Get casts it
            // and throws InvalidCastException.
            return Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }

    public interface IOwinRequest
    {
        IDictionary<string, object> Environment { get; }
        IOwinContext Context { get; }
        string Method { get; set; }
        string Scheme { get; set; }
        string Host { get; }
        PathString PathBase { get; set; }
        PathString Path { get; set; }
        string QueryString { get; set; }
        IReadableStringCollection Query { get; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
        string ContentType { get; }
        string RemoteIpAddress { get; }
        IPrincipal User { get; set; }
        Task<IFormCollection> ReadFormAsync();
        T Get<T>(string key);
        IOwinRequest Set<T>(string key, T value);
    }

    public class OwinRequest : IOwinRequest
    {
        public OwinRequest(IDictionary<string, object> environment) { Environment = environment; }

        public IDictionary<string, object> Environment { get; }
        public IOwinContext Context => new OwinContext(Environment);
        public string Method { get => Get<string>("owin.RequestMethod"); set => Set("owin.RequestMethod", value); }
        /// <summary>
        /// A missing scheme reads as http in this stub, but Katana returns null.
        /// </summary>
        public string Scheme { get => Get<string>("owin.RequestScheme") ?? "http"; set => Set("owin.RequestScheme", value); }
        public string Host => Headers.Get("Host") ?? "localhost";
        public PathString PathBase { get => new PathString(Get<string>("owin.RequestPathBase") ?? ""); set => Set("owin.RequestPathBase", value.Value); }
        /// <summary>
        /// A missing path reads as "/" here; Katana wraps the missing value in a PathString that
        /// has no value.
        /// </summary>
        public PathString Path { get => new PathString(Get<string>("owin.RequestPath") ?? "/"); set => Set("owin.RequestPath", value.Value); }
        public string QueryString { get => Get<string>("owin.RequestQueryString") ?? ""; set => Set("owin.RequestQueryString", value); }
        public IReadableStringCollection Query => new ReadableStringCollection(FormCollection.Parse(QueryString));
        public Uri Uri => new Uri(Scheme + "://" + Host + PathBase.Value + Path.Value + (QueryString.Length > 0 ? "?" + QueryString : ""));
        public IHeaderDictionary Headers
        {
            get
            {
                var raw = Get<IDictionary<string, string[]>>("owin.RequestHeaders");
                // When the environment has no request header dictionary, this stub creates and
                // stores a case-insensitive one; Katana's Headers wraps whatever is stored without
                // creating it.
                if (raw == null) Set("owin.RequestHeaders", raw = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase));
                return new HeaderDictionary(raw);
            }
        }
        public Stream Body { get => Get<Stream>("owin.RequestBody"); set => Set("owin.RequestBody", value); }
        public string ContentType => Headers.Get("Content-Type");
        public string RemoteIpAddress => Get<string>("server.RemoteIpAddress");
        public IPrincipal User { get => Get<IPrincipal>("server.User"); set => Set("server.User", value); }

        public async Task<IFormCollection> ReadFormAsync()
        {
            var form = Get<IFormCollection>("Microsoft.Owin.Form#collection");
            if (form != null) return form;
            string text = "";
            if (Body != null)
            {
                using (var reader = new StreamReader(Body, Encoding.UTF8, true, 4096, true))
                    text = await reader.ReadToEndAsync();
            }
            form = new FormCollection(FormCollection.Parse(text));
            Set("Microsoft.Owin.Form#collection", form);
            return form;
        }

        /// <summary>
        /// As with OwinContext.Get, a value of another type gives default(T) instead of Katana's
        /// cast exception.
        /// </summary>
        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        public IOwinRequest Set<T>(string key, T value) { Environment[key] = value; return this; }
    }

    public interface IOwinResponse
    {
        IDictionary<string, object> Environment { get; }
        IOwinContext Context { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
        void Write(string text);
        void Write(byte[] data);
        Task WriteAsync(string text);
        Task WriteAsync(byte[] data);
    }

    public class OwinResponse : IOwinResponse
    {
        public OwinResponse(IDictionary<string, object> environment) { Environment = environment; }

        public IDictionary<string, object> Environment { get; }
        public IOwinContext Context => new OwinContext(Environment);
        public int StatusCode { get => Environment.TryGetValue("owin.ResponseStatusCode", out var v) && v is int i ? i : 200; set => Environment["owin.ResponseStatusCode"] = value; }
        public string ReasonPhrase { get => Get("owin.ResponseReasonPhrase") as string; set => Environment["owin.ResponseReasonPhrase"] = value; }
        public string ContentType { get => Headers.Get("Content-Type"); set => Headers.Set("Content-Type", value); }
        public long? ContentLength
        {
            get => long.TryParse(Headers.Get("Content-Length"), out var n) ? n : (long?)null;
            set { if (value.HasValue) Headers.Set("Content-Length", value.Value.ToString()); else Headers.Remove("Content-Length"); }
        }
        public IHeaderDictionary Headers
        {
            get
            {
                var raw = Get("owin.ResponseHeaders") as IDictionary<string, string[]>;
                // Missing response headers are created and stored here too, which Katana does not
                // do.
                if (raw == null) Environment["owin.ResponseHeaders"] = raw = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                return new HeaderDictionary(raw);
            }
        }
        public Stream Body { get => Get("owin.ResponseBody") as Stream; set => Environment["owin.ResponseBody"] = value; }

        public void Write(string text) => Write(Encoding.UTF8.GetBytes(text));
        public void Write(byte[] data) => Body.Write(data, 0, data.Length);
        public Task WriteAsync(string text) => WriteAsync(Encoding.UTF8.GetBytes(text));
        public Task WriteAsync(byte[] data) => Body.WriteAsync(data, 0, data.Length);

        private object Get(string key) => Environment.TryGetValue(key, out var v) ? v : null;
    }
}
