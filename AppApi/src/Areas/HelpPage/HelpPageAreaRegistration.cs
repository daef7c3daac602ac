/*
 * Maps "Help/{action}/{apiId}" to the Help controller, with Index as the default action and apiId
 * optional. It then applies the help page sample settings to the global Web API configuration.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace AppApi.Areas.HelpPage
{
    public class HelpPageAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });

            HelpPageConfig.Register(GlobalConfiguration.Configuration);
        }
    }
}
