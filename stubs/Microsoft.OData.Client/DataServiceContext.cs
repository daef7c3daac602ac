// Stand-in for Microsoft.OData.Client (Microsoft.OData.Client): DataServiceContext, DataServiceQuery<T> and
// DataServiceQuerySingle<T>. A query is an IQueryable: enumerating it GETs the entity set (with its added query
// options) as OData v4 JSON, reads the "value" rows into the client classes, and runs the LINQ operators applied to
// the query on those rows. BuildingRequest lets the caller add headers to each request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.OData.Edm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.OData.Client
{
    public enum ODataProtocolVersion { V4, V401 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class KeyAttribute : Attribute
    {
        public KeyAttribute(string keyName) { KeyNames = new[] { keyName }; }
        public KeyAttribute(params string[] keyNames) { KeyNames = keyNames; }
        public string[] KeyNames { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum)]
    public sealed class OriginalNameAttribute : Attribute
    {
        public OriginalNameAttribute(string originalName) { OriginalName = originalName; }
        public string OriginalName { get; }
    }

    public abstract class BaseEntityType
    {
        protected internal DataServiceContext Context { get; set; }
    }

    public class BuildingRequestEventArgs : EventArgs
    {
        internal BuildingRequestEventArgs(string method, Uri requestUri)
        {
            Method = method;
            RequestUri = requestUri;
        }

        public string Method { get; set; }
        public Uri RequestUri { get; set; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
    }

    public class DataServiceClientFormat
    {
        public Func<IEdmModel> LoadServiceModel { get; set; }
        public IEdmModel ServiceModel { get; private set; }

        /// <summary>JSON with the model from LoadServiceModel (which must be set first).</summary>
        public void UseJson()
        {
            if (LoadServiceModel == null) throw new InvalidOperationException("Set LoadServiceModel (or pass a model) before calling UseJson.");
            ServiceModel = LoadServiceModel();
        }

        public void UseJson(IEdmModel serviceModel) => ServiceModel = serviceModel ?? throw new ArgumentNullException(nameof(serviceModel));
    }

    public class DataServiceQueryException : InvalidOperationException
    {
        /// <summary>
        /// The library's exception gives the status through its Response and the body through an
        /// inner DataServiceClientException; this stub keeps the status in its own property and the
        /// body as the message.
        /// </summary>
        public DataServiceQueryException(string message, int statusCode) : base(message) { StatusCode = statusCode; }
        public int StatusCode { get; }
    }

    public class DataServiceContext
    {
        static readonly HttpClient Http = new HttpClient();
        readonly List<KeyValuePair<string, object>> _added = new List<KeyValuePair<string, object>>();

        public DataServiceContext(Uri serviceRoot) : this(serviceRoot, ODataProtocolVersion.V4) { }

        public DataServiceContext(Uri serviceRoot, ODataProtocolVersion maxProtocolVersion)
        {
            var text = serviceRoot.OriginalString;
            BaseUri = new Uri(text.EndsWith("/") ? text : text + "/");
            MaxProtocolVersion = maxProtocolVersion;
        }

        public Uri BaseUri { get; }
        public ODataProtocolVersion MaxProtocolVersion { get; }
        public DataServiceClientFormat Format { get; } = new DataServiceClientFormat();
        /// <summary>
        /// The library uses ResolveName and ResolveType for type names on the wire; this stub
        /// stores them but never calls them, and rows are read by Json.NET by property name, so
        /// OriginalNameAttribute and the service model play no part.
        /// </summary>
        public Func<Type, string> ResolveName { get; set; }
        public Func<string, Type> ResolveType { get; set; }

        public event EventHandler<BuildingRequestEventArgs> BuildingRequest;

        public DataServiceQuery<T> CreateQuery<T>(string entitySetName) => new DataServiceQuery<T>(this, entitySetName);

        /// <summary>Tracks a new entity for the set; this client reads only, so nothing is sent for it.</summary>
        public void AddObject(string entitySetName, object entity) => _added.Add(new KeyValuePair<string, object>(entitySetName, entity));

        internal async Task<List<T>> GetRowsAsync<T>(string relativePath)
        {
            var e = new BuildingRequestEventArgs("GET", new Uri(BaseUri, relativePath));
            BuildingRequest?.Invoke(this, e);
            using (var request = new HttpRequestMessage(HttpMethod.Get, e.RequestUri))
            {
                request.Headers.Add("Accept", "application/json;odata.metadata=minimal");
                request.Headers.Add("OData-Version", MaxProtocolVersion == ODataProtocolVersion.V401 ? "4.01" : "4.0");
                foreach (var h in e.Headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) throw new DataServiceQueryException(body, (int)response.StatusCode);
                    var token = JToken.Parse(body);
                    var rows = token is JObject o && o["value"] is JArray a ? (IEnumerable<JToken>)a : new[] { token };
                    var serializer = JsonSerializer.Create(new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore });
                    // The library tracks materialized entities by key and by default hands back
                    // the already tracked instance for a repeated row; this stub builds new
                    // objects on every read.
                    return rows.Select(r =>
                    {
                        if (r is JObject ro) foreach (var p in ro.Properties().Where(p => p.Name.Contains("@")).ToList()) p.Remove();
                        return r.ToObject<T>(serializer);
                    }).ToList();
                }
            }
        }
    }

    public static class Serializer
    {
        /// <summary>The key segment "(value)" or "(Name1=value1,Name2=value2)" with OData literals.</summary>
        public static string GetKeyString(DataServiceContext context, IDictionary<string, object> keys)
        {
            if (keys.Count == 1) return "(" + Literal(keys.Values.First()) + ")";
            return "(" + string.Join(",", keys.Select(k => k.Key + "=" + Literal(k.Value))) + ")";
        }

        internal static string Literal(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return "'" + Uri.EscapeDataString(s.Replace("'", "''")) + "'";
                case bool b: return b ? "true" : "false";
                case DateTimeOffset d: return d.ToString("o", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }
    }

    public class DataServiceQuery<T> : IOrderedQueryable<T>
    {
        readonly List<KeyValuePair<string, string>> _options;

        internal DataServiceQuery(DataServiceContext context, string path, List<KeyValuePair<string, string>> options = null)
        {
            Context = context;
            Path = path;
            _options = options ?? new List<KeyValuePair<string, string>>();
            Expression = Expression.Constant(this);
            Provider = new QueryProvider(this);
        }

        public DataServiceContext Context { get; }
        public string Path { get; }
        public Uri RequestUri => new Uri(Context.BaseUri, RelativeUri);
        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider { get; }

        string RelativeUri => Path + (_options.Count == 0 ? "" : "?" + string.Join("&", _options.Select(o => Uri.EscapeDataString(o.Key) + "=" + Uri.EscapeDataString(o.Value))));

        /// <summary>A copy of the query with name=value added to its query string.</summary>
        public DataServiceQuery<T> AddQueryOption(string name, object value) =>
            new DataServiceQuery<T>(Context, Path, new List<KeyValuePair<string, string>>(_options) { new KeyValuePair<string, string>(name, Convert.ToString(value, CultureInfo.InvariantCulture)) });

        public string GetKeyPath(string keyString) => Path + keyString;

        public string GetPath(string nextSegment) => nextSegment == null ? Path : Path + "/" + nextSegment;

        public Task<IEnumerable<T>> ExecuteAsync() => FetchAsync().ContinueWith(t => (IEnumerable<T>)t.Result);

        public IEnumerable<T> Execute() => FetchAsync().GetAwaiter().GetResult();

        internal Task<List<T>> FetchAsync() => Context.GetRowsAsync<T>(RelativeUri);

        public IEnumerator<T> GetEnumerator() => Execute().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => RequestUri.ToString();

        /// <summary>Runs LINQ operators applied to the query on the rows the service returns.</summary>
        sealed class QueryProvider : IQueryProvider
        {
            readonly DataServiceQuery<T> _root;
            public QueryProvider(DataServiceQuery<T> root) { _root = root; }

            public IQueryable CreateQuery(Expression expression) =>
                (IQueryable)Activator.CreateInstance(typeof(EnumerableQuery<>).MakeGenericType(ElementOf(expression.Type)), Rewrite(expression));

            public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new EnumerableQuery<TElement>(Rewrite(expression));

            /// <summary>
            /// The library translates supported operators into $filter, $orderby, $top and like
            /// options in the request URI; here the whole set, with only the AddQueryOption
            /// options, is fetched and every operator runs in memory, with a new GET each time the
            /// query is enumerated or executed.
            /// </summary>
            public object Execute(Expression expression) => Expression.Lambda(Rewrite(expression)).Compile().DynamicInvoke();

            public TResult Execute<TResult>(Expression expression) => (TResult)Execute(expression);

            Expression Rewrite(Expression expression) => new RootReplacer(_root).Visit(expression);

            static Type ElementOf(Type t) => t.GetInterfaces().Concat(new[] { t }).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
        }

        sealed class RootReplacer : ExpressionVisitor
        {
            readonly DataServiceQuery<T> _root;
            public RootReplacer(DataServiceQuery<T> root) { _root = root; }

            protected override Expression VisitConstant(ConstantExpression node) =>
                node.Value is DataServiceQuery<T> q ? Expression.Constant(q.Execute().AsQueryable()) : base.VisitConstant(node);
        }
    }

    public class DataServiceQuerySingle<T>
    {
        public DataServiceQuerySingle(DataServiceContext context, string path) : this(context, path, true) { }

        public DataServiceQuerySingle(DataServiceContext context, string path, bool isComposable)
        {
            Context = context;
            Path = path;
            IsComposable = isComposable;
        }

        public DataServiceQuerySingle(DataServiceQuerySingle<T> query) : this(query.Context, query.Path, query.IsComposable) { }

        public DataServiceContext Context { get; }
        public string Path { get; }
        public bool IsComposable { get; }
        public Uri RequestUri => new Uri(Context.BaseUri, Path);

        public string GetPath(string nextSegment) => nextSegment == null ? Path : Path + "/" + nextSegment;

        public async Task<T> GetValueAsync() => (await Context.GetRowsAsync<T>(Path).ConfigureAwait(false)).FirstOrDefault();

        public T GetValue() => GetValueAsync().GetAwaiter().GetResult();
    }
}
