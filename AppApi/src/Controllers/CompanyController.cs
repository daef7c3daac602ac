/*
 * Binds each request to one company's database and serves that company's folders, lookups, saves
 * and task participation. Initialize looks the company up in the master database by the route's
 * companyId and points the shared _repository at its database before any action runs, so every
 * action reads and writes only that database. SaveChanges and MakeMeParticipant check the company
 * again, by the repository's database name, and act only when its RecordState is 1.
 * MakeMeParticipant does all its writes in one TransactionScope, so a failure at any step leaves
 * none of them committed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Transactions;
using System.Web;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Company;
using AppUow.Company.Migrations;
using AppUow.Master;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using MsgReader.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppApi.Controllers
{
    [BreezeController]
    [Authorize]
    [AuthorizeNormalUsage]
    [AuthorizeSession]
    public partial class CompanyController : ApiController
    {
        #region overrides

        /// <summary>
        /// Runs before every action, Metadata included, so even anonymous calls need a companyId of
        /// a known company in the route.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string database = null;
            using (var masterContext = new MasterDbContext())
            {
                // Any company whose RecordState is not 0 passes here, while the save actions below
                // ask for exactly 1. A missing company or one with no Database both end in a 400
                // "SPECIFIED_COMPANY_IS_NOT_LIVE".
                var company = masterContext.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0);
                database = company?.Database;
                if (database == null)
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE"));
            }
            _repository.SetDatabase(database);

            // The action name is compared case-insensitively, so "archivecomfolder" also matches.
            // For the two archive actions MultipleActiveResultSets is appended, adding the ';'
            // separator first when it is missing: "Data Source=s;Initial Catalog=c" becomes "Data
            // Source=s;Initial Catalog=c;MultipleActiveResultSets=True".
            if (controllerContext.RouteData.Values["action"].ToString().ToLower() == "ArchiveComDocuments".ToLower() || controllerContext.RouteData.Values["action"].ToString().ToLower() == "ArchiveComFolder".ToLower())
            {
                if (!_repository.Context.Database.Connection.ConnectionString.EndsWith(";"))
                {
                    _repository.Context.Database.Connection.ConnectionString = _repository.Context.Database.Connection.ConnectionString + ";";
                }
                _repository.Context.Database.Connection.ConnectionString = _repository.Context.Database.Connection.ConnectionString + "MultipleActiveResultSets=True";
            }
        }

        #endregion

        #region actions

        [HttpGet]
        [AllowAnonymous]
        public string Metadata()
        {
            try
            {
                AppUow.Company.Migrations.CompanyConfiguration migrCfg = new AppUow.Company.Migrations.CompanyConfiguration();
                migrCfg.TargetDatabase = new DbConnectionInfo(_repository.Context.Database.Connection.ConnectionString, "System.Data.SqlClient");
                var migrator = new DbMigrator(migrCfg);
                // Double-checked: the first test avoids the lock when the database is current; the
                // second, inside the lock, keeps a request that waited from applying migrations
                // another request has just applied.
                if (migrator.GetPendingMigrations().Any())
                {
                    lock (obj)
                    {
                        if (migrator.GetPendingMigrations().Any())
                        {
                            // A CommandTimeout of 0 lets long migration commands run without a
                            // time limit.
                            migrator.Configuration.CommandTimeout = 0;
                            migrator.Update();
                        }
                    }
                }

                // Returned only after migrations, so the metadata describes the updated schema.
                return _repository.Metadata();
            }
            catch (Exception exception)
            {
                throw exception.ThrowHttpResponseException();
            }
        }

        public IQueryable<ComArchiveDatabase> GetAllComArchiveDatabases()
        {
            return _repository.ComArchiveDatabases.AsNoTracking();
        }

        public IQueryable<ComArchiveDatabase> GetComArchiveDatabase_Live()
        {
            // Only archive databases whose RecordState is 1.
            return _repository.ComArchiveDatabases.AsNoTracking().Where(p => p.RecordState == 1);
        }

        public List<ComFolder> GetComFolderRoots()
        {
            var res = GetSpecialFolder(1, "", "");
            return res;
        }

        [HttpGet]
        public object Lookups()
        {
            try
            {
                var sid = User.Identity.GetUserId();
                string userName = HttpContext.Current.User.Identity.GetUserName();
                var bla1 = _repository.ComActivityTypes;
                var bla2 = _repository.ComFolderRoles;
                var bla3 = _repository.ComFolderOperations;
                var bla4 = _repository.ComFolderPermissions;
                var bla5 = _repository.ComIcons;
                // Include brings each data type's ComAttributes along with it, and the later
                // Includes do the same for categories and classes.
                var bla6 = _repository.ComAtomicDataTypes.Include("ComAttributes");
                var bla7 = _repository.ComAttributes;
                var bla8 = _repository.ComExternalApplications;
                var bla9 = _repository.ComUsers;
                var bla10 = _repository.ComGroups;
                var bla11 = _repository.ComRoles;
                var bla13 = _repository.ComUserGroups;
                var bla12 = _repository.ComUserRoles;
                var bla14 = _repository.ComDocumentExtensions;
                var bla15 = _repository.ComFolderCategories.Include("ComFolderCategoryAttributes");
                var bla16 = _repository.ComFolderCategoryAttributes.Include("ComFolderCategory");
                var bla17 = _repository.ComDocumentClasses.Include("ComDocumentClassAttributes");
                var bla18 = _repository.ComDocumentClassAttributes.Include("ComDocumentClass");
                // The roots come back as a list already loaded; the other entries are queries that
                // run when the response is serialized.
                var bla19 = GetComFolderRoots();
                return
                    new
                    {
                        bla1,
                        bla2,
                        bla3,
                        bla4,
                        bla5,
                        bla6,
                        bla7,
                        bla8,
                        bla9,
                        bla10,
                        bla13,
                        bla11,
                        bla12,
                        bla14,
                        bla15,
                        bla16,
                        bla17,
                        bla18,
                        bla19
                    };
            }
            catch (Exception exception)
            {
                throw exception.ThrowHttpResponseException();
            }
        }

        [HttpPost]
        public SaveResult SaveChanges(JObject saveBundle)
        {
            // The save runs inside a TransactionScope that may last up to an hour before it
            // aborts.
            var ts = new TransactionSettings
            {
                TransactionType = TransactionType.TransactionScope,
                Timeout = TimeSpan.FromHours(1)
            };
            try
            {
                using (var masterContext = new MasterDbContext())
                {
                    // The live check matches the master company record by the name of the database
                    // this request is bound to.
                    if (masterContext.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == 1) == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                return _repository.SaveChanges(saveBundle, ts);
            }
            catch (Exception exception)
            {
                // Every failure, the not-live check included, reaches the client as one entity
                // error carrying the exception's type name and message.
                var entityError = new EFEntityError(null, exception.GetType().ToString(), exception.Message, null);
                var resList = new List<EntityError> { entityError };
                throw new EntityErrorsException("ExceptionMessage", resList);
            }
        }

        /// <summary>
        /// Children of parentFolderId with the given name whose Id also appears among the archived
        /// folders, ordered by Depth; the query is deferred and runs when the result is enumerated.
        /// </summary>
        public IQueryable<ComFolder> GetArchivedComFolder(long parentFolderId, string folderName)
        {
            var archived = _repository.Context.ComFoldersArchived.AsNoTracking();
            var live = _repository.Context.ComFolders.AsNoTracking().Where(p => p.ParentFolderId == parentFolderId && p.Name == folderName);
            var result = from x in archived
                         join y in live on x.Id equals y.Id
                         orderby y.Depth
                         select y;
            return result;
        }


        [HttpPost]
        public HttpResponseMessage MakeMeParticipant(JObject inputValues)
        {
            // Caller's identity, taken before the try, names the participant, the history entries
            // and the supervisor.
            var senderUserSid = User.Identity.GetUserId();
            var senderUserName = User.Identity.GetUserName();
            try
            {
                #region make sure company is live

                using (var masterContext = new MasterDbContext())
                {
                    if (masterContext.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == 1) == null)
                        throw new Exception("Operation failed because company is not live!");
                }

                #endregion

                // The database initialiser runs before the scope, and the connection is opened in the scope and
                // left open until it ends, so the commit still finds it.
                _repository.Context.Database.Initialize(false);
                using (var ts = new TransactionScope())
                {
                    _repository.Context.Database.Connection.Open();
                    // isSupervisor is read as a number; only 1 asks for supervisor rights, and any
                    // other value adds a plain participant.
                    long comDocumentId = inputValues["comDocumentId"].Value<long>();
                    var isSupervisor = inputValues["isSupervisor"].Value<long>();
                    var comDocument = _repository.Context.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                    // Participants can be added only to a document whose ObjectState is 1.
                    if (!(comDocument.ObjectState == 1))
                        throw new Exception(ExceptionEnums.VeltevikExceptionDocumentIsNotLive.ToString());
                    // Read with tracking, so the TaskSupervisor set further down is written by the
                    // second SaveChanges.
                    var comTask = _repository.Context.ComTasks.First(p => p.Id == comDocumentId);

                    #region Updates participant

                    var comTaskParticipant = _repository.Context.ComTaskParticipants.FirstOrDefault(p => p.ComDocumentId == comDocumentId && p.ComUserSid == senderUserSid);
                    // A new participant starts Open and never as owner; one history entry records
                    // the participation and, for a supervisor, a second one records
                    // SupervisorDefined.
                    if (comTaskParticipant == null)
                    {
                        comTaskParticipant = new ComTaskParticipant
                        {
                            ComDocumentId = comDocumentId,
                            ComUserSid = senderUserSid,
                            IsSupervisor = isSupervisor == 1,
                            IsSelfMadeSupervisor = isSupervisor == 1,
                            IsOwner = false,
                            Status = (int) TaskStatusEnum.Open
                        };
                        _repository.Context.ComTaskParticipants.Add(comTaskParticipant);
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, senderUserSid, senderUserName, comDocument.Id, senderUserName, null);
                        if (isSupervisor == 1)
                        {
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.SupervisorDefined, senderUserSid, senderUserName, comDocument.Id, senderUserName, null);
                        }
                    }
                    else
                    {
                        // An existing participant can only be raised to supervisor; asking again
                        // as a plain participant throws, and as the scope is never completed
                        // nothing is committed.
                        if (isSupervisor == 1)
                        {
                            comTaskParticipant.IsSupervisor = true;
                            comTaskParticipant.IsSelfMadeSupervisor = true;
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.SupervisorDefined, senderUserSid, senderUserName, comDocument.Id, senderUserName, null);
                        }
                        else
                        {
                            throw new Exception(ExceptionEnums.VeltevikExceptionParticipantAlreadyExists.ToString());
                        }
                    }

                    #endregion

                    // The reminder hangs on the notification that the user named "System" holds
                    // for this document; First throws when there is no such user.
                    var sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                    var comNotification = _repository.Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComUserSid == sysUser.Sid);
                    #region create/update reminder
                    var comReminder = _repository.Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == comTaskParticipant.ComUserSid);
                    string memoText;
                    // An existing reminder is shown again (IsDismissed false) and its memo
                    // rewritten to match the caller's current role.
                    if (comReminder != null)
                    {
                        memoText = comTaskParticipant.IsSupervisor
                            ? "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure."
                            : "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";
                        comReminder.IsDismissed = false;
                        comReminder.MemoText = memoText;
                    }
                    else
                    {
                        // A new reminder takes its event start and end from the document's TASK
                        // START DATE and TASK DUE DATE attributes; First throws if either
                        // attribute or its value row is missing.
                        var attrStartDate = _repository.Context.ComAttributes.First(p => p.Name == "TASK START DATE");
                        var attrStartDateVal = _repository.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comNotification.ComDocumentId && p.ComAttributeId == attrStartDate.Id);
                        var attrDueDate = _repository.Context.ComAttributes.First(p => p.Name == "TASK DUE DATE");
                        var attrDueDateVal = _repository.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comNotification.ComDocumentId && p.ComAttributeId == attrDueDate.Id);
                        comReminder = new ComReminder
                        {
                            ComUserSid = senderUserSid,
                            MemoText = comTaskParticipant.IsSupervisor
                                        ? "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure."
                                        : "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.",
                            EventStartDate = attrStartDateVal.DateTimeValue,
                            EventEndDate = attrDueDateVal.DateTimeValue,
                            ComDocumentId = comDocument.Id,
                            ComNotificationId = comNotification.Id,
                            IsDismissed = false
                        };
                        _repository.Context.ComReminders.Add(comReminder);
                    }
                    #endregion
                    // Participant and reminder are saved before the supervisor check; if that
                    // check throws, the uncompleted scope rolls these rows back as well.
                    _repository.Context.SaveChanges();

                    if (isSupervisor == 1)
                    {
                        // A task keeps a single supervisor: the name is set both on the task and
                        // in its TASK SUPERVISOR attribute, and a second claim fails with
                        // SupervisorAlreadyExists.
                        if (String.IsNullOrEmpty(comTask.TaskSupervisor))
                        {
                            comTask.TaskSupervisor = senderUserName;
                            var comAttr = _repository.Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                            var comDocAttr = _repository.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentId && p.ComAttributeId == comAttr.Id);
                            comDocAttr.StringValue = CompanyRepository.GetCleanValue(senderUserName);
                        }
                        else
                        {
                            throw new Exception(ExceptionEnums.VeltevikExceptionSupervisorAlreadyExists.ToString());
                        }
                    }

                    _repository.Context.SaveChanges();
                    // Complete marks the scope to commit when it is disposed; any exception before
                    // this line leaves the scope's writes uncommitted.
                    ts.Complete();
                }
                // Success returns 204 with no body.
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception exception)
            {
                // Every failure, the named exception codes included, is turned into an HTTP error
                // response by ThrowHttpResponseException.
                throw exception.ThrowHttpResponseException();
            }
        }
        #endregion
    }
}
