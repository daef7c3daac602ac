// Stand-in for Microsoft.Owin.Security.OAuth (Katana): the provider contexts of the authorization server.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using Microsoft.Owin.Security.Provider;

namespace Microsoft.Owin.Security.OAuth
{
    public abstract class BaseValidatingContext<TOptions> : BaseContext<TOptions>
    {
        protected BaseValidatingContext(IOwinContext context, TOptions options) : base(context, options) { }

        public bool IsValidated { get; private set; }
        public bool HasError { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }
        public string ErrorUri { get; private set; }

        public virtual bool Validated()
        {
            IsValidated = true;
            HasError = false;
            return true;
        }

        public virtual void Rejected()
        {
            IsValidated = false;
            HasError = false;
        }

        public void SetError(string error) => SetError(error, null, null);
        public void SetError(string error, string errorDescription) => SetError(error, errorDescription, null);
        public void SetError(string error, string errorDescription, string errorUri)
        {
            Error = error;
            ErrorDescription = errorDescription;
            ErrorUri = errorUri;
            Rejected();
            HasError = true;
        }
    }

    public abstract class BaseValidatingTicketContext<TOptions> : BaseValidatingContext<TOptions>
    {
        protected BaseValidatingTicketContext(IOwinContext context, TOptions options, AuthenticationTicket ticket) : base(context, options) { Ticket = ticket; }

        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return Validated();
        }

        public bool Validated(ClaimsIdentity identity) => Validated(new AuthenticationTicket(identity, Ticket?.Properties ?? new AuthenticationProperties()));
    }

    public abstract class BaseValidatingClientContext : BaseValidatingContext<OAuthAuthorizationServerOptions>
    {
        protected BaseValidatingClientContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId) : base(context, options) { ClientId = clientId; }

        public string ClientId { get; protected set; }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingClientContext
    {
        public OAuthValidateClientAuthenticationContext(IOwinContext context, OAuthAuthorizationServerOptions options, IReadableStringCollection parameters)
            : base(context, options, null)
        {
            Parameters = parameters;
        }

        public IReadableStringCollection Parameters { get; private set; }

        public bool Validated(string clientId)
        {
            ClientId = clientId;
            return Validated();
        }

        /// <summary>Reads client_id and client_secret from an "Authorization: Basic" header.</summary>
        public bool TryGetBasicCredentials(out string clientId, out string clientSecret)
        {
            clientId = clientSecret = null;
            string header = Request.Headers.Get("Authorization");
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = text.IndexOf(':');
                if (colon < 0) return false;
                clientId = Uri.UnescapeDataString(text.Substring(0, colon));
                clientSecret = Uri.UnescapeDataString(text.Substring(colon + 1));
                ClientId = clientId;
                return true;
            }
            catch (FormatException)
            {
                clientId = clientSecret = null;
                return false;
            }
        }

        /// <summary>Reads client_id and client_secret from the form.</summary>
        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            clientId = Parameters.Get("client_id");
            if (string.IsNullOrEmpty(clientId))
            {
                clientId = clientSecret = null;
                return false;
            }
            clientSecret = Parameters.Get("client_secret");
            ClientId = clientId;
            return true;
        }
    }

    public class OAuthValidateClientRedirectUriContext : BaseValidatingClientContext
    {
        public OAuthValidateClientRedirectUriContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, string redirectUri)
            : base(context, options, clientId)
        {
            RedirectUri = redirectUri;
        }

        public string RedirectUri { get; private set; }

        public override bool Validated() => !string.IsNullOrEmpty(RedirectUri) && base.Validated();

        public bool Validated(string redirectUri)
        {
            if (string.IsNullOrEmpty(redirectUri) || (!string.IsNullOrEmpty(RedirectUri) && RedirectUri != redirectUri)) return false;
            RedirectUri = redirectUri;
            return base.Validated();
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingTicketContext<OAuthAuthorizationServerOptions>
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, string userName, string password, IList<string> scope)
            : base(context, options, null)
        {
            ClientId = clientId;
            UserName = userName;
            Password = password;
            Scope = scope;
        }

        public string ClientId { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public IList<string> Scope { get; private set; }
    }

    public class OAuthGrantRefreshTokenContext : BaseValidatingTicketContext<OAuthAuthorizationServerOptions>
    {
        public OAuthGrantRefreshTokenContext(IOwinContext context, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket, string clientId)
            : base(context, options, ticket)
        {
            ClientId = clientId;
        }

        public string ClientId { get; private set; }
    }

    public class OAuthTokenEndpointContext : BaseContext<OAuthAuthorizationServerOptions>
    {
        public OAuthTokenEndpointContext(IOwinContext context, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket, IReadableStringCollection tokenEndpointRequest)
            : base(context, options)
        {
            Identity = ticket.Identity;
            Properties = ticket.Properties;
            TokenEndpointRequest = tokenEndpointRequest;
            AdditionalResponseParameters = new Dictionary<string, object>(StringComparer.Ordinal);
            TokenIssued = Identity != null;
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
        /// <summary>
        /// This is the raw form collection here, read by Get with parameter names, unlike Katana,
        /// where TokenEndpointRequest is a parsed object with properties such as GrantType and
        /// ClientId.
        /// </summary>
        public IReadableStringCollection TokenEndpointRequest { get; private set; }
        public IDictionary<string, object> AdditionalResponseParameters { get; private set; }
        public bool TokenIssued { get; private set; }

        public void Issue(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
            TokenIssued = true;
        }
    }

    public class OAuthRequestTokenContext : BaseContext
    {
        public OAuthRequestTokenContext(IOwinContext context, string token) : base(context) { Token = token; }

        public string Token { get; set; }
    }

    public class OAuthValidateIdentityContext : BaseValidatingTicketContext<OAuthBearerAuthenticationOptions>
    {
        public OAuthValidateIdentityContext(IOwinContext context, OAuthBearerAuthenticationOptions options, AuthenticationTicket ticket) : base(context, options, ticket) { }
    }
}
