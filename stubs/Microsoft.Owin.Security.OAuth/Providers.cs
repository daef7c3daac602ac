// Stand-in for Microsoft.Owin.Security.OAuth (Katana): providers, options and defaults.
using System;
using System.Threading.Tasks;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security.OAuth
{
    public static class OAuthDefaults
    {
        public const string AuthenticationType = "Bearer";
    }

    /// <summary>
    /// Katana's interface has further members, such as GrantClientCredentials and
    /// GrantCustomExtension. The middleware here never calls ValidateClientRedirectUri.
    /// </summary>
    public interface IOAuthAuthorizationServerProvider
    {
        Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context);
        Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context);
        Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context);
        Task GrantRefreshToken(OAuthGrantRefreshTokenContext context);
        Task TokenEndpoint(OAuthTokenEndpointContext context);
    }

    /// <summary>Defaults: no client and no password grant is validated; a refresh grant keeps its ticket.</summary>
    public class OAuthAuthorizationServerProvider : IOAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context) => Task.FromResult(0);
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);
        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult(0);

        public virtual Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            context.Validated();
            return Task.FromResult(0);
        }

        public virtual Task TokenEndpoint(OAuthTokenEndpointContext context) => Task.FromResult(0);
    }

    public class OAuthAuthorizationServerOptions : AuthenticationOptions
    {
        public OAuthAuthorizationServerOptions() : base(OAuthDefaults.AuthenticationType)
        {
            AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(20);
            Provider = new OAuthAuthorizationServerProvider();
        }

        public PathString TokenEndpointPath { get; set; }
        public PathString AuthorizeEndpointPath { get; set; }
        public IOAuthAuthorizationServerProvider Provider { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public bool AllowInsecureHttp { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
        public ISecureDataFormat<AuthenticationTicket> RefreshTokenFormat { get; set; }
        public IAuthenticationTokenProvider AccessTokenProvider { get; set; }
        public IAuthenticationTokenProvider RefreshTokenProvider { get; set; }
    }

    public interface IOAuthBearerAuthenticationProvider
    {
        Task RequestToken(OAuthRequestTokenContext context);
        Task ValidateIdentity(OAuthValidateIdentityContext context);
    }

    /// <summary>
    /// Katana's provider takes its behavior from the OnRequestToken, OnValidateIdentity and
    /// OnApplyChallenge delegate properties. This one has no such properties, only overridable
    /// methods.
    /// </summary>
    public class OAuthBearerAuthenticationProvider : IOAuthBearerAuthenticationProvider
    {
        public virtual Task RequestToken(OAuthRequestTokenContext context) => Task.FromResult(0);

        public virtual Task ValidateIdentity(OAuthValidateIdentityContext context)
        {
            context.Validated();
            return Task.FromResult(0);
        }
    }

    public class OAuthBearerAuthenticationOptions : AuthenticationOptions
    {
        public OAuthBearerAuthenticationOptions() : base(OAuthDefaults.AuthenticationType)
        {
            Provider = new OAuthBearerAuthenticationProvider();
        }

        public string Realm { get; set; }
        public IOAuthBearerAuthenticationProvider Provider { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
        public IAuthenticationTokenProvider AccessTokenProvider { get; set; }
    }
}
