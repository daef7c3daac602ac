/*
 * Read-only lookups over entities already held in client-side Breeze entity managers. Each method
 * picks either the shared master manager or the manager for one company id, builds an EntityQuery
 * and runs it with ExecuteQueryLocally. Nothing is fetched from the server, so an entity not yet
 * loaded into that cache is simply absent from the result. Most single-item lookups end in
 * FirstOrDefault and give null when nothing matches, while list lookups materialise with ToList so
 * callers get a snapshot. GetComUser_All2 is the one method that can go to RepositoryServer, doing
 * so once per company and recording which companies it has fetched in a static set tied to
 * App.CachedComUser.
 */
using Breeze.Core;
using Breeze.Sharp;
using Breeze.Sharp.Core;
using Newtonsoft.Json;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Nordetra.Models;


namespace Nordetra.Repository
{
	/// <summary>
	/// Holds no instance state: every member is static, and the only shared state is the set of
	/// company ids used by GetComUser_All2.
	/// </summary>
	public class RepositoryLocal
	{
		#region ===== Master =====

        /// <summary>
        /// Queries the master manager rather than a company one, so error messages are shared by
        /// all companies; an id not in the cache yields null.
        /// </summary>
        public static MstErrorMessage GetMstErrorMessage_ById(int comErrorMessageId)
        {
            var em = App.EntityManagerProvider.GetMaster();

            var query = new EntityQuery<MstErrorMessage>().Where(p => p.Id == comErrorMessageId);
            var lstItems = em.ExecuteQueryLocally<MstErrorMessage>(query).ToList();
            return lstItems.FirstOrDefault();   
        }        
   		#endregion Master

		#region ===== Company =====
		#region === 1. Authentification ===   
        /// <summary>
        /// Looks only in the given company's cache; if several cached users share the name,
        /// whichever the cache yields first wins, and null comes back when none match.
        /// </summary>
        public static ComUser GetComUser_ByUserName(long companyId, string userName)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComUser>().Where(p => p.UserName == userName);
            var lstItems = em.ExecuteQueryLocally<ComUser>(query).ToList();
            return lstItems.FirstOrDefault();
        }

