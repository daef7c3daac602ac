/*
 * Serves an authorized OData GET that searches one company's folders and returns them as
 * PseudoComFolder2 rows for the client's query options to shape. Before any action runs,
 * Initialize reads companyId from the route, looks up that company's database in the master
 * database, points the shared _repository at it and registers the table functions on its context.
 * Get decodes the parameters and, by searchType, builds the folder query either through
 * SimpleSearch or through AdvanceSearch. AdvanceSearch starts from the folders the user can reach
 * in the requested state and narrows them by category, folder emptiness, free-text name, string
 * match or typed attribute value. Get then projects the result to PseudoComFolder2.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.Identity;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Helpers;
using System.Transactions;
using System.Data.Entity;

using AppUow.Company;
using AppUow.Master;
using System.Data.SqlTypes;
using System.Collections.Concurrent;
using System.Globalization;
using Breeze.ContextProvider.EF6;

namespace AppApi.Controllers
{
    [Authorize]
    public partial class ComFolderSearchController : ODataController
    {
        /// <summary>
        /// Bound to a company database only in Initialize; the free-text function used in
        /// AdvanceSearch needs the table functions that Initialize registers on this repository's
        /// context.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Runs before the action, so every request gets a repository aimed at the company named in
        /// its route.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            // The base call has to come first, because RequestContext and Request are read below
            // and are only ready after it.
            base.Initialize(controllerContext);

            // when the controller is constructed rebuild the context based
            // on the Route value for companyId
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);

            // Stays null when no matching company row exists or the row has no Database value;
            // both cases end in the same 400 response.
            string companyDb = null;

            // The master context is used only for this lookup and is disposed before the company
            // repository is touched.
            using (var masterDbContext = new MasterDbContext())
            {
                // Find company database
                var serCompany = masterDbContext.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0);
                companyDb = serCompany?.Database;
                if (companyDb == null)
                {
                    // Throwing HttpResponseException from Initialize stops the request before any
                    // action runs and sends the client a 400 with this message.
                    var nullCompanyError = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(nullCompanyError);
                }
            }

            // Set company database to repository
            _repository.SetDatabase(companyDb);

            // Create table function
            CodeFirstStoredFunc.InitializeTableFunctions(_repository.Context);
        }

        /// <summary>
        /// Only forwards to the base controller's Dispose; nothing else is released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds a deferred folder query for the advanced search form. The first matching case
        /// wins: attributeName "EMPTY FOLDER", then searchOption "Containing", "ExactlyAs" or
        /// "StartWith", and otherwise a filter chosen by the named attribute's data type. Every
        /// case except "Containing" with a value narrows the accessible, state-filtered set built
        /// first. A comFolderCategoryId of exactly "" means no category; any other value is parsed
        /// with Convert.ToInt64, so null becomes 0 and non-numeric text throws.
        /// </summary>
        private IQueryable<ComFolder> AdvanceSearch(long searchLocation, string comFolderCategoryId, string attributeName,
            string attributeValue, string attributeValue2, int objectState, string searchOption)
        {
            var userId = User.Identity.GetUserId();
            // Any objectState that is not the Archived or Deleted value falls back to Live for the
            // permission lookup below.
            var objectStateEnum = ObjectStatesEnum.Live;
            if (objectState == (int)ObjectStatesEnum.Archived)
            {
                objectStateEnum = ObjectStatesEnum.Archived;
            }else if (objectState == (int)ObjectStatesEnum.Deleted)
            {
                objectStateEnum = ObjectStatesEnum.Deleted;
            }

            // get all accessible list of folder ids
            //check permission
            IQueryable<long> allFolderIdsResultIQueryable = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, userId,
                objectStateEnum,true).Select(p=>p.Id);

            IQueryable<ComFolder> comFolderIQueryable;
            // The accessible ids are joined back to ComFolders to get whole rows, and then
            // inner-joined to the state-specific set, so a folder survives only if its id also
            // appears there.
            if (objectState == (int)ObjectStatesEnum.Live) //live
            {
                comFolderIQueryable = allFolderIdsResultIQueryable
                    .Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => z)
                    .Join(_repository.ComFoldersLive.AsNoTracking(), cf => cf.Id, y => y.Id, (cf, y) => cf);

            }
            else if (objectState == (int)ObjectStatesEnum.Archived) //Archived
            {
                comFolderIQueryable = allFolderIdsResultIQueryable
                      .Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => z)
                      .Join(_repository.ComFoldersArchived.AsNoTracking(), cf => cf.Id, y => y.Id, (cf, y) => cf);
            }
            else //Deleted
            {
                // Reached for every objectState other than the Live and Archived values, including
                // unknown numbers that were mapped to Live for the permission lookup above.
                comFolderIQueryable = allFolderIdsResultIQueryable
                      .Join(_repository.ComFolders.AsNoTracking(), x => x, z => z.Id, (x, z) => z)
                      .Join(_repository.ComFoldersDeleted.AsNoTracking(), cf => cf.Id, y => y.Id, (cf, y) => cf);
            }

            //Empty folder advance form
            if (attributeName == "EMPTY FOLDER")
            {
                // This test comes before any searchOption check, so "EMPTY FOLDER" ignores
                // searchOption entirely. The match on attributeValue is exact and case-sensitive.
                if (comFolderCategoryId == "")
                {
                    // have not specify category
                    if (attributeValue == "True")
                    {
                        // True = empty folder
                        comFolderIQueryable =
                        from p in comFolderIQueryable
                        where p.SubFolders.Any() == false &&
                              p.ComDocuments.Any() == false
                        select p;
                    }
                    else
                    {
                        // Any value other than exactly "True", such as "true", "False" or "",
                        // selects folders that have at least one subfolder or document.
                        comFolderIQueryable =
                        from p in comFolderIQueryable
                        where p.SubFolders.Any() == true ||
                              p.ComDocuments.Any() == true
                        select p;
                    }
                }
                else
                {
                    // specified categroy must same as cf.ComFolderCategoryId
                    if (attributeValue == "True")
                    {
                        // Parsed inside each branch; a non-numeric category id throws a
                        // FormatException here.
                        long comFolderCategoryIdVal = Convert.ToInt64(comFolderCategoryId);
                        comFolderIQueryable =
                        from p in comFolderIQueryable
                        where p.ComFolderCategoryId == comFolderCategoryIdVal &&
                            (
                                p.SubFolders.Any() == false &&
                                p.ComDocuments.Any() == false
                            )
                        select p;
                    }
                    else
                    {
                        long comFolderCategoryIdVal = Convert.ToInt64(comFolderCategoryId);
                        comFolderIQueryable =
                        from p in comFolderIQueryable
                        where p.ComFolderCategoryId == comFolderCategoryIdVal &&
                            (
                                p.SubFolders.Any() == true ||
                                p.ComDocuments.Any() == true
                            )
                        select p;
                    }
                }

            }
            else if (searchOption == "Containing")
            {
                // Name search through the database free-text function; an empty value with no
                // category leaves the accessible set unfiltered.
                if (comFolderCategoryId == "")
                {
                    // have not specify category
                    if (attributeValue == "")
                    {
                        // empty query string, no filter
                    }
                    else
                    {
                        // quote value
                        string searchString = "\"" + attributeValue + "*\"";

                        // The function receives the raw attributeValue together with the user,
                        // state and start folder, so it applies its own access and location rules.
                        // ClassCategoryId 0 is what this branch passes when no category was given.
                        var comNameFreeTextSearchParams = new ComNameFreeTextSearchParams()
                        {
                            SearchString = attributeValue,
                            ComUserId = userId,
                            ClassCategoryId = 0,
                            ObjectState = objectState,
                            StartFolderId = searchLocation,
                            ObjectKind = 0
                        };

                        // ToList runs the function immediately, while the action is still
                        // executing, and pulls all matching rows into memory.
                        var folderNameFreeTextQueryResult = _repository.Context.ComFolderNameFreeTextSearch.ExecuteFunction(comNameFreeTextSearchParams);
                        var folderNameFreeTextQueryResultList = folderNameFreeTextQueryResult.ToList();

                        // Only the ids are kept; they become a list of constants in the next
                        // query.
                        var tmp = folderNameFreeTextQueryResultList.Select(p => p.Id);

                        // The result is rebuilt from ComFolders alone and replaces the accessible,
                        // state-joined query. From here on, only the function's own parameters
                        // narrow the folders by user, state and start folder.
                        comFolderIQueryable =
                            from q in _repository.ComFolders.AsNoTracking()
                            where tmp.Contains(q.Id)
                            select q;
                    }
                }
                else
                {
                    // specified category
                    long comFolderCategoryIdVal = Convert.ToInt64(comFolderCategoryId);
                    // An empty value with a category returns every accessible folder in that
                    // category, filtered on ComFolderCategoryId.
                    if (attributeValue == "")
                    {
                        // empty query string, return all folders inside specific category
                        comFolderIQueryable =
                        from p in comFolderIQueryable
                        where p.ComFolderCategoryId == comFolderCategoryIdVal
                        select p;
                    }
                    else
                    {
                        var searchString = "\"" + attributeValue + "*\"";

                        // Same call as the no-category case except that ClassCategoryId carries
                        // the parsed id. The query built below does not filter on category again.
                        var comNameFreeTextSearchParams = new ComNameFreeTextSearchParams()
                        {
                            SearchString = attributeValue,
                            ComUserId = userId,
                            ClassCategoryId = comFolderCategoryIdVal,
                            ObjectState = objectState,
                            StartFolderId = searchLocation,
                            ObjectKind = 0
                        };

                        // Runs immediately, like the call in the no-category branch.
                        var folderNameFreeTextQueryResult = _repository.Context.ComFolderNameFreeTextSearch.ExecuteFunction(comNameFreeTextSearchParams);
                        var folderNameFreeTextQueryResultList = folderNameFreeTextQueryResult.ToList();

                        var tmp = folderNameFreeTextQueryResultList.Select(p => p.Id);

                        // This also replaces the accessible, state-joined query with a plain
                        // lookup of the ids the function returned.
                        comFolderIQueryable =
                            from q in _repository.ComFolders.AsNoTracking()
                            where tmp.Contains(q.Id)
                            select q;
                    }
                }
            }
            else if (searchOption == "ExactlyAs")
            {
                // Exact, whole-value match on an attribute's StringValue. Without an attribute
                // name the value may match any attribute of the folder.
                if (comFolderCategoryId == "")
                {
                    // have not specify category
                    if (attributeName == "")
                    {
                        // have not specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        // The empty test is made on the value returned by GetCleanValue, not on
                        // the raw request value.
                        if (attributeValue == "")
                        {
                            // empty query string, no filter
                        }
                        else
                        {
                            // Joining folders to attribute rows returns one row per matching
                            // attribute, so a folder with two attributes both equal to the value
                            // appears twice.
                            comFolderIQueryable =
                             from z in comFolderIQueryable
                             join x in _repository.ComFolderAttributes.AsNoTracking()
                             .Where(p => p.StringValue != null && p.StringValue.Equals(attributeValue))
                               on z.Id equals x.ComFolderId
                             // some folder may contain more than one att with same stringvalue
                             select z;


                            // Deduplicates by Id and joins back to ComFolders for whole rows. For
                            // example, folder 7 matching twice yields the ids 7, 7; Distinct keeps
                            // one 7, and the join returns one row for it.
                            comFolderIQueryable = from p in comFolderIQueryable.Select(p => p.Id).Distinct()
                                                  join y in _repository.ComFolders.AsNoTracking() on p equals y.Id
                                                  select y;


                        }
                    }
                    else
                    {
                        // also specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        if (attributeValue == "")
                        {
                            // empty query string, no filter
                        }
                        else
                        {
                            // Runs at once and throws InvalidOperationException when no attribute
                            // has this name; only its Id is captured in the query below.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            // With the attribute fixed, there is no Distinct step; each folder
                            // appears once for each of its rows of that attribute that match.
                            comFolderIQueryable = from z in comFolderIQueryable
                                                  join x in _repository.ComFolderAttributes.AsNoTracking().Where(
                                                      p => p.ComAttributeId == comAttribute.Id &&
                                                           p.StringValue != null &&
                                                           p.StringValue.Equals(attributeValue))//exact search
                                                      on z.Id equals x.ComFolderId
                                                  select z;
                        }

                    }
                }
                else
                {
                    // specified category must same as cf.ComFolderCategoryId
                    long comFolderCategoryIdVal = Convert.ToInt64(comFolderCategoryId);
                    // The category filter is applied in every sub-case here, including the
                    // empty-value ones.
                    if (attributeName == "")
                    {
                        // have not specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        // With a category and an empty cleaned value, the result is every
                        // accessible folder in the category.
                        if (attributeValue == "")
                        {
                            // have not specify attribute value, then by default return all items inside specific category
                            comFolderIQueryable =
                             from cf in comFolderIQueryable
                             where cf.ComFolderCategoryId == comFolderCategoryIdVal
                             select cf;
                        }
                        else
                        {
                            // The category filter runs before the join, so only folders in the
                            // category are matched against attribute rows.
                            comFolderIQueryable =
                                from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                                join x in _repository.ComFolderAttributes.AsNoTracking()
                                .Where(p => p.StringValue != null && p.StringValue.Equals(attributeValue))
                                  on z.Id equals x.ComFolderId
                                // some folder may contain more than one att with same stringvalue
                                select z;


                            // Same dedupe-and-rejoin as the no-category case, because several
                            // attributes of one folder may hold the value.
                            comFolderIQueryable = from p in comFolderIQueryable.Select(p => p.Id).Distinct()
                                                  join y in _repository.ComFolders.AsNoTracking() on p equals y.Id
                                                  select y;
                        }
                    }
                    else
                    {
                        // also specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        // An attribute name without a value still returns the whole category
                        // rather than an empty result.
                        if (attributeValue == "")
                        {
                            // have not specify attribute value, then by default return all items inside specific category
                            comFolderIQueryable =
                                from cf in comFolderIQueryable
                                where cf.ComFolderCategoryId == comFolderCategoryIdVal
                                select cf;
                        }
                        else
                        {
                           
                            // Throws when no attribute has this name, even though a category and
                            // value were given.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            comFolderIQueryable =
                                from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                                join x in _repository.ComFolderAttributes.AsNoTracking().Where(
                                    p => p.ComAttributeId == comAttribute.Id &&
                                         p.StringValue != null &&
                                         p.StringValue.Equals(attributeValue)
                                    )
                                    on z.Id equals x.ComFolderId
                                select z;
                        }
                
                    }
                }
            }
            else if (searchOption == "StartWith")
            {
                // Same structure as ExactlyAs, but StartsWith becomes a prefix match in the query,
                // so "AB" matches "ABC" and "AB" itself.
                if (comFolderCategoryId == "")
                {
                    // have not specify category
                    if (attributeName == "")
                    {
                        // have not specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        if (attributeValue == "")
                        {
                            // empty query string, no filter
                        }
                        else
                        {
                            // A prefix can match several attributes of the same folder, so
                            // duplicates are removed in the next step.
                            comFolderIQueryable =
                             from z in comFolderIQueryable
                             join x in _repository.ComFolderAttributes.AsNoTracking()
                             .Where(p => p.StringValue != null && p.StringValue.StartsWith(attributeValue))
                               on z.Id equals x.ComFolderId
                             // some folder may contain more than one att with same stringvalue
                             select z;

                            // Keeps one row per folder id, then rejoins ComFolders for the full
                            // entity.
                            comFolderIQueryable = from p in comFolderIQueryable.Select(p => p.Id).Distinct()
                                                  join y in _repository.ComFolders.AsNoTracking() on p equals y.Id
                                                  select y;
                        }
                    }
                    else
                    {
                        // also specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        if (attributeValue == "")
                        {
                            // empty query string, no filter
                        }
                        else
                        {
                            // First throws when no attribute has this name; the lookup happens
                            // before the query is composed.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);


                            // Limited to one attribute id, so there is no dedupe step.
                            comFolderIQueryable = from z in comFolderIQueryable
                                                      join x
                                                          in _repository.ComFolderAttributes.AsNoTracking().Where(p =>
                                                          p.ComAttributeId == comAttribute.Id &&
                                                          p.StringValue != null &&
                                                          p.StringValue.StartsWith(attributeValue))
                                                          on z.Id equals x.ComFolderId
                                                      select z;
                        }
                        
                    }
                }
                else
                {
                    // specified category must same as cf.ComFolderCategoryId
                    long comFolderCategoryIdVal = Convert.ToInt64(comFolderCategoryId);
                    // Every sub-case in this category branch keeps the category filter.
                    if (attributeName == "")
                    {
                        // have not specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        // An empty cleaned value returns the whole category.
                        if (attributeValue == "")
                        {
                            // have not specify attribute value, then by default return all items inside specific category
                            comFolderIQueryable =
                              from cf in comFolderIQueryable
                              where cf.ComFolderCategoryId == comFolderCategoryIdVal
                              select cf;
                        }
                        else
                        {
                            // Prefix match on any attribute of folders in the category, followed
                            // by the same Id dedupe.
                            comFolderIQueryable =
                                // here the .Where is before .Join, to imporve performance
                                from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                                join x in _repository.ComFolderAttributes.AsNoTracking().Where(p => p.StringValue != null && p.StringValue.StartsWith(attributeValue))
                                  on z.Id equals x.ComFolderId
                                // some folder may contain more than one att with same stringvalue
                                select z;


                            // Collapses repeated folder rows produced by the attribute join.
                            comFolderIQueryable = from p in comFolderIQueryable.Select(p => p.Id).Distinct()
                                                  join y in _repository.ComFolders.AsNoTracking() on p equals y.Id
                                                  select y;
                        }
                    }
                    else
                    {
                        // also specify attribute name
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        // A named attribute with an empty value returns the whole category.
                        if (attributeValue == "")
                        {
                            // have not specify attribute value, then by default return all items inside specific category
                            comFolderIQueryable =
                                from cf in comFolderIQueryable
                                where cf.ComFolderCategoryId == comFolderCategoryIdVal
                                select cf;
                        }
                        else
                        {
                            // Throws when the name is unknown; otherwise it filters on that
                            // attribute's prefix within the category.
                            var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
                            comFolderIQueryable =
                                // here the .Where is before .Join, to imporve performance
                                from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                                join x
                                    in _repository.ComFolderAttributes.AsNoTracking().Where(p =>
                                    p.ComAttributeId == comAttribute.Id &&
                                    p.StringValue != null &&
                                    p.StringValue.StartsWith(attributeValue))
                                    on z.Id equals x.ComFolderId
                                select z;
                        }

                    }
                }
            }
            else
            {
                //Advance determine by Attribute data type

                if (comFolderCategoryId == "")
                {
                    // have not specify category
                    var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);

                    // Any searchOption other than the three handled above, including null, lands
                    // here. The attribute named by attributeName is loaded with First, which
                    // throws if the name is unknown, and its ComAtomicDataTypeId picks the filter.
                    // For any data type id other than 1, 2 or 3, no branch runs and the query is
                    // returned unchanged.
                    if (comAttribute.ComAtomicDataTypeId == 2) // Boolean
                    {
                        // Blank input means false. Otherwise Convert.ToBoolean accepts "true" or
                        // "false" in any letter case and throws a FormatException on text such as
                        // "yes". A true input matches only rows whose BooleanValue is true.
                        if (attributeValue.Trim() == "" || !Convert.ToBoolean(attributeValue))
                        {
                            comFolderIQueryable =
                               from z in comFolderIQueryable
                               join x in _repository.ComFolderAttributes.AsNoTracking()
                                    .Where(p => p.ComAttributeId == comAttribute.Id && p.BooleanValue == false)
                                 on z.Id equals x.ComFolderId
                               select z;
                        }
                        else
                        {
                            comFolderIQueryable =
                                 from z in comFolderIQueryable
                                 join x in _repository.ComFolderAttributes.AsNoTracking()
                                      .Where(p => p.ComAttributeId == comAttribute.Id && p.BooleanValue == true)
                                   on z.Id equals x.ComFolderId
                                 select z;
                        }
                    }
                    else if (comAttribute.ComAtomicDataTypeId == 3) // Integer
                    {
                        // advance search to locate Integer attribute does not require Trim
                        int intResult;
                        // A value that does not parse as an Int32, such as "12.5" or "", leaves
                        // the folders unfiltered. "12" matches attribute rows whose IntegerValue
                        // is 12.
                        if (Int32.TryParse(attributeValue, out intResult) == false)
                        {
                            // wrong integer, no filter
                        }
                        else
                        {
                            comFolderIQueryable =
                               from z in comFolderIQueryable
                               join x in _repository.ComFolderAttributes.AsNoTracking()
                                    .Where(p => p.ComAttributeId == comAttribute.Id && p.IntegerValue == intResult)
                                 on z.Id equals x.ComFolderId
                               select z;
                        }
                    }
                    else if (comAttribute.ComAtomicDataTypeId == 1) // DateTime
                    {
                        // advance search to locate DateTime attribute within a range
                        DateTime attribteValueDateTimeFrom = DateTime.ParseExact(attributeValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        // Both bounds must be in the "s" sortable pattern and are read as the
                        // server's local time, then converted to UTC. With the server at UTC+8,
                        // 08:00:00 local becomes 00:00:00 UTC. A bound in any other format throws
                        // a FormatException.
                        attribteValueDateTimeFrom = attribteValueDateTimeFrom.ToUniversalTime();
                        DateTime attribteValueDateTimeTo = DateTime.ParseExact(attributeValue2, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        // attributeValue2 is the upper bound; it is parsed the same way and is
                        // also inclusive.
                        attribteValueDateTimeTo = attribteValueDateTimeTo.ToUniversalTime();

                        // This attribute name, compared without regard to case, is served from the
                        // folder's own CreatedDatetime column rather than from an attribute row.
                        if (comAttribute.Name.Equals("FOLDER CREATION DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // for folder creation date
                            comFolderIQueryable =
                                from p in comFolderIQueryable
                                where p.CreatedDatetime >= attribteValueDateTimeFrom && p.CreatedDatetime <= attribteValueDateTimeTo
                                select p;
                        }
                        else
                        {
                            // for comFolderAttribute date time
                            comFolderIQueryable = from z in comFolderIQueryable
                                                  join x in _repository.ComFolderAttributes.AsNoTracking().Where(p =>
                                                      p.ComAttributeId == comAttribute.Id &&
                                                      p.DateTimeValue >= attribteValueDateTimeFrom &&
                                                      p.DateTimeValue <= attribteValueDateTimeTo)
                                                      on z.Id equals x.ComFolderId
                                                  select z;
                        }

                    }
                }
                else
                {
                    // specified category must same as cf.ComFolderCategoryId
                    var comFolderCategoryIdVal = Convert.ToInt64(comFolderCategoryId);

                    // As in the no-category case, an unknown attribute name throws here, and a
                    // data type id other than 1, 2 or 3 leaves the query unchanged, without the
                    // category filter either.
                    var comAttribute = _repository.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);

                    // Same Boolean rule as the no-category branch, with the category filter
                    // applied before the join.
                    if (comAttribute.ComAtomicDataTypeId == 2) // Boolean
                    {
                        // A blank or false-parsing value matches rows whose BooleanValue is false;
                        // any text that is not a Boolean throws.
                        if (attributeValue.Trim() == "" || !Convert.ToBoolean(attributeValue))
                        {
                            comFolderIQueryable =
                            // here the .Where is before .Join, to imporve performance
                            from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                            join x in _repository.ComFolderAttributes.AsNoTracking()
                             .Where(p => p.ComAttributeId == comAttribute.Id && p.BooleanValue == false)
                              on z.Id equals x.ComFolderId
                            select z;
                        }
                        else
                        {
                            comFolderIQueryable =
                           // here the .Where is before .Join, to imporve performance
                           from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                           join x in _repository.ComFolderAttributes.AsNoTracking()
                                   .Where(
                                       p => p.ComAttributeId == comAttribute.Id && p.BooleanValue == true)
                                 on z.Id equals x.ComFolderId
                           select z;
                        }
                    }
                    else if (comAttribute.ComAtomicDataTypeId == 3) // Integer
                    {
                        // advance search to locate Integer attribute does not require Trim
                        int intResult;
                        // Unlike the no-category branch, an unparsable integer still narrows the
                        // result to the category.
                        if (Int32.TryParse(attributeValue, out intResult) == false)
                        {
                            // wrong integer, return all folders inside specific category
                            comFolderIQueryable =
                              from cf in comFolderIQueryable
                              where cf.ComFolderCategoryId == comFolderCategoryIdVal
                              select cf;
                        }
                        else
                        {
                            // return by right
                            comFolderIQueryable =
                          // here the .Where is before .Join, to imporve performance
                          from z in comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                          join x in _repository.ComFolderAttributes.AsNoTracking()
                                  .Where(p =>
                                      p.ComAttributeId == comAttribute.Id && p.IntegerValue == intResult)
                                on z.Id equals x.ComFolderId
                          select z;
                        }
                    }
                    else if (comAttribute.ComAtomicDataTypeId == 1) // DateTime
                    {
                        // advance search to locate DateTime attribute within a range
                        DateTime attribteValueDateTimeFrom = DateTime.ParseExact(attributeValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        // Same local-to-UTC conversion as the no-category branch; both bounds must
                        // be in the "s" pattern or ParseExact throws.
                        attribteValueDateTimeFrom = attribteValueDateTimeFrom.ToUniversalTime();
                        DateTime attribteValueDateTimeTo = DateTime.ParseExact(attributeValue2, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        // The upper bound comparison below is inclusive, as is the lower one.
                        attribteValueDateTimeTo = attribteValueDateTimeTo.ToUniversalTime();

                        // Folder creation date is compared on CreatedDatetime within the category;
                        // other date attributes use DateTimeValue.
                        if (comAttribute.Name.Equals("FOLDER CREATION DATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // for folder creation date
                            comFolderIQueryable =
                                 from p in comFolderIQueryable
                                 where p.ComFolderCategoryId == comFolderCategoryIdVal
                                 && p.CreatedDatetime >= attribteValueDateTimeFrom && p.CreatedDatetime <= attribteValueDateTimeTo
                                 select p;
                        }
                        else
                        {
                            // for comFolderAttribute date time
                            comFolderIQueryable = from z in 
                                                  comFolderIQueryable.Where(p => p.ComFolderCategoryId == comFolderCategoryIdVal)
                                                  join x in _repository.ComFolderAttributes.AsNoTracking()
                                                      .Where(p =>
                                                          p.ComAttributeId == comAttribute.Id
                                                          && p.DateTimeValue >= attribteValueDateTimeFrom
                                                          && p.DateTimeValue <= attribteValueDateTimeTo)
                                                  on z.Id equals x.ComFolderId
                                                  select z;
                        }
                    }
                }
            }
            

            // Nothing built here has run against the database yet except the First lookups and the
            // free-text function call; the returned query executes when the caller enumerates it.
            return comFolderIQueryable;
        }

        /// <summary>
        /// EnableQuery applies the client's OData query options to the returned IQueryable and
        /// enumerates it after the action returns. searchType 0 selects SimpleSearch with
        /// searchByKeywordOrName; any other value selects AdvanceSearch with the category,
        /// attribute and searchOption parameters.
        /// </summary>
        [EnableQuery]
        public IQueryable<PseudoComFolder2> Get([FromODataUri] long searchLocation,
            [FromODataUri] string comFolderCategoryId,
            [FromODataUri] string attributeName, [FromODataUri] string attributeValue,
            [FromODataUri] string attributeValue2, int objectState,
            string searchOption, int searchType, int searchByKeywordOrName, ODataQueryOptions<PseudoComFolder2> options)
        {
           
            // The scope below suppresses any ambient transaction. It covers only the queries that
            // run inside this block, such as the attribute lookups and the free-text call, and not
            // the later enumeration of the returned query.
            TransactionOptions tso = new TransactionOptions();
            tso.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
            using (new TransactionScope(TransactionScopeOption.Suppress, tso))
            {
                string userId = User.Identity.GetUserId();

                // Uri.UnescapeDataString throws on null, so attributeName, attributeValue and
                // attributeValue2 must all be present. comFolderCategoryId is not unescaped.
                attributeName = Uri.UnescapeDataString(attributeName);
                attributeValue = Uri.UnescapeDataString(attributeValue);
                // Strips surrounding double quotes, so "\"abc\"" becomes abc, after unescaping and
                // before either search sees the value.
                attributeValue = attributeValue.Trim('"');
                attributeValue2 = Uri.UnescapeDataString(attributeValue2);

                IQueryable<ComFolder> comFolderIQueryable;
                // Any searchType other than 0 goes to the advanced search.
                if (searchType == 0)//Simple Search
                {
                    comFolderIQueryable = SimpleSearch(searchLocation, searchByKeywordOrName, attributeValue);
                }
                else
                {
                    comFolderIQueryable = AdvanceSearch(searchLocation, comFolderCategoryId,
                        attributeName, attributeValue, attributeValue2, objectState,
                        searchOption);
                }
    

                // The projection is composed onto the deferred query, so it runs in SQL.
                // HasReminders is true when the folder has at least one reminder that is not
                // dismissed, and CreatedDatetime is exposed as CreationDateTime.
                IQueryable<PseudoComFolder2> resultQueryable = comFolderIQueryable.Select(a =>
               new PseudoComFolder2
               {
                   Id = a.Id,
                   Name = a.Name,
                   HasNotes = a.HasNotes,
                   NamePath = a.NamePath,
                   ComFolderCategoryId = a.ComFolderCategoryId,
                   ComIconId = a.ComIconId,
                   ObjectState = a.ObjectState,
                   CreatedBy = a.CreatedBy,
                   CreationDateTime = a.CreatedDatetime,
                   HasReminders = a.ComReminders.Any(q =>
                       q.ComFolderId == a.Id &&
                       q.IsDismissed == false)
               });

                // Returned unenumerated, so the OData options applied by EnableQuery become part
                // of the same database query.
                return resultQueryable;


            }
        }
    }
}
