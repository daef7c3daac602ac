/*
 * Registers Startup as the OWIN entry point; its Configuration only calls ConfigureAuth.
 */
using Microsoft.Owin;
using Owin;

[assembly: OwinStartup(typeof(AppApi.Startup))]

namespace AppApi
{
    public partial class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            ConfigureAuth(app);
        }
    }
}
