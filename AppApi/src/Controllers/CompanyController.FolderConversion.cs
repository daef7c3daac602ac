using System.Linq;
using System.Web.Http;
using AppModel.Company;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// Turns a folder projection read from the database into the ComFolder sent to the client, with its
        /// allowed operation ids joined into a comma-separated string. HasPermissionOnSelfOrChild was already
        /// worked out in the projection for tmpUserGroupId and tmpUserType.
        /// </summary>
        private ComFolder ConvertToComFolder(PseudoComFolder comFolder, string tmpUserGroupId, string tmpUserType)
        {
            return new ComFolder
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
                AllowedOperations = comFolder.AllowedOperations == null ? "" : string.Join(",", comFolder.AllowedOperations.Select(z => z)),
                HasReminders = comFolder.HasReminders
            };
        }
    }
}
