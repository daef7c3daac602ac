/*
 * Sums the DocumentSize of every document in the folders that the signed-in user can reach under
 * searchLocation, counting only folders and documents in the requested state (live, archived or
 * deleted). The objectState integer is mapped to a state enum, defaulting to live, and the user id
 * and state go to ComFolderQueryHelper to get the accessible folder ids. Each state branch joins
 * those ids to the folder table of that state, then joins documents to the document table of the
 * same state and adds up their sizes.
 */
using Breeze.WebApi2;
using AppApi.Providers;
using System.Data.Entity;
using System.Web.Http;
using System.Linq;
using AppUow.Company;
using System;
using AppModel;
using AppApi.Helpers;
using AppUow.Helpers;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        [HttpGet]
        public long GetFolderSize(long searchLocation, int objectState)
        {
            try
            {
                // The identity's user id is what the folder helper receives to decide access.
                string userName = User.Identity.GetUserId();
                ObjectStatesEnum objState = ObjectStatesEnum.Live;
                if (objectState == (int)ObjectStatesEnum.Archived)
                {
                    objState = ObjectStatesEnum.Archived;
                }
                if (objectState == (int)ObjectStatesEnum.Deleted)
                {
                    objState = ObjectStatesEnum.Deleted;
                }
                // Only folder ids are kept; the branches below join them back to full folder rows.
                var CompFoldersId = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userName, objState, false)
                                    .Select(p => p.Id);

                if (objectState == (int)ObjectStatesEnum.Live)
                {
                    // Folders not also present in ComFoldersLive drop out.
                    var q = from x in CompFoldersId
                            join z in _repository.ComFolders on x equals z.Id
                            join y in _repository.ComFoldersLive on x equals y.Id
                            select z;

                    // A document counts only if it is live and its folder passed the filter above.
                    var d = from x in _repository.ComDocuments.AsNoTracking()
                            join z in _repository.ComDocumentsLive on x.Id equals z.Id
                            join y in q on x.ComFolderId equals y.Id
                            select x.DocumentSize.Value;
                    // Any() makes an empty result return 0; an Entity Framework Sum over no rows
                    // yields null, which can't become a non-nullable number.
                    return d.Any() ? d.Sum() : 0;
                }
                if (objectState == (int)ObjectStatesEnum.Archived)
                {
                    var q = from x in CompFoldersId
                            join z in _repository.ComFolders on x equals z.Id
                            join y in _repository.ComFoldersArchived on x equals y.Id
                            select z;

                    var d = from x in _repository.ComDocuments.AsNoTracking()
                            join z in _repository.ComDocumentsArchived.AsNoTracking() on x.Id equals z.Id
                            join y in q on x.ComFolderId equals y.Id
                            select x.DocumentSize.Value;
                    return d.Any() ? d.Sum() : 0;
                }
                {
                    // This block handles the deleted state, reached when objectState matched
                    // neither value above.
                    var q = from x in CompFoldersId
                            join z in _repository.ComFolders on x equals z.Id
                            join y in _repository.ComFoldersDeleted on x equals y.Id
                            select z;

                    var d = from x in _repository.ComDocuments.AsNoTracking()
                            join z in _repository.ComDocumentsDeleted.AsNoTracking() on x.Id equals z.Id
                            join y in q on x.ComFolderId equals y.Id
                            select x.DocumentSize.Value;
                    return d.Any() ? d.Sum() : 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as the exception the helper builds from it.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
