/*
 * Four POST actions on the company controller. Each first checks, in the master database, that the
 * company whose database the repository connection points at is live. Each then works inside a
 * TransactionScope with that connection held open, so everything commits only when ts.Complete()
 * is reached. RevokeSupervisior lets the caller drop a supervisor role they gave themselves on a
 * task. RestoreComFolder, RestoreComFolderTo and RestoreComDocument take an item from the deleted
 * set and restore it; for task-class documents, the last one also reopens the task. Every failure
 * is passed to ExceptionHelper.ThrowHttpResponseException, and success returns 204 No Content.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using Microsoft.AspNet.Identity;
using Breeze.ContextProvider;
using Breeze.WebApi2;
using Newtonsoft.Json.Linq;
using AppApi.Helpers;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Company;
using AppUow.Master;
using AppApi.Providers;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {

        /// <summary>
        /// Expects inputValues["comDocumentId"] to name a live document; the same id is used as the
        /// key of the ComTask and of its participants, notifications and attributes.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage RevokeSupervisior(JObject inputValues)
        {
            // The sid finds the caller's participant row, while the user name is written to
            // history and compared with the task's TaskSupervisor text.
            string userSid = User.Identity.GetUserId();
            string yourUserName = User.Identity.GetUserName();

            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    // The company is found by matching the name of the database behind the
                    // repository's connection, and only a row in the Live record state passes; the
                    // master context is disposed before the transaction starts, so this check runs
                    // outside it.
                    MstCompany mstCompany = masterDbContext.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }
                // The database initialiser runs before the scope, and the connection is opened in the scope and
                // left open until it ends, so the commit still finds it.
                _repository.Context.Database.Initialize(false);
                // Any exception thrown before ts.Complete() leaves the scope uncompleted, so both
                // SaveChanges calls below are rolled back together.
                using (TransactionScope ts = new TransactionScope())
                {
                    _repository.Context.Database.Connection.Open();
                    long comDocumentId = inputValues["comDocumentId"].Value<long>();

                    // Read untracked, because the document is only checked and read for its name
                    // and id, never saved here.
                    ComDocument comDocument = _repository.Context.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                    if (comDocument.ObjectState != (int)ObjectStatesEnum.Live)
                        throw new Exception(ExceptionEnums.VeltevikExceptionDocumentIsNotLive.ToString());


                    // First throws if the document has no task row, which aborts the scope before
                    // anything is written.
                    ComTask comTask = _repository.Context.ComTasks.First(p => p.Id == comDocumentId);

                    // This row is tracked, so the flag changes below are written by the first
                    // SaveChanges.
                    ComTaskParticipant comTaskParticipant = _repository.Context.ComTaskParticipants.FirstOrDefault(p => p.ComDocumentId == comDocumentId && p.ComUserSid == userSid);
                    if (comTaskParticipant == null)
                        throw new Exception(ExceptionEnums.VeltevikExceptionParticipantDoesNotExist.ToString());
                    // Only a self-made supervisor may revoke. A participant who is a supervisor
                    // but not self-made gets the permission error, and any other participant gets
                    // the not-a-supervisor error.
                    if (comTaskParticipant.IsSelfMadeSupervisor)
                    {
                        //revoking the guy who has himself made as a supervisor
                        comTaskParticipant.IsSupervisor = false; comTaskParticipant.IsSelfMadeSupervisor = false;
                        //adding it to task history
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.SupervisorshipRevoked, userSid, yourUserName, comDocument.Id, yourUserName);
                    }
                    else
                    {
                        // Both branches throw, so the code after this block runs only for the
                        // self-made case.
                        if (comTaskParticipant.IsSupervisor)
                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        else
                            throw new Exception(ExceptionEnums.VeltevikExceptionParticipantDoesNotExistAsSupervisor.ToString());
                    }

                    // A task's reminders hang off the notification owned by the user named
                    // "System", so that user is looked up first and then that notification for
                    // this document.
                    ComUser sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                    ComNotification comNotification = _repository.Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComUserSid == sysUser.Sid);
                    // Only the caller's own reminder under that notification is looked for; if
                    // there is none, the reminder step is skipped.
                    var comReminder = _repository.Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == comTaskParticipant.ComUserSid);

                    if (comReminder != null)
                    {
                        // The wording follows the participant's current IsSupervisor flag. On this
                        // path that flag was cleared above, so the reminder gets the "awaits your
                        // closure" text. Un-dismissing the reminder makes it show to the user
                        // again.
                        var messageText = comTaskParticipant.IsSupervisor ? @"You are supervisor of the Task """ + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + @""". Ensure its closure." : @"Task """ + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + @""" awaits your closure.";
                        comReminder.IsDismissed = false; comReminder.MemoText = messageText;
                    }

                    // Saves the participant flags and the reminder before the task's supervisor
                    // fields are looked at.
                    _repository.Context.SaveChanges();

                    // TaskSupervisor holds a user name, so it is compared with the caller's name
                    // rather than the sid. When they match, the ComTask field and the "TASK
                    // SUPERVISOR" document attribute are both cleared so they stay in step.
                    if (comTask.TaskSupervisor == yourUserName)
                    {
                        comTask.TaskSupervisor = null;

                        var taskSupervisor = _repository.Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                        // First throws if the document has no supervisor attribute row, and that
                        // rolls back the already saved participant changes too.
                        var comDocumentAttribute = _repository.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentId && p.ComAttributeId == taskSupervisor.Id);
                        comDocumentAttribute.StringValue = null;
                    }

                    // The second save writes the cleared supervisor fields, and Complete then lets
                    // the scope commit when it is disposed.
                    _repository.Context.SaveChanges();
                    ts.Complete();
                }
                // No body is returned; the client only learns that the whole revoke committed.
                return new HttpResponseMessage(HttpStatusCode.NoContent); //success of save call
            }
            catch (Exception ex)
            {
                // Plain string-coded exceptions, lookup failures and database errors all leave
                // through the same helper call, and its result is thrown.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Expects inputValues["comFolderId"]; the folder must currently be in the deleted set.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage RestoreComFolder(JObject inputValues)
        {
            string currentLoginUserSid = User.Identity.GetUserId();
            string yourUserName = User.Identity.GetUserName();

            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    MstCompany mstCompany = masterDbContext.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }
                // The database initialiser runs before the scope, and the connection is opened in the scope and
                // left open until it ends, so the commit still finds it.
                _repository.Context.Database.Initialize(false);
                using (TransactionScope ts = new TransactionScope())
                {
                    _repository.Context.Database.Connection.Open();
                    // The id is read inside the scope, so a missing or malformed value also ends
                    // up in the catch below.
                    long comFolderId = inputValues["comFolderId"].Value<long>();

                    // The join keeps a ComFolders row only when the same id is in
                    // ComFoldersDeleted and returns the full folder. For example, folder 42 that
                    // exists but is not in the deleted set yields no row, and the deleted-list
                    // error follows.
                    IQueryable<ComFolder> qComFolders = _repository.Context.ComFoldersDeleted.AsNoTracking().Join(
                                                                                _repository.Context.ComFolders.AsNoTracking().Where(p => p.Id == comFolderId),
                                                                                x => x.Id, y => y.Id, (x, y) => y);
                    ComFolder comFolder = qComFolders.FirstOrDefault();

                    if (comFolder == null)
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedFolderDoesNotExistInDeletedList.ToString());

                    // The untracked folder is handed to the repository inside the scope; this
                    // method itself calls no SaveChanges.
                    _repository.RestoreFolder(comFolder);

                    // Marks the scope to commit whatever the repository did on the open
                    // connection.
                    ts.Complete();
                }
                return new HttpResponseMessage(HttpStatusCode.NoContent); //success of save call
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Expects inputValues["comFolderId"] for a deleted folder and
        /// inputValues["newComFolderParentId"] for the folder to restore it under.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage RestoreComFolderTo(JObject inputValues)
        {
            string currentLoginUserSid = User.Identity.GetUserId();
            string yourUserName = User.Identity.GetUserName();

            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    MstCompany mstCompany = masterDbContext.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }
                // The database initialiser runs before the scope, and the connection is opened in the scope and
                // left open until it ends, so the commit still finds it.
                _repository.Context.Database.Initialize(false);
                using (TransactionScope ts = new TransactionScope())
                {
                    _repository.Context.Database.Connection.Open();
                    // Both ids are read before any lookup, so a bad value in either fails the call
                    // before the folder checks run.
                    long comFolderId = inputValues["comFolderId"].Value<long>();
                    long newComFolderParentId = inputValues["newComFolderParentId"].Value<long>();

                    IQueryable<ComFolder> qComFolders = _repository.Context.ComFoldersDeleted.AsNoTracking().Join(
                                                                                _repository.Context.ComFolders.AsNoTracking().Where(p => p.Id == comFolderId),
                                                                                x => x.Id, y => y.Id, (x, y) => y);
                    // The same deleted-set join as in RestoreComFolder, checked first, so a folder
                    // that is not deleted is reported before the destination is looked at.
                    ComFolder comFolder = qComFolders.FirstOrDefault();

                    if (comFolder == null)
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedFolderDoesNotExistInDeletedList.ToString());

                    // The destination must appear in ComFoldersLive. A parent that is deleted or
                    // does not exist yields null and the destination error.
                    var qComFolders2 = _repository.Context.ComFoldersLive.AsNoTracking().Join(
                            _repository.Context.ComFolders.AsNoTracking().Where(p => p.Id == newComFolderParentId),
                            x => x.Id, y => y.Id, (x, y) => y);
                    ComFolder newParentComFolder = qComFolders2.FirstOrDefault();

                    if (newParentComFolder == null)
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedDestinationFolderDoesNotExist.ToString());

                    // The folder and its new parent are passed untracked, and the repository does
                    // the restore and re-parenting within this scope.
                    _repository.RestoreFolderTo(comFolder, newParentComFolder);

                    ts.Complete();
                }
                return new HttpResponseMessage(HttpStatusCode.NoContent); //success of save call
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Expects inputValues["comDocumentId"] for a document in the deleted set; for task-class
        /// documents it also restores the deleted children and reopens the task.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage RestoreComDocument(JObject inputValues)
        {
            string currentLoginUserSid = User.Identity.GetUserId();
            string yourUserName = User.Identity.GetUserName();

            try
            {
                using (var masterDbContext = new MasterDbContext())
                {
                    MstCompany mstCompany = masterDbContext.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (mstCompany == null)
                        throw new Exception("Operation failed because company is not live!");
                }
                // In this action the initialiser call sits inside the scope, just before the
                // connection is opened.
                using (TransactionScope ts = new TransactionScope())
                {
                    // Opened in the scope and left open until it ends, so the commit still finds the connection; the
                    // database is marked initialised first, as the opened connection's string no longer names it.
                    _repository.Context.Database.Initialize(false);
                    _repository.Context.Database.Connection.Open();
                    long comDocumentId = inputValues["comDocumentId"].Value<long>();

                    // Same pattern as the folder joins: only a document whose id is in
                    // ComDocumentsDeleted comes back. ComFolder is loaded with it by the Include.
                    var qDocuments = _repository.Context.ComDocumentsDeleted.AsNoTracking().Join(
                        _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId),
                        x => x.Id, y => y.Id, (x, y) => y);
                    var comDocument = qDocuments.Include("ComFolder").FirstOrDefault();

                    if (comDocument == null) //if not found then some one else restored it before this call
                        throw new Exception(ExceptionEnums.VeltevikExceptionDocumentRestorationFailedFileDoesNotExistInDeletedList.ToString());

                    //need to again attach it as we had used AsNoTracking() while fetching 
                    _repository.Context.ComDocuments.Attach(comDocument); comDocument.AutoTimeStamp = null; _repository.Context.SaveChanges(); //saving because there can multiple calls for concurrent delete or any types of calls on the document

                    // The document was re-attached and saved just above, so the repository works
                    // on a tracked entity.
                    _repository.RestoreDocument(comDocument);
                    // The document's class decides whether the task work below runs; for any
                    // ActionOnModification other than Task, only the document restore is
                    // committed.
                    var documentClass = _repository.Context.ComDocumentClasses.FirstOrDefault(q => q.Id == comDocument.ComDocumentClassId);

                    if (documentClass.ActionOnModification == (int)ActionOnModificationEnum.Task)
                    {
                        // Children are documents whose ParentDocumentId is this document and which
                        // are themselves in the deleted set, so children that are already live are
                        // left alone.
                        var qChildDocuments = _repository.Context.ComDocumentsDeleted.AsNoTracking().Join(
                            _repository.Context.ComDocuments.AsNoTracking().Where(p => p.ParentDocumentId == comDocumentId),
                            x => x.Id, y => y.Id, (x, y) => y);
                        var childDocuments = qChildDocuments.ToList();

                        //Folder delete strategy
                        foreach (ComDocument childDocument in childDocuments)
                            _repository.RestoreDocument(childDocument, childDocument.ParentDocumentId);

                        // First throws if either the "System" user or its notification for this
                        // task is missing, and that rolls back the whole restore, including the
                        // document.
                        ComUser sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        ComNotification comNotification = _repository.Context.ComNotifications.First(p => p.ComDocumentId == comDocumentId && p.ComUserSid == sysUser.Sid);

                        // Every participant not yet Completed is set to Completed, with one
                        // history entry naming that participant. For example, three participants
                        // with one already completed give two updates and two entries.
                        var comTaskParticipants = _repository.Context.ComTaskParticipants.Where(q => q.ComDocumentId == comDocumentId && q.Status != (int)TaskStatusEnum.Completed).ToList();
                        foreach (ComTaskParticipant comTaskparticipant in comTaskParticipants)
                        {
                            comTaskparticipant.Status = (int)TaskStatusEnum.Completed;

                            var comUser = _repository.Context.ComUsers.First(q => q.Sid == comTaskparticipant.ComUserSid);
                            //history for the participant
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, currentLoginUserSid, yourUserName, comDocument.Id, comUser.UserName);
                        }

                        // Only reminders under the System notification that were dismissed are
                        // reset, so every participant is reminded again.
                        var comReminders = _repository.Context.ComReminders.Where(q => q.ComDocumentId == comDocumentId && q.IsDismissed == true && q.ComNotificationId == comNotification.Id).ToList();
                        foreach (ComReminder comReminder in comReminders)
                            comReminder.IsDismissed = false; //to again reactivate all those user who were already dismissed

                        // An open-task row is added only when none exists, so restoring a task
                        // that is already open adds no second row with the same id.
                        var comTaskOpen = _repository.Context.ComTasksOpen.FirstOrDefault(q => q.Id == comDocumentId);
                        if (comTaskOpen == null)//if not in open then add
                        {
                            var toReturnComTaskOpens = new ComTaskOpen()
                            {
                                Id = comDocumentId
                            };
                            _repository.Context.ComTasksOpen.Add(toReturnComTaskOpens);
                        }

                        //removing it from closed
                        var commTaskClosed = _repository.Context.ComTasksClosed.FirstOrDefault(q => q.Id == comDocumentId);
                        // The closed row is removed so the task is not listed as both open and
                        // closed.
                        if (commTaskClosed != null)
                            _repository.Context.ComTasksClosed.Remove(commTaskClosed);

                        //modifying the attributes
                        var comAttributeStatus = _repository.ComAttributes.First(q => q.Name == "TASK STATUS");
                        // The status attribute stores the enum name as text, so "Open" is written
                        // here to match ComTask.TaskStatus below.
                        var commDocumentAttributeTaskStatus = _repository.ComDocumentAttributes.First(p => p.ComAttributeId == comAttributeStatus.Id && p.ComDocumentId == comDocumentId);
                        commDocumentAttributeTaskStatus.StringValue = TaskStatusEnum.Open.ToString();

                        var comAttributeComCompletionDate = _repository.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK COMPLETION DATE");
                        var commDocumentAttributeTaskCompletionDate = _repository.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttributeComCompletionDate.Id && p.ComDocumentId == comDocument.Id);
                        // The completion date is cleared because the task is no longer complete.
                        commDocumentAttributeTaskCompletionDate.DateTimeValue = null;

                        //modifying the ComTask
                        var comTask = _repository.ComTasks.First(q => q.Id == comDocumentId);
                        // The ComTask keeps the status as the enum's integer, while the attribute
                        // above keeps its name.
                        comTask.TaskStatus = (int)TaskStatusEnum.Open;

                        //add in task history
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.ReopenedTask, currentLoginUserSid, yourUserName, comDocument.Id);

                        // One save writes the participant, reminder, open/closed, attribute and
                        // task changes together, after the child restores.
                        _repository.Context.SaveChanges();
                    }

                    // Reached only if every step above succeeded, so the document, its children
                    // and the reopened task commit together.
                    ts.Complete();
                }
                return new HttpResponseMessage(HttpStatusCode.NoContent); //success of save call
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
