/*
 * Serves and replaces stored document content inside a per-company database. Initialize turns the
 * companyId route value into the database of a live company and points the shared repository at
 * it, so every action here reads and writes that database. Get streams the newest version's
 * content straight from a SqlDataReader, and the open reader and connection stay inside the
 * returned stream. Post takes a multipart upload for a version id and checks permission, that the
 * version is the latest and the lock. It then clears the lock and either overwrites that version's
 * blob or adds a new version row and blob, all in one transaction, before returning a
 * FileDescription.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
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
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using Microsoft.AspNet.Identity;
using ExceptionHelper = AppApi.Helpers.ExceptionHelper;

namespace AppApi.Controllers
{
    [Authorize]
    public class ReUploadDocumentController : ApiController
    {
        /// <summary>
        /// One repository per controller instance; it has no usable database until Initialize calls
        /// SetDatabase, and Dispose releases its context.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            // A missing companyId route value converts to 0 here rather than throwing, and the
            // company lookup below then decides the outcome.
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string databseName;
            using (var masterContext = new MasterDbContext())
            {
                // Only a company whose RecordState is Live matches; a missing, deleted or non-live
                // company leaves databseName null.
                databseName = masterContext.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState == (int)CompanyRecordStatesEnum.Live)?.Database;
                if (databseName == null)
                {
                    // The response body carries the resource key name produced by nameof, not the
                    // localized message text.
                    var resp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, nameof(MessagesResource.SPECIFIED_COMPANY_IS_NOT_LIVE));
                    throw new HttpResponseException(resp);
                }
            }
            // This must run before any action, because Get, GetFileByName and Post all build their
            // queries and connections from the repository's context.
            _repository.SetDatabase(databseName);
        }

        protected override void Dispose(bool disposing)
        {
            // The null-conditional guards the case where Initialize threw before a context
            // existed.
            if (disposing)
                _repository.Context?.Dispose();
            base.Dispose(disposing);
        }
        [HttpGet]
        public HttpResponseMessage Get(long other)
        {
            // The view check runs before any lookup, so it applies even when the id later turns
            // out not to exist.
            DocumentUploadDownloadHelper.CheckDocumentContentView(_repository, other);
            FileDownloadModel file;

            // Here `other` is a document id; GetFileByName resolves it to that document's highest
            // DocumentVersion.
            if (!GetFileByName(other, out file))
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
            }

            // The length comes from DATALENGTH in the query, so the header can be sent before any
            // content bytes are read.
            HttpContext.Current.Response.AddHeader("Content-Length", file.ContentLength.ToString());
            // Turning off output buffering lets the blob go to the client as it is read from the
            // database instead of being held in memory.
            HttpContext.Current.Response.BufferOutput = false;

            // The StreamContent owns the stream, and through it the reader and its connection, so
            // disposing the response closes them.
            var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(file.Content) };
            return result;
        }
        /// <summary>
        /// Returns false with a null file when the document has no version. On success the caller
        /// owns the returned stream, and no connection object is disposed here on that path.
        /// </summary>
        public bool GetFileByName(long id, out FileDownloadModel file)
        {
            System.Data.SqlClient.SqlConnection con = null;
            System.Data.SqlClient.SqlDataReader rdr = null;
            Stream stream = null;
            System.Data.SqlClient.SqlCommand cmd = null;

            try
            {
                // A separate SqlConnection is opened on the context's connection string, so this
                // read stays apart from the EF context's own connection.
                con = new System.Data.SqlClient.SqlConnection(_repository.Context.Database.Connection.ConnectionString);
                con.Open();

                // TOP 1 with ORDER BY DocumentVersion DESC picks the newest version; the blob row
                // joins on the version's Id, so the two tables share Id values.
                cmd = new System.Data.SqlClient.SqlCommand(@"SELECT top 1 ComDocument.Name,
                    DATALENGTH (ComDocumentVersionBlob.DocumentContent) as content_length,
                 ComDocumentVersionBlob.DocumentContent
                FROM ComDocumentVersion
                JOIN ComDocumentVersionBlob ON ComDocumentVersionBlob.Id = ComDocumentVersion.Id
                JOIN ComDocument ON ComDocument.Id = ComDocumentVersion.ComDocumentId
                WHERE ComDocumentVersion.ComDocumentId = @id ORDER BY ComDocumentVersion.DocumentVersion Desc;", con);
                var param = new System.Data.SqlClient.SqlParameter("id", System.Data.SqlDbType.BigInt);
                param.Value = id;
                cmd.Parameters.Add(param);

                // SequentialAccess means columns must be read in order 0, 1, 2, which is why the
                // name and length are read before the stream over column 2; CloseConnection makes
                // closing the reader also close the connection.
                rdr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult
                    | System.Data.CommandBehavior.SingleRow
                    | System.Data.CommandBehavior.SequentialAccess
                    | System.Data.CommandBehavior.CloseConnection);

                // No row means no version for that id; disposing the reader also closes the
                // connection because of CloseConnection.
                if (!rdr.Read())
                {
                    rdr.Dispose();
                    rdr = null;
                    cmd.Dispose();
                    cmd = null;
                    file = null;
                    return false;
                }

                string filename = rdr.GetString(0);
                long contentLength = rdr.GetInt64(1);

                // Create new stream from the reader
                stream = new SqlStreamDownload(rdr, 2, null);
                // The reader, command and connection are deliberately not disposed on this path;
                // their lifetime now belongs to the returned stream.
                file = new FileDownloadModel { FileName = filename, ContentLength = contentLength, Content = stream };
                return true;
            }
            catch
            {
                // Cleanup runs in reverse order of creation before rethrowing, so a failure after
                // opening leaves no open reader or connection behind.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
                if (rdr != null && !rdr.IsClosed)
                    rdr.Close();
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
                if (con != null)
                {
                    if (con.State == System.Data.ConnectionState.Open)
                        con.Close();
                    con.Dispose();
                }
                throw;
            }
        }
        /// <summary>
        /// Here `other` is a ComDocumentVersion id, unlike Get where it names a document. Every
        /// failure, including validation failures, is turned into an HTTP error by the outer catch.
        /// </summary>
        public async Task<FileDescription> Post(long other)
        {
            try
            {
                // The user id is used for the permission lookup and the audit entry; the user name
                // is used for the lock-owner comparison and attribute sync.
                var userSid = HttpContext.Current.User.Identity.GetUserId();
                var userName = HttpContext.Current.User.Identity.GetUserName();
                var rootUrl = Request.RequestUri.AbsoluteUri.Replace(Request.RequestUri.AbsolutePath, string.Empty);
                if (Request.Content.IsMimeMultipartContent())
                {
                    // Uploaded parts are written to disk under this folder from the registry
                    // setting, which is created if it does not yet exist.
                    var root = RegistryHelper.GetSettingValue("ServerWorkingFolder");
                    if (!Directory.Exists(root))
                        Directory.CreateDirectory(root);

                    // The provider saves each file part to a generated local file name under root;
                    // those names carry no extension.
                    var streamProvider = new MultipartFormDataStreamProvider(root);
                    // The request's context is carried over the await (ASP.NET on IIS restores it there, Mono's does not).
                    var httpContext = HttpContext.Current;
                    await Request.Content.ReadAsMultipartAsync(streamProvider);
                    HttpContext.Current = httpContext;
                    // The method returns inside the first pass, so only the first part is handled;
                    // with no parts it falls through to return null.
                    foreach (var content in streamProvider.Contents)
                    {
                        long comDocumentOrFolderId = 0;
                        long contentLength = 0;
                        long parentFolderId = 0;
                        var fileName = "";

                        // Opening the context connection explicitly keeps one open connection for
                        // the transaction and for the raw SQL commands that follow.
                        _repository.Context.Database.Connection.Open();
                        // If anything throws before Commit, disposing the transaction rolls back
                        // the lock clearing, the new version row and the blob writes together.
                        using (var trans = _repository.Context.Database.BeginTransaction())
                        {

                            // First throws when the version id does not exist; the outer catch
                            // turns that into an error response.
                            var comDocumentLatestVersion = _repository.ComDocumentVersions.AsNoTracking().First(q => q.Id == other);
                            var comDocument = _repository.ComDocuments
                                        .Include("ComDocumentAttributes")
                                        .Include("ComDocumentAttributes.ComAttribute")
                                        .First(p => p.Id == comDocumentLatestVersion.ComDocumentId);

                            //security checks -------->                
                            var allowedOperationList = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comDocument.ComFolderId, userSid);
                            // The caller needs the content-modification operation on the
                            // document's folder; without it nothing below runs.
                            if (!allowedOperationList.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                                throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                            // Compares version row Ids, not DocumentVersion numbers: the given id
                            // must be the largest Id among the document's versions.
                            var maxVer = _repository.ComDocumentVersions.AsNoTracking().Where(q => q.ComDocumentId == comDocumentLatestVersion.ComDocumentId).Max(p => p.Id);

                            if (maxVer != other)
                                throw new Exception(ExceptionEnums.VeltevikExceptionUpdateDocumentFailedDocumentVersionNotLatest.ToString());
                            comDocumentOrFolderId = comDocumentLatestVersion.ComDocumentId;
                            //clear lock datas
                            var comDocumentAttributeLockedBy = _repository.ComDocumentAttributes
                                    .First(p => p.ComDocumentId == comDocumentOrFolderId &&
                                                p.ComAttribute.Name == "DOCUMENT LOCKED BY");
                            // The lock must belong to the caller by cleaned user name unless the
                            // caller is a system administrator, company administrator or built-in
                            // user.
                            if (comDocumentAttributeLockedBy.StringValue != CompanyRepository.GetCleanValue(userName) &&
                                _repository.GetLoggedInUser_UserKind() != UserKindsEnum.SystemAdministrator &&
                                _repository.GetLoggedInUser_UserKind() != UserKindsEnum.CompanyAdministrator &&
                                _repository.GetLoggedInUser_UserKind() != UserKindsEnum.BuiltIn)
                                throw new Exception(ExceptionEnums.VeltevikExceptionReleaseLockFailedDocumentNotLockedByYou.ToString());

                            // Each lock field is cleared both on its attribute row and on the
                            // matching ComDocument column; both are tracked and are saved by
                            // SaveChanges near the end.
                            comDocumentAttributeLockedBy.StringValue = null;
                            comDocument.LockedBy = null;

                            // Each lock attribute is fetched with First, so a document lacking any
                            // of these four attribute rows fails the whole upload.
                            var comDocumentAttributeLockingDateTime = _repository.ComDocumentAttributes
                                .First(p => p.ComDocumentId == comDocumentOrFolderId &&
                                            p.ComAttribute.Name == "DOCUMENT LOCKING DATE");

                            comDocumentAttributeLockingDateTime.DateTimeValue = null;
                            comDocument.LockingDate = null;

                            var comDocumentAttributeLockType = _repository.ComDocumentAttributes
                                .First(p => p.ComDocumentId == comDocumentOrFolderId &&
                                            p.ComAttribute.Name == "DOCUMENT LOCK TYPE");
                            comDocumentAttributeLockType.StringValue = null;
                            comDocument.LockType = null;

                            var comDocumentAttributeCheckoutLocation = _repository.ComDocumentAttributes
                            .First(p => p.ComDocumentId == comDocumentOrFolderId &&
                            p.ComAttribute.Name == "DOCUMENT CHECKOUT LOCATION");
                            comDocumentAttributeCheckoutLocation.StringValue = null;
                            //continue with upload


                            var comDocumentExtension = _repository.ComDocumentExtensions.AsNoTracking().First(p => p.Id == comDocument.ComDocumentExtensionId);
                            var comDocumentClass = _repository.ComDocumentClasses.AsNoTracking().First(p => p.Id == comDocument.ComDocumentClassId);




                            // Only the first uploaded file is used; its stored name gets the
                            // document's recorded extension appended, e.g. a generated name plus
                            // ".pdf", whatever the uploaded file was called.
                            var file = streamProvider.FileData[0];
                            var fileNamePath = file.LocalFileName + comDocumentExtension.Name;
                            File.Move(file.LocalFileName, fileNamePath);

                            var listOfAttachments = new List<string>();
                            var listOfEmailIds = new List<string>();
                            // A unique folder under root receives preview-generation output and is
                            // removed after the upload.
                            var tempPath = Path.Combine(root, Guid.NewGuid().ToString());
                            Directory.CreateDirectory(tempPath);



                            // Non-mail documents keep an empty preview array, which is what the
                            // blob's preview column receives.
                            byte[] previewContent = new byte[] { };
                            if (string.Equals(comDocumentExtension.Name.ToLower(), ".msg", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(comDocumentExtension.Name.ToLower(), ".eml", StringComparison.OrdinalIgnoreCase))
                            {
                                previewContent = DocumentHelper.GeneratePreview(fileNamePath, tempPath, listOfAttachments, listOfEmailIds);
                            }
                            //Add Audit Entry
                            CompanyRepository.AddAuditEntry(_repository.Context.Database,
                                                                            ComActivityTypesEnum.ModifiedDocumentContent,
                                                                            userSid, userName,
                                                                            auditObjectFolderId:                   comDocument.ComFolderId,
                                                                            auditObjectDocumentId:              comDocument.Id,
                                                                            auditObjectDocumentName:            comDocument.Name);



                            //overwrite
                            bool overwrite = false;
                            // Overwrite is chosen when the document class says to overwrite, or
                            // for a .msg/.eml file whose DOCUMENT TYPE is "email" or "contact"
                            // ignoring case; e.g. an .eml typed "Email" in a versioning class is
                            // overwritten in place.
                            if ((comDocumentClass.ActionOnModification == (long)ActionOnModificationEnum.OverwriteExistingDocument ||
                                string.Equals(comDocumentExtension.Name, ".msg", StringComparison.InvariantCultureIgnoreCase)) ||
                                string.Equals(comDocumentExtension.Name, ".eml", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var comAttributeDescription = _repository.Context.ComAttributes.First(p => p.Name == "DOCUMENT TYPE");
                                var comDocumentAttribute = _repository.Context.ComDocumentAttributes.FirstOrDefault(p =>
                                    p.ComDocumentId == comDocument.Id &&
                                    p.ComAttributeId == comAttributeDescription.Id
                                );
                                if (comDocumentAttribute != null &&
                                        (string.Equals(comDocumentAttribute.StringValue, "email", StringComparison.InvariantCultureIgnoreCase) ||
                                            string.Equals(comDocumentAttribute.StringValue, "contact", StringComparison.InvariantCultureIgnoreCase))) overwrite = true;
                            }
                            // The overwrite branch keeps the version number and rewrites the
                            // existing blob; the other branch adds version N+1 and leaves the
                            // previous content in place.
                            if (comDocumentClass.ActionOnModification == (long)ActionOnModificationEnum.OverwriteExistingDocument || overwrite)
                            {
                                const string updateSql = @"UPDATE ComDocumentVersionBlob
                                    SET DocumentContent = @data, DocumentPreview = @previewContent
                                    WHERE id = @id;";
                                using (var fs = new FileStream(fileNamePath, FileMode.Open))
                                {
                                    // The length recorded for the document is the size of the file
                                    // on disk.
                                    contentLength = fs.Length;
                                    List<System.Data.SqlClient.SqlParameter> sqlParamsInsert = new List<System.Data.SqlClient.SqlParameter>();
                                    sqlParamsInsert.Add(new System.Data.SqlClient.SqlParameter("@id", comDocumentLatestVersion.Id));
                                    // Passing the FileStream with VarBinary and Size -1 sends it
                                    // as varbinary(max), so the file is not first read into a byte
                                    // array.
                                    sqlParamsInsert.Add(new System.Data.SqlClient.SqlParameter("@data", fs) { SqlDbType = System.Data.SqlDbType.VarBinary, Size = -1 });
                                    sqlParamsInsert.Add(new System.Data.SqlClient.SqlParameter("@previewContent", previewContent));
                                    _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, updateSql, sqlParamsInsert.ToArray());

                                }
                            }
                            else
                            {
                                //delete preview of the last version and insert new one

                                var comDocumentVersionNew = new ComDocumentVersion
                                {
                                    ComDocumentId = comDocumentOrFolderId, CreatedByComUserSid = userSid,
                                    DocumentVersion = comDocumentLatestVersion.DocumentVersion + 1,
                                    CreationDateTime = DateTimeOffset.UtcNow
                                };
                                // DocumentVersion is one more than that of the version given,
                                // which the checks above proved to be the newest.
                                _repository.Context.ComDocumentVersions.Add(comDocumentVersionNew);
                                // Saving first makes comDocumentVersionNew.Id hold the value that
                                // the new blob row's Id must match, as the join in GetFileByName
                                // expects.
                                _repository.Context.SaveChanges();

                                //delete preview content from last versio
                                const string deletePreviewSql = @"UPDATE ComDocumentVersionBlob
                                    SET DocumentPreview = 0x
                                    WHERE id = @id;";
                                var sqlParamsDelete = new[] { new System.Data.SqlClient.SqlParameter("@id", comDocumentLatestVersion.Id) };
                                _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, deletePreviewSql, sqlParamsDelete);

                                _repository.Context.SaveChanges();

                                //insert file content into new version
                                const string insertSql = @"INSERT INTO ComDocumentVersionBlob (
                                        Id,
                                        DocumentContent,
                                        DocumentPreview)
                                    values (
                                        @id,
                                        @data,
                                        @documentPreview);";
                                using (var fs = new FileStream(fileNamePath, FileMode.Open))
                                {
                                    contentLength = fs.Length;

                                    List<System.Data.SqlClient.SqlParameter> sqlParamsInsert = new List<System.Data.SqlClient.SqlParameter>();
                                    sqlParamsInsert.Add(new System.Data.SqlClient.SqlParameter("@id", comDocumentVersionNew.Id));
                                    sqlParamsInsert.Add(new System.Data.SqlClient.SqlParameter("@data", fs) { SqlDbType = System.Data.SqlDbType.VarBinary, Size = -1 });
                                    sqlParamsInsert.Add(new System.Data.SqlClient.SqlParameter("@documentPreview", previewContent));
                                    _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, insertSql, sqlParamsInsert.ToArray());

                                }
                            }



                            // Updates the document's attributes with the new content length and
                            // the current UTC time under the caller's name.
                            DataHelper.SyncComDocumentAttributesOverwrite(_repository, comDocument, null, contentLength, DateTimeOffset.UtcNow,
                                userName);

                            // The renamed upload and the preview folder are deleted before the
                            // commit.
                            File.Delete(fileNamePath);
                            DocumentHelper.DeleteDirectory(tempPath);


                            // This save persists the tracked lock-field changes before the
                            // transaction commits.
                            _repository.Context.SaveChanges();
                            trans.Commit();

                        }



                        // FullNamePath is read from the part's Content-Disposition parameters and
                        // is returned to the client as given.
                        var param = content.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name.Equals("FullNamePath", StringComparison.OrdinalIgnoreCase));
                        // The size is given in whole KiB by integer division, e.g. 5000 bytes
                        // gives 4; fileName and parentFolderId keep the "" and 0 set at the top of
                        // the loop.
                        var fileDescription = new FileDescription
                        (
                        "File",
                        fileName,
                        rootUrl + "/" + fileName,
                        contentLength / 1024,
                        param.Value,
                        parentFolderId
                        );

                        // The returned id is the document id, not the id of any version row.
                        fileDescription.id = comDocumentOrFolderId;
                        return fileDescription;
                    }

                    return null;
                }
                else
                {
                    // Anything other than a multipart body is rejected, and the outer catch wraps
                    // this error again.
                    throw ExceptionHelper.ThrowHttpResponseException("This request is not properly formatted");
                }
            }
            catch (Exception ex)
            {
                // This error message will go back to the client attached to an HTTP response
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
