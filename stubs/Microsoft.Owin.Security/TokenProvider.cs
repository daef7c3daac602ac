// Stand-in for Microsoft.Owin.Security (Katana): token providers (refresh tokens) and the base context of providers.
using System;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.Provider
{
    public abstract class BaseContext
    {
        protected BaseContext(IOwinContext context) { OwinContext = context; }

        public IOwinContext OwinContext { get; private set; }
        public IOwinRequest Request => OwinContext.Request;
        public IOwinResponse Response => OwinContext.Response;
    }

    public abstract class BaseContext<TOptions> : BaseContext
    {
        protected BaseContext(IOwinContext context, TOptions options) : base(context) { Options = options; }

        public TOptions Options { get; private set; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    using Microsoft.Owin.Security.Provider;

    public class AuthenticationTokenCreateContext : BaseContext
    {
        private readonly ISecureDataFormat<AuthenticationTicket> _format;

        /// <summary>
        /// Unlike Katana, which throws ArgumentNullException for a null data format or ticket, this
        /// stub stores both without a check, so a null format fails only later, in SerializeTicket.
        /// </summary>
        public AuthenticationTokenCreateContext(IOwinContext context, ISecureDataFormat<AuthenticationTicket> secureDataFormat, AuthenticationTicket ticket) : base(context)
        {
            _format = secureDataFormat;
            Ticket = ticket;
        }

        public string Token { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }
        public string SerializeTicket() => _format.Protect(Ticket);
        public void SetToken(string tokenValue) => Token = tokenValue;
    }

    public class AuthenticationTokenReceiveContext : BaseContext
    {
        private readonly ISecureDataFormat<AuthenticationTicket> _format;

        /// <summary>
        /// Katana likewise rejects a null data format or token with ArgumentNullException, but this
        /// stub accepts them.
        /// </summary>
        public AuthenticationTokenReceiveContext(IOwinContext context, ISecureDataFormat<AuthenticationTicket> secureDataFormat, string token) : base(context)
        {
            _format = secureDataFormat;
            Token = token;
        }

        public string Token { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }
        public void DeserializeTicket(string protectedData) => Ticket = _format.Unprotect(protectedData);
        public void SetTicket(AuthenticationTicket ticket) => Ticket = ticket;
    }

    public interface IAuthenticationTokenProvider
    {
        void Create(AuthenticationTokenCreateContext context);
        Task CreateAsync(AuthenticationTokenCreateContext context);
        void Receive(AuthenticationTokenReceiveContext context);
        Task ReceiveAsync(AuthenticationTokenReceiveContext context);
    }

    /// <summary>With no handlers set, creates no token and accepts none.</summary>
    public class AuthenticationTokenProvider : IAuthenticationTokenProvider
    {
        public Action<AuthenticationTokenCreateContext> OnCreate { get; set; }
        public Func<AuthenticationTokenCreateContext, Task> OnCreateAsync { get; set; }
        public Action<AuthenticationTokenReceiveContext> OnReceive { get; set; }
        public Func<AuthenticationTokenReceiveContext, Task> OnReceiveAsync { get; set; }

        public virtual void Create(AuthenticationTokenCreateContext context) => OnCreate?.Invoke(context);
        public virtual Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            if (OnCreateAsync != null) return OnCreateAsync(context);
            Create(context);
            return Task.FromResult(0);
        }

        public virtual void Receive(AuthenticationTokenReceiveContext context) => OnReceive?.Invoke(context);
        public virtual Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            if (OnReceiveAsync != null) return OnReceiveAsync(context);
            Receive(context);
            return Task.FromResult(0);
        }
    }
}
