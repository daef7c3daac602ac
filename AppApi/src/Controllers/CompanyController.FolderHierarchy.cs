/*
 * Returns the chain of folders from the root down to a requested folder, as long as the caller
 * holds an allowed folder role on a path through it, together with per-folder flags and operation
 * lists for showing a folder tree. Permissions come from two sources: roles granted to the user
 * directly, and roles granted to the user's active groups. Both are narrowed to allowed operations
 * on folders whose IdPath starts with "1\\". These sets are built as deferred queries and reused
 * inside the later filters and projections, so they run as part of the database query. The rows
 * are then mapped to ComFolder in memory.
 */
using AppApi.Helpers;
using AppApi.Providers;
using AppModel.Company;
using Breeze.WebApi2;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;

using System.Net.Http;
using System.Web.Http;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.AspNet.Identity;
using System.Data.Entity;
using System;
using AppUow.Company;
using System.Collections.Generic;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// tmpUserGroupId and tmpUserType only affect HasPermissionOnSelfOrChild. comFolderId
        /// selects the folder whose ancestor chain is returned.
        /// </summary>
        [HttpGet]
        public List<ComFolder> GetComFolderHierarchy(long comFolderId, string tmpUserGroupId, string tmpUserType)
        {
            try
            {
                // The authenticated caller's id, used to look up both direct roles and group
                // membership.
                var userSid = User.Identity.GetUserId();

                // Ids of the caller's groups, skipping groups that are not in the active record
                // state. This is a deferred query, not a loaded list.
                var setGroups = _repository.ComUserGroups
                .AsNoTracking()
                .Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)AppModel.GroupRecordStatesEnum.Active)
                .Select(f2 => f2.ComGroup.Id);
                var comUserFolderRoles = _repository.ComUserFolderRoles.AsNoTracking()
                    .Where(p => p.ComUserSid == userSid);

                // Include user's groups.
                var comGroupFolderRoles = _repository.ComGroupFolderRoles.AsNoTracking()
                    .Where(p => setGroups.Any(q => q == p.ComGroupId));

                // Pairs of a direct user role and one of its operations, kept only where that
                // operation is allowed and the role's folder lies under the "1\\" path.
                var setUOA = comUserFolderRoles.SelectMany(o => o.ComFolderRole.ComFolderRoleOperations, (folderRole, roleOperation) => new { folderRole, roleOperation }).Where(p => p.roleOperation.ComFolderPermissionId == (long)AppModel.FolderPermissionsEnum.Allowed && p.folderRole.ComFolder.IdPath.StartsWith("1\\"));
                // The same pairing for roles held through groups. Later checks always test both
                // sets, so a permission from either source counts.
                var setGOA = comGroupFolderRoles.SelectMany(o => o.ComFolderRole.ComFolderRoleOperations, (folderRole, roleOperation) => new { folderRole, roleOperation }).Where(p => p.roleOperation.ComFolderPermissionId == (long)AppModel.FolderPermissionsEnum.Allowed && p.folderRole.ComFolder.IdPath.StartsWith("1\\"));

                // The folder passes if an allowed role sits on one of its descendants (a longer
                // IdPath with this one as prefix, excluding itself), or if it sits on the folder
                // itself or an ancestor. For example, a role on "1\\5\\" admits folder
                // "1\\5\\12\\", and a role on "1\\5\\12\\" admits "1\\5\\".
                var targetFolder = _repository.ComFolders
                    .AsNoTracking()
                    .Where(p => p.Id == comFolderId)
                    .FirstOrDefault(
                        q => setUOA.Any(
                                p => p.folderRole.ComFolder.IdPath.StartsWith(q.IdPath) &&
                                p.folderRole.ComFolderId != q.Id
                            ) ||
                            setGOA.Any(
                                p => p.folderRole.ComFolder.IdPath.StartsWith(q.IdPath) &&
                                p.folderRole.ComFolderId != q.Id
                            ) ||
                            setUOA.Where(pa => q.IdPath.StartsWith(pa.folderRole.ComFolder.IdPath)).Any() ||
                            setGOA.Where(pc => q.IdPath.StartsWith(pc.folderRole.ComFolder.IdPath)).Any()
                        );

                // A missing folder and a folder without any reachable permission both lead to an
                // empty list.
                if (targetFolder != null)
                {
                    // This drops the final character of IdPath and splits on backslashes to get
                    // every ancestor id plus the folder's own id. For example, "1\\5\\12\\" gives
                    // [1, 5, 12]. It assumes IdPath ends with a single separator.
                    var ids = targetFolder.IdPath.Substring(0, targetFolder.IdPath.Length - 1).Split('\\').Select(long.Parse).ToList();
                    var folders = _repository.ComFolders
                        .AsNoTracking()
                        .Where(p => ids.Contains(p.Id));

                    // Without an explicit target, the permission check falls back to the caller's
                    // own id.
                    if (tmpUserGroupId == null)
                    {
                        tmpUserGroupId = userSid;
                    }

                    // This projection is still translated to SQL, so each flag and list is
                    // computed per folder inside one query.
                    var s = folders.OrderBy(comFolder => comFolder.Name).Select(comFolder => new PseudoComFolder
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
                                _repository.ComFolders.Count(abc => abc.ParentFolderId == comFolder.Id) > 0 &&
                                _repository.ComFolders.Where(abc => abc.ParentFolderId == comFolder.Id).Any(
                                    p => setUOA.Any(
                                            x => (x.folderRole.ComFolder.IdPath.StartsWith(p.IdPath) && x.folderRole.ComFolderId != p.Id) ||
                                            p.IdPath.StartsWith(x.folderRole.ComFolder.IdPath)
                                        ) ||
                                        setGOA.Any(
                                            x => (x.folderRole.ComFolder.IdPath.StartsWith(p.IdPath) && x.folderRole.ComFolderId != p.Id) ||
                                            p.IdPath.StartsWith(x.folderRole.ComFolder.IdPath)
                                        )
                                ),
                            HasNotes = comFolder.HasNotes,
                            HasPermissionOnSelfOrChild =
                                !string.IsNullOrEmpty(tmpUserType)
                                ?
                                (
                                    tmpUserType == "User" // Normal user.
                                    ?
                                    _repository.ComFolderLines.Where(p => p.ParentFolderId == comFolder.Id).Join(
                                        _repository.ComUserFolderRoles.Where(p => p.ComUserSid == tmpUserGroupId), x => x.ChildFolderId, y => y.ComFolderId, (x, y) => y
                                    ).Any()
                                    :
                                    _repository.ComFolderLines.Where(p => p.ParentFolderId == comFolder.Id).Join(
                                        _repository.ComGroupFolderRoles.Where(p => p.ComGroupId.ToString() == tmpUserGroupId), x => x.ChildFolderId, y => y.ComFolderId, (x, y) => y
                                    ).Any()
                                ) : false,
                            AllowedOperations =
                                setUOA.Where(a => comFolder.IdPath.StartsWith(a.folderRole.ComFolder.IdPath))
                                    .Select(a => a.roleOperation.ComFolderOperation.Id)
                                .Union(
                                    setGOA.Where(c => comFolder.IdPath.StartsWith(c.folderRole.ComFolder.IdPath))
                                        .Select(a => a.roleOperation.ComFolderOperation.Id)
                                ).ToList(),
                            HasReminders = _repository.ComReminders.Any(q => q.ComFolderId == comFolder.Id && q.IsDismissed == false)
                        }
                    );

                    // The query runs here. The second projection happens in memory because
                    // string.Join, which turns the operation ids into a comma-separated string,
                    // cannot run inside the database query.
                    var comFolderResult = s.ToList().OrderBy(comFolder => comFolder.Name)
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
                            HasPermissionOnSelfOrChild = comFolder.HasPermissionOnSelfOrChild,
                            AllowedOperations = string.Join(",", comFolder.AllowedOperations.Select(z => z)),
                            HasReminders = comFolder.HasReminders
                        }).ToList();

                    return comFolderResult;
                }
                else // No permission.
                {
                    return new List<ComFolder>();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a bad IdPath segment from long.Parse, is converted
                // through ExceptionHelper and thrown as an HTTP response exception.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
