/*
 * Returns one folder of the company folder tree, with the operations the signed-in user may
 * perform on it, but only when that user holds a folder role on that folder, a descendant or an
 * ancestor, either directly or through an active group. The folder's IdPath drives both checks:
 * ancestor and descendant links come from ComFolderLines, and a role's operations count only when
 * its folder's IdPath is a prefix of the requested one. Queries stay deferred until Any or ToList
 * runs them, and every failure reaches the caller as an HttpResponseException.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using AppModel.Company;
using System.Net.Http.Headers;
using System.Net.Http;
using AppModel;
using Newtonsoft.Json;
using AppApi.Providers;
using Microsoft.AspNet.Identity.Owin;
using System.Data.SqlClient;
using AppUow;
using AppApi.Helpers;
using System.Security.Policy;
using Microsoft.Owin.Security.OAuth;

namespace AppApi.Controllers
{   
    /// <summary>
    /// Manages Company information
    /// </summary>
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// Returns a list holding the folder with comFolderId, or null when the user has no role
        /// anywhere along that folder's ancestors and descendants. tmpUserGroupId and tmpUserType
        /// only affect HasPermissionOnSelfOrChild: a tmpUserType of "User" checks user roles for
        /// that sid, any other non-empty value checks group roles for that group id, and a null or
        /// empty type yields false.
        /// </summary>
        public List<ComFolder> GetFolder(long comFolderId, string tmpUserGroupId, string tmpUserType)
        {
            try
            {
                // AsNoTracking is used throughout because entities are only read here and copied
                // into new objects.
                var tmp = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);

                if (tmp == null)
                {
                    // A missing folder is reported with the same error code that the catch block
                    // uses for every other failure.
                    throw ExceptionHelper.ThrowHttpResponseException(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                }

                var IdPath = tmp.IdPath;
                var id = tmp.Id;

                // IdPath is assumed to end with one backslash, which is dropped before splitting,
                // so "1\5\9\" becomes [1, 5, 9]. A non-numeric segment or a null IdPath throws
                // here, and the catch block turns that into the folder-does-not-exist error.
                var smth = IdPath.Substring(0, IdPath.Length - 1).Split('\\');
            var list = smth.Select(long.Parse).ToList();


                var userSid = User.Identity.GetUserId();

                // Ids of the user's groups that are active; this stays a query, so it becomes a
                // subquery of the group-role filter below instead of running on its own.
                var setGroups = _repository.ComUserGroups.AsNoTracking()
                .Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active).Select(f2 => f2.ComGroup.Id);

                // The first half yields folders below the requested one, from lines where it is
                // the parent. The second half yields folders above it. Excluding ParentFolderId ==
                // tmp.Id from the second half keeps a line that links the folder to itself from
                // being returned by both halves.
                var setFolders =
                            (from x in _repository.Context.ComFolders.AsNoTracking()
                             join a in _repository.Context.ComFolderLines.AsNoTracking() on x.Id equals a.ChildFolderId
                             where a.ParentFolderId == tmp.Id
                             select x)
                            .Concat(from x in _repository.Context.ComFolders.AsNoTracking()
                                    join a in _repository.Context.ComFolderLines.AsNoTracking() on x.Id equals a.ParentFolderId
                                    where a.ChildFolderId == tmp.Id && a.ParentFolderId != tmp.Id
                                    select x);

                // The current user's own role assignments on any folder in that set.
                var setIndividual = from x in setFolders
                                    join y in _repository.ComUserFolderRoles.AsNoTracking().Where(p => p.ComUserSid == userSid)
                                        on x.Id equals y.ComFolderId
                                    select y;

                // Role assignments held by the user's active groups on the same folders;
                // setGroups.Any is translated into a subquery in the SQL.
                var setGroups2 = setFolders
                            .Join(_repository.ComGroupFolderRoles.AsNoTracking().Where(p => setGroups.Any(q => q == p.ComGroupId)),
                                    x => x.Id,
                                    y => y.ComFolderId,
                                    (x, y) => y);

                var setUserFolders = setIndividual
                            .Join(_repository.Context.ComFolders, y => y.ComFolderId, z => z.Id,
                                (y, z) => new { ComFolderId = y.ComFolderId, IdPath = z.IdPath });

                var setGroupFolders = setGroups2
                            .Join(_repository.Context.ComFolders, y => y.ComFolderId, z => z.Id,
                                (y, z) => new { ComFolderId = y.ComFolderId, IdPath = z.IdPath });

                // True when either kind of assignment exists. If neither does, the method returns
                // null rather than an empty list or an error.
                var flag = setUserFolders.Any() || setGroupFolders.Any();

                if (flag)
                {
                    // Without an explicit target, the HasPermissionOnSelfOrChild check falls back
                    // to the current user's sid.
                    if (tmpUserGroupId == null)
                    {
                        tmpUserGroupId = userSid;
                    }



                    // Operation ids granted as Allowed by the user's own roles, kept only when the
                    // role's folder IdPath is a prefix of the requested folder's. For a requested
                    // "1\5\9\", a role on "1\5\" or "1\5\9\" counts, but one on the descendant
                    // "1\5\9\12\" does not. The trailing backslash stops "1\5\" from matching
                    // "1\50\".
                    var setUOA2 = _repository.Context.ComFolderRoleOperations.AsNoTracking()
                        .Where(p => p.ComFolderPermissionId == (long)FolderPermissionsEnum.Allowed)
                        .Join(setIndividual, x => x.ComFolderRoleId, y => y.ComFolderRoleId, (x, y) => new { y, x })
                        .Join(_repository.Context.ComFolders, h => h.y.ComFolderId, z => z.Id,
                            (h, z) => new
                                {
                                    ComFolderId = h.y.ComFolderId,
                                    IdPath = z.IdPath,
                                    ComFolderOperationId = h.x.ComFolderOperationId,
                                    ComFolderPermissionId = h.x.ComFolderPermissionId
                                }
                        ).Where(a => IdPath.StartsWith(a.IdPath)).Select(a => a.ComFolderOperationId);

                    // The same prefix rule, applied to the roles of the user's active groups.
                    var setGOA2 = _repository.Context.ComFolderRoleOperations.AsNoTracking()
                        .Where(p => p.ComFolderPermissionId == (long)FolderPermissionsEnum.Allowed)
                        .Join(setGroups2, x => x.ComFolderRoleId, y => y.ComFolderRoleId, (x, y) => new { y, x })
                        .Join(_repository.Context.ComFolders, h => h.y.ComFolderId, z => z.Id,
                            (h, z) =>
                                new
                                {
                                    ComFolderId = h.y.ComFolderId,
                                    IdPath = z.IdPath,
                                    ComFolderOperationId = h.x.ComFolderOperationId,
                                    ComFolderPermissionId = h.x.ComFolderPermissionId
                                }
                        ).Where(c => IdPath.StartsWith(c.IdPath)).Select(a => a.ComFolderOperationId);

                        // Filters to the requested id and projects inside the query. HasFolders
                        // checks for direct children by ParentFolderId. HasPermissionOnSelfOrChild
                        // checks roles on any folder the requested one is a parent of in
                        // ComFolderLines. HasReminders counts only reminders that are not
                        // dismissed. Union drops operation ids that appear in both the user and
                        // group sets.
                        var setForum = _repository.ComFolders
                        .AsNoTracking()
                        .Where(p => p.Id == id)
                        .OrderBy(y => y.Name)
                        .Select(comFolder => new PseudoComFolder()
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
                            HasFolders = _repository.ComFolders.Any(p => p.ParentFolderId == comFolder.Id),
                            HasNotes = comFolder.HasNotes,
                            HasPermissionOnSelfOrChild =
                                string.IsNullOrEmpty(tmpUserType) == false
                                    ? (tmpUserType == "User"
                                        ? _repository.ComFolderLines
                                            .Where(p => p.ParentFolderId == comFolder.Id)
                                            .Join(_repository.ComUserFolderRoles.Where(p => p.ComUserSid == tmpUserGroupId),
                                                x => x.ChildFolderId,
                                                y1 => y1.ComFolderId,
                                                (x, y1) => y1)
                                            .Any()
                                        : _repository.ComFolderLines
                                            .Where(p => p.ParentFolderId == comFolder.Id)
                                            .Join(_repository.ComGroupFolderRoles.Where(p => p.ComGroupId.ToString() == tmpUserGroupId),
                                                x => x.ChildFolderId,
                                                y1 => y1.ComFolderId,
                                                (x, y1) => y1)
                                            .Any())
                                    : false,

                            AllowedOperations = setUOA2.Union(setGOA2).ToList(),
                            HasReminders = comFolder.ComReminders.Any(q => q.ComFolderId == comFolder.Id && q.IsDismissed == false),

                        });

                    // Running the query here lets the next step use String.Join, which LINQ to
                    // Entities cannot translate to SQL.
                    var tmpList = setForum.ToList();

                    // Copies each result into a ComFolder and turns the operation id list into a
                    // comma-separated string. For example, [3, 7] becomes "3,7" and an empty list
                    // becomes "".
                    return tmpList
                        .OrderBy(comFolder => comFolder.Name)
                        .Select(comFolder => new ComFolder()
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
                            AllowedOperations = String.Join(",", comFolder.AllowedOperations.Select(z => z)),
                            HasReminders = comFolder.HasReminders,
                        })
                        .ToList();
                }

                return null;
            }
            catch (Exception ex)
            {
                // An exception that already carries an HTTP response is rethrown unchanged,
                // keeping its stack trace. Anything else, such as a parse or database error, is
                // replaced by the folder-does-not-exist response.
                if (!(ex is HttpResponseException))
                {
                    throw ExceptionHelper.ThrowHttpResponseException(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                }

                throw;
            }

        }
    }
}
