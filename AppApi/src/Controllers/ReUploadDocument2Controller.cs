/*
 * Serves the newest stored content of a company document and accepts a re-uploaded file that
 * replaces it or adds a new version. On each request, Initialize reads the route's companyId,
 * looks up that company in the master database and points the shared repository at the company's
 * own database; Get and Post then work against it, and Dispose releases its context. Get streams
 * the blob of the highest version straight from SQL through GetFileByName. Post checks a one-time
 * user token and reads the multipart upload into a working folder. Then, in one transaction, it
 * clears the document lock, writes the blob over the current version or as a new version, syncs
 * attributes and records an audit entry.
 */
using Breeze.WebApi2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Master;
using System.Data.Entity;
using AppModel.Master;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security.DataProtection;
using Microsoft.AspNet.Identity;
using AppApi.Helpers;
using System.IO;
using AppUow.Helpers;
using System.Data;
using System.Text;
using Microsoft.Owin.Security.OAuth;
using System.Security.Cryptography.X509Certificates;

namespace AppApi.Controllers
{
    /// <summary>
    /// Post opts out of this with AllowAnonymous and proves the caller through a token instead.
    /// </summary>
    [Authorize]
    public class ReUploadDocument2Controller : ApiController
    {
        /// <summary>
        /// Created with each controller instance, but it has no target database until Initialize
        /// calls SetDatabase, so every action depends on Initialize having run first.
        /// </summary>
        readonly CompanyRepository _repository = new CompanyRepository();
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            // A missing route value converts to 0 here, so the lookup below finds no company and
            // the request fails with 400.
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            var database = default(string);
            //get the company database
            using (var ctx = new MasterDbContext())
            {
                // Only companies in the Live record state count, so a company that exists but is
                // not live is rejected the same way as an unknown id.
                database = ctx.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState == (int)CompanyRecordStatesEnum.Live)?.Database;
                if (database == null)
                {
                    // Throwing from Initialize ends the request with 400 before any action method
                    // runs.
                    var errorResponse = this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(errorResponse);
                }
            }

