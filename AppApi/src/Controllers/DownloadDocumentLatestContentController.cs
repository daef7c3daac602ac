/*
 * Serves the latest content of one document in a company's database, in answer to a POST.
 * Initialize first finds the company's database from the route's companyId in the master database
 * and points the shared repository at it, so Post can only run once a live company is resolved.
 * Post checks view access, may read an uploaded body, and may issue a browser session token. It
 * then fetches the content through DocumentUploadDownloadHelper, writes one audit entry chosen by
 * purpose, and returns the file either as a raw stream with metadata headers or wrapped in a
 * FileHttpResponseMessage.
 */
using System;
using System.Linq;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security.DataProtection;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppModel.Master;
using AppUow.Master;
using AppApi.Helpers;
using AppApi.Models;
using System.IO;
using System.Globalization;

namespace AppApi.Controllers
{
    /// <summary>
    /// Web API controller whose per-request state is the companyId and the repository, both set in
    /// Initialize and read by Post.
    /// </summary>
    public class DownloadDocumentLatestContentController : ApiController  // CompanyApiController
    {
        // Some of the code of this CompanyApiController class has been moved to here because otherwise the
        // Company database does not get opened for this call when the call is made by the plugin
        // in a Windows Explorer pane or in the windows explorer address bar, which does not happen on IIS.

        private long companyId;

