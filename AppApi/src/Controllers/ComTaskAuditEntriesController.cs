/*
 * Lists the history entries of one task over OData, read-only, flattened with the acting user's
 * name and the activity type's name. Initialize first resolves the companyId route value to a live
 * company's database and answers 400 otherwise. The action then queries that database through
 * _repository.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using AppUow;
using AppUow.Company;
using AppModel.Company;
using AppUow.Master;
using AppModel.Master;

namespace AppApi.Controllers
{
    [Authorize]
    public class ComTaskAuditEntriesController : ODataController
    {
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string companyDb = null;
            using (var dbM = new MasterDbContext())
            {
                // Offline companies are excluded here, so they fail in the same way as an unknown
                // Id.
                var company = dbM.MstCompanies.AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != (int)AppModel.CompanyRecordStatesEnum.Offline);
                companyDb = company?.Database;
                if (companyDb == null)
                {
                    var message = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
                    throw new HttpResponseException(message);
                }
            }
            _repository.SetDatabase(companyDb);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [EnableQuery]
        public IQueryable<PseduoComTaskHistoryEntry> Get(long comTaskId, ODataQueryOptions<PseduoComTaskHistoryEntry> options)
        {
            // comTaskId is required, so every result is bounded to one task. The projection
            // follows the Actor and ComActivityType navigations, which the query provider turns
            // into joins in the same SQL statement.
            var result =
            _repository.ComTaskHistoryEntries
                .AsNoTracking()
                .Where(q => q.ComTaskId == comTaskId)
                .Select(aud => new PseduoComTaskHistoryEntry
                {
                    Id = aud.Id,
                    ComTaskId = aud.ComTaskId,
                    ActorSid = aud.ActorSid,
                    ActorUserName = aud.Actor.UserName,
                    AuditDateTime = aud.AuditDateTime,
                    ComActivityTypeId = aud.ComActivityTypeId,
                    ComActivityTypeName = aud.ComActivityType.Name,
                    Description = aud.Description
                });
            // Returned unexecuted, so EnableQuery can add $filter, $orderby or paging on the
            // projected type, including the name columns.
            return result;
        }
    }
}
