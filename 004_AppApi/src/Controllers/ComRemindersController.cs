using System;
using System.Data;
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
using AppModel.Master;
using AppApi.Models;
using AppUow.Master;

namespace AppApi.Controllers
{
    [Authorize,]
    public class ComRemindersController : ODataController
    {
        private readonly CompanyRepository _repository = new CompanyRepository();

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
            string companyDb = null;
            using (var dbM = new MasterDbContext())
            {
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

        #region Posting task commands
        [AcceptVerbs("POST")][HttpPost]
        public IHttpActionResult DeleteOverdueSent(int companyId)
        {
            using (var cmd = _repository.Database.Connection.CreateCommand())
            {
                try
                {
                    cmd.CommandTimeout = 300; //5 min
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[ComReminders_DeleteOverdueSent]";
                    _repository.Database.Connection.Open();                    

                    var returnValue = cmd.ExecuteNonQuery();
                    
                    return Ok(new { Message = "TASKS REMINDERS SMART OVERDUE CLEANUP COMPLETED", DeletedItemsCount = returnValue });
                }
                finally
                {
                    _repository.Database.Connection.Close();
                }
            }

        }
        #endregion
}
}
