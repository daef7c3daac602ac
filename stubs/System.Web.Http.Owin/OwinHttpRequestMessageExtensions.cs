// Stand-in for System.Web.Http.Owin (Microsoft.AspNet.WebApi.Owin): the OWIN context of a Web API request.
// Under System.Web the environment is the one the OWIN module (Microsoft.Owin.Host.SystemWeb) keeps in HttpContext.Items.
using System.Collections.Generic;
using System.Web;
using Microsoft.Owin;

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        private const string OwinContextKey = "MS_OwinContext";
        private const string OwinEnvironmentKey = "MS_OwinEnvironment";
        private const string HttpContextKey = "MS_HttpContext";

        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.Properties.TryGetValue(OwinContextKey, out var context) && context is IOwinContext owinContext) return owinContext;
            IDictionary<string, object> environment = null;
            if (request.Properties.TryGetValue(OwinEnvironmentKey, out var env)) environment = env as IDictionary<string, object>;
            // Unlike System.Web.Http.Owin, which reads only the MS_OwinContext and
            // MS_OwinEnvironment properties, this stub also falls back to the OWIN environment
            // kept in HttpContext.Items.
            if (environment == null && request.Properties.TryGetValue(HttpContextKey, out var http) && http is HttpContextBase httpContext)
                environment = httpContext.Items["owin.Environment"] as IDictionary<string, object>;
            if (environment == null) return null;
            owinContext = new OwinContext(environment);
            request.Properties[OwinContextKey] = owinContext;
            return owinContext;
        }
    }
}
