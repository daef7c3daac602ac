/*
 * Exposes three read-only folder endpoints on the company controller: whether a folder has child
 * folders, the calling user's favourite folders, and the operations that user may perform on a
 * folder. Each action reads through the shared _repository, and the two user-specific ones key on
 * the signed-in user's id. Any exception is passed to ThrowHttpResponseException and its result is
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using AppApi.Helpers;
using AppModel.Company;
using AppUow.Helpers;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        [HttpGet]
        public object GetHasFolders(long comFolderId)
        {
            try
            {
                // Returns false both when the folder has no children and when no folder with this
                // id exists.
                var result = _repository.ComFolders.Any(p => p.ParentFolderId == comFolderId);
                return new {hasFolders = result};
            }
            catch (Exception ex)
            {
                throw ex.ThrowHttpResponseException();
            }
        }

        [HttpGet]
        public List<ComFolder> GetFavorites()
        {
            try
            {
                var userSid = User.Identity.GetUserId();
                // Only favourites of the signed-in user whose folder has ObjectState 1 are kept.
                var comFavourites = _repository.Context.ComFavourites.AsNoTracking().Where(p => p.ComUserSid == userSid && p.ComFolder.ObjectState == 1);
                var comFolders = _repository.ComFolders.AsNoTracking();
                // The join, sort and projection into PseudoComFolder run as one database query
                // until ToList. HasFolders counts any subfolder, and HasReminders counts only
                // reminders that are not dismissed.
                var temp = (from y in comFavourites
                            join comFolder in comFolders on y.ComFolderId equals comFolder.Id // INNER JOIN
                            select new {y,comFolder}).OrderBy(p => p.comFolder.Name).Select(p=> new PseudoComFolder
                            {
                                Id = p.comFolder.Id,
                                Name = p.comFolder.Name,
                                Depth = p.comFolder.Depth,
                                FolderKind =  p.comFolder.FolderKind,
                                ComIconId = p.comFolder.ComIconId,
                                ComFolderCategoryId = p.comFolder.ComFolderCategoryId,
                                ParentFolderId = p.comFolder.ParentFolderId,
                                IdPath = p.comFolder.IdPath,
                                NamePath = p.comFolder.NamePath,
                                ObjectState = p.comFolder.ObjectState,
                                ComExternalApplicationCd = p.comFolder.ComExternalApplicationCd,
                                AutoTimeStamp = p.comFolder.AutoTimeStamp,
                                HasFolders = p.comFolder.SubFolders.Any(),
                                HasNotes = p.comFolder.HasNotes,
                                HasReminders = p.comFolder.ComReminders.Any(q=>q.IsDismissed == false)
                            }).ToList();
                // ComFolder objects are only built here, in memory, from the already fetched rows.
                // AllowedOperations is left null, so callers must use GetAllowedOperations for
                // each folder.
                var result = temp.OrderBy(comFolder => comFolder.Name).Select(comFolder => new ComFolder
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
                    AllowedOperations = null,
                    HasReminders = comFolder.HasReminders
                }).ToList();
                // A user with no matching favourites gets an empty list.
                return result; 
            }
            catch (Exception ex)
            {
                throw ex.ThrowHttpResponseException();
            }
        }

        [HttpGet]
        public object GetAllowedOperations(long comFolderId)
        {
            try
            {
                var userSid = User.Identity.GetUserId();
                // The helper works on the raw context rather than the repository's folder set,
                // using the same user id as GetFavorites.
                var result = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolderId , userSid);
                // The operations are flattened into one comma-separated string, so two operations
                // x and y become "x,y".
                var resultStr = string.Join(",", result);
                return new {allowedOperations = resultStr};
            }
            catch (Exception ex)
            {
                throw ex.ThrowHttpResponseException();
            }
        }

    }
}
