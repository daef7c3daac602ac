/*
 * Returns one folder together with the operation ids the signed-in user may perform on it. The
 * folder is loaded by id. Roles held by the user directly, and by the user's active groups, are
 * gathered on folders linked to it through folder lines. With no such role the call answers not
 * found. Allowed operations from roles on the folder itself or on any folder whose id path is a
 * prefix of its path are merged. The result is returned as a ComFolder whose operation ids are
 * joined by commas.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using AppApi.Providers;
using AppModel.Company;
using Newtonsoft.Json;
using AppUow.Company;
using Microsoft.AspNet.Identity;
using System.Web.Http.Results;
using System.Web.SessionState;
using AppApi.Helpers;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Data.SqlClient;
using Microsoft.Owin.Security;

using System.Net.Http.Formatting;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        /// <summary>
        /// Every query uses AsNoTracking because nothing is saved. Most queries stay deferred until
        /// Any, ToList or FirstOrDefault runs them.
        /// </summary>
        public IHttpActionResult GetFolder(long comFolderId)
        {
            try
            {
                var tmp = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
                // An id that matches no folder is answered with 404 before any rights are checked.
                if (tmp == null)
                {
                    return NotFound();
                }
                var IdPath = tmp.IdPath;
                var id = tmp.Id;
                var folderIds = IdPath.Substring(0, IdPath.Length - 1).Split('\\').Select(long.Parse).ToList();
                // The current user's id filters both direct folder roles and group membership
                // below.
                var usid = User.Identity.GetUserId();
                // This is a deferred query of the ids of active groups the user belongs to. It is
                // used inside Contains, so it becomes a subquery rather than a loaded list.
                var setGroups = (from f2 in _repository.ComUserGroups.AsNoTracking()
                                 where f2.ComUserSid == usid &&
                                       f2.ComGroup.RecordState == (int)AppModel.GroupRecordStatesEnum.Active
                                 select f2.ComGroup.Id);

                // Folders linked to the requested one are gathered in two halves. The first half
                // takes folders that are children of it in ComFolderLines. The second half takes
                // folders that are its parents. The parent side skips rows whose parent is the
                // folder itself, so a self link is picked up only by the first half.
                var folders = _repository.Context.ComFolders.AsNoTracking()
                    .Join(_repository.Context.ComFolderLines.AsNoTracking(), x => x.Id, a => a.ChildFolderId,
                        (x, a) => new { x, a })
                    .Where(h => h.a.ParentFolderId == tmp.Id).Select(h => h.x)
                    .Concat(_repository.Context.ComFolders.AsNoTracking()
                        .Join(_repository.Context.ComFolderLines.AsNoTracking(), x => x.Id, a => a.ParentFolderId,
                            (x, a) => new { x, a })
                        .Where(h => h.a.ChildFolderId == tmp.Id && h.a.ParentFolderId != tmp.Id).Select(h => h.x));

                // These are the user's own role rows on any of the linked folders.
                var folderRights1 =
                    (from x in folders
                     join y in _repository.ComUserFolderRoles.AsNoTracking().Where(p => p.ComUserSid == usid) on x.Id equals y.ComFolderId
                     select y);

                // These are role rows granted to the user's active groups on the same linked
                // folders.
                var folderRights = (from x in folders
                                    join y in _repository.ComGroupFolderRoles.AsNoTracking().Where(p => setGroups.Contains(p.ComGroupId)) on x.Id equals y.ComFolderId
                                    select y);


                // These joins add each role's folder path, but only their Any results are used.
                var betteruser = folderRights1
                    .Join(_repository.Context.ComFolders, y => y.ComFolderId, z => z.Id,
                        (y, z) => new { ComFolderId = y.ComFolderId, IdPath = z.IdPath });
                var bettergroup = folderRights
                    .Join(_repository.Context.ComFolders, y => y.ComFolderId, z => z.Id,
                        (y, z) => new { ComFolderId = y.ComFolderId, IdPath = z.IdPath });

                // If the user holds no role, direct or through a group, on the folder or any
                // linked folder, the answer is 404 rather than a folder with no operations.
                if (!betteruser.Any() && !bettergroup.Any())
                {
                    return NotFound();
                }

                // Only role operations marked Allowed are kept. Each is tagged with the IdPath of
                // the folder the role is on, so the prefix test below can inherit rights from
                // ancestors. For example, for target path "1\5\9\", a role on path "1\5\" matches,
                // while a role on a descendant with the longer path "1\5\9\4\" does not.
                var setUOA2 =
                    _repository.Context.ComFolderRoleOperations.AsNoTracking()
                        .Where(p => p.ComFolderPermissionId == (long)AppModel.FolderPermissionsEnum.Allowed)
                        .Join(folderRights1, x => x.ComFolderRoleId, y => y.ComFolderRoleId, (x, y) => new { x, y })
                        .Join(_repository.Context.ComFolders, z => z.y.ComFolderId, z => z.Id,
                            (z, folder) => new
                            { ComFolderId = z.y.ComFolderId, IdPath = folder.IdPath, ComFolderOperationId = z.x.ComFolderOperationId, ComFolderPermissionId = z.x.ComFolderPermissionId });

                // This mirrors the user query for group roles, so both sets can be merged with
                // Union.
                var setGOA2 =
                    _repository.Context.ComFolderRoleOperations.AsNoTracking()
                        .Where(p => p.ComFolderPermissionId == (long)AppModel.FolderPermissionsEnum.Allowed)
                        .Join(folderRights, x => x.ComFolderRoleId, y => y.ComFolderRoleId, (x, y) => new { x, y })
                        .Join(_repository.Context.ComFolders, z => z.y.ComFolderId, z => z.Id,
                            (z, folder) => new
                            { ComFolderId = z.y.ComFolderId, IdPath = folder.IdPath, ComFolderOperationId = z.x.ComFolderOperationId, ComFolderPermissionId = z.x.ComFolderPermissionId });

                // The Id filter yields at most one row. The first projection runs in SQL and
                // builds the operation id list, with Union removing duplicates between user and
                // group grants. ToList then materializes it, because string.Join cannot be
                // translated by LINQ to Entities. The second projection builds the comma-separated
                // string in memory.
                var comFolders = _repository.ComFolders.AsNoTracking()
                    .Where(p => p.Id == id).OrderBy(y => y.Name)
                    .Select(comFolder => new PseudoComFolder
                    {
                        Id = comFolder.Id,
                        Name = comFolder.Name,
                        Depth = comFolder.Depth,
                        FolderKind = comFolder.FolderKind,
                        ComIconId = comFolder.ComIconId,
                        ComFolderCategoryId = comFolder.ComFolderCategoryId,
                        ParentFolderId = comFolder.ParentFolderId,
                        IdPath = comFolder.IdPath,
                        NamePath = comFolder.NamePath,
                        ObjectState = comFolder.ObjectState,
                        ComExternalApplicationCd = comFolder.ComExternalApplicationCd,
                        AutoTimeStamp = comFolder.AutoTimeStamp,
                        HasFolders =
                              _repository.ComFolders.Any(p => p.ParentFolderId == comFolder.Id),
                        HasNotes = comFolder.HasNotes,
                        AllowedOperations =
                            setUOA2.Where(
                                a => IdPath.StartsWith(a.IdPath))
                                .Select(a => a.ComFolderOperationId)
                                .Union(setGOA2.Where(c => IdPath.StartsWith(c.IdPath))
                                    .Select(a => a.ComFolderOperationId))
                              .ToList(), HasReminders = comFolder.ComReminders.Any(q => q.ComFolderId == comFolder.Id && q.IsDismissed == false)

                    }).ToList()
                    .OrderBy(comFolder => comFolder.Name)
                    .Select(comFolder => new ComFolder
                    {
                        Id = comFolder.Id,
                        Name = comFolder.Name,
                        Depth = comFolder.Depth,
                        FolderKind = comFolder.FolderKind,
                        ComIconId = comFolder.ComIconId,
                        ComFolderCategoryId = comFolder.ComFolderCategoryId,
                        ParentFolderId = comFolder.ParentFolderId,
                        IdPath = comFolder.IdPath,
                        NamePath = comFolder.NamePath,
                        ObjectState = comFolder.ObjectState,
                        ComExternalApplicationCd = comFolder.ComExternalApplicationCd,
                        AutoTimeStamp = comFolder.AutoTimeStamp,
                        HasFolders = comFolder.HasFolders,
                        HasNotes = comFolder.HasNotes,
                        AllowedOperations = string.Join(",", comFolder.AllowedOperations.Select(z => z))
                    }).FirstOrDefault();

                // A missing row here gives a null item, which is still wrapped and returned with
                // 200.
                ComputedItem<ComFolder> re = new ComputedItem<ComFolder>(comFolders);
                return Ok(re);
            }
            catch (Exception ex)
            {
                // An HttpResponseException already carries its response, so it is rethrown
                // unchanged.
                if (ex is HttpResponseException)
                {
                    throw;
                }
                // Any other exception is passed to ExceptionHelper, and the result it returns is
                // thrown.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