            // From here on, every repository query in this request runs against the selected
            // company database.
            _repository.SetDatabase(database);
        }

        /// <summary>
        /// The null-conditional call tolerates a repository whose context was never set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _repository.Context?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Open document in browser
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage Get(long other)
        {
            // The view check runs on the document id before any content is read.
            DocumentUploadDownloadHelper.CheckDocumentContentView(_repository, other);
            FileDownloadModel file;

            // other is a document id, not a version id; GetFileByName picks the document's highest
            // version.
            if (!GetFileByName(other, out file))
            {
                return this.Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
            }

            // The length comes from the DATALENGTH column of the query. Turning off output
            // buffering lets the blob flow to the client as it is read instead of being held in
            // server memory.
            HttpContext.Current.Response.AddHeader("Content-Length", file.ContentLength.ToString());
            HttpContext.Current.Response.BufferOutput = false;
            // return file content
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            // The SQL reader and connection stay open behind this stream after GetFileByName
            // returns. The reader was opened with CloseConnection, so closing the reader also
            // closes the connection.
            result.Content = new StreamContent(file.Content);

            return result;
        }

        public bool GetFileByName(long id, out FileDownloadModel file)
        {
            // A separate ADO.NET connection on the company database's connection string lets the
            // reader, and so the stream, outlive this method.
            var conn = new SqlConnection(_repository.Context.Database.Connection.ConnectionString);
            conn.Open();

            // Ownership handoff: each normal exit sets conn to null so finally leaves it alone,
            // while an exception leaves conn set and finally disposes it.
            try
            {
                // Create and execute command.
                SqlCommand cmd = new SqlCommand(
                  @"SELECT top 1 ComDocument.Name,
                    DATALENGTH (ComDocumentVersionBlob.DocumentContent) as content_length,
                 ComDocumentVersionBlob.DocumentContent
                FROM ComDocumentVersion
                JOIN ComDocumentVersionBlob ON ComDocumentVersionBlob.Id = ComDocumentVersion.Id
                JOIN ComDocument ON ComDocument.Id = ComDocumentVersion.ComDocumentId
                WHERE ComDocumentVersion.ComDocumentId = @id ORDER BY ComDocumentVersion.DocumentVersion Desc;", conn);
                // A typed BigInt parameter matches the long id and keeps the value out of the SQL
                // text.
                SqlParameter param = new SqlParameter("id", SqlDbType.BigInt);
                param.Value = id;
                cmd.Parameters.Add(param);
                // SequentialAccess forces columns to be read in order 0, 1, 2, which is why the
                // name and length are read before column 2 is wrapped as a stream. SingleRow
                // matches TOP 1, and CloseConnection ties the connection's lifetime to the reader.
                SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleRow | CommandBehavior.SingleResult | CommandBehavior.CloseConnection);
                if (!reader.Read())
                {
                    // No version exists for this document. Disposing the reader closes the
                    // connection through CloseConnection, so conn is nulled to skip a second
                    // dispose in finally.
                    reader.Dispose();
                    conn = null;
                    file = null;
                    return false;
                }

                var fileName = reader.GetString(0);
                var contentLength = reader.GetInt64(1);

                // The SequentialAccess option is required when the
                // commandBehavior Stream is used.
                Stream data = new SqlStreamDownload(reader, 2, null);

                // On success, the caller owns Content and, through it, the open reader and
                // connection.
                file = new FileDownloadModel
                {
                    FileName = fileName,
                    ContentLength = contentLength,
                    Content = data
                };
                conn = null;
                return true;
            }
            finally
            {
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Verify user rights, release the document lock and store the uploaded file as a new or overwritten document version
        /// </summary>
        [AllowAnonymous]
        public async Task<FileDescription> Post(long comDocumentVersionId, string code, string userSid)
        {
            // Every exception below, including the HttpResponseExceptions for bad tokens, ends up
            // in the catch at the bottom.
            try
            {
                //verify user access token 
                var provider = new DpapiDataProtectionProvider("Nordetra");
                // Verification only succeeds if the protection provider name, the purpose string
                // and the 24-hour lifespan match those used when the code was issued.
                var tokenProvider = new DataProtectorTokenProvider<ApplicationUser>(
                     provider.Create("AuthMessageSender"))
                {
                    TokenLifespan = TimeSpan.FromHours(24)
                };

                var userManager = Request.GetOwinContext().GetUserManager<ApplicationUserManager>();
                // The token provider is set before VerifyUserToken because that call validates
                // through the manager's UserTokenProvider.
                userManager.UserTokenProvider = tokenProvider;
                // The code arrives URL-escaped in the query, so an escaped "+" such as "%2B" is
                // turned back into "+" before it is compared.
                code = Uri.UnescapeDataString(code);
                // The purpose "BrowserOpenDocument" must equal the purpose the token was generated
                // for, or the result is false.
                var result = userManager.VerifyUserToken(userSid, "BrowserOpenDocument", code);
                if (!result)
                {
                    var errorResponse = this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "INVALID_REQUEST");
                    throw new HttpResponseException(errorResponse);
                }

                // The token is valid across companies, but the user must also exist in this
                // company's database; otherwise the request gets the same 400 response.
                var user = _repository.ComUsers.FirstOrDefault(p => p.Sid == userSid);
                if (user == null)
                {
                    var errorResponse = this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "INVALID_REQUEST");
                    throw new HttpResponseException(errorResponse);
                }

                var rootUrl = this.Request.RequestUri.AbsoluteUri.Replace(this.Request.RequestUri.AbsolutePath, string.Empty); ;

                // Verify that this is an HTML Form file upload request
                if (!Request.Content.IsMimeMultipartContent())
                {
                    // Only multipart form posts carry the file parts that the rest of this method
                    // reads.
                    throw ExceptionHelper.ThrowHttpResponseException("This request is not properly formatted");
                }
                // Create a stream provider for setting up output streams
                string root = RegistryHelper.GetSettingValue("ServerWorkingFolder");

                // The working folder comes from a registry setting and is created on first use.
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }

                // The provider writes each file part to a generated file name under root with no
                // extension, which is why the extension is appended further down.
                var streamProvider = new MultipartFormDataStreamProvider(root);

                // Read the MIME multipart content using the stream provider we just created.
                // The request's context is carried over the await (ASP.NET on IIS restores it there, Mono's does not).
                var httpContext = HttpContext.Current;
                await Request.Content.ReadAsMultipartAsync(streamProvider);
                HttpContext.Current = httpContext;
                // Only the first part is processed: the body returns at the end of the first
                // iteration and always stores FileData[0]. With no parts at all the loop is
                // skipped and null is returned.
                foreach (var item in streamProvider.Contents)
                {
                    // Declared outside the transaction so that the response, built after commit,
                    // can read them.
                    long comDocumentOrFolderId = 0;
                    long contentLength = 0;
                    long parentFolderId = 0;
                    string fileName = "";

                    // Opening the connection explicitly keeps it open across the EF queries, the
                    // raw SQL commands and BeginTransaction, so all of them share one transaction.
                    _repository.Context.Database.Connection.Open();

                    // Disposing without Commit rolls back. Any exception before Commit therefore
                    // undoes the lock release, the version row and the blob writes.
                    using (var trans = _repository.Context.Database.BeginTransaction())
                    {
                        //find the version
                        var comDocumentLatestVersion = _repository.ComDocumentVersions.AsNoTracking().First(q => q.Id == comDocumentVersionId);

                        //find the document
                        var comDocument = _repository.ComDocuments.Include("ComDocumentAttributes").Include("ComDocumentAttributes.ComAttribute").First(p => p.Id == comDocumentLatestVersion.ComDocumentId);

                        #region verify user rights

                        //verify user rights on the folder containing the selected document
                        var allowedOperationList = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comDocument.ComFolderId, userSid);

                        // The document's folder must grant ContentCreationAndModification to
                        // userSid. The plain Exception thrown here becomes an HTTP error in the
                        // catch.
                        if (!allowedOperationList.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                        {
                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }

                        // From here on, the work uses the document id of the given version rather
                        // than the version id.
                        comDocumentOrFolderId = comDocumentLatestVersion.ComDocumentId;
                        //find the lock on the document

                        var comDocumentAttributeLockedBy = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentOrFolderId && p.ComAttribute.Name == "DOCUMENT LOCKED BY");


                        // The request is rejected only when the lock holder differs from the
                        // user's cleaned name and the logged-in user kind is also none of the
                        // three listed kinds. The kind is taken from the repository's logged-in
                        // user, not from userSid.
                        if (comDocumentAttributeLockedBy.StringValue != CompanyRepository.GetCleanValue(user.UserName)
                            && _repository.GetLoggedInUser_UserKind() != UserKindsEnum.SystemAdministrator
                            && _repository.GetLoggedInUser_UserKind() != UserKindsEnum.CompanyAdministrator
                            && _repository.GetLoggedInUser_UserKind() != UserKindsEnum.User)
                        {
                            throw new Exception(ExceptionEnums.VeltevikExceptionReleaseLockFailedDocumentNotLockedByYou.ToString());
                        }

                        // The lock is cleared in both places, on the attribute row and on the
                        // ComDocument column. Each of the four lock attribute rows must exist,
                        // because First throws and the transaction rolls back if one is missing.
                        comDocumentAttributeLockedBy.StringValue = null;
                        comDocument.LockedBy = null;

                        var comDocumentAttributeLockingDateTime = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentOrFolderId && p.ComAttribute.Name == "DOCUMENT LOCKING DATE");
                        comDocumentAttributeLockingDateTime.DateTimeValue = null;
                        comDocument.LockingDate = null;

                        var comDocumentAttributeLockType = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentOrFolderId && p.ComAttribute.Name == "DOCUMENT LOCK TYPE");
                        comDocumentAttributeLockType.StringValue = null;
                        comDocument.LockType = null;

                        var comDocumentAttributeCheckoutLocation = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentOrFolderId && p.ComAttribute.Name == "DOCUMENT CHECKOUT LOCATION");
                        comDocumentAttributeCheckoutLocation.StringValue = null;

                        //get the version extension, version class, version source data
                        var comDocumentExtension = _repository.ComDocumentExtensions.AsNoTracking().First(p => p.Id == comDocument.ComDocumentExtensionId);
                        // The extension decides the stored file name and whether email handling
                        // applies; the class's ActionOnModification decides whether the content is
                        // overwritten.
                        var comDocumentClass = _repository.ComDocumentClasses.AsNoTracking().First(p => p.Id == comDocument.ComDocumentClassId);
                        #endregion

                        #region add the new version data

                        //save the version
                        var file = streamProvider.FileData[0];

                        // The extension comes from the stored document, not from the upload, e.g.
                        // ".../BodyPart_x" plus ".msg" gives ".../BodyPart_x.msg".
                        string fileNamePath = file.LocalFileName + comDocumentExtension.Name;
                        File.Move(file.LocalFileName, fileNamePath);

                        var listOfAttachments = new List<string>();
                        var listOfEmailIds = new List<string>();
                        // A unique folder for preview generation, removed again after the blob is
                        // written.
                        var tempPath = Path.Combine(root, Guid.NewGuid().ToString());
                        System.IO.Directory.CreateDirectory(tempPath);
                        // Non-email files keep this empty preview.
                        byte[] previewContent = new byte[] { };


                        // Only .msg and .eml files get a generated preview.
                        if (string.Equals(comDocumentExtension.Name.ToLower(), ".msg", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(comDocumentExtension.Name.ToLower(), ".eml", StringComparison.OrdinalIgnoreCase))
                        {
                            previewContent = DocumentHelper.GeneratePreview(fileNamePath, tempPath, listOfAttachments, listOfEmailIds);
                        }

                        // The content change is recorded against the document, its name and its
                        // folder, under userSid and the user name.
                        CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.ModifiedDocumentContent, userSid, user.UserName
                            , auditObjectDocumentId: comDocument.Id
                            , auditObjectDocumentName: comDocument.Name
                            , auditObjectFolderId: comDocument.ComFolderId);

                        // Class action 2 always overwrites. For .msg or .eml, the DOCUMENT TYPE
                        // attribute must also be "email" or "contact", e.g. an .eml with type
                        // "Email" overwrites, while one without the attribute gets a new version.
                        bool overwrite = false;
                        if (comDocumentClass.ActionOnModification == 2
                         || string.Equals(comDocumentExtension.Name, ".msg", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(comDocumentExtension.Name, ".eml", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //documents of type email or contact are overwritten
                            var comAttributeDescription = _repository.Context.ComAttributes.First(p => p.Name == "DOCUMENT TYPE");
                            // A missing DOCUMENT TYPE row leaves overwrite false.
                            var comDocumentAttribute = _repository.Context.ComDocumentAttributes.FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttributeDescription.Id);
                            if (comDocumentAttribute != null)
                            {
                                if (string.Equals(comDocumentAttribute.StringValue, "email", StringComparison.InvariantCultureIgnoreCase)
                                        || string.Equals(comDocumentAttribute.StringValue, "contact", StringComparison.InvariantCultureIgnoreCase)
                                    )
                                {
                                    overwrite = true;
                                }
                            }

                        }


                        if (comDocumentClass.ActionOnModification == 2 || overwrite)
                        {
                            //overwrite
                            string updateSql = @"UPDATE ComDocumentVersionBlob
                                    SET DocumentContent = @data, DocumentPreview = @previewContent
                                    WHERE id = @id;";

                            // The FileStream is passed as a varbinary(max) parameter (size -1), so
                            // SqlClient streams the file instead of loading it whole.
                            using (var fs = new FileStream(fileNamePath, FileMode.Open))
                            {
                                // The size in bytes is kept for the attribute sync and for the
                                // response.
                                contentLength = fs.Length;

                                List<SqlParameter> sqlParamsInsert = new List<SqlParameter>();
                                // Overwriting targets the blob of the version given by
                                // comDocumentVersionId, so the version number does not change.
                                sqlParamsInsert.Add(new SqlParameter("@id", comDocumentLatestVersion.Id));
                                sqlParamsInsert.Add(new SqlParameter("@data", SqlDbType.VarBinary, -1) { Value = fs });
                                sqlParamsInsert.Add(new SqlParameter("@previewContent", previewContent));

                                // DoNotEnsureTransaction lets the command run inside the
                                // transaction begun above instead of starting its own.
                                _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, updateSql, sqlParamsInsert.ToArray());
                            }
                        }
                        else
                        {
                            // The new number is one above the given version, e.g. version 3 is
                            // followed by 4.
                            var comDocumentVersionNew = new ComDocumentVersion
                            {
                                ComDocumentId = comDocumentOrFolderId,
                                CreatedByComUserSid = userSid,
                                DocumentVersion = comDocumentLatestVersion.DocumentVersion + 1,
                                CreationDateTime = DateTimeOffset.UtcNow,
                            };

                            _repository.Context.ComDocumentVersions.Add(comDocumentVersionNew);
                            // Saving here assigns the new version's Id, which the blob insert
                            // below needs as its key.
                            _repository.Context.SaveChanges();

                            // The previous version's preview is emptied to 0x, so only the newest
                            // version keeps a preview.
                            string deletePreviewSql = @"UPDATE ComDocumentVersionBlob
                                    SET DocumentPreview = 0x
                                    WHERE id = @id;";
                            SqlParameter[] sqlParamsDelete =
                            {
                                    new SqlParameter("@id", comDocumentLatestVersion.Id)
                                };
                            _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, deletePreviewSql, sqlParamsDelete);
                            _repository.Context.SaveChanges();

                            // The blob row shares its Id with the version row, matching the join
                            // used by GetFileByName.
                            string insertSql = @"INSERT INTO ComDocumentVersionBlob (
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

                                List<SqlParameter> sqlParamsInsert = new List<SqlParameter>();
                                sqlParamsInsert.Add(new SqlParameter("@id", comDocumentVersionNew.Id));
                                sqlParamsInsert.Add(new SqlParameter("@data", SqlDbType.VarBinary, -1) { Value = fs });
                                sqlParamsInsert.Add(new SqlParameter("@documentPreview", previewContent));

                                _repository.Context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, insertSql, sqlParamsInsert.ToArray());
                            }
                        }
                        #endregion

                        //sync version attributes
                        DataHelper.SyncComDocumentAttributesOverwrite(_repository, comDocument, null, contentLength, DateTimeOffset.UtcNow, user.UserName);

                        //delete the files and folder
                        File.Delete(fileNamePath);
                        // The renamed upload and the preview folder are removed before commit; a
                        // failure here also rolls everything back.
                        DocumentHelper.DeleteDirectory(tempPath);

                        //confirm all changes
                        _repository.Context.SaveChanges();

                        // Commit happens only after every database write and the final
                        // SaveChanges.
                        trans.Commit();
                    }

                    // FullNamePath is read from the part's Content-Disposition header. If it is
                    // absent, param is null and param.Value throws, which the catch converts to an
                    // error, even though the data is already committed.
                    var param = item.Headers.ContentDisposition.Parameters.FirstOrDefault(p => p.Name == "FullNamePath");

                    // The size is reported in whole kilobytes by integer division, e.g. 2,047
                    // bytes gives 1.
                    var fileDescription = new FileDescription("File", fileName, rootUrl + "/" + fileName, contentLength / 1024, param.Value, parentFolderId);

                    // The returned id is the document id, not the id of any new version.
                    fileDescription.id = comDocumentOrFolderId;

                    return fileDescription;
                }

                // Reached only when the request had no content parts.
                return null;
            }
            catch (Exception ex)
            {
                // Every exception, including the 400 responses thrown above, is passed to
                // ExceptionHelper, and the exception it returns is thrown.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }
    }
}
