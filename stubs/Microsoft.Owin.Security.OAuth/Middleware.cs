// Stand-in for Microsoft.Owin.Security.OAuth (Katana): the authorization server middleware (token endpoint with the
// password and refresh_token grants), the bearer authentication middleware and the app builder extensions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Security.DataHandler;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private readonly OAuthAuthorizationServerOptions _options;

        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options) : base(next)
        {
            _options = options;
        }

        public override Task Invoke(IOwinContext context)
        {
            // Only the token endpoint is served here; AuthorizeEndpointPath is never checked,
            // while Katana also serves an authorize endpoint at that path.
            if (_options.TokenEndpointPath.HasValue && _options.TokenEndpointPath == context.Request.Path)
                return InvokeTokenEndpointAsync(context);
            return Next.Invoke(context);
        }

        private async Task InvokeTokenEndpointAsync(IOwinContext context)
        {
            if (!string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase))
            {
                await SendErrorAsync(context, "invalid_request", null);
                return;
            }
            // Over plain HTTP without AllowInsecureHttp this stub answers 400 invalid_request,
            // whereas Katana ignores the request and lets it continue down the pipeline.
            if (!_options.AllowInsecureHttp && !string.Equals(context.Request.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            {
                await SendErrorAsync(context, "invalid_request", null);
                return;
            }
            IFormCollection form = await context.Request.ReadFormAsync();

            var clientContext = new OAuthValidateClientAuthenticationContext(context, _options, form);
            await _options.Provider.ValidateClientAuthentication(clientContext);
            if (!clientContext.IsValidated)
            {
                await SendErrorAsync(context, clientContext.HasError ? clientContext.Error : "invalid_client", clientContext.ErrorDescription);
                return;
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;
            AuthenticationTicket ticket;
            string grantType = form.Get("grant_type");
            if (grantType == "password")
            {
                string userName = form.Get("username"), password = form.Get("password");
                if (string.IsNullOrEmpty(userName) || password == null)
                {
                    await SendErrorAsync(context, "invalid_request", null);
                    return;
                }
                var scope = (form.Get("scope") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var grantContext = new OAuthGrantResourceOwnerCredentialsContext(context, _options, clientContext.ClientId, userName, password, scope);
                await _options.Provider.GrantResourceOwnerCredentials(grantContext);
                if (!grantContext.IsValidated || grantContext.Ticket == null)
                {
                    await SendErrorAsync(context, grantContext.HasError ? grantContext.Error : "invalid_grant", grantContext.ErrorDescription);
                    return;
                }
                ticket = grantContext.Ticket;
            }
            else if (grantType == "refresh_token")
            {
                var receiveContext = new AuthenticationTokenReceiveContext(context, RefreshTokenFormat, form.Get("refresh_token") ?? "");
                if (_options.RefreshTokenProvider != null) await _options.RefreshTokenProvider.ReceiveAsync(receiveContext);
                ticket = receiveContext.Ticket;
                if (ticket == null || (ticket.Properties.ExpiresUtc.HasValue && ticket.Properties.ExpiresUtc < now))
                {
                    await SendErrorAsync(context, "invalid_grant", null);
                    return;
                }
                var refreshContext = new OAuthGrantRefreshTokenContext(context, _options, ticket, clientContext.ClientId);
                await _options.Provider.GrantRefreshToken(refreshContext);
                if (!refreshContext.IsValidated || refreshContext.Ticket == null)
                {
                    await SendErrorAsync(context, refreshContext.HasError ? refreshContext.Error : "invalid_grant", refreshContext.ErrorDescription);
                    return;
                }
                ticket = refreshContext.Ticket;
            }
            else
            {
                // Any other grant type gets unsupported_grant_type here, including
                // authorization_code and client_credentials. Katana handles those two grants
                // itself and hands other types to the provider's GrantCustomExtension.
                await SendErrorAsync(context, "unsupported_grant_type", null);
                return;
            }

            ticket.Properties.IssuedUtc = now;
            ticket.Properties.ExpiresUtc = now.Add(_options.AccessTokenExpireTimeSpan);
            var endpointContext = new OAuthTokenEndpointContext(context, _options, ticket, form);
            await _options.Provider.TokenEndpoint(endpointContext);
            if (!endpointContext.TokenIssued)
            {
                await SendErrorAsync(context, "invalid_grant", null);
                return;
            }
            ticket = new AuthenticationTicket(endpointContext.Identity, endpointContext.Properties);

            var accessContext = new AuthenticationTokenCreateContext(context, AccessTokenFormat, ticket);
            if (_options.AccessTokenProvider != null) await _options.AccessTokenProvider.CreateAsync(accessContext);
            string accessToken = accessContext.Token ?? accessContext.SerializeTicket();

            // The refresh token carries a copy of the properties, so that a later grant sees the original ones.
            var refreshTicket = new AuthenticationTicket(ticket.Identity, new AuthenticationProperties(new Dictionary<string, string>(ticket.Properties.Dictionary)));
            var refreshCreate = new AuthenticationTokenCreateContext(context, RefreshTokenFormat, refreshTicket);
            if (_options.RefreshTokenProvider != null) await _options.RefreshTokenProvider.CreateAsync(refreshCreate);

            var json = new StringBuilder("{");
            AppendJson(json, "access_token", accessToken);
            AppendJson(json, "token_type", "bearer");
            DateTimeOffset? expires = ticket.Properties.ExpiresUtc;
            if (expires.HasValue) AppendJson(json, "expires_in", (long)(expires.Value - now).TotalSeconds);
            if (!string.IsNullOrEmpty(refreshCreate.Token)) AppendJson(json, "refresh_token", refreshCreate.Token);
            foreach (var parameter in endpointContext.AdditionalResponseParameters) AppendJson(json, parameter.Key, parameter.Value);
            json.Append('}');
            await WriteJsonAsync(context, 200, json.ToString());
        }

        private ISecureDataFormat<AuthenticationTicket> AccessTokenFormat => _options.AccessTokenFormat;
        private ISecureDataFormat<AuthenticationTicket> RefreshTokenFormat => _options.RefreshTokenFormat ?? _options.AccessTokenFormat;

        private static Task SendErrorAsync(IOwinContext context, string error, string description)
        {
            var json = new StringBuilder("{");
            AppendJson(json, "error", error);
            if (description != null) AppendJson(json, "error_description", description);
            json.Append('}');
            return WriteJsonAsync(context, 400, json.ToString());
        }

        private static Task WriteJsonAsync(IOwinContext context, int status, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json;charset=UTF-8";
            context.Response.ContentLength = body.Length;
            context.Response.Headers.Set("Cache-Control", "no-cache");
            context.Response.Headers.Set("Pragma", "no-cache");
            context.Response.Headers.Set("Expires", "-1");
            return context.Response.WriteAsync(body);
        }

        private static void AppendJson(StringBuilder json, string name, object value)
        {
            if (json.Length > 1) json.Append(',');
            json.Append(Quote(name)).Append(':');
            switch (value)
            {
                case null: json.Append("null"); break;
                case bool b: json.Append(b ? "true" : "false"); break;
                case int _: case long _: case short _: case byte _: case double _: case decimal _: case float _:
                    json.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
                default: json.Append(Quote(Convert.ToString(value, CultureInfo.InvariantCulture))); break;
            }
        }

        private static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }

    public class OAuthBearerAuthenticationMiddleware : OwinMiddleware
    {
        private readonly OAuthBearerAuthenticationOptions _options;

        public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, OAuthBearerAuthenticationOptions options) : base(next)
        {
            _options = options;
        }

        public override async Task Invoke(IOwinContext context)
        {
            AuthenticationTicket ticket = await AuthenticateAsync(context);
            // Only active mode uses the ticket, and in passive mode it is dropped. Katana still
            // gives a passive identity on a call to Authentication.AuthenticateAsync for its type.
            // In active mode this stub replaces Request.User with a new principal, while Katana
            // adds the identity to the existing user.
            if (ticket?.Identity != null && _options.AuthenticationMode == AuthenticationMode.Active)
                context.Request.User = new ClaimsPrincipal(ticket.Identity);
            // Nothing runs after the next middleware returns. Unlike Katana, no WWW-Authenticate
            // Bearer challenge is added to a 401 response, so Realm has no effect.
            await Next.Invoke(context);
        }

        private async Task<AuthenticationTicket> AuthenticateAsync(IOwinContext context)
        {
            string header = context.Request.Headers.Get("Authorization");
            string token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            var requestContext = new OAuthRequestTokenContext(context, token);
            await _options.Provider.RequestToken(requestContext);
            if (string.IsNullOrEmpty(requestContext.Token)) return null;

            var receiveContext = new AuthenticationTokenReceiveContext(context, _options.AccessTokenFormat, requestContext.Token);
            if (_options.AccessTokenProvider != null) await _options.AccessTokenProvider.ReceiveAsync(receiveContext);
            if (receiveContext.Ticket == null) receiveContext.DeserializeTicket(receiveContext.Token);
            AuthenticationTicket ticket = receiveContext.Ticket;
            if (ticket == null) return null;
            if (ticket.Properties.ExpiresUtc.HasValue && ticket.Properties.ExpiresUtc.Value < DateTimeOffset.UtcNow) return null;

            var validateContext = new OAuthValidateIdentityContext(context, _options, ticket);
            await _options.Provider.ValidateIdentity(validateContext);
            return validateContext.IsValidated ? validateContext.Ticket : null;
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.Security.OAuth;

    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            if (options.AccessTokenFormat == null)
                options.AccessTokenFormat = new TicketDataFormat(app.CreateDataProtector(typeof(OAuthAuthorizationServerMiddleware).Namespace, "Access_Token", "v1"));
            if (options.RefreshTokenFormat == null)
                options.RefreshTokenFormat = new TicketDataFormat(app.CreateDataProtector(typeof(OAuthAuthorizationServerMiddleware).Namespace, "Refresh_Token", "v1"));
            return app.Use(typeof(OAuthAuthorizationServerMiddleware), options);
        }
    }

    public static class OAuthBearerAuthenticationExtensions
    {
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            if (options.AccessTokenFormat == null)
                options.AccessTokenFormat = new TicketDataFormat(app.CreateDataProtector(typeof(OAuthBearerAuthenticationMiddleware).Namespace, "Access_Token", "v1"));
            return app.Use(typeof(OAuthBearerAuthenticationMiddleware), options);
        }

        /// <summary>The token endpoint and bearer authentication, sharing one token format.</summary>
        public static void UseOAuthBearerTokens(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            app.UseOAuthAuthorizationServer(options);
            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions
            {
                AccessTokenFormat = options.AccessTokenFormat,
                AccessTokenProvider = options.AccessTokenProvider,
                AuthenticationType = options.AuthenticationType,
                AuthenticationMode = options.AuthenticationMode,
            });
        }
    }
}
