/*
 * Serves a company's task history, reminders and notes, and applies copy or cut pastes into a
 * folder, each behind a folder-level permission check. Each read finds the owning folder, either
 * directly or through a document, and asks ComFolderQueryHelper.GetAllowedOperations which
 * operations the caller has there. A read answers NotFound both when the record is missing and
 * when ContentView is absent. The paste endpoint needs ContentCreationAndModification on the
 * target folder and parses tab-delimited item lists from the JSON body. It hands each item to the
 * repository's CopyPaste or CutPaste over one SqlConnection inside a new transaction scope.
 */
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using Microsoft.AspNet.Identity;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json.Linq;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        #region Get methods
        /// <summary>
        /// Returns one page of up to 10 history entries for the task whose id is comDocumentId,
        /// newest first, each paired with the actor's user name; skip counts entries, not pages, so
        /// skip = 20 yields the 21st to 30th newest entries.
        /// </summary>
        public IHttpActionResult GetTaskHistoryList(long comDocumentId, int skip)
        {
            try
            {
                var userSid = User.Identity.GetUserId();
                var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                if (comDocument == null)
                {
                    return NotFound();
                }
                var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComFolderId);
                //Test the user's rights
                var setAllowedOperationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
                var flag = setAllowedOperationIds.Contains((long) FolderOperationsEnum.ContentView);
                if (flag == false)
                {
                    // A caller without the right gets the same NotFound as a missing document, so
                    // the response does not show whether the document exists.
                    return NotFound();
                }
                var taskHistory = _repository.ComTaskHistoryEntries.AsNoTracking().Where(p => p.ComTaskId == comDocumentId);
                var usersLkp = _repository.ComUsers;
                // This is an inner join on ActorSid = Sid, so an entry whose actor has no ComUsers
                // row is left out of the page entirely.
                var result = from x in taskHistory
                             join y in usersLkp on x.ActorSid equals y.Sid
                             orderby x.Id descending
                             select new { ComTaskHistory = x, UserName = y.UserName };
                // The descending Id order is set before Skip/Take, which LINQ to Entities needs in
                // order to page; the query is only enumerated when the response is serialized.
                var results =result.Skip(skip).Take(10);
                return Ok(new {results});
            }
            catch (Exception e)
            {
                // An HttpResponseException already carries a response and is rethrown unchanged;
                // any other exception is turned into one by ExceptionHelper.
                if (e is HttpResponseException)
                {
                    throw;
                }
                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

        /// <summary>
        /// Returns the reminder wrapped as { comReminder } once the caller has ContentView on the
        /// folder the reminder belongs to.
        /// </summary>
        public IHttpActionResult GetReminder(long comReminderId)
        {
            try
            {
                var userSid = User.Identity.GetUserId();
                var comReminder = _repository.ComReminders.AsNoTracking().FirstOrDefault(p => p.Id == comReminderId);
                if (comReminder == null)
                {
                    return NotFound();
                }
                long comFolderId;
                // A reminder tied to a document takes its folder from that document; otherwise its
                // own ComFolderId is used, and the cast throws if that is null as well, which the
                // catch converts into an error response.
                if (comReminder.ComDocumentId != null && comReminder.ComDocumentId != null)
                {
                    var comDocument =
                        _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comReminder.ComDocumentId);
                    if (comDocument == null)
                    {
                        return NotFound();
                    }
                    comFolderId = comDocument.ComFolderId;
                }
                else
                {
                    comFolderId = (long)comReminder.ComFolderId;
                }

                var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
                //Test the user's rights
                var setAllowedOperationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
                var flag = setAllowedOperationIds.Contains((long)FolderOperationsEnum.ContentView);
                if (flag == false)
                {
                    return NotFound();
                }
                var result = new { comReminder };
                return Ok(result);
            }
            catch (Exception e)
            {
                if (e is HttpResponseException)
                {
                    throw;
                }
                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

        /// <summary>
        /// Follows the same flow as GetReminder, applied to a note: it takes the folder from the
        /// note's document when one is set, else from the note's own folder, then checks
        /// ContentView.
        /// </summary>
        public IHttpActionResult GetNote(long comNoteId)
        {
            try
            {
                var userSid = User.Identity.GetUserId();
                var comNote = _repository.ComNotes.AsNoTracking().FirstOrDefault(p => p.Id == comNoteId);
                if (comNote == null)
                {
                    return NotFound();
                }
                long comFolderId;
                if (comNote.ComDocumentId != null && comNote.ComDocumentId != null)
                {
                    var comDocument =
                        _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comNote.ComDocumentId);
                    if (comDocument == null)
                    {
                        return NotFound();
                    }
                    comFolderId = comDocument.ComFolderId;
                }
                else
                {
                    comFolderId = (long)comNote.ComFolderId;
                }

                var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
                //Test the user's rights
                var setAllowedOperationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
                var flag = setAllowedOperationIds.Contains((long)FolderOperationsEnum.ContentView);
                if (flag == false)
                {
                    return NotFound();
                }
                // The anonymous wrapper makes the JSON property name comNote.
                var result = new { comNote };
                return Ok(result);
            }
            catch (Exception e)
            {
                if (e is HttpResponseException)
                {
                    throw;
                }
                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

        #endregion Get methods

        #region Post methods

        /// <summary>
        /// Expects a body like { pasteFileOperation: { strFilePath: "..." } } and returns { r:
        /// comFolderId } on success; if there is no strFilePath, or it is empty, nothing is pasted
        /// but the same result is returned.
        /// </summary>
        [HttpPost]
        public IHttpActionResult ProcessPasteOperation(long? comFolderId, JObject inputValues)
        {
            var userSid = User.Identity.GetUserId();
            var userName = User.Identity.GetUserName();

            try
            {
                //Test the user's rights: pasting into the folder needs the paste right that CutPaste asks for
                var setAllowedOperationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, (long)comFolderId, userSid);
                // comFolderId is nullable, so a null value makes the cast throw, and the catch
                // turns that into an error response; a caller without the right gets a plain
                // exception whose message is the enum name, converted the same way.
                if (!setAllowedOperationIds.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                {
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }
                var jto = inputValues.SelectToken("pasteFileOperation");
                // Only a child property named strFilePath is acted on, and the loop skips every
                // other property.
                foreach (var p in jto.Children().ToList())
                {
                    var property = (JProperty) p;
                    if (property.Name != "strFilePath") continue;
                    var stringFilePath = (string) property.Value;
                    var input = "";
                    if (!string.IsNullOrEmpty(stringFilePath))
                    {
                        // The connection string is read before the context's connection is opened,
                        // and a separate SqlConnection built from it carries the paste work.
                        var connStr = _repository.Context.Database.Connection.ConnectionString;
                        if (_repository.Context.Database.Connection.State == ConnectionState.Closed)
                        {
                            // The database initialiser runs first: once open, the connection's string (without its password) looks like another database's.
                            _repository.Context.Database.Initialize(false);
                            _repository.Context.Database.Connection.Open();
                        }
                        input = (string) property.Value;
                        // The value is split on three tabs: details[1] names the operation, and
                        // details[2] lists items split on two tabs, each item being a text part
                        // and a numeric id split on one tab; for example
                        // "a\t\t\tCopy\t\t\tDoc\t5\t\tFolder\t7" gives items ("Doc", 5) and
                        // ("Folder", 7), and each is passed to CopyPaste.
                        var details = input.Split(new[] { "\t\t\t" }, StringSplitOptions.None).ToList();
                        var parameterDetails = details[2].Split(new[] { "\t\t" }, StringSplitOptions.None).ToList();
                        using (var sqlConnection = new SqlConnection(connStr))
                        {
                            sqlConnection.Open();
                            #region Process copy/paste or cut/paste
                            // RequiresNew starts a transaction apart from any ambient one;
                            // Complete is reached only if every item succeeds, so one failing item
                            // leaves the scope uncompleted and disposing it aborts the
                            // transaction.
                            using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew))
                            {
                                foreach (var p2 in parameterDetails)
                                {
                                    var p3 = p2.Split(new[] { "\t" }, StringSplitOptions.None).ToList();
                                    var itemId = Convert.ToInt32(p3[1]);
                                    // The id is converted before the operation is checked, so a
                                    // non-numeric id throws even when the operation name matches
                                    // neither Copy nor Cut; such an operation name pastes nothing.
                                    if (details[1] == FileSystemOperationsEnum.Copy.ToString())
                                    {
                                        _repository.CopyPaste((long)comFolderId, p3[0], itemId,sqlConnection);
                                    }
                                    if (details[1] == FileSystemOperationsEnum.Cut.ToString())
                                    {
                                        _repository.CutPaste((long)comFolderId, p3[0], itemId,sqlConnection);
                                    }
                                }
                                scope.Complete();
                            }
                            #endregion
                        }
                    }
                }
                var result = new {r = (long) comFolderId};
                return Ok(result);
            }
            catch (Exception e)
            {
                //Get inner exception
                while (e.InnerException != null)
                    e = e.InnerException;
                // Unwinding to the innermost exception reports the root cause rather than the
                // wrappers around it.
                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }

        #endregion Post methods
    }
}
