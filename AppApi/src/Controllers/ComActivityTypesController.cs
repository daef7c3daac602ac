/*
 * Serves a company's activity types over OData, read-only. Initialize resolves the company from
 * the route to its database before any action runs. Both Get actions return queries that
 * EnableQuery shapes and runs against that database.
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

namespace AppApi.Controllers
{
    [Authorize,]
    public class ComActivityTypesController : ODataController
    {
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            // A missing route value converts to 0, and a non-numeric one throws.
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);

            string companyDb = null;
            using (var dbM = new MasterDbContext())
            {
                // First throws if no company with this Id is online, so the request fails before
                // SetDatabase is reached.
                companyDb = dbM.MstCompanies.AsNoTracking().First(p => p.Id == companyId && p.RecordState != (int)AppModel.CompanyRecordStatesEnum.Offline).Database;
            }
            _repository.SetDatabase(companyDb);            
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [EnableQuery]
        public IQueryable<ComActivityType> Get(ODataQueryOptions<ComActivityType> options)
        {
            var entities = _repository.ComActivityTypes.Select(cu => cu);
            return entities;
        }

        [EnableQuery]
        public SingleResult<ComActivityType> Get([FromODataUri] long key)
        {
            // The key filter stays a query, so SingleResult lets EnableQuery apply $select or
            // $expand to the single row.
            var result = _repository.ComActivityTypes.Where(p => p.Id == key);
            return SingleResult.Create(result);
        }
    }
}
