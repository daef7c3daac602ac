/*
 * Answers folder-permission questions by composing LINQ queries over folders, folder links, user
 * and group role assignments and role operations. A user gets a right on a folder from a role
 * granted to the user directly, or to an active group the user belongs to, and a role operation
 * counts only when its permission is Allowed. Each public method that takes a folder id loads that
 * folder first and throws the folder-does-not-exist exception if it is absent. The other queries
 * stay deferred and run at Any or ToList, or, for the methods that return IQueryable, when the
 * caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AppModel;
using AppModel.Company;
using AppUow.Company;

namespace AppUow.Helpers
{
    public class ComFolderQueryHelper
    {
        /// <summary>
        /// Returns true when the user holds, in their own name, a role on a parent of comFolderId
        /// that allows comFolderOperationId. Only folders linked as parent through ComFolderLines
        /// are searched, not the folder itself.
        /// </summary>
        public static bool IsOperationIntroducedOnAnyParentFolderToUserDirectly(CompanyDbContext companyDbContext, long comFolderId, int comFolderOperationId, string userSid)
        {
            // Loaded only to confirm the folder exists; it is read without change tracking, and
            // only its Id is used afterwards.
            ComFolder comFolder = companyDbContext.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
            if (comFolder == null) throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

            // Parents are the folders joined to ComFolderLines rows whose ChildFolderId is this
            // folder; the query stays unexecuted and is embedded as a subquery in the role filter
            // below.
            IQueryable<ComFolder> comFolderParents = companyDbContext.ComFolders.Join(companyDbContext.ComFolderLines,
                 x => x.Id,
                 w => w.ParentFolderId,
                 (x, w) => new { x, w }
               ).Where(h => h.w.ChildFolderId == comFolder.Id).Select(h => h.x);

            IQueryable<ComUserFolderRole> comUserFolderRoles = companyDbContext.ComUserFolderRoles.Where(p =>
                             p.ComUserSid == userSid
                             && comFolderParents.Any(q => q.Id == p.ComFolderId)
                             && p.ComFolderRole.ComFolderRoleOperations
                                 .Any(r => r.ComFolderOperationId == comFolderOperationId
                                           && r.ComFolderPermissionId == (int)FolderPermissionsEnum.Allowed));

            // Any executes the composed query, so no matching role assignment yields false.
            bool isOperationIntroducedOnAnyParentFolderToUserDirectly = comUserFolderRoles.Any();
            return isOperationIntroducedOnAnyParentFolderToUserDirectly;

        }


        /// <summary>
        /// Same check as the direct variant, except the role must belong to a group the user is in,
        /// and that group's RecordState must be Active; memberships in inactive groups grant
        /// nothing.
        /// </summary>
        public static bool IsOperationIntroducedOnAnyParentFolderToUserViaGroup(CompanyDbContext companyDbContext, long comFolderId, int comFolderOperationId, string userSid)
        {
            ComFolder comFolder = companyDbContext.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
            if (comFolder == null) throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

            IQueryable<ComFolder> comFolderParents = companyDbContext.ComFolders.Join(companyDbContext.ComFolderLines,
                 x => x.Id,
                 w => w.ParentFolderId,
                 (x, w) => new { x, w }
               ).Where(h => h.w.ChildFolderId == comFolder.Id).Select(h => h.x);

            // Group ids of the user's active memberships, kept as a query so it is evaluated
            // inside the role filter rather than loaded separately.
            IQueryable<long> setGroups = companyDbContext.ComUserGroups.AsNoTracking().Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active).Select(f2 => f2.ComGroup.Id);

            IQueryable<ComGroupFolderRole> comGroupFolderRoles = companyDbContext.ComGroupFolderRoles.Where(p =>
                    comFolderParents.Any(q => q.Id == p.ComFolderId)
                    && setGroups.Any(q => q == p.ComGroupId)
                    && p.ComFolderRole.ComFolderRoleOperations
                        .Any(r => r.ComFolderOperationId == comFolderOperationId
                                  && r.ComFolderPermissionId == (int)FolderPermissionsEnum.Allowed));

            bool isOperationIntroducedOnAnyParentFolderToUserViaGroup = comGroupFolderRoles.Any();
            return isOperationIntroducedOnAnyParentFolderToUserViaGroup;
        }

        /// <summary>
        /// Ids of the operations the user may perform on comFolderId through a direct or
        /// active-group role on the folder or on any folder whose IdPath is a prefix of its IdPath;
        /// an empty list means no role applies.
        /// </summary>
        public static List<long> GetAllowedOperations(CompanyDbContext companyDbContext, long comFolderId, string userSid)
        {
            var comFolder = companyDbContext.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
            if (comFolder == null)
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

            var setGroups = companyDbContext.ComUserGroups.AsNoTracking().Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active).Select(f2 => f2.ComGroup.Id);
            var comUserFolderRoles = companyDbContext.ComUserFolderRoles.AsNoTracking()
                .Where(p => p.ComUserSid == userSid);

            var comGroupFolderRoles = companyDbContext.ComGroupFolderRoles.AsNoTracking().Where(p =>
                 setGroups.Any(q => q == p.ComGroupId));

            // Pairs each of the user's role assignments with every operation of that role, keeping
            // Allowed operations whose role folder has an IdPath beginning with the "1\\" prefix.
            var allComUserbasedRoleOperations = comUserFolderRoles
                .SelectMany(o => o.ComFolderRole.ComFolderRoleOperations, (folderRole, roleOperation) => new { folderRole, roleOperation })
                .Where(p =>
                    p.roleOperation.ComFolderPermissionId == (int)FolderPermissionsEnum.Allowed
                    && p.folderRole.ComFolder.IdPath.StartsWith("1\\")
                );

            // Same pairing for roles granted to the user's active groups.
            var allComGroupbasedRoleOperations = comGroupFolderRoles
                .SelectMany(o => o.ComFolderRole.ComFolderRoleOperations, (folderRole, roleOperation) => new { folderRole, roleOperation })
                .Where(p =>
                    p.roleOperation.ComFolderPermissionId == (int)FolderPermissionsEnum.Allowed
                    && p.folderRole.ComFolder.IdPath.StartsWith("1\\")
                );

            // A role applies when the target's IdPath starts with the role folder's IdPath: a role
            // on a folder with path P covers that folder and every folder whose path begins with
            // P. Union drops an operation reached through several roles, so it appears once.
            List<ComFolderOperation> allowedComFolderOperations = allComUserbasedRoleOperations.Where(a => comFolder.IdPath.StartsWith(a.folderRole.ComFolder.IdPath))
                .Select(a => a.roleOperation.ComFolderOperation)
                .Union(
                   allComGroupbasedRoleOperations.Where(c => comFolder.IdPath.StartsWith(c.folderRole.ComFolder.IdPath))
                    .Select(a => a.roleOperation.ComFolderOperation)
                 ).ToList();

            // Because of the Union above, the returned ids contain no repeats.
            var allowedComFolderOperationIds = allowedComFolderOperations.Select(z => z.Id).ToList();

            return allowedComFolderOperationIds;
        }

        /// <summary>
        /// Builds a deferred query of folder ids, with the state flags tested in order: Archived
        /// takes precedence and yields every row of ComFolders, otherwise Deleted yields live plus
        /// deleted ids, otherwise only live ids. For example, Live|Deleted gives live and deleted
        /// ids, while Deleted|Archived gives all folders.
        /// </summary>
        public static IQueryable<ComFolderId> GetComFolderIdsUnion(CompanyRepository repository, ObjectStatesEnum consolidateObjectState)
        {
            IQueryable<ComFolderId> comFolderIdsUnion = null;
            if (consolidateObjectState.HasFlag(ObjectStatesEnum.Archived))
            { comFolderIdsUnion = repository.Context.ComFolders.AsNoTracking().Select(x => new ComFolderId() { Id = x.Id }); }
            else
            if (consolidateObjectState.HasFlag(ObjectStatesEnum.Deleted))
            {
                var deletedComFolders = repository.Context.ComFoldersLive.AsNoTracking().Select(x => new ComFolderId() { Id = x.Id });
                var deletedArchivedComFolders = repository.Context.ComFoldersDeleted.AsNoTracking().Select(x => new ComFolderId() { Id = x.Id });
                // Concat keeps duplicates, so an id present in both sets is returned twice.
                comFolderIdsUnion = deletedComFolders.Concat(deletedArchivedComFolders);
            }
            else
            { comFolderIdsUnion = repository.Context.ComFoldersLive.AsNoTracking().Select(x => new ComFolderId() { Id = x.Id }); }

            return comFolderIdsUnion;
        }

        /// <summary>
        /// The folders at and below startFolderId (the start folder itself only when
        /// includeStartFolder) that are in one of the given states and that the user may view: a
        /// view grant through a direct or active-group role on the folder or an ancestor, as in
        /// GetAllowedOperations.
        /// </summary>
        public static IQueryable<ComFolder> ListOfAccessibleFolders(long startFolderId, CompanyRepository repository, string userSid, ObjectStatesEnum objectState, bool includeStartFolder = true)
        {
            var context = repository.Context;
            var startFolder = context.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == startFolderId);
            if (startFolder == null)
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
            // Captured as a plain string so the prefix tests below compare against a fixed value.
            var startIdPath = startFolder.IdPath;

            var setGroups = context.ComUserGroups.AsNoTracking()
                .Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active)
                .Select(f2 => f2.ComGroupId);
            // IdPaths of every folder where the user, directly or through an active group, has a
            // role allowing ContentView. Concat may repeat a path; that does no harm because the
            // list is only probed with Any.
            var viewIdPaths = context.ComUserFolderRoles.AsNoTracking()
                .Where(p => p.ComUserSid == userSid
                            && p.ComFolderRole.ComFolderRoleOperations.Any(r => r.ComFolderOperationId == (long)FolderOperationsEnum.ContentView
                                                                            && r.ComFolderPermissionId == (long)FolderPermissionsEnum.Allowed))
                .Select(p => p.ComFolder.IdPath)
                .Concat(context.ComGroupFolderRoles.AsNoTracking()
                    .Where(p => setGroups.Contains(p.ComGroupId)
                                && p.ComFolderRole.ComFolderRoleOperations.Any(r => r.ComFolderOperationId == (long)FolderOperationsEnum.ContentView
                                                                                && r.ComFolderPermissionId == (long)FolderPermissionsEnum.Allowed))
                    .Select(p => p.ComFolder.IdPath));

            // Descendants are found by IdPath prefix, and a folder is kept when at least one
            // granting path is a prefix of its own path, i.e. the grant sits on the folder or
            // above it.
            var folders = context.ComFolders.AsNoTracking()
                .Where(p => p.IdPath.StartsWith(startIdPath)
                            && (includeStartFolder || p.Id != startFolderId)
                            && viewIdPaths.Any(v => p.IdPath.StartsWith(v)));

            // Each set flag adds the ids of its state table. If no flag is set, stateIds stays
            // null and no state filter is applied, so folders in any state are returned. For
            // example, Live|Archived keeps folders found in ComFoldersLive or ComFoldersArchived.
            IQueryable<long> stateIds = null;
            if (objectState.HasFlag(ObjectStatesEnum.Live))
                stateIds = context.ComFoldersLive.AsNoTracking().Select(x => x.Id);
            if (objectState.HasFlag(ObjectStatesEnum.Archived))
            {
                var archived = context.ComFoldersArchived.AsNoTracking().Select(x => x.Id);
                stateIds = stateIds == null ? archived : stateIds.Concat(archived);
            }
            if (objectState.HasFlag(ObjectStatesEnum.Deleted))
            {
                var deleted = context.ComFoldersDeleted.AsNoTracking().Select(x => x.Id);
                stateIds = stateIds == null ? deleted : stateIds.Concat(deleted);
            }
            if (stateIds != null)
                folders = folders.Where(p => stateIds.Contains(p.Id));

            // Still deferred: only the start-folder lookup has hit the database so far, so a
            // missing start folder throws at call time, while everything else runs when the caller
            // enumerates.
            return folders;
        }
    }
}
