/*
 * Builds a readable, URI-safe identifier for a Web API action description. The relative path is
 * split at the first '?', and the path part loses its braces and has slashes turned into dashes.
 * The query parameter names are joined with underscores and appended. The HTTP method goes in
 * front.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http.Description;

namespace AppApi.Areas.HelpPage
{
    public static class ApiDescriptionExtensions
    {
        /// <summary>
        /// Generates a URI-friendly ID for the <see cref="ApiDescription"/>. E.g. "Get-Values-id_name" instead of "GetValues/{id}?name={name}"
        /// </summary>
        /// <param name="description">The <see cref="ApiDescription"/>.</param>
        /// <returns>The ID as a string.</returns>
        public static string GetFriendlyId(this ApiDescription description)
        {
            string path = description.RelativePath;
            string[] urlParts = path.Split('?');
            string localPath = urlParts[0];
            string queryKeyString = null;
            if (urlParts.Length > 1)
            {
                string query = urlParts[1];
                // Only the key names are kept; their placeholder values such as "{name}" are
                // dropped.
                string[] queryKeys = HttpUtility.ParseQueryString(query).AllKeys;
                queryKeyString = String.Join("_", queryKeys);
            }

            StringBuilder friendlyPath = new StringBuilder();
            // Traced example: GET with "api/Values/{id}?name={name}" gives "GET-api-Values-id"
            // here and "GET-api-Values-id_name" after the query keys are appended.
            friendlyPath.AppendFormat("{0}-{1}", 
                description.HttpMethod.Method, 
                localPath.Replace("/", "-").Replace("{", String.Empty).Replace("}", String.Empty));
            if (queryKeyString != null)
            {
                // Dots in query key names, such as "filter.top", become dashes.
                friendlyPath.AppendFormat("_{0}", queryKeyString.Replace('.', '-'));
            }

            return friendlyPath.ToString();
        }
    }
}
