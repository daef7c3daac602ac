/*
 * Serves an authenticated OData GET that searches documents in a per-company database and returns
 * them as PseudoComDocument2 rows. Initialize looks up the company from the companyId route value
 * in the master database and points the shared repository at that company's database before the
 * action runs. Get unescapes the string parameters, suppresses any ambient transaction, and passes
 * the request to SimpleSearch or AdvanceSearch depending on searchType. Both helpers build one
 * IQueryable<ComDocument>. They either narrow a set of documents in one state by joining it with
 * the folders the user can reach and with matching attribute rows, or replace it with ids returned
 * by a name free-text database function. Get then projects the documents, and EnableQuery applies
 * the client's query options to that projection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using Microsoft.AspNet.Identity;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using System.Data;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using System.Transactions;
using System.Collections.Concurrent;
using System.Globalization;

namespace AppApi.Controllers
{
    /// <summary>
    /// Unauthenticated requests are rejected before any action runs, so User.Identity.GetUserId in
    /// the search helpers always has an identity to read.
    /// </summary>
    [Authorize]
    public class ComDocumentSearchController : ODataController
    {
        /// <summary>
        /// One repository per controller instance. Web API creates a controller for each request,
        /// so the database chosen in Initialize applies only to the current request.
        /// </summary>
        readonly AppUow.Company.CompanyRepository _repository = new AppUow.Company.CompanyRepository();

        /// <summary>
        /// Runs before the action and selects the company database that every later repository
        /// query uses. If the company is missing or offline, the request ends here with a 400
        /// response and no search runs.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            // Called first because RequestContext and Request, both used below, are populated by
            // the base initialization.
            base.Initialize(controllerContext);

            // Convert.ToInt64 returns 0 when the route value is absent, so a missing companyId is
            // looked up as company 0. It throws FormatException for a non-numeric value.
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);

            string dbName = null;
            //get database in master db first
            using (var db = new MasterDbContext())
            {
                // The result is null when no company row has this Id, when the matching row is in
                // the Offline record state, or when its Database column is null. All three cases
                // lead to the same error below.
                dbName = db.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)CompanyRecordStatesEnum.Offline)?.Database;

                if (dbName == null)
                {
                    // The error body carries the fixed code SPECIFIED_COMPANY_IS_NOT_LIVE, and the
                    // client gets 400 instead of an empty result.
                    var resp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(resp);
                }
            }
            // This must run before InitializeTableFunctions and before any query. Every
            // ComDocuments, ComFolders and attribute query in this class reads from the database
            // selected here.
            _repository.SetDatabase(dbName);
            // Registers the table-valued functions on the company context.
            // ComDocumentNameFreeTextSearch.ExecuteFunction in both search helpers depends on this
            // having been done for the context in use.
            AppUow.Helpers.CodeFirstStoredFunc.InitializeTableFunctions(_repository.Context);
        }

        /// <summary>
        /// the Dispose here is called for every get request
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles searchType 0. searchBy 0 matches searchString exactly against any attribute's
        /// string value; any other searchBy value runs the name free-text function. An empty
        /// cleaned searchString in either mode returns every live document in the folders the user
        /// can reach from searchLocation.
        /// </summary>
        private IQueryable<ComDocument> SimpleSearch(long searchLocation, int searchBy, string searchString)
        {
            // The user id decides which folders ListOfAccessibleFolders returns and is also passed
            // to the free-text function as ComUserId.
            var userId = User.Identity.GetUserId();
            // The branches below test the cleaned value, not the raw parameter, against the empty
            // string.
            searchString = CompanyRepository.GetCleanValue(searchString);

            //because folder may be null and will not match, we need to write this strange looking code
            IQueryable<ComDocument> comDocument1 = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsLive.AsNoTracking(), y => y.Id, z => z.Id, (y, z) => y);

            // The starting query holds only documents that also appear in the live set; both
            // keyword paths narrow it further.
            if (searchBy == 0)//search by keywords
            {
                // Ids of the folders reachable by the user from searchLocation in the live state.
                // Joining on ComFolderId keeps only documents in those folders, and a document
                // whose ComFolderId is null never matches the inner join.
                var listOfFolders = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userId, ObjectStatesEnum.Live).Select(p => p.Id);
                if (searchString == "")
                {
                    // An empty search string means folder access is the only filter.
                    comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                }
                else
                {
                    // A document with several attributes whose StringValue equals the search
                    // string would appear once per matching attribute. Taking the distinct ids and
                    // joining them back to ComDocuments gives one row per document. The ids
                    // already passed the live and folder joins, so that join-back only re-fetches
                    // the entities.
                    comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                      .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.Equals(searchString)),
                      h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z).Select(p => p.Id).Distinct().Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y);
                }
            }

            else
            {
                // Name search with an empty string falls back to the same live, folder-only filter
                // as the keyword branch.
                if (searchString == "")
                {
                    var listOfFolders = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userId, ObjectStatesEnum.Live).Select(p => p.Id);
                    comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                }
                else
                {
                    // ClassCategoryId 0 and ObjectKind 0 are passed because simple search has no
                    // class or kind selection. The live state, the user and the start folder are
                    // handed to the function instead of being applied as joins here.
                    var param = new ComNameFreeTextSearchParams
                    {
                        SearchString = searchString,
                        ComUserId = userId,
                        ClassCategoryId = 0,
                        ObjectState = (int)ObjectStatesEnum.Live,
                        StartFolderId = searchLocation,
                        ObjectKind = 0
                    };

                    // ToList runs the function at once and holds the returned ids in memory. The
                    // Contains call on the next line is then sent to the database as a list of
                    // constant ids.
                    var temp = _repository.Context.ComDocumentNameFreeTextSearch.ExecuteFunction(param).ToList().Select(p => p.Id);
                    // The result is rebuilt from ComDocuments by id alone, so the live join and
                    // folder join built above are not part of this query.
                    comDocument1 = _repository.ComDocuments.AsNoTracking().Where(q => temp.Contains(q.Id)).Select(z => z);

                }
            }

            // Nothing has been executed yet except the free-text function call. The caller keeps
            // composing this query.
            return comDocument1;
        }


        /// <summary>
        /// Handles advanced search. The result is narrowed step by step: by object state, then by
        /// kind (searchKind), then by a branch chosen first by attributeName being DOCUMENT SIZE
        /// and otherwise by searchOption. Each branch may also filter on document class when
        /// comDocumentClassId is not empty.
        /// </summary>
        private IQueryable<ComDocument> AdvanceSearch(long searchLocation, int searchKind, string comDocumentClassId, string attributeName, string attributeValue,
            string attributeValue2, int objectState, string searchOption)
        {
            var userId = User.Identity.GetUserId();

            // Chooses which folder states count as reachable. Archived gives archived folders;
            // Deleted gives live, archived and deleted folders together; every other value gives
            // live folders.
            ObjectStatesEnum searchLocationObjectState = ObjectStatesEnum.Live;
            if (objectState == (int)ObjectStatesEnum.Archived)
            {
                searchLocationObjectState = ObjectStatesEnum.Archived;
            }
            else if (objectState == (int)ObjectStatesEnum.Deleted)
            {
                // The combined flags mean a deleted document inside a folder that is still live or
                // archived can still be found.
                searchLocationObjectState = (ObjectStatesEnum.Live | ObjectStatesEnum.Archived | ObjectStatesEnum.Deleted);
            }

            // One folder-id query is built here and reused by every branch below, so all branches
            // share the same access and state rules.
            var listOfFolders = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userId, searchLocationObjectState).Select(p => p.Id);

            IQueryable<ComDocument> comDocument1;

            //search in live, archive or delete
            if (objectState == (int)ObjectStatesEnum.Live)
            {
                // Live uses the live set, Archived the archived set, and every other value falls
                // to the deleted set. For example, objectState 7, if it matches neither constant,
                // searches deleted documents while the folder filter above stays on live folders.
                comDocument1 = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsLive.AsNoTracking(), y => y.Id, z => z.Id, (y, z) => y);
            }
            else if (objectState == (int)ObjectStatesEnum.Archived)
            {
                comDocument1 = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsArchived.AsNoTracking(), y => y.Id, z => z.Id, (y, z) => y);
            }
            else
            {
                comDocument1 = _repository.ComDocuments.AsNoTracking().Join(_repository.ComDocumentsDeleted.AsNoTracking(), y => y.Id, z => z.Id, (y, z) => y);
            }

            // objectId records the chosen kind as 1, 2 or 3 so the free-text function can filter
            // by kind through ObjectKind. The joins below do the same filtering for the
            // non-free-text paths.
            int objectId = 0;
            // searchKind 0 keeps simple documents, 1 keeps tasks, and any other value keeps task
            // documents. Each is an inner join on Id with the matching table.
            if (searchKind == 0)
            {
                //which class of object are we searching
                //get documents
                comDocument1 = comDocument1.Join(_repository.Context.ComSimpleDocuments.AsNoTracking(), z => z.Id, a => a.Id, (z, a) => z);
                objectId = 1;
            }
            else if (searchKind == 1)
            {
                comDocument1 = comDocument1.Join(_repository.Context.ComTasks.AsNoTracking(), z => z.Id, a => a.Id, (z, a) => z);
                objectId = 2;
            }
            else
            {
                comDocument1 = comDocument1.Join(_repository.Context.ComTaskDocuments.AsNoTracking(), z => z.Id, a => a.Id, (z, a) => z);
                objectId = 3;
            }


            // This test comes before any searchOption check, so a size search ignores searchOption
            // entirely.
            if (attributeName == "DOCUMENT SIZE")
            {
                //no need to use document class because it is assumed 
                //if the attribute matches, the document class id will automatically match
                if (comDocumentClassId == "") //search among all document class
                {
                    // First runs a query immediately and throws InvalidOperationException when no
                    // attribute has this name. int.Parse throws FormatException for text such as
                    // 12kb.
                    var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                    int intResult = int.Parse(attributeValue);
                    // The comparison is strictly greater than. For attributeValue 1000, a document
                    // whose size attribute holds exactly 1000 is excluded and one holding 1001 is
                    // returned.
                    comDocument1 = comDocument1.Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                      .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                                                                                        p.IntegerValue > intResult), h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y);
                }
                else
                {
                    // Convert.ToInt64 throws FormatException for a non-numeric class id. The empty
                    // string never reaches here because it takes the branch above.
                    long comDocumentClassIdVal = Convert.ToInt64(comDocumentClassId);
                    var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                    int intResult = int.Parse(attributeValue);
                    // The class filter is applied first, then folder access, then the size
                    // attribute rule used in the all-classes branch.
                    comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z }).
                        Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.IntegerValue > intResult),
                        h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y);
                }
            }
            else if (searchOption == "Containing")
            {
                //no need to use document class because it is assumed 
                //if the attribute matches, the document class id will automatically match
                if (comDocumentClassId == "") //search among all document class
                {
                    // Unlike the other options, Containing does not pass the value through
                    // GetCleanValue; it uses it as Get left it. An empty value keeps only the
                    // folder filter.
                    if (attributeValue == "") //if the name is empty. Just do it in the normal way
                    {
                        comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                    }
                    else
                    {
                        // ClassCategoryId 0 is sent when no class is chosen. The raw objectState
                        // and the kind code in objectId let the function filter by state and kind
                        // itself.
                        var param1 = new ComNameFreeTextSearchParams
                        {
                            SearchString = attributeValue,
                            ComUserId = userId,
                            ClassCategoryId = 0,
                            ObjectState = objectState,
                            StartFolderId = searchLocation,
                            ObjectKind = objectId
                        };

                        // As in SimpleSearch, ToList runs the function now, and the id list
                        // becomes constants in the query that follows.
                        var temp = _repository.Context.ComDocumentNameFreeTextSearch.ExecuteFunction(param1).ToList().Select(p => p.Id);
                        // This replaces comDocument1. The state and kind joins built earlier are
                        // not part of the result; state and kind reach the function only through
                        // its parameters.
                        comDocument1 = _repository.ComDocuments.AsNoTracking().Where(q => temp.Contains(q.Id)).Select(z => z);
                    }
                }

                else
                {
                    // The class id is parsed once and used both as a Where filter and as the
                    // function's ClassCategoryId.
                    long comDocumentClassIdVal = Convert.ToInt64(comDocumentClassId);

                    if (attributeValue == "") //if the name is empty. Just do it in the normal way
                    {
                        // With no text, this reduces to the class filter plus folder access.
                        comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                    }
                    else
                    {
                        //we need to perform name free text search                   
                        var param1 = new ComNameFreeTextSearchParams
                        {
                            SearchString = attributeValue,
                            ComUserId = userId,
                            ClassCategoryId = comDocumentClassIdVal,
                            ObjectState = objectState,
                            StartFolderId = searchLocation,
                            ObjectKind = objectId
                        };

                        // The same free-text call as the all-classes case, except that
                        // ClassCategoryId carries the parsed class id instead of 0.
                        var temp = _repository.Context.ComDocumentNameFreeTextSearch.ExecuteFunction(param1).ToList().Select(p => p.Id);
                        // Like the all-classes case, this rebuilds the query from ComDocuments by
                        // id alone, discarding the earlier state and kind joins.
                        comDocument1 =  _repository.ComDocuments.AsNoTracking().Where(q => temp.Contains(q.Id)).Select(z => z);

                    }
                }

            }
            else if (searchOption == "ExactlyAs")
            {
                // ExactlyAs compares StringValue with Equals, which the database applies with its
                // own collation.
                if (comDocumentClassId == "") //search among all document class
                {

                    // An empty attributeName matches the value against every attribute. A
                    // non-empty name restricts the match to that single attribute.
                    if (attributeName == "") //if the name is empty. Just do it in the normal way
                    {
                        // The cleaned value decides between the folder-only path and the attribute
                        // match, and the cleaned form is also the value that gets compared.
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {
                            // The distinct-id join-back gives one row per document when several of
                            // its attributes hold the same value.
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.Equals(attributeValue)),
                           h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z).Select(p => p.Id).Distinct().Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y);

                        }
                    }
                    else
                    {
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {
                            // First throws InvalidOperationException when the named attribute does
                            // not exist. The lookup is skipped when the cleaned value is empty.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            // Only rows of this single attribute are joined, with no distinct
                            // step.
                            comDocument1 = comDocument1.Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null
                           && p.StringValue.Equals(attributeValue)),
                           h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y);
                        }

                    }
                }

                else
                {
                    // In the class-specific paths the value is cleaned before attributeName is
                    // checked, so both sub-branches see the cleaned value.
                    long comDocumentClassIdVal = Convert.ToInt64(comDocumentClassId);
                    attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                    if (attributeName == "") //if the name is empty. Just do it in the normal way
                    {
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            // No text: the class filter plus folder access only.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);

                        }

                        else
                        {
                            // Any attribute with an equal value counts. The distinct join-back
                            // removes duplicates caused by several matching attributes.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.Equals(attributeValue)),
                           h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y).Select(p => p.Id).Distinct().Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y);
                        }
                    }
                    else
                    {
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {
                            // The attribute lookup happens only when there is text to match, so an
                            // unknown name with an empty value does not throw.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            // The class filter first, then folder access, then the named
                            // attribute's exact value.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null
                           && p.StringValue.Equals(attributeValue)),
                           h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y);
                        }

                    }
                }


            }
            else if (searchOption == "StartWith")
            {
                // StartWith mirrors ExactlyAs but uses StartsWith, which Entity Framework sends as
                // a LIKE prefix match. For example, the value inv matches inv-001 and invoice.
                if (comDocumentClassId == "") //search among all document class
                {
                    // Cleaning happens before the emptiness checks, so a value that cleans to
                    // empty takes the folder-only path.
                    attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                    if (attributeName == "") //if the name is empty. Just do it in the normal way
                    {
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            // No prefix: folder access is the only filter.
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);

                        }

                        else
                        {
                            // The prefix is matched on any attribute, and the distinct join-back
                            // gives one row per document.
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                          .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.StartsWith(attributeValue)),
                          h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z).Select(p => p.Id).Distinct().Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y);

                        }
                    }
                    else
                    {
                        // A named attribute with no prefix gives the same folder-only result as
                        // the unnamed case.
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {
                            // First throws InvalidOperationException when no attribute has this
                            // name.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            // Only the named attribute's rows are tested for the prefix.
                            comDocument1 = comDocument1.Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null
                           && p.StringValue.StartsWith(attributeValue)),
                           h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y);
                        }

                    }

                }

                else
                {
                    // The value is cleaned before the class id is parsed. A bad class id still
                    // throws FormatException, whatever the value is.
                    attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                    long comDocumentClassIdVal = Convert.ToInt64(comDocumentClassId);
                    if (attributeName == "") //if the name is empty. Just do it in the normal way
                    {
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            // No prefix: the class filter plus folder access.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);

                        }

                        else
                        {
                            // The class filter, then folder access, then a prefix match on any
                            // attribute, with duplicates removed by the distinct join-back.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.StartsWith(attributeValue)),
                           h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y).Select(p => p.Id).Distinct().Join(_repository.ComDocuments.AsNoTracking(), x => x, y => y.Id, (x, y) => y);

                        }
                    }
                    else
                    {
                        // Repeats the cleaning already done at the top of this class-specific
                        // branch, on the value it produced.
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        if (attributeValue == "") //if the name is empty. Just do it in the normal way
                        {
                            // With nothing left after cleaning, only the class and folder filters
                            // apply.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {
                            // The attribute is looked up only when a prefix remains.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            // The class filter, then folder access, then a prefix match on the
                            // named attribute only.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, y => y.ComFolderId, z => z, (y, z) => new { y, z })
                           .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null
                           && p.StringValue.StartsWith(attributeValue)),
                           h => h.y.Id, x => x.ComDocumentId, (h, x) => h.y);
                        }

                    }
                }

            }




            else //we don't have to worry about name free text here
            {
                // Any other searchOption value, including an empty one, lands here and matches by
                // the attribute's data type. attributeName must then name an existing attribute,
                // because First throws otherwise.
                if (comDocumentClassId == "") //search among all document class
                {
                    // The attribute row supplies both its Id for the join and ComAtomicDataTypeId,
                    // which selects the typed comparison below.
                    var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);

                    //is this is boolean
                    if (comAttribute.ComAtomicDataTypeId == 2) //if this is a boolean
                    {
                        // Trim is checked first, so a blank value searches for false without
                        // calling Convert.ToBoolean. Convert.ToBoolean accepts true or false in
                        // any letter case and throws FormatException for anything else, such as
                        // yes.
                        if (attributeValue.Trim() == "" || Convert.ToBoolean(attributeValue) == false) //we can only search for Yes
                        {
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                            p.BooleanValue == false), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);

                        }
                        else
                        {
                            // Only the text true, in any letter case, reaches this path.
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                             .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                             p.BooleanValue == true), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);
                        }
                    }
                    //is this an integer
                    else if (comAttribute.ComAtomicDataTypeId == 3) //if integer
                    {
                        int intResult;
                        // A value that is not an integer does not fail the request. For example,
                        // 12a ends up with only the folder filter, so every reachable document of
                        // the chosen state and kind is returned.
                        if (!(int.TryParse(attributeValue, out intResult))) //if the attribute1 is not integer
                        {
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {

                            // Integer attributes match on exact equality, unlike the greater-than
                            // rule used for DOCUMENT SIZE.
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                            p.IntegerValue == intResult), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);

                        }
                    }

                    //is this is date
                    else if (comAttribute.ComAtomicDataTypeId == 1) //if date
                    {

                        // Both bounds must use the sortable pattern yyyy-MM-ddTHH:mm:ss, or
                        // ParseExact throws FormatException. Each bound is read as server-local
                        // time and converted to UTC before it is compared.
                        var attribteValueDateTimeFrom = DateTime.ParseExact(attributeValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        attribteValueDateTimeFrom = attribteValueDateTimeFrom.ToUniversalTime();
                        var attribteValueDateTimeTo = DateTime.ParseExact(attributeValue2, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        attribteValueDateTimeTo = attribteValueDateTimeTo.ToUniversalTime();

                        // Three built-in date names, compared case-insensitively, are tested
                        // against columns on the document itself. Any other date attribute is
                        // tested against DateTimeValue in the attribute rows. Both ends of the
                        // range are inclusive.
                        if (comAttribute.Name.Equals("DOCUMENT UPLOAD DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // Documents are filtered by upload time before the folder join; the
                            // result is the same as filtering after it.
                            comDocument1 = comDocument1.Where(p => p.UploadedDatetime >= attribteValueDateTimeFrom && p.UploadedDatetime <= attribteValueDateTimeTo)
                            .Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }

                        else if (comAttribute.Name.Equals("DOCUMENT CREATION DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // The same inclusive range applied to the creation column.
                            comDocument1 = comDocument1.Where(p => p.CreatedDatetime >= attribteValueDateTimeFrom && p.CreatedDatetime <= attribteValueDateTimeTo)
                            .Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }

                        else if (comAttribute.Name.Equals("DOCUMENT MODIFICATION DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // The same inclusive range applied to the modification column.
                            comDocument1 = comDocument1.Where(p => p.ModificationDateTime >= attribteValueDateTimeFrom && p.ModificationDateTime <= attribteValueDateTimeTo)
                            .Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }


                        else //if attributename not equal to DOCUMENT UPLAOD TIME
                        {
                            // Attribute rows of this attribute whose DateTimeValue lies within the
                            // inclusive UTC range.
                            comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.DateTimeValue >= attribteValueDateTimeFrom
                              && p.DateTimeValue <= attribteValueDateTimeTo), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);
                        }



                    }
                    else
                    {
                        // For data types other than 1, 2 and 3, the value is not compared at all;
                        // only folder access filters.
                        comDocument1 = comDocument1.Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                    }
                }

                else //for perfomance, searching when document class id is stated
                {
                    // The class-specific version of the typed search. Every path adds the
                    // ComDocumentClassId filter before the folder join.
                    long comDocumentClassIdVal = Convert.ToInt64(comDocumentClassId);
                    // First throws InvalidOperationException when attributeName matches no
                    // attribute, even if the value is empty.
                    var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);

                    //is this is boolean
                    if (comAttribute.ComAtomicDataTypeId == 2) //if this is a boolean
                    {
                        // A blank value, or any letter-case form of false, searches for false.
                        // Other unparsable text throws FormatException.
                        if (attributeValue.Trim() == "" || Convert.ToBoolean(attributeValue) == false) //we can only search for Yes
                        {
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                            p.BooleanValue == false), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);

                        }
                        else
                        {
                            // The class filter plus the attribute's true rows.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                             p.BooleanValue == true), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);
                        }
                    }
                    //is this an integer
                    else if (comAttribute.ComAtomicDataTypeId == 3) //if integer
                    {
                        // The integer parse decides between an exact integer match and the
                        // class-and-folder-only fallback.
                        int intResult;
                        if (!(int.TryParse(attributeValue, out intResult))) //if the attribute1 is not integer
                        {
                            // A non-integer value drops the attribute condition and keeps the
                            // class and folder filters.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }
                        else
                        {

                            // An exact integer match on the named attribute within the chosen
                            // class.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id &&
                            p.IntegerValue == intResult), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);

                        }
                    }


                    //is this is date
                    else if (comAttribute.ComAtomicDataTypeId == 1) //if date
                    {
                             // The same sortable-pattern parsing and local-to-UTC conversion as in
                             // the all-classes branch; either malformed bound throws.
                             var attribteValueDateTimeFrom = DateTime.ParseExact(attributeValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        attribteValueDateTimeFrom = attribteValueDateTimeFrom.ToUniversalTime();
                        var attribteValueDateTimeTo = DateTime.ParseExact(attributeValue2, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        attribteValueDateTimeTo = attribteValueDateTimeTo.ToUniversalTime();

                        // The class test and the date range are combined in one Where before the
                        // folder join.
                        if (comAttribute.Name.Equals("DOCUMENT UPLOAD DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal &&
                            (p.UploadedDatetime >= attribteValueDateTimeFrom && p.UploadedDatetime <= attribteValueDateTimeTo)).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }

                       

                        else if (comAttribute.Name.Equals("DOCUMENT CREATION DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // The inclusive range applied to the creation column, within the
                            // chosen class.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal &&
                            (p.CreatedDatetime >= attribteValueDateTimeFrom && p.CreatedDatetime <= attribteValueDateTimeTo)).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }

                        else if (comAttribute.Name.Equals("DOCUMENT MODIFICATION DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // The inclusive range applied to the modification column, within the
                            // chosen class.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal &&
                            (p.ModificationDateTime >= attribteValueDateTimeFrom && p.ModificationDateTime <= attribteValueDateTimeTo)).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                        }


                        else
                        {
                            // Other date attributes are matched through their attribute rows,
                            // within the chosen class.
                            comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => new { z, a })
                            .Join(_repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.DateTimeValue >= attribteValueDateTimeFrom
                             && p.DateTimeValue <= attribteValueDateTimeTo), h => h.z.Id, x => x.ComDocumentId, (h, x) => h.z);
                        }

                    }
                    else
                    {
                        // Untyped attributes filter by class and folder access only.
                        comDocument1 = comDocument1.Where(p => p.ComDocumentClassId == comDocumentClassIdVal).Join(listOfFolders, z => z.ComFolderId, a => a, (z, a) => z);
                    }
                }

            }

            // The returned query is still composable. Only the attribute lookups and the free-text
            // function have run so far.
            return comDocument1;
        }


        /// <summary>
        /// EnableQuery applies the client's query options, such as filtering, ordering and paging,
        /// to the returned IQueryable before it is executed.
        /// </summary>
        [EnableQuery]
        public IQueryable<PseudoComDocument2> Get([FromODataUri] long searchLocation, [FromODataUri] int searchKind, [FromODataUri] string comDocumentClassId, [FromODataUri] string attributeName,
                                                         [FromODataUri] string attributeValue, [FromODataUri] string attributeValue2, int objectState, string searchOption,
                                                                  int searchType, int searchByKeywordOrName, ODataQueryOptions<PseudoComDocument2> options)
        {
            // ReadUncommitted is requested for the scope created below.
            var transactionOption = new TransactionOptions();

            transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;

            //to make this work without transaction error

            var transaction = new TransactionScope(TransactionScopeOption.Suppress, transactionOption);

            // Suppress means the code inside does not enlist in any ambient transaction.
            using (transaction)
            {
                // Each string parameter is unescaped once more. For example, a%20b becomes a b.
                attributeName = Uri.UnescapeDataString(attributeName);
                attributeValue = Uri.UnescapeDataString(attributeValue);
                // Removes surrounding quote characters. For example, "abc" with its quotes becomes
                // abc; quotes inside the value are kept.
                attributeValue = attributeValue.Trim('"');
                attributeValue2 = Uri.UnescapeDataString(attributeValue2);

                IQueryable<ComDocument> comDocument;
                // searchType 0 uses only searchLocation, searchByKeywordOrName and attributeValue.
                // The other search parameters matter only for advanced search.
                if (searchType == 0) //if it is simple search
                {
                    comDocument = SimpleSearch(searchLocation, searchByKeywordOrName, attributeValue);
                }
                else //this is advance search
                {
                    // Advanced search receives the unescaped attributeName, attributeValue and
                    // attributeValue2. comDocumentClassId is passed unchanged.
                    comDocument = AdvanceSearch(searchLocation, searchKind, comDocumentClassId, attributeName, attributeValue, attributeValue2, objectState, searchOption);
                }

                //keep result as pesudo ComDocument
                IQueryable<PseudoComDocument2> comDocument2 = comDocument.Select(a => new PseudoComDocument2
                {
                    ParentDocumentId = a.ParentDocumentId,
                    Id = a.Id,
                    Name = a.Name,
                    ComExtensionId = a.ComDocumentExtensionId,
                    ObjectState = a.ObjectState,
                    FolderId = a.ComFolderId,
                    FolderPath = a.ComFolder.NamePath,
                    ComDocumentClassId = a.ComDocumentClassId,
                    UploadDateTime = a.UploadedDatetime.Value,
                    HasAttachments = a.HasAttachments,
                    DocumentSize = a.DocumentSize.Value,
                    HasNotes = a.HasNotes,
                    UploadedBy = a.UploadedBy,
                    LockType = a.LockType,
                    HasReminders = a.ComReminders.Any(q => q.ComDocumentId == a.Id && q.IsDismissed == false)
                });

                // The projection is part of the same query. FolderPath comes from the related
                // folder's NamePath, and HasReminders is true when at least one reminder for the
                // document has not been dismissed.
                return comDocument2;
            }

        }


    }
}
