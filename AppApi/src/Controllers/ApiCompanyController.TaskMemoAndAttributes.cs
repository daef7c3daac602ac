/*
 * Handles two POST actions on the company API controller: one adds a memo to a task note, creating
 * the note first when none is given, and the other saves a document's name, class, description and
 * editable attribute list. Both actions open a database transaction, check that the current user
 * may create and modify content in the folder holding the document, and make all their changes
 * inside that transaction. On any exception they roll back, take the innermost exception, and
 * answer with a BadRequest whose body is its message and whose reason phrase is its type name. The
 * attribute save also deletes certain existing attribute rows that the client did not send back.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Web;
using Breeze.WebApi2;
using System.Web.Http;
using System.Net.Http;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        /// <summary>
        /// Create a new memo for a given created or existing task note
        /// </summary> 
        /// <returns>IHttpActionResult</returns>
        [HttpPost]
        public IHttpActionResult CreateTaskNoteMemo(long taskId, JObject inputValues)
        {
            // Create a transaction, in case we encounter an issue during processing
            using (var transaction = _repository.Context.Database.BeginTransaction())
            {
                // Any failure below, including a First that finds no row, lands in the catch, so
                // the caller gets BadRequest instead of a partial save.
                try
                {
                    // Retrieve the shared details
                    var details = inputValues.SelectToken("details");

                    // Task note details
                    string taskNoteId = null;
                    // The indexer returns C# null only when the key is absent, so a missing
                    // taskNoteId leaves taskNoteId null and leads to a new note being created.
                    if (details["taskNoteId"] != null)
                    {
                        // A JSON null also yields a null string here, which has the same effect as
                        // leaving the key out.
                        taskNoteId = details["taskNoteId"].Value<string>();
                    }

                    // Memo details
                    var memoText = details["memoText"].Value<string>();

                    // Retrieve the task
                    var task = _repository.Context.ComTasks.First(p => p.Id == taskId);

                    // Make sure the current user has the necessary rights on the task
                    var taskDocument = _repository.Context.ComDocuments.First(p => p.Id == taskId);
                    // The task and its document share the same id, so the rights are checked on
                    // the folder that contains the task's document.
                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, taskDocument.ComFolderId, User.Identity.GetUserId());
                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());

                    // Handle creation of the task note, when specified
                    long taskNoteIdResult;
                    // The parse result is ignored: null, empty or non-numeric input leaves
                    // taskNoteIdResult at 0, while "17" gives 17. For example, "abc" is not blank,
                    // so it reaches the ownership check below with id 0 and fails there.
                    long.TryParse(taskNoteId, out taskNoteIdResult);
                    // Blank or whitespace ids, such as null, "" or "  ", take the creation branch.
                    // Any other text must name a note that already belongs to this task.
                    if (String.IsNullOrWhiteSpace(taskNoteId))
                    {
                        // The note only links to the task's document; the memo below carries the
                        // text.
                        var taskNote = new ComTaskNote { ComDocumentId = taskId };
                        _repository.Context.ComTaskNotes.Add(taskNote);
                        // This save runs before the memo is created so that taskNote.Id is filled
                        // from the database and the memo can refer to it.
                        _repository.Context.SaveChanges();
                        // The new id replaces the 0 left by the failed parse.
                        taskNoteIdResult = taskNote.Id;
                    }
                    else if (!_repository.Context.ComTaskNotes.Any(p => p.Id == taskNoteIdResult && p.ComDocumentId == taskId))
                    {
                        // A note id that exists but belongs to another task gets the same
                        // permission error as a missing one.
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                    // Handle creation of the task note memo, when specified
                    if (!String.IsNullOrWhiteSpace(memoText))
                    {
                        // The author and a UTC timestamp are stamped on the server rather than
                        // taken from the input.
                        var userId = User.Identity.GetUserId();
                        // A blank memoText skips this block, but a note created above is still
                        // committed. For example, calling with no taskNoteId and empty text
                        // creates and returns an empty note.
                        var taskNoteMemo = new ComTaskNoteMemo { ComTaskNoteId = taskNoteIdResult, MemoText = memoText, CreatedByComUserSid = userId, CreatedDateTime = DateTimeOffset.UtcNow };
                        _repository.Context.ComTaskNoteMemos.Add(taskNoteMemo);
                        _repository.Context.SaveChanges();
                    }

                    // Commit happens only after both possible saves, so a failing memo insert also
                    // undoes a note created in the same call.
                    transaction.Commit();
                    // The note id is returned so the client can add further memos to the same
                    // note.
                    return Ok(taskNoteIdResult);
                }
                catch (Exception ex)
                {
                    // Rollback undoes everything saved so far in this call, including a newly
                    // created note.
                    transaction.Rollback();
                    // Walks to the innermost exception, because errors raised during a save
                    // usually wrap the underlying database error.
                    while (ex.InnerException != null)
                        ex = ex.InnerException;
                    // Line breaks are stripped so the reason text arrives as a single line.
                    string reason = ex.Message.Replace("\n", "").Replace("\r", "");
                    var msg = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(reason),
                        ReasonPhrase = ex.GetType().ToString()
                    };
                    // The same error format is used by both actions in this file.
                    return ResponseMessage(msg);
                }
            }
        }

        /// <summary>
        /// Saves the current document information
        /// </summary> 
        /// <returns>IHttpActionResult</returns>
        [HttpPost]
        public IHttpActionResult UpdateDocumentAttributes(long comDocumentId, JObject inputValues)
        {
            // Create a transaction, in case we encounter an issue during processing
            using (var transaction = _repository.Context.Database.BeginTransaction())
            {
                // All entity edits below stay pending until the single SaveChanges near the end,
                // so an exception part way through leaves the database untouched.
                try
                {
                    // Retrieve the document information
                    var documentInformation = inputValues.SelectToken("documentInformation");

                    // Retrieve the document, and attach it to the dbcontext
                    var document = _repository.Context.ComDocuments.First(p => p.Id == comDocumentId);
                    // The document is loaded through the context, so later changes to Name and
                    // ComDocumentClassId are tracked and saved with the rest.
                    _repository.Context.ComDocuments.Attach(document);

                    // The user id is used for the rights check and, together with the user name,
                    // for each audit entry.
                    var userId = User.Identity.GetUserId();
                    var userDisplayName = User.Identity.GetUserName();

                    //parent folder - required to retrieve the namepath
                    var resultParentFolder = from x in _repository.ComFolders.AsNoTracking()
                        join y in _repository.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                        where x.Id == document.ComFolderId
                        select x;
                    // The join with the live folder set means the folder must appear in both sets.
                    // If it does not, the update stops with the folder-does-not-exist error.
                    var parentFolder = resultParentFolder.FirstOrDefault();
                    if (parentFolder == null)
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

                    //determine allowed operations and make sure we have the necessary rights
                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, document.ComFolderId, userId);
                    // Rights are checked on the document's folder as it was before any change in
                    // this request.
                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());

                    // Each child of documentInformation is cast to JProperty, so the token must be
                    // a JSON object. Keys other than the three handled here, such as
                    // documentAttributeList, pass through this loop unused.
                    foreach (var child in documentInformation.Children().ToList())
                    {
                        var jProperty = (JProperty)child;
                        if (jProperty.Name == "documentClassId")
                        {
                            // The new class id is read as long, and nothing changes when it
                            // matches the current one.
                            var value = (long)jProperty.Value;
                            if (document.ComDocumentClassId != value) //if it has been changed...then update the relevant entries
                            {
                                // This assignment happens before the class attribute lookup
                                // further down, so that lookup uses the new class.
                                document.ComDocumentClassId = value;

                                //refresh the document class attribute
                                var attr = _repository.ComAttributes.First(p => p.Name == "DOCUMENT CLASS");
                                // The document must already have a DOCUMENT CLASS attribute row;
                                // First throws otherwise and the whole update is rolled back.
                                var documentAttribute = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentId && p.ComAttributeId == attr.Id);
                                _repository.Context.ComDocumentAttributes.Attach(documentAttribute);

                                // Get the name of the document class 
                                var number = _repository.ComDocumentClasses.First(p => p.Id == value);
                                // The attribute stores the class's name, not its id. For example,
                                // switching to class 5 stores class 5's Name as text.
                                documentAttribute.StringValue = number.Name;

                                //Activity Log
                                CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.UpdatedDocumentAttribute, userId, userDisplayName, null, null, null, null, null,
                                       null, document.ComFolderId, null, null, null, ObjectTypesEnum.Document, attr.Name,
                                     documentAttribute.StringValue, null, document.Id, document.Name, null, null, null, null);
                            }
                        }
                        // Unlike name and class, the description is written and audited whenever
                        // the key is present, even when the value is unchanged.
                        if (jProperty.Name == "documentDescription")
                        {
                            // The attribute row's StringValue is the only place the description is
                            // stored; the document entity itself is not changed.
                            var value = (string)jProperty.Value;

                            //refresh the document description attribute
                            var attr = _repository.ComAttributes.First(p => p.Name == "DOCUMENT DESCRIPTION");
                            var documentAttribute = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentId && p.ComAttributeId == attr.Id);
                            _repository.Context.ComDocumentAttributes.Attach(documentAttribute);

                            documentAttribute.StringValue = value;

                            //Activity Log
                            CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.UpdatedDocumentAttribute, userId, userDisplayName, null, null, null, null, null,
                                    null, document.ComFolderId, null, null, null, ObjectTypesEnum.Document, attr.Name,
                                    documentAttribute.StringValue, null, document.Id, document.Name, null, null, null, null);
                        }
                        // The document's Name and its DOCUMENT NAME attribute are kept in step,
                        // and both change only when the value differs.
                        if (jProperty.Name == "documentName")
                        {
                            var value = (string)jProperty.Value;

                            // Sending the same name again skips both the update and the audit
                            // entry.
                            if (document.Name != value) //if it has been changed...then update the relevant entries
                            {
                                document.Name = value;

                                //refresh the document name attribute
                                var attr = _repository.ComAttributes.First(p => p.Name == "DOCUMENT NAME");
                                var documentAttribute = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentId && p.ComAttributeId == attr.Id);
                                _repository.Context.ComDocumentAttributes.Attach(documentAttribute);

                                // The audit entry below records this new value and the document's
                                // already updated name.
                                documentAttribute.StringValue = value;

                                //Activity Log
                                CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.UpdatedDocumentAttribute, userId, userDisplayName, null, null, null, null, null,
                                        null, document.ComFolderId, null, null, null, ObjectTypesEnum.Document, attr.Name,
                                       documentAttribute.StringValue, null, document.Id, document.Name, null, null, null, null);
                            }
                        }
                    }

                    //Document attributes (the list of attributes being edited)
                    var documentAttributes = documentInformation.SelectToken("documentAttributeList");  //these are controlled by the user/edit screen...the documentinformation contains the rest                    

                    //Empty, non-pinned windmill attributes...must be retained, even though not submitted from the client
                    var nonPinnedAttributes = _repository.ComAttributes.Where(p => p.ComExternalApplicationCd != null).ToList();
                    // This loads all attribute rows of the document, which are then filtered into
                    // the set of rows that may be removed.
                    var currentDocumentAttributes = _repository.ComDocumentAttributes.Where(p => p.ComDocumentId == comDocumentId).ToList();
                    // Despite its name, this list holds the class attributes of the document's
                    // current class, which may have just been changed above.
                    var windmillAttributesThatAreNotPinned = _repository.ComDocumentClassAttributes.Where(p => p.ComDocumentClassId == document.ComDocumentClassId).ToList();
                    // Candidates for deletion: existing rows that either belong to an external
                    // application attribute or are class attributes. Rows the client sends back
                    // are taken out of this list, and whatever is left at the end is deleted.
                    var windmillAttributesCurrentlySetButNotPinned = new List<ComDocumentAttribute>();
                    // For example, with rows A (external), B (class attribute) and C (neither), A
                    // and B become candidates. If only A is resubmitted, B is deleted and C is
                    // left untouched.
                    foreach (var documentAttribute in currentDocumentAttributes)
                    {
                        // The first check covers attributes that have a ComExternalApplicationCd;
                        // the else branch covers attributes defined for the document class.
                        if (nonPinnedAttributes.FirstOrDefault(p => p.Id == documentAttribute.ComAttributeId) != null)  //attribute belongs to an external application
                            windmillAttributesCurrentlySetButNotPinned.Add(documentAttribute);
                        else if (windmillAttributesThatAreNotPinned.FirstOrDefault(p => p.ComAttributeId == documentAttribute.ComAttributeId) != null)
                            windmillAttributesCurrentlySetButNotPinned.Add(documentAttribute);
                    }

                    // Each entry must carry ComDocumentAttributeId and ComAttributeId; a missing
                    // ComAttributeId makes the cast below fail.
                    foreach (var documentAttribute in documentAttributes.Children().ToList())
                    {
                        // The raw JValue.Value is kept as an object so that a JSON null can be
                        // told apart from an id.
                        var documentAttributeId = ((JValue)documentAttribute["ComDocumentAttributeId"]).Value;  //for POST back/save data, this should be null
                        // JSON integers are stored as long, so unboxing with (long) works for
                        // numeric ids.
                        var attributeId = (long)((JValue)documentAttribute["ComAttributeId"]).Value;

                        //A value of NULL for documentattributeid means this is a new attribute...otherwise we can update it accordingly
                        if (documentAttributeId != null) //existing item
                        {
                            //store get the attribute record (pk: attributeid...not docattr since it may not be saved...i.e. dropdown may have std default value!, etc.)
                            var attr = _repository.ComAttributes.First(p => p.Id == attributeId);
                            // Resubmitted candidates are taken out of the deletion list and reused
                            // as the row to update.
                            var documentAttributeTemp = windmillAttributesCurrentlySetButNotPinned.FirstOrDefault(p => p.Id == (long)documentAttributeId);
                            // A row found among the candidates is already loaded, so no further
                            // query is needed.
                            if (documentAttributeTemp != null)
                            {
                                // Removing it here is what keeps a resubmitted attribute from
                                // being deleted later in the loop that removes rows.
                                windmillAttributesCurrentlySetButNotPinned.Remove(documentAttributeTemp);
                            }
                            else
                            {
                                // Other rows are looked up by id and must belong to this document.
                                // A row of another document gives null, and the comparison below
                                // then throws, which rolls back the whole request.
                                var result1 = _repository.Context.ComDocumentAttributes.Where(p => p.Id == (long)documentAttributeId && p.ComDocumentId == comDocumentId);
                                documentAttributeTemp = result1.FirstOrDefault();
                            }
                                
                            // The attribute definition's data type decides which JSON key and
                            // which column are used. Any type other than 0, 1 or 2 goes to the
                            // integer branch.
                            if (attr.ComAtomicDataTypeId == (long) 0) //text
                            {
                                // The request key names come from the enum's ToString, so renaming
                                // those enum members changes the expected JSON.
                                var value = documentAttribute[JsonRequestEnum.StringValue.ToString()].Value<string>();
                                if (documentAttributeTemp.StringValue != value)
                                {
                                    // Rows are touched only when the value differs, so unchanged
                                    // attributes produce no update.
                                    _repository.Context.ComDocumentAttributes.Attach(documentAttributeTemp);
                                    documentAttributeTemp.StringValue = value;
                                }
                            }
                            else if (attr.ComAtomicDataTypeId == (long) 1) //date
                            {
                                // Value<DateTime> throws if the date key is missing or cannot be
                                // read as a date, which fails the whole request.
                                var value = documentAttribute[JsonRequestEnum.DateTimeValue.ToString()].Value<DateTime>();
                                if (documentAttributeTemp.DateTimeValue != value)
                                {
                                    _repository.Context.ComDocumentAttributes.Attach(documentAttributeTemp);
                                    documentAttributeTemp.DateTimeValue = value;
                                }
                            }
                            else if (attr.ComAtomicDataTypeId == (long) 2) //boolean
                            {
                                // The boolean is compared and stored under the same rule as the
                                // other types.
                                var value = documentAttribute[JsonRequestEnum.BooleanValue.ToString()].Value<bool>();
                                if (documentAttributeTemp.BooleanValue != value)
                                {
                                    _repository.Context.ComDocumentAttributes.Attach(documentAttributeTemp);
                                    documentAttributeTemp.BooleanValue = value;
                                }
                            }
                            else //assume integer
                            {
                                // Integer attributes are read as long to match the IntegerValue
                                // column.
                                var value = documentAttribute[JsonRequestEnum.IntegerValue.ToString()].Value<long>();
                                if (documentAttributeTemp.IntegerValue != value)
                                {
                                    _repository.Context.ComDocumentAttributes.Attach(documentAttributeTemp);
                                    documentAttributeTemp.IntegerValue = value;
                                }
                            }
                        }
                        else //new...treating as existing i.e. null since we now want this as the base level default
                        {
                            //we could actually look at the type of attribute..i.e. granular...etc.
                            var newAttribute = new ComDocumentAttribute();

                            //attribute
                            var attr = _repository.ComAttributes.First(p => p.Id == attributeId);
                            // New rows are built from the attribute definition's id and linked to
                            // this document.
                            newAttribute.ComAttributeId = attr.Id;

                            //parent
                            newAttribute.ComDocumentId = document.Id;

                            // The new row is empty, so these comparisons only skip values equal to
                            // the property's default, for example an integer of 0 or a boolean of
                            // false.
                            if (attr.ComAtomicDataTypeId == (long) 0) //text
                            {
                                // A new text attribute takes the submitted string as it is, null
                                // included.
                                var value = documentAttribute[JsonRequestEnum.StringValue.ToString()].Value<string>();
                                if (newAttribute.StringValue != value)
                                {
                                    newAttribute.StringValue = value;
                                }
                            }
                            else if (attr.ComAtomicDataTypeId == (long) 1) //date
                            {
                                // Dates follow the same rule as the other types for new rows.
                                var value = documentAttribute[JsonRequestEnum.DateTimeValue.ToString()].Value<DateTime>();
                                if (newAttribute.DateTimeValue != value)
                                {
                                    newAttribute.DateTimeValue = value;
                                }
                            }
                            else if (attr.ComAtomicDataTypeId == (long) 2) //boolean
                            {
                                // The boolean branch sets the value only when it differs from the
                                // default.
                                var value = documentAttribute[JsonRequestEnum.BooleanValue.ToString()].Value<bool>();
                                if (newAttribute.BooleanValue != value)
                                {
                                    newAttribute.BooleanValue = value;
                                }
                            }
                            else //integer
                            {
                                // Unknown type ids are treated as integers here too, matching the
                                // update branch.
                                var value = documentAttribute[JsonRequestEnum.IntegerValue.ToString()].Value<long>();
                                if (newAttribute.IntegerValue != value)
                                {
                                    newAttribute.IntegerValue = value;
                                }
                            }

                            //commit
                            _repository.Context.ComDocumentAttributes.Add(newAttribute);
                        }
                    }

                    //remove any "windmill file attributes not pinned" that did not get supplied...and hence were empty
                    foreach (var toRemove in windmillAttributesCurrentlySetButNotPinned)
                    {
                        // Marked for deletion here; the rows go away with the SaveChanges below.
                        _repository.Context.ComDocumentAttributes.Remove(toRemove);
                    }

                    // A single save writes the name and class changes, attribute updates, inserts
                    // and deletions together.
                    _repository.Context.SaveChanges();
                    // The transaction is committed only after that save succeeds.
                    transaction.Commit();
                    // The response pairs the saved document with the parent folder's NamePath,
                    // read before any changes were made.
                    var result = new PackageOfItems<Tuple<ComDocument, string>>(new Tuple<ComDocument, string>(document, parentFolder.NamePath));
                    // The package wraps a single tuple.
                    return Ok(result);
                }
                catch (Exception ex)
                {
                    // Rollback discards the pending work of this call, including any audit entries
                    // written through the same database connection inside the transaction.
                    transaction.Rollback();
                    // Walks to the innermost exception, the same as in the memo action.
                    while (ex.InnerException != null)
                        ex = ex.InnerException;
                    // Line breaks are stripped so the reason text stays on one line.
                    string reason = ex.Message.Replace("\n", "").Replace("\r", "");
                    // The permission and folder errors thrown above reach the client as their enum
                    // names in the message text.
                    var msg = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(reason),
                        ReasonPhrase = ex.GetType().ToString()
                    };
                    // The client reads the message from the response body and the exception type
                    // from the reason phrase.
                    return ResponseMessage(msg);
                }
            }
        }
    }
}
