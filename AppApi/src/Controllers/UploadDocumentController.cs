/*
 * Serves and stores company documents over HTTP, with each request bound to one company's database
 * picked from the companyId route value. A GET streams the newest stored version of a document
 * straight from a SQL blob column. A POST takes a multipart upload describing either a file or a
 * folder path. Inside one database transaction it creates any missing folders along that path, and
 * for a file it also creates the document record, its subtype and live rows, tag attributes, audit
 * entries, version 1 and the content blob. Initialize must run before either action, because both
 * use the repository that Initialize points at the company database.
 */
namespace AppApi.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Http;
using System.Web.Http.Controllers;

    using AppApi.Helpers;
    using AppApi.Models;
    using AppApi.Providers;

    using AppModel;
    using AppModel.Company;
    using AppModel.Master;

    using AppUow.Company;
    using AppUow.Helpers;
    using AppUow.Master;

    using Microsoft.AspNet.Identity;

    using MsgReader;
    using Newtonsoft.Json;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.SqlClient;

    /// <summary>
    /// Every action requires an authorized user and a valid session. A controller instance serves a
    /// single request: Initialize binds it to a company and Dispose releases that company's
    /// context.
    /// </summary>
    [AuthorizeSession]
    [Authorize]
    public class UploadDocumentController : ApiController
    {
        /// <summary>
        /// Created per controller instance with no database chosen; Initialize selects the company
        /// database before any action touches _repository.Context or its connection string.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Runs before the action for every request, so a request naming a company that is missing
        /// or not live is rejected here and never reaches Get or Post.
        /// </summary>
        protected override void Initialize(HttpControllerContext controllerContext)
        {
            // The base call comes first because it populates Request and RequestContext, which the
            // route lookup and the error response below both read.
            base.Initialize(controllerContext);

            // get company
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);

            // get database
            string companyDatabase = null;
            using (var masterDbContext = new MasterDbContext())
            {
                // Only a company whose RecordState is Live is accepted, and only its Database name
                // is kept. Convert.ToInt64 turns a missing companyId route value into 0, so such a
                // request looks up Id 0.
                companyDatabase = masterDbContext.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState == (int)CompanyRecordStatesEnum.Live)?.Database;
                if (companyDatabase == null)
                {
                    // Throwing an HttpResponseException from Initialize ends the request with a
                    // 400 carrying this code string before any action runs.
                    var responseMessage = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(responseMessage);
                }
            }

            // Hands the company database name to the repository; both actions later take their
            // connection or EF context from _repository.Context.
            this._repository.SetDatabase(companyDatabase);
        }

        protected override void Dispose(bool disposing)
        {
            // Context may never have been created, hence the null-conditional; the context is
            // released only on the managed disposing path.
            if (disposing)
                _repository.Context?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the latest version of the document with the given Id as a streamed body, or 404
        /// with "Invalid ID" when no version row exists.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage Get(long other)
        {
            var file = new FileDownloadModel();
            // On success file carries the name, the byte length and a stream over the still-open
            // SQL reader.
            if (this.GetFileByName((long)other, out file))
            {
                // The length comes from DATALENGTH in the query, so the client gets the size
                // without the blob being read first. Turning off BufferOutput lets ASP.NET send
                // bytes as they are read rather than collecting the whole blob in memory.
                HttpContext.Current.Response.AddHeader("Content-Length", file.ContentLength.ToString());
                HttpContext.Current.Response.BufferOutput = false;

                // The response body reads straight from the SQL reader through the
                // SqlStreamDownload stream, so the database read continues while the response is
                // being written.
                var result = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StreamContent(file.Content)
                };
                return result;
            }
            else
            {
                // Reached when GetFileByName finds no row for this document Id.
                return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
            }
        }

        /// <summary>
        /// Looks up the highest DocumentVersion of the document and returns true with a model whose
        /// Content streams column 2 of the open reader. It returns false with file set to null when
        /// there is no row. On any exception it releases everything it opened and rethrows. On
        /// success the connection, command and reader stay open because the returned stream still
        /// reads from them.
        /// </summary>
        public bool GetFileByName(long id, out FileDownloadModel file)
        {
            SqlConnection cn = null;
            SqlDataReader rdr = null;
            Stream stream = null;
            SqlCommand cmd = null;

            try
            {
                // Opens a connection of its own from the EF context's connection string. With
                // CommandBehavior.CloseConnection below, that connection lives as long as the
                // reader rather than as long as the EF context.
                cn = new SqlConnection(this._repository.Context.Database.Connection.ConnectionString);
                cn.Open();
                // Joins version to blob on the shared Id (Post gives each blob the Id of its
                // version row) and to the document for its Name. Ordering by DocumentVersion
                // descending with TOP 1 picks the newest version; for example, with versions 1, 2
                // and 3 present, version 3's content is returned.
                cmd = new SqlCommand(@"SELECT top 1 ComDocument.Name,
                    DATALENGTH (ComDocumentVersionBlob.DocumentContent) as content_length,
                 ComDocumentVersionBlob.DocumentContent
                FROM ComDocumentVersion
                JOIN ComDocumentVersionBlob ON ComDocumentVersionBlob.Id = ComDocumentVersion.Id
                JOIN ComDocument ON ComDocument.Id = ComDocumentVersion.ComDocumentId
                WHERE ComDocumentVersion.ComDocumentId = @id ORDER BY ComDocumentVersion.DocumentVersion Desc;",
                cn);
                // Typed as BigInt so the Id is sent as a 64-bit parameter and not formatted into
                // the SQL text.
                var param = new SqlParameter("id", System.Data.SqlDbType.BigInt) { Value = id };
                cmd.Parameters.Add(param);

                // SequentialAccess lets column 2 be read as a stream instead of being loaded
                // whole, but it forces columns to be read in index order. CloseConnection makes
                // closing the reader also close cn. SingleRow matches the TOP 1 query.
                rdr = cmd.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SingleRow | CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection);
                // No row means no version exists for that document Id. Disposing the reader also
                // closes the connection, through CloseConnection.
                if (!rdr.Read())
                {
                    rdr.Dispose();
                    rdr = null;
                    cmd.Dispose();
                    cmd = null;

                    file = null;
                    return false;
                }
                else
                {
                    // Columns 0 and 1 must be read before the stream over column 2 is created,
                    // because SequentialAccess does not allow going back to earlier columns.
                    var fileName = rdr.GetString(0);
                    var lng = rdr.GetInt64(1);
                    // The stream keeps the reader, and through it the connection, in use after
                    // this method returns.
                    stream = new SqlStreamDownload(rdr, 2);
                    file = new FileDownloadModel() {
                        FileName = fileName,
                        ContentLength = lng,
                        Content = stream
                    };
                    return true;
                }
            }
            catch
            {
                // Cleanup runs in dependency order: stream, reader, command, then connection. The
                // connection is closed only if still open, since closing the reader may already
                // have closed it through CloseConnection.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }

                if (rdr != null && !rdr.IsClosed)
                {
                    rdr.Close();
                }

                if (rdr != null)
                {
                    rdr.Dispose();
                    rdr = null;
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
                }

                if (cn != null)
                {
                    if (cn.State == System.Data.ConnectionState.Open)
                    {
                        cn.Close();
                    }

                    cn.Dispose();
                    cn = null;
                }

                // The original exception propagates unchanged once the resources are released.
                throw;
            }
        }

        /// <summary>
        /// Handles one multipart upload. Only the first content part is processed, because the loop
        /// body returns at the end of its first pass; with no parts the method returns null. Any
        /// exception is converted into an HTTP error response by the outer catch.
        /// </summary>
        public async Task<FileDescription> Post()
        {
            try
            {
                // The user's id (used as SID in permission checks, audits and versions) and user
                // name (used in CreatedBy fields and audits) come from the authenticated identity.
                var currentUserSid = HttpContext.Current.User.Identity.GetUserId();
                var currentUserName = HttpContext.Current.User.Identity.GetUserName();

                string uploadDir = "uploads";
                string uploadPath = HttpContext.Current.Server.MapPath("~/" + uploadDir);
                // Removing the path part from the absolute URI leaves the scheme, host and port,
                // which are used to build the url in the returned FileDescription.
                string base_url = this.Request.RequestUri.AbsoluteUri.Replace(this.Request.RequestUri.AbsolutePath, string.Empty);

                {
                    // Only multipart bodies are accepted. This throw is also caught by the outer
                    // catch and passes through ExceptionHelper.
                    if (!Request.Content.IsMimeMultipartContent())
                    {
                        throw ExceptionHelper.ThrowHttpResponseException("This request is not properly formatted");
                    }

                    // this is the parameters path
                    var root = RegistryHelper.GetSettingValue("ServerWorkingFolder");

                    // The working folder named by the ServerWorkingFolder setting is created on
                    // first use. It holds both the uploaded temp files and the per-upload
                    // extraction folders.
                    if (!Directory.Exists(root))
                    {
                        Directory.CreateDirectory(root);
                    }

                    // The provider writes every file part to a generated local name under root;
                    // the original name is read later from the part headers.
                    var provider = new MultipartFormDataStreamProvider(root);

                    // The request's context is carried over the await (ASP.NET on IIS restores it there, Mono's does not).
                    var httpContext = HttpContext.Current;
                    // After this await the parts are on disk, and HttpContext.Current is restored
                    // from the copy taken before it so later code can use the request context.
                    await Request.Content.ReadAsMultipartAsync(provider);
                    HttpContext.Current = httpContext;

                    foreach (var file in provider.Contents)
                    {
                        // These four values feed the returned FileDescription, including the one
                        // built in the duplicate-key catch. They keep their initial values for any
                        // step not yet reached; size is not assigned on any path here, so size /
                        // 1024 is 0.
                        long comDocumentId = 0;
                        long size = 0;
                        long folderId = 0;
                        string fileName = "";

                        {
                            // Opening the EF connection explicitly keeps it open for the whole
                            // transaction. A CommandTimeout of 0 removes the limit on how long a
                            // command may wait, which matters for the streamed blob insert.
                            this._repository.Context.Database.Connection.Open();
                            this._repository.Context.Database.CommandTimeout = 0;
                        }

                        // Every SaveChanges and the raw blob insert below run inside this one
                        // transaction, so a failure at any step undoes all folders, documents and
                        // attributes created for this part.
                        using (var comDbContextTransaction = this._repository.Context.Database.BeginTransaction())
                        {
                            try
                            {
                                // ObjectKind decides the branch: "File" stores a document,
                                // anything else only builds the folder path. A part without this
                                // parameter makes .Value throw, and that exception is handled like
                                // any other failure.
                                var objectKind = Uri.UnescapeDataString(file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ObjectKind").Value.ToString());
                                if (objectKind == "File")
                                {
                                    // The file branch reads its parameters from the first saved
                                    // file part, not from the content part being looped over.
                                    var fileUpload = provider.FileData[0];
                                    fileName = fileUpload.Headers.ContentDisposition.FileNameStar;
                                    string filePath = fileUpload.LocalFileName;
                                    // Appending the original extension to the temp file lets
                                    // FileInfo.Extension below drive the .msg/.eml preview check,
                                    // the temporary document name and the email renaming.
                                    // File.Move is used because the existing comment notes MoveTo
                                    // is unreliable with async methods.
                                    var ext = System.IO.Path.GetExtension(fileName);
                                    if (ext != null)
                                    {
                                        filePath = filePath + ext;
                                        //With asynchronous methods, MoveTo is inconsistent. Use File.Move instead.
                                        System.IO.File.Move(fileUpload.LocalFileName, filePath);
                                    }

                                    // ParentDocumentId and TaskNoteId are optional. When
                                    // ParentDocumentId is present the upload belongs to a task and
                                    // goes into the parent document's folder; otherwise
                                    // ComFolderId must be supplied.
                                    var ParentDocumentIdParameter = fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ParentDocumentId");
                                    long? parentDocumentId = null;
                                    if (ParentDocumentIdParameter != null)
                                    {
                                        parentDocumentId = Convert.ToInt64(ParentDocumentIdParameter.Value);
                                    }

                                    var TaskNoteIdParameter = fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "TaskNoteId");
                                    long? taskNoteId = null;
                                    if (TaskNoteIdParameter != null)
                                    {
                                        taskNoteId = Convert.ToInt64(TaskNoteIdParameter.Value);
                                    }

                                    // SelectedNodePath and ComDocumentClassId are required. A
                                    // missing parameter throws on .Value, and an unknown class Id
                                    // fails with SPECIFIED_DOCUMENTCLASS_DOES_NOT_EXIST, either
                                    // way before anything is written.
                                    var SelectedNodePathParameter = Uri.UnescapeDataString(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "SelectedNodePath").Value);
                                    var comDocumentClassIdParameter = Convert.ToInt64(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ComDocumentClassId").Value);
                                    var comDocumentClass = this._repository.Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentClassIdParameter);
                                    if (comDocumentClass == null)
                                    {
                                        throw new Exception("SPECIFIED_DOCUMENTCLASS_DOES_NOT_EXIST");
                                    }

                                    ComDocument parentDocument = null;
                                    // The starting folder is the ComFolderId parameter for a
                                    // standalone upload or the parent document's folder for a task
                                    // upload. The parent document must exist.
                                    if (parentDocumentId == null)
                                    {
                                        var comFolderIdParameter = Convert.ToInt64(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ComFolderId").Value);
                                        folderId = comFolderIdParameter;
                                    }
                                    else
                                    {
                                        parentDocument = this._repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == parentDocumentId);
                                        if (parentDocument == null)
                                        {
                                            throw new Exception("PARENT_DOCUMENT_DOES_NOT_EXIST");
                                        }
                                        folderId = parentDocument.ComFolderId;
                                    }
                                    // The user needs the ContentCreationAndModification operation
                                    // on the starting folder; without it the upload fails before
                                    // anything is written.
                                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(this._repository.Context, folderId, currentUserSid);
                                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                                    {
                                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                                    }

                                    var upload_fileDescription = Uri.UnescapeDataString(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FileDescription").Value);
                                    // Descriptions longer than 254 characters are cut to their
                                    // first 253; for example, a 300-character description is
                                    // stored as 253 characters.
                                    if (upload_fileDescription.Length > 254)
                                    {
                                        upload_fileDescription = upload_fileDescription.Substring(0, 253);
                                    }

                                    var upload_documentName = Uri.UnescapeDataString(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "DocumentName").Value);
                                    // Only names over 254 characters that contain a dot are
                                    // shortened, and names without a dot are kept as they are. The
                                    // part before the last dot is kept, and the extension of the
                                    // uploaded file name, not the text after the dot, is appended.
                                    // For example, a 300-character name with ext ".docx" (5
                                    // characters) keeps 249 base characters, giving 254 in total.
                                    if (upload_documentName.Length > 254)
                                    {
                                        var lastDotIdx = upload_documentName.LastIndexOf('.');
                                        if (lastDotIdx > -1)
                                        {
                                            string tmp_basePath = upload_documentName.Substring(0, lastDotIdx);
                                            if (ext != null)
                                            {
                                                if (tmp_basePath.Length > 254 - ext.Length)
                                                {
                                                    tmp_basePath = tmp_basePath.Substring(0, 254 - ext.Length);
                                                }
                                            }
                                            else
                                            {
                                                tmp_basePath = tmp_basePath.Substring(0, 254);
                                            }
                                            upload_documentName = tmp_basePath + ext;
                                            tmp_basePath = null;
                                        }
                                    }

                                    var upload_fullNamePath = Uri.UnescapeDataString(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FullNamePath").Value);

                                    var upload_creationDateTime = Uri.UnescapeDataString(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "CreationDateTime").Value);
                                    // Both timestamps must be in the sortable "s" pattern
                                    // (yyyy-MM-ddTHH:mm:ss) and are read as UTC, so the resulting
                                    // offset is zero. Any other format makes ParseExact throw.
                                    var pvalue_creationDateTime = DateTimeOffset.ParseExact(upload_creationDateTime, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

                                    var upload_modificationDateTime = Uri.UnescapeDataString(fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ModificationDateTime").Value);
                                    var pvalue_modificationDateTime = DateTimeOffset.ParseExact(upload_modificationDateTime, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

                                    // conceptual user category (tags) - list of numbers and strings
                                    List<MyDictionary> mydictionary = null;
                                    // Tags is optional JSON: a list of entries, each with an
                                    // attributeId and a value. These become document attributes
                                    // once the document exists.
                                    var TagsParameter = fileUpload.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "Tags");
                                    if (TagsParameter != null)
                                    {
                                        var upload_Tags = Uri.UnescapeDataString(TagsParameter.Value);
                                        mydictionary = JsonConvert.DeserializeObject<List<MyDictionary>>(upload_Tags);
                                        upload_Tags = null;
                                    }

                                    var fileInfo = new FileInfo(filePath);

                                    // The document type reported by MsgReader decides later
                                    // whether the email renaming rule applies.
                                    var msgReader = new Reader();
                                    string postDocumentType = msgReader.GetDocumentType(filePath);
                                    List<string> attachmentList = new List<string>();
                                    List<string> cidList = new List<string>();
                                    // Each upload gets a fresh GUID-named extraction folder under
                                    // the working folder, so parallel uploads do not share preview
                                    // output.
                                    string extractFolder = Path.Combine(root, Guid.NewGuid().ToString());
                                    Directory.CreateDirectory(extractFolder);
                                    byte[] documentPreview = new byte[0];

                                    // Only .msg and .eml files get a preview, which also fills the
                                    // attachment and cid lists passed to the default attributes.
                                    // Other files keep an empty preview array.
                                    if (
                                        string.Equals(fileInfo.Extension.ToLower(), ".msg", StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(fileInfo.Extension.ToLower(), ".eml", StringComparison.OrdinalIgnoreCase)
                                       )
                                    {
                                        documentPreview = DocumentHelper.GeneratePreview(filePath, extractFolder, attachmentList, cidList);
                                    }

                                    // The last backslash segment is dropped, so only the earlier
                                    // segments become folders. For example, "A\B\C" yields
                                    // ["A","B"], while an empty path yields [""], which becomes an
                                    // empty list, and the file goes straight into the starting
                                    // folder.
                                    var SelectedNodePathArray = SelectedNodePathParameter.Split('\\').ToList();
                                    SelectedNodePathArray.Remove(SelectedNodePathArray[SelectedNodePathArray.Count - 1]);

                                    // Joining with ComFoldersLive limits the search to live
                                    // folders. If the starting folder is not live, the temp file
                                    // and extraction folder are removed before failing.
                                    ComFolder comFolderTmp = this._repository.ComFolders.AsNoTracking().Join(this._repository.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x).Where(x => x.Id == folderId).FirstOrDefault();
                                    if (comFolderTmp == null)
                                    {
                                        File.Delete(filePath);
                                        DocumentHelper.DeleteDirectory(extractFolder);
                                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist.ToString());
                                    }

                                    ComFolder comFolder = null;
                                    // Walks the path one segment at a time from the starting
                                    // folder. An existing live child with the same name is reused;
                                    // otherwise the child is created. comFolderTmp always ends on
                                    // the deepest folder reached.
                                    foreach (var pathPart in SelectedNodePathArray)
                                    {
                                        comFolder = this._repository.ComFolders.AsNoTracking().Join(this._repository.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x)
                                        .Where(x => x.ParentFolderId == comFolderTmp.Id && x.Name == pathPart)
                                        .FirstOrDefault();

                                        if (comFolder != null)
                                        {
                                            comFolderTmp = comFolder;
                                        }
                                        else
                                        {
                                            // A new folder gets the "Unclassified" category (First
                                            // throws if that category is missing), inherits the
                                            // external application code, and has a NamePath and
                                            // Depth one level below its parent.
                                            comFolder = new ComFolder();
                                            comFolder.Name = pathPart;
                                            comFolder.ComFolderCategoryId = this._repository.ComFolderCategories.First(p => p.Name == "Unclassified").Id;
                                            comFolder.ParentFolderId = comFolderTmp.Id;
                                            comFolder.FolderKind = (short)FolderKindsEnum.Folder;
                                            comFolder.ComExternalApplicationCd = comFolderTmp.ComExternalApplicationCd;
                                            comFolder.ComIconId = 1;
                                            comFolder.NamePath = comFolderTmp.NamePath + pathPart + "\\";
                                            comFolder.ObjectState = (int)ObjectStatesEnum.Live;
                                            comFolder.Depth = comFolderTmp.Depth + 1;
                                            // The folder Id is not known until the first
                                            // SaveChanges, so IdPath starts as a unique GUID
                                            // placeholder and is rebuilt right after the insert.
                                            comFolder.IdPath = Guid.NewGuid().ToString();

                                            comFolder.CreatedBy = currentUserName;
                                            comFolder.CreatedDatetime = DateTimeOffset.UtcNow;

                                            this._repository.Context.ComFolders.Add(comFolder);
                                            this._repository.Context.SaveChanges();

                                            // populate idPath and savechanges
                                            comFolder.IdPath = comFolderTmp.IdPath + comFolder.Id.ToString() + "\\";

                                            ComFolderHelper.PopulateLinks(this._repository.Context, comFolder.IdPath);

                                            this._repository.Context.SaveChanges();

                                            // The ComFoldersLive row sharing the folder's Id marks
                                            // it as live, which is what lets the join above find
                                            // it on later lookups.
                                            var comFolderLive = new ComFolderLive()
                                            {
                                                Id = comFolder.Id
                                            };

                                            this._repository.Context.ComFoldersLive.Add(comFolderLive);
                                            this._repository.Context.SaveChanges();

                                            // Names are compared in lower case, so folders named
                                            // like either of the two auto-created roots in any
                                            // letter case are not audited. Every other new folder
                                            // gets a CreatedFolder entry with "NamePath?IdPath".
                                            if (comFolder.Name.ToLower() != "virtual root"
                                                && comFolder.Name.ToLower() != "nordetra") // do not audit the auto-created root
                                            {
                                                CompanyRepository.AddAuditEntry(this._repository.Context.Database, ComActivityTypesEnum.CreatedFolder, currentUserSid, currentUserName, null, null, null, null, null, null, comFolder.Id, null, null, null, default(ObjectTypesEnum), null, comFolder.NamePath + '?' + comFolder.IdPath, comFolder.ParentFolderId, null, null, null, null, null, null);
                                            }

                                            ComFolderHelper.PopulateComFolderAttributes(this._repository.Context, comFolder, DateTimeOffset.UtcNow, currentUserSid, currentUserName);
                                            this._repository.Context.SaveChanges();

                                            comFolderTmp = comFolder;
                                        }
                                    }

                                    var comDocument = new ComDocument();

                                    // A GUID-based name is stored first; the final display name is
                                    // set further down, after the optional email renaming, and
                                    // saved by the version SaveChanges.
                                    var tempfileName = Guid.NewGuid().ToString() + fileInfo.Extension;
                                    comDocument.Name = CompanyRepository.GetCleanFileName(tempfileName);

                                    comDocument.ComFolderId = comFolderTmp.Id;
                                    comDocument.ParentDocumentId = parentDocumentId;
                                    comDocument.ComDocumentClassId = comDocumentClassIdParameter;
                                    comDocument.ObjectState = (int)ObjectStatesEnum.Live;
                                    var fileExt = Path.GetExtension(fileName);

                                    // Extensions are kept in a lookup table keyed by name; an
                                    // extension seen for the first time is inserted and saved so
                                    // its Id exists before the document references it.
                                    var comDocumentExtension = this._repository.ComDocumentExtensions.FirstOrDefault(p => p.Name == fileExt);
                                    if (comDocumentExtension == null)
                                    {
                                        comDocumentExtension = new ComDocumentExtension();
                                        comDocumentExtension.Name = fileExt;
                                        this._repository.Context.ComDocumentExtensions.Add(comDocumentExtension);
                                        this._repository.Context.SaveChanges();
                                    }
                                    comDocument.ComDocumentExtensionId = comDocumentExtension.Id;

                                    this._repository.Context.ComDocuments.Add(comDocument);
                                    this._repository.Context.SaveChanges();

                                    // A task upload gets a ComTaskDocument row and a standalone
                                    // upload gets a ComSimpleDocument row. Both share the
                                    // document's Id, so each document has exactly one of the two.
                                    if (parentDocumentId != null)
                                    {
                                        var comTaskDocument = new ComTaskDocument()
                                        {
                                            Id = comDocument.Id
                                        };

                                        this._repository.Context.ComTaskDocuments.Add(comTaskDocument);
                                        this._repository.Context.SaveChanges();
                                        if (parentDocument == null)
                                        {
                                            parentDocument = this._repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == parentDocumentId);
                                        }
                                    }
                                    else
                                    {
                                        var comSimpleDocument = new ComSimpleDocument()
                                        {
                                            Id = comDocument.Id
                                        };
                                        this._repository.Context.ComSimpleDocuments.Add(comSimpleDocument);
                                        this._repository.Context.SaveChanges();
                                    }

                                    {
                                        var comDocumentLive = new ComDocumentLive()
                                        {
                                            Id = comDocument.Id
                                        };
                                        // The ComDocumentsLive row sharing the Id marks the new
                                        // document as live.
                                        this._repository.Context.ComDocumentsLive.Add(comDocumentLive);
                                        this._repository.Context.SaveChanges();
                                    }

                                    if (mydictionary != null)
                                    {
                                        // Duplicates are removed first by (attributeId, value). An
                                        // empty value is then kept only for attributes that have
                                        // no non-empty value. For example, (5,""), (5,"a"),
                                        // (5,"a"), (7,"") reduce to (5,"a") and (7,"").
                                        var mydictionaryGrouped = (from x in mydictionary group x by new Tuple<long, string>(x.attributeId, x.value) into y select y.First());
                                        var mydictionaryWithNoValue = mydictionaryGrouped.Where(p => p.value == "");
                                        var mydictionaryWithValue = mydictionaryGrouped.Where(p => p.value != "");

                                        var mydictionaryUnique = mydictionaryWithNoValue.Where(p => !mydictionaryWithValue.Select(q => q.attributeId).Contains(p.attributeId));

                                        var myDictionarieAggregate = mydictionaryWithValue.Union(mydictionaryUnique).ToList();

                                        foreach (var myDictionary in myDictionarieAggregate)
                                        {
                                            // Tags naming an unknown attribute are skipped without
                                            // error.
                                            var comAttribute = this._repository.ComAttributes.FirstOrDefault(p => p.Id == myDictionary.attributeId);
                                            if (comAttribute == null)
                                            {
                                                continue;
                                            }

                                            // An empty value is stored as null. String values go
                                            // through GetCleanValue, Integer and DateTime values
                                            // become null when empty, and DateTime values must use
                                            // the "s" pattern.
                                            if (myDictionary.value == "")
                                                myDictionary.value = null;

                                            var comDocumentAttribute = new ComDocumentAttribute();
                                            comDocumentAttribute.ComDocumentId = comDocument.Id;
                                            comDocumentAttribute.ComAttributeId = comAttribute.Id;
                                            if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                                            {
                                                comDocumentAttribute.StringValue = CompanyRepository.GetCleanValue(myDictionary.value);
                                            }

                                            if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Integer)
                                            {
                                                comDocumentAttribute.IntegerValue = String.IsNullOrEmpty(myDictionary.value) ? (long?)null : Convert.ToInt64(myDictionary.value);
                                            }

                                            if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                                            {
                                                comDocumentAttribute.DateTimeValue = String.IsNullOrEmpty(myDictionary.value) ? (DateTimeOffset?)null : DateTimeOffset.ParseExact(myDictionary.value, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                                            }

                                            // A Boolean attribute is true only for "1" or "true"
                                            // in any letter case; anything else, including null,
                                            // gives false.
                                            if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                                            {
                                                comDocumentAttribute.BooleanValue = false;
                                                if (myDictionary.value == "1" || (myDictionary.value != null && myDictionary.value.ToLower() == "true"))
                                                {
                                                    comDocumentAttribute.BooleanValue = true;
                                                }
                                            }

                                            this._repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);
                                        }
                                        // All tag attributes are saved in a single SaveChanges
                                        // after the loop.
                                        this._repository.Context.SaveChanges();
                                    }

                                    var tmp_fileName = upload_documentName;

                                    // Email documents get a unique name within their folder. If
                                    // another document there already has the base name plus the
                                    // file's extension, a UTC timestamp to the millisecond is
                                    // appended and retried until the name is free.
                                    if (postDocumentType != null && postDocumentType.ToLower() == "email")
                                    {
                                        var fixedName = "";
                                        var lastDotIdx = tmp_fileName.LastIndexOf('.');
                                        if (lastDotIdx < 0)
                                        {
                                            fixedName = tmp_fileName;
                                        }
                                        else
                                        {
                                            fixedName = tmp_fileName.Substring(0, lastDotIdx);
                                        }

                                        var existingDoc = this._repository.ComDocuments.FirstOrDefault(p =>
                                            p.ComFolderId == comDocument.ComFolderId
                                            && p.Id != comDocument.Id
                                            && p.Name == fixedName + fileInfo.Extension);
                                        if (existingDoc != null)
                                        {
                                            // A base name longer than 233 characters is cut so the
                                            // timestamped name stays short. For example, 250
                                            // characters with ".msg" become 230, and 230 + " - "
                                            // (3) + 17 timestamp digits + 4 extension characters =
                                            // 254.
                                            if (fixedName.Length > 233)
                                            {
                                                fixedName = fixedName.Substring(0, 234 - fileInfo.Extension.Length);
                                            }
                                        }

                                        while (existingDoc != null)
                                        {
                                            tmp_fileName = fixedName + " - " + System.DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + fileInfo.Extension;
                                            existingDoc = this._repository.ComDocuments.FirstOrDefault(p =>
                                            p.ComFolderId == comDocument.ComFolderId
                                            && p.Name == tmp_fileName);
                                        }
                                    }

                                    // Both the record's name and upload_documentName take the
                                    // final, possibly renamed, value; the change reaches the
                                    // database with the next SaveChanges.
                                    comDocument.Name = upload_documentName = tmp_fileName;

                                    if (parentDocumentId != null)
                                    {
                                        // Task uploads are also recorded in the parent document's
                                        // task history under the final file name.
                                        CompanyRepository.AddTaskHistoryEntry(this._repository.Context.Database, ComActivityTypesEnum.TaskFileCreation, currentUserSid, currentUserName, parentDocument.Id, comDocument.Name, null);
                                    }

                                    CompanyRepository.AddAuditEntry(this._repository.Context.Database, ComActivityTypesEnum.CreatedDocument, currentUserSid, currentUserName, null, null, null, null, null, null, comFolderTmp.Id, comFolderTmp.Name, null, null, default(ObjectTypesEnum), null, comFolderTmp.NamePath + '?' + comFolderTmp.IdPath, null, comDocument.Id, comDocument.Name, null, null, null, null);

                                    // Default attributes take the file size in bytes from the temp
                                    // file on disk, the parsed timestamps, and the attachment and
                                    // cid lists filled by the preview step.
                                    DataHelper.AddComDocumentDefaultAttributes(this._repository.Context, comDocument, upload_fileDescription, postDocumentType, fileInfo.Length, pvalue_creationDateTime, pvalue_modificationDateTime, currentUserSid, currentUserName, attachmentList, cidList, false);

                                    // Recorded now so that the response carries the new document
                                    // Id, including the response built when a later step fails on
                                    // a duplicate key.
                                    comDocumentId = comDocument.Id;

                                    // Each upload starts a new document at version 1; saving it
                                    // gives the Id that the blob row shares.
                                    var comDocumentVersion = new ComDocumentVersion() { ComDocumentId = comDocument.Id, DocumentVersion = 1, CreatedByComUserSid = currentUserSid, CreationDateTime = DateTimeOffset.UtcNow };
                                    this._repository.Context.ComDocumentVersions.Add(comDocumentVersion);
                                    this._repository.Context.SaveChanges();

                                    var comDocumentVersionBlobId = comDocumentVersion.Id;

                                    // Reports the folder the document actually landed in, which
                                    // may be a folder created from the path, not the starting one.
                                    folderId = comDocument.ComFolderId;

                                    // The blob is inserted with raw SQL so the content can be
                                    // streamed from disk rather than held in memory by EF; its Id
                                    // matches the version Id, which GetFileByName joins on.
                                    var sqlText = @"INSERT INTO ComDocumentVersionBlob (
                                            Id,
                                            DocumentContent,
                                            DocumentPreview)
                                        values (
                                            @id,
                                            @data,
                                            @documentPreview);";

                                    var sqlParameters = new List<SqlParameter>();
                                    sqlParameters.Add(new SqlParameter("@id", comDocumentVersionBlobId));
                                    sqlParameters.Add(new SqlParameter("@documentPreview", documentPreview));

                                    // A varbinary parameter of size -1 means varbinary(max) with a
                                    // Stream value, so SqlClient reads the file while sending it.
                                    // The file must stay open until the command finishes, hence
                                    // the using block. DoNotEnsureTransaction keeps EF from
                                    // opening a transaction of its own; the command runs inside
                                    // the one begun above.
                                    using (var fileStream = new FileStream(filePath, FileMode.Open))
                                    {
                                        sqlParameters.Add(new SqlParameter("@data", SqlDbType.VarBinary, -1) { Value = fileStream });
                                        this._repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sqlText, sqlParameters.ToArray());
                                    }

                                    // The temp file and extraction folder are deleted only after
                                    // the blob insert has finished reading the file.
                                    System.IO.File.Delete(filePath);
                                    DocumentHelper.DeleteDirectory(extractFolder);

                                    // Task uploads are linked to a task note; TaskNoteId must then
                                    // be present, because .Value on an empty value throws and
                                    // rolls the whole upload back.
                                    if (parentDocument != null)
                                    {
                                        var comTaskNoteDocument = new ComTaskNoteDocument()
                                        {
                                            ComDocumentId = comDocument.Id,
                                            ComTaskNoteId = taskNoteId.Value
                                        };

                                        this._repository.Context.ComTaskNoteDocuments.Add(comTaskNoteDocument);
                                        this._repository.Context.SaveChanges();
                                    }
                                }
                                else
                                {
                                    // The folder branch needs SelectedNodePath,
                                    // ComFolderCategoryId, ComFolderId, FolderName and
                                    // FullNamePath, and a missing one throws on .Value. FolderName
                                    // only feeds the response name and url.
                                    var SelectedNodePathParameter = Uri.UnescapeDataString(file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "SelectedNodePath").Value);
                                    var comFolderCategoryIdParameter = Convert.ToInt64(file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ComFolderCategoryId").Value);
                                    var comFolderIdParameter = Convert.ToInt64(file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ComFolderId").Value);
                                    var folderNameParameter = Uri.UnescapeDataString(file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FolderName").Value);
                                    fileName = folderNameParameter;
                                    var fullNamePathParameter = Uri.UnescapeDataString(file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FullNamePath").Value);

                                    var directoryInfo = new DirectoryInfo(fullNamePathParameter);

                                    // Unlike the file branch, no segment is dropped, so every
                                    // segment of the path becomes a folder; for example, "A\B\C"
                                    // ensures A, B and C exist under the starting folder.
                                    var SelectedNodePathParameterArray = SelectedNodePathParameter.Split('\\').ToList();
                                    ComFolder comFolderTmp = this._repository.ComFolders.AsNoTracking().Join(this._repository.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x)
                                    .Where(x => x.Id == comFolderIdParameter).FirstOrDefault();

                                    // The starting folder must be live, and the user needs the
                                    // ContentCreationAndModification operation on it.
                                    if (comFolderTmp == null)
                                    {
                                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist.ToString());
                                    }
                                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(this._repository.Context, comFolderTmp.Id, currentUserSid);
                                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                                    {
                                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                                    }

                                    ComFolder comFolder = null;
                                    // Same create-or-reuse walk as in the file branch: an existing
                                    // live child with the same name is reused, and a missing one
                                    // is created, given its real IdPath, marked live, audited and
                                    // given attributes.
                                    foreach (var pathPart in SelectedNodePathParameterArray)
                                    {
                                        comFolder = this._repository.ComFolders.AsNoTracking().Join(this._repository.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x)
                                        .Where(x => x.ParentFolderId == comFolderTmp.Id && x.Name == pathPart)
                                        .FirstOrDefault();

                                        if (comFolder != null)
                                        {
                                            comFolderTmp = comFolder;
                                        }
                                        else
                                        {
                                            comFolder = new ComFolder();
                                            comFolder.Name = pathPart;
                                            comFolder.ComFolderCategoryId = this._repository.ComFolderCategories.First(p => p.Name == "Unclassified").Id;
                                            comFolder.ParentFolderId = comFolderTmp.Id;
                                            comFolder.FolderKind = (short)FolderKindsEnum.Folder;
                                            comFolder.ComExternalApplicationCd = comFolderTmp.ComExternalApplicationCd;
                                            comFolder.ComIconId = 1;
                                            comFolder.NamePath = comFolderTmp.NamePath + pathPart + "\\";
                                            comFolder.ObjectState = (int)ObjectStatesEnum.Live;
                                            comFolder.Depth = comFolderTmp.Depth + 1;
                                            comFolder.IdPath = Guid.NewGuid().ToString();

                                            comFolder.CreatedBy = currentUserName;
                                            comFolder.CreatedDatetime = DateTimeOffset.UtcNow;

                                            this._repository.Context.ComFolders.Add(comFolder);
                                            this._repository.Context.SaveChanges();

                                            // populate idPath and savechanges
                                            comFolder.IdPath = comFolderTmp.IdPath + comFolder.Id.ToString() + "\\";

                                            ComFolderHelper.PopulateLinks(this._repository.Context, comFolder.IdPath);

                                            this._repository.Context.SaveChanges();

                                            var comFolderLive = new ComFolderLive()
                                            {
                                                Id = comFolder.Id
                                            };

                                            this._repository.Context.ComFoldersLive.Add(comFolderLive);
                                            this._repository.Context.SaveChanges();

                                            if (comFolder.Name.ToLower() != "virtual root"
                                                && comFolder.Name.ToLower() != "nordetra") // do not audit the auto-created root
                                            {
                                                CompanyRepository.AddAuditEntry(this._repository.Context.Database, ComActivityTypesEnum.CreatedFolder, currentUserSid, currentUserName, null, null, null, null, null, null, comFolder.Id, null, null, null, default(ObjectTypesEnum), null, comFolder.NamePath + '?' + comFolder.IdPath, comFolder.ParentFolderId, null, null, null, null, null, null);
                                            }

                                            ComFolderHelper.PopulateComFolderAttributes(this._repository.Context, comFolder, DateTimeOffset.UtcNow, currentUserSid, currentUserName);
                                            this._repository.Context.SaveChanges();

                                            comFolderTmp = comFolder;
                                        }
                                    }

                                    // For folder uploads the returned id is the deepest folder on
                                    // the path, whether it was found or created.
                                    comDocumentId = comFolderTmp.Id;

                                    this._repository.Context.SaveChanges();
                                }

                                // Committing here makes all rows created for this part permanent
                                // together.
                                comDbContextTransaction.Commit();
                            }
                            catch (Exception e)
                            {
                                // Rolls back everything this part created. Only a SQL Server
                                // duplicate-key message two levels down the exception chain is
                                // turned into a normal response; any other failure is rethrown.
                                comDbContextTransaction.Rollback();

                                // case 10778
                                if (e.InnerException != null
                                    && e.InnerException.InnerException != null)
                                {
                                    if (e.InnerException.InnerException.Message.StartsWith("Cannot insert duplicate key row in object"))
                                    {
                                        var _fullNamePath = file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FullNamePath");
                                        var _objectKind = file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ObjectKind");
                                        // The duplicate-key response uses the raw ObjectKind and
                                        // FullNamePath values together with the name, folder and
                                        // id reached before the failure; id is 0 if the failure
                                        // came before the document was saved.
                                        return new FileDescription(_objectKind.Value, fileName, base_url + "/"+ fileName, size / 1024, _fullNamePath.Value, folderId)
                                        {
                                            id = comDocumentId
                                        };
                                    }
                                }
                                // Rethrown to the outer catch, which turns it into an HTTP error
                                // response.
                                throw;
                            }
                        }

                        // The success response repeats the part's raw ObjectKind and FullNamePath,
                        // a url built from base_url and the file or folder name, the resulting
                        // folder Id, and the new document or folder Id.
                        var fullNamePath = file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FullNamePath");
                        var objectKindParameter = file.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "ObjectKind");
                        return new FileDescription(objectKindParameter.Value, fileName, base_url + "/" + fileName, size / 1024, fullNamePath.Value, folderId)
                        {
                            id = comDocumentId
                        };
                    }
                }

                // Reached only when the multipart body contained no parts.
                return null;
            }
            catch (Exception e)
            {
                // Every failure, including the format check and rethrown database errors, goes
                // through ExceptionHelper to become the HTTP error response.
                throw ExceptionHelper.ThrowHttpResponseException(e);
            }
        }
    }
}
