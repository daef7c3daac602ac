/*
 * Serves read-only Web API queries over company users, user roles, folder documents and folder
 * role assignments. Most methods return a deferred Entity Framework query, which the framework
 * runs after the method returns. User lists are filtered by role name: normal users hold neither
 * administrator role, the two administrator lists match one role each, and the administration list
 * depends on who is calling. All queries use AsNoTracking, so returned entities are not
 * change-tracked. The try blocks cover only building the query; errors raised while the result is
 * enumerated happen after they exit.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using System.Web.Http;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;

using AppModel;
using AppUow.Company;
using AppUow.Helpers;
using AppApi.Providers;
using AppApi.Helpers;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// Keeps users holding neither administrator role; a user with no role rows also qualifies,
        /// because Any over an empty collection is false. The two Include calls load role links and
        /// role entities so each returned user carries them.
        /// </summary>
        [HttpGet]
        public IQueryable<AppModel.Company.ComUser> GetNormalUsers()
        {
            try
            {
                string userId = User.Identity.GetUserId();
                string userName = User.Identity.GetUserName();

                IQueryable<AppModel.Company.ComUser> users =
                    _repository.ComUsers
                        .AsNoTracking()
                        .Include("ComUserRoles")
                        .Include("ComUserRoles.ComRole")
                        .Where(p => !p.ComUserRoles
                                    .Any(q => q.ComRole.Name == "SystemAdministrator" ||
                                              q.ComRole.Name == "CompanyAdministrator")
                        );

                return users;
            }
            catch (Exception ex) { throw ExceptionHelper.ThrowHttpResponseException(ex); }
        }

        /// <summary>
        /// Matches any user with a CompanyAdministrator link, including users who also hold
        /// SystemAdministrator, and does not exclude built-in users.
        /// </summary>
        [HttpGet]
        public IQueryable<AppModel.Company.ComUser> GetCompanyAdministrators()
        {
            try
            {
                string userId = User.Identity.GetUserId();
                string userName = User.Identity.GetUserName();

                IQueryable<AppModel.Company.ComUser> users =
                    _repository.ComUsers
                        .AsNoTracking()
                        .Include("ComUserRoles")
                        .Include("ComUserRoles.ComRole")
                        .Where(p => p.ComUserRoles
                                    .Any(q => q.ComRole.Name == "CompanyAdministrator")
                        );

                return users;
            }
            catch (Exception ex) { throw ExceptionHelper.ThrowHttpResponseException(ex); }
        }

        /// <summary>
        /// Unlike the company list, built-in users are excluded here even when they hold the
        /// SystemAdministrator role.
        /// </summary>
        [HttpGet]
        public IQueryable<AppModel.Company.ComUser> GetSystemAdministrators()
        {
            try
            {
                string userId = User.Identity.GetUserId();
                string userName = User.Identity.GetUserName();

                IQueryable<AppModel.Company.ComUser> users =
                    _repository.ComUsers
                        .AsNoTracking()
                        .Include("ComUserRoles")
                        .Include("ComUserRoles.ComRole")
                        .Where(p => !p.IsBuiltIn && p.ComUserRoles
                                    .Any(q => q.ComRole.Name == "SystemAdministrator")
                        );

                return users;
            }
            catch (Exception ex) { throw ExceptionHelper.ThrowHttpResponseException(ex); }
        }

        /// <summary>
        /// The branches are tested in order, so a caller named exactly "admin" takes the first
        /// branch whatever roles it holds. The string comparison is ordinal and case-sensitive, so
        /// "Admin" falls through to the role checks.
        /// </summary>
        public IQueryable<AppModel.Company.ComUser> GetUsersForAdministration()
        {
            string userId = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            if (userName == "admin")
            {
                // Returns every non-built-in user of any role, without loading role links.
                IQueryable<AppModel.Company.ComUser> users = _repository.ComUsers
                    .AsNoTracking()
                    .Where(p => p.IsBuiltIn == false);

                return users;
            }
            else if (User.IsInRole("SystemAdministrator"))
            {
                // All over an empty collection is true, so users with no roles are included
                // alongside users whose roles exclude SystemAdministrator, and company
                // administrators appear here too.
                IQueryable<AppModel.Company.ComUser> users = _repository.ComUsers
                    .AsNoTracking()
                    .Include("ComUserRoles")
                    .Include("ComUserRoles.ComRole")
                    .Where(p => p.ComUserRoles
                                .All(q => q.ComRole.Name != "SystemAdministrator")
                          );
                return users;
            }
            else
            {
                // Runs immediately against the database, unlike the deferred queries, to find a
                // CompanyAdministrator link whose user has the caller's name.
                AppModel.Company.ComUserRole currentUserRole =
                        _repository.ComUserRoles
                            .AsNoTracking()
                            .Include("ComRole")
                            .FirstOrDefault(p => p.ComRole.Name == "CompanyAdministrator" &&
                                                 p.ComUser.UserName == userName
                            );

                // A company administrator gets the same filter as GetNormalUsers; any other caller
                // gets an empty queryable rather than an error.
                if (currentUserRole != null)
                {
                    IQueryable<AppModel.Company.ComUser> users = _repository.ComUsers
                        .AsNoTracking()
                        .Include("ComUserRoles")
                        .Include("ComUserRoles.ComRole")
                        .Where(p => !p.ComUserRoles
                                    .Any(q => q.ComRole.Name == "SystemAdministrator" ||
                                              q.ComRole.Name == "CompanyAdministrator")
                              );
                    return users;
                }
                else return Enumerable.Empty<AppModel.Company.ComUser>().AsQueryable();
            }
        }

        /// <summary>
        /// Returns role links only; the related ComRole entities are not included, so callers get
        /// just the link rows.
        /// </summary>
        [HttpGet]
        public IQueryable<AppModel.Company.ComUserRole> GetUserRoles_By_UserName(string userName)
        {
            try
            {
                IQueryable<AppModel.Company.ComUserRole> comUserRoles =
                            _repository.ComUserRoles
                                .AsNoTracking()
                                .Where(p => p.ComUser.UserName == userName);

                return comUserRoles;
            }
            catch (Exception ex) { throw ExceptionHelper.ThrowHttpResponseException(ex); }
        }

        /// <summary>
        /// Returns top-level or task-child documents of one folder, projected to a flat shape,
        /// after checking that the folder exists and that the caller may view its content.
        /// </summary>
        [HttpGet]
        public IQueryable<AppModel.Company.PseudoComDocument2> GetComDocuments_By_FolderId(long comFolderId, long? comTaskId, int consolidatedObjectState)
        {
            try
            {
                string userId = User.Identity.GetUserId();

                // A missing folder raises an exception whose message is the enum member's name;
                // the catch below converts it into the HTTP error response.
                AppModel.Company.ComFolder comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);

                if (comFolder == null)
                    throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

                // Permissions are computed per folder and user; without ContentView the caller
                // gets an empty result, not an error, so the folder's existence still shows
                // through the error for a missing folder.
                List<long> allowedOperations =
                        ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolderId, userId);

                if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentView))
                    return (new List<AppModel.Company.PseudoComDocument2>()).AsQueryable();

                IQueryable<AppModel.Company.ComDocument> comDocuments;

                // A task id of -1 selects documents without a parent; any other value selects
                // documents whose ParentDocumentId equals it, and in that case the state flags are
                // ignored.
                if (comTaskId == -1)
                {
                    ObjectStatesEnum oStates = (ObjectStatesEnum)consolidatedObjectState;

                    // Deleted is checked first, so a value carrying both Deleted and Live takes
                    // this branch and returns every top-level row from ComDocuments, not only
                    // those in the live or archived sets.
                    if (oStates.HasFlag(ObjectStatesEnum.Deleted))
                    {
                        comDocuments = _repository.Context.ComDocuments.AsNoTracking().Where(p =>
                                        p.ComFolderId == comFolderId && p.ParentDocumentId == null);
                    }
                    else if (oStates.HasFlag(ObjectStatesEnum.Live))
                    {
                        // Joins on Id and keeps the ComDocument side, so ComDocumentsLive acts as
                        // a membership filter for the folder's top-level documents.
                        var liveDocuments = _repository.Context.ComDocumentsLive.AsNoTracking().
                            Join(_repository.Context.ComDocuments.AsNoTracking().Where(p =>
                                p.ComFolderId == comFolderId && p.ParentDocumentId == null),
                            x => x.Id, y => y.Id, (x, y) => y);

                        comDocuments = liveDocuments;

                        var archivedDocuments = _repository.Context.ComDocumentsArchived.AsNoTracking().
                            Join(_repository.Context.ComDocuments.AsNoTracking().Where(p =>
                                p.ComFolderId == comFolderId && p.ParentDocumentId == null),
                            x => x.Id, y => y.Id, (x, y) => y);

                        // Union adds the archived set to the live set and drops duplicates, so a
                        // document present in both appears once.
                        comDocuments = comDocuments.Union(archivedDocuments);
                    }
                    else
                    {
                        // Neither flag set: only documents present in the live set are returned.
                        var liveDocuments = _repository.Context.ComDocumentsLive.AsNoTracking().
                            Join(_repository.Context.ComDocuments.AsNoTracking().Where(p =>
                                p.ComFolderId == comFolderId && p.ParentDocumentId == null),
                            x => x.Id, y => y.Id, (x, y) => y);
                        comDocuments = liveDocuments;
                    }
                }
                else
                {
                    comDocuments = _repository.Context.ComDocuments.AsNoTracking().Where(p =>
                                p.ComFolderId == comFolderId && p.ParentDocumentId == comTaskId);
                }

                // First requires an attribute with this exact name; if none exists it throws and
                // the request fails through the catch.
                AppModel.Company.ComAttribute checkoutLocationAttribute = _repository.ComAttributes.AsNoTracking().First(p =>
                        p.Name == "DOCUMENT CHECKOUT LOCATION");

                // The projection is translated to SQL and runs when the result is enumerated. The
                // .Value reads on UploadedDatetime and DocumentSize expect stored values; a null
                // there fails at that point rather than here. HasReminders is true when the
                // document has at least one reminder that is not dismissed.
                var projectedResults = comDocuments.Select(comDocument => new AppModel.Company.PseudoComDocument2
                {
                    ParentDocumentId = comDocument.ParentDocumentId,
                    Id = comDocument.Id,
                    Name = comDocument.Name,
                    ObjectState = comDocument.ObjectState,
                    ComExtensionId = comDocument.ComDocumentExtensionId,
                    FolderId = comDocument.ComFolderId,
                    FolderPath = comDocument.ComFolder.NamePath,
                    ComDocumentClassId = comDocument.ComDocumentClassId,
                    ActionOnModification = comDocument.ComDocumentClass.ActionOnModification,
                    UploadedBy = comDocument.UploadedBy,
                    UploadDateTime = comDocument.UploadedDatetime.Value,
                    CreationDateTime = comDocument.CreatedDatetime,
                    ModifiedBy = comDocument.ModifiedBy,
                    ModificationDateTime = comDocument.ModificationDateTime,
                    HasAttachments = comDocument.HasAttachments,
                    DocumentSize = comDocument.DocumentSize.Value,
                    HasNotes = comDocument.HasNotes,
                    LockType = comDocument.LockType,
                    LockedBy = comDocument.LockedBy,
                    LockingDate = comDocument.LockingDate,
                    CheckoutLocation = null,
                    HasReminders = comDocument.ComReminders.Any(q => (q.ComDocumentId == comDocument.Id) && (q.IsDismissed == false))
                });

                return projectedResults;
            }
            catch (Exception ex) { throw ExceptionHelper.ThrowHttpResponseException(ex); }
        }

        /// <summary>
        /// Only callers in either administrator role reach this method.
        /// </summary>
        [HttpGet,
         Authorize(Roles = "SystemAdministrator, CompanyAdministrator")]
        public IQueryable<AppModel.Company.ComUserFolderRole> GetUserFolderRoles_By_FolderId(long comFolderId)
        {
            try
            {
                // Joins role assignments to folder-line rows whose parent is the assignment's
                // folder, then keeps assignments where that line's child is the requested folder.
                // The result is therefore the roles set on folders recorded as parents of
                // comFolderId; one assignment appears once per matching line.
                var rolesJoin = _repository.ComUserFolderRoles
                    .AsNoTracking()
                    .Include("ComFolder")
                    .Join(_repository.ComFolderLines.AsNoTracking(),
                                                x => x.ComFolderId,
                                                y => y.ParentFolderId,
                                                (x, y) => new { x, y })
                    .Where(h => h.y.ChildFolderId == comFolderId)
                    .Select(h => h.x);

                return rolesJoin;
            }
            catch (Exception ex) { throw ExceptionHelper.ThrowHttpResponseException(ex); }
        }
    }
}
