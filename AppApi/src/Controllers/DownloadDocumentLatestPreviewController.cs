/*
 * Streams the latest preview of a stored document to authorized callers. Initialize runs before
 * the action: it reads the companyId route value, looks up that company's database name in the
 * master database and points the repository at it. Get then calls the helper's content-view check,
 * fetches the preview and streams it unbuffered.
 */
using AppApi.Helpers;
using AppModel.Master;
using AppUow.Company;
using AppUow.Master;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace AppApi.Controllers
{
    [Authorize]
    public class DownloadDocumentLatestPreviewController : System.Web.Http.ApiController
    {
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            // A missing companyId route value converts to 0.
            var companyId = System.Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);

            //Get Company DbName from Master
            var database = (string)null;

            using (var db = new MasterDbContext())
            {
                database =
                    db.MstCompanies.AsNoTracking().AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;

                // A company that is absent or has RecordState 0 ends the request with 400 before
                // Get runs.
                if (database == null)
                {
                    var resp =
                        Request.CreateErrorResponse(
                            HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");

                    throw new System.Web.Http.HttpResponseException(resp);
                }
            }

            _repository.SetDatabase(database);
        }

        [HttpGet]
        public HttpResponseMessage Get(long other)
        {
            DocumentUploadDownloadHelper.CheckDocumentContentView(_repository, other);
            var document =
                DocumentUploadDownloadHelper.GetDocumentLatestPreview(_repository, other, out var fileDownloadModel);

            // On a false result the request returns 404, and fileDownloadModel is not read.
            if (!document)
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Invalid ID");
            }

            HttpContext.Current.Response.AddHeader("Content-Length", fileDownloadModel.ContentLength.ToString());

            // With buffering off, the preview is sent to the client as it is read.
            HttpContext.Current.Response.BufferOutput = false;

            var res = new HttpResponseMessage(HttpStatusCode.OK);

            res.Content = new StreamContent(fileDownloadModel.Content);

            return res;

        }
    }
}
