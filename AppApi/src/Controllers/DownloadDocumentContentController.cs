/*
 * Streams the stored content of one document version. Initialize first points the shared
 * repository at the calling company's database. Get then loads the version, runs the folder
 * content-view check, and reads the bytes through DocumentUploadDownloadHelper, using the archive
 * database when the document is archived.
 */
using AppApi.Helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using AppApi.Models;
using AppUow.Master;
using System.Data.Entity;
using System.Linq;
using AppUow.Company;
using MsgReader;
using AppModel.Company;
using Z.EntityFramework.Plus;
using AppUow.Helpers;
using System.Data.SqlClient;
using AppUow.Archive;

namespace AppApi.Controllers
{
    [Authorize]
    public class DownloadDocumentContentController : ApiController
    {
        /// <summary>
        /// Has no database until Initialize calls SetDatabase, so Get depends on Initialize having
        /// run first for this instance.
        /// </summary>
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            // A missing companyId route value converts to 0 instead of throwing, and is then
            // looked up like any other id.
            long companyId = Convert.ToInt64(base.RequestContext.RouteData.Values["companyId"]);
            string dbName = null;
            using (var mdb = new MasterDbContext())
            {
                // Offline companies are excluded. If no row matches, or the row has no Database
                // value, the null-conditional gives null and the request ends with 400.
                dbName = mdb.MstCompanies.AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)AppModel.CompanyRecordStatesEnum.Offline)?.Database;
                if (dbName == null)
                {
                    var errResp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(errResp);
                }
            }
            _repository.SetDatabase(dbName);
        }
         
        [HttpGet] 
        public HttpResponseMessage Get(long other, double timespanoffset)
        {
            FileDownloadModel fileDownloadModel;
            string errorMessage = null;
            // Holds the company database by default. Only the archive branch below replaces it,
            // and GetDocumentContent reads from whichever value is left.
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
                // First throws if an archived document lacks this attribute. Its StringValue names
                // the archive database, and only that context's connection string is kept.
                var arcLoc = document.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT ARCHIVE LOCATION");
                var arcDb = new ArchiveDbContext();
                arcDb.ChangeDatabase(arcLoc.StringValue);
                conStr = arcDb.Database.Connection.ConnectionString;
            }

            // False yields 404 "Invalid ID". True with an error message still returns the content
            // stream.
            if (!DocumentUploadDownloadHelper.GetDocumentContent(_repository, conStr, other, timespanoffset, null, out fileDownloadModel, out errorMessage))
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
            }
            else
            {
                if (errorMessage == null)
                {
                    // Sets the length on the underlying ASP.NET response from the helper's value
                    // and turns off buffering, so the stream is sent as it is read.
                    System.Web.HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());
                    System.Web.HttpContext.Current.Response.BufferOutput = false;
                    var response = new HttpResponseMessage(HttpStatusCode.OK);
                    response.Content = new StreamContent(fileDownloadModel.Content);
                    return response;
                }
                else
                {
                    // The message goes to FileHttpResponseMessage's constructor while the stream
                    // remains the body.
                    var fmException = new FileHttpResponseMessage(errorMessage);
                    fmException.Content = new StreamContent(fileDownloadModel.Content);
                    return fmException;
                }
            }
        }

    }
}
