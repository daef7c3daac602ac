/*
 * Runs after a Breeze save has written the client's entities, and adds the server-side follow-up
 * rows, reminders, audit entries and task history that newly added or modified entities of certain
 * types need. The override reads the acting user's id and name once from the HTTP context. It then
 * checks the save map type by type in a fixed order: archive databases, folder categories,
 * document classes, task participants, documents, folders, template folders, user and group folder
 * roles, notification participants and document attributes. Every branch reads and changes the
 * same Context and most call SaveChanges themselves, so later branches see rows written by earlier
 * ones. A final SaveChanges writes whatever is still queued.
 */
namespace AppUow.Company
{
    using AppModel;
    using AppModel.Company;
    using AppUow.Helpers;
    using Breeze.ContextProvider.EF6;
    using Microsoft.AspNet.Identity;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Security.Claims;
    using System.Transactions;
    using System.Web;

    // Contains lifecycle interception hooks for system entities.

    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// The saveMap is keyed by entity CLR type, and keyMappings is not read here. Keys
        /// generated by the database, such as comArchiveDatabase.Id or comFolder.Id, are already
        /// set on the entities when the branches read them. Entities in the Deleted state, and
        /// types not listed below, get no follow-up work. Any First that finds no row throws and
        /// stops the rest of the hook.
        /// </summary>
        protected override void AfterSaveEntities(Dictionary<Type, List<Breeze.ContextProvider.EntityInfo>> saveMap, List<Breeze.ContextProvider.KeyMapping> keyMappings)
        {
            // The identity comes from HttpContext.Current, so this hook needs a live HTTP request
            // with a user. userSid and userName are passed as the acting user to every audit and
            // task-history call below.
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();
            // entityInfos is the shared out target of every TryGetValue below. Each successful
            // lookup replaces its contents, so no list carries over from one branch to the next.
            List<Breeze.ContextProvider.EntityInfo> entityInfos;
            // Archive databases get only an audit row when they are created, carrying the new Id
            // and the Database value. Modified archive databases are ignored.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComArchiveDatabase), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    var comArchiveDatabase = entityInfo.Entity as ComArchiveDatabase;

                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        //add audit trail entry (DatabaseAdded)
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedArchiveDatabase, userSid, userName, null, null, null, null, null, null, null, null, null, null, default(ObjectTypesEnum), null, null, null, null, null, comArchiveDatabase.Id, comArchiveDatabase.Database, null, null);
                    }
                }
            }

            // A new folder category gets the attribute named "Tag" linked to it and a creation
            // audit row with the category name. SaveChanges runs inside the loop, so every added
            // category is written before the next one is handled.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComFolderCategory), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    var comFolderCategory = entityInfo.Entity as ComFolderCategory;

                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        //add ComFolderCategoryAttribute
                        var comAttribute = this.Context.ComAttributes.First(p => p.Name == "Tag");
                        // The Tag link is optional, multi-valued, built in and not auto-managed.
                        // ComFolderCategoryId uses the Id the category received when Breeze saved
                        // it.
                        var comFodlerCategoryAttribute = new ComFolderCategoryAttribute()
                        {
                            ComAttributeId = comAttribute.Id,
                            ComFolderCategoryId = comFolderCategory.Id,
                            IsMandatory = false,
                            IsMultiValued = true,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        };
                        // The link is only queued on the context here. It is written by the
                        // SaveChanges at the end of this iteration, together with any other
                        // pending changes.
                        this.Context.ComFolderCategoryAttributes.Add(comFodlerCategoryAttribute);

                        //add audit trail entry (FolderCategoryAdded)
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedFolderCategory, userSid, userName, null, null, null, null, null, null, null, null, null, null, default(ObjectTypesEnum), null, comFolderCategory.Name, null, null, null, null, null, null, null);
                        // This save writes the queued category attribute link before the loop
                        // moves to the next added category.
                        this.Context.SaveChanges();
                    }
                }
            }

            // Document classes get the same treatment as folder categories: a Tag link with the
            // same four flags, plus a creation audit row with the class name. Both are saved once
            // per class.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComDocumentClass), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    var comDocumentClass = entityInfo.Entity as ComDocumentClass;

                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        //add ComDocumentClassAttribute
                        var comAttribute = this.Context.ComAttributes.First(p => p.Name == "Tag");
                        var comDocumentClassAttribute = new ComDocumentClassAttribute()
                        {
                            ComAttributeId = comAttribute.Id,
                            ComDocumentClassId = comDocumentClass.Id,
                            IsMandatory = false,
                            IsMultiValued = true,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        };
                        // Queued here and written by the SaveChanges below.
                        this.Context.ComDocumentClassAttributes.Add(comDocumentClassAttribute);

                        //add audit trail entry (DocumentClassAdded)
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedDocumentClass, userSid, userName, null, null, null, null, null, null, null, null, null, null, default(ObjectTypesEnum), null, comDocumentClass.Name, null, null, null, null, null, null, null);
                        this.Context.SaveChanges();
                    }
                }
            }

            // Task participants are handled in two states. For a modification, the new Status
            // decides the work: Completed dismisses the participant's reminder, and Open
            // reactivates it and logs owner, supervisor and status changes. An addition attaches
            // the participant to the task's System notification with a reminder and history rows.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComTaskParticipant), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    var comTaskParticipant = entityInfo.Entity as ComTaskParticipant;

                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Modified)
                    {
                        // Completion needs a reminder for this (user, document) pair, and First
                        // throws without one. The history entry records the status name taken from
                        // TaskStatusEnum.
                        if (comTaskParticipant.Status == (int)TaskStatusEnum.Completed)
                        {
                            var comReminder = this.Context.ComReminders.First(p => p.ComUserSid == comTaskParticipant.ComUserSid && p.ComDocumentId == comTaskParticipant.ComDocumentId);
                            comReminder.IsDismissed = true;

                            // comTask is used only for its Id in the history entry. That Id equals
                            // comTaskParticipant.ComDocumentId, and the query throws if no such
                            // document exists.
                            var comTask = this.Context.ComDocuments.First(p => p.Id == comTaskParticipant.ComDocumentId);

                            //add audit trail (TaskStatusChanged)
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskStatusChange, userSid, userName, comTask.Id, Enum.GetName(typeof(TaskStatusEnum), comTaskParticipant.Status), null);
                        }

                        // Statuses other than Completed and Open do nothing in this branch.
                        if (comTaskParticipant.Status == (int)TaskStatusEnum.Open)
                        {
                            // OriginalValuesMap holds the pre-edit values the client sent for this
                            // entity. FirstOrDefault over the map yields a default pair with a
                            // null Value when a key is absent. The checks below use that null to
                            // tell an unchanged property from a changed one.
                            var originalStatus = entityInfo.OriginalValuesMap.FirstOrDefault(p => p.Key == "Status");
                            var originalIsOwner = entityInfo.OriginalValuesMap.FirstOrDefault(p => p.Key == "IsOwner");
                            var originalIsSupervisor = entityInfo.OriginalValuesMap.FirstOrDefault(p => p.Key == "IsSupervisor");

                            // The participant's reminder must exist, as in the Completed case.
                            var comReminder = this.Context.ComReminders.First(p => p.ComUserSid == comTaskParticipant.ComUserSid && p.ComDocumentId == comTaskParticipant.ComDocumentId);
                            // Setting IsDismissed to false makes the reminder active again. No
                            // save runs in this branch, so the change is written by a later
                            // SaveChanges in this hook.
                            comReminder.IsDismissed = false;

                            var comTask = this.Context.ComDocuments.First(p => p.Id == comTaskParticipant.ComDocumentId);

                            // The participant's user is loaded so that history entries carry the
                            // user name rather than the Sid.
                            var comUser = this.Context.ComUsers.First(q => q.Sid == comTaskParticipant.ComUserSid);
                            // An ownership entry is written only when IsOwner is in the original
                            // values and differs from the new value. For example, original true
                            // and new false gives OwnershipRevoked, and original false and new
                            // true gives OwnerDefined.
                            if (originalIsOwner.Value != null && (bool)originalIsOwner.Value != comTaskParticipant.IsOwner)
                            {
                                if (comTaskParticipant.IsOwner)
                                {
                                    //add audit entry (TaskOwnerAdded -> assigned ownership)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.OwnerDefined, userSid, userName, comTask.Id, comUser.UserName, null);
                                }
                                else
                                {
                                    //add audit entry (TaskOwnerRemoved -> removed ownership)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.OwnershipRevoked, userSid, userName, comTask.Id, comUser.UserName, null);
                                }
                            }
                            // Supervision follows the same rule: a changed IsSupervisor gives
                            // SupervisorDefined when it became true and SupervisorshipRevoked when
                            // it became false.
                            if (originalIsSupervisor.Value != null && (bool)originalIsSupervisor.Value != comTaskParticipant.IsSupervisor)
                            {
                                if (comTaskParticipant.IsSupervisor)
                                {
                                    //add audit entry (TaskSupervisorAdded -> supervisor created)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorDefined, userSid, userName, comTask.Id, comUser.UserName, null);
                                }
                                else
                                {
                                    //add audit entry (TaskSupervisorRemoved -> supervisor removed)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorshipRevoked, userSid, userName, comTask.Id, comUser.UserName, null);
                                }
                            }

                            // Any original Status value means the status itself changed to Open. A
                            // status-change entry is then written with the name "Open" and the
                            // participant's user name as the extra argument.
                            if (originalStatus.Value != null)
                            {
                                //add audit entry (TaskStatusChanged - clear)
                                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskStatusChange, userSid, userName, comTask.Id, Enum.GetName(typeof(TaskStatusEnum), comTaskParticipant.Status), comUser.UserName);
                            }
                        }
                    }

                    // An entity has one state, so at most one of the two checks applies to each
                    // item. A newly added participant is hooked into the task's notification owned
                    // by the System user, gets a notification-participant row if it has none, gets
                    // a reminder, and gets history entries plus owner or supervisor attributes.
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        // The "System" user must exist, and First throws otherwise. Its Sid
                        // identifies the one notification per task that the ComDocument branch
                        // creates.
                        var sysUser = this.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");

                        // The task document is read detached because it is needed only for its
                        // Name in the memo text.
                        var comTask = this.Context.ComDocuments.AsNoTracking().First(q => q.Id == comTaskParticipant.ComDocumentId);
                        var comNotification = this.Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComUserSid == sysUser.Sid);
                        // With no System notification the participant is skipped. This happens,
                        // for example, when the task document was added in the same save, because
                        // its notification is only created later in the ComDocument branch. That
                        // branch builds reminders for the participants sent with the document.
                        if (comNotification == null)
                            continue;
                        //add participant to the notification
                        var comNotificationParticipant = this.Context.ComNotificationParticipants.AsNoTracking().FirstOrDefault(q => q.ComUserSid == comTaskParticipant.ComUserSid && q.ComNotificationId == comNotification.Id);
                        // An existing notification participant is read detached and used only for
                        // its ComUserSid. A missing one is queued with the participant's user and
                        // the notification Id.
                        if (comNotificationParticipant == null)
                        {
                            comNotificationParticipant = new ComNotificationParticipant()
                            {
                                ComUserSid = comTaskParticipant.ComUserSid,
                                ComNotificationId = comNotification.Id
                            };
                            this.Context.ComNotificationParticipants.Add(comNotificationParticipant);
                        }

                        // The task must carry both TASK START DATE and TASK DUE DATE attributes,
                        // and each First throws if one is missing.
                        var comAttributeStartDate = this.Context.ComAttributes.First(p => p.Name == "TASK START DATE");
                        var comDocumentAttributeStartDate = this.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comNotification.ComDocumentId && p.ComAttributeId == comAttributeStartDate.Id);

                        var comAttributeDueDate = this.Context.ComAttributes.First(p => p.Name == "TASK DUE DATE");
                        var comDocumentAttributeDueDate = this.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comNotification.ComDocumentId && p.ComAttributeId == comAttributeDueDate.Id);

                        // The offset is made non-negative, so -3 and 3 both mean three days before
                        // the due date.
                        int reminderDays = comTaskParticipant.RemindeMeBeforeDays;
                        if (reminderDays < 0)
                        {
                            reminderDays = -reminderDays;
                        }
                        // RemindOn is the due date moved back by the offset. A due date D with an
                        // offset of 3 gives D minus three days. .Value throws when the due-date
                        // attribute holds no date.
                        var reminderEndDate = comDocumentAttributeDueDate.DateTimeValue.Value.AddDays(-1 * reminderDays);
                        // Only owners get the owner wording. Every other participant, supervisors
                        // included, gets the generic "awaits your closure" text. The task name
                        // passes through GetNameWithoutExtension.
                        var comReminder = new ComReminder()
                        {
                            ComUserSid = comNotificationParticipant.ComUserSid,
                            MemoText = comTaskParticipant.IsOwner ? "You are owner of the Task \"" + GetNameWithoutExtension(comTask.Name) + "\". Ensure its closure." : "Task \"" + GetNameWithoutExtension(comTask.Name) + "\" awaits your closure.",
                            EventStartDate = comDocumentAttributeStartDate.DateTimeValue,
                            EventEndDate = comDocumentAttributeDueDate.DateTimeValue,
                            ComDocumentId = comNotification.ComDocumentId,
                            ComNotificationId = comNotification.Id,
                            RemindOn = reminderEndDate,
                            IsDismissed = false
                        };
                        this.Context.ComReminders.Add(comReminder);
                        // This save writes the notification participant and the reminder before
                        // the history rows and attribute updates below.
                        this.Context.SaveChanges();

                        // comDocument and comTask1 are loaded tracked, so changes made to them
                        // below, such as TaskOwner, are written by the save at the end of this
                        // iteration.
                        var comDocument = this.Context.ComDocuments.First(p => p.Id == comNotification.ComDocumentId);

                        // comTask1 is the ComTask row that shares the document's Id, the key the
                        // ComDocument branch gives it.
                        var comTask1 = this.Context.ComTasks.First(p => p.Id == comTaskParticipant.ComDocumentId);
                        var comUser = this.Context.ComUsers.First(q => q.Sid == comTaskParticipant.ComUserSid);
                        //add audit trail entry (TaskParticipantAdd)
                        AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ParticipantAdded, userSid, userName, comDocument.Id, comUser.UserName, null);
                        // An owner also gets the TASK OWNER attribute and ComTask.TaskOwner set,
                        // plus an OwnerDefined history entry. A supervisor gets the same with TASK
                        // SUPERVISOR. A participant flagged as both goes through both blocks.
                        if (comTaskParticipant.IsOwner)
                        {
                            //update owner participant ID
                            var comAttribute = this.Context.ComAttributes.First(p => p.Name == "TASK OWNER");
                            var comDocumentAttribute = this.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id && p.ComDocumentId == comNotification.ComDocumentId);
                            // The attribute stores the GetCleanValue form of the user name, while
                            // TaskOwner below gets the raw user name.
                            comDocumentAttribute.StringValue = GetCleanValue(comUser.UserName);

                            //add audit trail entry (TaskOwnerAdded)
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.OwnerDefined, userSid, userName, comDocument.Id, comUser.UserName, null);

                            comTask1.TaskOwner = comUser.UserName;
                        }

                        if (comTaskParticipant.IsSupervisor)
                        {
                            //update supervisor participant ID
                            var comAttribute = this.Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                            var comDocumentAttribute = this.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id && p.ComDocumentId == comNotification.ComDocumentId);
                            // As for the owner, the attribute gets the cleaned name and
                            // TaskSupervisor the raw one.
                            comDocumentAttribute.StringValue = GetCleanValue(comUser.UserName);

                            //add audit trail entry (TaskSupervisorAdded)
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorDefined, userSid, userName, comDocument.Id, comUser.UserName, null);

                            comTask1.TaskSupervisor = comUser.UserName;
                        }

                        // This save writes the attribute and ComTask changes for this participant
                        // before the next one is processed.
                        this.Context.SaveChanges();
                    }
                }
            }

            // A newly added document gets task setup only when its class exists and has
            // ActionOnModification set to Task. Setup adds the live, task and open-task rows,
            // audit and history entries, default attributes, an empty first version, the System
            // notification, owner and supervisor attributes, and one reminder per participant.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComDocument), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        var comDocument = entityInfo.Entity as ComDocument;
                        // The class is read detached only to check ActionOnModification. A
                        // document whose class id matches no row is skipped.
                        var comDocumentClass = this.Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComDocumentClassId);
                        if (comDocumentClass == null)
                        {
                            continue;
                        }
                        if (comDocumentClass.ActionOnModification != (int)ActionOnModificationEnum.Task)
                        {
                            continue;
                        }
                        // ComDocumentLive, ComTask and ComTaskOpen all reuse the document's Id as
                        // their key. Later branches find the task by that same id.
                        var comDocumentLive = new ComDocumentLive()
                        {
                            Id = comDocument.Id
                        };
                        this.Context.ComDocumentsLive.Add(comDocumentLive);

                        var comTask = new ComTask()
                        {
                            Id = comDocument.Id,
                            TaskStatus = (int)TaskStatusEnum.Open
                        };
                        this.Context.ComTasks.Add(comTask);
                        // ComTask is written before ComTaskOpen is added and saved separately.
                        this.Context.SaveChanges();

                        //add ComTaskOpen entry
                        var comTaskOpen = new ComTaskOpen()
                        {
                            Id = comDocument.Id
                        };
                        this.Context.ComTasksOpen.Add(comTaskOpen);
                        this.Context.SaveChanges();
                        // The DOCUMENT DESCRIPTION value serves as the task name in history, as
                        // the value in the content audit entry, and as the description passed to
                        // the default-attribute helper. FirstOrDefault gives null when the
                        // document has no such attribute.
                        var comAttribute = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT DESCRIPTION");
                        var comDocumentAttribute = this.Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

                        var comFolder = this.Context.ComFolders.First(p => p.Id == comDocument.ComFolderId);
                        // The folder location is stored as NamePath and IdPath joined by '?', the
                        // same form the folder branch uses for its creation audit.
                        AddAuditEntry(this.Context.Database, ComActivityTypesEnum.TaskCreation, userSid, userName, null, null, null, null, null, null, comFolder.Id, comFolder.Name, null, null, default(ObjectTypesEnum), null, comFolder.NamePath + '?' + comFolder.IdPath, null, comDocument.Id, comDocument.Name, null, null, null, null);
                        AddTaskHistoryEntry(this.Context.Database, ComActivityTypesEnum.TaskNameChanged, userSid, userName, comDocument.Id, comDocumentAttribute.StringValue, null);

                        AddAuditEntry(this.Context.Database, ComActivityTypesEnum.ModifiedDocumentContent, userSid, userName, null, null, null, null, null, null, comDocument.ComFolderId, null, null, null, default(ObjectTypesEnum), comAttribute.Name, comDocumentAttribute.StringValue, null, comDocument.Id, comDocument.Name, null, null, null, null);

                        var comAttributeX = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT CLASS");
                        var comDocumentAttributeX = this.Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttributeX.Id);
                        // A second content audit entry records the value of the DOCUMENT CLASS
                        // attribute in the same way.
                        AddAuditEntry(this.Context.Database, ComActivityTypesEnum.ModifiedDocumentContent, userSid, userName, null, null, null, null, null, null, comDocument.ComFolderId, null, null, null, default(ObjectTypesEnum), comAttributeX.Name, comDocumentAttributeX.StringValue, null, comDocument.Id, comDocument.Name, null, null, null, null);

                        // Default attributes are filled with the description as the value and
                        // "NORDETRA TASK" as a fixed text. Both timestamps are the current UTC
                        // time.
                        DataHelper.AddComDocumentDefaultAttributes(this.Context, comDocument, comDocumentAttribute.StringValue, "NORDETRA TASK", 0L, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, userSid, userName, null, null, false);

                        // This save writes the default attributes, so the start and due date
                        // attributes read further down exist in the database.
                        this.Context.SaveChanges();

                        // Add the initial version record.
                        var comDocumentVersion = new ComDocumentVersion
                        {
                            ComDocumentId = comDocument.Id,
                            DocumentVersion = 1,
                            CreationDateTime = DateTimeOffset.UtcNow,
                            CreatedByComUserSid = userSid
                        };
                        this.Context.ComDocumentVersions.Add(comDocumentVersion);
                        // Saving the version first gives it the generated Id that the blob then
                        // uses as its own key.
                        this.Context.SaveChanges();
                        // The first version gets empty content and preview arrays, with no file
                        // data.
                        var comDocumentVersionBlob = new ComDocumentVersionBlob
                        {
                            Id = comDocumentVersion.Id,
                            DocumentContent = new byte[0],
                            DocumentPreview = new byte[0]
                        };
                        this.Context.ComDocumentVersionBlobs.Add(comDocumentVersionBlob);
                        this.Context.SaveChanges();

                        // The start and due dates read here come from the attributes just written.
                        // They are logged to task history as strings and copied onto the
                        // notification and every reminder.
                        var sysUser = this.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        var comAttributeStartDate = this.Context.ComAttributes.First(p => p.Name == "TASK START DATE");
                        var comDocumentAttributeStartDate = this.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttributeStartDate.Id);
                        var comAttributeDueDate = this.Context.ComAttributes.First(p => p.Name == "TASK DUE DATE");
                        var comDocumentAttributeDueDate = this.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttributeDueDate.Id);

                        AddTaskHistoryEntry(this.Context.Database, ComActivityTypesEnum.TaskStartDate, userSid, userName, comDocument.Id, Convert.ToString(comDocumentAttributeStartDate.DateTimeValue), null);
                        AddTaskHistoryEntry(this.Context.Database, ComActivityTypesEnum.TaskDueDate, userSid, userName, comDocument.Id, Convert.ToString(comDocumentAttributeDueDate.DateTimeValue), null);

                        //extend hardcoded System user to the ComNotification - needed for generation of Reminders
                        var comNotification = new ComNotification()
                        {
                            ComDocumentId = comDocument.Id,
                            ComUserSid = sysUser.Sid,
                            MemoText = "Task Notification",
                            EventStartDate = comDocumentAttributeStartDate.DateTimeValue,
                            EventEndDate = comDocumentAttributeDueDate.DateTimeValue,
                            ComNotificationParticipants = new List<ComNotificationParticipant>(),
                            ComReminders = new List<ComReminder>(),
                            CreatedDateTime = DateTimeOffset.UtcNow
                        };
                        // The notification is only queued here. The SaveChanges after the owner
                        // and supervisor attributes writes it, and that sets comNotification.Id
                        // before the reminders below use it.
                        this.Context.ComNotifications.Add(comNotification);

                        //populate the TaskOwner, TaskSupervisor properties
                        var comAttributeTaskParticipant = this.Context.ComAttributes.First(p => p.Name == "TASK OWNER");
                        // ComTaskParticipants is the collection sent with the document, and the
                        // null-conditional covers a document sent without it. Only the first
                        // participant marked IsOwner is used. With no owner, TaskOwner is null and
                        // a TASK OWNER attribute with a null value is still added, so the task has
                        // the attribute either way.
                        var comTaskOwnerParticipant = comDocument.ComTaskParticipants?.FirstOrDefault(q => q.IsOwner == true);
                        if (comTaskOwnerParticipant != null)
                        {
                            var comTaskOwnerComUser = this.Context.ComUsers.First(q => q.Sid == comTaskOwnerParticipant.ComUserSid);
                            comTask.TaskOwner = comTaskOwnerComUser.UserName;

                            var participantOwnerAttribute = new ComDocumentAttribute()
                            {
                                ComAttributeId = comAttributeTaskParticipant.Id,
                                ComDocumentId = comDocument.Id,
                                StringValue = GetCleanValue(comTaskOwnerComUser.UserName)
                            };
                            this.Context.ComDocumentAttributes.Add(participantOwnerAttribute);
                        }
                        else
                        {
                            comTask.TaskOwner = null;

                            var participantOwnerAttribute = new ComDocumentAttribute()
                            {
                                ComAttributeId = comAttributeTaskParticipant.Id,
                                ComDocumentId = comDocument.Id,
                                StringValue = null
                            };
                            this.Context.ComDocumentAttributes.Add(participantOwnerAttribute);
                        }

                        // The supervisor is handled the same way, using the first participant
                        // marked IsSupervisor and the TASK SUPERVISOR attribute.
                        comAttributeTaskParticipant = this.Context.ComAttributes.FirstOrDefault(p => p.Name == "TASK SUPERVISOR");
                        var comTaskSupervisorSid = comDocument.ComTaskParticipants?.FirstOrDefault(q => q.IsSupervisor == true);
                        if (comTaskSupervisorSid != null)
                        {
                            var comTaskSupervisorComUser = this.Context.ComUsers.First(q => q.Sid == comTaskSupervisorSid.ComUserSid);
                            comTask.TaskSupervisor = comTaskSupervisorComUser.UserName;

                            var participantSupervisorAttribute = new ComDocumentAttribute()
                            {
                                ComAttributeId = comAttributeTaskParticipant.Id,
                                ComDocumentId = comDocument.Id,
                                StringValue = GetCleanValue(comTaskSupervisorComUser.UserName)
                            };
                            this.Context.ComDocumentAttributes.Add(participantSupervisorAttribute);
                        }
                        else
                        {
                            comTask.TaskSupervisor = null;

                            var participantSupervisorAttribute = new ComDocumentAttribute()
                            {
                                ComAttributeId = comAttributeTaskParticipant.Id,
                                ComDocumentId = comDocument.Id,
                                StringValue = null
                            };
                            this.Context.ComDocumentAttributes.Add(participantSupervisorAttribute);
                        }


                        // This save writes the notification, the ComTask owner and supervisor
                        // fields and both attributes.
                        this.Context.SaveChanges();

                        // A document sent without participants gets no reminders or participant
                        // history, and the loop moves to the next entity.
                        if (comDocument.ComTaskParticipants == null)
                        {
                            continue;
                        }
                        // Each participant is added to the notification's participant collection
                        // and gets a reminder that is saved immediately. A ParticipantAdded
                        // history row follows, then an OwnerDefined or SupervisorDefined row where
                        // it applies.
                        foreach (var comTaskParticipant in comDocument.ComTaskParticipants)
                        {
                            var comNotificationParticipant = new ComNotificationParticipant()
                            {
                                ComUserSid = comTaskParticipant.ComUserSid
                            };
                            comNotification.ComNotificationParticipants.Add(comNotificationParticipant);

                            // Owner takes precedence over supervisor. A participant with both
                            // flags is called owner in the memo and gets only OwnerDefined here,
                            // while the participant-added branch above logs both entries.
                            string ownerOrSupervisor = null;
                            if (comTaskParticipant.IsOwner)
                            {
                                ownerOrSupervisor = "owner";
                            }
                            else if (comTaskParticipant.IsSupervisor)
                            {
                                ownerOrSupervisor = "supervisor";
                            }

                            // The offset comes from the document's RemindeMeBeforeDays, not the
                            // participant's, and is made non-negative in the same way.
                            int reminderDays = comDocument.RemindeMeBeforeDays;
                            if (reminderDays < 0)
                            {
                                reminderDays = -reminderDays;
                            }
                            var reminderEndDate = comDocumentAttributeDueDate.DateTimeValue.Value.AddDays(-1 * reminderDays);
                            // For example, a supervisor of a task named Report gets "You are
                            // supervisor of the Task", then the name, then "Ensure its closure." A
                            // plain participant gets the generic text.
                            var comReminder = new ComReminder()
                            {
                                ComUserSid = comNotificationParticipant.ComUserSid,
                                MemoText = ownerOrSupervisor != null ? "You are " + ownerOrSupervisor + " of the Task \"" + GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure." : "Task \"" + GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.",
                                EventStartDate = comDocumentAttributeStartDate.DateTimeValue,
                                EventEndDate = comDocumentAttributeDueDate.DateTimeValue,
                                ComDocumentId = comDocument.Id,
                                ComNotificationId = comNotification.Id,
                                IsDismissed = false,
                                RemindOn = reminderEndDate
                            };
                            this.Context.ComReminders.Add(comReminder);
                            // Saving for each participant also writes the
                            // ComNotificationParticipant just added to the notification's
                            // collection.
                            this.Context.SaveChanges();

                            // The ComUser navigation is used when the client sent it. Otherwise
                            // the user is loaded by Sid.
                            var comUser = comTaskParticipant.ComUser;
                            if (comUser == null)
                            {
                                comUser = this.Context.ComUsers.First(q => q.Sid == comTaskParticipant.ComUserSid);
                            }
                            //add audit trail entry (TaskParticipantAdd)
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ParticipantAdded, userSid, userName, comDocument.Id, comUser.UserName, null);
                            if (comTaskParticipant.IsOwner)
                            {
                                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.OwnerDefined, userSid, userName, comDocument.Id, comUser.UserName, null);
                            }
                            else if (comTaskParticipant.IsSupervisor)
                            {
                                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorDefined, userSid, userName, comDocument.Id, comUser.UserName, null);
                            }
                        }
                    }
                }
            }

            // A new folder takes its tree fields from its parent. Depth is the parent's depth plus
            // one, and each path appends the folder's Id or Name and a backslash. For example,
            // parent IdPath 1\4\ with new Id 7 gives 1\4\7\. The parent row must exist, and First
            // throws otherwise.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComFolder), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        var comFolder = entityInfo.Entity as ComFolder;

                        var comFolderParentId = this.Context.ComFolders.AsNoTracking().First(p => p.Id == comFolder.ParentFolderId);
                        comFolder.Depth = comFolderParentId.Depth + 1;
                        comFolder.IdPath = comFolderParentId.IdPath + comFolder.Id.ToString() + "\\";
                        comFolder.NamePath = comFolderParentId.NamePath + comFolder.Name + "\\";

                        // PopulateLinks is given the new IdPath, which lists the parent's path
                        // followed by the folder's own Id. It runs before the save below.
                        AppUow.Helpers.ComFolderHelper.PopulateLinks(this.Context, comFolder.IdPath);

                        var comFolderLive = new ComFolderLive()
                        {
                            Id = comFolder.Id
                        };
                        this.Context.ComFoldersLive.Add(comFolderLive);

                        // This save writes the path fields, the live row and whatever
                        // PopulateLinks queued, before the audit entry and the folder attributes
                        // helper run.
                        this.Context.SaveChanges();

                        //add audit trail entry (FolderAdded)
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedFolder, userSid, userName, null, null, null, null, null, null, comFolder.Id, null, null, null, default(ObjectTypesEnum), null, comFolder.NamePath + '?' + comFolder.IdPath, comFolder.ParentFolderId, null, null, null, null, null, null);

                        // Folder attributes are filled using the current UTC time and the acting
                        // user, then written by the save below.
                        AppUow.Helpers.ComFolderHelper.PopulateComFolderAttributes(this.Context, comFolder, DateTimeOffset.UtcNow, userSid, userName);

                        this.Context.SaveChanges();

                    }
                }
            }
            // Added template folders are collected in reverse save-map order. If any of them is a
            // root with no ParentFolderId, only the roots are handled here and their descendants
            // are left to populateChildFolder. Otherwise, each added child reads its parent's
            // paths from the database. Each folder is saved right after its paths are set.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComTemplateFolder), out entityInfos))
            {
                var templateList = new List<ComTemplateFolder>();
                for (int i = entityInfos.Count - 1; i > -1; i--)
                {
                    Breeze.ContextProvider.EntityInfo entityInfo = entityInfos[i];
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        var comTemplateFolder = entityInfo.Entity as ComTemplateFolder;
                        templateList.Add(comTemplateFolder);
                    }
                }
                if (templateList.Count > 0)
                {
                    // rootTemplateFolders is a deferred query over the in-memory list, so Count()
                    // and the foreach each enumerate it again.
                    var rootTemplateFolders = templateList.Where(q => q.ParentFolderId == null);
                    if (rootTemplateFolders.Count() > 0)
                    {
                        foreach (ComTemplateFolder comTemplateFolder in rootTemplateFolders)
                        {
                            #region root folders
                            // A root starts at depth 0, with paths made of its own Id or Name plus
                            // a backslash. For example, Id 5 gives IdPath 5\.
                            comTemplateFolder.Depth = 0;
                            comTemplateFolder.IdPath = comTemplateFolder.Id.ToString() + "\\";
                            comTemplateFolder.NamePath = comTemplateFolder.Name + "\\";
                            this.Context.SaveChanges();
                            // populateChildFolder receives the whole added list and a parent whose
                            // paths are now set and saved.
                            populateChildFolder(templateList, comTemplateFolder);
                            #endregion
                        }
                    }
                    else
                    {
                        var childrenTemplateFolders = templateList.Where(q => q.ParentFolderId != null);
                        foreach (ComTemplateFolder childTemplateFolder in childrenTemplateFolders)
                        {
                            // The parent is read detached from the database with ComFolders
                            // included, so the paths used are the parent's stored ones.
                            var comTemplateFolderParent = this.Context.ComTemplateFolders.AsNoTracking().Include("ComFolders").First(p => p.Id == childTemplateFolder.ParentFolderId);
                            childTemplateFolder.IdPath = comTemplateFolderParent.IdPath + childTemplateFolder.Id.ToString() + "\\";
                            childTemplateFolder.NamePath = comTemplateFolderParent.NamePath + childTemplateFolder.Name + "\\";
                            childTemplateFolder.Depth = comTemplateFolderParent.Depth + 1;
                            this.Context.SaveChanges();
                            populateChildFolder(templateList, childTemplateFolder);
                        }
                    }
                }
            }

            // A new user folder-role grant produces only an audit row naming the user, the role,
            // and the folder with its NamePath.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComUserFolderRole), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        var userFolderRole = entityInfo.Entity as ComUserFolderRole;
                        var comUser = this.Context.ComUsers.AsNoTracking().First(p => p.Sid == userFolderRole.ComUserSid);
                        var comFolderRole = this.Context.ComFolderRoles.AsNoTracking().First(p => p.Id == userFolderRole.ComFolderRoleId);
                        var comFolder = this.Context.ComFolders.AsNoTracking().First(p => p.Id == userFolderRole.ComFolderId);

                        //add audit trail entry (UserFolderRoleInclude)
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.GrantedFolderAccessRoleToTheUser, userSid, userName, comUser.Sid, comUser.UserName, null, null, comFolderRole.Id, comFolderRole.Name, comFolder.Id, comFolder.NamePath, null, null, default(ObjectTypesEnum), null, null, null, null, null, null, null, null, null);
                    }
                }
            }

            // A new group folder-role grant is audited the same way, naming the group, and also
            // carries the folder's ParentFolderId.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComGroupFolderRole), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        var groupFolderRole = entityInfo.Entity as ComGroupFolderRole;
                        var comGroup = this.Context.ComGroups.AsNoTracking().First(p => p.Id == groupFolderRole.ComGroupId);
                        var comFolderRole = this.Context.ComFolderRoles.AsNoTracking().First(p => p.Id == groupFolderRole.ComFolderRoleId);
                        var comFolder = this.Context.ComFolders.AsNoTracking().First(p => p.Id == groupFolderRole.ComFolderId);

                        //add audit trail entry (GroupFolderRoleInclude)
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.GrantedFolderAccessRoleToTheGroup, userSid, userName, null, null, comGroup.Id, comGroup.Name, comFolderRole.Id, comFolderRole.Name, comFolder.Id, comFolder.NamePath, null, null, default(ObjectTypesEnum), null, null, comFolder.ParentFolderId, null, null, null, null, null, null);
                    }
                }
            }

            // Each notification participant sent in this save gets a reminder copied from its
            // notification's memo, event dates, document and folder. The reminder is not dismissed
            // and has no RemindOn. Participants created by the branches above are not in saveMap,
            // so they do not pass through here.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComNotificationParticipant), out entityInfos))
            {
                foreach (var entityInfo in entityInfos)
                {
                    var comNotificationkParticipant = entityInfo.Entity as ComNotificationParticipant;

                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        //create reminder

                        var comNotification = this.Context.ComNotifications.FirstOrDefault(p => p.Id == comNotificationkParticipant.ComNotificationId);

                        var comReminder = new ComReminder()
                        {
                            ComUserSid = comNotificationkParticipant.ComUserSid,
                            MemoText = comNotification.MemoText,
                            EventStartDate = comNotification.EventStartDate,
                            EventEndDate = comNotification.EventEndDate,
                            ComDocumentId = comNotification.ComDocumentId,
                            ComNotificationId = comNotification.Id,
                            ComFolderId = comNotification.ComFolderId,
                            IsDismissed = false
                        };
                        this.Context.ComReminders.Add(comReminder);
                        // Each reminder is saved as soon as it is built.
                        this.Context.SaveChanges();
                    }

                }
            }

            // Attribute changes are acted on only for documents whose class has
            // ActionOnModification set to Task. Added TASK PRIORITY or TASK KIND values update the
            // ComTask row. A modification does the same, then refreshes every reminder of the
            // task's notification, logs start and due date changes, and for TASK STATUS switches
            // the task between closed and open.
            if (saveMap.TryGetValue(typeof(AppModel.Company.ComDocumentAttribute), out entityInfos))
            {
                // The System user is looked up once for the whole attribute list. First throws if
                // it is missing, even when no attribute in the list needs it.
                var sysUser = this.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                foreach (var entityInfo in entityInfos)
                {
                    var comDocumentAttribute = entityInfo.Entity as ComDocumentAttribute;

                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Added)
                    {
                        // The owning document is loaded tracked, and its class decides whether
                        // anything else happens for this attribute.
                        var comDocument = this.Context.ComDocuments.First(p => p.Id == comDocumentAttribute.ComDocumentId);
                        var comDocumentClass = this.Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComDocumentClassId);
                        if (comDocumentClass.ActionOnModification != (int)ActionOnModificationEnum.Task)
                        {
                            continue;
                        }
                        var comAttribute = this.Context.ComAttributes.First(p => p.Id == comDocumentAttribute.ComAttributeId);


                        // Attribute names are compared ignoring case. The result of Enum.TryParse
                        // is not checked, and x keeps the enum's default when the text does not
                        // parse. IsHighPriority is therefore true only when the value parses to
                        // High.
                        if (String.Equals(comAttribute.Name, "TASK PRIORITY", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var comTask = this.Context.ComTasks.First(p => p.Id == comDocument.Id);
                            TaskPrioritiesEnum x;
                            Enum.TryParse(comDocumentAttribute.StringValue, out x);
                            comTask.IsHighPriority = x == TaskPrioritiesEnum.High ? true : false;
                        }
                        if (String.Equals(comAttribute.Name, "TASK KIND", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var comTask = this.Context.ComTasks.First(p => p.Id == comDocument.Id);
                            TaskKindsEnum x;
                            Enum.TryParse(comDocumentAttribute.StringValue, out x);
                            // Any value other than Private, unparsable ones included, counts as
                            // Public. For an added attribute, Private adds a ComTaskPrivate row
                            // and every other value adds a ComTaskPublic row, each keyed by the
                            // task Id.
                            comTask.TaskKind = x == TaskKindsEnum.Private ? (int)TaskKindsEnum.Private : (int)TaskKindsEnum.Public;
                            if (x == TaskKindsEnum.Private)
                            {
                                //add entry to ComTasksPrivate
                                var comTaskPrivate = new ComTaskPrivate()
                                {
                                    Id = comTask.Id
                                };
                                this.Context.ComTasksPrivate.Add(comTaskPrivate);
                            }
                            else
                            {
                                //create entry in ComTasksPublic
                                var comTaskPublic = new ComTaskPublic()
                                {
                                    Id = comTask.Id
                                };
                                this.Context.ComTasksPublic.Add(comTaskPublic);
                            }
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskKindChanged, userSid, userName, comDocument.Id, x == TaskKindsEnum.Private ? TaskKindsEnum.Private.ToString() : TaskKindsEnum.Public.ToString(), null);
                        }
                    }

                    // A modified attribute repeats the priority and kind updates. The kind change
                    // here also moves the task between ComTasksPrivate and ComTasksPublic, adding
                    // the target row when it is missing and removing the row from the other table,
                    // so the task ends up in exactly one of the two.
                    if (entityInfo.EntityState == Breeze.ContextProvider.EntityState.Modified)
                    {
                        var comDocument = this.Context.ComDocuments.First(p => p.Id == comDocumentAttribute.ComDocumentId);
                        var comDocumentClass = this.Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComDocumentClassId);
                        if (comDocumentClass.ActionOnModification != (int)ActionOnModificationEnum.Task)
                        {
                            continue;
                        }
                        var comAttribute = this.Context.ComAttributes.First(p => p.Id == comDocumentAttribute.ComAttributeId);

                        if (String.Equals(comAttribute.Name, "TASK PRIORITY", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var comTask = this.Context.ComTasks.First(p => p.Id == comDocument.Id);
                            TaskPrioritiesEnum x;
                            Enum.TryParse(comDocumentAttribute.StringValue, out x);
                            comTask.IsHighPriority = x == TaskPrioritiesEnum.High ? true : false;
                        }
                        if (String.Equals(comAttribute.Name, "TASK KIND", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var comTask = this.Context.ComTasks.First(p => p.Id == comDocument.Id);
                            TaskKindsEnum x;
                            Enum.TryParse(comDocumentAttribute.StringValue, out x);
                            comTask.TaskKind = x == TaskKindsEnum.Private ? (int)TaskKindsEnum.Private : (int)TaskKindsEnum.Public;
                            // This save writes the new TaskKind before the private and public rows
                            // are looked up.
                            this.Context.SaveChanges();
                            if (x == TaskKindsEnum.Private)
                            {
                                //add entry to ComTasksPrivate
                                var comTaskPrivate = this.Context.ComTasksPrivate.FirstOrDefault(p => p.Id == comTask.Id);
                                if (comTaskPrivate == null)
                                {
                                    comTaskPrivate = new ComTaskPrivate()
                                    {
                                        Id = comTask.Id
                                    };
                                    this.Context.ComTasksPrivate.Add(comTaskPrivate);
                                }
                                var comTaskPublic = this.Context.ComTasksPublic.FirstOrDefault(p => p.Id == comTask.Id);
                                if (comTaskPublic != null)
                                {
                                    this.Context.ComTasksPublic.Remove(comTaskPublic);
                                }
                            }
                            else
                            {
                                //create entry in ComTasksPublic
                                var comTaskPublic = this.Context.ComTasksPublic.FirstOrDefault(p => p.Id == comTask.Id);
                                if (comTaskPublic == null)
                                {
                                    comTaskPublic = new ComTaskPublic()
                                    {
                                        Id = comTask.Id
                                    };
                                    this.Context.ComTasksPublic.Add(comTaskPublic);
                                }
                                var comTaskPrivate = this.Context.ComTasksPrivate.FirstOrDefault(p => p.Id == comTask.Id);
                                if (comTaskPrivate != null)
                                {
                                    this.Context.ComTasksPrivate.Remove(comTaskPrivate);
                                }
                            }

                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskKindChanged, userSid, userName, comDocument.Id, x == TaskKindsEnum.Private ? TaskKindsEnum.Private.ToString() : TaskKindsEnum.Public.ToString(), null);
                        }

                        //update reminder data from the ComTasks records (for Reminders is used start/end date)
                        var comAttributeTaskStartDate = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK START DATE");
                        var comAttributeTaskDueDate = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK DUE DATE");
                        var comDocumentAttributeTaskStartDate = this.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentAttribute.ComDocumentId && p.ComAttributeId == comAttributeTaskStartDate.Id);
                        var comDocumentAttributeTaskDueDate = this.Context.ComDocumentAttributes.First(p => p.ComDocumentId == comDocumentAttribute.ComDocumentId && p.ComAttributeId == comAttributeTaskDueDate.Id);
                        var comNotification = this.Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comDocumentAttribute.ComDocumentId && p.ComUserSid == sysUser.Sid);
                        if (comNotification != null)
                        {
                            var reminders = this.Context.ComReminders.Where(q => q.ComNotificationId == comNotification.Id).ToList();
                            foreach (var reminder in reminders)
                            {
                                // Each reminder is matched to its task participant by user Sid to
                                // choose the memo wording. The document is reloaded for each
                                // reminder to get its Name.
                                var comTaskParticipant = this.Context.ComTaskParticipants.AsNoTracking().FirstOrDefault(q => q.ComUserSid == reminder.ComUserSid && q.ComDocumentId == comDocumentAttribute.ComDocumentId);
                                var comDocument1 = this.Context.ComDocuments.AsNoTracking().FirstOrDefault(q => q.Id == comDocumentAttribute.ComDocumentId);
                                // Only owners get the owner text, and supervisors get the generic
                                // text. The name is cut at its last dot, as in the other memo texts.
                                var memoText = comTaskParticipant.IsOwner ? "You are owner of the Task \"" + GetNameWithoutExtension(comDocument1.Name) + "\". Ensure its closure." : "Task \"" + GetNameWithoutExtension(comDocument1.Name) + "\" awaits your closure.";
                                UpdateReminder(reminder.Id, comDocumentAttributeTaskStartDate.DateTimeValue, comDocumentAttributeTaskDueDate.DateTimeValue, memoText, comDocumentAttributeTaskStartDate.DateTimeValue, reminder.IsDismissed);
                            }
                        }

                        // comAttribute is reused to hold the TASK STATUS attribute for the status
                        // check further down.
                        comAttribute = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK STATUS");

                        //add audit trail for the TaskStart/TaskDue changes
                        if (comDocumentAttribute.ComAttributeId == comAttributeTaskDueDate.Id)
                        {
                            // A changed due date or start date is logged with the attribute's new
                            // value converted to a string.
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskDueDate, userSid, userName, comDocument.Id, Convert.ToString(comDocumentAttribute.DateTimeValue), null);
                        }
                        if (comDocumentAttribute.ComAttributeId == comAttributeTaskStartDate.Id)
                        {
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskStartDate, userSid, userName, comDocument.Id, Convert.ToString(comDocumentAttribute.DateTimeValue), null);
                        }

                        // A TASK STATUS change needs the System notification for the document, and
                        // First throws without it. Its Id limits every reminder lookup below to
                        // this task's reminders.
                        if (comDocumentAttribute.ComAttributeId == comAttribute.Id)
                        {
                            var comNotification1 = this.Context.ComNotifications.First(p => p.ComDocumentId == comDocument.Id && p.ComUserSid == sysUser.Sid);

                            // For Completed, the task moves from ComTasksOpen to ComTasksClosed
                            // and TaskStatus takes the parsed value. TASK COMPLETION DATE is set
                            // to now, and the acting user's open participant row and reminder are
                            // closed. Every remaining open participant is then completed, and
                            // every undismissed reminder on the notification is dismissed.
                            if (comDocumentAttribute.StringValue == TaskStatusEnum.Completed.ToString() || comDocumentAttribute.StringValue == TaskStatusEnum.Completed.ToString())
                            {
                                //1 add entry to ComTasksClosed
                                var comTaskClosed = this.Context.ComTasksClosed.FirstOrDefault(q => q.Id == comDocument.Id);
                                if (comTaskClosed == null)
                                {
                                    comTaskClosed = new ComTaskClosed()
                                    {
                                        Id = comDocument.Id
                                    };
                                    this.Context.ComTasksClosed.Add(comTaskClosed);
                                }
                                //2 remove entry from ComTasksOpen
                                var comTaskOpen = this.Context.ComTasksOpen.FirstOrDefault(q => q.Id == comDocument.Id);
                                if (comTaskOpen != null)
                                {
                                    this.Context.ComTasksOpen.Remove(comTaskOpen);
                                }

                                //3 update status on the taskstatus basis
                                TaskStatusEnum x;
                                // The parse result is not checked. For the values this branch
                                // accepts, x becomes the matching TaskStatusEnum member.
                                Enum.TryParse(comDocumentAttribute.StringValue, out x);
                                var comTask = this.Context.ComTasks.First(q => q.Id == comDocument.Id);
                                comTask.TaskStatus = (int)x;
                                this.Context.SaveChanges();

                                // Task has been closed or completed - set the task completion date.
                                comAttribute = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK COMPLETION DATE");
                                // The document must already have a TASK COMPLETION DATE attribute,
                                // and First throws otherwise. The same UTC time is written to
                                // history as a string.
                                var comDocumentAttributeTaskCompletionDate = this.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id && p.ComDocumentId == comDocument.Id);
                                comDocumentAttributeTaskCompletionDate.DateTimeValue = DateTimeOffset.UtcNow;

                                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskCompletionDate, userSid, userName, comDocument.Id, Convert.ToString(comDocumentAttributeTaskCompletionDate.DateTimeValue), null);

                                if (comDocumentAttribute.StringValue == TaskStatusEnum.Completed.ToString())
                                {
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskStatusChange, userSid, userName, comDocument.Id, TaskStatusEnum.Completed.ToString(), null);
                                    //close current users participant status (participant == closed)
                                    //null close reminder
                                    var comTaskParticipant = this.Context.ComTaskParticipants.FirstOrDefault(q => q.ComDocumentId == comDocument.Id && q.Status == (int)TaskStatusEnum.Open && q.ComUserSid == userSid);
                                    if (comTaskParticipant != null)
                                    {
                                        //set participant status
                                        comTaskParticipant.Status = (int)TaskStatusEnum.Completed;
                                        //close reminder
                                        var comReminder = this.Context.ComReminders.FirstOrDefault(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false && q.ComUserSid == comTaskParticipant.ComUserSid && q.ComNotificationId == comNotification1.Id);
                                        if (comReminder != null)
                                        {
                                            comReminder.IsDismissed = true;
                                        }
                                    }
                                }
                                else if (comDocumentAttribute.StringValue == TaskStatusEnum.Completed.ToString())
                                {
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskStatusChange, userSid, userName, comDocument.Id, TaskStatusEnum.Completed.ToString(), null);
                                    //close all users participant status (participant == closed) - since only participant can close the task - this is task closed by participant
                                    //null close reminders
                                    var comTaskParticipant = this.Context.ComTaskParticipants.FirstOrDefault(q => q.ComDocumentId == comDocument.Id && q.Status == (int)TaskStatusEnum.Open && q.ComUserSid == userSid);
                                    if (comTaskParticipant != null)
                                    {
                                        //set participant status
                                        comTaskParticipant.Status = (int)TaskStatusEnum.Completed;
                                        //close reminder
                                        var comReminder = this.Context.ComReminders.FirstOrDefault(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false && q.ComUserSid == comTaskParticipant.ComUserSid && q.ComNotificationId == comNotification1.Id);
                                        if (comReminder != null)
                                        {
                                            comReminder.IsDismissed = true;
                                        }
                                    }
                                }
                                // This save writes the acting user's changes before the sweep
                                // queries run, so the rows already closed are not matched again as
                                // open.
                                this.Context.SaveChanges();

                                //set participant status - only for other users (owner, supervisor and persons that were rejected prior the task completion)
                                var comTaskParticipants = this.Context.ComTaskParticipants.Where(q => q.ComDocumentId == comDocument.Id && q.Status == (int)TaskStatusEnum.Open).ToList();
                                foreach (var comTaskParticipant in comTaskParticipants)
                                {
                                    comTaskParticipant.Status = (int)TaskStatusEnum.Completed;
                                }

                                //revoke other participants reminders - same as the task
                                var comReminders = this.Context.ComReminders.Where(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == false && q.ComNotificationId == comNotification1.Id).ToList();
                                foreach (var comReminder in comReminders)
                                {
                                    comReminder.IsDismissed = true;
                                }

                                // This save writes the participant statuses and reminder flags
                                // changed by the sweep.
                                this.Context.SaveChanges();
                            }
                            else if (comDocumentAttribute.StringValue == TaskStatusEnum.Open.ToString())
                            {
                                //1 add entry to ComTasksOpen
                                var comTaskOpen = this.Context.ComTasksOpen.FirstOrDefault(q => q.Id == comDocument.Id);
                                if (comTaskOpen == null)
                                {
                                    comTaskOpen = new ComTaskOpen()
                                    {
                                        Id = comDocument.Id
                                    };
                                    this.Context.ComTasksOpen.Add(comTaskOpen);
                                }
                                //2 remove entry from ComTasksClosed
                                var comTaskClosed = this.Context.ComTasksClosed.FirstOrDefault(q => q.Id == comDocument.Id);
                                if (comTaskClosed != null)
                                {
                                    this.Context.ComTasksClosed.Remove(comTaskClosed);
                                }

                                //3 update status on the taskstatus basis
                                TaskStatusEnum x;
                                Enum.TryParse(comDocumentAttribute.StringValue, out x);
                                var comTask = this.Context.ComTasks.First(q => q.Id == comDocument.Id);
                                comTask.TaskStatus = (int)x;
                                // This save writes the open and closed rows and the status before
                                // the participant updates.
                                this.Context.SaveChanges();

                                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ReopenedTask, userSid, userName, comDocument.Id, null, null);

                                //update the owner's participant status to Open
                                var comTaskOwner = this.Context.ComTaskParticipants.FirstOrDefault(q => q.ComDocumentId == comDocument.Id && q.IsOwner == true);
                                if (comTaskOwner != null)
                                {
                                    comTaskOwner.Status = (int)TaskStatusEnum.Open;
                                    var comUser = this.Context.ComUsers.First(q => q.Sid == comTaskOwner.ComUserSid);
                                    //add audit trail entry (TaskParticipantChangedStatus)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, userSid, userName, comDocument.Id, comUser.UserName, null);
                                    //make owner visible in the "Active Reminders" panel
                                    var comReminder = this.Context.ComReminders.First(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == true && q.ComUserSid == comTaskOwner.ComUserSid && q.ComNotificationId == comNotification1.Id);
                                    comReminder.IsDismissed = false;
                                }

                                //update the supervisor's participant status to Open
                                var comTaskSupervisor = this.Context.ComTaskParticipants.FirstOrDefault(q => q.ComDocumentId == comDocument.Id && q.IsSupervisor == true);
                                if (comTaskSupervisor != null)
                                {
                                    comTaskSupervisor.Status = (int)TaskStatusEnum.Open;
                                    var comUser = this.Context.ComUsers.First(q => q.Sid == comTaskSupervisor.ComUserSid);
                                    //add audit trail entry (TaskParticipantChangedStatus)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, userSid, userName, comDocument.Id, comUser.UserName, null);
                                    //make supervisor visible in the "Active Reminders" panel
                                    var comReminder = this.Context.ComReminders.First(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == true && q.ComUserSid == comTaskSupervisor.ComUserSid && q.ComNotificationId == comNotification1.Id);
                                    comReminder.IsDismissed = false;
                                }

                                // Clear task completion date.
                                comAttribute = this.Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK COMPLETION DATE");
                                var comDocumentAttributeTaskCompletionDate = this.Context.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id && p.ComDocumentId == comDocument.Id);
                                // Setting the value to null clears the completion date written
                                // when the task was closed.
                                comDocumentAttributeTaskCompletionDate.DateTimeValue = null;

                                //update participant to Open only if its status is Closed - persons that were rejected were already closed/completed when task was closed
                                var comTaskParticipants = this.Context.ComTaskParticipants.Where(q => q.ComDocumentId == comDocument.Id && q.Status == (int)TaskStatusEnum.Completed && q.IsOwner == false && q.IsSupervisor == false).ToList();
                                foreach (var comTaskparticipant in comTaskParticipants)
                                {
                                    comTaskparticipant.Status = (int)TaskStatusEnum.Open;
                                    var comUser = this.Context.ComUsers.First(q => q.Sid == comTaskparticipant.ComUserSid);
                                    //add audit trail entry (TaskParticipantChangedStatus)
                                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, userSid, userName, comDocument.Id, comUser.UserName, null);
                                }

                                //update their reminders
                                var comReminders = this.Context.ComReminders.Where(q => q.ComDocumentId == comDocument.Id && q.IsDismissed == true && q.ComNotificationId == comNotification1.Id).ToList();
                                foreach (var comReminder in comReminders)
                                {
                                    comReminder.IsDismissed = false;
                                }
                            }
                            // This save writes the status-switch changes for this attribute. For a
                            // status value that is neither Completed nor Open, only the
                            // notification lookup ran in this block.
                            this.Context.SaveChanges();
                        }
                    }
                }
            }

            // This final save writes changes that were queued without a save of their own. These
            // include the reminder flags from the modified-participant branch, the priority and
            // kind changes on added attributes, and the priority change on modified ones.
            this.Context.SaveChanges();
        }
    }
}
