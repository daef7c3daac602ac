/*
 * Provides three POST actions that unarchive a folder, delete a folder, and delete documents along
 * with their child documents. Each action first checks the master database that the current
 * company database is marked live. Work on the company database goes through _repository.Context,
 * and changes are grouped in a database transaction that is committed only after every step
 * succeeds. Task-type documents are closed out before their rows are deleted, which covers their
 * status, participants, reminders and the open and closed task tables. Exceptions are passed to
 * ExceptionHelper.ThrowHttpResponseException and its result is thrown, while success answers 204
 * No Content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Providers;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using Breeze.ContextProvider;
using Breeze.WebApi2;
using Newtonsoft.Json.Linq;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using Microsoft.AspNet.Identity;


namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// Restores an archived folder. The folder must have rows in both ComFolders and
        /// ComFoldersArchived, and the restore itself is delegated to
        /// ComFolderHelper.UnarchiveFolder inside one transaction.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage UnarchiveComFolder(JObject inputValues)
        {
            var loginUserSid = User.Identity.GetUserId();
            var loginUserName = User.Identity.GetUserName();
            try
            {
                #region Prevent Shadow or Live Database Operation

                // The guard looks for a master record whose Database equals this context's
                // connection database and whose RecordState is Live. Any other state, or no
                // matching record, aborts before company data is touched.
                using (var dbMaster = new MasterDbContext())
                {
                    var mstCompany = dbMaster.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                    {
                        throw new Exception("Operation failed because company is not live!");
                    }
                }

                #endregion

                using (var dbContextTransaction = _repository.Context.Database.BeginTransaction())
                {
                    // Expects a body such as {"comFolderId": 42}; a missing key or a non-integer
                    // value throws, and the catch block converts the exception.
                    var comFolderId = inputValues["comFolderId"].Value<Int64>();

                    var comFoldersLive = _repository.Context.ComFolders.AsNoTracking();
                    var comFoldersArchived = _repository.Context.ComFoldersArchived.AsNoTracking();

                    // The inner join keeps the folder only when ComFoldersArchived also has a row
                    // with its Id, so a folder that is not archived gives null and is reported as
                    // NO_RECORD_FOUND.
                    var query = comFoldersLive.Join(comFoldersArchived, x => x.Id, y => y.Id,
                        (x, y) => new { x, y })
                        .Where(h => h.x.Id == comFolderId)
                        .Select(h => h.x); 

                    var comFolderLive = query.FirstOrDefault();

                    if (comFolderLive == null)
                    {
                        throw new Exception("NO_RECORD_FOUND");
                    }

                    // The helper receives the untracked ComFolders entity together with the
                    // caller's id and name, and runs inside the transaction opened above.
                    ComFolderHelper.UnarchiveFolder(_repository.Context, comFolderLive, loginUserSid, loginUserName);

                    // If anything throws before this point, the transaction is never committed,
                    // and disposing it at the end of the using block rolls it back.
                    dbContextTransaction.Commit();
                }

                return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent); //Normal Response
            }
            catch (Exception exp)
            {
                // The exception built by the helper is thrown, so the client gets an HTTP error
                // response instead of the 204.
                throw ExceptionHelper.ThrowHttpResponseException(exp);
            }
        }
        
        /// <summary>
        /// Deletes a folder unless it is a template folder or its FOLDER LINK STATUS attribute is
        /// "Linked". Every skip path, including an unknown or non-live folder, also answers 204, so
        /// a skip looks the same as a deletion.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DeleteComFolder(JObject inputValues)
        {
            var loginUserSid = User.Identity.GetUserId();
            var loginUserName = User.Identity.GetUserName();
            try
            {
                #region Prevent Shadow or Live Database Operation

                using (var dbMaster = new MasterDbContext())
                {
                    var mstCompany = dbMaster.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                    {
                        throw new Exception("Operation failed because company is not live!");
                    }
                }

                #endregion

                var comFolderId = inputValues["comFolderId"].Value<Int64>();

                var comFoldersLive = _repository.Context.ComFoldersLive.AsNoTracking();
                // The Id filter runs before the join, so the join with ComFoldersLive only tests
                // whether this folder is live. If several rows match, ordering by Depth picks the
                // shallowest one.
                var comFolders = _repository.Context.ComFolders.AsNoTracking().Where(p => p.Id==comFolderId);

                var query = comFoldersLive.Join(comFolders, x => x.Id, y => y.Id,
                        (x, y) => new { x, y })
                        .OrderBy(h => h.y.Depth)
                        .Select(h => h.y); 

                var comFolder = query.FirstOrDefault();

                if (comFolder == null)
                {
                    return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
                }

                // First throws when either named lookup row is missing, and that surfaces as an
                // error response. A folder without a link-status attribute just gets null and
                // passes the check below.
                var comAttribute = _repository.ComAttributes.First(p => p.Name == "FOLDER LINK STATUS");
                ComFolderCategory comFolderCategory = _repository.ComFolderCategories.First(p => p.Name == "TEMPLATE FOLDER");
                var comFolderAsttribute = _repository.ComFolderAttributes.FirstOrDefault(q => q.ComAttributeId == comAttribute.Id && q.ComFolderId == comFolder.Id);


                if (comFolder.ComFolderCategoryId == comFolderCategory.Id)
                {
                    return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
                }
                //Link Folder Status 
                if (comFolderAsttribute != null && comFolderAsttribute.StringValue == "Linked")
                {
                    // Only the exact string "Linked" leaves the folder in place.
                    return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
                }

                // The lookups above run outside the transaction; only the deletion runs inside it.
                using (var dbContextTransaction = _repository.Context.Database.BeginTransaction())
                {
                    _repository.DeleteFolder(comFolder);

                    dbContextTransaction.Commit();
                }

                return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent); //Normal Response
            }
            catch (Exception exp)
            {
                throw ExceptionHelper.ThrowHttpResponseException(exp);
            }
        }

        /// <summary>
        /// Deletes each document in a comma-separated list together with its live child documents,
        /// aborting task documents first. All ids share one transaction, and it is committed only
        /// after the last id has been processed.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DeleteComDocuments(JObject inputValues)
        {
            var loginUserSid = User.Identity.GetUserId();
            var loginUserName = User.Identity.GetUserName();

            try
            {
                #region Prevent Shadow or Live Database Operation

                using (var dbMaster = new MasterDbContext())
                {
                    var mstCompany = dbMaster.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                    {
                        throw new Exception("Operation failed because company is not live!");
                    }
                }

                #endregion

                using (var dbContextTransaction = _repository.Context.Database.BeginTransaction())
                {
                var comDocumentIdsAsString = inputValues["comDocumentIds"].Value<string>();
                // For example, "12,15" becomes [12, 15]. An empty entry such as "12,,15" makes
                // long.Parse throw, and the catch converts that exception.
                var comDocumentIds = comDocumentIdsAsString.Split(',').Select(long.Parse).ToList();

                foreach (var comDocumentId in comDocumentIds)
                    {
                        // Both lookups use FirstOrDefault but are dereferenced right away, so an
                        // id with no document or no class ends in an error response.
                        var currentDocument = _repository.Context.ComDocuments.AsNoTracking().FirstOrDefault(q => q.Id == comDocumentId);
                        var comDocumentClass = _repository.Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(q => q.Id == currentDocument.ComDocumentClassId);

                        // Only classes whose ActionOnModification is Task go through the abort
                        // steps; other documents go straight to the deletion loop.
                        if (comDocumentClass.ActionOnModification == (int)ActionOnModificationEnum.Task)
                        {
                            var comAttribute = _repository.Context.ComAttributes.AsNoTracking().FirstOrDefault(q => q.Name == "TASK STATUS");
                            // These attribute rows are read with tracking, so the new StringValue
                            // and DateTimeValue are written by the SaveChanges call at the end of
                            // this block.
                            var comDocumentAttribute = _repository.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id && p.ComDocumentId == currentDocument.Id);
                            comDocumentAttribute.StringValue = Convert.ToString(TaskStatusEnum.Aborted);

                            var sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                            // The System user's notification is needed later to choose which
                            // reminders to dismiss; First throws if the document has none.
                            var comNotification = _repository.Context.ComNotifications.First(p => p.ComDocumentId == currentDocument.Id && p.ComUserSid == sysUser.Sid);

                            comAttribute = _repository.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK COMPLETION DATE");
                            comDocumentAttribute = _repository.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id && p.ComDocumentId == currentDocument.Id);
                            // The completion date is the abort time in UTC, and the history entry
                            // stores that same value as text.
                            comDocumentAttribute.DateTimeValue = DateTimeOffset.UtcNow;
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskCompletionDate, loginUserSid, loginUserName, currentDocument.Id, Convert.ToString(comDocumentAttribute.DateTimeValue), null);

                            var comTask = _repository.ComTasks.First(p => p.Id == comDocumentId);
                            comTask.TaskStatus = (int)TaskStatusEnum.Aborted;
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskStatusChange, loginUserSid, loginUserName, comDocumentId, Convert.ToString(TaskStatusEnum.Aborted), null);

                            // Only participants still Open are aborted. Each history entry is
                            // attributed to the participant's own user, not to the caller.
                            var taskParticipants = _repository.Context.ComTaskParticipants.Where(q => q.ComDocumentId == currentDocument.Id && q.Status == (int)TaskStatusEnum.Open).ToList();
                            foreach (var comTaskparticipant in taskParticipants)
                            {
                                comTaskparticipant.Status = (int)TaskStatusEnum.Aborted;
                                var comUser = _repository.Context.ComUsers.First(q => q.Sid == comTaskparticipant.ComUserSid);
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, comUser.Sid, comUser.UserName, comDocumentId, Convert.ToString(TaskStatusEnum.Aborted), null);
                            }

                            // Dismisses only the undismissed reminders tied to this document and
                            // to the System notification.
                            var comReminders = _repository.Context.ComReminders.Where(q => q.ComDocumentId == currentDocument.Id && q.IsDismissed == false && q.ComNotificationId == comNotification.Id).ToList();
                            foreach (var comReminder in comReminders)
                            {
                                comReminder.IsDismissed = true;
                            }

                            //Move task to closed table
                            var taskClosed = _repository.Context.ComTasksClosed.FirstOrDefault(q => q.Id == currentDocument.Id);
                            // A closed-task row is added only when none exists, and the open-task
                            // row is removed only when present, so an already-closed task is not
                            // duplicated.
                            if (taskClosed == null)
                            {
                                var task = new ComTaskClosed()
                                {
                                    Id = currentDocument.Id
                                };
                                _repository.Context.ComTasksClosed.Add(task);
                            }

                            var associatedTask = _repository.Context.ComTasksOpen.FirstOrDefault(q => q.Id == currentDocument.Id);
                            if (associatedTask!=null)
                            {
                                _repository.Context.ComTasksOpen.Remove(associatedTask);
                            }

                            // Writes the tracked task changes inside the open transaction, so a
                            // later failure in this request leaves them uncommitted.
                            _repository.Context.SaveChanges();

                        }

                        // Because && binds tighter than ||, the filter matches the document itself
                        // or any document whose ParentDocumentId equals it. The join then keeps
                        // only live rows, so deleting 12 with a live child 30 yields 12 and 30.
                        var comDocumentIdList = _repository.Context.ComDocumentsLive.AsNoTracking().Join(_repository.Context.ComDocuments.AsNoTracking().Include("ComFolder")
                            .Where(p => p.Id == comDocumentId || p.ParentDocumentId == comDocumentId && p.ParentDocumentId != null),
                            x => x.Id, y => y.Id, (x, y) => y).ToList();

                        foreach (var comDocument in comDocumentIdList)
                        {
                            // A document without a lock-type attribute gets null here and then
                            // fails on StringValue below.
                            var comAttributeLockType = _repository.Context.ComAttributes.FirstOrDefault(q => q.Name == "DOCUMENT LOCK TYPE");
                            var documentLockTypeAttribute = _repository.Context.ComDocumentAttributes.FirstOrDefault(q => q.ComAttributeId == comAttributeLockType.Id && q.ComDocumentId == comDocument.Id);
                            // A short-term or checked-out lock stops the whole request with
                            // DOCUMENT_ALREADY_LOCKED before this document is deleted.
                            if (documentLockTypeAttribute.StringValue == LockTypesEnum.ShortTerm.ToString()
                                || documentLockTypeAttribute.StringValue == LockTypesEnum.Checkedout.ToString())
                            {
                                var errorResponse = new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)
                                {
                                    Content = new StringContent("DOCUMENT_ALREADY_LOCKED"),
                                    ReasonPhrase = "DOCUMENT_ALREADY_LOCKED",
                                };
                                throw ExceptionHelper.ThrowHttpResponseException("DOCUMENT_ALREADY_LOCKED");
                            }

                            _repository.DeleteDocument(comDocument);
                       

                            var comFolder = _repository.ComFolders.FirstOrDefault(q => q.Id == comDocument.ComFolderId);

                            // The audit value joins the folder's NamePath and IdPath with "?", so
                            // paths A and B give "A?B".
                            CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.DeletedDocument, loginUserSid, loginUserName,
                                auditObjectFolderId: comDocument.ComFolderId, auditObjectDocumentId: comDocument.Id, auditObjectDocumentName: comDocument.Name,
                                value: String.Concat(comFolder.NamePath, "?", comFolder.IdPath));

                        }

                    }

                    // The single commit covers the task changes and deletions for every id in the
                    // list.
                    dbContextTransaction.Commit();
                }

                return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent); //Normal Response
            }
            catch (Exception exp)
            {
                // Any failure, including the lock error thrown above, leaves the transaction
                // uncommitted and is converted by the helper.
                throw ExceptionHelper.ThrowHttpResponseException(exp);
            }
        }


    }
}
