/*
 * Serves the master database to a Breeze client through Web API: metadata, a one-trip lookup
 * bundle, queryable lists of companies, users, roles, groups, settings and sessions, and a Breeze
 * save endpoint. Most reads go through the controller's MasterRepository, while the user-kind
 * check, logout and the folder listing open their own MasterDbContext. License figures come from
 * decrypting a stored system setting with the machine signature and setting the result against a
 * count of active non-built-in users. Work across companies (folder listing, archiving) reads Live
 * companies from the master database and then points a company context at each company's database
 * in turn. Most failures are rethrown through ExceptionHelper as HTTP response exceptions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;
using Owin;

namespace AppApi.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller and must also pass AuthorizeNormalUsage; only the
    /// actions marked AllowAnonymous skip the Authorize check. BreezeController sets up the Breeze
    /// JSON formatting and query handling for IQueryable results.
    /// </summary>
    [Authorize]
    [AppApi.Providers.AuthorizeNormalUsage]
    [BreezeController]
    public class MasterController : ApiController
    {
        /// <summary>
        /// One repository per controller instance, and Web API creates a controller per request, so
        /// its context and change tracking are not shared between requests.
        /// </summary>
        private readonly MasterRepository _repository = new MasterRepository();

        #region constructor
        public MasterController()
        {
            
        }
        #endregion

        #region 两个核心 API: Metadata(); SaveChanges()

        /// <summary>
        /// This method is called when BZ panel is loaded and ask for all database entities and their data types
        /// Returns the Entity Framework metadata as a string.
        /// It knows what controllers are available, and the shapes of all of their entities
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public string Metadata()
        {
            // Marked anonymous so the Breeze client can build its entity model before anyone has
            // signed in.
            return _repository.Metadata();
        }

        /// <summary>
        /// The Lookups method is called when BZ panel is loaded from the Metadata. After Metadata method called,
        /// It makes one round trip to the server, 
        /// back all of the data that the UI requires to get prepared
        /// </summary>
        [HttpGet]
        public object Lookups()
        {
            // The user id and name read here feed nothing in the returned object.
            try
            {
                var userSid = this.User.Identity.GetUserId();
                var userName = HttpContext.Current.User.Identity.GetUserName();

                // The client gets all four lookup sets in one response. Companies in the Offline
                // state are left out, while roles, users and groups come back unfiltered.
                return new
                {
                    vlMstCompanies = _repository.MstCompanies.Where(p => p.RecordState != (int)CompanyRecordStatesEnum.Offline),
                    vlMstRoles = _repository.MstRoles,
                    vlMstUsers = _repository.MstUsers,
                    vlMstGroups = _repository.MstGroups
                };
            }
            catch (Exception ex)
            {
                throw
                    ExceptionHelper
                        .ThrowHttpResponseException(ex);
            }
        }

        public IQueryable<MstErrorMessage> GetAllMstErrorMessages()
        {
            // Read-only list, so the context tracks none of the returned entities.
            return _repository.MstErrorMessages.AsNoTracking();
        }

        [HttpGet]
        public List<string> GetComputerSignature()
        {
            // Wrapped in a list so the client gets a JSON array rather than a bare string.
            return new List<string> {ComputerSignature.Value()};
        }

        [HttpGet]
        public string CheckPendingOperations()
        {
            string result = null;

            return result;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first match wins: built-in, then inactive, then
        /// system administrator, then company administrator, else plain user. A built-in user is
        /// reported as BuiltIn even if inactive, and an inactive user is never reported as an
        /// administrator.
        /// </summary>
        public UserKindsEnum GetLoggedInUser_UserKind()
        {
            var userSid = HttpContext.Current.User.Identity.GetUserId();

            using (var db = new MasterDbContext())
            {
                // First throws if no user has this Sid, so a missing user ends here as an
                // InvalidOperationException.
                var user = db.MstUsers.First(p => p.Sid == userSid);

                if (user == null)
                {
                    throw new Exception("You have to be logged in proceed!!");
                }

                if (user.IsBuiltIn)
                {
                    return UserKindsEnum.BuiltIn;
                }
                
                if (user.RecordState == (int)UserRecordStatesEnum.InActive)
                {
                    return UserKindsEnum.InActive;
                }

                // Role membership is matched by role name, and the user's Active state is checked
                // again inside the query.
                var existsAsSystemAdmin = db.MstUserRoles.FirstOrDefault(p => p.MstUser.RecordState == (int)UserRecordStatesEnum.Active && p.MstUser.Sid == user.Sid && p.MstRole.Name == "SystemAdministrator");
                if (existsAsSystemAdmin != null)
                {
                    return UserKindsEnum.SystemAdministrator;
                }

                var existsAsCompanyAdmin = db.MstUserRoles.FirstOrDefault(p => p.MstUser.RecordState == (int)UserRecordStatesEnum.Active && p.MstUser.Sid == user.Sid && p.MstRole.Name == "CompanyAdministrator");
                if (existsAsCompanyAdmin != null)
                {
                    return UserKindsEnum.CompanyAdministrator;
                }

                return UserKindsEnum.User;
            }
        }

        [HttpGet]
        public void Logout()
        {
            // Logs the caller out of the client application named in the token's client_id claim.
            // If the token has no session-id claim, nothing is deleted and the call still
            // succeeds.
            try
            {
                string userSid = this.User.Identity.GetUserId();
               
                // The claim value must parse as a Guid; otherwise the Guid constructor throws and
                // the catch turns that into an HTTP error.
                var claim = ((ClaimsIdentity)this.User.Identity).Claims.FirstOrDefault(c => c.Type == "veltevikSessionId");
                if (claim != null)
                {
                    Guid sessionId = new Guid(claim.Value.ToString());
                    var claim2 = ((ClaimsIdentity)this.User.Identity).Claims.FirstOrDefault(c => c.Type == "client_id");
                    string clientId = claim2.Value.ToString();

                    using (var db = new MasterDbContext())
                    {
                        // The session must belong to the caller and match the session id from the
                        // token. Including MstUser makes the user name available for the
                        // refresh-token match below.
                        var mstSession = db.MstSessions.Include("MstUser").FirstOrDefault(p => p.MstUserSid == userSid && p.Sid == sessionId);
                        if (mstSession != null)
                        {
                            // Refresh tokens are matched on the user name stored as Subject plus
                            // the client id, so every token that user holds for this client is
                            // selected, not only the current session's.
                            var list1 = db.MstRefreshTokens
                                .Where(p =>
                                    p.Subject == mstSession.MstUser.UserName &&
                                    p.MstClientApplicationId == clientId);

                            db.BulkDelete(list1);

                            // Removes all of the user's sessions for this client application, not
                            // only the one named in the token.
                            var list2 = db.MstSessions

                                .Where(p =>
                                    p.MstUserSid == userSid &&
                                    p.MstClientApplicationId == clientId);

                            db.BulkDelete(list2);
                    }

                    // Runs even when no session matched.
                    db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }

            return;
        }

        [HttpGet]
        public bool KillUserSession(string userSid)
        {
            try
            {
                // Loads the caller's kind from the master database, which decides whether the
                // removal below happens.
                var userKind = this.GetLoggedInUser_UserKind();

                // Only built-in users, system administrators and company administrators remove
                // sessions. Any other caller still gets true, and nothing is deleted.
                if (
                    userKind == UserKindsEnum.BuiltIn ||
                    userKind == UserKindsEnum.SystemAdministrator ||
                    userKind == UserKindsEnum.CompanyAdministrator
                    )
                {
                    // Selects every session of the target user, whatever client they were opened
                    // from.
                    var mstSessions = _repository.Context.MstSessions.Where(p => p.MstUserSid == userSid).ToList();

                    if (mstSessions.Count > 0)
                    {
                        _repository.Context.MstSessions.RemoveRange(mstSessions);
                    }

                    // Called even when the list was empty.
                    _repository.Context.SaveChanges();
                }

                // true means the call ran to the end, not that any session was removed.
                return true;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }            
        }

        [HttpGet]
        public List<string> GetEligibleNumberOfUsers()
        {
            try
            {
                var computerSignature = ComputerSignature.Value();
                // First throws if the row with Id 3 is missing, and the outer catch turns that
                // into an HTTP error.
                var systemSetting = _repository.Context.MstSystemSettings.First(p => p.Id == 3);
                string setting = "0";
                if (systemSetting.VariableValue != null && systemSetting.VariableValue != "")
                {
                    try
                    {
                        // The stored value is decrypted with this machine's signature, so a value
                        // written on another machine is expected to fail here and fall back to
                        // "0".
                        var decryptedSignature = ComputerSignature.Decrypt(systemSetting.VariableValue, computerSignature);

                        // The count sits inside the decrypted text after the first 12 characters,
                        // and its length is the decrypted length minus the signature length. For a
                        // 20-character signature and 23 decrypted characters, setting is
                        // characters 12 to 14, and result joins the first 12 with the last 8,
                        // which must equal the signature again.
                        setting = decryptedSignature.Substring(12, decryptedSignature.Length - computerSignature.Length);
                        string result = decryptedSignature.Substring(0, 12) + decryptedSignature.Substring(12 + setting.Length);

                        int parsedCount;
                        // If the rebuilt signature differs from this machine's, or the middle part
                        // is not an integer, the license counts as 0.
                        if (computerSignature != result || !int.TryParse(setting, out parsedCount))
                        {
                            setting = "0";
                        }
                    }
                    catch (Exception)
                    {
                        setting = "0"; // that means there is no valid license
                    }
                }

                // The count is sent back as a string in a one-item list. A null or empty stored
                // value also gives "0".
                return new List<string>() { setting };
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public List<string> GetAvailableLicesesForUsers()
        {
            try
            {        
                // Despite the method name, this returns the number of licenses in use: active
                // users that are not built-in.
                int usedLicenses = _repository.Context.MstUsers.Where(p => p.IsBuiltIn == false && p.RecordState == (int)UserRecordStatesEnum.Active).Count();

                string countAsString = usedLicenses.ToString();

                return new List<string>() { countAsString };
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public IQueryable<MstSession> GetAllActiveUserSessions()
        {
            try
            {
                var userSid = this.User.Identity.GetUserId();

                // The query runs after the method returns, once Breeze has applied the client's
                // query options, so this catch only sees errors raised while building it. Sessions
                // of inactive users and of the user named "System" are left out.
                var query = _repository.MstSessions
                    .Include("MstUser")
                    .Where(p => p.MstUser.RecordState == (int)UserRecordStatesEnum.Active && p.MstUser.UserName != "System")
                    .Select(o => o);

                return query;
            }
            catch (Exception ex)
            {
                throw
                    ExceptionHelper
                        .ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public List<String> GetUnusedLicenseCount()
        {
            try
            {
                var computerSignature = ComputerSignature.Value();


                // Decodes the license count the same way as GetEligibleNumberOfUsers, with the
                // same fallback to "0".
                var systemSetting = _repository.Context.MstSystemSettings.First(p => p.Id == 3);
                string setting = "0";

                if (systemSetting.VariableValue != null && systemSetting.VariableValue != "")
                {
                    try
                    {
                        var decryptedSignature = ComputerSignature.Decrypt(systemSetting.VariableValue, computerSignature);

                        setting = decryptedSignature.Substring(12, decryptedSignature.Length - computerSignature.Length);
                        string result = decryptedSignature.Substring(0, 12) + decryptedSignature.Substring(12 + setting.Length);

                        int parsedCount;
                        if (computerSignature != result || !int.TryParse(setting, out parsedCount))
                        {
                            setting = "0";
                        }
                    }
                    catch (Exception)
                    {
                        setting = "0"; // that means there is no valid license
                    }
                }

                // Cannot fail, because setting is either "0" or a string that TryParse has already
                // accepted.
                var eligibleLicenseCount = int.Parse(setting);
                var usedLicenseCount = _repository.MstUsers.Count(p => p.RecordState == (int)UserRecordStatesEnum.Active && p.IsBuiltIn == false);
                // The result can be negative. A license for 10 with 12 active non-built-in users
                // gives "-2", and with no valid license it is minus the active user count.
                var unusedLicenseCount = eligibleLicenseCount - usedLicenseCount;
                return new List<string>() { unusedLicenseCount.ToString() };
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public List<MonitoringServiceModel> GetWindowsFolderList()
        {
            try
            {
                var response = new List<MonitoringServiceModel>();

                using (var db = new MasterDbContext())
                {
                    // Native folders come from the master database and are listed under the fixed
                    // code "NA" and name "Native". The company name is null when the related
                    // company is not loaded.
                    var nativeWindowsFolders = db.MstNativeWindowsFolders.Where(p => p.IsActive == true);
                    foreach (var nativeWindowsFolder in nativeWindowsFolders)
                    {
                        var windowsFolderMonitoringServiceModel = new MonitoringServiceModel
                        {
                            ComExternalApplicationCd = "NA",
                            ComExternalApplicationName = "Native",
                            ComMoniterdFolderId = nativeWindowsFolder.Id,
                            CompanyId = nativeWindowsFolder.MstCompanyId,
                            CompanyName = nativeWindowsFolder.MstCompany?.Name,
                            WindowsFolder = nativeWindowsFolder.WindowsFolder
                        };

                        response.Add(windowsFolderMonitoringServiceModel);
                    }

                    var mstCompanies = db.MstCompanies
                        .Where(p => p.RecordState == (int)CompanyRecordStatesEnum.Live);

                    // Materialized first, so the master query is finished before a company context
                    // is opened for each row.
                    var companies = mstCompanies.ToList();

                    foreach (var company in companies)
                    {
                        using (var companyDb = new CompanyDbContext())
                        {

                            // Points this fresh company context at the company's own database by
                            // name, using the "CompanyConnectionString" entry. It must happen
                            // before the first query on companyDb.
                            ConnectionTools.ChangeDatabase(
                                companyDb,
                                company.Database,
                                "",
                                "",
                                "",
                                false, "CompanyConnectionString", false
                            );

                            // Including ComExternalApplication is needed because its Name is read
                            // for each folder below.
                            var comExternalApplicationWindowsFolders = companyDb.ComExternalApplicationWindowsFolders
                                .Include("ComExternalApplication")
                                .Where(p => p.IsActive == true);

                            var comExternalApplicationWindowsFoldersList = comExternalApplicationWindowsFolders.ToList();
                            
                            foreach (var comExternalApplicationWindowsFolder in comExternalApplicationWindowsFoldersList)
                            {
                                var windowsFolderMonitoringServiceModel = new MonitoringServiceModel
                                {
                                    ComExternalApplicationCd = comExternalApplicationWindowsFolder.ComExternalApplicationCd,
                                    ComExternalApplicationName = comExternalApplicationWindowsFolder.ComExternalApplication.Name,
                                    ComMoniterdFolderId = comExternalApplicationWindowsFolder.Id,
                                    CompanyId = company.Id,
                                    CompanyName = company.Name,
                                    WindowsFolder = comExternalApplicationWindowsFolder.WindowsFolder
                                };

                                response.Add(windowsFolderMonitoringServiceModel);
                            }
                        }
                    }

                    // Folder paths are compared as exact strings. If any path occurs twice,
                    // whether in the master list or across companies, the whole call fails and no
                    // list is returned.
                    var duplicatesExists = response.GroupBy(d => d.WindowsFolder)
                        .Where(g => g.Count() > 1)
                        .SelectMany(g => g)
                        .ToList();

                    if (duplicatesExists.Count > 0)
                    {
                        throw new Exception("Duplicate Windows Folder found across different Company Databases");
                    }



                }

                return response;
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        public SaveResult SaveChanges(JObject saveBundle)
        {
            // The whole Breeze save bundle runs inside one TransactionScope, with the timeout
            // raised to one hour for large batches.
            var ts = new TransactionSettings
            {
                TransactionType = TransactionType.TransactionScope,
                Timeout = TimeSpan.FromHours(1)
            };

            try
            {
                var result = _repository.SaveChanges(saveBundle, ts);
                return result;
            }
            catch (Exception e)
            {
                // Any failure is reduced to one entity error carrying the exception's type name
                // and message, so the Breeze client gets a save failure rather than a plain HTTP
                // error.
                var eFEntityError = new EFEntityError(null, e.GetType().ToString(), e.Message, null);
                List<EntityError> lEErs = new List<EntityError>();

                lEErs.Add(eFEntityError);
                throw new EntityErrorsException("ExceptionMessage", lEErs);
            }
        }

        [AllowAnonymous]
        [HttpGet]
        public bool HasAnyCompanies()
        {
            try
            {
                // Anonymous, so the client can check before sign-in whether any company that is
                // not Offline exists.
                return _repository.MstCompanies.Any(p => p.RecordState != (int)CompanyRecordStatesEnum.Offline);
            }
            catch (Exception ex)
            {
                throw
                    ExceptionHelper
                        .ThrowHttpResponseException(ex);
            }
        }

        [HttpGet]
        public string GetMasterDatabaseName()
        {
            // Reads the database name from the repository context's connection, not from a
            // separate configuration value.
            string dbName = _repository.Context.Database.Connection.Database;
            return dbName;
        }
        #endregion

        [HttpGet]
        public IQueryable<AppModel.Master.MstCompany> GetAllCompanies()
        {
            var uSid = this.User.Identity.GetUserId();
            try
            {
                // Companies in the Offline state are hidden and the rest are sorted by name. The
                // query runs after return, so errors during execution happen outside this try
                // block.
                var mst = 
                    _repository.MstCompanies
                    .Where(p => p.RecordState != (int)CompanyRecordStatesEnum.Offline)
                    .OrderBy(x=>x.Name)
                    .Select(o => o);
                return mst;
            }
            catch (Exception ex)
            {
                throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Client'a datayı gönderen query
        /// </summary>
        [HttpGet]
        public IQueryable<MstUser> GetAllUsers()
        {
            var uSid = this.User.Identity.GetUserId();
            try
            {
                // Each user comes with its MstUserRoles and is not tracked, since this list is
                // only read.
                var mst = 
                    _repository.MstUsers
                        .AsNoTracking()
                        .Include(x => x.MstUserRoles)
                        .Select(o => o);
                return mst;
            }
            catch (Exception ex)
            {
                throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>
        /// Client'a datayı gönderen query
        /// </summary>
        [HttpGet]
        public IQueryable<MstSystemSetting> GetAllMstSystemSettings()
        {
            var uSid = this.User.Identity.GetUserId();
            try
            {
                var mst =
                    _repository.MstSystemSettings
                        .AsNoTracking()
                        .Select(o => o);
                return mst;
            }
            catch (Exception ex)
            {
                throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        [HttpPost]
        public void StartArchiving2()
        {
            try
            {
                // Only Live companies are archived. They are loaded untracked and in full before
                // the loop, so no master query stays open while company databases are used.
                var companies = _repository.Context.MstCompanies.AsNoTracking()
                    .Where(p => p.RecordState == (int)CompanyRecordStatesEnum.Live).ToList();
                foreach (var company in companies)
                {
                    var companyRepository = new CompanyRepository();
                    try
                    {
                        // The last argument here is true, whereas GetWindowsFolderList passes
                        // false when it switches a company database.
                        ConnectionTools.ChangeDatabase(
                            companyRepository.Context,
                            company.Database,
                            "",
                            "",
                            "",
                            false,
                            "CompanyConnectionString",
                            true
                        );
                        // The connection is opened explicitly before archiving, and the finally
                        // block below closes it.
                        companyRepository.Context.Database.Connection.Open();

                        companyRepository.StartArchiving();
                    }
                    finally
                    {
                        // Runs even if ChangeDatabase or the archiving throws, so each company's
                        // connection and context are released. The exception still ends the loop,
                        // and the companies after it are not archived.
                        companyRepository.Context.Database.Connection.Close();
                        companyRepository.Context.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging is on only when the WriteArchiveLog app setting reads "true", in any
                // letter case. A missing setting gives null and skips it.
                var writeArchiverLog = Convert.ToString(ConfigurationManager.AppSettings["WriteArchiveLog"])?.ToLower();
                if (writeArchiverLog != null && writeArchiverLog == "true")
                {
                    string serverWorkingFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                    var destinationFullFileName = Path.Combine(serverWorkingFolder, "archLogs");
                    if (!Directory.Exists(destinationFullFileName))
                    {
                        Directory.CreateDirectory(destinationFullFileName);
                    }

                    // One log file per day is named from the server's local date, and each failure
                    // is appended with its message and stack trace.
                    destinationFullFileName = Path.Combine(destinationFullFileName, DateTime.Now.ToString("yyyyMMdd") + ".log");
                    File.AppendAllText(destinationFullFileName, ex.Message + "\n" + ex.StackTrace);

                }

                throw
                    ExceptionHelper
                        .ThrowHttpResponseException(ex);
            }

        }

        [HttpPost]
        public void StartArchiving()
        {

        }

        /// <summary>
        /// Client'a datayı gönderen query
        /// </summary>
        [HttpGet]
        public IQueryable<MstRole> GetAllRoles()
        {
            var uSid = this.User.Identity.GetUserId();
            try
            {
                // Roles are returned as a query so Breeze can apply the client's filters before it
                // runs.
                var mst = 
                    _repository.MstRoles
                    .Select(o => o);
                return mst;
            }
            catch (Exception ex)
            {
                throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
        /// <summary>
        /// Client'a datayı gönderen query
        /// </summary>
        [HttpGet]
        public IQueryable<MstUserRole> GetAllUserRoles()
        {
            var uSid = this.User.Identity.GetUserId();
            try
            {
                var mst =
                    _repository.MstUserRoles
                    .Select(o => o);
                return mst;
            }
            catch (Exception ex)
            {
                throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
        /// <summary>
        /// Client'a datayı gönderen query
        /// </summary>
        [HttpGet]
        public IQueryable<MstGroup> GetAllGroups()
        {
            var uSid = this.User.Identity.GetUserId();
            try
            {
                var mst =
                    _repository.MstGroups
                    .Select(o => o);
                return mst;
            }
            catch (Exception ex)
            {
                throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }

}
