/*
 * Serves version and note lists for company documents and folders over Web API. Each action loads
 * its target untracked, resolves the containing folder, and asks ComFolderQueryHelper for the
 * caller's allowed operations before querying. Results join each row to ComUsers on the creator's
 * Sid and come back newest-first under an Items property. All three actions share one error path:
 * HttpResponseException passes through, and anything else is converted by ExceptionHelper.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        public IHttpActionResult GetDocumentVersionList(long comDocumentId)
        {
            try
            {
                var userId = User.Identity.GetUserId();

                // The two Includes load the class and extension with the document, so the
                // projection below can read them from this already-fetched entity.
                var comDocument = _repository.ComDocuments.Include(p => p.ComDocumentClass).Include(p => p.ComDocumentExtension)
                    .AsNoTracking()
                    .FirstOrDefault(p => p.Id == comDocumentId);

                if (comDocument == null) return NotFound();

                var folder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComFolderId);

                // The cast means _repository must be an EFContextProvider<CompanyDbContext>; any
                // other implementation throws here and goes through the catch.
                var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(((EFContextProvider<CompanyDbContext>)_repository).Context, folder.Id, userId);

                // Lacking ContentView returns the same NotFound as a missing document, so a caller
                // cannot tell whether an inaccessible document exists.
                if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView)) return NotFound();

                // This is an inner join, so a version whose CreatedByComUserSid has no matching
                // ComUsers row is left out. The list is not paged; every remaining version is
                // returned, highest Id first.
                var versions = _repository.ComDocumentVersions.AsNoTracking().Where(p => p.ComDocumentId == comDocumentId).Join
                    (_repository.ComUsers,
                        x => x.CreatedByComUserSid,
                        y => y.Sid, (x, y) =>
                            new
                            {
                                x,
                                y
                            }).OrderByDescending(p => p.x.Id).
                    Select(p => new
                    {
                        ComDocumentVersion = p.x,
                        UserName = p.y.UserName,
                        ActionOnModification = comDocument.ComDocumentClass.ActionOnModification,
                        Extension = comDocument.ComDocumentExtension.Name
                    });


                // Items is a deferred query; it runs when the response is serialized, after this
                // try block has returned.
                var response = new { Items = versions };
                return Ok(response);
            }
            catch (Exception e)
            {
                // An HttpResponseException already carries a response and is rethrown as is; other
                // exceptions are turned into one by the helper, whose result is then thrown.
                if (e is HttpResponseException)
                    throw;

                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }


        public IHttpActionResult GetFolderNoteList(long comFolderId, int skip)
        {
            try
            {
                var userId = User.Identity.GetUserId();

                var folder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
                if (folder == null) return NotFound();

                //kişi comfoldera erişebiliyor mu
                var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(((EFContextProvider<CompanyDbContext>)_repository).Context, folder.Id, userId);
                if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView)) return NotFound();

                // Pages are fixed at ten notes, newest first by Id; for example, skip = 20 returns
                // the 21st to 30th most recent notes of the folder.
                var notes = _repository.ComNotes.AsNoTracking().Where(p => p.ComFolderId == comFolderId).Join(_repository.ComUsers,
                    x => x.CreatedByComUserSid,
                    y => y.Sid, (x, y) =>
                        new
                        {
                            x,
                            y
                        }).OrderByDescending(p => p.x.Id).
                    Select(p => new { ComNote = p.x, UserName = p.y.UserName }).Skip(skip).Take(10);

                var response = new { Items = notes };
                return Ok(response);
            }
            catch (Exception e)
            {
                if (e is HttpResponseException)
                    throw;

                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

        /// <summary>
        /// Same flow as the folder note list, but filtered by document, with access decided by the
        /// folder that holds the document.
        /// </summary>
        public IHttpActionResult GetDocumentNoteList(long comDocumentId, int skip)
        {
            try
            {
                var userId = User.Identity.GetUserId();

                var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                if (comDocument == null) return NotFound();

                var folder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComFolderId);

                //kişi comfoldera erişebiliyor mu
                var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(((EFContextProvider<CompanyDbContext>)_repository).Context, folder.Id, userId);
                if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView)) return NotFound();

                // Notes whose creator has no ComUsers row drop out of the join, so a page can hold
                // fewer than ten even when more notes exist.
                var notes = _repository.ComNotes.AsNoTracking().Where(p => p.ComDocumentId == comDocumentId).Join(_repository.ComUsers,
                    x => x.CreatedByComUserSid,
                    y => y.Sid, (x, y) =>
                        new
                        {
                            x,
                            y
                        }).OrderByDescending(p => p.x.Id).
                    Select(p => new { ComNote = p.x, UserName = p.y.UserName }).Skip(skip).Take(10);

                var response = new { Items = notes };
                return Ok(response);
            }
            catch (Exception e)
            {
                if (e is HttpResponseException)
                    throw;

                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

    }
}
