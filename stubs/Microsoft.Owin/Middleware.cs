// Stand-in for Microsoft.Owin (Katana): middleware base class, start-up attribute, the app builder and its Use extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Builder;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next) { Next = next; }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType) : this(string.Empty, startupType, "Configuration") { }
        public OwinStartupAttribute(string friendlyName, Type startupType) : this(friendlyName, startupType, "Configuration") { }
        public OwinStartupAttribute(string friendlyName, Type startupType, string methodName)
        {
            FriendlyName = friendlyName;
            StartupType = startupType;
            MethodName = methodName;
        }

        public string FriendlyName { get; }
        public Type StartupType { get; }
        public string MethodName { get; }
    }
}

namespace Microsoft.Owin.Builder
{
    /// <summary>Collects middleware in order; Build chains them, the last one passing on to the host's end of the pipeline.</summary>
    public class AppBuilder : global::Owin.IAppBuilder
    {
        private readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();

        public AppBuilder() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }
        private AppBuilder(IDictionary<string, object> properties) { Properties = properties; }

        public IDictionary<string, object> Properties { get; }

        public global::Owin.IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create(middleware, args ?? new object[0]));
            return this;
        }

        public global::Owin.IAppBuilder New() => new AppBuilder(Properties);

        /// <summary>Builds a Func&lt;IDictionary&lt;string, object&gt;, Task&gt;; the end of the pipeline is taken from
        /// Properties["builder.DefaultApp"] (same type) or answers 404.</summary>
        public object Build(Type returnType)
        {
            // returnType is ignored and the result is always this Func, whereas Katana converts
            // the built pipeline to the requested type.
            var end = Properties.TryGetValue("builder.DefaultApp", out var d) ? d as Func<IDictionary<string, object>, Task> : null;
            OwinMiddleware next = new EndMiddleware(end);
            for (int i = _middleware.Count - 1; i >= 0; i--)
                next = Create(_middleware[i].Item1, _middleware[i].Item2, next);
            var first = next;
            return new Func<IDictionary<string, object>, Task>(env => first.Invoke(new OwinContext(env)));
        }

        /// <summary>
        /// Only OwinMiddleware subclasses and the context-and-next lambda are accepted, and
        /// anything else throws; Katana's builder also adapts other middleware shapes, such as OWIN
        /// environment delegates.
        /// </summary>
        private static OwinMiddleware Create(object middleware, object[] args, OwinMiddleware next)
        {
            if (middleware is Type type)
                return (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(args).ToArray());
            if (middleware is Func<IOwinContext, Func<Task>, Task> func)
                return new LambdaMiddleware(next, func);
            throw new NotSupportedException("Middleware of type " + middleware.GetType() + " is not supported.");
        }

        private sealed class LambdaMiddleware : OwinMiddleware
        {
            private readonly Func<IOwinContext, Func<Task>, Task> _func;
            public LambdaMiddleware(OwinMiddleware next, Func<IOwinContext, Func<Task>, Task> func) : base(next) { _func = func; }
            public override Task Invoke(IOwinContext context) => _func(context, () => Next.Invoke(context));
        }

        private sealed class EndMiddleware : OwinMiddleware
        {
            private readonly Func<IDictionary<string, object>, Task> _end;
            public EndMiddleware(Func<IDictionary<string, object>, Task> end) : base(null) { _end = end; }
            public override Task Invoke(IOwinContext context)
            {
                if (_end != null) return _end(context.Environment);
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}

namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) => app.Use(typeof(T), args);

        public static IAppBuilder Use(this IAppBuilder app, Func<IOwinContext, Func<Task>, Task> handler) => app.Use((object)handler);

        public static void Run(this IAppBuilder app, Func<IOwinContext, Task> handler) => app.Use((object)new Func<IOwinContext, Func<Task>, Task>((c, next) => handler(c)));
    }
}
