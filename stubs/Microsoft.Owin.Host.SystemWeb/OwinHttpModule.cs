// Stand-in for Microsoft.Owin.Host.SystemWeb (Katana): an IHttpModule (register it in Web.config) that builds the OWIN
// pipeline once from the start-up class and runs it for each request at AuthenticateRequest. A request that a middleware
// answers is written out and completed; a request that reaches the end of the pipeline goes on to the ASP.NET handler
// with the user the middleware set, and the middleware's code after "next" runs when the request ends.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Builder;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        private const string EnvironmentKey = "owin.Environment";
        private const string PassThroughKey = "Microsoft.Owin.Host.SystemWeb.PassThrough";
        private const string EndOfRequestKey = "Microsoft.Owin.Host.SystemWeb.EndOfRequest";
        private const string PipelineKey = "Microsoft.Owin.Host.SystemWeb.Pipeline";

        private static readonly object BuildLock = new object();
        private static Func<IDictionary<string, object>, Task> _app;

        public void Init(HttpApplication application)
        {
            // The whole pipeline runs at AuthenticateRequest here, unlike Katana, where middleware
            // runs at PreHandlerExecute by default unless stage markers move it earlier.
            application.AuthenticateRequest += (s, e) => OnAuthenticateRequest(application);
            application.EndRequest += (s, e) => OnEndRequest(application.Context);
        }

        public void Dispose() { }

        private static Func<IDictionary<string, object>, Task> App
        {
            get
            {
                lock (BuildLock)
                {
                    if (_app != null) return _app;
                    var builder = new AppBuilder();
                    builder.Properties["host.AppName"] = HttpRuntime.AppDomainAppId ?? "";
                    builder.Properties["builder.DefaultApp"] = new Func<IDictionary<string, object>, Task>(ReachEnd);
                    MethodInfo configuration = FindStartup();
                    if (configuration != null)
                        configuration.Invoke(configuration.IsStatic ? null : Activator.CreateInstance(configuration.DeclaringType), new object[] { builder });
                    return _app = (Func<IDictionary<string, object>, Task>)builder.Build(typeof(Func<IDictionary<string, object>, Task>));
                }
            }
        }

        /// <summary>The end of the OWIN pipeline: marks the request for ASP.NET and waits until the request ends.</summary>
        private static Task ReachEnd(IDictionary<string, object> environment)
        {
            var end = (TaskCompletionSource<object>)environment[EndOfRequestKey];
            ((TaskCompletionSource<object>)environment[PassThroughKey]).TrySetResult(null);
            return end.Task;
        }

        private static void OnAuthenticateRequest(HttpApplication application)
        {
            var app = App;
            HttpContext context = application.Context;
            var environment = CreateEnvironment(context);
            var passThrough = (TaskCompletionSource<object>)environment[PassThroughKey];
            context.Items[EnvironmentKey] = environment;

            // The pipeline runs on the thread pool so that its awaits never wait for this request thread.
            Task pipeline = Task.Run(() => app(environment));
            context.Items[PipelineKey] = pipeline;
            Task.WaitAny(pipeline, passThrough.Task);

            if (passThrough.Task.IsCompleted)
            {
                if (environment.TryGetValue("server.User", out var user) && user is IPrincipal principal && principal != context.User)
                    context.User = principal;
                return;
            }
            pipeline.GetAwaiter().GetResult();
            WriteResponse(context, environment);
            application.CompleteRequest();
        }

        private static void OnEndRequest(HttpContext context)
        {
            if (!(context.Items[EnvironmentKey] is IDictionary<string, object> environment)) return;
            ((TaskCompletionSource<object>)environment[EndOfRequestKey]).TrySetResult(null);
            (context.Items[PipelineKey] as Task)?.Wait(TimeSpan.FromSeconds(30));
        }

        private static IDictionary<string, object> CreateEnvironment(HttpContext context)
        {
            HttpRequest request = context.Request;
            var headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers.AllKeys) headers[name] = request.Headers.GetValues(name);
            string pathBase = request.ApplicationPath == "/" ? "" : request.ApplicationPath;
            string path = request.AppRelativeCurrentExecutionFilePath.Substring(1) + request.PathInfo;
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.Version"] = "1.0",
                ["owin.RequestMethod"] = request.HttpMethod,
                ["owin.RequestScheme"] = request.Url.Scheme,
                ["owin.RequestPathBase"] = pathBase,
                ["owin.RequestPath"] = path,
                ["owin.RequestQueryString"] = request.Url.Query.TrimStart('?'),
                ["owin.RequestProtocol"] = request.ServerVariables["SERVER_PROTOCOL"] ?? "HTTP/1.1",
                ["owin.RequestHeaders"] = headers,
                ["owin.RequestBody"] = request.InputStream,
                ["owin.ResponseHeaders"] = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase),
                ["owin.ResponseBody"] = new MemoryStream(),
                ["server.User"] = context.User,
                ["server.RemoteIpAddress"] = request.UserHostAddress,
                ["System.Web.HttpContextBase"] = new HttpContextWrapper(context),
                [PassThroughKey] = new TaskCompletionSource<object>(),
                [EndOfRequestKey] = new TaskCompletionSource<object>(),
            };
        }

        private static void WriteResponse(HttpContext context, IDictionary<string, object> environment)
        {
            HttpResponse response = context.Response;
            response.StatusCode = environment.TryGetValue("owin.ResponseStatusCode", out var status) && status is int code ? code : 200;
            if (environment.TryGetValue("owin.ResponseReasonPhrase", out var reason) && reason is string phrase) response.StatusDescription = phrase;
            foreach (var header in (IDictionary<string, string[]>)environment["owin.ResponseHeaders"])
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = header.Value.FirstOrDefault();
                else if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                else if (string.Equals(header.Key, "Cache-Control", StringComparison.OrdinalIgnoreCase)) response.CacheControl = header.Value.FirstOrDefault();
                else foreach (string value in header.Value) response.AppendHeader(header.Key, value);
            }
            // The response body is buffered in memory and written only after the pipeline has
            // finished, unlike Katana, where owin.ResponseBody writes through to the ASP.NET
            // response as the middleware writes.
            var body = (MemoryStream)environment["owin.ResponseBody"];
            response.BinaryWrite(body.ToArray());
        }

        /// <summary>appSettings "owin:appStartup" (a type name), else [assembly: OwinStartup], else a class named Startup.</summary>
        private static MethodInfo FindStartup()
        {
            if (string.Equals(ConfigurationManager.AppSettings["owin:AutomaticAppStartup"], "false", StringComparison.OrdinalIgnoreCase)) return null;
            var assemblies = LoadBinAssemblies();
            // The setting is read only as a type name here, unlike Katana, which also matches it
            // against the friendly name of an OwinStartup attribute. A friendly name set here
            // throws the not-found error.
            string configured = ConfigurationManager.AppSettings["owin:appStartup"];
            if (!string.IsNullOrEmpty(configured))
            {
                Type type = Type.GetType(configured) ?? assemblies.Select(a => a.GetType(configured)).FirstOrDefault(t => t != null);
                if (type == null) throw new InvalidOperationException("The OWIN start-up class '" + configured + "' was not found.");
                return ConfigurationMethod(type, "Configuration");
            }
            foreach (var assembly in assemblies)
            {
                foreach (var attribute in assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false).Cast<OwinStartupAttribute>())
                    if (string.IsNullOrEmpty(attribute.FriendlyName)) return ConfigurationMethod(attribute.StartupType, attribute.MethodName);
            }
            foreach (var assembly in assemblies)
            {
                Type type = assembly.GetType(assembly.GetName().Name + ".Startup") ?? assembly.GetType("Startup");
                if (type != null) return ConfigurationMethod(type, "Configuration");
            }
            return null;
        }

        private static MethodInfo ConfigurationMethod(Type type, string name)
        {
            return type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, new[] { typeof(global::Owin.IAppBuilder) }, null)
                ?? throw new InvalidOperationException("The OWIN start-up class '" + type + "' has no method " + name + "(IAppBuilder).");
        }

        private static List<Assembly> LoadBinAssemblies()
        {
            var result = new List<Assembly>();
            string bin = HttpRuntime.BinDirectory;
            if (bin == null || !Directory.Exists(bin)) return result;
            foreach (string file in Directory.GetFiles(bin, "*.dll"))
            {
                try { result.Add(Assembly.Load(AssemblyName.GetAssemblyName(file))); }
                catch (BadImageFormatException) { }
                catch (FileLoadException) { }
                catch (FileNotFoundException) { }
            }
            return result;
        }
    }
}
