/*
 * Web API actions that change tasks, documents and folders in the company database behind
 * _repository, plus one read of the configured date format. Each change action except
 * DelinkFolders first checks the master database for a Live company record whose Database equals
 * the name of the current connection's database. After that check, each action opens a transaction
 * on the company context, parses comma-separated IDs from the JSON body, loads entities without
 * tracking, and hands them to a CompanyRepository method. The action then commits and answers 204
 * No Content. Any exception, including the not-live and state checks, is turned into the HTTP
 * error from ExceptionHelper.ThrowHttpResponseException.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using Breeze.WebApi2;
using Breeze.ContextProvider;
using AppUow.Company;
using AppApi.Helpers;
using AppApi.Providers;
using Microsoft.AspNet.Identity;
using AppModel;
using System.Transactions;
using System.Web;
using System.Drawing.Imaging;
using AppModel.Company;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Mail;
using AppModel.Master;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// Created with the controller and used by every action on it; its Context supplies both
        /// the entity sets that are queried and the transactions that wrap the changes.
        /// </summary>
        readonly CompanyRepository _repository = new CompanyRepository();
        object obj = new Object();


        /// <summary>
        /// Returns a one-element list holding the VariableValue of the ComSystemSetting named
        /// "DateFormat"; if no row has that name, First throws and the caller gets the converted
        /// error instead of a list.
        /// </summary>
        [HttpGet]
        public List<string> GetDateFormat()
        {
            string dateFormat = "yyyyMMdd";
            try
            {

                // AsNoTracking keeps this read-only lookup out of the context's change tracker.
                ComSystemSetting t = _repository.ComSystemSettings.AsNoTracking().First(q => q.Name == "DateFormat");

                dateFormat = t.VariableValue;

                // The single value is wrapped in a list, so the response body is a one-item array.
                List<string> lstDateFormat = new List<string>{dateFormat};
                return lstDateFormat;
            }
            catch (Exception ex)
            {
                // ThrowHttpResponseException returns the exception to raise, and the throw here
                // raises it, so this method never ends without a value or an exception.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Delinks one folder given by the "comFolderId" field; unlike the task actions below it
        /// skips the master-database live check and goes straight into the transaction.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DelinkFolders(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                // Everything up to Commit runs inside this transaction; if any step throws, the
                // using block disposes it without a commit, so the work done so far is rolled
                // back.
                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    // The field may hold several comma-separated IDs, but only the first is used:
                    // "12,15" yields 12. A non-numeric first item makes long.Parse throw, which
                    // ends the request with an error.
                    string comFolderIds = inputValues["comFolderId"].Value<string>();
                    long comFolderId = comFolderIds.Split(',').Select(long.Parse).First();

                    var v = _repository.Context.ComFolders.AsNoTracking().Where(p => p.Id == comFolderId);
                    // First throws when no folder has that ID, so a missing folder also ends in
                    // the catch block.
                    var qy = v.First();
                    // The None and Deleted object states raise the same exception, so the caller
                    // can't tell them apart; only a folder in some other state reaches the
                    // repository.
                    if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.None))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    else if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.Deleted))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    // The folder passed in was loaded with AsNoTracking, so it is not attached to
                    // the context when the repository receives it.
                    _repository.DelinkFolders(qy);

                    // Commit runs only after DelinkFolders returns without throwing.
                    trxScope.Commit();
                }

                // Success returns 204 with no body.
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Sets the owner of the document given by "comDocumentId" to the first SID in
        /// "ComuserSid", after the live check and the same object-state checks as DelinkFolders.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ChangeTaskOwner(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                // The master context is opened only for the live check and is disposed before the
                // company transaction starts, so the check is not part of that transaction.
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    // The match is on the database name of the company connection, so the
                    // controller's own connection decides which company record is checked.
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    // The body's fields are read inside the transaction, so a bad ID or missing
                    // field still leaves through the rollback path.
                    string comDocumentIds = inputValues["comDocumentId"].Value<string>();
                    long comDocumentId = comDocumentIds.Split(',').Select(long.Parse).First();

                    // The same string variable is reused for the second field; from here on it
                    // holds the "ComuserSid" text, not document IDs.
                    comDocumentIds = inputValues["ComuserSid"].Value<string>();
                    // Only the text before the first comma is kept, still as a string: "S-1,S-2"
                    // gives "S-1". An input with no comma is kept whole.
                    var comuserSid = comDocumentIds.Split(',').First();

                    var v = _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId);
                    var qy = v.First();
                    if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.None))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    else if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.Deleted))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    // The SID is already a string, so Convert.ToString passes it through
                    // unchanged.
                    _repository.ChangeTaskOwner(qy, Convert.ToString(comuserSid));

                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        /// <summary>
        /// Same flow as ChangeTaskOwner, but the first "ComuserSid" value is passed to the
        /// repository's supervisor change.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ChangeTaskSupervisor(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    string comDocumentIds = inputValues["comDocumentId"].Value<string>();
                    long comDocumentId = comDocumentIds.Split(',').Select(long.Parse).First();

                    comDocumentIds = inputValues["ComuserSid"].Value<string>();
                    var comuserSid = comDocumentIds.Split(',').First();

                    var v = _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId);
                    var qy = v.First();
                    if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.None))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    else if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.Deleted))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    // The document is untracked here as well, so the repository works from a
                    // detached copy.
                    _repository.ChangeTaskSupervisor(qy, Convert.ToString(comuserSid));

                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        /// <summary>
        /// Sets the task kind of one document; "taskKind" is read as text, split on commas, and its
        /// first item is converted to an int.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ChangeTaskKind(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    string comDocumentIds = inputValues["comDocumentId"].Value<string>();
                    long comDocumentId = comDocumentIds.Split(',').Select(long.Parse).First();

                    comDocumentIds = inputValues["taskKind"].Value<string>();
                    var taskKind = comDocumentIds.Split(',').First();

                    var v = _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId);
                    var qy = v.First();
                    if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.None))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    else if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.Deleted))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    // Convert.ToInt32 turns "3,4" into 3 and throws on non-numeric text, which
                    // happens before Commit and so rolls the transaction back.
                    _repository.ChangeTaskKind(qy, Convert.ToInt32(taskKind));

                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Same flow as ChangeTaskKind, with the first item of "taskPriority" converted to an int
        /// and passed to ChangeTaskPriority.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ChangeTaskPriority(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    string comDocumentIds = inputValues["comDocumentId"].Value<string>();
                    long comDocumentId = comDocumentIds.Split(',').Select(long.Parse).First();

                    comDocumentIds = inputValues["taskPriority"].Value<string>();
                    var taskPriority = comDocumentIds.Split(',').First();

                    var v = _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId);
                    var qy = v.First();
                    if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.None))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    else if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.Deleted))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    // A value such as "2" reaches the repository as the integer 2; a fractional or
                    // empty text throws before anything is committed.
                    _repository.ChangeTaskPriority(qy, Convert.ToInt32(taskPriority));

                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Adds the first SID in "ComuserSid" as a participant on the document, with the same live
        /// and object-state checks as the owner and supervisor changes.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage AddAsParticipant(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    string comDocumentIds = inputValues["comDocumentId"].Value<string>();
                    long comDocumentId = comDocumentIds.Split(',').Select(long.Parse).First();

                    comDocumentIds = inputValues["ComuserSid"].Value<string>();
                    var comuserSid = comDocumentIds.Split(',').First();

                    var v = _repository.Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocumentId);
                    var qy = v.First();
                    if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.None))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }
                    else if (qy.ObjectState == Convert.ToInt32(ObjectStatesEnum.Deleted))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    _repository.AddAsParticipant(qy, Convert.ToString(comuserSid));

                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Purges each document listed in "comDocumentId", and unlike the single-item actions it
        /// uses every ID. A document is skipped when it is not in the Deleted state, or when its
        /// folder can't be found. Skipped documents raise no error.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage PurgeDocument(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    string comDocumentIds = inputValues["comDocumentId"].Value<string>();
                    // All IDs are parsed before the loop, so one non-numeric item fails the whole
                    // request before any document is purged.
                    var ls = comDocumentIds.Split(',').Select(long.Parse).ToList();

                    // These locals are declared once and overwritten on every pass of the loop.
                    AppModel.Company.ComFolder folder;
                    string namePath;
                    AppModel.Company.ComDocumentClass docClass;
                    foreach (var comDocumentId in ls)
                    {
                        // The Deleted state is part of the query, so a live document with a
                        // matching ID yields null and is left alone.
                        var currentDocument = _repository.Context.ComDocuments.AsNoTracking().FirstOrDefault(q => q.Id == comDocumentId && q.ObjectState == (int)ObjectStatesEnum.Deleted);

                        if (currentDocument != null)
                        {
                            folder = _repository.Context.ComFolders.AsNoTracking().Where(q => q.Id == currentDocument.ComFolderId).FirstOrDefault();
                            if (folder != null)
                            {
                                // NamePath is read before the purge calls, so the audit entry can
                                // still name the document by folder path and name.
                                namePath = folder.NamePath;

                                docClass = _repository.Context.ComDocumentClasses.AsNoTracking().Where(q => q.Id == currentDocument.ComDocumentClassId).FirstOrDefault();
                                // The document class decides the purge path: task classes lose
                                // their task data and their document data, and all other classes
                                // lose only their document data.
                                if (docClass.ActionOnModification == (int)ActionOnModificationEnum.Task)
                                {
                                    // Task information is purged before document information for
                                    // task documents.
                                    _repository.purgeTaskInformation(currentDocument);
                                    _repository.purgeDocumentInformation(currentDocument);
                                    // The audit name joins NamePath and the document name with no
                                    // separator, so the NamePath text is followed directly by the
                                    // name.
                                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.PurgedTask, uid, userName,
                                        auditObjectDocumentId: currentDocument.Id, auditObjectDocumentName: namePath + currentDocument.Name);
                                }
                                else
                                {
                                    _repository.purgeDocumentInformation(currentDocument);
                                    // Non-task documents are logged as PurgedDocument rather than
                                    // PurgedTask, with the same ID and path-based name.
                                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.PurgedDocument, uid, userName,
                                        auditObjectDocumentId: currentDocument.Id, auditObjectDocumentName: namePath + currentDocument.Name);
                                }
                            }
                        }
                    }

                    // One commit covers every document in the list, so an exception on any one of
                    // them rolls back the purges of the others too.
                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Purges each folder listed in "comFolderId"; IDs with no matching folder are skipped
        /// without error, and the current user's ID and name are passed to the repository with each
        /// folder.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage PurgeFolder(JObject inputValues)
        {
            string uid = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            try
            {
                using (var masterRepository = new AppUow.Master.MasterDbContext())
                {
                    var company = masterRepository.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database
                        && p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    if (company == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                using (var trxScope = _repository.Context.Database.BeginTransaction())
                {
                    string comFolderIds = inputValues["comFolderId"].Value<string>();
                    // As in PurgeDocument, all IDs are parsed up front, and a bad item fails the
                    // request before any folder is touched.
                    var ls = comFolderIds.Split(',').Select(long.Parse).ToList();

                    AppModel.Company.ComFolder yFolder;
                    foreach (var comFolderId in ls)
                    {
                        yFolder = _repository.Context.ComFolders.AsNoTracking().Where(q => q.Id == comFolderId).FirstOrDefault();
                        if (yFolder != null)
                        {
                            // Both the purge work and any use the repository makes of uid and
                            // userName happen inside this method's transaction scope.
                            _repository.purgeFolderInformation(yFolder, uid, userName);
                        }
                    }   

                    // A single commit covers all listed folders, so they are purged together or
                    // not at all.
                    trxScope.Commit();
                }

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
