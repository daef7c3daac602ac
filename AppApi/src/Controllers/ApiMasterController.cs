/*
 * Lists, from the master database, the companies a signed-in user can log into: companies that are
 * not offline and whose own database holds a role for the user on an active account. The
 * controller owns one MasterDbContext per instance and disposes it along with the controller. Each
 * company database is opened through its own short-lived CompanyDbContext, repointed with
 * ConnectionTools.ChangeDatabase.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using AppApi.Providers;
using AppModel;
using AppModel.Master;
using Microsoft.AspNet.Identity;
using Breeze.ContextProvider;
using Breeze.WebApi2;
using AppApi.Helpers;
using AppUow.Helpers;
using AppUow.Master;

namespace AppApi.Controllers
{
    [BreezeController, Authorize, AuthorizeNormalUsage]
    public class ApiMasterController : ApiController
    {

        #region Ini

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dbContext.Dispose();
            }
            base.Dispose(disposing);
        }

        private readonly MasterDbContext _dbContext = new MasterDbContext();

        #endregion

        #region Get methods
        /// <summary>
        /// Only the exact searchTerm "/loggable" produces results; any other value, null included,
        /// yields { r: [] }.
        /// </summary>
        public IHttpActionResult GetCompanyList(string searchTerm)
        {
            var sysUser = User.Identity.GetUserId();
            var user = HttpContext.Current.User.Identity.GetUserName();

            var companies = _dbContext.MstCompanies.AsQueryable();
            if (searchTerm == "/loggable")
            {
                companies = companies.Where(p => p.RecordState != (int)CompanyRecordStatesEnum.Offline);
                // The master query is materialized first so the loop can open a separate context
                // per company, which costs one company-database query per company that is not
                // offline.
                var companies2 = companies.ToList();
                var companies3 = new List<MstCompany>();
                foreach (var mstCompany in companies2)
                {
                    using (var cn = new AppUow.Company.CompanyDbContext())
                    {
                        ConnectionTools.ChangeDatabase(cn, mstCompany.Database, "", "", "", false, "CompanyConnectionString", false);
                        // Any() only tests that a role row exists for this Sid whose user is
                        // Active; a user with no role, or an inactive one, excludes the company.
                        var flag =
                            cn.ComUserRoles.Include("ComUser").Any(
                                p => p.ComUserSid == sysUser && p.ComUser.RecordState == (int)UserRecordStatesEnum.Active);
                        if (flag)
                        {
                            companies3.Add(mstCompany);
                        }
                    }
                }
                // Sorting by Name happens in memory after filtering, because the list was built
                // across several databases.
                companies3 = companies3.OrderBy(c => c.Name).ToList();
                var result = new { r = companies3 };
                return Ok(result);
            }
            var result2 = new { r = new List<MstCompany>() };
            return Ok(result2);
        }
        #endregion
    }
}
