/*
 * Static data-access calls for a client that keeps one shared master entity manager and one entity
 * manager per company, both obtained from App.EntityManagerProvider. Most methods build a Breeze
 * EntityQuery against a named server resource, optionally with parameters, await it, and return
 * the first entity, null or a list. Server results are merged into that manager's cache. Later
 * local queries (ExecuteQueryLocally) read only that cache, so several methods depend on an
 * earlier server query having filled it. The user and group listings first detach cached role
 * links, then reload users and roles and derive each user's UserKind. They then choose what to
 * return from the kind of the signed-in user. The document queries also fill in missing file-type
 * icons on the cached ComDocumentExtension entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Breeze.Sharp;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Services;
using Nordetra.Helpers;

namespace Nordetra.Repository
{
    /// <summary>
    /// Every member is static, so all state lives in the entity managers returned by
    /// App.EntityManagerProvider and in the signed-in user's AuthenticationToken, not in this
    /// class.
    /// </summary>
    public class RepositoryServer
    {
        /// <summary>
        /// Asks the company's server whether a folder has subfolders. The result comes back as a
        /// HasFoldersResult wrapper, not as an entity.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> GetHasFolders(long companyId,long comFolderId)
        {
            try
            {
                var em = App.EntityManagerProvider.GetCompany(companyId);
                // The second argument to From is a prototype instance that tells Breeze the shape
                // of the non-entity result; its false value is only the constructor argument.
                var query = Breeze.Sharp.EntityQuery.From<HasFoldersResult<bool>>("GetHasFolders", new HasFoldersResult<bool>(false))
                    .WithParameter("comFolderId", comFolderId);
                var lookupData = await query.Execute(em);
                // First throws if the server returns no row, and the catch below rethrows that
                // exception as well.
                var data = lookupData.First();
                return data.hasFolders;
            }
            catch (Exception e)
            {
                // The exception is written to the console and then rethrown with a bare throw, so
                // the caller still sees the original exception and stack trace.
                Console.WriteLine(e);
                throw;
            }
           
        }
        /// <summary>
        /// Returns one folder as seen by the given user group and user type, or null when none
        /// matches.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComFolder> GetFolder(long companyId, long comFolderId,
            string groupUserSid, string userType)
        {
            // Folder id 1 does not go to the GetFolder resource; it is fetched through
            // RepositoryComFolder.GetSpecialFolderAsync with kind 1 and the same user arguments.
            if (comFolderId == 1)
            {
                var comFolders = await RepositoryComFolder.GetSpecialFolderAsync(companyId, 1, groupUserSid,
                    userType);
                // FirstOrDefault gives null when the special-folder lookup returns nothing.
                var fldr = comFolders.FirstOrDefault();
                return fldr;
            }
            else
            {
                var em = App.EntityManagerProvider.GetCompany(companyId);

                // The group and user type travel as the tmpUserGroupId and tmpUserType parameters,
                // so the server can decide visibility for that caller.
                var q = new EntityQuery<ComFolder>()
                    .From("GetFolder")
                    .WithParameter("comFolderId", comFolderId)
                    .WithParameter("tmpUserGroupId",groupUserSid)
                    .WithParameter("tmpUserType",userType);
                var l = await em.ExecuteQuery<ComFolder>(q);
                var o = l.FirstOrDefault();
                return o;
            }

         

        }
        /// <summary>
        /// Refreshes one user's cached data before the public lookups below read it locally. It
        /// detaches the user's cached role links in the master and in each cached company, then
        /// reloads the user from the server. It derives the user's UserKind and copies it onto that
        /// user's ComUser in every company. It always returns true unless a step throws.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> DumpUser_ByUserName(string userName)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();

            var qMstUserRoles = new EntityQuery<MstUserRole>().Where(p => p.MstUser.UserName == userName);
            // The local query finds only role links already in the master cache whose MstUser
            // navigation is loaded with a matching UserName.
            var rMstUserRoles = emMaster.ExecuteQueryLocally(qMstUserRoles);
            var lMstUserRoles = rMstUserRoles.ToList();
            // The results are a snapshot list, so detaching entities does not change the list
            // while this loop drains it. Detaching drops role links from the cache, so a role that
            // was removed on the server no longer shows up in later local queries.
            while (lMstUserRoles.Count > 0)
            {
                var oMstUserRole = lMstUserRoles[0];
                lMstUserRoles.Remove(oMstUserRole);
                oMstUserRole.EntityAspect.Detach();
            }

            // The companies come from the master cache, not the server. A company that has not
            // been loaded yet is skipped both here and in the UserKind copy further down.
            var qCompanies = new EntityQuery<MstCompany>();
            var rCompanies = emMaster.ExecuteQueryLocally(qCompanies);
            var lCompanies = rCompanies.ToList();
            foreach (var oCompany in lCompanies)
            {
                var emCompany = App.EntityManagerProvider.GetCompany(oCompany.Id);

                // Company role links are matched through their ComUser navigation, so links whose
                // ComUser is not in the cache stay attached.
                var qComUserRoles = new EntityQuery<ComUserRole>().Where(p => p.ComUser.UserName == userName);
                var rComUserRoles = emCompany.ExecuteQueryLocally(qComUserRoles);
                var lComUserRoles = rComUserRoles.ToList();
                while (lComUserRoles.Count > 0)
                {
                    var oComUserRole = lComUserRoles[0];
                    lComUserRoles.Remove(oComUserRole);
                    oComUserRole.EntityAspect.Detach();
                }
            }

            // GetAllUsers filtered by UserName runs on the server, which reloads the user into the
            // master cache and refreshes its fields.
            var qMstUser = new EntityQuery<MstUser>().From("GetAllUsers")
                .Where(p => p.UserName == userName);
            var rMstUser = await emMaster.ExecuteQuery(qMstUser);
            var oMstUser = rMstUser.FirstOrDefault();
            // No matching user ends the refresh early with true. The caller's later local lookup
            // then finds only what was cached before, which may be nothing.
            if (oMstUser == null)
                return true;

            var qryRoles = new EntityQuery<MstRole>();
            var roles = qryRoles.From("GetAllRoles");
            var roles2 = await emMaster.ExecuteQuery(roles);
            // The full role list is loaded so the administrator roles can be found by name below.
            var roles3 = roles2.ToList();

            // Find returns null if no role has this name, and reading companyAdmin.Sid while
            // building the next filter then throws.
            var companyAdmin = roles3.Find(r => r.Name == "CompanyAdministrator");
            var qMstUserCompanyAdmins = new EntityQuery<MstUserRole>()
                .From("GetAllUserRoles")
                .Where(p => p.MstRoleSid == companyAdmin.Sid);
            // Adding a second Where to the query combines both conditions, so the server returns
            // only this user's CompanyAdministrator links.
            var rCompanyAdmins = qMstUserCompanyAdmins.Where(p => p.MstUserSid == oMstUser.Sid);
            var rMstUserCompanyAdmins = await emMaster.ExecuteQuery(rCompanyAdmins);
            var CompanyAdminList = rMstUserCompanyAdmins.ToList();

            var systemAdmin = roles3.Find(r => r.Name == "SystemAdministrator");
            var qMstUserSystemAdmins = new EntityQuery<MstUserRole>()
                .From("GetAllUserRoles")
                .Where(p => p.MstRoleSid == systemAdmin.Sid);
            var rSystemAdmins = qMstUserSystemAdmins.Where(p => p.MstUserSid == oMstUser.Sid);
            var rMstUserSystemAdmins = await emMaster.ExecuteQuery(rSystemAdmins);
            var SystemAdminList = rMstUserSystemAdmins.ToList();

            // The checks run in a fixed order: built-in first, then record state 0 (inactive),
            // then system administrator, then company administrator, then plain user. For example,
            // a non-built-in user with RecordState 1 who holds both administrator roles becomes
            // SystemAdministrator. The same user with RecordState 0 becomes InActive whatever
            // roles they hold.
            if (oMstUser.IsBuiltIn)
                oMstUser.UserKind = UserKindsEnum.BuiltIn;
            else if (oMstUser.RecordState == 0)
                oMstUser.UserKind = UserKindsEnum.InActive;
            else
            {
                // Both lists were already filtered to this user's Sid on the server, so any entry
                // found here means the user holds that role.
                if (SystemAdminList.Find(p => p.MstUserSid == oMstUser.Sid) != null)
                    oMstUser.UserKind = UserKindsEnum.SystemAdministrator;
                else if (CompanyAdminList.Find(p => p.MstUserSid == oMstUser.Sid) != null)
                    oMstUser.UserKind = UserKindsEnum.CompanyAdministrator;
                else
                    oMstUser.UserKind = UserKindsEnum.User;
            }
            foreach (var oCompany in lCompanies)
            {
                var emCompany = App.EntityManagerProvider.GetCompany(oCompany.Id);

                // Each company's user is loaded from the server by name so that the master's
                // UserKind can be written onto it.
                var qComUser = new EntityQuery<ComUser>().From("GetAllComUsers")
                    .Where(p => p.UserName == userName);
                var rComUser = await emCompany.ExecuteQuery(qComUser);
                // First throws if a cached company has no ComUser with this name, and the
                // companies after it are then not updated.
                var oComUser = rComUser.First();

                oComUser.UserKind = oMstUser.UserKind;
            }

            return true;
        }
        /// <summary>
        /// Loads the named group into the master cache and into each cached company's cache so that
        /// the local lookups that follow can find it. It returns true unless a query throws.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> DumpGroup_ByGroupName(string groupName)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();

            var qCompanies = new EntityQuery<MstCompany>();
            var rCompanies = emMaster.ExecuteQueryLocally(qCompanies);
            var lCompanies = rCompanies.ToList();
            foreach (var oCompany in lCompanies)
            {
                var emCompany = App.EntityManagerProvider.GetCompany(oCompany.Id);
            }

            var qMstGroup = new EntityQuery<MstGroup>().From("GetAllGroups")
                .Where(p => p.Name == groupName);
            var rMstGroup = await emMaster.ExecuteQuery(qMstGroup);
            // First throws when the server has no master group with this name.
            var oMstGroup = rMstGroup.First();

            foreach (var oCompany in lCompanies)
            {
                var emCompany = App.EntityManagerProvider.GetCompany(oCompany.Id);
                var qComGroup = new EntityQuery<ComGroup>().From("GetAllComGroups")
        .Where(p => p.Name == groupName);
                var rComGroup = await emCompany.ExecuteQuery(qComGroup);
                // The loaded company group is not used here; the query is run so that the group
                // lands in that company's cache. First throws if a company lacks the group.
                var oComGroup = rComGroup.First();
            }
            return true;
        }

        /// <summary>
        /// Refreshes the user through DumpUser_ByUserName and then reads the MstUser from the
        /// master cache. It must run in that order, because the local query sees only cached
        /// entities.
        /// </summary>
        public static async System.Threading.Tasks.Task<MstUser> GetMstUser_ByUserName(string userName)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();

            await DumpUser_ByUserName(userName);

            var qMstUser = new EntityQuery<MstUser>().Where(p => p.UserName == userName);
            var rMstUser = emMaster.ExecuteQueryLocally(qMstUser);
            // First throws if neither the refresh nor an earlier query put the user into the
            // master cache.
            var oMstUser = rMstUser.First();
            return oMstUser;
        }
        /// <summary>
        /// Asks the master server to end the session of the given user. The returned rows are
        /// ignored, and the method returns true whenever the call does not throw.
        /// </summary>
        public static async Task<bool> KillUserSession(string userSid)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>()
                .From("KillUserSession")
                .WithParameter("userSid", userSid);
            var result = await emMaster.ExecuteQuery(q);
            return true;
        }
        /// <summary>
        /// Returns the single string the master server produces for GetComputerSignature. First
        /// throws if the server returns no value.
        /// </summary>
        public static async Task<string> GetComputerSignature()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>()
                .From("GetComputerSignature");
            var result = await emMaster.ExecuteQuery(q);
            string sig = result.First();
            return sig;
        }
        /// <summary>
        /// Starts the Logout query on the master server without awaiting it. The method returns
        /// before the server replies, and the result is never read.
        /// </summary>
        public static void Logout()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>()
                .From("Logout");
            emMaster.ExecuteQuery(q);
        }
        /// <summary>
        /// Returns the server's answer as a string, exactly as received. First throws on an empty
        /// result.
        /// </summary>
        public static async Task<string> GetEligibleNumberOfUsers()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>()
                
                .From("GetEligibleNumberOfUsers");
            var result = await emMaster.ExecuteQuery(q);
            string sig = result.First();
            return sig;
        }
        /// <summary>
        /// Like the call above, it returns the first string from the server unconverted and throws
        /// when there is none.
        /// </summary>
        public static async Task<string> GetAvailableLicesesForUsers()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>()

                .From("GetAvailableLicesesForUsers");
            var result = await emMaster.ExecuteQuery(q);
            string sig = result.First();
            return sig;
        }
        /// <summary>
        /// Loads the active sessions through the master manager's GetAllActiveUserSessions resource
        /// and returns them as a list, which is empty when the server sends none.
        /// </summary>
        public static async Task<List<MstSession>> GetAllActiveUserSessions(long companyId)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var qActiveuser = new EntityQuery<MstSession>();
            qActiveuser = qActiveuser.From("GetAllActiveUserSessions");
            var rMstGroups = await emMaster.ExecuteQuery(qActiveuser);
            var lMstGroups = rMstGroups.ToList();


            return lMstGroups;
        }
        /// <summary>
        /// Reads the license count as a string and converts it to an int.
        /// </summary>
        public static async Task<int> GetUnusedLicenseCount()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>()

                .From("GetUnusedLicenseCount");
            var result = await emMaster.ExecuteQuery(q);
            
            string ununsedLicenseCountString = result.First();
            // Convert.ToInt32 parses with the current culture. For example, "12" becomes 12, a
            // null string becomes 0, and non-numeric text throws FormatException.
            var ununsedLicenseCount = Convert.ToInt32(ununsedLicenseCountString);

            return ununsedLicenseCount;
        }
        /// <summary>
        /// The signed-in user's reminders that are due, from each accessible company's OData ComReminders (its
        /// active reminders; the master service has no list across companies).
        /// </summary>
        public static async Task<List<ReminderNotification>> GetMyNotifications()
        {
            // Companies are queried one after another, so the total wait is the sum of the
            // per-company calls. A failure in any company stops the whole method without a partial
            // result.
            var result = new List<ReminderNotification>();
            foreach (var company in App.AccessibleCompanies)
            {
                // Each company has its own OData endpoint, whose root is the branding base URI
                // with the company id appended.
                var context = new global::Default.Container(new Uri(Branding.ApiBaseUri + company.Id));
                // The handler adds a bearer Authorization header to every request this container
                // builds. It reads the token at request time, so it uses the token current when
                // the request is sent.
                context.BuildingRequest += (s, e) => e.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                var reminders = await context.ComReminders.ExecuteAsync();
                // The due-time filter runs on the client after all of the company's reminders have
                // been fetched. For example, a reminder with TriggerDateTime one minute ago is
                // kept, and one due tomorrow is dropped. Each item is tagged with the id of the
                // company it came from.
                result.AddRange(reminders.Where(p => p.TriggerDateTime <= DateTimeOffset.Now).Select(p => new ReminderNotification
                {
                    Id = p.Id, CompanyId = company.Id, ObjectKind = p.ObjectKind, ObjectId = p.ObjectId,
                    ObjectName = p.ObjectName, MemoText = p.MemoText, TriggerDateTime = p.TriggerDateTime
                }));
            }
            return result;
        }

        /// <summary>
        /// Fetches a string-to-string map for one folder; FirstOrDefault returns null when the
        /// server sends no map.
        /// </summary>
        public static async Task<Dictionary<string,string>> GetListOfPossibleValues(long companyId,long comFolderId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<Dictionary<string, string>>()

                .From("GetListOfPossibleValues")
                .WithParameter("comFolderId",comFolderId);
            var result = await emCompany.ExecuteQuery(q);

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Group counterpart of GetMstUser_ByUserName: it loads the group into the caches first and
        /// then reads it locally.
        /// </summary>
        public static async System.Threading.Tasks.Task<MstGroup> GetMstGroup_ByGroupName(string groupName)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();

           await DumpGroup_ByGroupName( groupName);

            var qMstGroup = new EntityQuery<MstGroup>().Where(p => p.Name == groupName);
            var rMstGroup = emMaster.ExecuteQueryLocally(qMstGroup);
            // First throws when the group is not in the master cache, although
            // DumpGroup_ByGroupName would already have thrown in that case.
            var oMstGroup = rMstGroup.First();
            return oMstGroup;
        }
        /// <summary>
        /// Returns the server's allowedOperationCsv text for one folder, as one comma-separated
        /// string that is not split here.
        /// </summary>
        public static async Task<string> GetAllowedOperations_ByFolderId(long companyId,long comFolderId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            // The AllowedOperationsResult prototype with an empty string tells Breeze the shape of
            // this non-entity result.
            var q = EntityQuery.From<AllowedOperationsResult<string>>("GetAllowedOperations", new AllowedOperationsResult<string>(""))
                .WithParameter("comFolderId", comFolderId);
            var data = await q.Execute(em);
            // First throws if the server returns no row.
            return data.First().allowedOperationCsv;
        }
        /// <summary>
        /// Runs the full user refresh and then reads that user's ComUser from the given company's
        /// cache.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComUser> GetComUser_ByUserName(long companyId, string userName)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);

            // The refresh touches every cached company, not only companyId. It also writes
            // UserKind onto the ComUser that is read next.
            await DumpUser_ByUserName(userName);

            var qComUser = new EntityQuery<ComUser>().Where(p => p.UserName == userName);
            var rComUser = emCompany.ExecuteQueryLocally(qComUser);
            // FirstOrDefault returns null when this company's cache holds no ComUser with the
            // name. GetMstCompanies_AccessibleByUserName depends on that null.
            var oComUser = rComUser.FirstOrDefault();
            return oComUser;
        }
        /// <summary>
        /// Lists the users of one company with UserKind and isActiveInSystem filled in from the
        /// master users. Built-in users and system administrators get every cached ComUser; any
        /// other signed-in user gets only those not marked InActive.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComUser>> GetComUser_All(long companyId)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);

            // Every MstUserRole in the master cache is detached, not only one user's, because this
            // method reclassifies all users.
            var qMstUserRoles = new EntityQuery<MstUserRole>();
            var rMstUserRoles = emMaster.ExecuteQueryLocally(qMstUserRoles);
            var lMstUserRoles = rMstUserRoles.ToList();
            while (lMstUserRoles.Count > 0)
            {
                var oMstUserRole = lMstUserRoles[0];
                lMstUserRoles.Remove(oMstUserRole);
                oMstUserRole.EntityAspect.Detach();
            }

            // Only this company's cached ComUserRole entities are detached; other companies'
            // caches are left as they are.
            var qComUserRoles = new EntityQuery<ComUserRole>();
            var rComUserRoles = emCompany.ExecuteQueryLocally(qComUserRoles);
            var lComUserRoles = rComUserRoles.ToList();
            while (lComUserRoles.Count > 0)
            {
                var oComUserRole = lComUserRoles[0];
                lComUserRoles.Remove(oComUserRole);
                oComUserRole.EntityAspect.Detach();
            }

            var qMstUser = new EntityQuery<MstUser>();
            qMstUser = qMstUser.From("GetAllUsers");
            var rMstUser = await emMaster.ExecuteQuery(qMstUser);
            var lMstUser = rMstUser.ToList();

            var qryRoles = new EntityQuery<MstRole>();
            var roles = qryRoles.From("GetAllRoles");
            var roles2 = await emMaster.ExecuteQuery(roles);
            var roles3 = roles2.ToList();

            // If either administrator role name is missing, Find returns null and building the
            // filter that reads Sid throws.
            var companyAdmin = roles3.Find(r => r.Name == "CompanyAdministrator");
            var qMstUserCompanyAdmins = new EntityQuery<MstUserRole>()
                .From("GetAllUserRoles")
                .Where(p => p.MstRoleSid == companyAdmin.Sid);
            // This fetches the CompanyAdministrator links of all users at once, unlike
            // DumpUser_ByUserName, which also filters by one user's Sid.
            var rCompanyAdmins = await emMaster.ExecuteQuery(qMstUserCompanyAdmins);
            var CompanyAdminList = rCompanyAdmins.ToList();

            var systemAdmin = roles3.Find(r => r.Name == "SystemAdministrator");
            var qMstUserSystemAdmins = new EntityQuery<MstUserRole>()
                .From("GetAllUserRoles")
                .Where(p => p.MstRoleSid == systemAdmin.Sid);
            var rSystemAdmins = await emMaster.ExecuteQuery(qMstUserSystemAdmins);
            var SystemAdminList = rSystemAdmins.ToList();

            // Each master user gets a UserKind by the same order used in DumpUser_ByUserName:
            // built-in, inactive, system administrator, company administrator, then plain user.
            foreach (var oMstUser in lMstUser)
            {
                if (oMstUser.IsBuiltIn)
                    oMstUser.UserKind = UserKindsEnum.BuiltIn;
                else if (oMstUser.RecordState == 0)
                    oMstUser.UserKind = UserKindsEnum.InActive;
                else
                {
                    if (SystemAdminList.Find(p => p.MstUserSid == oMstUser.Sid) != null)
                        oMstUser.UserKind = UserKindsEnum.SystemAdministrator;
                    else if (CompanyAdminList.Find(p => p.MstUserSid == oMstUser.Sid) != null)
                        oMstUser.UserKind = UserKindsEnum.CompanyAdministrator;
                    else
                        oMstUser.UserKind = UserKindsEnum.User;
                }
            }

            var qComUser = new EntityQuery<ComUser>();
            qComUser = qComUser.From("GetAllComUsers");
            var rComUser = await emCompany.ExecuteQuery(qComUser);
            var lComUser = rComUser.ToList();
            foreach (var oComUser in lComUser)
            {
                // First throws if a company user has no master user with the same UserName, which
                // stops the method.
                var oMstUser = lMstUser.First(p => p.UserName == oComUser.UserName);

                oComUser.UserKind = oMstUser.UserKind;
                // The master RecordState is copied into isActiveInSystem, so a user who is
                // inactive in the master also shows as inactive here.
                oComUser.isActiveInSystem = oMstUser.RecordState;
            }

            // The signed-in user is found in the master cache by AuthenticationToken.Username.
            // First throws if that user is not cached; the GetAllUsers load above normally puts
            // them there.
            var qMstUserLoggedIn = new EntityQuery<MstUser>().Where(p => p.UserName == AuthenticationToken.Username);
            var rMstUserLoggedIn = emMaster.ExecuteQueryLocally(qMstUserLoggedIn);
            var oMstUserLoggedIn = rMstUserLoggedIn.First();

            // The local query returns every ComUser in this company's cache, including any cached
            // by earlier calls, not only the rows returned by GetAllComUsers above.
            if (oMstUserLoggedIn.UserKind == UserKindsEnum.BuiltIn || oMstUserLoggedIn.UserKind == UserKindsEnum.SystemAdministrator)
            {
                var qComUsersAll = new EntityQuery<ComUser>();
                var rComUsersAll = emCompany.ExecuteQueryLocally(qComUsersAll);
                var lComUsersAll = rComUsersAll.ToList();
                return lComUsersAll;
            }
            else
            {
                // For any other signed-in kind, users whose computed UserKind is InActive are
                // filtered out of the cached set.
                var qComUsersCompanyAdmin = new EntityQuery<ComUser>()
                    .Where(p => p.UserKind != UserKindsEnum.InActive);
                var rComUsersCompanyAdmin = emCompany.ExecuteQueryLocally(qComUsersCompanyAdmin);
                var lComUsersAll = rComUsersCompanyAdmin.ToList();
                return lComUsersAll;
            }
        }
        /// <summary>
        /// Loads all document classes for the company. The OrderBy is part of the query sent to the
        /// server, so the list comes back sorted by Name.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComDocumentClass>> GetAllComDocumentClasses(long companyId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComDocumentClass>();
            q = q.From("GetAllComDocumentClasses")
                .OrderBy(p => p.Name);
            var r = await emCompany.ExecuteQuery(q);
            return r.ToList();
        }
        /// <summary>
        /// Returns the operation rows attached to one folder role; the list is empty when there are
        /// none.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComFolderRoleOperation>> GetComFolderRoleOperations_ByComFolderRoleId(long companyId,long comFolderRoleId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolderRoleOperation>();
            q = q.From("GetComFolderRoleOperations_ByComFolderRoleId")
                .WithParameter("comFolderRoleId",comFolderRoleId);
            var r = await emCompany.ExecuteQuery(q);
            return r.ToList();
        }
        /// <summary>
        /// Returns the group memberships of one user, identified by Sid, in the given company.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComUserGroup>> GetComUserGroup_ByUserId(long companyId, string userSid)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserGroup>();
            q = q.From("GetComUserGroup_ByUserId")
                .WithParameter("userSid", userSid);
            var r = await emCompany.ExecuteQuery(q);
            return r.ToList();
        }
        /// <summary>
        /// Returns the memberships of one group by its numeric id; note that this overload takes a
        /// long, while the per-user overload above takes a Sid string.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComUserGroup>> GetComUserGroup_ByGroupId(long companyId, long groupId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserGroup>();
            q = q.From("GetComUserGroup_ByGroupId")
                .WithParameter("groupId", groupId);
            var r = await emCompany.ExecuteQuery(q);
            return r.ToList();
        }
        /// <summary>
        /// Returns the role links of one user by Sid, which the server loads into the company
        /// cache.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComUserRole>> GetComUserRole_ByUserId(long companyId, string userSid)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserRole>();
            q = q.From("GetComUserRole_ByUserId")
                .WithParameter("userSid", userSid);
            var r = await emCompany.ExecuteQuery(q);
            return r.ToList();
        }
        /// <summary>
        /// Like the document classes, the categories come back sorted by Name from the server.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComFolderCategory>> GetAllComFolderCategories(long companyId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolderCategory>();
            q = q.From("GetAllComFolderCategories")
                .OrderBy(p => p.Name);
            var r = await emCompany.ExecuteQuery(q);
            return r.ToList();
        }

        /// <summary>
        /// Looks up one attribute value of a document by attribute name and returns null when the
        /// server finds none.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComDocumentAttribute> GetComDocumentAttribute_By_AttributeName(long companyId,long comDocumentId,string attributeName)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComDocumentAttribute>();
            q = q.From("GetComDocumentAttribute_By_AttributeName")
                .WithParameter("comDocumentId",comDocumentId)
                .WithParameter("attributeName",attributeName);
            var r = await emCompany.ExecuteQuery(q);
            var lst= r.ToList();
            return lst.FirstOrDefault();
        }
        /// <summary>
        /// Loads the document rows of a folder, optionally limited to a task, and then gives cached
        /// file extensions their icons.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<PseudoComDocument2>> GetComDocuments_By_FolderId(long companyId, long comFolderId,long? comTaskId,int consolidatedObjectState)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<PseudoComDocument2>();
            q = q.From("GetComDocuments_By_FolderId")
                .WithParameter("comFolderId", comFolderId)
                .WithParameter("comTaskId",comTaskId??-1)
                .WithParameter("consolidatedObjectState", consolidatedObjectState);
            var r = await emCompany.ExecuteQuery(q);
            // Only extensions whose Bitmap is still null are selected, so each cached extension
            // has its icon looked up once. Later calls skip extensions that already have one.
            var z = new EntityQuery<ComDocumentExtension>().Where(p=>p.Bitmap==null);
            var zl = emCompany.ExecuteQueryLocally(z).ToList();
            foreach (var comDocumentExtension in zl)
            {
                // The icon is chosen from the extension's Name through FileIconManager. The true
                // argument is passed as it stands.
                comDocumentExtension.Bitmap = FileIconManager.FindIconForFilename(comDocumentExtension.Name, true);
            }
            return r.ToList();
        }
        /// <summary>
        /// Loads master groups and this company's groups and returns the cached company groups
        /// allowed for the signed-in user. Built-in users and system administrators see all of
        /// them; others see only groups whose RecordState is not 0.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComGroup>> GetComGroup_All(long companyId)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);

            var qMstGroup = new EntityQuery<MstGroup>();
            qMstGroup = qMstGroup.From("GetAllGroups");
            var rMstGroup = await emMaster.ExecuteQuery(qMstGroup);
            var lMstGroup = rMstGroup.ToList();

            var qComGroup = new EntityQuery<ComGroup>();
            qComGroup = qComGroup.From("GetAllComGroups");
            var rComGroup = await emCompany.ExecuteQuery(qComGroup);
            var lComGroup = rComGroup.ToList();
            // The loop keeps nothing. Its effect is that First throws when a company group has no
            // master group of the same name.
            foreach (var oComGroup in lComGroup)
            {
                var oMstGroup = lMstGroup.First(p => p.Name == oComGroup.Name);
            }

            // Unlike GetComUser_All, this method does not compute UserKind. The signed-in user's
            // kind must already have been set by one of the user methods or by
            // UpdateCalculatedFields_MstUser, and First throws if the user is not cached.
            var qMstUserLoggedIn = new EntityQuery<MstUser>().Where(p => p.UserName == AuthenticationToken.Username);
            var rMstUserLoggedIn = emMaster.ExecuteQueryLocally(qMstUserLoggedIn);
            var oMstUserLoggedIn = rMstUserLoggedIn.First();

            if (oMstUserLoggedIn.UserKind == UserKindsEnum.BuiltIn || oMstUserLoggedIn.UserKind == UserKindsEnum.SystemAdministrator)
            {
                var qComGroupsAll = new EntityQuery<ComGroup>();
                var rComGroupsAll = emCompany.ExecuteQueryLocally(qComGroupsAll);
                var lComGroupsAll = rComGroupsAll.ToList();
                return lComGroupsAll;
            }
            else
            {
                // RecordState 0 groups are left out for signed-in users who are neither built-in
                // nor system administrators.
                var qComGroupsCompanyAdmin = new EntityQuery<ComGroup>()
                    .Where(p => p.RecordState != 0);
                var rComGroupsCompanyAdmin = emCompany.ExecuteQueryLocally(qComGroupsCompanyAdmin);
                var lComGroupsAll = rComGroupsCompanyAdmin.ToList();
                return lComGroupsAll;
            }
        }
        /// <summary>
        /// Master counterpart of GetComUser_All. It detaches role links in the master and in each
        /// cached company, reloads all users and admin role links, and computes every user's
        /// UserKind. It then returns the cached users that the signed-in user's kind allows.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstUser>> GetMstUser_All()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();

            var qMstUserRoles = new EntityQuery<MstUserRole>();
            var rMstUserRoles = emMaster.ExecuteQueryLocally(qMstUserRoles);
            var lMstUserRoles = rMstUserRoles.ToList();
            while (lMstUserRoles.Count > 0)
            {
                var oMstUserRole = lMstUserRoles[0];
                lMstUserRoles.Remove(oMstUserRole);
                oMstUserRole.EntityAspect.Detach();
            }

            var qCompanies = new EntityQuery<MstCompany>();
            var rCompanies = emMaster.ExecuteQueryLocally(qCompanies);
            var lCompanies = rCompanies.ToList();
            // Company role links are detached in every company already cached in the master, so
            // later company role queries start from fresh data.
            foreach (var oCompany in lCompanies)
            {
                var emCompany = App.EntityManagerProvider.GetCompany(oCompany.Id);

                var qComUserRoles = new EntityQuery<ComUserRole>();
                var rComUserRoles = emCompany.ExecuteQueryLocally(qComUserRoles);
                var lComUserRoles = rComUserRoles.ToList();
                while (lComUserRoles.Count > 0)
                {
                    var oComUserRole = lComUserRoles[0];
                    lComUserRoles.Remove(oComUserRole);
                    oComUserRole.EntityAspect.Detach();
                }
            }

            var qMstUsers = new EntityQuery<MstUser>();
            qMstUsers = qMstUsers.From("GetAllUsers");
            var rMstUsers = await emMaster.ExecuteQuery(qMstUsers);
            var lMstUsers = rMstUsers.ToList();

            var qryRoles = new EntityQuery<MstRole>();
            var roles = qryRoles.From("GetAllRoles");
            var roles2 = await emMaster.ExecuteQuery(roles);
            var roles3 = roles2.ToList();

            var companyAdmin = roles3.Find(r => r.Name == "CompanyAdministrator");
            var qMstUserCompanyAdmins = new EntityQuery<MstUserRole>()
                .From("GetAllUserRoles")
                .Where(p => p.MstRoleSid == companyAdmin.Sid);
            var rCompanyAdmins = await emMaster.ExecuteQuery(qMstUserCompanyAdmins);
            var CompanyAdminList = rCompanyAdmins.ToList();

            var systemAdmin = roles3.Find(r => r.Name == "SystemAdministrator");
            var qMstUserSystemAdmins = new EntityQuery<MstUserRole>()
                .From("GetAllUserRoles")
                .Where(p => p.MstRoleSid == systemAdmin.Sid);
            var rSystemAdmins = await emMaster.ExecuteQuery(qMstUserSystemAdmins);
            var SystemAdminList = rSystemAdmins.ToList();

            // The UserKind rules match DumpUser_ByUserName; the difference is that they run for
            // every master user in one pass.
            foreach (var oMstUser in lMstUsers)
            {
                if (oMstUser.IsBuiltIn)
                    oMstUser.UserKind = UserKindsEnum.BuiltIn;
                else if (oMstUser.RecordState == 0)
                    oMstUser.UserKind = UserKindsEnum.InActive;
                else
                {
                    if (SystemAdminList.Find(p => p.MstUserSid == oMstUser.Sid) != null)
                        oMstUser.UserKind = UserKindsEnum.SystemAdministrator;
                    else if (CompanyAdminList.Find(p => p.MstUserSid == oMstUser.Sid) != null)
                        oMstUser.UserKind = UserKindsEnum.CompanyAdministrator;
                    else
                        oMstUser.UserKind = UserKindsEnum.User;
                }
            }

            var qMstUserLoggedIn = new EntityQuery<MstUser>().Where(p => p.UserName == AuthenticationToken.Username);
            var rMstUserLoggedIn = emMaster.ExecuteQueryLocally(qMstUserLoggedIn);
            var oMstUserLoggedIn = rMstUserLoggedIn.First();

            // Built-in users and system administrators get every cached MstUser. Other signed-in
            // users get only users whose UserKind is not InActive.
            if (oMstUserLoggedIn.UserKind == UserKindsEnum.BuiltIn || oMstUserLoggedIn.UserKind == UserKindsEnum.SystemAdministrator)
            {
                var qMstUsersAll = new EntityQuery<MstUser>();
                var rMstUsersAll = emMaster.ExecuteQueryLocally(qMstUsersAll);
                var lMstUsersAll = rMstUsersAll.ToList();
                return lMstUsersAll;
            }
            else
            {
                var qMstUsersCompanyAdmin = new EntityQuery<MstUser>()
                    .Where(p => p.UserKind != UserKindsEnum.InActive);
                var rMstUsersCompanyAdmin = emMaster.ExecuteQueryLocally(qMstUsersCompanyAdmin);
                var lMstUsersAll = rMstUsersCompanyAdmin.ToList();
                return lMstUsersAll;
            }
        }
        /// <summary>
        /// Loads all groups into the master cache and returns every cached MstGroup. First throws
        /// if the signed-in user is not in the master cache.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstGroup>> GetMstGroup_All()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();

            var qCompanies = new EntityQuery<MstCompany>();
            var rCompanies = emMaster.ExecuteQueryLocally(qCompanies);
            var lCompanies = rCompanies.ToList();
            foreach (var oCompany in lCompanies)
            {
                var emCompany = App.EntityManagerProvider.GetCompany(oCompany.Id);
            }

            var qMstGroups = new EntityQuery<MstGroup>();
            qMstGroups = qMstGroups.From("GetAllGroups");
            var rMstGroups = await emMaster.ExecuteQuery(qMstGroups);
            var lMstGroups = rMstGroups.ToList();

            var qMstUserLoggedIn = new EntityQuery<MstUser>().Where(p => p.UserName == AuthenticationToken.Username);
            var rMstUserLoggedIn = emMaster.ExecuteQueryLocally(qMstUserLoggedIn);
            var oMstUserLoggedIn = rMstUserLoggedIn.First();

            // Both branches run the same unfiltered local query, so the signed-in user's kind does
            // not change the result.
            if (oMstUserLoggedIn.UserKind == UserKindsEnum.BuiltIn || oMstUserLoggedIn.UserKind == UserKindsEnum.SystemAdministrator)
            {
                var qMstGroupsAll = new EntityQuery<MstGroup>();
                var rMstGroupsAll = emMaster.ExecuteQueryLocally(qMstGroupsAll);
                var lMstGroupsAll = rMstGroupsAll.ToList();
                return lMstGroupsAll;
            }
            else
            {
                var qMstGroupsLocal = new EntityQuery<MstGroup>();
                var rMstGroupsLocal = emMaster.ExecuteQueryLocally(qMstGroupsLocal);
                var lMstGroupsAll = rMstGroupsLocal.ToList();
                return lMstGroupsAll;
            }
        }
        /// <summary>
        /// Returns every role from the master server.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstRole>> GetMstrRole_All()
        {
            var em = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<MstRole>();
            q = q.From("GetAllRoles");
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }

        /// <summary>
        /// Returns every company from the master server, with no filtering by the signed-in user.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstCompany>> GetMstCompany_All()
        {
            var em = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<MstCompany>();
            q = q.From("GetAllCompanies");
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }
        /// <summary>
        /// Returns the companies in which the named user's ComUser has RecordState 1. Each company
        /// goes through a full GetComUser_ByUserName call, which includes the cross-company
        /// refresh.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstCompany>> GetMstCompanies_AccessibleByUserName(string userName)
        {
            var em = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<MstCompany>();
            q = q.From("GetAllCompanies");
            var c = await em.ExecuteQuery(q);
            var cl = c.ToList();

            int i = 0;
            // The index moves forward only when a company is kept, because Remove shifts the later
            // items down. For example, with [A, B, C] where B's user has RecordState 0: A is kept
            // and i becomes 1, B is removed and i stays 1 on C, and C is kept, so the result is
            // [A, C].
            while (i < cl.Count)
            {
                var o = cl[i];
                var u = await GetComUser_ByUserName(o.Id,userName);
                // If any company has no such user, the method returns an empty list at once, even
                // when earlier companies had already been kept.
                if (u == null)
                    return new List<MstCompany>();
                if (u.RecordState != 1)
                {
                    cl.Remove(o);
                }
                else
                {
                    i++;
                }
            }

            return cl;
        }


        /// <summary>
        /// Fetches the company database size as text and returns it as a decimal, or 0 when the
        /// server sends nothing.
        /// </summary>
        public static async System.Threading.Tasks.Task<decimal> ValidateSize(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<string>();
            q = q.From("GetDatabaseSize");
            var dbFileSize = await em.ExecuteQuery(q);
            string fileSize=dbFileSize.FirstOrDefault();


            if (fileSize != null)
            {
                // Convert.ToDecimal parses with the current culture. For example, "104.5" becomes
                // 104.5 under a culture that uses a dot as its decimal separator, and text that
                // does not parse throws FormatException.
                return Convert.ToDecimal(fileSize);
            }
            else
                return 0;

        }


        /// <summary>
        /// Returns the first string the master server gives for CheckPendingOperations; First
        /// throws if there is none.
        /// </summary>
        public static async Task<string> CheckPendingOperations()
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<string>();
            q = q.From("CheckPendingOperations");
            var result = await emMaster.ExecuteQuery(q);
            string correction = result.First();
            return correction;
        }
        /// <summary>
        /// Returns the companies the signed-in user may open: those with RecordState 1 or 2 where
        /// the cache holds at least one role link for that user whose ComUser has RecordState 1.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstCompany>> GetMstCompanies_Loggable()
        {
            var em = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<MstCompany>();

            q = q.From("GetAllCompanies");
            // The server result is not used directly; this query fills the master cache, which the
            // local query below reads.
            var companies = await em.ExecuteQuery(q);


            // Companies in any other RecordState, such as 0, are dropped before any per-user check
            // runs.
            var q2 = new EntityQuery<MstCompany>().Where(p => p.RecordState == 1 || p.RecordState == 2);
            var r2 = em.ExecuteQueryLocally(q2);
            var l2 = r2.ToList();

            int i = 0;
            while (i < l2.Count)
            {
                var o2 = l2[i];



                // This refreshes the signed-in user's cached data and detaches their cached
                // company role links before the local role check. The returned ComUser is not
                // used.
                await GetComUser_ByUserName(o2.Id, AuthenticationToken.Username);

                var em3 = App.EntityManagerProvider.GetCompany(o2.Id);
                // The check matches through the ComUser navigation, so only role links whose user
                // entity is cached, and has RecordState 1, count.
                var q3 = new EntityQuery<ComUserRole>().Where(p => p.ComUser.UserName == AuthenticationToken.Username && p.ComUser.RecordState == 1);
                var r3 = em3.ExecuteQueryLocally(q3);
                // As in GetMstCompanies_AccessibleByUserName, i advances only when a company is
                // kept, because Remove shifts the remaining items down.
                if (r3.Any() == false)
                {
                    l2.Remove(o2);

                }
                else
                {
                    i++;
                }



            }

            return l2;
        }

        /// <summary>
        /// Runs GetAllCompanies on the server with an Id filter and returns the one match or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<MstCompany> GetMstCompany_ById(long companyId)
        {
            var em = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<MstCompany>().From("GetAllCompanies")
                .Where(p => p.Id == companyId);
            var l = await em.ExecuteQuery(q);
  

            var o = l.FirstOrDefault();
            
            return o;
        }
        /// <summary>
        /// Sets a single user's UserKind from the master cache alone, without any server call. The
        /// role links and their MstRole entities must already be cached, or the user falls through
        /// to User.
        /// </summary>
        public static void UpdateCalculatedFields_MstUser(MstUser user)
        {
            var emMaster = App.EntityManagerProvider.GetMaster();
            if (user.IsBuiltIn)
                user.UserKind = UserKindsEnum.BuiltIn;
            else if (user.RecordState == 0)
                user.UserKind = UserKindsEnum.InActive;
            else
            {
                // The role check also requires the user's RecordState to be exactly 1. A
                // non-built-in user with, say, RecordState 2 and an administrator role gets User,
                // not an administrator kind.
                var qSystemAdmin = new EntityQuery<MstUserRole>()
                    .Where(p => p.MstUser.RecordState == 1 && p.MstUser.Sid == user.Sid && p.MstRole.Name == "SystemAdministrator");
                var rMstUserRoleSystemAdmin = emMaster.ExecuteQueryLocally(qSystemAdmin);
                // Only whether any matching link exists matters; the selected MstUser is checked
                // for null and nothing else.
                var lMstUserSystemAdmin = rMstUserRoleSystemAdmin.Select(p => p.MstUser).FirstOrDefault();
                if (lMstUserSystemAdmin!=null)
                {
                    user.UserKind = UserKindsEnum.SystemAdministrator;
                }
                else
                {
                    var qCompanyAdmin = new EntityQuery<MstUserRole>()
                        .Where(p => p.MstUser.RecordState == 1 && p.MstUser.Sid == user.Sid && p.MstRole.Name == "CompanyAdministrator");
                    var rMstUserRoleCompanyAdmin = emMaster.ExecuteQueryLocally(qCompanyAdmin);
                    var lMstUserCompanyAdmin = rMstUserRoleCompanyAdmin.Select(p => p.MstUser).FirstOrDefault();
                    if (lMstUserCompanyAdmin!=null)
                    {
                        user.UserKind = UserKindsEnum.CompanyAdministrator;
                    }
                    else
                    {
                        user.UserKind = UserKindsEnum.User;
                    }
                }
            }
        }
        /// <summary>
        /// Returns one document class by id, or null when the server returns none.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComDocumentClass> GetComDocumentClass_ById(long companyId, Int64 comDocumentClassId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComDocumentClass>();
            q = q.From("GetComDocumentClass_ById")
                .WithParameter("comDocumentClassId", comDocumentClassId);
            var r = await emCompany.ExecuteQuery(q);
            var l= r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Returns one task note by id, or null when none exists.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComTaskNote> GetComTaskNote_ById(long companyId, Int64 comTaskNoteId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComTaskNote>();
            q = q.From("GetComTaskNote_ById")
                .WithParameter("comTaskNoteId", comTaskNoteId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }

         /// <summary>
         /// Looks up a folder by parent id and folder name and returns null when nothing matches.
         /// </summary>
         public static async System.Threading.Tasks.Task<ComFolder> GetArchivedComFolder(long companyId, Int64 parentFolderId, string folderName)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var qry = new EntityQuery<ComFolder>();
            qry = qry.From("GetArchivedComFolder")
                .WithParameter("parentFolderId", parentFolderId)
                .WithParameter("folderName", folderName);
            var r = await emCompany.ExecuteQuery(qry);
            var l = r.FirstOrDefault();


            return l;
        }

        /// <summary>
        /// Reloads one folder category from the server after dropping its cached attributes and
        /// template folders. The refreshed category then has only the children the server returns.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComFolderCategory> GetComFolderCategory_ById(long companyId, Int64 comFolderCategoryId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            // The category is read from the local cache through RepositoryLocal. If it is not
            // cached and this returns null, the next line throws.
            var comFolderCategory = RepositoryLocal.GetComFolderCategory_ById(companyId, comFolderCategoryId);
            var atrs = comFolderCategory.ComFolderCategoryAttributes.ToList();
            foreach (var atr in atrs)
            {
                // Setting EntityState to Detached removes each attribute from the company cache.
                // The ToList snapshot keeps this loop from iterating a collection that changes
                // while it is being detached.
                atr.EntityAspect.EntityState = EntityState.Detached;
            }
            var fldrs = comFolderCategory.ComTemplateFolders.ToList();
            foreach (var fldr in fldrs)
            {
                fldr.EntityAspect.EntityState= EntityState.Detached;
            }
            // The server query runs after the detach, so its results are merged into a cache that
            // no longer holds the old children.
            var q = new EntityQuery<ComFolderCategory>();
            q = q.From("GetComFolderCategory_ById")
                .WithParameter("comFolderCategoryId", comFolderCategoryId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Returns every attribute definition of the company as a list.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComAttribute>> GetAllComAttributes(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComAttribute>();
            q = q.From("GetAllComAttributes");
            var l = await em.ExecuteQuery(q);

            var k = l.ToList();
            return k;
        }
        

        /// <summary>
        /// Loads one document by id, fills icons for any cached extensions that still lack one, and
        /// returns the document or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComDocument> GetComDocument_ById(long companyId, Int64 comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComDocument>();
            q = q.From("GetComDocument_ById")
                .WithParameter("id", comDocumentId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();
            // Icons are filled after the await, so extensions loaded with this document are
            // included.
            var z = new EntityQuery<ComDocumentExtension>().Where(p => p.Bitmap == null);
            var zl = emCompany.ExecuteQueryLocally(z).ToList();
            foreach (var comDocumentExtension in zl)
            {
                comDocumentExtension.Bitmap = FileIconManager.FindIconForFilename(comDocumentExtension.Name, true);
            }

            return l;
        }
        /// <summary>
        /// Loads one task through the GetComTask_ById resource, passing comDocumentId as the id
        /// parameter. It returns null if nothing comes back.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComTask> GetComTask_ById(long companyId, Int64 comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComTask>();
            q = q.From("GetComTask_ById")
                .WithParameter("id", comDocumentId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Same pattern as GetComDocument_ById, but it returns the PseudoComDocument2 row shape
        /// used by the folder listing.
        /// </summary>
        public static async System.Threading.Tasks.Task<PseudoComDocument2> GetPseudoComDocument2_ById(long companyId, long comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<PseudoComDocument2>();
            q = q.From("GetPseudoComDocument2_ById")
                .WithParameter("id", comDocumentId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();
            var z = new EntityQuery<ComDocumentExtension>().Where(p => p.Bitmap == null);
            var zl = emCompany.ExecuteQueryLocally(z).ToList();
            foreach (var comDocumentExtension in zl)
            {
                comDocumentExtension.Bitmap = FileIconManager.FindIconForFilename(comDocumentExtension.Name, true);
            }

            return l;
        }

        /// <summary>
        /// Returns one note by id, or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComNote> GetComNote_ById(long companyId, Int64 comNoteId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComNote>();
            q = q.From("GetComNote_ById")
                .WithParameter("comNoteId", comNoteId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Returns all notes of one folder; the list is empty when there are none.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComNote>> GetComNotes_ByComFolderId(long companyId, long comFolderId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComNote>();
            q = q.From("GetComNotes_ByComFolderId")
            .WithParameter("comFolderId", comFolderId);
            var r = await emCompany.ExecuteQuery(q);
          
            return r.ToList();
        }
        /// <summary>
        /// Returns all notes attached to one document.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComNote>> GetComNotes_ByComDocumentId(long companyId, long comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComNote>();
            q = q.From("GetComNotes_ByComDocumentId")
            .WithParameter("comDocumentId", comDocumentId);
            var r = await emCompany.ExecuteQuery(q);

            return r.ToList();
        }
        /// <summary>
        /// Returns the stored versions of one document, in the order the server sends them.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComDocumentVersion>> GetComDocumentVersions_ByComDocumentId(long companyId, long comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComDocumentVersion>();
            q = q.From("GetComDocumentVersions_ByComDocumentId")
                .WithParameter("comDocumentId", comDocumentId);
            var r = await emCompany.ExecuteQuery(q);

            return r.ToList();
        }



        /// <summary>
        /// Returns every archive database record of the company.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComArchiveDatabase>> GetComArchiveDatabase_All(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComArchiveDatabase>();
            q = q.From("GetAllComArchiveDatabases");
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }
        /// <summary>
        /// Returns the archive database the server reports as live, or null when it reports none.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComArchiveDatabase> GetComArchiveDatabase_Live(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComArchiveDatabase>();
            q = q.From("GetComArchiveDatabase_Live");
            var m = await em.ExecuteQuery(q);
            return m.FirstOrDefault();
        }


        /// <summary>
        /// Returns every external application configured for the company.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComExternalApplication>> GetAllComExternalApplications(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComExternalApplication>();
            q = q.From("GetAllComExternalApplications");
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }
        /// <summary>
        /// The three lookups that follow all key an external application by its
        /// comExternalApplicationCd code string.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComExternalApplicationFeature>> GetAllComExternalApplicationFeatures(long companyId,string comExternalApplicationCd)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComExternalApplicationFeature>();
            q = q.From("GetAllComExternalApplicationFeatures")
                .WithParameter("comExternalApplicationCd", comExternalApplicationCd);
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }
        public static async System.Threading.Tasks.Task<List<ComExternalApplicationWindowsFolder>> GetAllComExternalApplicationWindowsFolders(long companyId,string comExternalApplicationCd)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComExternalApplicationWindowsFolder>();
            q = q.From("GetAllComExternalApplicationWindowsFolders")
                .WithParameter("comExternalApplicationCd", comExternalApplicationCd);
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }
        public static async System.Threading.Tasks.Task<List<ComExternalApplicationRootFolder>> GetAllComExternalApplicationRootFolders(long companyId,string comExternalApplicationCd)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComExternalApplicationRootFolder>();
            q = q.From("GetAllComExternalApplicationRootFolders")
            .WithParameter("comExternalApplicationCd", comExternalApplicationCd);
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }
        /// <summary>
        /// Returns plain strings rather than entities, so nothing is added to the company cache.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<string>> GetAllComExternalApplicationDatabaseQualifier(long companyId,string comExternalApplicationCd)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<string>();
            q = q.From("GetAllComExternalApplicationDatabaseQualifier")
                .WithParameter("comExternalApplicationCd", comExternalApplicationCd);
            var m = await em.ExecuteQuery(q);
            return m.ToList();
        }

        /// <summary>
        /// Loads the company's recent documents and then fills missing icons on cached extensions,
        /// as the folder listing does.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<PseudoComDocument2>> GetComRecentDocuments(long companyId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<PseudoComDocument2>();
            q = q.From("GetComRecentDocuments");
            var r = await emCompany.ExecuteQuery(q);
            var z = new EntityQuery<ComDocumentExtension>().Where(p => p.Bitmap == null);
            var zl = emCompany.ExecuteQueryLocally(z).ToList();
            foreach (var comDocumentExtension in zl)
            {
                comDocumentExtension.Bitmap = FileIconManager.FindIconForFilename(comDocumentExtension.Name, true);
            }

            return r.ToList();
        }
        /// <summary>
        /// Same icon fill as for recent documents, applied after loading the locked documents.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<PseudoComDocument2>> GetComLockedDocuments(long companyId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<PseudoComDocument2>();
            q = q.From("GetComLockedDocuments");
            var r = await emCompany.ExecuteQuery(q);
            var z = new EntityQuery<ComDocumentExtension>().Where(p => p.Bitmap == null);
            var zl = emCompany.ExecuteQueryLocally(z).ToList();
            foreach (var comDocumentExtension in zl)
            {
                comDocumentExtension.Bitmap = FileIconManager.FindIconForFilename(comDocumentExtension.Name, true);
            }

            return r.ToList();
        }
        /// <summary>
        /// Returns the bookmark entry for a folder, or null when the folder is not bookmarked.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComFavourite> GetBookMarkFolder_ByFolderId(long companyId, long comFolderId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFavourite>();
            q = q.From("GetBookMarkFolder_ByFolderId")
                .WithParameter("comFolderId", comFolderId);
            var r = await emCompany.ExecuteQuery(q);

            return r.FirstOrDefault();
        }

        /// <summary>
        /// Returns the task participants of a document, sorted by ComUserSid as part of the server
        /// query.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComTaskParticipant>> GetComTaskParticipant_ByDocumentId(long companyId, long comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComTaskParticipant>();
            q = q.From("GetComTaskParticipant_ByDocumentId")
                .WithParameter("comDocumentId", comDocumentId)
                .OrderBy(p=>p.ComUserSid);
            var r = await emCompany.ExecuteQuery(q);

            return r.ToList();
        }
        /// <summary>
        /// Returns one reminder by id, or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComReminder> GetComReminder_ById(long companyId, Int64 comReminderId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComReminder>();
            q = q.From("GetComReminder_ById")
                .WithParameter("comReminderId", comReminderId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Returns one notification by its own id, or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComNotification> GetComNotification_ById(long companyId, Int64 comNotificationId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComNotification>();
            q = q.From("GetComNotification_ById")
                .WithParameter("comNotificationId", comNotificationId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Returns the first notification the server gives for a document, or null; any further
        /// notifications for the same document are not returned.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComNotification> GetComNotification_ByComDocumentId(long companyId, Int64 comDocumentId)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComNotification>();
            q = q.From("GetComNotification_ByComDocumentId")
                .WithParameter("comDocumentId", comDocumentId);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();


            return l;
        }
        /// <summary>
        /// Synchronous cache-only lookup of a company group by name. It sees the group only if an
        /// earlier server query loaded it.
        /// </summary>
        public static ComGroup GetComGroup_ByGroupName(long companyId, string groupName)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComGroup>().Where(p => p.Name == groupName);
            var r = emCompany.ExecuteQueryLocally(q);
            // First throws when the group is not cached in that company.
            var result = r.First();
            return result;
        }
        /// <summary>
        /// Returns the settings row of one user, keyed by the user's Sid string, or null.
        /// </summary>
        public static async System.Threading.Tasks.Task<ComUserSetting> GetComUserSetting_ById(long companyId, string userSid)
        {
            var emCompany = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserSetting>();
            q = q.From("GetComUserSetting_ById")
                .WithParameter("comUserSid", userSid);
            var r = await emCompany.ExecuteQuery(q);
            var l = r.FirstOrDefault();

            return l;
        }
        /// <summary>
        /// Returns the companies in which the named group has RecordState 1. Only the company list
        /// is fetched from the server; each group check reads that company's cache.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<MstCompany>> GetMstCompanies_AccessibleByGroupName(string groupName)
        {
            var em = App.EntityManagerProvider.GetMaster();
            var q = new EntityQuery<MstCompany>();
            q = q.From("GetAllCompanies");
            var c = await em.ExecuteQuery(q);
            var cl = c.ToList();

            int i = 0;
            while (i < cl.Count)
            {
                var o = cl[i];
                // Because this lookup uses First, one company whose cache lacks the group makes
                // the whole method throw.
                var u = GetComGroup_ByGroupName(o.Id, groupName);
                // The index advances only for kept companies, as in the user version; a group with
                // RecordState 0 in a company removes that company.
                if (u.RecordState != 1)
                {
                    cl.Remove(o);
                }
                else
                {
                    i++;
                }
            }

            return cl;
        }



        /// <summary>
        /// Returns the first string the company server gives as its date format. First throws if
        /// none comes back.
        /// </summary>
        public static async Task<string> GetDateFormat(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<string>()
                
                .From("GetDateFormat");
            var dateformat = await em.ExecuteQuery(q);
            string dtformat = dateformat.First();
            return dtformat;
        }
    }
}
