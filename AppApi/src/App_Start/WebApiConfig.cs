/*
 * Registers the Web API routes, the OData service and the JSON-only output at start-up. Convention
 * routes are tried in registration order and the first match wins. So the templates with more
 * segments or numeric constraints come before the generic DefaultApi. OData entity sets are served
 * under a {companyId} prefix from the model that GetEdmModel builds.
 */
using System.Web.Http;
using AppModel.Company;
using AppModel.Master;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.OData.Edm;

namespace AppApi
{
    /// <summary>
    /// Routes of the service, as the clients call them. Every company-scoped controller reads {companyId} from the route.
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Attribute routes are mapped before the convention routes, so they are matched first.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // Attribute routes (api/processxml/0/...).
            config.MapHttpAttributeRoutes();

            // Breeze controllers: breeze/master/0/GetWindowsFolderList, breeze/company/{id}/SaveChanges, ...
            config.Routes.MapHttpRoute(
                name: "BreezeApi",
                routeTemplate: "breeze/{controller}/{companyId}/{action}");

            // api/downloaddocumentlatestcontent/{companyId}/{documentId}/{outputMode}?timespanoffset=..&purpose=..
            config.Routes.MapHttpRoute(
                name: "DownloadLatestContent",
                routeTemplate: "api/downloaddocumentlatestcontent/{companyId}/{documentId}/{outputMode}",
                defaults: new { controller = "DownloadDocumentLatestContent" });

            // api/downloaddocumentcontent/{companyId}/{versionId}, api/downloademailattachment/{companyId}/{versionId}/{name},
            // api/reuploaddocument/{companyId}/{versionId}, ...: the action follows the verb.
            config.Routes.MapHttpRoute(
                name: "ApiOther",
                routeTemplate: "api/{controller}/{companyId}/{other}/{other2}",
                defaults: new { other2 = RouteParameter.Optional },
                constraints: new { other = @"^\d+$" });

            // api/resetpassword/0/GetPasswordPolicyLength, api/postdata/{companyId}/ProcessXmlChunk, ...
            config.Routes.MapHttpRoute(
                name: "ApiAction",
                routeTemplate: "api/{controller}/{companyId}/{action}");

            // api/uploaddocument/{companyId}, api/uploaddocument2/{companyId}, ...
            config.Routes.MapHttpRoute(
                name: "ApiCompany",
                routeTemplate: "api/{controller}/{companyId}",
                defaults: null,
                constraints: new { companyId = @"^\d+$" });

            // Only calls the routes above leave over reach this one. Examples are api/x with no
            // id, or api/x/abc, where a non-numeric second segment fails ApiCompany's constraint
            // and three segments are needed for ApiAction.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });

            // OData entity sets under the company: {companyId}/ComFolders, {companyId}/ComAuditEntries, ...
            config.Count().Filter().OrderBy().Expand().Select().MaxTop(null);
            // The route prefix is itself a route parameter, so every entity set URL starts with
            // the company id, for example 5/ComFolders. The query options enabled on the line
            // above apply to these sets, and MaxTop(null) sets no upper limit on $top.
            config.MapODataServiceRoute("odata", "{companyId}", GetEdmModel());
            // OData controllers also answer on the api routes (api/ComReminders/{companyId}/DeleteOverdueSent).
            config.EnableDependencyInjection();

            // With the XML formatter gone, results are written by the remaining formatters, so
            // clients get JSON even if they ask for XML.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }

        /// <summary>The entity sets of the client's service description (002 Default/Container.cs).</summary>
        public static IEdmModel GetEdmModel()
        {
            // The convention builder infers each entity type's key and properties from its CLR
            // class.
            var builder = new ODataConventionModelBuilder();
            builder.EntitySet<MstCompany>("MstCompanies");
            builder.EntitySet<ApplicationUser>("Users");
            builder.EntitySet<ComUser>("ComUsers");
            builder.EntitySet<PseduoComAuditEntry>("ComAuditEntries");
            builder.EntitySet<ComActivityType>("ComActivityTypes");
            builder.EntitySet<ComFolder>("ComFolders");
            builder.EntitySet<PseudoComFolder2>("ComFolderSearch");
            builder.EntitySet<PseudoComDocument2>("ComDocumentSearch");
            // One CLR type backs five entity sets. Each set name still routes to its own OData
            // controller by convention, while all five share the same shape.
            builder.EntitySet<PseudoComNotice>("ComNotes");
            builder.EntitySet<PseudoComNotice>("ComNotifications");
            builder.EntitySet<PseudoComNotice>("ComReminders");
            builder.EntitySet<PseudoComNotice>("ComNotices");
            builder.EntitySet<PseudoComNotice>("ComTasks");
            builder.EntitySet<PseduoComTaskHistoryEntry>("ComTaskAuditEntries");
            return builder.GetEdmModel();
        }
    }
}
