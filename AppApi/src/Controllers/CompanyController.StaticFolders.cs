/*
 * Exposes four Web API actions over the company document store, each reading the signed-in user
 * through ASP.NET Identity and turning any exception into an HTTP error through
 * ThrowHttpResponseException. The recent and locked document actions both end in the same
 * projection of ComDocuments into PseudoComDocument2, which includes a checkout location read from
 * a named document attribute and a flag for undismissed reminders. The bookmark action returns the
 * favourites stored for one folder. UpdateDocumentClass first confirms in the master database that
 * the company behind the current connection is live, then changes a document's class inside a
 * database transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using static MoreLinq.Extensions.DistinctByExtension;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Breeze.WebApi2;
using AppApi.Helpers;
using AppModel;
using AppModel.Company;
using AppUow.Helpers;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;
using AppApi.Providers;
using AppUow.Company;
using AppUow.Master;
using AppModel.Master;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// recently used documents of the current user, taken from the audit entries
        /// </summary>
        /// <returns>comDocuments</returns>
        [HttpGet]
        public IQueryable<PseudoComDocument2> GetComRecentDocuments()
        {
            try
            {
                var userSid = User.Identity.GetUserId();
                // Seeds the list with the single newest audit entry that has a document, whatever
                // its activity type, so that document always comes first after the de-duplication
                // below.
                var documents = _repository.Context.ComAuditEntries.AsNoTracking()
                    .Where(t => t.AuditObjectDocumentId != null && t.ActorSid == userSid)
                    .Select(t => new { t.AuditObjectDocumentId, t.AuditDateTime })
                    .OrderByDescending(q => q.AuditDateTime)
                    .Take(1)
                    .ToList();
                // Pages through the user's audit entries newest first, 100 at a time, until 20
                // distinct documents are collected or the entries run out; x is the number of rows
                // already skipped.
                for (int x = 0, Size = 100; true; x += Size)
                {
                    // Only the listed activity type ids count as uses of a document in this paging
                    // query, unlike the seed query above.
                    var entries = _repository.Context.ComAuditEntries.AsNoTracking()
                    .Where(t => t.AuditObjectDocumentId != null && t.ActorSid == userSid
                        && (t.ComActivityTypeId == 33 || t.ComActivityTypeId == 29 || t.ComActivityTypeId == 30
                            || t.ComActivityTypeId == 34 || t.ComActivityTypeId == 39 || t.ComActivityTypeId == 64
                            || t.ComActivityTypeId == 65 || t.ComActivityTypeId == 66 || t.ComActivityTypeId == 63))
                    .Select(t => new { t.AuditObjectDocumentId, t.AuditDateTime })
                    .OrderByDescending(q => q.AuditDateTime)
                    .Skip(x)
                    .Take(Size)
                    .ToList();

                    // A user with no matching entries leaves documents holding at most the seed
                    // entry, so the result has zero or one document.
                    if (entries.Count == 0)
                        break;

                    // DistinctBy keeps the first, and so newest, entry for each document, so each
                    // document keeps its latest use time.
                    var auditDocumentFilterr_note = entries.DistinctBy(p => p.AuditObjectDocumentId).Take(20);
                    documents.AddRange(auditDocumentFilterr_note);
                    // Re-applying DistinctBy after the append drops documents already collected
                    // from earlier pages. For example, seed A plus a page yielding A, B and C
                    // gives A, B, C: three entries, so paging continues.
                    documents = documents.DistinctBy(o => o.AuditObjectDocumentId).Take(20)
                        .Select(p => new { p.AuditObjectDocumentId, p.AuditDateTime }).ToList();
                    // Stops as soon as the cap is hit; a page that adds only duplicates leaves the
                    // count unchanged and the loop reads the next page.
                    if (documents.Count == 20)
                        break;
                }

                var documentIds = documents.Select(q => q.AuditObjectDocumentId).ToList();
                // documentIds only filters here and no ordering is applied, so the rows are not
                // returned in recency order.
                var comref = _repository.Context.ComDocuments
                    .Where(p => documentIds.Contains(p.Id));

                // First throws when no attribute has this name, and the catch below turns that
                // into an HTTP error.
                var attributeCheckoutLocation = _repository.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT CHECKOUT LOCATION");
                // The projection stays an IQueryable, so it is translated and run when the caller
                // enumerates it, after this method has returned.
                var comDocuments = comref.Select(comDocument => new PseudoComDocument2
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
                    CheckoutLocation = comDocument.ComDocumentAttributes.FirstOrDefault(p => p.ComAttributeId == attributeCheckoutLocation.Id).StringValue,
                    HasReminders = comDocument.ComReminders.Any(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false),
                });

                return comDocuments;
            }
            catch (Exception ex)
            {
                // Every failure in this method, including a missing attribute, reaches the client
                // through the same conversion.
                throw ex.ThrowHttpResponseException();
            }
        }

        /// <summary>
        /// locked documents for current user
        /// </summary>
        /// <returns>comDocuments</returns>
        [HttpGet]
        public IQueryable<PseudoComDocument2> GetComLockedDocuments()
        {
            try
            {
                // The Identity user id selects accessible folders, while the user name is what the
                // locked-by attribute stores and is matched against.
                var userSid = User.Identity.GetUserId();
                var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();
                var userKind = _repository.GetLoggedInUser_UserKind();

                // All three attribute lookups throw if their names are missing, before any branch
                // runs.
                var attributeLockType = _repository.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT LOCK TYPE");
                var attributeLockedBy = _repository.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT LOCKED BY");
                var attributeCheckoutLocation = _repository.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT CHECKOUT LOCATION");

                // Administrators and built-in users see every locked document; any other user kind
                // sees only documents locked by that user.
                if (userKind == UserKindsEnum.CompanyAdministrator || userKind == UserKindsEnum.SystemAdministrator || userKind == UserKindsEnum.BuiltIn)
                {
                    // A document counts as locked when its lock type attribute holds the enum name
                    // of ShortTerm or Checkedout, as produced by ToString.
                    var comDocumentAttributes = _repository.Context.ComDocumentAttributes.Where(p => p.ComAttributeId == attributeLockType.Id && p.StringValue != null && (p.StringValue == RequiredAccessTypesEnum.ShortTerm.ToString() || p.StringValue == RequiredAccessTypesEnum.Checkedout.ToString()));
                    // Joins the matching attribute rows to their documents, keeping only the
                    // document side.
                    var comDocuments = comDocumentAttributes.Join(_repository.ComDocuments, y => y.ComDocumentId, x => x.Id, (y, x) => x);

                    var psComDocuments = comDocuments.Select(comDocument => new PseudoComDocument2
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
                        CheckoutLocation = comDocument.ComDocumentAttributes.FirstOrDefault(p => p.ComAttributeId == attributeCheckoutLocation.Id).StringValue,
                        HasReminders = comDocument.ComReminders.Any(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false),
                    });

                    return psComDocuments;
                }
                else
                {
                    // Folder ids the user can reach among live folders; the joins below drop
                    // documents outside them.
                    var folderIds = _repository.ListOfAccessibleFolders(1, userSid, ObjectStatesEnum.Live, true).Select(p => p.Id);
                    // Selects documents whose locked-by attribute equals the user's name exactly.
                    var documentIds = _repository.ComDocumentAttributes.Where(p => p.ComAttributeId == attributeLockedBy.Id && p.StringValue != null && p.StringValue == userName).Select(q => q.ComDocumentId);
                    var loop = documentIds.ToList();
                    // The first join turns the document ids into documents, and the second keeps
                    // only those whose folder id is in the accessible set.
                    var comDocuments = documentIds.Join(_repository.ComDocuments, y => y, x => x.Id, (y, x) => x).Join(folderIds, h => h.ComFolderId, z => z, (h, z) => h);
                    var psComDocuments = comDocuments.Select(comDocument => new PseudoComDocument2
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
                        CheckoutLocation = comDocument.ComDocumentAttributes.FirstOrDefault(p => p.ComAttributeId == attributeCheckoutLocation.Id).StringValue,
                        HasReminders = comDocument.ComReminders.Any(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false),
                    });

                    return psComDocuments;
                }
            }
            catch (Exception ex)
            {
                throw ex.ThrowHttpResponseException();
            }
        }

        /// <summary>
        /// Bookmark for specific Folder 
        /// </summary>
        /// <param name="comFolderId">comFolder Id</param>
        /// <returns>comFavourites</returns>
        [HttpGet]
        public IQueryable<ComFavourite> GetBookMarkFolder_ByFolderId(long comFolderId)
        {
            try
            {
                // Used only as an existence check: at least one favourite must already point at
                // the folder.
                var folder = _repository.ComFavourites
                    .AsNoTracking()
                    .FirstOrDefault(p => p.ComFolderId == comFolderId);

                // A folder with no favourites raises an error rather than returning an empty
                // result.
                if (folder == null)
                    throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());


                // Returns all favourites for the folder, not only the one found above, as a
                // deferred query.
                var comFavourites =

                    from a in _repository.ComFavourites.AsNoTracking()
                    where a.ComFolderId == comFolderId
                    select a;
                return comFavourites;
            }
            catch (Exception ex)
            {
                throw ex.ThrowHttpResponseException();
            }
        }

        /// <summary>
        /// Update Document Class
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage UpdateDocumentClass(JObject inputValues)
        {
            string userSid = User.Identity.GetUserId();
            var userName = User.Identity.GetUserName();

            try
            {
                // The master context is disposed before the company transaction begins, so the
                // live check is outside that transaction.
                using (var masterRepository = new MasterDbContext())
                {
                    // Matches the company by the database name of the current connection and
                    // requires its record state to be Live.
                    var comAlreadyExit = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);
                    if (comAlreadyExit == null)
                    {
                        throw new Exception("Operation failed because company is not live!");
                    }
                }

                // Commit happens only after the repository update succeeds; leaving the using
                // block without Commit rolls the transaction back.
                using (var transaction = _repository.Context.Database.BeginTransaction())
                {
                    string strDocToken = inputValues["comDocumentId"].Value<string>();
                    // Accepts a comma-separated string and uses only the first id, so "42,43"
                    // gives 42; Select is lazy, so only that first part is parsed.
                    long comDocumentId = strDocToken.Split(',').Select(long.Parse).First();

                    strDocToken = inputValues["comDocumentClassId"].Value<string>();
                    // The class id is read the same way as the document id, first value of a
                    // comma-separated string.
                    long comDocumentClassId = strDocToken.Split(',').Select(long.Parse).First();


                    var iqTblDocument = _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId);


                    // First throws when no document has the id, which the catch converts into an
                    // HTTP error.
                    var comDocument = iqTblDocument.First();
                    // Deleted and Archived documents are rejected with the same not-live error;
                    // any other state is allowed through.
                    if (comDocument.ObjectState == (int)ObjectStatesEnum.Deleted)
                    {
                        //"Deleted Object States, do not allowed to modify."
                        throw new Exception(ExceptionEnums.VeltevikExceptionDocumentIsNotLive.ToString());
                    }
                    else if (comDocument.ObjectState == (int)ObjectStatesEnum.Archived)
                    {
                        //"Deleted Object States, do not allowed to modify."
                        throw new Exception(ExceptionEnums.VeltevikExceptionDocumentIsNotLive.ToString());
                    }

                    // The document was read with AsNoTracking, so the repository receives a
                    // detached entity together with the new class id.
                    _repository.UpdateDocumentClass(comDocument, comDocumentClassId);
                    transaction.Commit();
                }

                // Success returns 204 with no body.
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                // Errors from the live check, parsing, the state checks or the repository update
                // all leave through here, after any uncommitted transaction has been rolled back.
                throw ex.ThrowHttpResponseException();
            }
        }
    }
}
