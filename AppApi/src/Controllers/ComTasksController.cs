/*
 * Lists a company's tasks over OData as notice rows, read-only, filtered by folder, task document,
 * participant and status. Initialize maps the companyId route value to a live company's database
 * and answers 400 otherwise. The action builds one query against that database, which EnableQuery
 * may extend before it runs.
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
using AppUow.Master;
using AppModel.Master;

namespace AppApi.Controllers
{
    [Authorize,]
    public class ComTasksController : ODataController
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
        /// The tasks of a folder (ComFolderId) or the task document itself (ComDocumentId), both empty: all; with
        /// ComUserSid those the user takes part in; the closed ones only with includeAll. Rows of the model's
        /// ComTasks set (PseudoComNotice), newest first.
        /// </summary>
        [EnableQuery]
        public IQueryable<PseudoComNotice> Get(long? comDocumentId = null, long? comFolderId = null, bool includeAll = false, string comUserSid = null)
        {
            // Kept as an unexecuted set so that the Any below becomes a subquery of the same
            // statement instead of a separate load.
            var participants = _repository.ComTaskParticipants;
            // A task shares its Id with its document, which is why comDocumentId and the
            // participants' ComDocumentId are compared with q.Id. Each null or empty argument
            // drops its condition. For example, comFolderId 4 with comUserSid set keeps only open
            // tasks of documents in folder 4 that the user takes part in, and includeAll widens
            // this to tasks of any status.
            IQueryable<ComTask> entities = _repository.ComTasks.AsNoTracking()
                .Where(q => (comDocumentId == null || q.Id == comDocumentId) && (comFolderId == null || q.ComDocument.ComFolderId == comFolderId)
                    && (includeAll || q.TaskStatus == (int)AppModel.TaskStatusEnum.Open)
                    && (string.IsNullOrEmpty(comUserSid) || participants.Any(p => p.ComDocumentId == q.Id && p.ComUserSid == comUserSid)))
                .OrderByDescending(q => q.Id);
            // ObjectKind is always 1, since a task is a document. Status maps every value other
            // than Open and Completed to "Aborted", and TaskKind maps every value other than
            // Public to "Private".
            return entities.Select(q => new PseudoComNotice
            {
                Id = q.Id,
                NoticeType = (int)AppModel.NoticeTypeEnum.Task,
                ObjectKind = 1,
                ObjectId = q.Id,
                ObjectName = q.ComDocument.Name,
                ObjectNamePath = q.ComDocument.ComFolder.NamePath,
                ComDocumentClassId = q.ComDocument.ComDocumentClassId,
                ComDocumentClassName = q.ComDocument.ComDocumentClass.Name,
                ComUserName = q.TaskOwner,
                ComUserNameSupervisor = q.TaskSupervisor,
                Status = q.TaskStatus == (int)AppModel.TaskStatusEnum.Open ? "Open" : q.TaskStatus == (int)AppModel.TaskStatusEnum.Completed ? "Completed" : "Aborted",
                TaskKind = q.TaskKind == (int)AppModel.TaskKindsEnum.Public ? "Public" : "Private",
                IsHighPriority = q.IsHighPriority
            });
        }
    }
}
