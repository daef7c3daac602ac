/*
 * Several authorized Web API controllers read data from a per-company database. Each controller
 * owns its own CompanyRepository. Its Initialize override looks up the company named by the
 * companyId route value in the master database and points that repository at the company's
 * database before any action runs. The OData controllers return notes, notifications, users and
 * audit entries as queryables, so EnableQuery can apply the client's query options on top. The
 * preview controller picks one of several paths by document class, extension, version and archive
 * state. It returns task HTML, raw html/txt content, a freshly generated preview, or the stored
 * preview, and for a current version with an empty stored preview it saves the newly generated
 * one.
 */
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Breeze.ContextProvider;
using Breeze.WebApi2;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using System;
using AppApi.Models;
using Microsoft.AspNet.Identity;
using System.Security.Claims;
using System.Collections.Generic;
using System.Web;
using System.IO;
using Z.EntityFramework.Extensions;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Net;
using AppUow.Master;
using AppModel.Master;
using AppUow.Archive;
using AppModel.Archive;
using AppApi.Helpers;
using Newtonsoft.Json;
using System.Text;
using MsgReader.Outlook;
using Z.EntityFramework.Plus;

namespace AppApi.Controllers
{
    /// <summary>
    /// Exposes notes as PseudoComNotice rows so they share one shape with the notifications set.
    /// </summary>
    [Authorize]
    public class ComNotesController : ODataController
    {
        /// <summary>
        /// Created unbound; Initialize must call SetDatabase on it before any query is built, or
        /// queries would not target the company's database.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Resolves the tenant database for every request before the action runs. A missing
        /// companyId route value converts to 0, and a non-numeric one makes Convert.ToInt64 throw.
        /// A company that is not found, or whose RecordState is 0, ends the request with 400
        /// SPECIFIED_COMPANY_IS_NOT_LIVE instead of reaching the action.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string database = null;
            using (var ctx = new MasterDbContext())
            {
                // The ?. operator yields null both when no row matches and when the row's Database
                // is null, so both cases take the error path below.
                database = ctx.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;
                if (database == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }

            }
            // This runs only after the master lookup succeeded, so the repository is never bound
            // to a null database name.
            _repository.SetDatabase(database);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>The notes of a document or folder (ComDocumentId or ComFolderId; both empty: all), as the client's notice grids read them.</summary>
        [EnableQuery]
        public IQueryable<PseudoComNotice> Get(long? comDocumentId = null, long? comFolderId = null)
        {
            // A null parameter switches its filter off, and when both are given a note must match
            // both. For a note with ComDocumentId 5 and no folder, ObjectKind is 1, ObjectId is 5
            // and ObjectNamePath comes from the document's folder. For a folder note with
            // ComFolderId 9, ObjectKind is 2 and ObjectId is 9. The query stays IQueryable, so
            // OData options are added to the same database query.
            return _repository.ComNotes.AsNoTracking()
                .Where(p => (comDocumentId == null || p.ComDocumentId == comDocumentId) && (comFolderId == null || p.ComFolderId == comFolderId))
                .Select(p => new PseudoComNotice
                {
                    Id = p.Id,
                    NoticeType = (int)AppModel.NoticeTypeEnum.Note,
                    ObjectKind = p.ComDocumentId != null ? 1 : 2,
                    ObjectId = p.ComDocumentId ?? p.ComFolderId ?? 0,
                    ObjectName = p.ComDocumentId != null ? p.ComDocument.Name : p.ComFolder.Name,
                    ObjectNamePath = p.ComDocumentId != null ? p.ComDocument.ComFolder.NamePath : p.ComFolder.NamePath,
                    ComIconId = p.ComDocumentId != null ? (long?)null : p.ComFolder.ComIconId,
                    ComDocumentClassId = p.ComDocumentId != null ? (long?)p.ComDocument.ComDocumentClassId : null,
                    MemoText = p.MemoText,
                    TriggerDateTime = p.CreatedDateTime,
                    ComUserSid = p.CreatedByComUserSid,
                    ComUserName = p.CreatedByComUser.UserName,
                    ComNoteId = p.Id
                });
        }
    }

