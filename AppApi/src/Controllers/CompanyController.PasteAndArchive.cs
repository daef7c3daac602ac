/*
 * Four POST actions change the state of company documents and folders: restoring deleted documents
 * into a live folder, copy or cut pasting items, archiving a folder and archiving a document with
 * its direct children. Each first checks the master database for a live company record whose
 * database name matches the one this context is connected to, and stops with an exception before
 * touching company data if none is found. The restore, paste and document-archive paths open the
 * context's connection and run their repository calls inside a TransactionScope, so either all of
 * the steps commit together or none do. All four read their arguments from a JObject, return an
 * empty 204 response on success, and pass every failure through ExceptionHelper as an HTTP
 * response exception.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Results;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;

namespace AppApi.Controllers
{
    /// <summary>
    /// 	The controller class that handles all db requests for entity
    /// 	<see cref="AppModel.Company.ComCompanyInfo" /> instances.
    /// </summary>
    public partial class CompanyController : ApiController
    {
        /// <summary>
        ///     Method which restores deleted Com documents/folders (with descendants) to a folder
        /// </summary>
        /// <returns>A "No Content" response; errors are thrown as HTTP response exceptions.</returns>
        [HttpPost]
        public HttpResponseMessage RestoreComDocumentTo(JObject inputValues)
        {
            // The id and user name are captured before the try block and are later written into
            // the task history entries for a reopened workflow task.
            var currentUserId = User.Identity.GetUserId();
            var currentUserName = User.Identity.GetUserName();
            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    // Matches on the database name of the current connection, so the check is tied
                    // to whichever company database this repository points at.
                    var mstCompany = masterDbContext.MstCompanies.FirstOrDefault(
                        p =>
                            p.Database == _repository.Context.Database.Connection.Database &&
                            p.RecordState == (int) CompanyRecordStatesEnum.Live);
                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                // The default option joins an ambient transaction if one exists; context saves and
                // repository calls made inside it enlist and are rolled back on dispose unless
                // Complete is reached.
                using (var ratransaction = new TransactionScope())
                {
                    // Opened in the scope and left open until it ends, so the commit still finds the connection; the
                    // database is marked initialised first, as the opened connection's string no longer names it.
                    _repository.Context.Database.Initialize(false);
                    _repository.Context.Database.Connection.Open();
                    var comDocumentId = inputValues["comDocumentId"].Value<long>();
                    var newComFolderParentId = inputValues["newComFolderParentId"].Value<long>();
                    // Because && binds tighter than ||, this keeps the document itself or any
                    // document whose ParentDocumentId equals the id, and only those also present
                    // in ComDocumentsDeleted. Include loads each row's ComFolder with it.
                    var comDocumentsDeleted =
                        _repository.Context.ComDocumentsDeleted.AsNoTracking().Join(
                            _repository.Context.ComDocuments.AsNoTracking().Where(
                                p => p.Id == comDocumentId || p.ParentDocumentId == comDocumentId && p.ParentDocumentId != null),
                                x => x.Id, y => y.Id, (x, y) => y).Include("ComFolder").ToList();
                    if (comDocumentsDeleted == null)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionDocumentRestorationFailedFileDoesNotExistInDeletedList.ToString());
                    }

                    // The target folder is looked up again for every document and must still
                    // appear in ComFoldersLive; if it does not, the exception leaves the scope
                    // uncompleted, so earlier restores in this loop are rolled back too.
                    foreach (var comDocumentDeleted in comDocumentsDeleted)
                    {
                        var newComFolder = _repository.Context.ComFoldersLive.AsNoTracking().Join(_repository.Context.ComFolders.AsNoTracking().Where(p => p.Id == newComFolderParentId), x => x.Id, y => y.Id,
                            (x, y) => y).FirstOrDefault();
                        if (newComFolder == null)
                        {
                            throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotLive.ToString());
                        }

                        // Each deleted document is passed to the repository together with the live
                        // target folder.
                        _repository.RestoreDocumentTo(comDocumentDeleted, newComFolder);
                        var comDocumentClass =
                            _repository.Context.ComDocumentClasses.FirstOrDefault(
                                q => q.Id == comDocumentDeleted.ComDocumentClassId);

                        // Only documents whose class has ActionOnModification set to Task get the
                        // extra reopening steps below; other documents are not saved in this loop.
                        if (comDocumentClass.ActionOnModification == (int)ActionOnModificationEnum.Task) //it is a workflow document
                        {
                            // These are the children of the requested document id, not of the
                            // document currently being looped over, which are still listed as
                            // deleted. Each one is restored under its own ParentDocumentId.
                            var childDocumentsDeleted =
                                _repository.Context.ComDocumentsDeleted.AsNoTracking().Join(
                                    _repository.Context.ComDocuments.AsNoTracking().Where(
                                        p => p.ParentDocumentId == comDocumentId),
                                    x => x.Id, y => y.Id, (x, y) => y).ToList();

                            foreach (var childDocumentDeleted in childDocumentsDeleted)
                            {
                                _repository.RestoreDocument(childDocumentDeleted, childDocumentDeleted.ParentDocumentId);
                            }

                            // First throws if there is no user named "System" or no notification
                            // of that user for this document; either case aborts and rolls back
                            // the whole restore.
                            var sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                            var sysNotification = _repository.Context.ComNotifications.First(p => p.ComDocumentId == comDocumentId && p.ComUserSid == sysUser.Sid);
                            // Every participant whose status is not Open is set back to Open, and
                            // each gets a ReOpenTaskForParticipant history entry naming that
                            // participant.
                            var comTaskparticipants = _repository.Context.ComTaskParticipants.Where(q => q.ComDocumentId == comDocumentId && q.Status != (short)TaskStatusEnum.Open).ToList();
                            foreach (var comTaskparticipant in comTaskparticipants)
                            {
                                comTaskparticipant.Status = (short)TaskStatusEnum.Open;
                                var comUser = _repository.Context.ComUsers.First(q => q.Sid == comTaskparticipant.ComUserSid);
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.ReOpenTaskForParticipant, currentUserId, currentUserName, comDocumentId, comUser.UserName, null);
                            }
                            // Only reminders already dismissed and tied to the system user's
                            // notification are revived, so reminders from other notifications stay
                            // dismissed.
                            var comReminders = _repository.Context.ComReminders.Where(q => q.ComDocumentId == comDocumentId && q.IsDismissed == true && q.ComNotificationId == sysNotification.Id).ToList();
                            foreach (var comReminder in comReminders)
                            {
                                comReminder.IsDismissed = false;
                            }
                            //make automatically this task open(in case it has been closed)
                            var exitingOpenTask = _repository.Context.ComTasksOpen.FirstOrDefault(q => q.Id == comDocumentId);
                            // Makes sure the task has exactly one path into the open set: a
                            // ComTasksOpen row is added if missing, and any ComTasksClosed row is
                            // removed below.
                            if (exitingOpenTask == null)
                            {
                                var open = new ComTaskOpen {Id = comDocumentId};
                                _repository.Context.ComTasksOpen.Add(open);
                            }
                            var exitingClosedTask = _repository.Context.ComTasksClosed.FirstOrDefault(q => q.Id == comDocumentId);
                            if (exitingClosedTask != null)
                            {
                                _repository.Context.ComTasksClosed.Remove(exitingClosedTask);
                            }
                            // The TASK STATUS attribute stores the status as the enum's name, so
                            // after this line it holds the text "Open".
                            var comTaskAttribute = _repository.ComAttributes.First(q => q.Name == "TASK STATUS");
                            var documentAttributeTaskStatus =
                                _repository.ComDocumentAttributes.First(
                                    p => p.ComAttributeId == comTaskAttribute.Id && p.ComDocumentId == comDocumentId);
                            documentAttributeTaskStatus.StringValue = TaskStatusEnum.Open.ToString();
                            //erase completion date
                            comTaskAttribute = _repository.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK COMPLETION DATE");
                            // The completion date attribute is cleared so the reopened task no
                            // longer shows as finished.
                            var documentAttributeTaskCompletionDate =
                                _repository.Context.ComDocumentAttributes.First(
                                    p => p.ComAttributeId == comTaskAttribute.Id && p.ComDocumentId == comDocumentId);
                            documentAttributeTaskCompletionDate.DateTimeValue = null;
                            var comTask = _repository.ComTasks.First(q => q.Id == comDocumentId);
                            comTask.TaskStatus = (int)TaskStatusEnum.Open;
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.ReopenedTask, currentUserId, currentUserName, comDocumentId, null, null);

                            // Writes the tracked changes of this workflow branch inside the scope;
                            // they commit only when Complete runs after the loop.
                            _repository.Context.SaveChanges();
                        }
                    }
                    // Reached only if every document was handled without an exception; disposing
                    // the scope then commits.
                    ratransaction.Complete();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Method which processed copy and paste operations
        /// </summary>
        /// <returns>A "No Content" response; errors are thrown as HTTP response exceptions.</returns>
        [HttpPost]
        public HttpResponseMessage ProcessPasteOperation(JObject inputValues)
        {
            var currentUserId = User.Identity.GetUserId();
            var currentUserName = User.Identity.GetUserName();
            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    var mstCompany = masterDbContext.MstCompanies.FirstOrDefault(
                        p =>
                            p.Database == _repository.Context.Database.Connection.Database &&
                            p.RecordState == (int) CompanyRecordStatesEnum.Live);
                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                // The same connection string is used below for a separate SqlConnection that the
                // copy and cut calls receive.
                var connectionString = _repository.Context.Database.Connection.ConnectionString;
                var dataString = inputValues["dataString"].Value<string>();
                // The payload splits on three tabs into target folder id, operation name and an
                // item list; items are split on two tabs and each item on one tab. For example
                // "42\t\t\tCopy\t\t\tA\t7\t\tB\t9" gives target 42, operation Copy and items (A,
                // 7) and (B, 9).
                var dataArray = dataString.Split(new[] { "\t\t\t" }, StringSplitOptions.None).ToList();
                var pathsToOperate = dataArray[2].Split(new[] { "\t\t" }, StringSplitOptions.None).ToList();
                // Pasting into the folder needs the paste right that CutPaste asks for.
                if (!ComFolderQueryHelper.GetAllowedOperations(_repository.Context, Convert.ToInt64(dataArray[0]), currentUserId).Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                // This connection is opened before the RequiresNew scope is created, so it is not
                // enlisted in that scope's transaction when it opens.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // The database initialiser runs before the scope, and the connection is opened in the scope and
                    // left open until it ends, so the commit still finds it.
                    _repository.Context.Database.Initialize(false);
                    // RequiresNew starts a transaction independent of any ambient one, so the
                    // context's connection opened inside it enlists in this new transaction only.
                    using (var ratransaction = new TransactionScope(TransactionScopeOption.RequiresNew))
                    {
                        _repository.Context.Database.Connection.Open();
                        // Items are processed in payload order; an exception on any item skips
                        // Complete and rolls back the context's work for the earlier items.
                        foreach (var pathTuple in pathsToOperate)
                        {
                            var parsedPathTuple = pathTuple.Split(new[] { "\t" }, StringSplitOptions.None).ToList();
                            // The folder id is converted with Convert.ToInt32 here, while the
                            // permission check used Convert.ToInt64; a value outside the Int32
                            // range throws OverflowException and a non-numeric one throws
                            // FormatException.
                            var targetFolderId = Convert.ToInt32(dataArray[0]);
                            var itemId = Convert.ToInt32(parsedPathTuple[1]);
                            //copy
                            if (dataArray[1] == FileSystemOperationsEnum.Copy.ToString())
                            {
                                _repository.CopyPaste(targetFolderId, parsedPathTuple[0],
                                    itemId, connection);
                            }

                            //cut
                            if (dataArray[1] == FileSystemOperationsEnum.Cut.ToString())
                            {
                                _repository.CutPaste(targetFolderId, parsedPathTuple[0],
                                    itemId, connection);
                            }
                        }

                        // Marks the scope to commit when it is disposed.
                        ratransaction.Complete();
                    }
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Method which archives a folder.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ArchiveComFolder(JObject inputValues)
        {
            var currentUserId = User.Identity.GetUserId();
            var currentUserName = User.Identity.GetUserName();
            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    var mstCompany = masterDbContext.MstCompanies.FirstOrDefault(
                        p =>
                            p.Database == _repository.Context.Database.Connection.Database &&
                            p.RecordState == (int) CompanyRecordStatesEnum.Live);
                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                // Opening the connection here keeps it open for the repository's work, as the
                // context leaves a caller-opened connection open; this action creates no
                // TransactionScope of its own.
                _repository.Context.Database.Connection.Open();
                var comFolderId = inputValues["comFolderId"].Value<long>();
                _repository.ArchiveFolder(comFolderId);
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                // Failures are logged to a file only when the WriteArchiveLog setting equals
                // "true" without regard to case; a missing setting leaves writeArchiveLog null,
                // which the null check covers.
                object locker = new object();
                lock (locker)
                {
                    var writeArchiveLog = Convert.ToString(ConfigurationManager.AppSettings["WriteArchiveLog"])?.ToLower();
                    if (writeArchiveLog != null && writeArchiveLog == "true")
                    {
                        // Logs go into an archLogs folder under the server working folder, created
                        // on first use.
                        var fileWorkingPath = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                        var archLogsFolder = Path.Combine(fileWorkingPath, "archLogs");
                        if (!Directory.Exists(archLogsFolder))
                        {
                            Directory.CreateDirectory(archLogsFolder);
                        }
                        // The variable now holds a file path named by the current local date as
                        // eight digits, year, month and day, so each day gets its own log file.
                        archLogsFolder = Path.Combine(archLogsFolder, DateTime.Now.ToString("yyyyMMdd") + ".log");
                        // Message and stack trace are appended, so several failures on one day
                        // accumulate in the same file.
                        File.AppendAllText(archLogsFolder, ex.Message + "\n" + ex.StackTrace);
                    }
                }

                // After logging, the original exception is still converted and rethrown for the
                // client.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Method which archives documents and descendants(documents+folders)
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ArchiveComDocuments(JObject inputValues)
        {
            var currentUserId = User.Identity.GetUserId();
            var currentUserName = User.Identity.GetUserName();
            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    var mstCompany = masterDbContext.MstCompanies.FirstOrDefault(
                        p =>
                            p.Database == _repository.Context.Database.Connection.Database &&
                            p.RecordState == (int) CompanyRecordStatesEnum.Live);
                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                // Initialised before the scope: the initialiser's own connection would otherwise be a second one in it,
                // which makes the transaction distributed.
                _repository.Context.Database.Initialize(false);
                _repository.Context.Database.Connection.Open();
                // The value is a string holding one id; Convert.ToInt64 throws if it holds a list
                // or any non-numeric text.
                var comDocumentIdsParam = inputValues["comDocumentIds"].Value<string>(); //it's a string but it contains only 1 id!
                var comDocumentId = Convert.ToInt64(comDocumentIdsParam);

                try
                {
                    // RequiresNew gives this archive its own transaction, separate from any
                    // ambient one.
                    using (var transaction = new TransactionScope(TransactionScopeOption.RequiresNew))
                    {
                        var currentDocument =
                            _repository.Context.ComDocuments.AsNoTracking()
                                .FirstOrDefault(q => q.Id == comDocumentId);

                        var currentDocument_ComDocumentClass =
                            _repository.Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(q => q.Id == currentDocument.ComDocumentClassId);

                        // The lock is read from the DOCUMENT LOCKED BY attribute; First throws if
                        // the document has no such attribute, which aborts the archive.
                        var documentAttributeLockedBy =
                            _repository.ComDocumentAttributes.First(
                                p => p.ComDocumentId == currentDocument.Id && p.ComAttribute.Name == "DOCUMENT LOCKED BY");
                        // A locked document returns the same 204 response as success, and the
                        // scope is disposed without Complete, so nothing is archived.
                        if (!String.IsNullOrEmpty(documentAttributeLockedBy.StringValue))
                        {
                            //the document it is checked out!
                            return new HttpResponseMessage(HttpStatusCode.NoContent);
                        }
                        else
                        {

                            // Selects the live-table rows of the document and its direct children;
                            // the query stays unexecuted and is handed to ArchiveDocuments as is.
                            var comDocuments = _repository.Context.ComDocumentsLive.AsNoTracking().Join(
                                    _repository.Context.ComDocuments.AsNoTracking().Where(
                                        q =>
                                            q.Id == comDocumentId ||
                                            q.ParentDocumentId == comDocumentId && q.ParentDocumentId != null),
                                    x => x.Id, y => y.Id, (x, y) => x);

                            // The archive runs with the caller's id and name inside the scope, so
                            // it commits only with the Complete call below.
                            _repository.ArchiveDocuments(comDocuments, currentUserId, currentUserName);

                            transaction.Complete();
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrowing with throw keeps the original stack trace, and the outer catch
                    // then converts the exception for the client.
                    throw;
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                // Covers failures from the company check, id parsing and the archive, all returned
                // as HTTP response exceptions.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
