/*
 * Implements a per-company Web API controller for uploading a document into a folder and
 * downloading its newest stored version. Initialize resolves the company from the route and points
 * the shared repository at that company's database before any action runs. Dispose releases the
 * repository's context when the controller goes away. Get checks access, then streams the latest
 * version's content straight from SQL Server through a reader that stays open after GetFileByName
 * returns. Post saves the multipart upload to a working folder, then creates the document, its
 * related rows, attributes, audit entries, version and blob inside one database transaction, and
 * reports any failure as a 400 carrying the innermost exception message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web;
using Newtonsoft.Json;
using Microsoft.AspNet.Identity;
using System.Data.Entity;
using MsgReader;
using AppUow.Company;
using AppUow.Helpers;
using AppApi.Models;
using AppApi.Providers;
using AppApi.Helpers;
using Newtonsoft.Json.Linq;
using AppModel.Master;
using AppUow.Master;
using AppModel;
using AppModel.Company;

namespace AppApi.Controllers
{
    [Authorize]
    [AuthorizeSession]
    public class UploadDocument2Controller : ApiController
    {
        /// <summary>
        /// Created with the controller, pointed at the company database in Initialize, and disposed
        /// in Dispose; every action reads and writes through it.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            // A missing companyId route value converts to 0, so the lookup below then finds a
            // company only if one has Id 0.
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);

            string database = null;
            using (var db = new MasterDbContext())
            {
                // Only a company whose RecordState is Live yields a database name; any other
                // state, or no such company, leaves database null.
                database = db.MstCompanies.AsNoTracking().AsNoTracking()
                    .FirstOrDefault(p => p.Id == companyId && p.RecordState == (int)CompanyRecordStatesEnum.Live)?.Database;
                if (database == null)
                {
                    // Throwing HttpResponseException here ends the request with this 400 before
                    // any action runs, so actions can assume the repository is bound to a live
                    // company.
                    var resp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(resp);
                }
            }
            // Must run before any action touches _repository, since it selects which company
            // database the context works on.
            _repository.SetDatabase(database);
        }

        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal is the repository context released; the finalizer path
            // skips it.
            if (disposing)
                _repository.Context.Dispose();
            base.Dispose(disposing);
        }

        [System.Web.Http.HttpGet]
        public HttpResponseMessage Get(long other)
        {
            // Runs before any file data is read, so whatever it decides about viewing this
            // document comes ahead of the lookup and the 404.
            DocumentUploadDownloadHelper.CheckDocumentContentView(_repository, other);
            FileDownloadModel file;
            // A false result means the document has no version with a blob row, and the client
            // gets 404 with the text "Invalid ID".
            if (!GetFileByName(other, out file))
                return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");

            // The length comes from DATALENGTH in the query, so the header is known before any
            // content bytes are read from the stream.
            HttpContext.Current.Response.AddHeader("Content-Length", file.ContentLength.ToString());

            // With output buffering off, ASP.NET sends the content as it is read instead of
            // holding the whole file in memory first.
            HttpContext.Current.Response.BufferOutput = false;


            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(file.Content)
            };

            return response;
        }

        /// <summary>
        /// Looks up a document's highest DocumentVersion and, when found, returns its name, byte
        /// length and a stream over its content that still holds the open reader and connection;
        /// the caller takes ownership of them through file.Content.
        /// </summary>
        public bool GetFileByName(long id, out FileDownloadModel file)
        {
            // A separate SqlConnection is used, not the context's own, because it must outlive
            // this method while the content is streamed.
            var connection = new SqlConnection(_repository.Context.Database.Connection.ConnectionString);
            connection.Open();
            try
            {
                // ORDER BY DocumentVersion DESC with TOP 1 picks the newest version; the inner
                // joins drop versions that have no blob row or no document row.
                const string sql = @"SELECT top 1 ComDocument.Name,
                    DATALENGTH (ComDocumentVersionBlob.DocumentContent) as content_length,
                 ComDocumentVersionBlob.DocumentContent
                FROM ComDocumentVersion
                JOIN ComDocumentVersionBlob ON ComDocumentVersionBlob.Id = ComDocumentVersion.Id
                JOIN ComDocument ON ComDocument.Id = ComDocumentVersion.ComDocumentId
                WHERE ComDocumentVersion.ComDocumentId = @id ORDER BY ComDocumentVersion.DocumentVersion Desc;";



                var cmd = new SqlCommand(sql, connection);
                var param = new SqlParameter("id", System.Data.SqlDbType.BigInt); param.Value = id;
                cmd.Parameters.Add(param);

                // SequentialAccess lets the blob be read as a stream but forces the columns to be
                // read in order 0, 1, 2; CloseConnection closes the connection when the reader is
                // closed, which ties the connection's life to the returned stream.
                var reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult | System.Data.CommandBehavior.SingleRow | System.Data.CommandBehavior.SequentialAccess
                    | System.Data.CommandBehavior.CloseConnection);

                if (!reader.Read())
                {
                    // Disposing the reader also closes the connection because of CloseConnection;
                    // nulling it then keeps the finally block from disposing it a second time.
                    reader.Dispose();

                    connection = null;
                    file = null;
                    return false;
                }

                // Name and length are read before the content column, as SequentialAccess
                // requires.
                var fileName = reader.GetString(0);
                var contentLength = reader.GetInt64(1);
                // Column 2 is the blob; the reader is handed over open, so the connection stays
                // open until whoever consumes the stream closes it.
                var content = new SqlStreamDownload(reader, 2);

                file = new FileDownloadModel
                {
                    FileName = fileName,
                    ContentLength = contentLength,
                    Content = content
                };

                // Nulling the connection on success stops the finally block from closing it under
                // the still-open reader.
                connection = null;
                return true;
            }
            finally
            {
                // Reached with a live connection only when something throws before ownership
                // passes to the reader.
                if (connection != null)
                    connection.Dispose();
            }
        }


        /// <summary>
        /// Handles one multipart upload. Every failure, including a non-multipart body and a
        /// rollback, ends in the outer catch and comes back as 400 with the innermost exception
        /// message.
        /// </summary>
        public async Task<HttpResponseMessage> Post()
        {
            try
            {
                var userId = HttpContext.Current.User.Identity.GetUserId();
                var userName = HttpContext.Current.User.Identity.GetUserName();
                var rootWorkingPath = "uploads";
                var originalServerFullPath = System.Web.HttpContext.Current.Server.MapPath("~/" + rootWorkingPath);
                var absoluteUri = Request.RequestUri.AbsoluteUri.Replace(Request.RequestUri.AbsolutePath, String.Empty);

                if (Request.Content.IsMimeMultipartContent())
                {
                    // Multipart parts are written as temporary files under this folder from the
                    // registry setting, and the folder is created first if it is missing.
                    var serverWorkingPath = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                    if (!System.IO.Directory.Exists(serverWorkingPath))
                    {
                        System.IO.Directory.CreateDirectory(serverWorkingPath);
                    }
                    var streamProvider = new MultipartFormDataStreamProvider(serverWorkingPath);
                    // The request's context is carried over the await (ASP.NET on IIS restores it there, Mono's does not).
                    var httpContext = HttpContext.Current;
                    // After this await, every part of the body has been saved to a temporary file
                    // under serverWorkingPath.
                    await Request.Content.ReadAsMultipartAsync(streamProvider);
                    HttpContext.Current = httpContext;

                    // Each path through the body below either returns the success response or
                    // throws, so only the first part is processed; the null at the end is returned
                    // only when the body has no parts.
                    foreach (var file in streamProvider.Contents)
                    {
                        long newComDocumentId = 0;
                        long newComDocumentVersionId = 0;
                        long sizefile = 0;
                        string filename = "";

                        // The connection is opened by hand so the EF context leaves it open across
                        // the many SaveChanges calls and the transaction begun on the next lines.
                        _repository.Context.Database.Connection.Open();
                        // A CommandTimeout of 0 means no timeout, which lets large blob inserts
                        // run for as long as they need.
                        _repository.Context.Database.CommandTimeout = 0;
                        var transaction = _repository.Context.Database.BeginTransaction();
                        try
                        {
                            var o = new UploadState();



                            var fileData = streamProvider.FileData[0];
                            filename = fileData.Headers.ContentDisposition.FileName;
                            // The Content-Disposition file name arrives wrapped in quotes, and
                            // Substring drops the first and last character, so "\"a.msg\"" becomes
                            // "a.msg".
                            filename = filename.Substring(1, filename.Length - 2);

                            var tmpFileName = fileData.LocalFileName;
                            var extFileName = Path.GetExtension(filename);
                            if (extFileName != null)
                            {
                                // The temporary file is renamed to carry the upload's extension,
                                // because the preview step and FileInfo.Extension below decide
                                // what to do from the file name on disk.
                                tmpFileName = fileData.LocalFileName + extFileName;
                                File.Move(fileData.LocalFileName, tmpFileName);
                            }


                            o.comDocumentClassId = Convert.ToInt64(HttpContext.Current.Request.Params["ComDocumentClassId"]);
                            o.comDocumentClass = _repository.Context.ComDocumentClasses.AsNoTracking()
                                .FirstOrDefault(p => p.Id == o.comDocumentClassId);
                            // An unknown document class aborts the upload before any row is
                            // written.
                            if (o.comDocumentClass == null)
                                throw new Exception("Specified DocumentClass does not exist!");

                            o.parentComDocument = null;


                            o.comFolderId = Convert.ToInt64(HttpContext.Current.Request.Params["ComFolderId"]);
                            // The folder counts only if it also has a row in ComFoldersLive; a
                            // missing folder and a forbidden one both end in the same error
                            // message.
                            o.comFolder = (from x in (_repository.ComFolders.AsNoTracking())
                                          join y in _repository.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                          select new { x, y }).Where(p => p.x.Id == o.comFolderId).Select(h => h.x).FirstOrDefault();
                            if (o.comFolder == null)
                            {
                                File.Delete(tmpFileName);
                                throw new Exception("Folder does not exists or you do not have permissions to upload file!");
                            }
                            // The user must hold ContentCreationAndModification on this folder, or
                            // the upload is refused.
                            var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, o.comFolderId, userId);
                            if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                            {
                                throw new Exception("Folder does not exists or you do not have permissions to upload file!");
                            }

                            // Uri.UnescapeDataString throws on null, so FileDescription,
                            // DocumentName, FullNamePath, CreationDateTime and
                            // ModificationDateTime are all required fields.
                            var fileDescription = Uri.UnescapeDataString(HttpContext.Current.Request.Params["FileDescription"]);
                            // A description longer than 254 characters is cut to its first 253, so
                            // a 300-character text keeps 253.
                            if (fileDescription.Length > 254)
                                fileDescription = fileDescription.Substring(0, 253);
                            o.documentName = Uri.UnescapeDataString(HttpContext.Current.Request.Params["DocumentName"]);

                            if (o.documentName.Length > 254) // fix DocumentName When it is Big
                            {
                                // A long name with no dot is kept as it is. Otherwise the part
                                // before the last dot is cut so that it plus the uploaded file's
                                // extension fits in 254 characters, and that extension replaces
                                // whatever followed the dot.
                                var lastIndxOfDot = o.documentName.LastIndexOf('.');
                                if (lastIndxOfDot < 0)
                                {

                                }
                                else
                                {
                                    var namePart = o.documentName.Substring(0, lastIndxOfDot);
                                    if (extFileName != null)
                                    {
                                        // For example, a 300-character name ending in ".docx"
                                        // uploaded as a .docx file keeps 249 characters before the
                                        // dot, giving 249 + 5 = 254.
                                        if(namePart.Length>254-extFileName.Length)
                                        namePart = namePart.Substring(0, 254 - extFileName.Length);
                                    }
                                    else
                                    {
                                        namePart = namePart.Substring(0, 254);
                                    }
                                    o.documentName = namePart + extFileName;
                                    namePart = null;
                                }

                            }




                            var fullNamePath = Uri.UnescapeDataString(HttpContext.Current.Request.Params["FullNamePath"]);
                            var creationDateTimeStr = Uri.UnescapeDataString(HttpContext.Current.Request.Params["CreationDateTime"]);
                            // Both dates are parsed with the current culture and RoundtripKind,
                            // and a value that cannot be parsed throws, which ends as a 400.
                            var creationDateTime = DateTimeOffset.Parse(creationDateTimeStr, null, DateTimeStyles.RoundtripKind);
                            var modificationDateTimeStr = Uri.UnescapeDataString(HttpContext.Current.Request.Params["ModificationDateTime"]);
                            var modificationDateTime = DateTimeOffset.Parse(modificationDateTimeStr, null, DateTimeStyles.RoundtripKind);

                            var tagText = HttpContext.Current.Request.Params["Tags"];
                            List<MyDictionary> myArray = null;
                            // Tags are optional; when present they are an escaped JSON array of
                            // attributeId/value pairs applied after the document rows exist.
                            if (tagText != null)
                            {
                                var fixTg = Uri.UnescapeDataString(tagText);
                                myArray = JsonConvert.DeserializeObject<List<MyDictionary>>(fixTg);
                                fixTg = null;
                            }



                            o.fileInfo = new System.IO.FileInfo(tmpFileName);
                            var msgFile = new Reader();
                            // The type reported here decides later whether an email's name gets a
                            // timestamp suffix when it clashes with an existing one.
                            var msgType = msgFile.GetDocumentType(tmpFileName); //msg or email

                            List<string> attachmentFileNamesLst = new List<string>();
                            List<string> attachmentContentTypeLst = new List<string>();

                            // Creates a fresh per-upload directory for the preview step; it is
                            // deleted again just before commit.
                            string guid = System.IO.Path.Combine(serverWorkingPath, Guid.NewGuid().ToString());
                            System.IO.Directory.CreateDirectory(guid);
                            // Files other than .msg or .eml keep this empty array, so the blob row
                            // still gets a zero-length preview.
                            byte[] documentPreview = new byte[0];
                            if (string.Equals(o.fileInfo.Extension.ToLower(), ".msg", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(o.fileInfo.Extension.ToLower(), ".eml", StringComparison.OrdinalIgnoreCase))
                            {
                                // The two attachment lists passed here are later handed to
                                // AddComDocumentDefaultAttributes.
                                documentPreview = DocumentHelper.GeneratePreview(tmpFileName, guid, attachmentFileNamesLst, attachmentContentTypeLst);
                            }


                            o.comDocument = new AppModel.Company.ComDocument();
                            // A GUID-based placeholder name lets the document row be inserted and
                            // given its Id now; the real name is set only after the duplicate
                            // checks further down.
                            var fileNameTemp =  Guid.NewGuid().ToString() + o.fileInfo.Extension;
                            o.comDocument.Name = CompanyRepository.GetCleanFileName(fileNameTemp);
                            o.comDocument.ComFolderId = o.comFolder.Id;
                            o.comDocument.ComDocumentClassId = o.comDocumentClassId;
                            o.comDocument.ObjectState = (int)ObjectStatesEnum.Live;

                            ///---------------------------------------Extention-----------------------------------



                            o.ext = Path.GetExtension(filename);
                            // The extension is looked up by exact name, and a new one is saved at
                            // once so that its generated Id can be used on the document.
                            var comDocExt = _repository.ComDocumentExtensions.FirstOrDefault(p => p.Name == o.ext);
                            if (comDocExt == null)
                            {
                                comDocExt = new ComDocumentExtension();
                                comDocExt.Name = o.ext;
                                _repository.Context.ComDocumentExtensions.Add(comDocExt);
                                _repository.Context.SaveChanges();
                            }
                            o.comDocument.ComDocumentExtensionId = comDocExt.Id;



                            ///--------------------------------If child------------------------------


                            var parentDocumentId = HttpContext.Current.Request.Params["ParentDocumentId"];
                            o.parentDocumentId = 0;
                            // A ParentDocumentId makes this a task document: the requested class
                            // is replaced by the one named "Task Document", and First throws if no
                            // such class exists.
                            if (parentDocumentId != null)
                            {
                                o.parentDocumentId = Convert.ToInt64(parentDocumentId);
                                o.comDocument.ParentDocumentId = o.parentDocumentId;
                                o.comDocument.ComDocumentClassId = _repository.Context.ComDocumentClasses.First(p => p.Name == "Task Document").Id;
                            }

                            //INSERT INTO ComDocument(Name, ComFolderId, ComDocumentClassId )
                            _repository.Context.ComDocuments.Add(o.comDocument);
                            // This save assigns o.comDocument.Id, which every row created below
                            // refers to.
                            _repository.Context.SaveChanges(); // 2
                            #region Note,Notification,Reminder
                            //Note,Notification,Reminder
                            var otherInformation = HttpContext.Current.Request.Params["OtherInformation"];
                            if (otherInformation != null)
                            {
                                // Each of the three sections below is saved only when it has
                                // values, and a null result from any save throws, which rolls back
                                // the whole upload.
                                JObject OtherInformationjson = JObject.Parse(otherInformation);


                                if (OtherInformationjson != null)
                                {

                                    //Save note
                                    if (OtherInformationjson["noteInformation"].HasValues)
                                    {
                                        var note = AppApi.Helpers.SharedMethods.SaveNote(null, o.comDocument.Id, OtherInformationjson, _repository, userId, userName);
                                        if (note == null)
                                            throw new Exception("Adding Note failed because the Document does not exists!");

                                    }
                                    //Save notification
                                    if (OtherInformationjson["notificationInformation"].HasValues)
                                    {
                                        var notification = AppApi.Helpers.SharedMethods.SaveNotification(null, o.comDocument.Id, OtherInformationjson, _repository, userId, userName);
                                        if (notification == null)
                                            throw new Exception("Adding Notification failed because the Document does not exists!");

                                    }
                                    //Save reminder
                                    if (OtherInformationjson["reminderInformation"].HasValues)
                                    {
                                        var reminder = AppApi.Helpers.SharedMethods.SaveReminder(null, o.comDocument.Id, OtherInformationjson, _repository, userId, userName);
                                        if (reminder == null)
                                            throw new Exception("Adding Reminder failed because the Document does not exists!");

                                    }
                                }
                            }
                            #endregion

                            if (parentDocumentId != null)
                            {
                                // The task document row reuses the document's Id, and the next
                                // insert links the document to the note named by TaskNoteId; a
                                // missing TaskNoteId converts to 0.
                                var childDocument = new ComTaskDocument { Id = o.comDocument.Id };
                                _repository.Context.ComTaskDocuments.Add(childDocument);
                                _repository.Context.SaveChanges(); // 3

                                var currNoteId = HttpContext.Current.Request.Params["TaskNoteId"];
                                var noteId = Convert.ToInt64(currNoteId);

                                //ComTaskNoteDocument
                                var taskNOteDoc = new ComTaskNoteDocument
                                {
                                    ComDocumentId = o.comDocument.Id,
                                    ComTaskNoteId = noteId,
                                };

                                _repository.Context.ComTaskNoteDocuments.Add(taskNOteDoc);
                                _repository.Context.SaveChanges(); // 3


                                // The parent is loaded here because the task history entry further
                                // down is written against its Id.
                                if (o.parentComDocument == null)
                                    o.parentComDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == o.parentDocumentId);
                            }
                            else
                            {
                                // Documents without a parent get a ComSimpleDocument row under the
                                // same Id instead, saved by the SaveChanges below.
                                var simpleDocument = new ComSimpleDocument { Id = o.comDocument.Id };
                                _repository.Context.ComSimpleDocuments.Add(simpleDocument);
                            }
                            // Save SimpleDocument

                            _repository.Context.SaveChanges(); //3

                            // The duplicate-name checks below match only documents that have a row
                            // in ComDocumentsLive, and this new document is excluded from them by
                            // its Id.
                            var docLive = new ComDocumentLive { Id = o.comDocument.Id };
                            _repository.Context.ComDocumentsLive.Add(docLive);
                            _repository.Context.SaveChanges(); // 3

                            if (myArray != null)
                            {
                                // Pairs repeated with the same attributeId and value are kept
                                // once, every non-empty value is kept, and an empty value is kept
                                // only for an attribute that has no non-empty value. For example,
                                // {1,"a"}, {1,""}, {2,""} becomes {1,"a"}, {2,""}.
                                var xxx = myArray.GroupBy(x => new { x.attributeId, x.value }).Select(y => y.First());
                                var notNullItems = xxx.Where(p => p.value != "");
                                var nullItems = xxx.Where(p => p.value == "");
                                var xx2 = nullItems.Where(p => !notNullItems.Select(q => q.attributeId).Contains(p.attributeId));
                                var lst3 = notNullItems.Union(xx2).ToList();

                                foreach (MyDictionary myDictionary in lst3)
                                {
                                    var att = _repository.ComAttributes.FirstOrDefault(p => p.Id == myDictionary.attributeId);
                                    // Tags naming an unknown attribute are skipped silently.
                                    if (att == null)

                                        continue;
                                    // An empty value is stored as null for string, integer and
                                    // date attributes.
                                    if (myDictionary.value == "") myDictionary.value = null;
                                    var docAtt = new ComDocumentAttribute();
                                    docAtt.ComDocumentId = o.comDocument.Id;
                                    docAtt.ComAttributeId = att.Id;
                                    if (att.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                                    {
                                        docAtt.StringValue = CompanyRepository.GetCleanValue(myDictionary.value);
                                    }
                                    if (att.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Integer)
                                    {
                                        docAtt.IntegerValue = !String.IsNullOrEmpty(myDictionary.value) ? Convert.ToInt64(myDictionary.value) : (long?)null;
                                    }
                                    if (att.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                                    {
                                        docAtt.DateTimeValue = !String.IsNullOrEmpty(myDictionary.value) ? DateTimeOffset.Parse(myDictionary.value, null, DateTimeStyles.RoundtripKind) : (DateTimeOffset?)null;
                                    }
                                    if (att.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                                    {
                                        // Boolean attributes default to false and become true only
                                        // for "1" or for "true" in any letter case.
                                        docAtt.BooleanValue = false;
                                        if (myDictionary.value == "1" || (myDictionary.value != null && myDictionary.value.ToLower() == "true"))
                                        {
                                            docAtt.BooleanValue = true;
                                        }
                                    }
                                    _repository.Context.ComDocumentAttributes.Add(docAtt);
                                }
                                _repository.Context.SaveChanges(); // 3
                            }

                            // o.tmp holds the name that will finally be used; it differs from
                            // documentName only when an email name collides below.
                            o.tmp = o.documentName;
                            if (msgType != null && msgType.ToLower() == "email") // a.msg or a.email
                            {


                                // check the name ( fixedName is for with no extension )
                                var fixedName = "";
                                // fixedName is the document name without its last extension, and
                                // candidate names are built from it plus the extension of the
                                // stored file.
                                var lastIndxOf = o.documentName.LastIndexOf('.');
                                if (lastIndxOf < 0)
                                {
                                    fixedName = o.documentName;
                                }
                                else
                                {
                                    fixedName = o.documentName.Substring(0, lastIndxOf);
                                }

                                var existingDocument = _repository.ComDocuments
                                        .FirstOrDefault(p =>
                                            p.ComFolderId == o.comDocument.ComFolderId &&
                                            p.Id != o.comDocument.Id && p.Name == (fixedName + o.fileInfo.Extension));
                                if (existingDocument != null)
                                {
                                    // When a collision exists, a stem over 233 characters is
                                    // shortened so the suffix still fits: with ".msg" it keeps 230
                                    // characters, plus 3 for " - ", 17 timestamp digits and 4 for
                                    // the extension, which totals 254.
                                    if (fixedName.Length > 233)
                                    {
                                        fixedName = fixedName.Substring(0, 234 - o.fileInfo.Extension.Length);
                                    }
                                }
                                // A UTC timestamp down to milliseconds is appended and checked
                                // again, and the loop repeats until no document in the folder
                                // already has that name.
                                while (existingDocument != null)
                                {

                                    o.tmp = fixedName + " - " + String.Format("{0:yyyyMMddHHmmssfff}", DateTime.UtcNow) + o.fileInfo.Extension;
                                    existingDocument = _repository.ComDocuments
                                        .FirstOrDefault(p =>
                                            p.ComFolderId == o.comDocument.ComFolderId &&
                                            p.Name == o.tmp);
                                }
                            }


                            o.documentName = o.tmp;


                            // Names must be unique among live documents in the same folder with
                            // the same parent, or with no parent for top-level documents; a clash
                            // throws and rolls back the upload.
                            if (o.comDocument.ParentDocumentId != null)
                            {
                                var dd = (from x in (_repository.Context.ComDocuments)
                                          join y in _repository.Context.ComDocumentsLive on x.Id equals y.Id
                                          select new { x, y }).Where(q => q.x.ComFolderId == o.comDocument.ComFolderId && q.x.Name == o.documentName && q.x.Id != o.comDocument.Id && q.x.ParentDocumentId == o.comDocument.ParentDocumentId)
                                          .Select(r => r.x).FirstOrDefault();

                                if (dd != null)
                                {
                                    throw new Exception("The Document with given name already exists! Kindly provide some other name for the document.");
                                }
                            }
                            else
                            {
                                var doc = (from x in (_repository.Context.ComDocuments)
                                           join y in _repository.Context.ComDocumentsLive on x.Id equals y.Id
                                           select new { x, y }).Where(q => q.x.ComFolderId == o.comDocument.ComFolderId && q.x.Name == o.documentName && q.x.Id != o.comDocument.Id && q.x.ParentDocumentId == null).Select(r => r.x).FirstOrDefault();

                                if (doc != null)
                                {
                                    throw new Exception("The Document with given name already exists! Kindly provide some other name for the document.");
                                }
                            }

                            // The placeholder name is replaced here, and the change is stored by a
                            // later SaveChanges because the document entity is still tracked.
                            o.comDocument.Name = o.documentName;






                            if (parentDocumentId != null)
                            {
                                // Task uploads also record the new document's name in the parent's
                                // task history.
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database,
                                    ComActivityTypesEnum.CreatedDocument,
                                                                    userId,
                                                                    userName,
                                                                    o.parentComDocument.Id,
                                                                    o.comDocument.Name,
                                                                    null);
                            }

                            // The audit value is the folder's NamePath and IdPath joined with a
                            // '?'.
                            CompanyRepository.AddAuditEntry(_repository.Context.Database,
                                ComActivityTypesEnum.CreatedDocument,
                                                            userId,
                                                            userName,
                                                            auditObjectFolderId: o.comFolder.Id, auditObjectFolderName: o.comFolder.Name, objecttype: ObjectTypesEnum.Folder,
                                                            value: o.comFolder.NamePath + '?' + o.comFolder.IdPath,
                                                            auditObjectDocumentId: o.comDocument.Id, auditObjectDocumentName: o.comDocument.Name);

                            DataHelper.AddComDocumentDefaultAttributes(_repository.Context,
                                                                            o.comDocument,
                                                                            fileDescription,
                                                                            msgType,
                                                                            o.fileInfo.Length,
                                                                            creationDateTime,
                                                                            modificationDateTime,
                                                                            userId,
                                                                            userName,
                                                                            attachmentFileNamesLst,
                                                                            attachmentContentTypeLst, false);

                            // version

                            o.comDocumentVersion = new ComDocumentVersion
                            {
                                ComDocumentId = o.comDocument.Id,
                                DocumentVersion = 1,
                                CreatedByComUserSid = userId,
                                CreationDateTime = DateTimeOffset.UtcNow,

                            };
                            _repository.Context.ComDocumentVersions.Add(o.comDocumentVersion);
                            _repository.Context.SaveChanges();


                            // sizefile is given the folder Id here.
                            newComDocumentVersionId = o.comDocumentVersion.Id;
                            newComDocumentId = o.comDocument.Id;
                            sizefile = o.comDocument.ComFolderId;

                            //******************************** blob***********************************

                            String sqlBlob =
                                            @"INSERT INTO ComDocumentVersionBlob (
                                        Id,
                                        DocumentContent,
                                        DocumentPreview)
                                    values (
                                        @id,
                                        @data,
                                        @documentPreview);";
                            // The temporary file is streamed into the varbinary(max) parameter
                            // (size -1), so the blob does not have to be loaded into memory first.
                            using (var sourceStream = new FileStream(tmpFileName, FileMode.Open))
                            {
                                List<SqlParameter> parameterList = new List<SqlParameter>();
                                parameterList.Add(new SqlParameter("@id", newComDocumentVersionId));

                                parameterList.Add(new SqlParameter("@documentPreview", documentPreview));
                                parameterList.Add(new SqlParameter("@data", System.Data.SqlDbType.VarBinary, -1)
                                {
                                    Value = sourceStream
                                });

                                // DoNotEnsureTransaction keeps EF from wrapping this command in a
                                // transaction of its own, so it runs inside the one begun above
                                // and rolls back with it.
                                _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sqlBlob, parameterList.ToArray());
                                parameterList = null;
                            }





                            // The temporary file and preview directory are removed before commit;
                            // if a later step throws they are already gone.
                            System.IO.File.Delete(tmpFileName);
                            DocumentHelper.DeleteDirectory(guid);

                            // Every row from this upload becomes visible only at this commit; any
                            // exception before it undoes all of them.
                            transaction.Commit();


                            // The query runs when it is serialized below, after commit, and
                            // returns the document with its folder's NamePath as AbsoluteLocation.
                            var result = _repository.ComDocuments.Join(_repository.ComFolders, z => z.ComFolderId, x => x.Id, (z, x) => new { z, x }).Where(p => p.z.Id == o.comDocument.Id).Select(p => new { ComDocument = p.z, AbsoluteLocation = p.x.NamePath });

                            // ReferenceLoopHandling.Ignore stops serialization from looping
                            // through navigation properties that point back to each other.
                            var json = JsonConvert.SerializeObject(result, new JsonSerializerSettings
                            {
                                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                            });
                            var successResp = new HttpResponseMessage(HttpStatusCode.OK)
                            {
                                Content = new StringContent(json, Encoding.UTF8, "application/json"),
                            };
                            return successResp;
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes every insert from this upload, and the rethrow sends
                            // the error to the outer catch, which builds the 400 reply.
                            transaction.Rollback();
                            throw;
                        }
                        finally
                        {
                            if (transaction != null)
                                transaction.Dispose();
                            // Closing the connection balances the explicit Open above, so the
                            // context goes back to opening and closing it per operation.
                            _repository.Context.Database.Connection.Close();
                        }
                    }

                    return null;
                }

                // This exception is thrown inside the try, so the outer catch also turns it into a
                // 400.
                throw ExceptionHelper.ThrowHttpResponseException("This request is not properly formatted");
            }
            catch (Exception exception)
            {
                // Only the innermost exception is reported, so errors that EF or SQL wraps reach
                // the client as their root message.
                var innerException = exception;
                while (innerException.InnerException != null)
                {
                    innerException = innerException.InnerException;
                }
                var message = innerException.Message.Replace("\n", "").Replace("\r", "");
                // The message goes in the body with CR and LF removed, and the exception's type
                // name is used as the reason phrase.
                var errorResp = new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent(message),
                    ReasonPhrase = innerException.GetType().ToString()
                };
                return errorResp;
            }
        }

        /// <summary>
        /// Holds the values Post builds step by step for one upload and passes from one step to the
        /// next, such as the folder, the class, the new document, the parent and the version.
        /// </summary>
        private sealed class UploadState
        {
            public long comDocumentClassId;
            public AppModel.Company.ComDocumentClass comDocumentClass;
            public AppModel.Company.ComDocument comDocument;
            public AppModel.Company.ComDocument parentComDocument;
            public long comFolderId;
            public AppModel.Company.ComFolder comFolder;
            public string documentName;
            public FileInfo fileInfo;
            public string ext;
            /// <summary>
            /// Candidate final name: equal to documentName unless an email upload clashed and got a
            /// timestamp suffix.
            /// </summary>
            public string tmp;
            /// <summary>
            /// 0 when no ParentDocumentId was sent; otherwise the parent whose task history records
            /// this upload.
            /// </summary>
            public long parentDocumentId;
            public AppModel.Company.ComDocumentVersion comDocumentVersion;
        }
    }
}