        /// <summary>
        /// Built with no database chosen; Initialize must call SetDatabase before any query in Post
        /// touches the repository's Context.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        /// <summary>
        /// Initialize API controller
        /// </summary>
        /// <param name="controllerContext"></param>
        protected override void Initialize(HttpControllerContext controllerContext)
        {
            // Runs first so that RequestContext and Request, read below, are populated for this
            // call.
            base.Initialize(controllerContext);

            // Endpoint route contains companyId, so controller must be instantiated by specifying companyId

            companyId = Convert.ToInt64(this.RequestContext.RouteData.Values["companyId"]);

            // Open company database.

            string databaseName = null;
            // Lookup company
            using (var db = new MasterDbContext())
            {
                // Yields null when no company has this id, when it is marked Offline, or when its
                // Database value is itself null; all three end in the same error.
                databaseName = db.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)CompanyRecordStatesEnum.Offline)?.Database;
                if (databaseName == null)
                {
                    // A company that is missing or offline fails the whole request with 400 and
                    // the code SPECIFIED_COMPANY_IS_NOT_LIVE, before Post ever runs.
                    HttpResponseMessage httpResponseMessage = this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(httpResponseMessage);

                }
            }
            // From here every repository query goes to this company's own database.
            _repository.SetDatabase(databaseName);
        }

        [HttpPost]
        public HttpResponseMessage Post(long documentId, string outputMode, double timespanoffset, string purpose)
        {
            // Sits outside the try, so an exception it throws is not passed through
            // ExceptionHelper below.
            DocumentUploadDownloadHelper.CheckDocumentContentView(_repository, documentId);
            try
            {
                var userId = HttpContext.Current.User.Identity.GetUserId();
                var userName = HttpContext.Current.User.Identity.GetUserName();

                // Read OPENXML base64 content from request content

                string requestContentStream = "";

                // Only modes other than Readonly read a request body; in Readonly mode the helper
                // gets an empty string.
                if (outputMode != RequiredAccessTypesEnum.Readonly.ToString())
                {
                    using (var br = new BinaryReader(HttpContext.Current.Request.InputStream))
                    {
                        // Read all data from stream
                        var requestContet = br.ReadBytes(HttpContext.Current.Request.ContentLength);
                        // Reads exactly ContentLength bytes and decodes them as ASCII, which fits
                        // a base64 payload.
                        requestContentStream = ASCIIEncoding.ASCII.GetString(requestContet);
                    }
                }

                // Stays null for every purpose except BrowserOpenDocument.
                string sessionId = null;

                if (purpose == "BrowserOpenDocument")
                {
                    // Tokens are protected with DPAPI on this machine under the AuthMessageSender
                    // purpose and expire after 24 hours.
                    var provider = new DpapiDataProtectionProvider("Nordetra");
                    var tokenProvider = new DataProtectorTokenProvider<ApplicationUser>(provider.Create("AuthMessageSender"))
                    {
                        TokenLifespan = TimeSpan.FromHours(24)
                    };

                    ApplicationUserManager applicationUserManager = Request.GetOwinContext().GetUserManager<ApplicationUserManager>();
                    // Replaces the token provider on the request's OWIN user manager, so the token
                    // below is generated with the provider built just above.
                    applicationUserManager.UserTokenProvider = tokenProvider;
                    // The token is bound to the current user and to the purpose string
                    // BrowserOpenDocument, which validation must use as well.
                    sessionId = applicationUserManager.GenerateUserToken("BrowserOpenDocument", userId);

                    // For example, companyId 42 and token abc give the session id "42>abc".
                    sessionId = companyId.ToString() + '>' + sessionId;   // Prepend company id to overcome the limitation that we cannot send headers to Word like Outlook does 
                                                                        // (we could attach a docm file to an email but this then cannot be opened in Outlook like when accessed through an URL)   
                }


                // Receives the file model (content stream, length, timestamps and latest version
                // id) from the helper.
                FileDownloadModel await;
                string responseText;
                // The helper fills both outputs; a null responseText selects the raw streaming
                // branch further down.
                DocumentUploadDownloadHelper.GetDocumentLatestContent(_repository, requestContentStream, documentId, outputMode, userId, userName, timespanoffset, sessionId, out await, out responseText);

                // Create audit entry when document is being read

                var document = _repository.Context.ComDocuments.Include("ComDocumentExtension").AsNoTracking().FirstOrDefault(q => q.Id == documentId);
                // The folder supplies the audit entry's folder id, name and a path written as
                // NamePath, then '?', then IdPath.
                var folder = _repository.Context.ComFolders.AsNoTracking().FirstOrDefault(q => q.Id == document.ComFolderId);

                // Both BrowserOpenDocument and ViewedDocument are logged as ViewedDocument.
                if (purpose == "BrowserOpenDocument")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.ViewedDocument, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                if (purpose == "ViewedDocument")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.ViewedDocument, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                // Since purpose holds one value, at most one audit entry is written, and a purpose
                // not named here writes none.
                if (purpose == "SendFileToOutlook")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.SendToOutlook, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                else if (purpose == "SendFileToMailRecipient")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.SendFileToMailRecipient, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                else if (purpose == "SendToClipboard")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.SendToClipboard, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                else if (purpose == "SendToMyDocuments")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.SendToMyDocument, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                else if (purpose == "Checkout")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.Checkout, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);
                else if (purpose == "DataExtraction")
                    CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.DataExtraction, userId, userName, null, null, null, null, null, null, folder.Id, folder.Name, null, null, ObjectTypesEnum.Folder, null, folder.NamePath + '?' + folder.IdPath, null, document.Id, document.Name, null, null, null, null);

                // Chooses between streaming the bytes with metadata headers and returning a
                // FileHttpResponseMessage built from responseText.
                if (responseText == null)
                {
                    // When file content is requested then return it as a stream, don't include it as response content
                    HttpContext.Current.Response.AddHeader("Content-Length", await.ContentLength.ToString());
                    // The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss pattern, independent
                    // of the server's culture.
                    HttpContext.Current.Response.AddHeader("CreationDateTime", await.CreationDateTime.ToString("s", CultureInfo.InvariantCulture));
                    HttpContext.Current.Response.AddHeader("ModificationDateTime", await.ModificationDateTime.ToString("s", CultureInfo.InvariantCulture));
                    HttpContext.Current.Response.AddHeader("DocumentLatestVersionId", await.DocumentLatestVersionId.ToString());
                    // Turns off ASP.NET output buffering so the stream is sent as it is read
                    // rather than held in memory first.
                    HttpContext.Current.Response.BufferOutput = false;
                    var result = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new StreamContent(await.Content)
                    };
                    // Response body is the helper's content stream itself.
                    return result;
                }
                else
                {
                    // Otherwise, include the file content as response content
                    var result = new FileHttpResponseMessage(responseText)
                    {
                        Content = new StreamContent(await.Content)
                    };
                    // Same content stream, wrapped in a response type built from responseText.
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including those from the helper and the audit
                // calls, is turned into an HttpResponseException by ExceptionHelper.
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }


    }
}