    /// <summary>The notifications of a document or folder, as the client's notice grids read them (OData set ComNotifications).</summary>
    [Authorize]
    public class ComNotificationsController : ODataController
    {
        /// <summary>
        /// Bound to the company database by Initialize before Get runs.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Same tenant resolution as in the notes controller: the companyId route value is looked
        /// up in the master database, and a missing or RecordState-0 company returns 400.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string database = null;
            using (var ctx = new MasterDbContext())
            {
                database = ctx.MstCompanies.AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;
                if (database == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }
            }
            _repository.SetDatabase(database);
        }

        /// <summary>
        /// Uses the same projection as notes so clients can handle both sets alike. TriggerDateTime
        /// comes from EventStartDate, and the user fields come from ComUserSid and ComUser rather
        /// than from a creator. ComNotificationId is filled where notes fill ComNoteId, so a merged
        /// row shows its source both by NoticeType and by which of the two ids is set.
        /// </summary>
        [EnableQuery]
        public IQueryable<PseudoComNotice> Get(long? comDocumentId = null, long? comFolderId = null)
        {
            return _repository.ComNotifications.AsNoTracking()
                .Where(p => (comDocumentId == null || p.ComDocumentId == comDocumentId) && (comFolderId == null || p.ComFolderId == comFolderId))
                .Select(p => new PseudoComNotice
                {
                    Id = p.Id,
                    NoticeType = (int)AppModel.NoticeTypeEnum.Notification,
                    ObjectKind = p.ComDocumentId != null ? 1 : 2,
                    ObjectId = p.ComDocumentId ?? p.ComFolderId ?? 0,
                    ObjectName = p.ComDocumentId != null ? p.ComDocument.Name : p.ComFolder.Name,
                    ObjectNamePath = p.ComDocumentId != null ? p.ComDocument.ComFolder.NamePath : p.ComFolder.NamePath,
                    ComIconId = p.ComDocumentId != null ? (long?)null : p.ComFolder.ComIconId,
                    ComDocumentClassId = p.ComDocumentId != null ? (long?)p.ComDocument.ComDocumentClassId : null,
                    MemoText = p.MemoText,
                    TriggerDateTime = p.EventStartDate,
                    ComUserSid = p.ComUserSid,
                    ComUserName = p.ComUser.UserName,
                    ComNotificationId = p.Id
                });
        }
    }


    /// <summary>
    /// OData set of the company's users, with lookup by Sid as the key.
    /// </summary>
    [Authorize]
    public class ComUsersController : ODataController
    {
        /// <summary>
        /// Bound to the company database by Initialize before either Get overload runs.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Same tenant resolution as in the other controllers; a missing or RecordState-0 company
        /// stops the request with 400.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string database = null;
            using (var ctx = new MasterDbContext())
            {
                database = ctx.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;
                if (database == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }

            }
            _repository.SetDatabase(database);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns every user of the company database as a queryable, so EnableQuery applies the
        /// OData filter, sort and paging in the database query.
        /// </summary>
        [EnableQuery]
        public IQueryable<ComUser> Get(ODataQueryOptions<ComUser> options)
        {
            var filteredScan = _repository.ComUsers.Select(cu => cu);
            return filteredScan;
        }

        /// <summary>
        /// The key is the string Sid. SingleResult wraps the filtered query so EnableQuery can
        /// apply $select or $expand to the one matching row.
        /// </summary>
        [EnableQuery]
        public SingleResult<ComUser> Get([FromODataUri] string key)
        {
            var filteredScan = _repository.ComUsers.Where(p => p.Sid == key);
            return SingleResult.Create(filteredScan);
        }

    }

    /// <summary>
    /// OData set of audit entries, flattened into PseduoComAuditEntry rows.
    /// </summary>
    [Authorize]
    public class ComAuditEntriesController : ODataController
    {
        /// <summary>
        /// Bound to the company database by Initialize before Get runs.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Same tenant resolution as in the other controllers; a missing or RecordState-0 company
        /// stops the request with 400.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string database = null;
            using (var ctx = new MasterDbContext())
            {
                database = ctx.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;
                if (database == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }

            }
            _repository.SetDatabase(database);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The projection copies the actor's user name and the activity type name from navigation
        /// properties onto flat fields, so OData queries can filter and sort on them. The audit
        /// object id columns are copied unchanged. No rows are filtered here; every restriction
        /// comes from the OData query options.
        /// </summary>
        [EnableQuery]
        public IQueryable<PseduoComAuditEntry> Get(ODataQueryOptions<PseduoComAuditEntry> options)
        {
          
            var q = _repository.ComAuditEntries.AsNoTracking().Select(aud => new PseduoComAuditEntry()
            {
                Id = aud.Id,
                ActorSid = aud.ActorSid,
                ActorUserName = aud.Actor.UserName,
                AuditDateTime = aud.AuditDateTime,
                ComActivityTypeId = aud.ComActivityTypeId,
                ComActivityTypeName = aud.ComActivityType.Name,

                AuditObjectUserSid = aud.AuditObjectUserSid,
                AuditObjectRoleSid = aud.AuditObjectRoleSid,
                AuditObjectGroupId = aud.AuditObjectGroupId,
                AuditObjectFolderRoleId = aud.AuditObjectFolderRoleId,
                AuditObjectFolderId = aud.AuditObjectFolderId,
                AuditObjectFolderId2 = aud.AuditObjectFolderId2,
                AuditObjectFolderId3 = aud.AuditObjectFolderId3,
                AuditObjectDocumentId = aud.AuditObjectDocumentId,
                AuditObjectArchiveDatabaseId = aud.AuditObjectArchiveDatabaseId,

                Description = aud.Description,
                AutoTimeStamp = aud.AutoTimeStamp
            });


            return q;
        }
        
    }

    /// <summary>
    /// Plain Web API controller that returns the preview bytes of one document version.
    /// </summary>
    [Authorize]
    public class DownloadDocumentPreview2Controller : ApiController
    {
        /// <summary>
        /// Bound to the company database by Initialize. Writes in Post go through this repository's
        /// context even when the document is read from an archive database.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Same tenant resolution as the OData controllers; a missing or RecordState-0 company
        /// stops the request with 400.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string database = null;
            using (var ctx = new MasterDbContext())
            {
                database = ctx.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;
                if (database == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }
            }
            _repository.SetDatabase(database);
        }

        /// <summary>
        /// other is the ComDocumentVersion id, and timespanoffset is passed to the task content and
        /// document content helpers. The branches are tried in order: task class, html/txt,
        /// archived or older version, previewable extension on the current version, and finally the
        /// stored preview for any other extension. Several paths write temporary files under a GUID
        /// folder in the ServerWorkingFolder setting.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Post(long other, double timespanoffset)
        {
            FileDownloadModel model;
            // Starts as the company database connection. For archived documents it is replaced
            // below, and every later content or preview read uses this string.
            var connectionString = _repository.Context.Database.Connection.ConnectionString;

            // The attributes and their ComAttribute are loaded eagerly so the archive location
            // attribute can be found by name without lazy loading.
            var version = _repository.Context.ComDocumentVersions.AsNoTracking()
                .Include("ComDocument")
                .Include("ComDocument.ComDocumentAttributes")
                .Include("ComDocument.ComDocumentAttributes.ComAttribute")
                .FirstOrDefault(p => p.Id == other);

            var comDocument = version.ComDocument;
            // Runs the view check for the document's folder before any content is fetched.
            DocumentUploadDownloadHelper.CheckContentView(_repository, comDocument.ComFolderId);
            //in case of an old document, we need to use the archive database
            if (comDocument.ObjectState == (int)AppModel.ObjectStatesEnum.Archived)
            {
                // First throws if an archived document lacks this attribute, so archived documents
                // must carry it; its StringValue names the database to switch to.
                ComDocumentAttribute documentAttribute = comDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT ARCHIVE LOCATION");
                // This context is only used to build a connection string aimed at the archive
                // database; no queries run through it.
                var ctx = new ArchiveDbContext();
                ConnectionTools.ChangeDatabase(
                ctx,
                documentAttribute.StringValue,
                "",
                "",
                "", false, "CompanyConnectionString");
                connectionString = ctx.Database.Connection.ConnectionString;
            }
            // Reloads the document with all of its versions, its class and its extension, which
            // the branches below need.
            ComDocument document = _repository.Context.ComDocuments
                .Include("ComDocumentVersions")
                .Include("ComDocumentClass")
                .Include("ComDocumentExtension")
                .First(p => p.Id == comDocument.Id);
            // First cannot fail here, because the requested version belongs to this document.
            // latestVersion is the one with the highest DocumentVersion number.
            ComDocumentVersion latestVersion = document.ComDocumentVersions.OrderByDescending(p => p.DocumentVersion).First();

            //Task defintion is a special kind.Construct a style html file to display information
            if (document.ComDocumentClass.ActionOnModification == (byte)AppModel.ActionOnModificationEnum.Task)
            {
                // Builds the task's HTML and writes it as UTF-8 to task.html inside a new GUID
                // folder.
                var content = _repository.GetTaskContent(document, true, timespanoffset);
                var arr = Encoding.UTF8.GetBytes(content);
                var workingFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                var folderName = Path.Combine(workingFolder, System.Guid.NewGuid().ToString());
                Directory.CreateDirectory(folderName);
                var fileName = Path.Combine(folderName, "task.html");
                var fs = new FileStream(fileName, FileMode.Create);
                fs.Write(arr, 0, arr.Length);
                // Write leaves the stream positioned at its end, and StreamContent reads from the
                // current position, so without this rewind the response body would be empty.
                fs.Seek(0, SeekOrigin.Begin);
                var response = new FileHttpResponseMessage(folderName)
                {
                    Content = new StreamContent(fs)
                };
                return response;
            }

            //just return the original html file
            if (string.Equals(document.ComDocumentExtension.Name.ToLower(), ".html", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".txt", StringComparison.OrdinalIgnoreCase))
            {
                string fileName;
                // A false return means the content could not be found for version id other, and
                // the request answers 404.
                if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, connectionString,
                        other, timespanoffset,
                        null, out model, out fileName))
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                }

                // A null fileName means the content is streamed straight from model.Content. A
                // non-null value is used as a folder name and passed to FileHttpResponseMessage.
                if (fileName == null)
                {
                    var context = HttpContext.Current;
                    // The length is set on the underlying ASP.NET response, and buffering is
                    // turned off so the content streams out instead of being held in memory.
                    context.Response.AddHeader("Content-Length", model.ContentLength.ToString());
                    context.Response.BufferOutput = false;
                    var msg = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(model.Content) };
                    return msg;
                }
                else
                {
                    var folderName = fileName;
                    //if its an html we need to zip it first, because it has images
                    var response = new FileHttpResponseMessage(folderName)
                    {
                        Content = new StreamContent(model.Content)
                    };
                    return response;
                }

            }

            //for all other extensions just return the preview. if the version requested is not the latest version, we have to generate a new preview
            if (comDocument.ObjectState == (int)AppModel.ObjectStatesEnum.Archived || latestVersion.DocumentVersion > version.DocumentVersion)
            {
                // The same 18 extensions are checked again below for current versions; only these
                // are sent through DocumentHelper.GeneratePreview.
                if (string.Equals(document.ComDocumentExtension.Name.ToLower(), ".msg", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".eml", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".pdf", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".docx", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".doc", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".rtf", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xlsx", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xls", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".ods", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xps", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".bmp", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpg", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpeg", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".png", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".emf", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".wmf", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tif", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tiff", StringComparison.OrdinalIgnoreCase))
                {
                    string fileName;
                    // Fetches the content of the requested version itself, not the latest one,
                    // using the archive connection when the document is archived.
                    if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, connectionString, other, timespanoffset, null, out model, out fileName))
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                    }

                    var workingFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                    var folderName = Path.Combine(workingFolder, System.Guid.NewGuid().ToString());
                    Directory.CreateDirectory(folderName);
                    // The file is named after the document's cleaned name inside a fresh GUID
                    // folder, so concurrent requests do not collide.
                    var docFileName = Path.Combine(folderName, CompanyRepository.GetCleanFileName(comDocument.Name));
                    // Shortens the path while keeping the extension. For a 300-character path
                    // ending in .pdf, the part before the dot is 296 characters, more than 259
                    // minus 4, so it is cut to 255 characters and .pdf is appended, giving 259. A
                    // path with no dot is left as it is.
                    if (docFileName.Length > 259)
                    {
                        int i = docFileName.LastIndexOf(".");
                        if (i > -1)
                        {
                            var extensionPart = docFileName.Substring(i);
                            var otherPart = docFileName.Substring(0, docFileName.Length - extensionPart.Length);
                            if (otherPart.Length > 259 - extensionPart.Length)
                            {
                                docFileName = otherPart.Substring(0, 259 - extensionPart.Length) + extensionPart;
                            }
                        }
                    }
                    var fs = new FileStream(docFileName, FileMode.Create);
                    // The stream is closed before preview generation, so the file on disk is
                    // complete when GeneratePreview opens it.
                    model.Content.CopyTo(fs);
                    fs.Close();

                    // GeneratePreview receives empty key and value lists; in the regeneration path
                    // for current versions, the same lists are then passed to the attribute sync.
                    List<string> attributeKeys = new List<string>();
                    List<string> attributeValues = new List<string>();
                    var generatedPreviewFolderName = Path.Combine(folderName, System.Guid.NewGuid().ToString());
                    Directory.CreateDirectory(generatedPreviewFolderName);
                    // The preview goes into a separate GUID subfolder, and the returned byte array
                    // is what gets sent to the client.
                    var content = DocumentHelper.GeneratePreview(docFileName, generatedPreviewFolderName, attributeKeys, attributeValues);

                    var context = HttpContext.Current;
                    context.Response.AddHeader("Content-Length", content.Length.ToString());
                    context.Response.BufferOutput = false;
                    // FileMode.Create truncates the copied original, so the temporary file now
                    // holds the preview bytes. It is rewound so the whole preview streams out. In
                    // this path the preview is not written back to the database.
                    var fs3 = new FileStream(docFileName, FileMode.Create);
                    fs3.Write(content, 0, content.Length);
                    fs3.Flush();
                    fs3.Seek(0, SeekOrigin.Begin);
                    var response = new FileHttpResponseMessage(folderName)
                    {
                        Content = new StreamContent(fs3)
                    };
                    return response;
                }
                else
                {
                    // Extensions outside the list cannot be regenerated, so the stored preview is
                    // read for the requested version id, and a missing one returns 404.
                    if (!DocumentUploadDownloadHelper.GetDocumentPreview(connectionString, other, out model))
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                    }

                    var context = HttpContext.Current;
                    context.Response.AddHeader("Content-Length", model.ContentLength.ToString());
                    context.Response.BufferOutput = false;
                    var msg = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(model.Content) };
                    return msg;
                }
            }

            // Reached only for a non-archived document whose requested version is not older than
            // the latest.
            if (string.Equals(document.ComDocumentExtension.Name.ToLower(), ".msg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".eml", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".pdf", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".docx", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".doc", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".rtf", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xlsx", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xls", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".ods", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".xps", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".bmp", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".jpeg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".png", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".emf", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".wmf", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tif", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(document.ComDocumentExtension.Name.ToLower(), ".tiff", StringComparison.OrdinalIgnoreCase))
            {
                // Unlike the other paths, a missing preview here answers 200 with an empty body
                // and Content-Length 0 instead of 404.
                if (!DocumentUploadDownloadHelper.GetDocumentPreview(connectionString, other, out model))
                {
                    var context = HttpContext.Current;
                    context.Response.AddHeader("Content-Length", "0");
                    context.Response.BufferOutput = false;
                    var msg = new HttpResponseMessage(HttpStatusCode.OK);
                    return msg;
                }

                //if the preview is not generated because the doc is corrupted or if the protected pdf doesnt have a preview for files before 3.0.4, try to generate the preview.
                if (model.ContentLength == 0)
                {
                    string fileName;
                    if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, connectionString, other, timespanoffset, null, out model, out fileName))
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
                    }

                    var workingFolder = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                    var folderName = Path.Combine(workingFolder, System.Guid.NewGuid().ToString());
                    Directory.CreateDirectory(folderName);
                    var docFileName = Path.Combine(folderName, CompanyRepository.GetCleanFileName(comDocument.Name));
                    if (docFileName.Length > 259)
                    {
                        int i = docFileName.LastIndexOf(".");
                        if (i > -1)
                        {
                            var extensionPart = docFileName.Substring(i);
                            var otherPart = docFileName.Substring(0, docFileName.Length - extensionPart.Length);
                            if (otherPart.Length > 259 - extensionPart.Length)
                            {
                                docFileName = otherPart.Substring(0, 259 - extensionPart.Length) + extensionPart;
                            }
                        }
                    }
                    var fs = new FileStream(docFileName, FileMode.Create);
                    model.Content.CopyTo(fs);
                    fs.Close();

                    List<string> attributeKeys = new List<string>();
                    List<string> attributeValues = new List<string>();
                    var generatedPreviewFolderName = Path.Combine(folderName, System.Guid.NewGuid().ToString());
                    Directory.CreateDirectory(generatedPreviewFolderName);
                    var content = DocumentHelper.GeneratePreview(docFileName, generatedPreviewFolderName, attributeKeys, attributeValues);

                    //save the document after repopulating its attributes
                    const string sqlStatement2 =
                        @"UPDATE ComDocumentVersionBlob
                                    SET DocumentPreview = @previewContent
                                    WHERE id = @id;";
                    using (var fs2 = new FileStream(docFileName, FileMode.Open))
                    {
                        List<SqlParameter> parameters = new List<SqlParameter>
                      {
                          new SqlParameter("@id", latestVersion.Id),                       
                          new SqlParameter("@previewContent", content)
                      };

                        _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sqlStatement2, parameters.ToArray());
                    }
                    // Runs after the preview is stored and passes the keys and values collected by
                    // GeneratePreview to
                    // DataHelper.SyncComDocumentAttributesOverwriteForOldDocuments for this
                    // document.
                    DataHelper.SyncComDocumentAttributesOverwriteForOldDocuments(_repository, comDocument, attributeKeys, attributeValues);

                    var context = HttpContext.Current;
                    context.Response.AddHeader("Content-Length", content.Length.ToString());
                    context.Response.BufferOutput = false;
                    // Truncates the copied original and replaces it with the preview bytes, then
                    // rewinds so the full preview is streamed.
                    var fs3 = new FileStream(docFileName, FileMode.Create);
                    fs3.Write(content, 0, content.Length);
                    fs3.Flush();
                    fs3.Seek(0, SeekOrigin.Begin);
                    var response = new FileHttpResponseMessage(folderName)
                    {
                        Content = new StreamContent(fs3)
                    };
                    return response;
                }

                {
                    // A stored preview with content is streamed as it is, with its length set on
                    // the ASP.NET response.
                    var context = HttpContext.Current;
                    context.Response.AddHeader("Content-Length", model.ContentLength.ToString());
                    context.Response.BufferOutput = false;
                    var msg = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(model.Content) };
                    return msg;
                }
            }

            // Last path: the current version of a non-archived document whose extension is neither
            // html/txt nor previewable. The stored preview is returned, or 404 if there is none.
            if (!DocumentUploadDownloadHelper.GetDocumentPreview(connectionString, other, out model))
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
            }

            {
                // The stored preview is streamed without buffering, with its length taken from the
                // model.
                var context = HttpContext.Current;
                context.Response.AddHeader("Content-Length", model.ContentLength.ToString());
                context.Response.BufferOutput = false;
                var msg = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(model.Content) };
                return msg;
            }
        }

    }
}
