/*
 * Extracts one named attachment from a stored email document version and streams it back.
 * Initialize binds the repository to the company database. Get loads the version, checks folder
 * access, switches to the archive database if needed and writes the raw message to a file in a
 * per-request working folder. MsgReader then extracts the message's files into a subfolder, and
 * the one whose file name matches the requested name is streamed.
 */
using AppApi.Helpers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using AppApi.Models;
using AppUow.Master;
using System.Data.Entity;
using System.Linq;
using System.IO;
using AppUow.Company;
using MsgReader;
using AppModel.Company;
using Z.EntityFramework.Plus;
using AppUow.Helpers;
using System.Data.SqlClient;

namespace AppApi.Controllers
{
    [Authorize]
    public class DownloadEmailAttachmentController : ApiController
    {
        /// <summary>
        /// Unusable until Initialize has called SetDatabase, which sets the company database for
        /// this instance.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            long companyId = Convert.ToInt64(base.RequestContext.RouteData.Values["companyId"]);
            string dbName = null;
            using (var mdb = new MasterDbContext())
            {
                dbName = mdb.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)AppModel.CompanyRecordStatesEnum.Offline)?.Database;
                if (dbName == null)
                {
                    var errResp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(errResp);
                }
            }
            _repository.SetDatabase(dbName);
        }

        [HttpGet]
        public HttpResponseMessage Get(long other, string other2)
        {
            // other2 arrives URL-escaped, so an attachment name such as "a%20b.pdf" becomes "a
            // b.pdf" before matching.
            string attachmentName = Uri.UnescapeDataString(other2);

            FileDownloadModel fileDownloadModel;
            var conStr = _repository.Context.Database.Connection.ConnectionString;
            var documentVersion = _repository.Context.ComDocumentVersions
                .AsNoTracking()
                .Include("ComDocument")
                .Include("ComDocument.ComDocumentAttributes")
                .Include("ComDocument.ComDocumentAttributes.ComAttribute")
                .First(p => p.Id == other);
            var document = documentVersion.ComDocument;
            DocumentUploadDownloadHelper.CheckContentView(_repository, document.ComFolderId);

            if (document.ObjectState == (int)AppModel.ObjectStatesEnum.Archived)
            {
                var arcLoc = document.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT ARCHIVE LOCATION");
                var arcDb = new AppUow.Archive.ArchiveDbContext();
                arcDb.ChangeDatabase(arcLoc.StringValue);
                conStr = arcDb.Database.Connection.ConnectionString;
            }
            // The offset is fixed at 0, and neither the boolean result nor errMsg is examined
            // before fileDownloadModel.Content is used below.
            DocumentUploadDownloadHelper.GetDocumentContent(_repository, conStr, other, 0, null, out fileDownloadModel, out var errMsg);

            var tempDirectory = RegistryHelper.GetSettingValue("ServerWorkingFolder");
            // Only this controller creates the configured working folder when it is missing. Each
            // request then adds its own GUID subfolder.
            if (!Directory.Exists(tempDirectory)) Directory.CreateDirectory(tempDirectory);
            var tempGuid = Guid.NewGuid().ToString();
            var workingFolder = Path.Combine(tempDirectory, tempGuid);
            Directory.CreateDirectory(workingFolder);

            var tempFile = Path.Combine(workingFolder, CompanyRepository.GetCleanFileName(documentVersion.ComDocument.Name));
            // CreateNew throws if the file already exists. Because the folder was just created
            // with a new GUID, it starts empty.
            var tmpFs = File.Open(tempFile, FileMode.CreateNew);

            fileDownloadModel.Content.CopyTo(tmpFs);
            // The source stream is closed and disposed once copied. Content is later reassigned to
            // the extracted attachment's stream.
            fileDownloadModel.Content.Close();
            tmpFs.Close();
            tmpFs.Dispose();
            fileDownloadModel.Content.Dispose();

            var reader = new Reader();

            // .extract the attachment as file
            var tempFolder = Path.Combine(workingFolder, "extract");
            Directory.CreateDirectory(tempFolder);
            var keepAttachments = true;
            List<string> emlFileList = new List<string>();
            List<string> msgFileList = new List<string>();
            // ExtractToFolder writes the message's files under "extract" and returns their paths.
            string[] attachmentFiles = reader.ExtractToFolder(tempFile, tempFolder);
            // Prefixing the separator matches whole file names only, so "report.pdf" matches
            // ".../extract/report.pdf" but not ".../extract/myreport.pdf". EndsWith is
            // case-sensitive, and the first match wins.
            var targetAttachment = attachmentFiles.FirstOrDefault(p => p.EndsWith(Path.DirectorySeparatorChar + attachmentName));
            if(targetAttachment == null)
            {
                // A plain Exception, not an HTTP response, is raised when nothing matches.
                throw new Exception("ATTACHMENT_NOT_FOUND");
            }
            fileDownloadModel.FileName = attachmentName;
            var fi = new FileInfo(targetAttachment);
            // The response body, length and file name all describe the extracted file rather than
            // the stored message.
            fileDownloadModel.Content = File.Open(targetAttachment, FileMode.Open);
            fileDownloadModel.ContentLength = fi.Length;

            // Content-Length comes from the extracted file's size on disk, and buffering is off so
            // the file streams directly.
            HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());
            HttpContext.Current.Response.BufferOutput = false;

             
            // The working folder, holding both the message file and the extract subfolder, is
            // passed to FileHttpResponseMessage together with the stream.
            var response  = new FileHttpResponseMessage(workingFolder);
            response.Content = new StreamContent(fileDownloadModel.Content);
            return response;
        }

    }
}
