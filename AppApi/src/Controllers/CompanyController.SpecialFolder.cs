/*
 * Returns a single fixed site folder, looked up by name, as seen by the current user. It gathers
 * the user's direct and active-group folder-role grants whose operations are Allowed and whose
 * folders lie on the site folder's IdPath line, either as ancestors or as descendants. If no such
 * grant applies, the folder comes back bare with HasFolders false. Otherwise it is projected into
 * a PseudoComFolder with child, permission, operation and reminder flags computed in the database,
 * then turned into a ComFolder. Any failure is rethrown through ExceptionHelper.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AppApi.Providers;
using AppModel.Company;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Z.EntityFramework.Extensions;
using AppApi.Helpers;
using AppUow.Company;
using System.Data;
using System.Drawing.Imaging;
using AppModel;
using System.Data.Entity.Infrastructure;
using Breeze.ContextProvider;
using Newtonsoft.Json.Linq;
using Microsoft.OData.Edm;
using Newtonsoft.Json.Serialization;


namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        #region Folders
        [System.Web.Http.HttpGet]
        public List<ComFolder> GetSpecialFolder(int folderKind, string tmpUserGroupId, string tmpUserType)
        {
            try
            {
                // The signed-in user's id drives every user and group role lookup below, and is
                // also the fallback for tmpUserGroupId.
                string userSid = User.Identity.GetUserId();
                ComFolder folder = null;
                // First throws when no matching site folder exists, and the catch block converts
                // that like any other error; AsNoTracking means the later HasFolders change is not
                // tracked by the context.
                folder = _repository.ComFolders.AsNoTracking().First(p => p.FolderKind == (int)FolderKindsEnum.Site && p.Name == "nordetra");

                // Ancestry is tested by string prefix on IdPath, e.g. a grant on "1\5\" covers a
                // folder at "1\5\9\" because the longer path starts with the shorter one.
                string idPath = folder.IdPath;
                long id = folder.Id;
                #region 
                // Deferred query of the user's active group ids; it is composed into the role
                // queries as a subquery rather than loaded here.
                var setGroups = _repository.ComUserGroups.AsNoTracking()
                    .Where(f2 => f2.ComUserSid == userSid && f2.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active)
                    .Select(f2 => f2.ComGroup.Id);
                // Keeps roles on folders that are descendants of the site folder (their path
                // starts with idPath) or its ancestors (idPath starts with theirs).
                var userFolderRoles = _repository.ComUserFolderRoles.AsNoTracking().Include(f => f.ComFolder)
                    .Where(p => p.ComUserSid == userSid && (p.ComFolder.IdPath.StartsWith(idPath) || idPath.StartsWith(p.ComFolder.IdPath)));
                var groupFolderRoles = _repository.ComGroupFolderRoles.AsNoTracking().Include(f => f.ComFolder)
                    .Where(p => setGroups.Any(q => q == p.ComGroupId) && (p.ComFolder.IdPath.StartsWith(idPath) || idPath.StartsWith(p.ComFolder.IdPath)));
                // Flattens each role into one row per role operation, keeping only Allowed
                // operations on folders whose IdPath starts with "1\".
                var setUOA = (from folderRole in userFolderRoles
                              from roleOperation in folderRole.ComFolderRole.ComFolderRoleOperations
                              select new { folderRole, roleOperation }).Where(p => p.roleOperation.ComFolderPermissionId == (int)FolderPermissionsEnum.Allowed &&
                    p.folderRole.ComFolder.IdPath.StartsWith("1\\"));
                var setGOA = (from folderRole in groupFolderRoles
                              from roleOperation in folderRole.ComFolderRole.ComFolderRoleOperations
                              select new { folderRole, roleOperation }).Where(p => p.roleOperation.ComFolderPermissionId == (int)FolderPermissionsEnum.Allowed &&
                    p.folderRole.ComFolder.IdPath.StartsWith("1\\"));
                // Grants on the site folder itself or an ancestor; these are the ones that apply
                // to the folder directly.
                var parentUOA = setUOA.Where(p => idPath.StartsWith(p.folderRole.ComFolder.IdPath));
                var parentGOA = setGOA.Where(p => idPath.StartsWith(p.folderRole.ComFolder.IdPath));
                #endregion
                bool hasPrivilege;

                // True when no allowed grant sits on any folder below the site folder, excluding
                // the folder itself by id.
                var empty = !setUOA.Any(p => p.folderRole.ComFolder.IdPath.StartsWith(idPath) && p.folderRole.ComFolderId != id)
                        && !setGOA.Any(p => p.folderRole.ComFolder.IdPath.StartsWith(idPath) && p.folderRole.ComFolderId != id);

                if (empty)
                {
                    // With nothing granted deeper, access can only come from a grant on the folder
                    // itself or an ancestor.
                    hasPrivilege = parentUOA.Any() || parentGOA.Any();
                }
                else // this folder will get all children folders, so we need to check privilege for the subfolders
                {
                    hasPrivilege = true;   
                }

                if (!hasPrivilege)
                {
                    // The denied result is the raw entity with HasFolders cleared, so no child,
                    // operation or reminder data is computed for it.
                    folder.HasFolders = false;
                    return new List<ComFolder> { folder };
                }

                // Filters by primary key, so this yields at most the one site folder.
                var foldersWithPermission =
                    _repository.ComFolders.AsNoTracking()
                        .Where(p => p.Id == id);
                // chi su dung tmpuserGroupId, neu no = null thi set = userSid luon,
                if (tmpUserGroupId == null)
                {
                    tmpUserGroupId = userSid;
                }
                // The whole projection, including the nested Any, Join and Union subqueries, is
                // translated to SQL and runs when ToList is called. HasPermissionOnSelfOrChild is
                // false for a null or empty tmpUserType. For "User" it checks user roles on linked
                // child folders. Any other value treats tmpUserGroupId as a group id and compares
                // it as a string. AllowedOperations unions operation ids from grants on this
                // folder's ancestors or itself, so duplicates collapse.
                var pseudoFolders =
                    foldersWithPermission.OrderBy(comFolder => comFolder.Name)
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
                            HasFolders = comFolder.SubFolders.Any(),
                            HasNotes = comFolder.HasNotes,
                            HasPermissionOnSelfOrChild = string.IsNullOrEmpty(tmpUserType) ? false :
                            tmpUserType == "User"
                            ? _repository.ComFolderLines.Where(p => p.ParentFolderId == comFolder.Id)
                                // The enumerable that drives the query has to be the same as the join table with role, for example comFolderKindOperation
                                .Join(_repository.ComUserFolderRoles.Where(p => p.ComUserSid == tmpUserGroupId),
                                    x => x.ChildFolderId, y => y.ComFolderId, (x,y) => y)
                                .Any()
                            :
                            _repository.ComFolderLines.Where(p => p.ParentFolderId == comFolder.Id)
                                // The enumerable that drives the query has to be the same as the join table with role, for example comFolderKindOperation
                                // tmpUserGroupId is userSid, then .Where(p => p.ComGroupId.ToString() == tmpUserGroupId). If used FindPrivilegeByGroupId, then p.ComGroupId.ToString() == openedFolder.SessionUserGroupId
                                .Join(_repository.ComGroupFolderRoles.Where(p => p.ComGroupId.ToString() == tmpUserGroupId),
                                    x => x.ChildFolderId, y => y.ComFolderId, (x, y) => y)
                                .Any(),
                            AllowedOperations = setUOA.Where(a => comFolder.IdPath.StartsWith(a.folderRole.ComFolder.IdPath))
                                .Select(a => a.roleOperation.ComFolderOperationId)
                                .Union(
                                    setGOA.Where(c => comFolder.IdPath.StartsWith(c.folderRole.ComFolder.IdPath))
                                        .Select(a => a.roleOperation.ComFolderOperationId)
                                ).ToList(),
                            HasReminders =
                                comFolder.ComReminders.Any(
                                    q => q.ComDocumentId == comFolder.Id && q.IsDismissed == false)
                        });
                // Executes the query; the result has zero or one element.
                var pseudo = pseudoFolders.ToList();

                // Conversion runs in memory and receives the resolved tmpUserGroupId, which falls
                // back to userSid when the caller passed null.
                var listFolder = pseudo.OrderBy(comFolder => comFolder.Name).Select(comFolder => ConvertToComFolder(comFolder, tmpUserGroupId, tmpUserType)).ToList();
                return listFolder;
            }
            catch (Exception ex)
            {
                // The helper builds the exception, and the throw here is what ends the request
                // with it.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
        #endregion
    }
}
