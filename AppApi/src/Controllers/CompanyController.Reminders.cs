/*
 * Web API actions on the company controller that update reminders and folder colours, read
 * reminders, notifications, task participants and folder role assignments, and report database
 * size and folder counts. Both update actions first check the master database for a company row
 * that has the current connection's database name and RecordState 1. They then run the repository
 * update inside a transaction on the company context and answer 204 No Content. The read actions
 * return untracked IQueryable results with related entities eager-loaded, so the query runs only
 * when the caller enumerates it. Each action passes exceptions to ExceptionHelper, so failures
 * reach the client as HTTP errors.
 */
using AppApi.Helpers;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;


namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        [HttpPost]
        public HttpResponseMessage UpdateComReminder(JObject inputValues)
        {
            var _currentUserSid = User.Identity.GetUserId();
            var _currentUserName = User.Identity.GetUserName();

            try
            {
                // The company is matched by the database name of this controller's own connection,
                // so the update goes ahead only when the master catalogue lists that database with
                // RecordState 1; otherwise the exception below becomes the error response.
                using (var _master_repo = new MasterDbContext())
                {
                    var _mstCompany = _master_repo.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == 1);
                    if (_mstCompany == null)
                    {
                        throw (new Exception("Operation failed because company is not live!"));
                    }
                }
                // If any parse or the repository call throws before Commit, disposing the
                // transaction rolls it back, so a partly applied reminder update is not kept.
                using (var transaction = _repository.Context.Database.BeginTransaction())
                {
                    string value = "";

                    // The payload fields are strings; Convert.ToInt64 turns a string such as "42"
                    // into 42, and a non-numeric string throws a FormatException that ends up as
                    // an error response.
                    value = inputValues["ReminderId1"].Value<string>();
                    var _reminderId1 = Convert.ToInt64(value);

                    value = inputValues["EventStartDate1"].Value<string>();
                    DateTime? _eventStartDate1;
                    // An empty or missing string means no start date and leaves the value null
                    // instead of failing the parse.
                    if (String.IsNullOrEmpty(value))
                    {
                        _eventStartDate1 = null;
                    }
                    else
                    {
                        // Values arrive percent-encoded, so "%3A" becomes ":" before parsing. The
                        // "s" pattern needs the sortable form yyyy-MM-ddTHH:mm:ss, and
                        // AssumeUniversal reads it as UTC and gives back the matching local time.
                        value = Uri.UnescapeDataString(value);
                        _eventStartDate1 = DateTime.ParseExact(Convert.ToString(value), "s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                    }
                    value = inputValues["EventEndDate1"].Value<string>();
                    DateTime? _eventEndDate1;
                    if (String.IsNullOrEmpty(value))
                    {
                        _eventEndDate1 = null;
                    }
                    else
                    {
                        value = Uri.UnescapeDataString(value);
                        _eventEndDate1 = DateTime.ParseExact(Convert.ToString(value), "s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                    }
                    // The remind-on date uses the same empty check, unescaping and "s" parsing as
                    // the event dates.
                    value = inputValues["RemindOn1"].Value<string>();
                    DateTime? _remindOn;
                    if (String.IsNullOrEmpty(value))
                    {
                        _remindOn = null;
                    }
                    else
                    {
                        value = Uri.UnescapeDataString(value); ;
                        _remindOn = DateTime.ParseExact(Convert.ToString(value), "s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                    }
                    // Unlike the dates, the memo has no empty check: an empty string passes
                    // through unchanged, while the unescape needs a non-null string.
                    value = inputValues["MemoText1"].Value<string>();
                    var _memo = Uri.UnescapeDataString(value);
                    var _memoText = Convert.ToString(_memo);

                    // IsDismiss is read as a JSON boolean and has no numbered suffix, unlike the
                    // other keys.
                    var _isDismiss = inputValues["IsDismiss"].Value<bool>();                    

                    // The repository applies every parsed value in one call; the user id and name
                    // read above are not passed to it.
                    _repository.UpdateReminder(_reminderId1, _eventStartDate1, _eventEndDate1, _memoText, _remindOn, _isDismiss);
                    transaction.Commit();
                }
                return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComReminder> GetComReminder_ById(long comReminderId)
        {
            try
            {
                IQueryable<ComReminder> query;
                // Loads the reminder with its folder, its document and the document's folder so
                // the client gets the whole graph in one response; a missing id yields an empty
                // result, not an error.
                query = _repository.ComReminders.AsNoTracking().Include("ComFolder").Include("ComDocument").Include("ComDocument.ComFolder")
                    .Where(a => (a.Id == comReminderId));
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
        
        [HttpGet]
        public IQueryable<ComNotification> GetComNotification_ById(long comNotificationId)
        {
            try
            {
                IQueryable<ComNotification> query;
                // Same include pattern as reminders, plus the participant collection; the filter
                // is on the notification's own Id, so at most one row is expected.
                query = _repository.ComNotifications.AsNoTracking().Include("ComFolder").Include("ComDocument").Include("ComDocument.ComFolder").Include("ComNotificationParticipants")
                    .Where(x => x.Id == comNotificationId);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComNotification> GetComNotification_ByComDocumentId(long comDocumentId)
        {
            try
            {
                IQueryable<ComNotification> query;
                // Returns every notification attached to the given document, each with its
                // folders, document and participants.
                query = _repository.ComNotifications.AsNoTracking().Include("ComFolder").Include("ComDocument").Include("ComDocument.ComFolder").Include("ComNotificationParticipants")
                                    .Where(x => x.ComDocumentId == comDocumentId);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComTaskParticipant> GetComTaskParticipant_ByDocumentId(long comDocumentId)
        {
            try
            {
                IQueryable<ComTaskParticipant> query;
                // Participants are returned without includes, so only their own columns reach the
                // client.
                query = _repository.ComTaskParticipants.AsNoTracking().Where(x => x.ComDocumentId == comDocumentId);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


        [HttpPost]
        public HttpResponseMessage UpdateFolderColor(JObject inputValues)
        {
            var _currentUserSid = User.Identity.GetUserId();
            var _currentUserName = User.Identity.GetUserName();

            try
            {
                using (var _master_repo = new MasterDbContext())
                {
                    // Same liveness check as the reminder update: the company must be listed in
                    // the master database with RecordState 1 before any change is made.
                    var _mstCompany = _master_repo.MstCompanies.FirstOrDefault(p => p.Database == _repository.Context.Database.Connection.Database && p.RecordState == 1);
                    if (_mstCompany == null)
                    {
                        throw (new Exception("Operation failed because company is not live!"));
                    }
                }

                // Both keys may hold comma-separated lists, but only the first entry is used;
                // Select is lazy, so "12,x" yields 12 without parsing "x", while an empty string
                // makes long.Parse throw.
                string _folderIdList = inputValues["comFolderId"].Value<string>();
                long comFolderId = _folderIdList.Split(',').Select(long.Parse).First();
                _folderIdList = inputValues["comIconId"].Value<string>();
                long _comIconId = _folderIdList.Split(',').Select(long.Parse).First();

                var _currentFolder = _repository.Context.ComFolders.AsNoTracking().Where(p => p.Id == comFolderId);
                // First throws when no folder has that id, which turns into an error response
                // instead of a null folder reaching the repository.
                var _folder = _currentFolder.First();
                // Deleted and archived folders are refused with a permission error; this check
                // runs before the transaction opens, so nothing is written for them.
                if (_folder.ObjectState == (byte)ObjectStatesEnum.Deleted || _folder.ObjectState == (byte)ObjectStatesEnum.Archived)
                {
                    throw (new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString()));
                }

                // The folder was read without tracking, so the repository receives a detached
                // entity together with the icon id to apply.
                using (var transaction = _repository.Context.Database.BeginTransaction())
                {
                    _repository.UpdateFolderColor(_folder, _comIconId);
                    transaction.Commit();
                }
                return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public decimal GetDatabaseSize(long companyId)
        {
            try
            {                
                decimal dbSize;
                dbSize = 0;
                string connectionString = _repository.Context.Database.Connection.ConnectionString;
                // A separate ADO.NET connection built from the context's connection string runs
                // raw SQL next to Entity Framework; the companyId argument is not used in the
                // query.
                using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
                using (var command = new System.Data.SqlClient.SqlCommand("select SERVERPROPERTY('Edition')", conn))
                {

                    conn.Open();
                    command.CommandType = System.Data.CommandType.Text;
                    var edition = (string)command.ExecuteScalar();

                    // The size is computed only on Express editions; any other edition returns the
                    // initial 0.
                    if (edition.ToLower().Contains("express"))
                    {
                        string sql = "SELECT ";
                        // sys.database_files reports size in 8 KB pages, so dividing by 128 gives
                        // megabytes. The expression reduces to the SPACEUSED pages divided by 128,
                        // so 1280 used pages gives 10.00, and ISNULL turns a NULL into 0.
                        sql += " [USEDSPACE_MB] = ISNULL(CONVERT(DECIMAL(10, 2), A.SIZE / 128.0 - ((SIZE / 128.0) - CAST(FILEPROPERTY(A.NAME, 'SPACEUSED') AS INT) / 128.0)),0)";
                        sql += " FROM sys.database_files A LEFT JOIN sys.filegroups fg ON A.data_space_id = fg.data_space_id";
                        // Only data (Rows) files are counted, so the log file's space is left out
                        // of the result.
                        sql += " where A.TYPE_DESC = 'Rows'";
                        using (System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(sql, conn))
                        {
                            sqlCommand.CommandType = System.Data.CommandType.Text;
                            dynamic result = sqlCommand.ExecuteScalar();
                            dbSize = Convert.ToDecimal(result);
                        }
                    }
                }
                return dbSize;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComUserFolderRole> GetUserFolderRoles_By_UserSid(string userSid)
        {
            try
            {
                IQueryable<ComUserFolderRole> query;
                // Returns the folder role rows of one user with each row's folder loaded; an
                // unknown sid gives an empty result.
                query = _repository.ComUserFolderRoles.AsNoTracking().Include("ComFolder").Where(p => p.ComUserSid == userSid);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComGroupFolderRole> GetGroupFolderRoles_By_GroupId(long groupId)
        {
            try
            {
                IQueryable<ComGroupFolderRole> query;
                // Group counterpart of the user lookup, filtered on the group id.
                query = _repository.ComGroupFolderRoles.AsNoTracking().Include("ComFolder").Where(p => p.ComGroupId == groupId);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        [Authorize(Roles = "SystemAdministrator, CompanyAdministrator")]
        public IQueryable<ComUserFolderRole> GetUserFolderRoles()
        {
            try
            {
                //include users whose User Role is not SystemAdministrator and not CompanyAdministrator
                IQueryable<ComUserFolderRole> query;
                // Only active users are kept, users holding either administrator role are dropped
                // through the role join, and rows come back sorted by user name.
                query = _repository.ComUserFolderRoles.AsNoTracking().Include("ComFolder").Include("ComUser")
                    .Where(q => q.ComUser.RecordState == (int)UserRecordStatesEnum.Active && !(q.ComUser.ComUserRoles.Any(p => p.ComRole.Name == "SystemAdministrator" || p.ComRole.Name == "CompanyAdministrator")))
                    .OrderBy(q => q.ComUser.UserName);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<ComGroupFolderRole> GetGroupFolderRoles()
        {
            try
            {
                IQueryable<ComGroupFolderRole> query;
                // Only active groups are kept, each row with its folder and group loaded, sorted
                // by group name.
                query = _repository.ComGroupFolderRoles.AsNoTracking().Include("ComFolder").Include("ComGroup")
                    .Where(q => q.ComGroup.RecordState == (int)GroupRecordStatesEnum.Active)
                    .OrderBy(q => q.ComGroup.Name);
                return query;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public long GetFolderCount(long searchLocation, int objectState)
        {
            try
            {
                var _userSid = User.Identity.GetUserId();

                // Archived and Deleted are passed through to the accessibility helper; any other
                // objectState value is treated as Live there.
                byte _objectState = (byte)ObjectStatesEnum.Live;
                if (objectState == (int)ObjectStatesEnum.Archived)
                {
                    _objectState = (byte)ObjectStatesEnum.Archived;
                }
                else if (objectState == (int)ObjectStatesEnum.Deleted)
                {
                    _objectState = (byte)ObjectStatesEnum.Deleted;
                }

                // The helper yields the folders under searchLocation that the current user can
                // reach in the chosen state; only their ids are carried into the joins below.
                var list = ComFolderQueryHelper.ListOfAccessibleFolders(searchLocation, _repository, _userSid, (ObjectStatesEnum)_objectState, true);
                
                var query1 = list.Select(p => p.Id);

                IQueryable<ComFolder> query2;
                if (objectState == (int)ObjectStatesEnum.Live)
                {
                    // Each accessible id is joined to ComFolders and then to the set for the
                    // requested state, so a folder is counted only if it also appears in that set.
                    // An id that appears twice in the list is counted twice, because joins do not
                    // remove duplicates.
                    query2 = query1.Join(_repository.ComFolders, x => x, z => z.Id, (x, z) => new { z })
                            .Join(_repository.ComFoldersLive, h => h.z.Id, y => y.Id, (h, y) => h.z);
                }
                else if (objectState == (int)ObjectStatesEnum.Archived)
                {
                    query2 = query1.Join(_repository.ComFolders, x => x, z => z.Id, (x, z) => new { z })
                           .Join(_repository.ComFoldersArchived, h => h.z.Id, y => y.Id, (h, y) => h.z);
                }
                else
                {
                    // Deleted and any other unmatched objectState value join against the
                    // deleted-folder set.
                    query2 = query1.Join(_repository.ComFolders, x => x, z => z.Id, (x, z) => new { z })
                            .Join(_repository.ComFoldersDeleted, h => h.z.Id, y => y.Id, (h, y) => h.z);
                }

                // The count runs as a single database query over the composed joins; the int
                // result is widened to long for the response.
                int FolderCount = query2.Count();

                long result = FolderCount;
                return result;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

    }
}
