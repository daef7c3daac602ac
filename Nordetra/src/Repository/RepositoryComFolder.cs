/*
 * Reads a company's folders, the attributes of its folders and documents, and folder counts and
 * sizes. It works through the Breeze entity manager that App.EntityManagerProvider.GetCompany
 * returns for the company id. Most methods name a server query, attach parameters and copy the
 * awaited results into a List, and the user and type strings travel as tmpUserGroupId and
 * tmpUserType. FetchFolder looks in the manager's local cache before it calls the server.
 * QuickFindComFolder searches through a separate OData container with a bearer token, then hands
 * its pick to FetchFolder so the caller gets the folder through the same manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nordetra.Models.Company;
using Breeze.Sharp;



namespace Nordetra.Repository
{
    /// <summary>
    /// Holds only static methods and no state of its own; any loaded data lives in the per-company
    /// entity managers.
    /// </summary>
    internal class RepositoryComFolder
    {


        #region COMFolderAttribut



        /// <summary>
        /// Sends comFolderId to the server query of the same name and copies the awaited results
        /// into a new List, which is empty rather than null when the folder has no attributes.
        /// </summary>
        public static async Task<List<ComFolderAttribute>> GetComFolderAttributes_ByComFolderId(long CompanyId, long comFolderId)
        {
            var em = App.EntityManagerProvider.GetCompany(CompanyId);
            var q = new EntityQuery<ComFolderAttribute>().From("GetComFolderAttributes_ByComFolderId");
            q = q.WithParameter("comFolderId", comFolderId);
            var comFolderAttributes = await em.ExecuteQuery(q);
            List<ComFolderAttribute> lst = comFolderAttributes.ToList<ComFolderAttribute>();
            return lst;
        }

        #endregion


        /// <summary>
        /// Follows the same pattern as the folder attribute query, keyed by comDocumentId and run
        /// against the manager for CompanyId.
        /// </summary>
        public static async Task<List<ComDocumentAttribute>> GetComDocumentAttributes_ByComDocumentId(long CompanyId, long comDocumentId)
        {
            var em = App.EntityManagerProvider.GetCompany(CompanyId);
            var q = new EntityQuery<ComDocumentAttribute>().From("GetComDocumentAttributes_ByComDocumentId");
            q = q.WithParameter("comDocumentId", comDocumentId);
            var comDocumentAttributes = await em.ExecuteQuery(q);
            List<ComDocumentAttribute> lst = comDocumentAttributes.ToList<ComDocumentAttribute>();
            return lst;
        }


        #region COMFolder




        /// <summary>
        /// Looks in the company manager's cache first. If a ComFolder with that Id is already
        /// loaded, it is returned without a server call, and groupUserSid and userType then play no
        /// part. Otherwise the GetFolder query runs, and the first result is returned, or null when
        /// none comes back.
        /// </summary>
        public static async Task<ComFolder> FetchFolder(long companyId, long comFolderId, string groupUserSid = "", string userType = "")
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolder>().Where(p => p.Id == comFolderId);
            // ExecuteQueryLocally applies the Where filter to the entities the manager already
            // holds, so this step needs no await.
            var comfolders = em.ExecuteQueryLocally(q);
            var comFolder = comfolders.FirstOrDefault();

            if (comFolder != null)
                return comFolder;

            var query = new EntityQuery<ComFolder>().From("GetFolder");
            query = query.WithParameter("comFolderId", comFolderId);
            // The server call sends the groupUserSid and userType arguments as the user, group and
            // type values.
            query = query.WithParameter("tmpUserGroupId", groupUserSid);
            query = query.WithParameter("tmpUserType", userType);

            var folders = await em.ExecuteQuery(query);
            var folder = folders.FirstOrDefault();
            return folder;
        }



        //-----------------------------
        //-------special folder--------
        //-----------------------------

        public static Task<IEnumerable<ComFolder>> GetSpecialFolderAsync(long companyId, int folderKind, string groupUserSid, string userType)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolder>().From("GetSpecialFolder");
            q = q.WithParameter("folderKind", folderKind);
            q = q.WithParameter("tmpUserGroupId", groupUserSid);
            q = q.WithParameter("tmpUserType", userType);

            // The query task is returned unawaited, so the caller receives the raw IEnumerable,
            // and any server error surfaces only when the caller awaits the task.
            var comFolders = em.ExecuteQuery(q);

            return comFolders;

        }






        /// <summary>
        /// Calls the same GetAllChildren server query as the GetAllChildren method at the end of
        /// this class, but also passes the user and type strings.
        /// </summary>
        public static async Task<List<ComFolder>> GetChildFolders(ComFolder comFolder, long companyId, long id, int consolidatedObjectState, string groupUserSid = "", string userType = "")
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolder>().From("GetAllChildren");
            q = q.WithParameter("id", id);
            q = q.WithParameter("consolidatedObjectState", consolidatedObjectState);
            q = q.WithParameter("tmpUserGroupId", groupUserSid);
            q = q.WithParameter("tmpUserType", userType);
            var comFolders = await em.ExecuteQuery(q);
            List<ComFolder> lstComFolders = comFolders.ToList<ComFolder>();
            return lstComFolders;
        }




        /// <summary>
        /// Takes no user or folder argument: the GetFavorites query runs with only the company
        /// chosen, and its results are copied into a List.
        /// </summary>
        public static async Task<List<ComFolder>> GetFavourites(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolder>().From("GetFavorites");
            var comFolders = await em.ExecuteQuery(q);
            List<ComFolder> lstComFolders = comFolders.ToList<ComFolder>();
            return lstComFolders;
        }




        /// <summary>
        /// The company service's folder search by name (OData ComFolderSearch, simple search: the live folders below
        /// startLocation that the user may see); with doFullMatch only a folder of exactly that name counts.
        /// </summary>
        public static async Task<ComFolder> QuickFindComFolder(long companyId, long startLocation, string searchString, int consolidatedObjectState, bool doFullMatch, string groupUserSid, string userType)
        {
            // The company id is appended to ApiBaseUri as text, so for company 7 the service root
            // is that base followed by 7.
            var context = new global::Default.Container(new Uri(Nordetra.Services.Branding.ApiBaseUri + companyId));
            // The handler adds the bearer header to each request the container builds. It reads
            // AccessToken at that moment, so a token refreshed before the call is the one sent.
            context.BuildingRequest += (s, e) => e.Headers.Add("Authorization", "Bearer " + Nordetra.Services.AuthenticationToken.AccessToken);
            // String options go out as quoted OData literals: empty ones as two single quotes, and
            // searchString with each quote doubled, so O'Neil is sent as 'O''Neil'. A null
            // searchString would throw at Replace before any request is made.
            var folders = await context.ComFolderSearch.AddQueryOption("searchLocation", startLocation).AddQueryOption("comFolderCategoryId", "''")
                .AddQueryOption("attributeName", "''").AddQueryOption("attributeValue", "'" + searchString.Replace("'", "''") + "'")
                .AddQueryOption("attributeValue2", "''").AddQueryOption("objectState", consolidatedObjectState).AddQueryOption("searchOption", "")
                .AddQueryOption("searchType", 0).AddQueryOption("searchByKeywordOrName", 1).ExecuteAsync();
            // Without doFullMatch, every returned folder is kept. With it, only names equal to
            // searchString ignoring case remain, so Reports matches reports but not Reports Old.
            var foldersList = folders.Where(p => !doFullMatch || string.Equals(p.Name, searchString, StringComparison.OrdinalIgnoreCase)).ToList();
            // Returns null for an empty result. Otherwise it keeps the deepest match (the most
            // levels in its name path). When depths are equal, the first one after ordering is
            // kept.
            if (foldersList.Count > 0)
            {
                // Depth is the count of backslashes in NamePath: Root\Sales\East counts 2 and wins
                // over Root\East with 1. OrderByDescending is stable, so ties keep the order in
                // which the service returned them.
                var fldr = foldersList.OrderByDescending(p => p.NamePath.Count(c => c == '\\')).First();
                // The pick is reloaded by Id through FetchFolder so the result comes from the
                // company entity manager. It can still be null if GetFolder finds nothing.
                return await FetchFolder(companyId, fldr.Id, groupUserSid, userType);
            }
            return null;
        }






        /// <summary>
        /// Returns the one folder with the greatest Depth among those the GetComFolderHierarchy
        /// query sends back, or null when it sends none. For depths 0, 1 and 2 the depth-2 entry is
        /// returned, and equal depths keep server order.
        /// </summary>
        public static async Task<ComFolder> GetComFolderHierarchy(long companyId, long comFolderId, string groupUserSid = "", string userType = "")
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var q = new EntityQuery<ComFolder>().From("GetComFolderHierarchy");
            q = q.WithParameter("comFolderId", comFolderId);
            q = q.WithParameter("tmpUserGroupId", groupUserSid);
            q = q.WithParameter("tmpUserType", userType);
            var folders = await em.ExecuteQuery(q);
            var foldersList = folders.ToList<ComFolder>();
            if (foldersList.Count > 0)
            {
                var fldr = foldersList.OrderByDescending(p => p.Depth).FirstOrDefault();
                return fldr;
            }
            return null;

        }


        /// <summary>
        /// Expects the server to answer with a single number; FirstOrDefault turns an empty answer
        /// into 0. The document-count and size methods below have the same shape, with
        /// searchLocation and objectState.
        /// </summary>
        public static async Task<long> GetFolderCount(long companyId, long id, int consolidatedObjectState)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var q = new EntityQuery<long>();
            q = new EntityQuery<long>().From("GetFolderCount");
            q = q.WithParameter("searchLocation", id);
            q = q.WithParameter("objectState", consolidatedObjectState);
            var fldrCount = await em.ExecuteQuery(q);
            return fldrCount.FirstOrDefault();
        }


        /// <summary>
        /// Uses the same steps as GetFolderCount against GetFolderDocumentCount, and an empty
        /// answer also yields 0.
        /// </summary>
        public static async Task<long> GetFolderDocumentCount(long companyId, long id, int consolidatedObjectState)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var q = new EntityQuery<long>();
            q = new EntityQuery<long>().From("GetFolderDocumentCount");
            q = q.WithParameter("searchLocation", id);
            q = q.WithParameter("objectState", consolidatedObjectState);
            var fldrCount = await em.ExecuteQuery(q);
            return fldrCount.FirstOrDefault();
        }


        /// <summary>
        /// Returns whatever figure GetFolderSize reports for the location, or 0 when the answer is
        /// empty.
        /// </summary>
        public static async Task<long> GetFolderSize(long companyId, long id, int consolidatedObjectState)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var q = new EntityQuery<long>();
            q = new EntityQuery<long>().From("GetFolderSize");
            q = q.WithParameter("searchLocation", id);
            q = q.WithParameter("objectState", consolidatedObjectState);
            var fldrCount = await em.ExecuteQuery(q);
            return fldrCount.FirstOrDefault();
        }



        /// <summary>
        /// Sends only id and consolidatedObjectState to GetAllChildren, without the user and type
        /// parameters that GetChildFolders adds.
        /// </summary>
        public static async Task<List<ComFolder>> GetAllChildren(long companyId, long id, int consolidatedObjectState)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolder>().From("GetAllChildren");
            q = q.WithParameter("id", id);
            q = q.WithParameter("consolidatedObjectState", consolidatedObjectState);
            var comFolders = await em.ExecuteQuery(q);
            List<ComFolder> lstComFolders = comFolders.ToList<ComFolder>();
            return lstComFolders;
        }

        #endregion
    }


}
