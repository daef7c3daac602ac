/*
 * Two Web API authorization filters that run before the action and turn an authenticated token
 * away with a 401 whose reason phrase carries the cause. The first refuses any identity that
 * carries a LimitedUsage claim and echoes the claim's value. The second looks the token's session
 * id and user id up in MstSessions and refuses when no row matches. Both step aside for actions or
 * controllers marked AllowAnonymous and for unauthenticated requests; the session filter reuses
 * the first filter's AllowAnonymous check.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using AppUow.Master;
using Microsoft.AspNet.Identity;

namespace AppApi.Providers
{
    /// <summary>
    /// Refuses a token issued with limited usage (claim LimitedUsage: password_policy or password_expired) until the
    /// password is reset; the reason phrase names the limit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class AuthorizeNormalUsageAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (IsAnonymousAllowed(actionContext)) return;
            var identity = actionContext.RequestContext.Principal?.Identity as ClaimsIdentity;
            // An unauthenticated request is not refused here: leaving Response unset lets the
            // pipeline go on to whatever else decides about it.
            if (identity == null || !identity.IsAuthenticated) return;
            var limit = identity.FindFirst("LimitedUsage");
            if (limit != null)
            {
                // Setting actionContext.Response ends the pipeline, so the action does not run.
                var response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, limit.Value);
                response.ReasonPhrase = limit.Value;
                actionContext.Response = response;
            }
        }

        internal static bool IsAnonymousAllowed(HttpActionContext actionContext)
        {
            // Either level counts: AllowAnonymous on the controller exempts every action of that
            // controller.
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()
                || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any();
        }
    }

    /// <summary>
    /// Refuses a token whose login session (claim veltevikSessionId) is gone from MstSessions: logged out, killed by an
    /// administrator, or replaced by a forced login.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class AuthorizeSessionAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (AuthorizeNormalUsageAttribute.IsAnonymousAllowed(actionContext)) return;
            var identity = actionContext.RequestContext.Principal?.Identity as ClaimsIdentity;
            if (identity == null || !identity.IsAuthenticated) return;
            var claim = identity.FindFirst("veltevikSessionId");
            string userId = identity.GetUserId();
            bool live = false;
            // A missing claim, or one that does not parse as a GUID, leaves live false, so the
            // request is refused without a database call.
            if (claim != null && Guid.TryParse(claim.Value, out Guid sessionId))
            {
                using (var db = new MasterDbContext())
                    live = db.MstSessions.Any(p => p.Sid == sessionId && p.MstUserSid == userId);
            }
            if (!live)
            {
                var response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "INVALID_SESSION");
                response.ReasonPhrase = "INVALID_SESSION";
                actionContext.Response = response;
            }
        }
    }
}