        /// <summary>The cached groups by name; disabled ones only when includeDisabled.</summary>
        public static List<ComGroup> GetComGroup_All(long companyId, bool includeDisabled)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComGroup>();
            // When includeDisabled is true the first operand short-circuits and every cached group
            // passes; otherwise only groups whose RecordState equals Enabled survive.
            var lst = em.ExecuteQueryLocally<ComGroup>(query)
                .Where(p => includeDisabled || p.RecordState == (int)TypeRecordState.Enabled)
                .OrderBy(p => p.Name);
            return lst.ToList();
        }

        /// <summary>
        /// Unlike GetComUser_All2 this never contacts the server and returns users of every
        /// RecordState, sorted by UserName in memory after the local query.
        /// </summary>
        public static List<ComUser> GetComUser_All(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComUser>();
            var lst = em.ExecuteQueryLocally<ComUser>(query).OrderBy(p => p.UserName);
            var lstItems = lst.ToList();
            return lstItems;
        }     
        /// <summary>
        /// Company ids whose users GetComUser_All2 has already loaded from the server; being
        /// static, the set lives for the whole process and is shared by every caller.
        /// </summary>
        private static readonly HashSet<long> s_cachedComUserCompanies = new HashSet<long>();

        /// <summary>
        /// Returns the company's users sorted by UserName, taken from the local cache when this
        /// company was already fetched and from RepositoryServer otherwise.
        /// </summary>
        public static async Task<List<ComUser>> GetComUser_All2(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComUser>();
            // This cached result is what the method returns unless the server fetch below replaces
            // it.
            var lst = em.ExecuteQueryLocally<ComUser>(query);

            // The global cache flag is tracked per company, so each company is fetched from the
            // server once; clearing the global flag makes every company fetch again.
            if (!App.CachedComUser)
                s_cachedComUserCompanies.Clear();
            if (!s_cachedComUserCompanies.Contains(companyId))
            {
                // The server list replaces the local result entirely, so on the first call for a
                // company the cached users are discarded in favour of what the server returns.
                lst = await RepositoryServer.GetComUser_All(companyId);
                s_cachedComUserCompanies.Add(companyId);
                // The global flag is set after the id is added, so later calls keep the set. For
                // example, calls for companies 3 then 7 each fetch once, and a later call for 3
                // reads the cache. If App.CachedComUser is then reset to false, the next call for
                // 7 clears the set and fetches 7 again, and company 3 fetches again on its next
                // call.
                App.CachedComUser = true;
            }

            // Sorting happens here for both paths, so the order never depends on how the server
            // returned the users.
            var lstItems = lst.OrderBy(p => p.UserName).ToList();
            return lstItems;
        }
 

        /// <summary>
        /// Uses First, not FirstOrDefault, so the call throws InvalidOperationException when no
        /// cached folder has FolderKind 1; with several matches, whichever the cache yields first
        /// is returned.
        /// </summary>
        public static ComFolder GetNordetraFolder(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query2 = new EntityQuery<ComFolder>();
            var query = query2.Where(p => p.FolderKind == 1);
            var lst = em.ExecuteQueryLocally<ComFolder>(query);
            return lst.First();
        }
        
        /// <summary>
        /// Returns only the direct children of folder id, with no recursion into grandchildren; an
        /// id with no cached children yields an empty list.
        /// </summary>
        public static List<ComFolder> GetChildFolders(long companyId, long id)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComFolder>();
            query = query.Where(p => p.ParentFolderId == id);

            var lst = em.ExecuteQueryLocally<ComFolder>(query);
            var lstItems = lst.ToList();

            return lstItems;
        }
        /// <summary>
        /// Returns null when the template folder id is not present in this company's cache.
        /// </summary>
        public static ComTemplateFolder GetComTemplateFolder_ById(long companyId, long comTemplateFolderId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComTemplateFolder>().Where(p => p.Id == comTemplateFolderId);
            IEnumerable<ComTemplateFolder> searchResults = em.ExecuteQueryLocally<ComTemplateFolder>(query);
            ComTemplateFolder item = searchResults.FirstOrDefault();
            return item;
        }

        /// <summary>
        /// Like the other by-id lookups, returns null for an id missing from the cache rather than
        /// throwing.
        /// </summary>
        public static ComDocumentClass GetComDocumentClass_ById(long companyId, long comDocumentClassId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(p => p.Id == comDocumentClassId);
            IEnumerable<ComDocumentClass> searchResults = em.ExecuteQueryLocally<ComDocumentClass>(query);
            ComDocumentClass item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Exact name match; with duplicate class names the first cached match is returned, and
        /// null when none match.
        /// </summary>
        public static ComDocumentClass GetComDocumentClass_ByName(long companyId, string comDocumentClassName)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(p => p.Name == comDocumentClassName);
            IEnumerable<ComDocumentClass> searchResults = em.ExecuteQueryLocally<ComDocumentClass>(query);
            ComDocumentClass item = searchResults.FirstOrDefault();
            return item;
        }

        /// <summary>
        /// Returns null when the category id is not cached for this company.
        /// </summary>
        public static ComFolderCategory GetComFolderCategory_ById(long companyId, long comFolderCategoryId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComFolderCategory>().Where(p => p.Id == comFolderCategoryId);
            IEnumerable<ComFolderCategory> searchResults = em.ExecuteQueryLocally<ComFolderCategory>(query);
            ComFolderCategory item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Reads the master manager, so no company id is needed, and the setting is shared across
        /// companies.
        /// </summary>
        public static MstSystemSetting GetMstSystemSetting_ById(long mstSystemSettingId)
        {
            var em = App.EntityManagerProvider.GetMaster();

            var query = new EntityQuery<MstSystemSetting>().Where(p => p.Id == mstSystemSettingId);
            IEnumerable<MstSystemSetting> searchResults = em.ExecuteQueryLocally<MstSystemSetting>(query);
            MstSystemSetting item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Company-level counterpart of GetMstSystemSetting_ById, read from the given company's
        /// cache; null when absent.
        /// </summary>
        public static ComSystemSetting GetComSystemSetting_ById(long companyId, long comSystemSettingId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComSystemSetting>().Where(p => p.Id == comSystemSettingId);
            IEnumerable<ComSystemSetting> searchResults = em.ExecuteQueryLocally<ComSystemSetting>(query);
            ComSystemSetting item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Exact name match against cached categories; the first match wins and null is returned
        /// when none match.
        /// </summary>
        public static ComFolderCategory GetComFolderCategory_ByName(long companyId, string comFolderCategoryName)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComFolderCategory>().Where(p => p.Name == comFolderCategoryName);
            IEnumerable<ComFolderCategory> searchResults = em.ExecuteQueryLocally<ComFolderCategory>(query);
            ComFolderCategory item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// From only sets a resource name; execution still reads the local cache, and with no Where
        /// clause every cached external application is returned, enabled or not.
        /// </summary>
        public static List<ComExternalApplication> GetComExternalApplication_All(long companyId) 
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComExternalApplication>().From("GetAllComExternalApplications");
            IEnumerable<ComExternalApplication> searchResults = em.ExecuteQueryLocally<ComExternalApplication>(query);
            List<ComExternalApplication> results = searchResults.ToList();
            return results;
        }
        #endregion === 1. Authentification ===
        /// <summary>
        /// Same set and order as GetComUser_All, except that the OrderBy is part of the EntityQuery
        /// rather than applied afterwards.
        /// </summary>
        public static List<ComUser> GetAllComUsers(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComUser>().OrderBy(p => p.UserName);
            var lstItems = em.ExecuteQueryLocally<ComUser>(query).ToList();
            return lstItems;
        }
		#region === 2. Class Explorer ===   
        /// <summary>
        /// Task classes are those whose ActionOnModification equals TypeAction.Task. A class tied
        /// to an external application is kept only while that application is enabled, and a class
        /// with no application code always passes.
        /// </summary>
        public static List<ComDocumentClass> GetAllComDocumentClassesForTask(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(p => p.ActionOnModification == (int)TypeAction.Task && 
            (p.ComExternalApplicationCd == null || (p.ComExternalApplicationCd != null && p.ComExternalApplication.IsEnabled == true))).OrderBy(p=>p.Name);
            var lstItems = em.ExecuteQueryLocally<ComDocumentClass>(query).ToList();
            return lstItems;
        }
        /// <summary>
        /// Negates the action test of GetAllComDocumentClassesForTask and keeps the same
        /// external-application filter, so any class passing that filter lands in exactly one of
        /// the two lists.
        /// </summary>
        public static List<ComDocumentClass> GetAllComDocumentClassesForDocument(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(p =>  p.ActionOnModification != (int)TypeAction.Task &&
            (p.ComExternalApplicationCd == null || (p.ComExternalApplicationCd != null && p.ComExternalApplication.IsEnabled == true))).OrderBy(p => p.Name);
            var lstItems = em.ExecuteQueryLocally<ComDocumentClass>(query).ToList();
            return lstItems;
        }
        /// <summary>
        /// Applies only the external-application filter, so the result is the union of the task and
        /// document lists, sorted by Name.
        /// </summary>
        public static List<ComDocumentClass> GetAllComDocumentClasses(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(  p => 
            (p.ComExternalApplicationCd == null || (p.ComExternalApplicationCd != null && p.ComExternalApplication.IsEnabled == true))).OrderBy(p=>p.Name);
            var lstItems = em.ExecuteQueryLocally<ComDocumentClass>(query).ToList();
            return lstItems;
        }

        /// <summary>
        /// Same external-application rule as the document class queries: categories with no
        /// application code always pass, and others need an enabled application.
        /// </summary>
        public static List<ComFolderCategory> GetAllComFolderCategories(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComFolderCategory>()
                .Where(p => 
                (p.ComExternalApplicationCd == null || (p.ComExternalApplicationCd != null && p.ComExternalApplication.IsEnabled == true))).OrderBy(p=>p.Name);
            var lstItems = em.ExecuteQueryLocally<ComFolderCategory>(query).ToList();
            return lstItems;
        }
        #endregion === 2. Class Explorer ===   

        /// <summary>
        /// Returns null when the icon id is not cached for this company.
        /// </summary>
        public static ComIcon GetComIconById(long companyId, long comIconId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComIcon>().Where(p => p.Id == comIconId);
            IEnumerable<ComIcon> searchResults = em.ExecuteQueryLocally<ComIcon>(query);
            ComIcon item = searchResults.FirstOrDefault();
            return item;
        }

        /// <summary>
        /// Selects the cached icons whose IsDualState is true, with no ordering applied.
        /// </summary>
        public static List<ComIcon> GetComIcons_Folders(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComIcon>().Where(p => p.IsDualState == true);
            var lstItems = em.ExecuteQueryLocally<ComIcon>(query).ToList();
            return lstItems;
        }

		#region === 3. Documents ===   
        /// <summary>
        /// Returns null when the document has not been loaded into this company's cache.
        /// </summary>
        public static ComDocument GetComDocument_ById(long companyId, long comDocumentId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocument>().Where(p => p.Id == comDocumentId);
            IEnumerable<ComDocument> searchResults = em.ExecuteQueryLocally<ComDocument>(query);
            ComDocument item = searchResults.FirstOrDefault();
            return item;
        }
        #endregion === 3. Documents ===   
        #region === 4. Company Settings ===   
        /// <summary>
        /// Reads the master manager; here companyId is the MstCompany key, not a selector of a
        /// company manager.
        /// </summary>
        public static MstCompany GetMstCompany_ById(long companyId)
        {
            var em = App.EntityManagerProvider.GetMaster();

            var query = new EntityQuery<MstCompany>().Where(p => p.Id == companyId);
            IEnumerable<MstCompany> searchResults = em.ExecuteQueryLocally<MstCompany>(query);
            MstCompany item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Matches the Sid property rather than a numeric Id; an unmatched userId yields null.
        /// </summary>
        public static MstUser GetMstUser_ById(string userId)
        {
            var em = App.EntityManagerProvider.GetMaster();

            var query = new EntityQuery<MstUser>().Where(p => p.Sid == userId);
            IEnumerable<MstUser> searchResults = em.ExecuteQueryLocally<MstUser>(query);
            MstUser item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Searches master users across all companies; the first cached match wins and null is
        /// returned when none match.
        /// </summary>
        public static MstUser GetMstUser_ByUserName(string userName)
        {
            var em = App.EntityManagerProvider.GetMaster();

            var query = new EntityQuery<MstUser>().Where(p => p.UserName == userName);
            IEnumerable<MstUser> searchResults = em.ExecuteQueryLocally<MstUser>(query);
            MstUser item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Returns every cached master company except any whose Name is exactly "User".
        /// </summary>
        public static List<MstCompany> GetMstCompany_All()
        {
            var em = App.EntityManagerProvider.GetMaster();

            var query = new EntityQuery<MstCompany>().Where(p => p.Name != "User");
            List<MstCompany> results = em.ExecuteQueryLocally<MstCompany>(query).ToList();

            return results;
        }
        /// <summary>
        /// From sets a resource name, but the query still runs against the cache with no filter, so
        /// every cached data type is returned.
        /// </summary>
        public static List<ComAtomicDataType> GetAllComAtomicDataTypes(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComAtomicDataType>().From("GetAllComAtomicDataTypes");
            IEnumerable<ComAtomicDataType> searchResults = em.ExecuteQueryLocally<ComAtomicDataType>(query);
            List<ComAtomicDataType> results = searchResults.ToList();
            return results;
        }
        /// <summary>
        /// Unfiltered, so built-in, external-application and ordinary attributes are all included,
        /// in cache order.
        /// </summary>
        public static List<ComAttribute> GetAllComAttributes(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComAttribute>().From("GetAllComAttributes");
            IEnumerable<ComAttribute> searchResults = em.ExecuteQueryLocally<ComAttribute>(query);
            List<ComAttribute> results = searchResults.ToList();
            return results;
        }
        /// <summary>
        /// Every cached note of the company, whether attached to a folder or to a document.
        /// </summary>
        public static List<ComNote> GetAllComNotes(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComNote>();
            IEnumerable<ComNote> searchResults = em.ExecuteQueryLocally<ComNote>(query);
            List<ComNote> results = searchResults.ToList();
            return results;
        }
        /// <summary>
        /// Returns null when the attribute id is not cached.
        /// </summary>
        public static ComAttribute GetComAttribute_ById(long companyId, long comAttributeId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComAttribute>().Where(p => p.Id == comAttributeId);
            IEnumerable<ComAttribute> searchResults = em.ExecuteQueryLocally<ComAttribute>(query);
            ComAttribute item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Exact name match; with duplicate names the first cached match is returned.
        /// </summary>
        public static ComAttribute GetComAttribute_ByName(long companyId, string comAttributeName)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComAttribute>().Where(p => p.Name == comAttributeName);
            IEnumerable<ComAttribute> searchResults = em.ExecuteQueryLocally<ComAttribute>(query);
            ComAttribute item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Returns null when no cached extension has this exact name.
        /// </summary>
        public static ComDocumentExtension GetComDocumentExtension_ByName(long companyId, string comDocumentExtensionName)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentExtension>().Where(p => p.Name == comDocumentExtensionName);
            IEnumerable<ComDocumentExtension> searchResults = em.ExecuteQueryLocally<ComDocumentExtension>(query);
            ComDocumentExtension item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Returns null when the note id is not cached.
        /// </summary>
        public static ComNote GetComNote_ById(long companyId, long comNoteId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComNote>().Where(p => p.Id == comNoteId);
            IEnumerable<ComNote> searchResults = em.ExecuteQueryLocally<ComNote>(query);
            ComNote item = searchResults.FirstOrDefault();
            return item;
        }
        /// <summary>
        /// Notes attached to one folder; an empty list when none are cached.
        /// </summary>
        public static List<ComNote> GetComNotes_ByComFolderId(long companyId, long comFolderId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComNote>().Where(p => p.ComFolderId == comFolderId);
            IEnumerable<ComNote> searchResults = em.ExecuteQueryLocally<ComNote>(query);
            List<ComNote> results = searchResults.ToList();
            return results;
        }
        /// <summary>
        /// Notes attached to one document; an empty list when none are cached.
        /// </summary>
        public static List<ComNote> GetComNotes_ByComDocumentId(long companyId, long comDocumentId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComNote>().Where(p => p.ComDocumentId == comDocumentId);
            IEnumerable<ComNote> searchResults = em.ExecuteQueryLocally<ComNote>(query);
            List<ComNote> results = searchResults.ToList();
            return results;
        }

        /// <summary>
        /// The ordering by Name is part of the query, so the list comes back sorted.
        /// </summary>
        public static List<ComDocumentExtension> GetAllComDocumentExtensions(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentExtension>().OrderBy(p=>p.Name);
            IEnumerable<ComDocumentExtension> searchResults = em.ExecuteQueryLocally<ComDocumentExtension>(query);
            List<ComDocumentExtension> results = searchResults.ToList();
            return results;
        }
        /// <summary>
        /// Combines the attributes linked to one document class with the attributes of every
        /// enabled external application.
        /// </summary>
        public static List<ComAttribute> GetComAttributesForDocumentClass(long companyId, long documentClassid)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(p => p.Id == documentClassid);
            IEnumerable<ComDocumentClass> searchResults = em.ExecuteQueryLocally<ComDocumentClass>(query);

            // If the class id is not cached, searchResults is empty and this step contributes
            // nothing, yet the external-application attributes are still appended below.
            IEnumerable<ComDocumentClassAttribute> attr = searchResults.SelectMany(q => q.ComDocumentClassAttributes);

            var results = attr.Select(p=>p.ComAttribute).ToList();

            // A second copy is made so AddRange grows a list separate from results.
            var results2 = results.ToList();

            // Add comattribute for external app
            var query3 = new EntityQuery<ComAttribute>().Where(p => p.ComExternalApplication != null && p.ComExternalApplication.IsEnabled == true);
            // Every attribute of every enabled external application is appended, not only those of
            // this class's application, and no Distinct is applied. For example, a class with 3
            // attributes and two enabled applications with 2 attributes each gives 7 entries.
            IEnumerable<ComAttribute> searchResults3 = em.ExecuteQueryLocally<ComAttribute>(query3);
            List<ComAttribute> results3 = searchResults3.ToList();
            results2.AddRange(results3);

            return results2;
        }
        /// <summary>
        /// Combines a category's enabled attribute links with the attributes of the category's own
        /// external application, if it has one.
        /// </summary>
        public static List<ComAttribute> GetComAttributesForFolderCategory(long companyId, long folderCategoryid)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComFolderCategory>().Where(p => p.Id == folderCategoryid);
            IEnumerable<ComFolderCategory> searchResults = em.ExecuteQueryLocally<ComFolderCategory>(query);

            // Only links whose IsEnabled is true contribute attributes.
            var attr = searchResults.SelectMany(q => q.ComFolderCategoryAttributes.Where(p => p.IsEnabled == true));

            var results = attr.Select(p => p.ComAttribute).ToList();
            var results2 = results.ToList();

            // First throws InvalidOperationException when the category id is not in the cache,
            // even though the attribute list has already been built.
            var ctg = searchResults.First();
            // Only the category's own application is consulted, matched by code alone, whereas
            // GetComAttributesForDocumentClass takes the attributes of every enabled application.
            if (ctg.ComExternalApplicationCd != null)
            {
                var queryApp = new EntityQuery<ComAttribute>().Where(p => p.ComExternalApplicationCd == ctg.ComExternalApplicationCd);
                var searchResultsApp = em.ExecuteQueryLocally<ComAttribute>(queryApp);
                List<ComAttribute> resultsApp = searchResultsApp.ToList();
                results2.AddRange(resultsApp);
            }

            return results2;
        }

        /// <summary>
        /// Resolves the attribute, then follows its ComAtomicDataType navigation property. An
        /// attribute id absent from the cache leaves item null, and reading its property then
        /// throws NullReferenceException.
        /// </summary>
        public static ComAtomicDataType GetComAtomicdatatype(long companyId, long attributeId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var queryUnit = new EntityQuery<ComAttribute>().Where(p => p.Id == attributeId);
            IEnumerable<ComAttribute> searchResultsUnit = em.ExecuteQueryLocally<ComAttribute>(queryUnit);
            ComAttribute item = searchResultsUnit.FirstOrDefault();

            var o = item.ComAtomicDataType;

            return o;
        }

        /// <summary>
        /// Keeps built-in attributes with no external application whose ApplicableObjectKind is
        /// Document or null, where null means the attribute applies to every object kind.
        /// </summary>
        public static List<ComAttribute> GetDefaultComAttributesForDocuments(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComAttribute>().Where(p => 
                ((p.ApplicableObjectKind == (int)FileSystemObjectsEnum.Document) || (p.ApplicableObjectKind == null)) &&
                p.ComExternalApplicationCd == null && 
                p.IsBuiltIn == true);
            IEnumerable<ComAttribute> searchResults = em.ExecuteQueryLocally<ComAttribute>(query);

            return searchResults.ToList();
        }

        /// <summary>
        /// Folder counterpart of the document query, so an attribute with a null
        /// ApplicableObjectKind appears in both lists.
        /// </summary>
        public static List<ComAttribute> GetDefaultComAttributesForFolders(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComAttribute>().Where(p =>
                ((p.ApplicableObjectKind == (int)FileSystemObjectsEnum.Folder) || (p.ApplicableObjectKind == null)) &&
                p.ComExternalApplicationCd == null &&
                p.IsBuiltIn == true
                );
            IEnumerable<ComAttribute> searchResults = em.ExecuteQueryLocally<ComAttribute>(query);

            return searchResults.ToList();
        }

        /// <summary>
        /// Gathers the attributes linked to any document class without an external application.
        /// </summary>
        public static List<ComAttribute> GetComAttributesForDocumentClasses(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComDocumentClass>().Where(p => p.ComExternalApplicationCd == null);
            IEnumerable<ComDocumentClass> searchResults = em.ExecuteQueryLocally<ComDocumentClass>(query);

            IEnumerable<ComDocumentClassAttribute> attr = searchResults.SelectMany(q => q.ComDocumentClassAttributes);

            var results = attr.Select(p => p.ComAttribute).ToList();

            // The cache keeps one entity instance per key, so Distinct collapses an attribute
            // shared by several classes; classes A {x, y} and B {y, z} give x, y, z.
            var results2 = results.Distinct().ToList();
            
            return results2;
        }
        /// <summary>
        /// Gathers the attributes of categories without an external application, counting only
        /// enabled links.
        /// </summary>
        public static List<ComAttribute> GetComAttributesForFolderCategories(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComFolderCategory>().Where(p => p.ComExternalApplicationCd == null);
            IEnumerable<ComFolderCategory> searchResults = em.ExecuteQueryLocally<ComFolderCategory>(query);

            var attr = searchResults.SelectMany(q => q.ComFolderCategoryAttributes.Where(p => p.IsEnabled == true));
 
            var results = attr.Select(p => p.ComAttribute).ToList();

            // Removes attributes reached through more than one category, just as for document
            // classes.
            var results2 = results.Distinct().ToList();

            return results2;
        }
        /// <summary>
        /// Flattens the ComAttributes collection of each enabled application, with no Distinct or
        /// ordering; attributes of disabled applications are left out.
        /// </summary>
        public static List<ComAttribute> GetComAttributesForExternalApplication(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComExternalApplication>().Where(p => p.IsEnabled == true);
            IEnumerable<ComExternalApplication> searchResults = em.ExecuteQueryLocally<ComExternalApplication>(query);

            IEnumerable<ComAttribute> attr = searchResults.SelectMany(q => q.ComAttributes);
            var results = attr.ToList();

            return results;
        }
        public static List<ComTaskParticipant> GetComTaskParticipant_ByDocumentId(long companyId, long comDocumentId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            // The document's cached participants, ordered by user SID.
            var query = new EntityQuery<ComTaskParticipant>().Where(p => p.ComDocumentId == comDocumentId).OrderBy(p=>p.ComUserSid);
            IEnumerable<ComTaskParticipant> searchResults = em.ExecuteQueryLocally<ComTaskParticipant>(query);
            List<ComTaskParticipant> results = searchResults.ToList();
            return results;
        }
        #endregion === 4. Company Settings ===   
        #region 5. Reminders
        /// <summary>
        /// Returns null when the reminder id is not cached.
        /// </summary>
        public static ComReminder GetComReminder_ById(long companyId, long comReminderId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            var query = new EntityQuery<ComReminder>().Where(p => p.Id == comReminderId);
            IEnumerable<ComReminder> searchResults = em.ExecuteQueryLocally<ComReminder>(query);
            ComReminder item = searchResults.FirstOrDefault();
            return item;
        }
        #endregion === 5. Reminders ===   

        #region === M. Misc ===
        /// <summary>
        /// Returns the company users that are enabled both in the company cache and in the master
        /// user cache.
        /// </summary>
        public static List<ComUser> GetActiveComUser_All(long companyId)
        {
            var em1 = App.EntityManagerProvider.GetMaster();
            var query1 = new EntityQuery<MstUser>();
            // Every cached master user is loaded first, so the membership test below runs in
            // memory.
            IEnumerable<MstUser> searchResults1 = em1.ExecuteQueryLocally<MstUser>(query1);
            List<MstUser> lMstUsers = searchResults1.ToList();

            var em = App.EntityManagerProvider.GetCompany(companyId);
            var query = new EntityQuery<ComUser>();
            IEnumerable<ComUser> searchResults = em.ExecuteQueryLocally<ComUser>(query);
            // A company user is kept only when its own RecordState is Enabled and some master user
            // with the same Sid is also Enabled. For example, a user enabled in the company but
            // disabled in the master record is dropped. Exists scans the whole master list once
            // per company user.
            var results = from p in searchResults
                        where p.RecordState == (int)TypeRecordState.Enabled && 
                        lMstUsers.Exists(q => q.Sid == p.Sid && q.RecordState == (int)TypeRecordState.Enabled)
                        select p;

            List<ComUser> lMstUserResults = results.ToList();
            return lMstUserResults;
        }
        #endregion  === M. Misc ===

        #endregion Company
    }
}
