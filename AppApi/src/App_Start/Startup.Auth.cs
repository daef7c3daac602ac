using System;
using AppApi.Providers;
using AppUow.Master;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Owin;

namespace AppApi
{
    public partial class Startup
    {
        public static OAuthAuthorizationServerOptions OAuthOptions { get; private set; }

        public static string PublicClientId { get; private set; }

        /// <summary>
        /// One master context and user manager per request; the token endpoint /Token (password grant checked by
        /// ApplicationOAuthProvider, refresh tokens kept in MstRefreshTokens) and bearer authentication.
        /// </summary>
        public void ConfigureAuth(IAppBuilder app)
        {
            app.CreatePerOwinContext(MasterDbContext.Create);
            app.CreatePerOwinContext<ApplicationUserManager>(ApplicationUserManager.Create);

            PublicClientId = "self";
            OAuthOptions = new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = new PathString("/Token"),
                Provider = new ApplicationOAuthProvider(PublicClientId),
                RefreshTokenProvider = new RefreshTokenProvider(),
                // ApplicationOAuthProvider.TokenEndpoint sets each token's lifetime from its client application.
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(14),
                AllowInsecureHttp = true
            };

            app.UseOAuthBearerTokens(OAuthOptions);
        }
    }
}
