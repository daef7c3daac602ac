/*
 * Loads and creates a company's folder role assignments, ComUserFolderRole for users and
 * ComGroupFolderRole for groups, through that company's Breeze entity manager. The query methods
 * pick a server query by name, add user sid, group id or folder id parameters, and hand back the
 * manager's task unawaited, so errors appear when the caller awaits it. GetAllComFolderRoles is
 * the only one that answers from the manager's cache when roles are already loaded. The two New
 * methods create entities and attach them to the manager, where they wait for
 * RepositoryContext.SaveChanges with the same company id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nordetra.Models.Company;
using Breeze.Sharp;
using DevExpress.Xpf.Grid;

namespace Nordetra.Repository
{
    internal class RepositoryCompany
    {
        //ComFolderRole
        public static Task<IEnumerable<ComFolderRole>> GetAllComFolderRoles(long companyId)
        {

            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComFolderRole>().From("GetAllComFolderRoles");

            // The local run checks the roles the manager already holds. While any are cached, the
            // server is skipped, so a role stored on the server after the first load is not seen
            // by this method.
            var data = em.ExecuteQueryLocally<ComFolderRole>(q);
            if (data.Any())
            {
                // Task.Run wraps the cached result so both branches return the same task type; the
                // local query is evaluated a second time inside it.
                var task = Task<IEnumerable<ComFolderRole>>.Run(() => em.ExecuteQueryLocally(q));
                return task;
            }
            else
            {
                // With an empty cache the server query runs, and Breeze merges the returned roles
                // into the manager, so the next call takes the local branch.
                var task = em.ExecuteQuery<ComFolderRole>(q);

                return task;
            }            
        }


        /// <summary>
        /// Returns the group assignments of one folder; GetUserFolderRoles_By_FolderId below is the
        /// matching method for users.
        /// </summary>
        public static Task<IEnumerable<ComGroupFolderRole>> GetGroupFolderRoles_By_FolderId(long companyId, long comFolderId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComGroupFolderRole>().From("GetGroupFolderRoles_By_FolderId");
            q = q.WithParameter("comFolderId", comFolderId);
            var task = em.ExecuteQuery<ComGroupFolderRole>(q);

            return task;
        }

        public static Task<IEnumerable<ComUserFolderRole>> GetUserFolderRoles_By_FolderId(long companyId, long comFolderId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserFolderRole>().From("GetUserFolderRoles_By_FolderId");
            q = q.WithParameter("comFolderId", comFolderId);
            var task = em.ExecuteQuery<ComUserFolderRole>(q);

            return task;
        }



        public static Task<IEnumerable<ComUserFolderRole>> GetUserFolderRoles_By_UserSid_FolderId(long companyId, string userSid, long comFolderId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserFolderRole>().From("GetUserFolderRoles_By_UserSid_FolderId");
            // Both parameters are chained onto one query, narrowing the user's roles to a single
            // folder.
            q = q.WithParameter("userSid", userSid).WithParameter("comFolderId", comFolderId);
            var task = em.ExecuteQuery<ComUserFolderRole>(q);

            return task;
        }

        public static Task<IEnumerable<ComGroupFolderRole>> GetGroupFolderRoles_By_GroupId_FolderId(long companyId, long groupId, long comFolderId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComGroupFolderRole>().From("GetGroupFolderRoles_By_GroupId_FolderId");
            q = q.WithParameter("groupId", groupId).WithParameter("comFolderId", comFolderId);
            var task = em.ExecuteQuery<ComGroupFolderRole>(q);

            return task;
        }


        /// <summary>
        /// Builds the entity from the manager's metadata and gives it a fresh four-byte
        /// AutoTimeStamp. It then adds the entity to the manager, so HasChanges(companyId) reports
        /// it and RejectChanges(companyId) discards it if called before a save.
        /// </summary>
        public static ComUserFolderRole NewComUserFolderRole(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var type = em.MetadataStore.GetEntityType(typeof(ComUserFolderRole));
            var aItem = type.CreateEntity() as ComUserFolderRole;
            aItem.AutoTimeStamp = new byte[4];
            em.AddEntity(aItem);
            return aItem;
        }


        /// <summary>
        /// Follows the same steps as NewComUserFolderRole, for a group assignment.
        /// </summary>
        public static ComGroupFolderRole NewComGroupFolderRole(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var type = em.MetadataStore.GetEntityType(typeof(ComGroupFolderRole));
            var aItem = type.CreateEntity() as ComGroupFolderRole;
            aItem.AutoTimeStamp = new byte[4];
            em.AddEntity(aItem);
            return aItem;
        }


        /// <summary>
        /// Lists every folder role of one user across all folders, selected by sid.
        /// </summary>
        public static Task<IEnumerable<ComUserFolderRole>> GetUserFolderRoles_By_UserSid(long companyId, string userSid)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserFolderRole>().From("GetUserFolderRoles_By_UserSid");
            q = q.WithParameter("userSid", userSid);
            var task = em.ExecuteQuery<ComUserFolderRole>(q);

            return task;
        }

        /// <summary>
        /// The group counterpart of the method above, keyed by the numeric group id.
        /// </summary>
        public static Task<IEnumerable<ComGroupFolderRole>> GetGroupFolderRoles_By_GroupId(long companyId, long groupId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComGroupFolderRole>().From("GetGroupFolderRoles_By_GroupId");
            q = q.WithParameter("groupId", groupId);
            var task = em.ExecuteQuery<ComGroupFolderRole>(q);

            return task;
        }

        /// <summary>
        /// Runs with no filter argument and returns whatever user assignments the server query
        /// yields for the company.
        /// </summary>
        public static Task<IEnumerable<ComUserFolderRole>> GetUserFolderRoles(long companyId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComUserFolderRole>().From("GetUserFolderRoles");
            var task = em.ExecuteQuery<ComUserFolderRole>(q);

            return task;

        }


        /// <summary>
        /// The group counterpart of GetUserFolderRoles, also without filter arguments.
        /// </summary>
        public static Task<IEnumerable<ComGroupFolderRole>> GetGroupFolderRoles(long companyId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            var q = new EntityQuery<ComGroupFolderRole>().From("GetGroupFolderRoles");
            var task = em.ExecuteQuery<ComGroupFolderRole>(q);

            return task;
        }











    }
}
