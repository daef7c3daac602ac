using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using AppApi.Helpers;
using AppModel;
using AppModel.Company;
using Newtonsoft.Json.Linq;

namespace AppApi.Controllers
{
    public partial class CompanyController : ApiController
    {
        /// <summary>
        /// The values offered for a document's attributes in a folder (new document, properties and task dialogs):
        /// every value of an attribute that the folder and the folders above it (its IdPath) hold, as text, under
        /// "&lt;ComAttributeId&gt;-&lt;n&gt;". Folder-only attributes are left out, as the dialogs make a document
        /// attribute of every attribute they find here.
        /// </summary>
        [HttpGet]
        public Dictionary<string, string> GetListOfPossibleValues(long comFolderId)
        {
            try
            {
                var idPath = _repository.ComFolders.AsNoTracking().First(p => p.Id == comFolderId).IdPath;
                var folderIds = idPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
                var values = _repository.ComFolderAttributes.AsNoTracking()
                    .Where(p => folderIds.Contains(p.ComFolderId) && p.ComAttribute.ApplicableObjectKind != (int)ObjectKindsEnum.Folder).ToList()
                    .Select(p => new { p.ComAttributeId, Value = p.StringValue ?? p.DateTimeValue?.ToString() ?? p.IntegerValue?.ToString() ?? p.BooleanValue?.ToString() })
                    .Where(p => p.Value != null);
                return values.Select((p, n) => new { Key = p.ComAttributeId + "-" + n, p.Value }).ToDictionary(p => p.Key, p => p.Value);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>The attribute of each external application's client folder that holds the task import's client code.</summary>
        static readonly Dictionary<string, string> ClientCodeAttributes = new Dictionary<string, string> { ["WB"] = "WB-ClientCode", ["BA"] = "BA-ClientNo_IDX", ["IN"] = "IN-ClientId" };

        /// <summary>
        /// One row of the task import: the task is made by SaveTask in the client's folder below the root folder of
        /// the application and database (or in the folder below it whose attribute Level2Name holds Level2Value),
        /// with the class named (default Task), the owner and supervisor named as participants.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage CreateTask(JObject inputValues)
        {
            try
            {
                string applicationCd = (string)inputValues["ApplicationCd"], databaseId = (string)inputValues["DatabaseId"];
                var rootIdPaths = _repository.ComExternalApplicationRootFolders.AsNoTracking()
                    .Where(p => p.ComExternalApplicationWindowsFolder.ComExternalApplicationCd == applicationCd && p.DatabaseQualifier == databaseId)
                    .Select(p => p.ComFolder.IdPath).ToList();
                var comFolder = GetFolderBelow(rootIdPaths, ClientCodeAttributes[applicationCd], (string)inputValues["Level1Value"]);
                if (comFolder != null && !string.IsNullOrEmpty((string)inputValues["Level2Value"]))
                    comFolder = GetFolderBelow(new List<string> { comFolder.IdPath }, (string)inputValues["Level2Name"], (string)inputValues["Level2Value"]);
                if (comFolder == null)
                    throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

                string taskClass = string.IsNullOrEmpty((string)inputValues["TaskClass"]) ? "Task" : (string)inputValues["TaskClass"];
                string owner = (string)inputValues["TaskOwner"], supervisor = (string)inputValues["TaskSupervisor"];
                string ownerSid = string.IsNullOrEmpty(owner) ? null : _repository.ComUsers.AsNoTracking().First(p => p.UserName == owner).Sid;
                string supervisorSid = string.IsNullOrEmpty(supervisor) ? null : _repository.ComUsers.AsNoTracking().First(p => p.UserName == supervisor).Sid;
                var participants = new JArray();
                if (ownerSid != null)
                    participants.Add(new JObject { ["ComUserSid"] = ownerSid, ["IsOwner"] = true, ["IsSupervisor"] = false });
                if (supervisorSid != null)
                    participants.Add(new JObject { ["ComUserSid"] = supervisorSid, ["IsOwner"] = false, ["IsSupervisor"] = true });

                var taskValues = new JObject
                {
                    ["taskInformation"] = new JObject
                    {
                        ["documentClassId"] = _repository.ComDocumentClasses.AsNoTracking().First(p => p.Name == taskClass).Id,
                        ["documentDescription"] = inputValues["TaskDescription"],
                        // Named as the desktop client names a task: its description and the .html extension.
                        ["documentName"] = (string)inputValues["TaskDescription"] + ".html",
                        ["taskOwnerSid"] = ownerSid,
                        ["taskSupervisorSid"] = supervisorSid,
                        ["taskKind"] = (int)("Private".Equals((string)inputValues["TaskKind"], StringComparison.OrdinalIgnoreCase) ? TaskKindsEnum.Private : TaskKindsEnum.Public),
                        ["isHighPriority"] = "High".Equals((string)inputValues["TaskPriority"], StringComparison.OrdinalIgnoreCase),
                        ["startDate"] = inputValues["TaskStartDate"],
                        ["dueDate"] = inputValues["TaskDueDate"],
                        ["remindBefore"] = inputValues["ReminderDays"]
                    },
                    ["documentAttributeList"] = new JArray(),
                    ["taskParticipantList"] = participants
                };
                var result = ApiCompanyController.SaveTask(_repository.Context.Database.Connection.Database, comFolder.Id, taskValues);
                // SaveTask answers its failure as a 400 response whose content is the message, which the import needs as the reason.
                if (result is ResponseMessageResult failure)
                    throw new Exception(failure.Response.Content.ReadAsStringAsync().Result);

                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.ThrowHttpResponseException(ex);
            }
        }

        /// <summary>A live folder below one of the folders of the IdPaths given whose attribute of that name holds the value, or null.</summary>
        private ComFolder GetFolderBelow(List<string> idPaths, string attributeName, string value)
        {
            var query = from x in _repository.ComFolders.AsNoTracking()
                        join y in _repository.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                        join a in _repository.ComFolderAttributes.AsNoTracking() on x.Id equals a.ComFolderId
                        where a.ComAttribute.Name == attributeName && a.StringValue == value
                        select x;
            return query.ToList().FirstOrDefault(x => idPaths.Any(p => x.IdPath.StartsWith(p) && x.IdPath != p));
        }
    }
}
