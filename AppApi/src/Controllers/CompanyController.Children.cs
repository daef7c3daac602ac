/*
 * Returns the folders in a given folder's subtree that the current user may see, limited by a
 * consolidated object state, or null when nothing visible lies in that subtree. A folder counts as
 * visible when a ContentView Allowed role operation reaches it, either through the user's own
 * folder roles or through roles of the user's active groups. The grant may sit on the folder
 * itself, on an ancestor, or on a strict descendant. Folder paths are compared as string prefixes
 * of IdPath, and all the queries stay deferred until the Any and ToList calls run them in the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using AppApi.Helpers;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        [HttpGet]
        public List<ComFolder> GetAllChildren(long id, int consolidatedObjectState)
        {
            try
            {

                // First throws when no folder has this id, and the catch block turns that into the
                // HTTP error.
                var folderFound = _repository.ComFolders.AsNoTracking().First(p => p.Id == id);
                string idPath = folderFound.IdPath;

                // IdPath ends with a separator, so "1\5\9\" is trimmed to "1\5\9" and parsed as
                // [1, 5, 9].
                List<long> idPathUnion = idPath.Substring(0, idPath.Length - 1).Split('\\').Select(long.Parse).ToList();

                var currentSid = User.Identity.GetUserId();
                var setGroups = _repository.ComUserGroups.AsNoTracking().Where(f2 => f2.ComUserSid == currentSid && f2.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active).Select(f2 => f2.ComGroup.Id);

                // Keeps the target folder, its ancestors (their paths prefix idPath) and its
                // descendants (idPath prefixes theirs). Because of the trailing separator, "1\5\"
                // prefixes "1\5\9\" but not "1\50\".
                var folders = _repository.ComFolders.AsNoTracking()
                    .Where(p => (idPath.StartsWith(p.IdPath) || p.IdPath.StartsWith(idPath)))
                    .Select(q => new { q.Id, q.IdPath });

                IQueryable<ComUserFolderRole> setUFR = folders.Join(_repository.ComUserFolderRoles.AsNoTracking().Where(p => p.ComUserSid == currentSid),
                       x => x.Id, y => y.ComFolderId, (x, y) => y);

                IQueryable<ComGroupFolderRole> setGFR = folders.Join(_repository.ComGroupFolderRoles.AsNoTracking().Where(p => setGroups.Any(q => q == p.ComGroupId)),
                      x => x.Id, y => y.ComFolderId, (x, y) => y);

                var setUOA = _repository.Context.ComFolderRoleOperations.AsNoTracking()
                    .Where(p => p.ComFolderOperationId == (long)FolderOperationsEnum.ContentView && p.ComFolderPermissionId == (long)FolderPermissionsEnum.Allowed)
                    .Join(setUFR,
                        x => x.ComFolderRoleId, y => y.ComFolderRoleId, (x, y) => new { x, y })
                        .Join(folders,
                       x => x.y.ComFolderId, z => z.Id, (x, z) => new { x.y.ComFolderId, z.IdPath, x.x.ComFolderOperationId, x.x.ComFolderPermissionId });

                var setGOA = _repository.Context.ComFolderRoleOperations.AsNoTracking()
                    .Where(p => p.ComFolderOperationId == (long)FolderOperationsEnum.ContentView && p.ComFolderPermissionId == (long)FolderPermissionsEnum.Allowed)
                    .Join(setGFR,
                        x => x.ComFolderRoleId, y => y.ComFolderRoleId, (x, y) => new { x, y })
                        .Join(folders,
                       x => x.y.ComFolderId, z => z.Id, (x, z) => new { x.y.ComFolderId, z.IdPath, x.x.ComFolderOperationId, x.x.ComFolderPermissionId });

                // These keep only grants on the target folder or its ancestors, which are
                // inherited downward.
                var setUAux = setUOA.Where(p => idPath.StartsWith(p.IdPath));
                var setGAux = setGOA.Where(p => idPath.StartsWith(p.IdPath));

                // The subtree is only queried when some grant lies below the target or is
                // inherited from it or its ancestors.
                if (setUOA.Any(p => p.IdPath.StartsWith(idPath) && p.ComFolderId != id) || setGOA.Any(p => p.IdPath.StartsWith(idPath) && p.ComFolderId != id) ||
                    setUAux.Any() || setGAux.Any())
                {
                    #region Solicitados

                    ObjectStatesEnum consolidState = (ObjectStatesEnum)consolidatedObjectState;

                    // Distinct removes ids the helper's union may repeat before the join.
                    var idsPath = ComFolderQueryHelper.GetComFolderIdsUnion(_repository, consolidState).Distinct();

                    var rhAnd = idsPath.Join(_repository.Context.ComFolders.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => y).Where(p => p.IdPath.StartsWith(idPath));

                    #endregion
                    // The same test is applied to each subtree folder. For target "1\5\", folder
                    // "1\5\9\" is kept if a grant sits on "1\5\9\7\", on "1\5\9\" itself, or on
                    // "1\".
                    var folderAux = rhAnd.Where(p => setUOA.Any(x => x.IdPath.StartsWith(p.IdPath) && x.ComFolderId != p.Id) ||
                                                     setGOA.Any(x => x.IdPath.StartsWith(p.IdPath) && x.ComFolderId != p.Id) ||
                                                     setUOA.Where(a => p.IdPath.StartsWith(a.IdPath)).Any() ||
                                                     setGOA.Where(c => p.IdPath.StartsWith(c.IdPath)).Any()).ToList();
                    return folderAux;
                }
                // Null rather than an empty list signals that the user can see nothing here.
                return null;
            }
            catch (Exception e)
            {
                throw e.ThrowHttpResponseException();
            }
        }
    }
}
