/*
 * Creates or updates a task, which is stored as a document in a folder along with task, attribute,
 * participant, reminder, notification, audit and history rows. The JSON body has three parts:
 * taskInformation holds the document and task fields, taskParticipantList the participants, and
 * documentAttributeList extra attribute values. The action first checks that the folder exists and
 * that the caller may create and modify content there. A null documentId then takes the create
 * path, and any other value takes the update path. Every write goes through one repository context
 * inside a single database transaction, which is committed at the end or rolled back on any
 * exception. A static overload points a new controller at a named database and calls the action.
 */
using Breeze.WebApi2;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using Microsoft.AspNet.OData;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using Newtonsoft.Json.Linq;
using AppUow.Helpers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.IO;
using System.Web.Http.Routing;
using System.Data;
using Microsoft.OData;
using Microsoft.OData.UriParser;
using Microsoft.OData.Edm;
using Breeze.ContextProvider.EF6;
using Breeze.ContextProvider;
using Microsoft.AspNet.Identity;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        /// <summary>
        /// comFolderId names the target folder and inputValues is the JSON body. On success the
        /// action returns 200 with the saved document entity and the folder's NamePath. Any
        /// exception, including the permission and missing-row exceptions thrown below, is turned
        /// into a 400 response by the catch block at the end.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SaveTask(long comFolderId, JObject inputValues)
        {
            // Every SaveChanges call below runs inside this transaction, so the saves made
            // part-way through only become permanent at the Commit near the end. An exception
            // anywhere rolls all of them back together.
            using (System.Data.Entity.DbContextTransaction dbTransaction = _repository.Context.Database.BeginTransaction())
            {
                try
                {
                    //*** BEGIN FOR Saving ComDocument Row Information and child ROWS: ComDocumentAttribute ***

                    long? documentId = null;
                    // -1 stays in place when the body has no documentClassId, and it is then used
                    // unchanged in the class-attribute query and in the DOCUMENT CLASS name
                    // lookup.
                    long documentClassId = -1;
                    string documentDescription = null;
                    string documentName = null;
                    string newExt = null;
                    string taskOwnerSid = null;
                    string taskSupervisorSid = null;
                    // Keeps -1 when taskKind is absent. Further down the value is compared only
                    // against the Public and Private enum codes.
                    int taskKind = -1;
                    bool isHighPriority = false;
                    // Any date the body leaves out falls back to the server's local current time.
                    // The three DateTimeOffset defaults take the local offset from the implicit
                    // conversion.
                    DateTime startDate = DateTime.Now;
                    DateTime dueDate = DateTime.Now;
                    DateTimeOffset creationDate = DateTime.Now;
                    DateTimeOffset modificationDate = DateTime.Now;
                    DateTimeOffset uploadDate = DateTime.Now;
                    // remindBefore is a number of days. Each reminder's RemindOn is dueDate minus
                    // that many days, so a due date on day 20 with the default 5 gives day 15.
                    int remindBefore = 5;

                    // comDocument is filled by one of the two branches below and returned in the
                    // response. taskOwner and taskSupervisor stay null unless a non-empty SID was
                    // sent and resolved.
                    AppModel.Company.ComDocument comDocument = null;
                    AppModel.Company.ComUser taskOwner = null;
                    AppModel.Company.ComUser taskSupervisor = null;

                    // SelectToken returns null when the body has no taskInformation property, so
                    // the Children call below then throws and the request ends as a 400.
                    JToken objectInformation = inputValues.SelectToken("taskInformation");

                    // Each property is tested against every known name in turn. Unknown names are
                    // ignored, and if a name appears twice the later value overwrites the earlier
                    // one. ToList takes a snapshot of the children before the loop reads them.
                    foreach (JToken child in objectInformation.Children().ToList())
                    {
                        // This cast requires taskInformation to be a JSON object, because only an
                        // object's children are JProperty tokens.
                        JProperty prop = (JProperty)child;
                        if (prop.Name == "documentId")
                        {
                            // Reading the value as a string first lets both JSON null and an empty
                            // string mean "no document", which selects the create path. A number
                            // or a numeric string is then converted to long.
                            string tmp = (string)prop.Value;
                            if (!string.IsNullOrEmpty(tmp))
                            {
                                documentId = (long)prop.Value;
                            }
                        }
                        // The explicit long conversion accepts a JSON integer or a numeric string.
                        // A non-numeric value throws and aborts the save.
                        if (prop.Name == "documentClassId")
                        {
                            documentClassId = (long)prop.Value;
                        }
                        // If present, the description must be a string rather than JSON null,
                        // because its Length is read right away.
                        if (prop.Name == "documentDescription")
                        {
                            documentDescription = (string)prop.Value;
                            // A description longer than 254 characters is cut to its first 253.
                            // Values of 254 or fewer characters are kept as they are.
                            if (documentDescription.Length > 254) { documentDescription = documentDescription.Substring(0, 253); }
                        }
                        if (prop.Name == "documentName")
                        {
                            documentName = (string)prop.Value;
                            // The extension is taken before any shortening so that it survives the
                            // cut. For example, "plan.docx" gives ".docx".
                            newExt = Path.GetExtension(documentName);
                            // Only names longer than 254 characters are shortened. The stem is
                            // trimmed so that stem plus extension comes to at most 254 characters.
                            if (documentName.Length > 254)
                            {
                                int lastIndexOfDot = documentName.LastIndexOf('.');
                                // A long name with no dot keeps its full length. Here continue
                                // only skips the remaining name checks for this one property, so
                                // nothing else in the loop is lost.
                                if (lastIndexOfDot < 0) { continue; }
                                string newDocNamePart = documentName.Substring(0, lastIndexOfDot);
                                if (newExt != null)
                                {
                                    // Worked case: a 300-character name ending in ".pdf" has its
                                    // last dot at index 296, giving a 296-character stem. Because
                                    // 296 > 254 − 4, the stem is cut to 250 characters, and the
                                    // rebuilt name is exactly 254 characters long.
                                    if (newDocNamePart.Length > (254 - newExt.Length))
                                    {
                                        newDocNamePart = newDocNamePart.Substring(0, (254 - newExt.Length));
                                    }
                                }
                                else
                                {
                                    newDocNamePart = newDocNamePart.Substring(0, 254);
                                }
                                documentName = newDocNamePart + newExt;
                            }
                        }
                        // Owner and supervisor are resolved to users while the body is being
                        // parsed. First throws when no user has the given SID, which fails the
                        // whole request.
                        if (prop.Name == "taskOwnerSid")
                        {
                            taskOwnerSid = (string)prop.Value;
                            if (!string.IsNullOrEmpty(taskOwnerSid))
                            {
                                taskOwner = _repository.Context.ComUsers.First(p => p.Sid == taskOwnerSid);
                            }
                        }
                        if (prop.Name == "taskSupervisorSid")
                        {
                            taskSupervisorSid = (string)prop.Value;
                            if (!string.IsNullOrEmpty(taskSupervisorSid))
                            {
                                taskSupervisor = _repository.Context.ComUsers.First(p => p.Sid == taskSupervisorSid);
                            }
                        }
                        // The int conversion accepts a JSON integer or a numeric string. The value
                        // is later compared with the task kind enum codes.
                        if (prop.Name == "taskKind")
                        {
                            taskKind = (int)prop.Value;
                        }
                        if (prop.Name == "isHighPriority")
                        {
                            isHighPriority = (bool)prop.Value;
                        }
                        // The value is converted to DateTime, then implicitly widened to
                        // DateTimeOffset. A DateTime that is not UTC gets the server's local
                        // offset.
                        if (prop.Name == "creationDate")
                        {
                            creationDate = (DateTime)(prop.Value);
                        }
                        if (prop.Name == "modificationDate")
                        {
                            modificationDate = (DateTime)prop.Value;
                        }
                        if (prop.Name == "uploadDate")
                        {
                            uploadDate = (DateTime)prop.Value;
                        }
                        if (prop.Name == "startDate")
                        {
                            startDate = (DateTime)prop.Value;
                        }
                        if (prop.Name == "dueDate")
                        {
                            dueDate = (DateTime)prop.Value;
                        }
                        // This value overrides the 5-day default used for every reminder's
                        // RemindOn, on both the create and the update path.
                        if (prop.Name == "remindBefore")
                        {
                            remindBefore = (int)prop.Value;
                        }
                    }
                    //*** END FOR Saving ComDocument Row Information ***

                    JToken documentAttributeList = inputValues.SelectToken("documentAttributeList");

                    // Both lists are read with Children later on. The update path also casts
                    // documentAttributeList to JArray, so both are expected to be JSON arrays.
                    JToken taskParticipantList = inputValues.SelectToken("taskParticipantList");

                    // These two lists are loaded after the parsing loop. The second query depends
                    // on documentClassId having already been read from the body.
                    List<AppModel.Company.ComAttribute> lstComAttributes = _repository.ComAttributes.Where(p => p.ComExternalApplicationCd != null).ToList();

                    List<ComDocumentClassAttribute> lstComDocumentClassAttributes = _repository.ComDocumentClassAttributes.Where(p => p.ComDocumentClassId == documentClassId).ToList();

                    // The caller's identity comes from the current HTTP context through ASP.NET
                    // Identity, so the action needs a live request, and so does the static
                    // overload. The SID is used for the permission check and in audit, history and
                    // version rows.
                    string comUserSid = HttpContext.Current.User.Identity.GetUserId();
                    string currentUserName = HttpContext.Current.User.Identity.GetUserName();

                    // The inner join keeps only folders that also have a row in ComFoldersLive. A
                    // folder without a live row is reported as missing, exactly like one that does
                    // not exist.
                    var folderQuery = from x in _repository.ComFolders.AsNoTracking()
                        join y in _repository.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                        select new { x, y };

                    // The filter on comFolderId is applied to the joined query, and only the
                    // folder entity is taken. AsNoTracking means this folder instance is only
                    // read, never saved.
                    ComFolder comFolder = folderQuery.Where(h => h.x.Id == comFolderId).Select(h => h.x).FirstOrDefault();

                    if (comFolder == null)
                    {
                        // The enum member's name becomes the exception message. The catch block
                        // returns that name as the 400 body, with "System.Exception" as the reason
                        // phrase.
                        throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                    }

                    // The returned ids are the operations the caller is allowed to perform on this
                    // folder. Content creation and modification must be among them for either path
                    // to go ahead.
                    List<long> lstAllowedUserOperationIds = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolderId, comUserSid);

                    long activityTypeIdChecking = (long)FolderOperationsEnum.ContentCreationAndModification;

                    if (!lstAllowedUserOperationIds.Contains(activityTypeIdChecking))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                    // No documentId means a brand-new task. Otherwise the existing document in
                    // this folder is updated.
                    if (documentId == null)
                    {
                        comDocument = new AppModel.Company.ComDocument();
                        // The stored name is the parsed name passed through GetCleanFileName. The
                        // extension lookup below reads this stored name, not the raw input.
                        comDocument.Name = CompanyRepository.GetCleanFileName(documentName);
                        comDocument.ComFolderId = comFolder.Id;
                        comDocument.ComDocumentClassId = documentClassId;
                        // New documents start in the Live object state, and they get a matching
                        // ComDocumentsLive row once their id is known.
                        comDocument.ObjectState = (int)ObjectStatesEnum.Live;

                        // Path.GetExtension keeps the leading dot and returns an empty string for
                        // a name without one. For example, "notes.txt" gives ".txt".
                        string ext = Path.GetExtension(comDocument.Name);

                        // Extensions are shared rows looked up by exact name. A missing one is
                        // inserted and saved right away, so that its Id is set before the document
                        // refers to it.
                        AppModel.Company.ComDocumentExtension comDocumentExtension = _repository.ComDocumentExtensions.FirstOrDefault(p => p.Name == ext);

                        if (comDocumentExtension == null)
                        {
                            comDocumentExtension = new ComDocumentExtension();
                            comDocumentExtension.Name = ext;
                            _repository.Context.ComDocumentExtensions.Add(comDocumentExtension);
                            _repository.Context.SaveChanges();
                        }

                        comDocument.ComDocumentExtensionId = comDocumentExtension.Id;

                        // The document is saved by itself so that its Id is available. The live,
                        // version, task, attribute, participant and reminder rows below all use
                        // that Id as their key or as a foreign key.
                        _repository.Context.ComDocuments.Add(comDocument);
                        _repository.Context.SaveChanges();

                        // The live row reuses the document's Id as its own key, the same
                        // one-to-one pattern as the ComFoldersLive join used for folders above.
                        ComDocumentLive comDocumentLive = new ComDocumentLive() { Id = comDocument.Id };
                        _repository.Context.ComDocumentsLive.Add(comDocumentLive);
                        _repository.Context.SaveChanges();

                        // A task starts at version 1, created by the caller at the current UTC
                        // time. The save that follows gives the version an Id for the blob row.
                        ComDocumentVersion comDocumentVersion = new ComDocumentVersion()
                        {
                            ComDocumentId = comDocument.Id,
                            DocumentVersion = 1,
                            CreatedByComUserSid = comUserSid,
                            CreationDateTime = DateTimeOffset.UtcNow
                        };
                        _repository.Context.ComDocumentVersions.Add(comDocumentVersion);
                        _repository.Context.SaveChanges();

                        // The blob is keyed by the version's Id and holds empty content and
                        // preview arrays. It is written by the save that follows the attribute
                        // rows.
                        ComDocumentVersionBlob comDocumentVersionBlob = new ComDocumentVersionBlob()
                        {
                            Id = comDocumentVersion.Id,
                            DocumentContent = new byte[] { },
                            DocumentPreview = new byte[] { },
                        };
                        _repository.Context.ComDocumentVersionBlobs.Add(comDocumentVersionBlob);

                        // The task row shares the document's Id and starts Open. Owner and
                        // supervisor are stored as cleaned user names, not SIDs, and the update
                        // path later compares and looks up users by these names.
                        ComTask comTask = new ComTask()
                        {
                            Id = comDocument.Id,
                            TaskKind = taskKind,
                            TaskStatus = (int)TaskStatusEnum.Open,
                            TaskSupervisor = taskSupervisor == null ? (string)null : CompanyRepository.GetCleanValue(taskSupervisor.UserName),
                            TaskOwner = taskOwner == null ? (string)null : CompanyRepository.GetCleanValue(taskOwner.UserName),
                            IsHighPriority = isHighPriority
                        };
                        _repository.Context.ComTasks.Add(comTask);

                        // The open-task row shares the document's Id, which matches the Open
                        // status set above.
                        ComTaskOpen comTaskOpen = new ComTaskOpen() { Id = comDocument.Id };
                        _repository.Context.ComTasksOpen.Add(comTaskOpen);

                        // Only the Public kind gets a public row. Any other value, including the
                        // -1 default, gets a private row.
                        if (comTask.TaskKind == (int)TaskKindsEnum.Public)
                        {
                            ComTaskPublic comTaskPublic = new ComTaskPublic() { Id = comDocument.Id };
                            _repository.Context.ComTasksPublic.Add(comTaskPublic);
                        }
                        else
                        {
                            ComTaskPrivate comTaskPrivate = new ComTaskPrivate() { Id = comDocument.Id };
                            _repository.Context.ComTasksPrivate.Add(comTaskPrivate);
                        }

                        // Each block below adds one attribute row for the new document, found by a
                        // fixed attribute name. First throws if any of these names is missing from
                        // ComAttributes, which aborts the whole save. Reusing the variable is
                        // harmless because each instance is added to the context before it is
                        // replaced.
                        ComDocumentAttribute comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK STATUS").Id;
                        comDocumentAttribute.StringValue = TaskStatusEnum.Open.ToString();
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        // The completion-date row is created without a value. The update path in
                        // this method never writes it.
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK COMPLETION DATE").Id;
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK DUE DATE").Id;
                        // The explicit conversion gives the DateTime the local offset unless its
                        // kind is UTC, in which case the offset is zero.
                        comDocumentAttribute.DateTimeValue = (DateTimeOffset)dueDate;
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK PRIORITY").Id;
                        // The priority is stored as the High or Normal enum name, the same text
                        // that the update path later compares to decide whether to log a priority
                        // change.
                        comDocumentAttribute.StringValue = isHighPriority == true ? TaskPrioritiesEnum.High.ToString() : TaskPrioritiesEnum.Normal.ToString();
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK KIND").Id;
                        // Here any value other than the Private code is stored as the Public name.
                        // The update path writes this attribute with the same rule.
                        comDocumentAttribute.StringValue = taskKind == (int)TaskKindsEnum.Private ? TaskKindsEnum.Private.ToString() : TaskKindsEnum.Public.ToString();
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK START DATE").Id;
                        comDocumentAttribute.DateTimeValue = (DateTimeOffset)startDate;
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK OWNER").Id;
                        comDocumentAttribute.StringValue = taskOwner == null ? (string)null : CompanyRepository.GetCleanValue(taskOwner.UserName);
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR").Id;
                        comDocumentAttribute.StringValue = taskSupervisor == null ? (string)null : CompanyRepository.GetCleanValue(taskSupervisor.UserName);
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "DOCUMENT DESCRIPTION").Id;
                        comDocumentAttribute.StringValue = CompanyRepository.GetCleanValue(documentDescription);
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "DOCUMENT CLASS").Id;
                        // The class name is read from ComDocumentClasses by documentClassId. First
                        // throws when no class has that id, as happens for the -1 default.
                        comDocumentAttribute.StringValue = CompanyRepository.GetCleanValue(_repository.Context.ComDocumentClasses.First(p => p.Id == documentClassId).Name);
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "DOCUMENT CREATION DATE").Id;
                        comDocumentAttribute.DateTimeValue = creationDate;
                        // The document's own CreatedDatetime is given the same request value as
                        // the DOCUMENT CREATION DATE attribute. Both are written by the save
                        // below.
                        comDocument.CreatedDatetime = creationDate;
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        comDocumentAttribute = new ComDocumentAttribute();
                        comDocumentAttribute.ComDocumentId = comDocument.Id;
                        comDocumentAttribute.ComAttributeId = _repository.Context.ComAttributes.First(p => p.Name == "DOCUMENT UPLOAD DATE").Id;
                        comDocumentAttribute.DateTimeValue = uploadDate;
                        _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);

                        // This single save writes the blob, the task rows, the public or private
                        // row, all the attribute rows added above and the creation date.
                        _repository.Context.SaveChanges();

                        // The helper receives the context and the saved document in create mode,
                        // together with the caller's SID and user name. None of the rows added
                        // above is DOCUMENT NAME, so the lookup just below relies on this call
                        // leaving such a row in the document's attribute collection.
                        DataHelper.AddComDocumentDefaultAttributes(_repository.Context, comDocument, comDocumentDescription: documentDescription, comDocumentCategoryTypeCd: "NORDETRA TASK", comDocumentVersionNo: 0, creationDate: DateTimeOffset.UtcNow, modificationDate: DateTimeOffset.UtcNow, comUserSysName: comUserSid, createdOrModifiedBy: currentUserName, lstAllowableFileExtensions: null, lstVisibilitySids: null, isCreateMode: true);

                        //Add Attribute[DOCUMENT NAME]
                        AppModel.Company.ComAttribute attributeDocumentName = _repository.Context.ComAttributes.First(q => q.Name == "DOCUMENT NAME");
                        // First throws if the document's attribute collection has no DOCUMENT NAME
                        // row. The value set here is saved right away, before it is audited.
                        AppModel.Company.ComDocumentAttribute objAttributeDocumentName = comDocument.ComDocumentAttributes.First(p => p.ComAttributeId == attributeDocumentName.Id);
                        objAttributeDocumentName.StringValue = CompanyRepository.GetCleanValue(comDocument.Name);
                        _repository.Context.SaveChanges();

                        // Writes the task-creation audit row directly through the database. The
                        // folder's name path and id path are joined with "?", so a NamePath of
                        // "/A/B" and an IdPath of "/1/2" give "/A/B?/1/2".
                        CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.TaskCreation, comUserSid, currentUserName, comUserSid, currentUserName, null, null, null, null, comFolder.Id, comFolder.Name, null, null, ObjectTypesEnum.Document, null, comFolder.NamePath + "?" + comFolder.IdPath, null, comDocument.Id, comDocument.Name, null, null, null, null);

                        //Audit the first attribute row:
                        CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.UpdatedDocumentAttribute, comUserSid, currentUserName, null, null, null, null, null, null, comDocument.ComFolderId, null, null, null, ObjectTypesEnum.Document, attributeDocumentName.Name, objAttributeDocumentName.StringValue, null, comDocument.Id, comDocument.Name, null, null, null, null);

                        // The description and class rows audited here are the ones added above and
                        // saved at the big SaveChanges. They are found through the document's
                        // attribute collection.
                        AppModel.Company.ComAttribute attributeDocumentName2 = _repository.Context.ComAttributes.First(q => q.Name == "DOCUMENT DESCRIPTION");
                        AppModel.Company.ComDocumentAttribute objAttributeDocumentName2 = comDocument.ComDocumentAttributes.First(p => p.ComAttributeId == attributeDocumentName2.Id);

                        //Audit the second attribute row:
                        CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.UpdatedDocumentAttribute, comUserSid, currentUserName, null, null, null, null, null, null, comDocument.ComFolderId, null, null, null, ObjectTypesEnum.Document, attributeDocumentName2.Name, objAttributeDocumentName2.StringValue, null, comDocument.Id, comDocument.Name, null, null, null, null);

                        AppModel.Company.ComAttribute attributeDocumentName3 = _repository.Context.ComAttributes.First(q => q.Name == "DOCUMENT CLASS");
                        AppModel.Company.ComDocumentAttribute objAttributeDocumentName3 = comDocument.ComDocumentAttributes.First(p => p.ComAttributeId == attributeDocumentName3.Id);

                        //Audit the third attribute row:
                        CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.UpdatedDocumentAttribute, comUserSid, currentUserName, null, null, null, null, null, null, comDocument.ComFolderId, null, null, null, ObjectTypesEnum.Document, attributeDocumentName3.Name, objAttributeDocumentName3.StringValue, null, comDocument.Id, comDocument.Name, null, null, null, null);

                        // Five history rows are written in a fixed order: creation, kind,
                        // priority, start date and due date. The kind and priority texts follow
                        // the same rules as their attribute rows.
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskCreation, comUserSid, currentUserName, comDocument.Id, documentDescription, null);
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskKindChanged, comUserSid, currentUserName, comDocument.Id, taskKind == (int)TaskKindsEnum.Private ? TaskKindsEnum.Private.ToString() : TaskKindsEnum.Public.ToString(), null);
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskPriorityChanged, comUserSid, currentUserName, comDocument.Id, isHighPriority == true ? TaskPrioritiesEnum.High.ToString() : TaskPrioritiesEnum.Normal.ToString(), null);
                        // Convert.ToString formats the DateTime with the server's current culture,
                        // so the history text depends on that setting.
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskStartDate, comUserSid, currentUserName, comDocument.Id, System.Convert.ToString(startDate), null);
                        CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskDueDate, comUserSid, currentUserName, comDocument.Id, System.Convert.ToString(dueDate), null);

                        // A user named "System" must exist, otherwise First throws. Only its Sid
                        // is used, so the row is read without tracking.
                        ComUser sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        // Every task gets one notification owned by the System user. The update
                        // path finds it again by this document id and that Sid, so each reminder
                        // below is tied to this notification.
                        ComNotification comNotification = new ComNotification()
                        {
                            ComDocumentId = comDocument.Id,
                            ComUserSid = sysUser.Sid,
                            MemoText = "Task Notification",
                            EventStartDate = startDate,
                            EventEndDate = dueDate,
                            ComNotificationParticipants = new List<ComNotificationParticipant>(),
                            ComReminders = new List<ComReminder>(),
                            CreatedDateTime = DateTimeOffset.UtcNow
                        };
                        _repository.Context.ComNotifications.Add(comNotification);

                        // Every participant entry must carry ComUserSid, IsOwner and IsSupervisor.
                        // A missing flag makes the bool conversion throw, which fails the request.
                        foreach (JToken TaskParticipant in taskParticipantList.Children().ToList())
                        {
                            string comUserSidTmp = (string)TaskParticipant["ComUserSid"];
                            bool isOwner = (bool)TaskParticipant["IsOwner"];
                            bool isSupervisor = (bool)TaskParticipant["IsSupervisor"];

                            // Participants start Open, and none of them is marked as a self-made
                            // supervisor at creation.
                            AppModel.Company.ComTaskParticipant comTaskParticipant = new ComTaskParticipant()
                            {
                                ComDocumentId = comDocument.Id,
                                ComUserSid = comUserSidTmp,
                                IsSupervisor = isSupervisor,
                                IsSelfMadeSupervisor = false,
                                IsOwner = isOwner,
                                Status = (int)TaskStatusEnum.Open
                            };
                            _repository.Context.ComTaskParticipants.Add(comTaskParticipant);

                            // Entries flagged as owner get the "You are owner" text. Every other
                            // entry, supervisors included, gets the generic "awaits your closure"
                            // text. RemindOn is the due date minus remindBefore days, so day 20
                            // with 5 gives day 15.
                            AppModel.Company.ComReminder comReminder = new ComReminder()
                            {
                                ComUserSid = comUserSidTmp,
                                MemoText = isOwner == true ? "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure." : "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.",
                                EventStartDate = startDate,
                                EventEndDate = dueDate,
                                ComDocumentId = comDocument.Id,
                                ComNotificationId = comNotification.Id,
                                RemindOn = dueDate.Subtract(new TimeSpan(remindBefore, 0, 0, 0)),
                                IsDismissed = false
                            };
                            _repository.Context.ComReminders.Add(comReminder);

                            // The user name is looked up by SID for the history text. First throws
                            // on an unknown SID, and the rollback then discards the rows added so
                            // far.
                            string comUserNameTmp = _repository.Context.ComUsers.First(p => p.Sid == comUserSidTmp).UserName;

                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.ParticipantAdded, comUserSid, currentUserName, comDocument.Id, comUserNameTmp, null);

                            // One entry can produce up to three history rows: participant added,
                            // then owner defined, then supervisor defined.
                            if (isOwner == true)
                            {
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.OwnerDefined, comUserSid, currentUserName, comDocument.Id, comUserNameTmp, null);
                            }
                            if (isSupervisor == true)
                            {
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.SupervisorDefined, comUserSid, currentUserName, comDocument.Id, comUserNameTmp, null);
                            }
                        }

                        // Writes the notification, participants and reminders before the extra
                        // attributes in documentAttributeList are processed.
                        _repository.Context.SaveChanges();

                        //STEP 3. IF NEW DOCUMENT ATTRIBUTES WERE PROVIDED IN THE INPUT PARAMETERS, ADD THEM TO THE COLLECTION

                        foreach (JToken docAttribute in documentAttributeList.Children().ToList())
                        {
                            // ComAttributeId must be a JSON integer. Json.NET holds integers as
                            // long, which lets this unboxing cast succeed, while a string value
                            // would make it throw.
                            long attributeId = (long)((JValue)docAttribute["ComAttributeId"]).Value;
                            comDocumentAttribute = new AppModel.Company.ComDocumentAttribute();

                            AppModel.Company.ComAttribute attribute = _repository.ComAttributes.First(p => p.Id == attributeId);

                            comDocumentAttribute.ComAttributeId = attributeId;
                            comDocumentAttribute.ComDocumentId = comDocument.Id;

                            // The attribute's atomic data type decides which JSON field is copied:
                            // String, DateTime and Boolean each read their own field, and every
                            // other type reads IntegerValue.
                            if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                            {
                                string stringValue = (string)docAttribute["StringValue"];
                                // On this freshly created row the comparison is made against the
                                // default value, so the assignment is skipped only when the
                                // incoming value equals that default. The stored result is the
                                // same either way.
                                if (comDocumentAttribute.StringValue != stringValue)
                                {
                                    comDocumentAttribute.StringValue = stringValue;
                                }
                            }
                            else if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                            {
                                DateTime dateTimeValue = (DateTime)docAttribute["DateTimeValue"];
                                if (comDocumentAttribute.DateTimeValue != (DateTimeOffset)dateTimeValue)
                                {
                                    comDocumentAttribute.DateTimeValue = (DateTimeOffset)dateTimeValue;
                                }
                            }
                            else if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                            {
                                bool booleanValue = (bool)docAttribute["BooleanValue"];
                                if (comDocumentAttribute.BooleanValue != booleanValue)
                                {
                                    comDocumentAttribute.BooleanValue = booleanValue;
                                }
                            }
                            else //IntegerValue
                            {
                                // A missing or null IntegerValue makes the long conversion throw,
                                // so each non-String, non-DateTime, non-Boolean attribute must
                                // carry this field.
                                long integerValue = (long)docAttribute["IntegerValue"];
                                if (comDocumentAttribute.IntegerValue != integerValue)
                                {
                                    comDocumentAttribute.IntegerValue = integerValue;
                                }
                            }

                            // These rows are added to the context but not saved here. The
                            // SaveChanges before the commit writes them.
                            _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);
                        }
                    }
                    else
                    {
                        // The document must be in the given folder, which ties the folder
                        // permission check above to this document. A document in another folder is
                        // treated as a permission failure.
                        comDocument = _repository.Context.ComDocuments.FirstOrDefault(p => p.Id == documentId && p.ComFolderId == comFolder.Id);

                        if (comDocument == null)
                        {
                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }

                        // The name and class are overwritten from the request on every update, and
                        // no history entry is written for either.
                        comDocument.Name = CompanyRepository.GetCleanFileName(documentName);
                        comDocument.ComDocumentClassId = documentClassId;

                        _repository.Context.SaveChanges();

                        // The task row shares the document's Id. The System user's notification is
                        // the one created on the create path, and First throws if either row is
                        // missing.
                        ComTask comTask = _repository.Context.ComTasks.First(p => p.Id == documentId);
                        ComUser sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        ComNotification comNotification = _repository.Context.ComNotifications.First(p => p.ComDocumentId == documentId && p.ComUserSid == sysUser.Sid);

                        // Reconciles owner reminders by comparing the owner name stored on the
                        // task with the newly resolved owner. There are three cases: both present,
                        // only the new owner, or only the old owner. When neither is present
                        // nothing is done.
                        if (comTask.TaskOwner != null && taskOwner != null)
                        {
                            // If the same user is sent again, the old owner is not demoted.
                            // Control goes straight to refreshing that user's owner reminder
                            // below.
                            if (comTask.TaskOwner != taskOwner.UserName)
                            {
                                // The previous owner's reminder on this notification is rewritten,
                                // not removed. If that user is the new supervisor they get the
                                // supervisor text, otherwise the generic text. For example, when
                                // the owner moves from A to B and A becomes supervisor, A gets
                                // "You are supervisor".
                                ComUser comUserTmp = _repository.Context.ComUsers.First(p => p.UserName == comTask.TaskOwner);
                                AppModel.Company.ComReminder comReminderTemp = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == comUserTmp.Sid && p.ComNotificationId == comNotification.Id);
                                if (comReminderTemp != null)
                                {
                                    if (comUserTmp.Sid != taskSupervisorSid)
                                    {
                                        comReminderTemp.MemoText = "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";
                                    }
                                    else
                                    {
                                        comReminderTemp.MemoText = "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                                    }
                                }
                            }
                            // The new owner's reminder is found by SID on this notification. Its
                            // text is updated if it exists, and otherwise a new reminder is
                            // created using the same RemindOn rule as the create path.
                            AppModel.Company.ComReminder comReminder = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == taskOwnerSid && p.ComNotificationId == comNotification.Id);
                            if (comReminder != null)
                            {
                                comReminder.MemoText = "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                            }
                            else
                            {
                                comReminder = new ComReminder()
                                {
                                    ComUserSid = taskOwnerSid,
                                    MemoText = "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.",
                                    EventStartDate = startDate,
                                    EventEndDate = dueDate,
                                    ComDocumentId = comDocument.Id,
                                    ComNotificationId = comNotification.Id,
                                    RemindOn = dueDate.Subtract(new TimeSpan(remindBefore, 0, 0, 0)),
                                    IsDismissed = false
                                };
                                _repository.Context.ComReminders.Add(comReminder);
                            }
                        }
                        else if (comTask.TaskOwner == null && taskOwner != null)
                        {
                            // The task had no owner before. The new owner's existing reminder gets
                            // the owner text, or a new one is created.
                            AppModel.Company.ComReminder comReminderTemp = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == taskOwnerSid && p.ComNotificationId == comNotification.Id);
                            if (comReminderTemp != null)
                            {
                                comReminderTemp.MemoText = "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                            }
                            else
                            {
                                comReminderTemp = new ComReminder()
                                {
                                    ComUserSid = taskOwnerSid,
                                    MemoText = "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.",
                                    EventStartDate = startDate,
                                    EventEndDate = dueDate,
                                    ComDocumentId = comDocument.Id,
                                    ComNotificationId = comNotification.Id,
                                    RemindOn = dueDate.Subtract(new TimeSpan(remindBefore, 0, 0, 0)),
                                    IsDismissed = false
                                };
                                _repository.Context.ComReminders.Add(comReminderTemp);
                            }
                        }
                        else if (comTask.TaskOwner != null && taskOwner == null)
                        {
                            // The owner was cleared. The previous owner's reminder stays but is
                            // demoted, taking the supervisor text if they are the new supervisor.
                            // No new reminder is created.
                            ComUser comUserTmp = _repository.Context.ComUsers.First(p => p.UserName == comTask.TaskOwner);
                            AppModel.Company.ComReminder comReminderTemp = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == comUserTmp.Sid && p.ComNotificationId == comNotification.Id);
                            if (comReminderTemp != null)
                            {
                                if (comUserTmp.Sid != taskSupervisorSid)
                                {
                                    comReminderTemp.MemoText = "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";
                                }
                                else
                                {
                                    comReminderTemp.MemoText = "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                                }
                            }
                        }

                        // This mirrors the owner logic for supervisors and runs after it. For a
                        // user who is both the new owner and the new supervisor and whose reminder
                        // is already stored, the supervisor text is written last.
                        if (comTask.TaskSupervisor != null && taskSupervisor != null)
                        {
                            if (comTask.TaskSupervisor != taskSupervisor.UserName)
                            {
                                ComUser comUserTmp = _repository.Context.ComUsers.First(p => p.UserName == comTask.TaskSupervisor);
                                AppModel.Company.ComReminder comReminderTemp = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == comUserTmp.Sid && p.ComNotificationId == comNotification.Id);
                                if (comReminderTemp != null)
                                {
                                    if (comUserTmp.Sid != taskOwnerSid)
                                    {
                                        comReminderTemp.MemoText = "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";
                                    }
                                    else
                                    {
                                        comReminderTemp.MemoText = "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                                    }
                                }
                            }
                            // The new supervisor's reminder is updated to the supervisor text or
                            // created. The previous supervisor's reminder has already been demoted
                            // to the owner or generic text just above.
                            AppModel.Company.ComReminder comReminder = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == taskSupervisorSid && p.ComNotificationId == comNotification.Id);
                            if (comReminder != null)
                            {
                                comReminder.MemoText = "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                            }
                            else
                            {
                                comReminder = new ComReminder()
                                {
                                    ComUserSid = taskSupervisorSid,
                                    MemoText = "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.",
                                    EventStartDate = startDate,
                                    EventEndDate = dueDate,
                                    ComDocumentId = comDocument.Id,
                                    ComNotificationId = comNotification.Id,
                                    RemindOn = dueDate.Subtract(new TimeSpan(remindBefore, 0, 0, 0)),
                                    IsDismissed = false
                                };
                                _repository.Context.ComReminders.Add(comReminder);
                            }
                        }
                        else if (comTask.TaskSupervisor == null && taskSupervisor != null)
                        {
                            // The task had no supervisor before. The new supervisor's reminder is
                            // updated or created, just like the owner case.
                            AppModel.Company.ComReminder comReminderTemp = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == taskSupervisorSid && p.ComNotificationId == comNotification.Id);
                            if (comReminderTemp != null)
                            {
                                comReminderTemp.MemoText = "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                            }
                            else
                            {
                                comReminderTemp = new ComReminder()
                                {
                                    ComUserSid = taskSupervisorSid,
                                    MemoText = "You are supervisor of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.",
                                    EventStartDate = startDate,
                                    EventEndDate = dueDate,
                                    ComDocumentId = comDocument.Id,
                                    ComNotificationId = comNotification.Id,
                                    RemindOn = dueDate.Subtract(new TimeSpan(remindBefore, 0, 0, 0)),
                                    IsDismissed = false
                                };
                                _repository.Context.ComReminders.Add(comReminderTemp);
                            }
                        }
                        else if (comTask.TaskSupervisor != null && taskSupervisor == null)
                        {
                            // The supervisor was cleared. The previous supervisor's reminder is
                            // kept with the owner text if they are the new owner, and with the
                            // generic text otherwise.
                            ComUser comUserTmp = _repository.Context.ComUsers.First(p => p.UserName == comTask.TaskSupervisor);
                            AppModel.Company.ComReminder comReminderTemp = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == comUserTmp.Sid && p.ComNotificationId == comNotification.Id);
                            if (comReminderTemp != null)
                            {
                                if (comUserTmp.Sid != taskOwnerSid)
                                {
                                    comReminderTemp.MemoText = "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";
                                }
                                else
                                {
                                    comReminderTemp.MemoText = "You are owner of the Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure.";
                                }
                            }
                        }

                        // The stored names are replaced only at this point, because every
                        // comparison above reads the old TaskOwner and TaskSupervisor values.
                        comTask.TaskSupervisor = taskSupervisor == null ? (string)null : CompanyRepository.GetCleanValue(taskSupervisor.UserName);
                        comTask.TaskOwner = taskOwner == null ? (string)null : CompanyRepository.GetCleanValue(taskOwner.UserName);
                        comTask.IsHighPriority = isHighPriority;

                        // When the kind changes, the stored kind decides the swap. A task stored
                        // as Public loses its public row and gains a private one, and any other
                        // stored kind loses its private row and gains a public one. Then the new
                        // kind is stored.
                        if (comTask.TaskKind != taskKind)
                        {
                            if (comTask.TaskKind == (int)TaskKindsEnum.Public)
                            {
                                ComTaskPublic comTaskPublic = _repository.Context.ComTasksPublic.First(p => p.Id == comTask.Id);
                                _repository.Context.ComTasksPublic.Remove(comTaskPublic);

                                ComTaskPrivate comTaskPrivate = new ComTaskPrivate() { Id = comDocument.Id };
                                _repository.Context.ComTasksPrivate.Add(comTaskPrivate);
                            }
                            else
                            {
                                ComTaskPrivate comTaskPrivate = _repository.Context.ComTasksPrivate.First(p => p.Id == comTask.Id);
                                _repository.Context.ComTasksPrivate.Remove(comTaskPrivate);

                                ComTaskPublic comTaskPublic = new ComTaskPublic() { Id = comDocument.Id };
                                _repository.Context.ComTasksPublic.Add(comTaskPublic);
                            }
                            comTask.TaskKind = taskKind;
                        }

                        // Each attribute row below is fetched by this document and a fixed
                        // attribute name. First throws if a row is missing, which fails the
                        // update.
                        long attributeId;

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "TASK DUE DATE").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeTaskDueDate = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        objAttributeTaskDueDate.DateTimeValue = (DateTimeOffset)dueDate;

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "TASK PRIORITY").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeTaskPriority = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        // The old text is kept so that a priority history entry is written only
                        // when High and Normal actually change.
                        string taskPriorityOldValue = objAttributeTaskPriority.StringValue;
                        objAttributeTaskPriority.StringValue = isHighPriority == true ? TaskPrioritiesEnum.High.ToString() : TaskPrioritiesEnum.Normal.ToString();
                        if (taskPriorityOldValue != objAttributeTaskPriority.StringValue)
                        {
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskPriorityChanged, comUserSid, currentUserName, comDocument.Id, isHighPriority == true ? TaskPrioritiesEnum.High.ToString() : TaskPrioritiesEnum.Normal.ToString(), null);
                        }

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "TASK KIND").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeTaskKind = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        // Same rule as on create: any kind other than Private is written as
                        // Public, and history is logged only when the text changes.
                        string TaskKindOldValue = objAttributeTaskKind.StringValue;
                        objAttributeTaskKind.StringValue = taskKind == (int)TaskKindsEnum.Private ? TaskKindsEnum.Private.ToString() : TaskKindsEnum.Public.ToString();
                        if (TaskKindOldValue != objAttributeTaskKind.StringValue)
                        {
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.TaskKindChanged, comUserSid, currentUserName, comDocument.Id, taskKind == (int)TaskKindsEnum.Private ? TaskKindsEnum.Private.ToString() : TaskKindsEnum.Public.ToString(), null);
                        }

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "TASK START DATE").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeTaskStartDate = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        objAttributeTaskStartDate.DateTimeValue = (DateTimeOffset)startDate;

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "TASK OWNER").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeTaskOwner = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        // The old owner name is kept to detect a change. The new value is null
                        // when the owner was cleared.
                        string taskOwnerOldValue = objAttributeTaskOwner.StringValue;
                        objAttributeTaskOwner.StringValue = taskOwner == null ? (string)null : CompanyRepository.GetCleanValue(taskOwner.UserName);
                        if (taskOwnerOldValue != objAttributeTaskOwner.StringValue)
                        {
                            // On a change, OwnerDefined logs the new name, which may be null, and
                            // OwnershipRevoked logs the old name if it was not empty. A change
                            // from A to B logs "B defined" and then "A revoked".
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.OwnerDefined, comUserSid, currentUserName, comDocument.Id, objAttributeTaskOwner.StringValue, null);
                            if (!string.IsNullOrEmpty(taskOwnerOldValue))
                            {
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.OwnershipRevoked, comUserSid, currentUserName, comDocument.Id, taskOwnerOldValue, null);
                            }
                        }

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "TASK SUPERVISOR").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeTaskSupervisor = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        string taskSupervisorOldValue = objAttributeTaskSupervisor.StringValue;
                        objAttributeTaskSupervisor.StringValue = taskSupervisor == null ? (string)null : CompanyRepository.GetCleanValue(taskSupervisor.UserName);
                        if (taskSupervisorOldValue != objAttributeTaskSupervisor.StringValue)
                        {
                            // This mirrors the owner history: SupervisorDefined with the new name,
                            // then SupervisorshipRevoked for a non-empty previous supervisor.
                            CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.SupervisorDefined, comUserSid, currentUserName, comDocument.Id, objAttributeTaskSupervisor.StringValue, null);
                            if (!string.IsNullOrEmpty(taskSupervisorOldValue))
                            {
                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.SupervisorshipRevoked, comUserSid, currentUserName, comDocument.Id, taskSupervisorOldValue, null);
                            }
                        }

                        // Description, class and name are rewritten without any history entry. The
                        // class lookup throws if documentClassId matches no class.
                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "DOCUMENT DESCRIPTION").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeDocumentDescription = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        objAttributeDocumentDescription.StringValue = CompanyRepository.GetCleanValue(documentDescription);

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "DOCUMENT CLASS").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeDocumentClass = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        objAttributeDocumentClass.StringValue = CompanyRepository.GetCleanValue(_repository.Context.ComDocumentClasses.First(p => p.Id == documentClassId).Name);

                        attributeId = _repository.Context.ComAttributes.First(q => q.Name == "DOCUMENT NAME").Id;
                        AppModel.Company.ComDocumentAttribute objAttributeDocumentName = _repository.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == attributeId);
                        objAttributeDocumentName.StringValue = CompanyRepository.GetCleanValue(comDocument.Name);

                        // Saves the task, attribute and reminder changes before the participant
                        // list is applied.
                        _repository.Context.SaveChanges();

                        foreach (JToken TaskParticipant in taskParticipantList.Children().ToList())
                        {
                            // action selects the operation: 3 removes a participant and 1 adds
                            // one. Any other value only resolves the user name and changes
                            // nothing.
                            int actionTmp = (int)TaskParticipant["action"];

                            string comUserSidTmp = (string)TaskParticipant["ComUserSid"];
                            bool isOwner = (bool)TaskParticipant["IsOwner"];
                            bool isSupervisor = (bool)TaskParticipant["IsSupervisor"];
                            // This lookup runs for every entry before the action is checked, so
                            // each entry's SID must match a user, or the whole request fails.
                            string comUserNameTmp = _repository.Context.ComUsers.First(p => p.Sid == comUserSidTmp).UserName;

                            if (actionTmp == 3)
                            {
                                long id = (long)TaskParticipant["Id"];
                                AppModel.Company.ComTaskParticipant comTaskParticipant = _repository.Context.ComTaskParticipants.FirstOrDefault(p => p.Id == id && p.ComDocumentId == comDocument.Id);
                                // The entry's Id must name a participant of this document,
                                // otherwise the entry is skipped without an error.
                                if (comTaskParticipant == null) { continue; } //Dummy Security Check

                                // The removed reminder is the first one for this document and
                                // user, whichever notification it belongs to.
                                AppModel.Company.ComReminder comReminder = _repository.Context.ComReminders.FirstOrDefault(p => p.ComDocumentId == documentId && p.ComUserSid == comUserSidTmp);
                                if (comReminder != null)
                                {
                                    _repository.Context.ComReminders.Remove(comReminder);
                                }

                                _repository.Context.ComTaskParticipants.Remove(comTaskParticipant);

                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.ParticipantDeletion, comUserSid, currentUserName, comDocument.Id, comUserNameTmp, null);
                            }
                            else if (actionTmp == 1)
                            {
                                // An added participant starts Open and is not a self-made
                                // supervisor, just like participants on the create path.
                                AppModel.Company.ComTaskParticipant comTaskParticipant = new ComTaskParticipant()
                                {
                                    ComDocumentId = comDocument.Id,
                                    ComUserSid = comUserSidTmp,
                                    IsSupervisor = isSupervisor,
                                    IsSelfMadeSupervisor = false,
                                    IsOwner = isOwner,
                                    Status = (int)TaskStatusEnum.Open
                                };
                                _repository.Context.ComTaskParticipants.Add(comTaskParticipant);

                                // Only plain participants get a reminder here. Owner and
                                // supervisor reminders come from the reconciliation above, which
                                // uses the resolved owner and supervisor SIDs rather than these
                                // flags.
                                if (!isOwner && !isSupervisor)
                                {
                                    AppModel.Company.ComReminder comReminder = new ComReminder()
                                    {
                                        ComUserSid = comUserSidTmp,
                                        MemoText = "Task \"" + CompanyRepository.GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.",
                                        EventStartDate = startDate,
                                        EventEndDate = dueDate,
                                        ComDocumentId = comDocument.Id,
                                        ComNotificationId = comNotification.Id,
                                        RemindOn = dueDate.Subtract(new TimeSpan(remindBefore, 0, 0, 0)),
                                        IsDismissed = false
                                    };
                                    _repository.Context.ComReminders.Add(comReminder);
                                }

                                CompanyRepository.AddTaskHistoryEntry(_repository.Context.Database, ComActivityTypesEnum.ParticipantAdded, comUserSid, currentUserName, comDocument.Id, comUserNameTmp, null);
                            }
                        }

                        // Writes the participant and reminder changes before attributes missing
                        // from the request are deleted.
                        _repository.Context.SaveChanges();

                        // These are the protected rows: built-in, not tied to an external
                        // application, applicable to files or to any kind, not manually addable,
                        // and not DOCUMENT EXTENSION. They are never deleted, even when the
                        // request leaves them out.
                        var baseAttributes = from y in _repository.Context.ComAttributes
                                             join x in _repository.Context.ComDocumentAttributes.Where(p => p.ComDocumentId == documentId) on y.Id equals x.ComAttributeId
                                             where y.IsBuiltIn == true && y.ComExternalApplicationCd == null && (y.ApplicableObjectKind == null || y.ApplicableObjectKind == (long)ObjectKindsEnum.File) && y.IsAvailableForManualAddition == false && y.Name != "DOCUMENT EXTENSION"
                                             select x;
                        // Set difference: all of this document's attribute rows minus the
                        // protected ones, which leaves the rows the user can remove.
                        var baseDocAttributes = _repository.Context.ComDocumentAttributes.Where(p => p.ComDocumentId == documentId).Except(baseAttributes);

                        // Collects the row ids the client sent back. Entries without an id are new
                        // rows, so they are left out here. documentAttributeList must be a JSON
                        // array for this cast.
                        List<long> comDocumentAttributeIdValues = (from q in ((JArray)documentAttributeList).Children().ToList()
                                                                    where !string.IsNullOrEmpty((string)q["ComDocumentAttributeId"])
                                                                    select (long)q["ComDocumentAttributeId"]).ToList();

                        // Removable rows whose ids the client did not send. For example, a
                        // document with protected row 10 and removable rows 11 and 12 gets {12}
                        // when the client sends back only 11.
                        IQueryable<long> comDocumentAttributeIds = baseDocAttributes.Select(p => p.Id).Except(comDocumentAttributeIdValues);

                        //Delete the Document Attributes that were removed by the user:
                        var documentAttributesToRemove = _repository.Context.ComDocumentAttributes.Where(p => comDocumentAttributeIds.Contains(p.Id));
                        // The query is passed to BulkDelete, which deletes the matching rows
                        // rather than marking them in the change tracker.
                        _repository.Context.BulkDelete(documentAttributesToRemove);

                        // Second pass over the sent attributes. Entries without an id become new
                        // rows, and entries with an id update existing ones.
                        foreach (JToken docAttribute in documentAttributeList.Children().ToList())
                        {
                            string comDocumentAttributeIdString = (string)docAttribute["ComDocumentAttributeId"];
                            // New rows are filled with the same type-driven copy as on the create
                            // path, then added and left for the final save.
                            if (string.IsNullOrEmpty(comDocumentAttributeIdString)) //Means new attribute that was not in the Database
                            {
                                attributeId = (long)((JValue)docAttribute["ComAttributeId"]).Value;
                                AppModel.Company.ComDocumentAttribute comDocumentAttribute = new ComDocumentAttribute();
                                AppModel.Company.ComAttribute attribute = _repository.ComAttributes.First(p => p.Id == attributeId);

                                comDocumentAttribute.ComAttributeId = attributeId;
                                comDocumentAttribute.ComDocumentId = comDocument.Id;

                                if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                                {
                                    string stringValue = (string)docAttribute["StringValue"];
                                    if (comDocumentAttribute.StringValue != stringValue)
                                    {
                                        comDocumentAttribute.StringValue = stringValue;
                                    }
                                }
                                else if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                                {
                                    DateTime dateTimeValue = (DateTime)docAttribute["DateTimeValue"];
                                    if (comDocumentAttribute.DateTimeValue != (DateTimeOffset)dateTimeValue)
                                    {
                                        comDocumentAttribute.DateTimeValue = (DateTimeOffset)dateTimeValue;
                                    }
                                }
                                else if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                                {
                                    bool booleanValue = (bool)docAttribute["BooleanValue"];
                                    if (comDocumentAttribute.BooleanValue != booleanValue)
                                    {
                                        comDocumentAttribute.BooleanValue = booleanValue;
                                    }
                                }
                                else //IntegerValue
                                {
                                    long integerValue = (long)docAttribute["IntegerValue"];
                                    if (comDocumentAttribute.IntegerValue != integerValue)
                                    {
                                        comDocumentAttribute.IntegerValue = integerValue;
                                    }
                                }

                                _repository.Context.ComDocumentAttributes.Add(comDocumentAttribute);
                            }
                            else
                            {
                                attributeId = (long)((JValue)docAttribute["ComAttributeId"]).Value;

                                long comDocumentAttributeId = (long)((JValue)docAttribute["ComDocumentAttributeId"]).Value;
                                // The id must belong to a row of this document, otherwise the
                                // entry is skipped.
                                AppModel.Company.ComDocumentAttribute comDocumentAttribute = _repository.Context.ComDocumentAttributes.FirstOrDefault(p => p.ComDocumentId == documentId && p.Id == comDocumentAttributeId);

                                if (comDocumentAttribute == null)
                                {
                                    continue; // Dumb security check
                                }
                                AppModel.Company.ComAttribute attribute = _repository.ComAttributes.First(p => p.Id == attributeId);

                                // The row's attribute id is taken from the request, so an existing
                                // row can be bound to a different attribute. Its value is then
                                // read according to that attribute's data type.
                                comDocumentAttribute.ComAttributeId = attributeId;
                                comDocumentAttribute.ComDocumentId = comDocument.Id;

                                if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                                {
                                    string stringValue = (string)docAttribute["StringValue"];
                                    if (comDocumentAttribute.StringValue != stringValue)
                                    {
                                        comDocumentAttribute.StringValue = stringValue;
                                    }
                                }
                                else if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                                {
                                    DateTime dateTimeValue = (DateTime)docAttribute["DateTimeValue"];
                                    if (comDocumentAttribute.DateTimeValue != (DateTimeOffset)dateTimeValue)
                                    {
                                        comDocumentAttribute.DateTimeValue = (DateTimeOffset)dateTimeValue;
                                    }
                                }
                                else if (attribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                                {
                                    bool booleanValue = (bool)docAttribute["BooleanValue"];
                                    if (comDocumentAttribute.BooleanValue != booleanValue)
                                    {
                                        comDocumentAttribute.BooleanValue = booleanValue;
                                    }
                                }
                                else //IntegerValue
                                {
                                    long integerValue = (long)docAttribute["IntegerValue"];
                                    if (comDocumentAttribute.IntegerValue != integerValue)
                                    {
                                        comDocumentAttribute.IntegerValue = integerValue;
                                    }
                                }
                            }
                        }
                    }

                    // Writes whatever is still pending on either path, such as the extra attribute
                    // rows, and then the transaction is committed.
                    _repository.Context.SaveChanges();

                    // The commit happens only after every step has succeeded, so callers never see
                    // a partly written task.
                    dbTransaction.Commit();

                    // The response holds the tracked document entity and the folder's name path.
                    var fullData = new
                    {
                        ComDocument = comDocument,
                        FolderPath = comFolder.NamePath
                    };

                    return Ok(fullData);
                }
                catch (Exception ex)
                {
                    // Undoes every save made inside the transaction, on either path.
                    dbTransaction.Rollback();

                    // Walks to the innermost exception, so the message comes from the deepest
                    // cause, such as a database error inside an update exception, and not from its
                    // wrapper.
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    // Line breaks are removed so the body is a single line. A missing folder, for
                    // example, gives the body "VeltevikExceptionFolderDoesNotExist".
                    string exError = ex.Message.Replace("\n", "").Replace("\r", "");
                    // Every failure is returned as 400. The body carries the message, and the
                    // reason phrase carries the exception's full type name, such as
                    // "System.InvalidOperationException" from a First that found no row.
                    var resp = new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(exError),
                        ReasonPhrase = ex.GetType().ToString()
                    };
                    return ResponseMessage(resp);
                }
            }
        }

        /// <summary>
        /// SaveTask for another controller's action (the company controller's CreateTask): a controller of its own on
        /// that company database (set up as Initialize sets it up), under the caller's request user.
        /// </summary>
        internal static IHttpActionResult SaveTask(string database, long comFolderId, JObject inputValues)
        {
            // A new controller is created and disposed inside this call. The action still reads
            // the user from HttpContext.Current, so it must run inside a request.
            using (var controller = new ApiCompanyController())
            {
                // The database must be selected first, and the table functions initialised on that
                // context, before the action runs its queries.
                controller._repository.SetDatabase(database);
                AppUow.Helpers.CodeFirstStoredFunc.InitializeTableFunctions(controller._repository.Context);
                // Delegates to the instance action with the same folder id and body, and returns
                // its 200 or 400 result unchanged.
                return controller.SaveTask(comFolderId, inputValues);
            }
        }
    }
}
