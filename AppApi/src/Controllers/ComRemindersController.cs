/*
 * Reads the signed-in user's reminders of one company as notice rows, and runs a cleanup stored
 * procedure on the same company database. Initialize picks that database from the companyId route
 * value and answers 400 for an unknown or offline company. Every action then works through
 * _repository on that database. The read action returns an unexecuted query, so EnableQuery's
 * options join the SQL. The cleanup opens and closes the repository's connection itself.
 */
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

        /// <summary>
        /// The signed-in user's reminders of a document or folder (ComDocumentId or ComFolderId; both empty: all), the
        /// dismissed ones only with includeAll, as the client's notice grids and diary read them.
        /// </summary>
        [EnableQuery]
        public IQueryable<PseudoComNotice> Get(long? comDocumentId = null, long? comFolderId = null, bool includeAll = false)
        {
            // Rows are always narrowed to this user's SID, whatever the client passes. A null
            // comDocumentId or comFolderId drops that filter, so with comDocumentId 7 only
            // reminders of document 7 pass.
            var userSid = Microsoft.AspNet.Identity.IdentityExtensions.GetUserId(User.Identity);
            // A reminder points at a document or a folder. With ComDocumentId 7 the row gets
            // ObjectKind 1, ObjectId 7, the document's name and its folder's path, and no icon.
            // With only ComFolderId 3 it gets ObjectKind 2, ObjectId 3 and the folder's own name,
            // path and icon. With neither set, ObjectId is 0.
            return _repository.ComReminders.AsNoTracking()
                .Where(p => p.ComUserSid == userSid && (includeAll || !p.IsDismissed)
                    && (comDocumentId == null || p.ComDocumentId == comDocumentId) && (comFolderId == null || p.ComFolderId == comFolderId))
                .Select(p => new PseudoComNotice
                {
                    Id = p.Id,
                    NoticeType = (int)AppModel.NoticeTypeEnum.Reminder,
                    ObjectKind = p.ComDocumentId != null ? 1 : 2,
                    ObjectId = p.ComDocumentId ?? p.ComFolderId ?? 0,
                    ObjectName = p.ComDocumentId != null ? p.ComDocument.Name : p.ComFolder.Name,
                    ObjectNamePath = p.ComDocumentId != null ? p.ComDocument.ComFolder.NamePath : p.ComFolder.NamePath,
                    ComIconId = p.ComDocumentId != null ? (long?)null : p.ComFolder.ComIconId,
                    ComDocumentClassId = p.ComDocumentId != null ? (long?)p.ComDocument.ComDocumentClassId : null,
                    MemoText = p.MemoText,
                    TriggerDateTime = p.RemindOn,
                    ComUserSid = p.ComUserSid,
                    ComUserName = p.ComUser.UserName,
                    Status = p.IsDismissed ? "Dismissed" : "Active",
                    ComReminderId = p.Id,
                    ComNotificationId = p.ComNotificationId
                });
        }

        #region Posting task commands
        /// <summary>
        /// Runs the ComReminders_DeleteOverdueSent stored procedure on the company database chosen
        /// in Initialize, and returns the count that ExecuteNonQuery reports.
        /// </summary>
        [AcceptVerbs("POST")][HttpPost]
        public IHttpActionResult DeleteOverdueSent(int companyId)
        {
            using (var cmd = _repository.Database.Connection.CreateCommand())
            {
                try
                {
                    // CommandTimeout counts seconds; a longer run makes ExecuteNonQuery throw.
                    cmd.CommandTimeout = 300; //5 min
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[ComReminders_DeleteOverdueSent]";
                    // The command was created from this connection, so opening it here is what
                    // lets ExecuteNonQuery run. The finally block closes it even when the call
                    // throws.
                    _repository.Database.Connection.Open();                    

                    // This is the number of rows affected, which can be -1 if the procedure
                    // suppresses row counts.
                    var returnValue = cmd.ExecuteNonQuery();
                    
                    // Written as plain JSON: the OData formatters of this controller write only the model's types.
                    return Json(new { Message = "TASKS REMINDERS SMART OVERDUE CLEANUP COMPLETED", DeletedItemsCount = returnValue });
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
