/*
 * Counts the documents the current user can reach under a folder location for one lifecycle state:
 * live, archived or deleted. The state code picks the state for the accessible-folder lookup and
 * picks the matching pair of state tables. Folder ids from ComFolderQueryHelper are inner-joined
 * to ComFolders and that state's folder table. Documents are then joined to that state's document
 * table and to those folders, and the rows are counted.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using System.Transactions;
using System.Net.Http;
using AppUow.Helpers;
using Z.EntityFramework.Plus;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        [HttpGet]
        public long GetFolderDocumentCount(long searchLocation, int objectState)
        {
            try
            {
                var userId = User.Identity.GetUserId();
                // Unknown objectState values leave the folder lookup at Live; only the exact
                // Archived or Deleted codes change it.
                var localObjectState = ObjectStatesEnum.Live;
                if (objectState == (int)ObjectStatesEnum.Archived) localObjectState = ObjectStatesEnum.Archived;
                else if (objectState == (int)ObjectStatesEnum.Deleted) localObjectState = ObjectStatesEnum.Deleted;
                var listOfFolders = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userId, localObjectState, false).Select(p => p.Id);

                IQueryable<long> query;

                if (objectState == (int)ObjectStatesEnum.Live)
                {
                    // Inner joins keep a folder only if its id is in both ComFolders and
                    // ComFoldersLive, so folders in another state drop out.
                    var qr1 = listOfFolders.Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => new { x, z })
                          .Join(_repository.ComFoldersLive.AsNoTracking(), h => h.x, y => y.Id, (h, y) => h.z);

                    // A document counts only if its id is in ComDocumentsLive and its ComFolderId
                    // matches one of the folders kept above.
                    query = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsLive.AsNoTracking(), x => x.Id, z => z.Id, (x, z) => new { x, z })
                                .Join(qr1, h => h.x.ComFolderId, y => y.Id, (h, y) => h.x.Id);
                }
                else if (objectState == (int)ObjectStatesEnum.Archived)
                {
                    var qr1 = listOfFolders.Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => new { x, z })
                          .Join(_repository.ComFoldersArchived.AsNoTracking(), h => h.x, y => y.Id, (h, y) => h.z);

                    query = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsArchived.AsNoTracking(), x => x.Id, z => z.Id, (x, z) => new { x, z })
                                .Join(qr1, h => h.x.ComFolderId, y => y.Id, (h, y) => h.x.Id);
                }
                else
                {
                    // Any objectState other than the Live or Archived codes reaches this branch
                    // and counts against the deleted tables.
                    var qr1 = listOfFolders.Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => new { x, z })
                          .Join(_repository.ComFoldersDeleted.AsNoTracking(), h => h.x, y => y.Id, (h, y) => h.z);

                    query = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsDeleted, x => x.Id, z => z.Id, (x, z) => new { x, z })
                                .Join(qr1, h => h.x.ComFolderId, y => y.Id, (h, y) => h.x.Id);
                }

                // Count runs the composed query, and its int result widens to the long return
                // type.
                var result = query.Count();
                return result;
            }
            catch (Exception ex)
            {
                // Any failure leaves as the exception built by ExceptionHelper rather than the raw
                // error.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
