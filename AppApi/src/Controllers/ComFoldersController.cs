/*
 * Serves a company's folders over OData, read-only. Before any action runs, Initialize maps the
 * companyId route value to that company's database. An unknown or offline company ends the request
 * with 400.
 */
using System;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using AppUow.Company;
using AppModel.Company;
using AppUow.Master;
using AppModel.Master;
using AppApi.Models;
using System.Net;
using System.Net.Http;

namespace AppApi.Controllers
{
    [Authorize,]
    public class ComFoldersController : ODataController
    {
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            // Runs first because it sets RequestContext and Request, which are both read below.
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string companyDb = null;
            using (var dbM = new MasterDbContext())
            {
                // Offline companies are filtered out here, so they give null just as an unknown Id
                // does.
                companyDb = dbM.MstCompanies.AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)AppModel.CompanyRecordStatesEnum.Offline)?.Database;
                if (companyDb == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }                
            }
            // Every later query of _repository goes to this database, so it must be set before the
            // actions run.
            _repository.SetDatabase(companyDb);            
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [EnableQuery]
        public IQueryable<ComFolder> Get(ODataQueryOptions<ComFolder> options)
        {
            // Returned unexecuted so that the query options of EnableQuery become part of the SQL.
            var entities = _repository.ComFolders.Select(cu => cu);
            return entities;
        }

        [EnableQuery]
        public SingleResult<ComFolder> Get([FromODataUri] long key)
        {
            var result = _repository.ComFolders.Where(p => p.Id == key);
            return SingleResult.Create(result);
        }
    }
}
