/*
 * Returns one page of up to 50 documents under a start folder, with each document's folder path
 * relative to the start folder and its parent document's name. With no search term it lists
 * top-level documents held directly in the start folder. With a search term, searchCriteria picks
 * the search: 0 is a full-text name search run by a database function, 1 matches attribute values
 * by prefix, and any other value matches a document class id. The non-name paths return an empty
 * Results list when the user lacks ContentView on the start folder. Every path sorts newest upload
 * first, applies skip, takes 50 and wraps the query in an object with a Results property.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using AppApi.Helpers;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Breeze.ContextProvider;
using Microsoft.AspNet.Identity;
using System.Transactions;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        #region Document Location Section

        /// <summary>
        /// Pages through documents for startLocation; skip is the number of rows already shown, and
        /// each call returns at most 50 rows.
        /// </summary>
        public IHttpActionResult GetDocumentList(long startLocation, int searchCriteria, string searchTerm, int objectState, int skip)
        {
            try
            {
                // The caller's identity id, used for the permission checks and passed to the name
                // search function.
                string requestingUserId = User.Identity.GetUserId();

                // Widens the requested state into flags: Archived becomes Live|Archived, Deleted
                // becomes Live|Archived|Deleted, and any other value stays Live. The flags drive
                // the plain listing and the accessible-folder lookup, while the search branches
                // below pick their state table from objectState itself.
                var dbState = ObjectStatesEnum.Live;
                if (objectState == (int)ObjectStatesEnum.Archived) dbState = ObjectStatesEnum.Live | ObjectStatesEnum.Archived;
                else if (objectState == (int)ObjectStatesEnum.Deleted) dbState = ObjectStatesEnum.Live | ObjectStatesEnum.Archived | ObjectStatesEnum.Deleted;

                // The start folder is required: its NamePath is the prefix cut off every
                // RelativeLocation, so a missing id throws and the catch below turns it into an
                // HTTP error.
                var startFolder =
                    _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == startLocation);
                // If no Start Folder, return
                if (startFolder == null) throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                // An empty or whitespace-only term means a plain listing, not a search.
                if (string.IsNullOrWhiteSpace(searchTerm))
                {
                    IQueryable<ComDocument> baseList; // this will hold the base list, to which we add where criteria

                    // Get all FolderList for which User Has Read Document Permission
                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, startLocation, requestingUserId);
                    // Exit Function if No Permission
                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentView))
                    {
                      // No permission is not an error: the caller gets 200 OK with an empty
                      // Results list.
                      var pseudoComDocument3 = new { Results = new List<PseudoComDocument2>() };
                      return Ok(pseudoComDocument3);
                    }

                    // Deleted must be tested before Archived, because the Deleted flag set also
                    // contains Archived and would otherwise take the archive branch.
                    if (dbState.HasFlag(ObjectStatesEnum.Deleted))
                    {
                        // Deleted mode skips the state tables, so documents in every state are
                        // returned; ParentDocumentId == null keeps only top-level documents, and
                        // subfolders are not included.
                        baseList = _repository.Context.ComDocuments.AsNoTracking().Where(p=> p.ComFolderId== startLocation && p.ParentDocumentId==null);
                    }
                    else if (dbState.HasFlag(ObjectStatesEnum.Archived))
                    {
                        // The join to the live set only acts as a filter, keeping ComDocuments
                        // rows whose Id is live.
                        baseList = _repository.Context.ComDocumentsLive.AsNoTracking().Join(
                        _repository.Context.ComDocuments.AsNoTracking().Where(p => p.ComFolderId == startLocation && p.ParentDocumentId == null), x => x.Id, y => y.Id,
                        (x, y) => y);
                        var archived =
                        _repository.Context.ComDocumentsArchived.AsNoTracking()
                            .Join(_repository.Context.ComDocuments.AsNoTracking().Where(p => p.ComFolderId == startLocation && p.ParentDocumentId == null), x => x.Id,
                                y => y.Id,
                                (x, y) => y);
                        // Union also removes any document that appears in both the live and
                        // archived sets.
                        baseList = baseList.Union(archived);
                    }
                    else
                    {
                        baseList = _repository.Context.ComDocumentsLive.AsNoTracking().Join(
                            _repository.Context.ComDocuments.AsNoTracking().Where(p => p.ComFolderId == startLocation && p.ParentDocumentId == null), x => x.Id, y => y.Id,
                            (x, y) => y);
                    }
                    // Apply Join with Folders
                    var resultList = baseList
                        .Join(_repository.ComFolders, z => z.ComFolderId, x => x.Id, (z, x) => new { z, x })
                        .OrderByDescending(h => h.z.UploadedDatetime)
                        .Select(h => new
                        {
                            ComDocument = h.z,
                            RelativeLocation = ".\\" + h.x.NamePath.Substring(startFolder.NamePath.Length),
                            ParentDocumentName = h.z.ParentDocument.Name
                        })
                        .Skip(skip)
                        .Take(50);
                    // The query is not run here; it is deferred and executes when the response is
                    // serialised. RelativeLocation drops as many leading characters of the
                    // document folder's NamePath as the start folder's NamePath has; for a
                    // 10-character start path, the first 10 characters are cut and the rest
                    // follows ".\".
                    var pseudoComDocumentRootDirect = new { Results = resultList };
                    return Ok(pseudoComDocumentRootDirect);
                }
                else
                {
                    #region Search in Document Name
                    // Name search has no GetAllowedOperations check here; the user id and start
                    // folder go to the search function instead.
                    if (searchCriteria == 0)
                    {
                        // Suppress runs the search outside any ambient transaction; returning
                        // inside the using disposes the scope.
                        using (var tx = new TransactionScope(TransactionScopeOption.Suppress,
                            new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
                        {

                            // The cleaned term replaces searchTerm, and that value is what the
                            // search function receives.
                            searchTerm = CompanyRepository.GetCleanValue(searchTerm);

                        // objectState is passed as received, not the widened dbState.
                        var comNameFreeTextSearchParams = new ComNameFreeTextSearchParams
                        {
                            SearchString = searchTerm,
                            ComUserId = requestingUserId,
                            ClassCategoryId = 0,
                            ObjectState = objectState,
                            StartFolderId = startLocation,
                            ObjectKind = 0 // all objects from Document Table
                        };

                        // ToList runs the function at once, inside the scope; the ids become an
                        // in-memory list that the next query sends as a Contains filter.
                        var tmp = _repository.Context.ComDocumentNameFreeTextSearch.ExecuteFunction(comNameFreeTextSearchParams)
                            .ToList().Select(p => p.Id);

                        // Unlike the plain listing, there is no top-level filter here, so child
                        // documents can match and ParentDocumentName is filled for them.
                        var iBaseList = (_repository.ComDocuments.Where(q => tmp.Contains(q.Id)));

                        var resultList = iBaseList
                            .Join(_repository.ComFolders, z => z.ComFolderId, x => x.Id, (z, x) => new { z, x })
                            .OrderByDescending(h => h.z.UploadedDatetime)
                            .Select(h => new
                            {
                                ComDocument = h.z,
                                RelativeLocation = ".\\" + h.x.NamePath.Substring(startFolder.NamePath.Length),
                                ParentDocumentName = h.z.ParentDocument.Name
                            })
                            .Skip(skip)
                            .Take(50);
                        var pseudoComDocumentRootDirect = new { Results = resultList };
                        return Ok(pseudoComDocumentRootDirect);
                        }
                    }
                    #endregion
                    #region Search in Parent Name
                    else if (searchCriteria == 1)
                    {
                        // Get all FolderList for which User Has Read Document Permission
                        var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, startLocation, requestingUserId);
                        // Exit Function if No Permission
                        if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentView))
                        {
                          var pseudoComDocument3 = new { Results = new List<PseudoComDocument2>() };
                          return Ok(pseudoComDocument3);
                        }

                        // Ids of the folders the helper returns for the start folder, the user and
                        // dbState; documents outside these folders are dropped.
                        var accessibleFolderList = ComFolderQueryHelper.ListOfAccessibleFolders(startLocation, _repository,
                                requestingUserId, dbState)
                            .Select(p => p.Id);

                        IQueryable<ComDocument> baseList;
                        // Only one state table is used here: Live gives live documents, Archived
                        // gives archived ones only, and any other value, including unknown ones,
                        // gives deleted documents.
                        if (objectState == (int)ObjectStatesEnum.Live)
                        {
                            baseList = _repository.ComDocuments.Join(_repository.ComDocumentsLive, y => y.Id, z => z.Id,
                            (y, z) => y);
                        }
                        else if (objectState == (int)ObjectStatesEnum.Archived)
                        {
                            baseList = _repository.ComDocuments.Join(_repository.ComDocumentsArchived, y => y.Id, z => z.Id,
                                (y, z) => y);
                        }
                        else
                        {
                            baseList = _repository.ComDocuments.Join(_repository.ComDocumentsDeleted, y => y.Id, z => z.Id,
                                    (y, z) => y);
                        }


                        // Keeps documents in accessible folders with an attribute whose
                        // StringValue starts with the term; null values are excluded. A document
                        // with several matching attributes would join once per attribute, so the
                        // ids are made distinct and joined back to ComDocuments to yield one
                        // untracked entity each.
                        baseList = baseList
                            .Join(accessibleFolderList, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(
                                _repository.ComDocumentAttributes.Where(
                                    p => p.StringValue != null && p.StringValue.StartsWith(searchTerm)),
                                h => h.z.Id,
                                x => x.ComDocumentId, (h, x) => h.z).Select(p => p.Id).Distinct()
                            .Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y);

                        // Apply Join with Folders
                        var resultList = baseList
                            .Join(_repository.ComFolders, z => z.ComFolderId, x => x.Id, (z, x) => new { z, x })
                            .OrderByDescending(h => h.z.UploadedDatetime)
                            .Select(h => new
                            {
                                ComDocument = h.z,
                                RelativeLocation = ".\\" + h.x.NamePath.Substring(startFolder.NamePath.Length),
                                ParentDocumentName = h.z.ParentDocument.Name
                            })
                            .Skip(skip)
                            .Take(50);
                        // As in the other branches, paging happens in the database when the result
                        // is enumerated.
                        var pseudoComDocumentRootDirect = new { Results = resultList };
                        return Ok(pseudoComDocumentRootDirect);

                    }
                    #endregion
                    // Document Class Search
                    else
                    {
                        // Get all FolderList for which User Has Read Document Permission
                        var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, startLocation, requestingUserId);
                        // Exit Function if No Permission
                        if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentView))
                        {
                          var pseudoComDocument3 = new { Results = new List<PseudoComDocument2>() };
                          return Ok(pseudoComDocument3);
                        }

                        // Same folder restriction as the attribute search, built from the widened
                        // dbState.
                        var accessibleFolderList = ComFolderQueryHelper.ListOfAccessibleFolders(startLocation, _repository,
                                requestingUserId, dbState)
                            .Select(p => p.Id);

                        IQueryable<ComDocument> baseList;
                        // Same state choice as the attribute search: an exact Live or Archived
                        // match, with everything else going to deleted documents.
                        if (objectState == (int)ObjectStatesEnum.Live)
                        {
                            baseList = _repository.ComDocuments.Join(_repository.ComDocumentsLive, y => y.Id, z => z.Id,
                            (y, z) => y);
                        }
                        else if (objectState == (int)ObjectStatesEnum.Archived)
                        {
                            baseList = _repository.ComDocuments.Join(_repository.ComDocumentsArchived, y => y.Id, z => z.Id,
                                (y, z) => y);
                        }
                        else
                        {
                            baseList = _repository.ComDocuments.Join(_repository.ComDocumentsDeleted, y => y.Id, z => z.Id,
                                    (y, z) => y);
                        }

                        if (string.IsNullOrWhiteSpace(searchTerm))
                        {
                            baseList = baseList.Join(accessibleFolderList, z=>z.ComFolderId, a=>a, (z, a) => z);
                        }
                        else
                        {
                            // The term must be a document class id; a non-numeric value throws
                            // FormatException and an out-of-range one throws OverflowException,
                            // both reported through the catch below. For example, "12" matches
                            // class 12.
                            var searchTermNumeric = Convert.ToInt64(searchTerm);
                            // Keeps documents of that class whose folder is accessible; the class
                            // join yields at most one row per document because it filters on a
                            // single Id.
                            baseList = baseList
                            .Join(_repository.ComDocumentClasses.Where(p => p.Id == searchTermNumeric),
                                z => z.ComDocumentClassId, y => y.Id,
                                (z, y) => new {z, y})
                                .Join(accessibleFolderList, z => z.z.ComFolderId, a => a,(z,a) => z.z);
                        }

                        // Apply Join with Folders
                        var resultList = baseList.Select(p => p.Id).Distinct()
                            .Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y)
                            .Join(_repository.ComFolders, z => z.ComFolderId, x => x.Id, (z, x) => new { z, x })
                            .OrderByDescending(h => h.z.UploadedDatetime)
                            .Select(h => new
                            {
                                ComDocument = h.z,
                                RelativeLocation = ".\\" + h.x.NamePath.Substring(startFolder.NamePath.Length),
                                ParentDocumentName = h.z.ParentDocument.Name
                            })
                            .Skip(skip)
                            .Take(50);
                        // The ids are made distinct and joined back to untracked ComDocuments
                        // before sorting and paging, so each document appears once in the page.
                        var pseudoComDocumentRootDirect = new { Results = resultList };
                        return Ok(pseudoComDocumentRootDirect);
                    }
                }

            }
            catch (Exception exc)
            {
                // Every failure, including the missing start folder and a bad class id, goes
                // through ExceptionHelper, and the exception it returns is thrown.
                throw ExceptionHelper.ThrowHttpResponseException(exc);
            }
        }
        #endregion
    }
}
