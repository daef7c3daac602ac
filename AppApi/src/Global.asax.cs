using System.Web;
using System.Web.Http;

namespace AppApi
{
    /// <summary>
    /// The application class named by Global.asax: sets up Web API's routes and formatters at start.
    /// The OWIN start-up (token endpoint, bearer tokens) runs from Startup through the OWIN module of Web.config.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
