/*
 * Runs the before-save hooks of a Breeze EF repository for task participants, template folders,
 * favourites and archive databases. Each hook branches on the entity state in EntityInfo and takes
 * the acting user from the current HTTP request. The participant hook keeps the "TASK OWNER" and
 * "TASK SUPERVISOR" document attributes and the matching ComTask fields in step with the
 * participant's IsOwner and IsSupervisor flags. It also refreshes or removes that user's reminder
 * and writes task history. The favourite hook writes audit entries, and the archive hook makes
 * every live archive read-only before creating and seeding a new archive database.
 */
using AppModel;
using AppModel.Archive;
using AppModel.Company;
using AppUow.Archive;
using AppUow.Helpers;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Transactions;
using System.Web;
using EntityState = Breeze.ContextProvider.EntityState;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Added saves change nothing, Modified reconciles owner and supervisor roles with the
        /// participant's flags, and Deleted strips the removed user's roles, reminder and
        /// notification membership. Tasks are looked up by the participant's ComDocumentId, so a
        /// task shares its document's Id. Always returns true.
        /// </summary>
        private bool BeforeSaveComTaskParticipant(ComTaskParticipant comTaskParticipant, EntityInfo entityInfo)
        {
            // Both values come from the current request, so this hook needs an HttpContext with a
            // user. They are recorded as the actor in every history entry written below.
            string userName = HttpContext.Current.User.Identity.GetUserName();
            string userSid = HttpContext.Current.User.Identity.GetUserId();
            if (entityInfo.EntityState == EntityState.Added)
            {
            }

            if (entityInfo.EntityState == EntityState.Modified)
            {
                // The document is read without tracking and is used only for its Name in reminder
                // texts. The task is tracked, so edits to TaskOwner or TaskSupervisor go out with
                // the next Context.SaveChanges.
                ComDocument comDocument = Context.ComDocuments.AsNoTracking()
                    .First(p => p.Id == comTaskParticipant.ComDocumentId);
                ComTask comTask = Context.ComTasks
                    .First(p => p.Id == comTaskParticipant.ComDocumentId);
                // The attribute definition and the document's attribute row must both exist,
                // because First throws InvalidOperationException when nothing matches, which
                // aborts the hook.
                var comAttributeTaskOwner = Context.ComAttributes.First(p => p.Name == "TASK OWNER");
                var comDocumentAttributeTaskOwner = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttributeTaskOwner.Id);

                ComUser comUserParticipant = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);

                // Acts only when the stored owner differs from this participant, so re-saving the
                // current owner changes nothing. The attribute holds the GetCleanValue form of the
                // user name, which is why both comparisons clean the name first, while
                // ComTask.TaskOwner gets the raw user name.
                if (comTaskParticipant.IsOwner)
                {
                    if (comDocumentAttributeTaskOwner.StringValue != GetCleanValue(comUserParticipant.UserName))
                    {
                        var comAttribute = Context.ComAttributes.First(p => p.Name == "TASK OWNER");
                        var comDocumentAttribute = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute.Id);

                        ComUser comUser = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                        comDocumentAttribute.StringValue = GetCleanValue(comUser.UserName);

                        comTask.TaskOwner = comUser.UserName;

                        // The reminder is reached through the document's notification from the
                        // "System" user, and then through that notification's row for this
                        // participant.
                        ComUser sysUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        ComNotification comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId &&
                            p.ComUserSid == sysUser.Sid);
                        ComReminder comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id &&
                            p.ComUserSid == comTaskParticipant.ComUserSid);

                        if (comReminder != null)
                        {
                            // The extension is cut from the document name, and a name without a
                            // dot is used whole. For example, "Report.docx" becomes
                            // "Report".
                            string newMemoText = comTaskParticipant.IsOwner
                            ? "You are owner of the Task \"" + GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure."
                            : "Task \"" + GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";

                            comReminder.IsDismissed = false;
                            comReminder.MemoText = newMemoText;
                            // This save also flushes the attribute and task edits above, because
                            // they are tracked by the same Context. When no reminder exists, they
                            // stay pending in Context.
                            Context.SaveChanges();
                        }
                    }
                }
                else
                {
                    // Ownership is cleared only when this participant is the one stored as owner,
                    // which is the case where the flag was switched off.
                    if (comDocumentAttributeTaskOwner.StringValue == GetCleanValue(comUserParticipant.UserName))
                    {
                        var comAttribute = Context.ComAttributes.First(p => p.Name == "TASK OWNER");
                        var comDocumentAttribute = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute.Id);

                        ComUser comUser = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                        // The old value is captured before clearing, so the history entry below
                        // can name who lost ownership.
                        string previousOwner = comDocumentAttribute.StringValue;
                        comDocumentAttribute.StringValue = null;

                        comTask.TaskOwner = null;

                        ComUser sysUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        ComNotification comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId &&
                            p.ComUserSid == sysUser.Sid);
                        ComReminder comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id &&
                            p.ComUserSid == comTaskParticipant.ComUserSid);

                        if (comReminder != null)
                        {
                            // IsOwner is false in this branch, so the memo always gets the "awaits
                            // your closure" text.
                            string newMemoText = comTaskParticipant.IsOwner
                            ? "You are owner of the Task \"" + GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure."
                            : "Task \"" + GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";

                            comReminder.IsDismissed = false;
                            comReminder.MemoText = newMemoText;
                            Context.SaveChanges();
                        }

                        // The attribute was set to null just above, so this entry carries a null
                        // user value.
                        if (comTaskParticipant.IsSupervisor)
                        {
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.OwnershipRevoked, userSid, userName,
                            comTaskParticipant.ComDocumentId, comDocumentAttribute.StringValue, null);
                        }

                        // Since the attribute is now null, this holds whenever a non-empty owner
                        // name was stored, and that name is logged as OwnershipRevoked.
                        if (!String.IsNullOrEmpty(previousOwner) && previousOwner != comDocumentAttribute.StringValue)
                        {
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.OwnershipRevoked, userSid, userName,
                            comTaskParticipant.ComDocumentId, previousOwner, null);
                        }
                    }
                }

                // The supervisor checks run after the owner checks for every modified participant,
                // so one save can change both roles.
                var comAttribute2 = Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                var comDocumentAttribute2 = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute2.Id);
                ComUser comUser2 = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                if (comTaskParticipant.IsSupervisor)
                {
                    // As with ownership, the stored supervisor is only replaced when it differs
                    // from this participant. Taking the role through this path also resets
                    // IsSelfMadeSupervisor on the entity being saved.
                    if (comDocumentAttribute2.StringValue != GetCleanValue(comUser2.UserName))
                    {
                        comTaskParticipant.IsSelfMadeSupervisor = false;

                        var comAttribute = Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                        var comDocumentAttribute = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute.Id);

                        ComUser comUser = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                        string previousSupervisor = comDocumentAttribute.StringValue;
                        comDocumentAttribute.StringValue = GetCleanValue(comUser.UserName);

                        comTask.TaskSupervisor = comUser.UserName;

                        ComUser sysUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        ComNotification comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId &&
                            p.ComUserSid == sysUser.Sid);
                        ComReminder comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id &&
                            p.ComUserSid == comTaskParticipant.ComUserSid);

                        if (comReminder != null)
                        {
                            // IsSupervisor is true here, so the memo is always the "You are
                            // supervisor" text.
                            string newMemoText = comTaskParticipant.IsSupervisor
                            ? "You are supervisor of the Task \"" + GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure."
                            : "Task \"" + GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";

                            comReminder.IsDismissed = false;
                            comReminder.MemoText = newMemoText;
                            Context.SaveChanges();
                        }

                        // A SupervisorshipRevoked entry is logged with the new supervisor's
                        // cleaned name. A second entry follows for the replaced supervisor when a
                        // different, non-empty name was stored.
                        AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorshipRevoked, userSid, userName,
                            comTaskParticipant.ComDocumentId, comDocumentAttribute.StringValue, null);

                        if (!String.IsNullOrEmpty(previousSupervisor) && previousSupervisor != comDocumentAttribute.StringValue)
                        {
                            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorshipRevoked, userSid, userName,
                            comTaskParticipant.ComDocumentId, previousSupervisor, null);
                        }
                    }
                }
                else
                {
                    // Supervision is cleared only if this participant is the stored supervisor.
                    // Unlike the owner case, no history entry is written here.
                    if (comDocumentAttribute2.StringValue == GetCleanValue(comUser2.UserName))
                    {
                        var comAttribute = Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                        var comDocumentAttribute = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute.Id);

                        ComUser comUser = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                        comDocumentAttribute.StringValue = null;

                        comTask.TaskSupervisor = null;
                        comTaskParticipant.IsSelfMadeSupervisor = false;

                        ComUser sysUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        ComNotification comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == comTaskParticipant.ComDocumentId &&
                            p.ComUserSid == sysUser.Sid);
                        ComReminder comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id &&
                            p.ComUserSid == comTaskParticipant.ComUserSid);

                        if (comReminder != null)
                        {
                            // IsSupervisor is false in this branch, so the memo always gets the
                            // "awaits your closure" text.
                            string newMemoText = comTaskParticipant.IsSupervisor
                            ? "You are supervisor of the Task \"" + GetNameWithoutExtension(comDocument.Name) + "\". Ensure its closure."
                            : "Task \"" + GetNameWithoutExtension(comDocument.Name) + "\" awaits your closure.";

                            comReminder.IsDismissed = false;
                            comReminder.MemoText = newMemoText;
                            Context.SaveChanges();
                        }
                    }
                }


            }
            // On delete, the System notification for the document must exist, since First is used
            // here where the Modified path uses FirstOrDefault.
            if (entityInfo.EntityState == EntityState.Deleted)
            {
                ComUser sysUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                ComNotification comNotification = Context.ComNotifications.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId &&
                    p.ComUserSid == sysUser.Sid);

                ComTask comTask = Context.ComTasks.First(p => p.Id == comTaskParticipant.ComDocumentId);

                var comAttribute = Context.ComAttributes.First(p => p.Name == "TASK OWNER");
                var comDocumentAttribute = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute.Id);
                ComUser comUser = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                // Owner and supervisor are cleared only when they name the deleted participant, so
                // other participants keep their roles.
                if (GetCleanValue(comUser.UserName) == comDocumentAttribute.StringValue)
                {
                    comDocumentAttribute.StringValue = null;
                    comTask.TaskOwner = null;
                }

                comAttribute = Context.ComAttributes.First(p => p.Name == "TASK SUPERVISOR");
                comDocumentAttribute = Context.ComDocumentAttributes.First(p => p.ComDocumentId == comTaskParticipant.ComDocumentId && p.ComAttributeId == comAttribute.Id);
                comUser = Context.ComUsers.First(p => p.Sid == comTaskParticipant.ComUserSid);
                if (GetCleanValue(comUser.UserName) == comDocumentAttribute.StringValue)
                {
                    comDocumentAttribute.StringValue = null;
                    comTask.TaskSupervisor = null;
                }

                ComReminder comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id &&
                    p.ComUserSid == comTaskParticipant.ComUserSid);
                if (comReminder != null)
                {
                    // The reminder and the notification membership are removed with separate
                    // saves. The first save that runs also flushes the cleared attribute and task
                    // fields.
                    base.Context.ComReminders.Remove(comReminder);
                    Context.SaveChanges();
                }

                ComNotificationParticipant comNotificationParticipant = Context.ComNotificationParticipants.FirstOrDefault(q => q.ComUserSid == comTaskParticipant
                    .ComUserSid && q.ComNotificationId == comNotification.Id);
                if (comNotificationParticipant != null)
                {
                    Context.ComNotificationParticipants.Remove(comNotificationParticipant);
                    Context.SaveChanges();
                }

                ComUser comUserP = Context.ComUsers.First(q => q.Sid == comTaskParticipant.ComUserSid);
                // The history entry records the raw user name of the removed participant, not the
                // cleaned form.
                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ParticipantDeletion, userSid, userName,
                    comTaskParticipant.ComDocumentId, comUserP.UserName, null);
            }

            // The result is true for every entity state.
            return true;
        }
        /// <summary>
        /// Every template folder save is accepted unchanged, because both state branches are empty.
        /// </summary>
        private bool BeforeSaveComTemplateFolder(ComTemplateFolder comTemplateFolder, EntityInfo entityInfo)
        {
            if (entityInfo.EntityState == EntityState.Deleted)
            {                
            }
            if (entityInfo.EntityState == EntityState.Added)
            {                
            }

            return true;
        }
        /// <summary>
        /// The favourite's ComUserSid is overwritten with the userSid argument on both add and
        /// delete, so the row is tied to that user whatever the client sent.
        /// </summary>
        private bool BeforeSaveFavourite(ComFavourite comFavourite, EntityInfo entityInfo, string userSid)
        {
            var userName = HttpContext.Current.User.Identity.GetUserName();
            if (entityInfo.EntityState == EntityState.Added)
            {
                comFavourite.ComUserSid = userSid;
                var comFolder = Context.ComFolders.AsNoTracking()
                    .FirstOrDefault(p => p.Id == comFavourite.ComFolderId);
                // A missing folder aborts the save with an exception whose message is the enum
                // member's name.
                if (comFolder == null) throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

                // The folder path is stored as NamePath and IdPath joined by '?'. For example, a
                // NamePath "N" and an IdPath "I" give "N?I". The parent folder id is passed
                // alongside.
                AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedFavourite, userSid, userName,
                        null, null, null,
                        null, null,
                        null, comFolder.Id, comFolder.Name,
                        null,
                        null, ObjectTypesEnum.None, null,
                        comFolder.NamePath + '?' + comFolder.IdPath, comFolder.ParentFolderId);
            }

            if (entityInfo.EntityState == EntityState.Deleted)
            {
                comFavourite.ComUserSid = userSid;
                var comFolder = Context.ComFolders.AsNoTracking()
                .FirstOrDefault(p => p.Id == comFavourite.ComFolderId);
                if (comFolder == null) throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

                // Deletion writes the same audit shape as creation, differing only in the activity
                // type.
                AddAuditEntry(Context.Database, ComActivityTypesEnum.RemovedFavourite, userSid, userName,
                        null, null, null,
                        null, null,
                        null, comFolder.Id, comFolder.Name,
                        null,
                        null, ObjectTypesEnum.None, null,
                        comFolder.NamePath + '?' + comFolder.IdPath, comFolder.ParentFolderId);
            }

            return true;
        }
        /// <summary>
        /// Only the Added state does anything. It closes all live archives, then names and creates
        /// a fresh archive database for the new record. Always returns true.
        /// </summary>
        private bool BeforeSaveArchiveDatabase(ComArchiveDatabase comArchiveDatabase, EntityInfo entityInfo, string userSid)
        {
            string userName = HttpContext.Current.User.Identity.GetUserName();
            if (entityInfo.EntityState == EntityState.Added)
            {
                // Setting 1 of the company database supplies the value copied into the new
                // archive's CompanyIdentifier setting. First throws if that row is absent.
                AppModel.Company.ComSystemSetting comSystemSetting = Context.ComSystemSettings.First(p => p.Id == 1);
                // ToList loads the live archives before the loop opens other contexts, so the
                // company query is finished before each archive connection is made.
                List<ComArchiveDatabase> comArchiveDatabases = Context.ComArchiveDatabases
                    .Where(p => p.RecordState == (Int64)CompanyRecordStatesEnum.Live).ToList();
                foreach (ComArchiveDatabase comArchiveDatabase1 in comArchiveDatabases)
                {
                    //Seemingly suppress transaction is important to ensure that we create a new connection at every
                    //database change.
                    using (new TransactionScope(TransactionScopeOption.Suppress)) //both cannot be comitted unless we use additional code of Transaction completed or rollbed deletion/cr.
                    {
                        // These two fields are set on entities tracked by Context, so they are
                        // persisted with Context, not by archiveDbContext.SaveChanges below.
                        comArchiveDatabase1.RecordState = (int)CompanyRecordStatesEnum.Readonly;
                        comArchiveDatabase1.ClosingDateTime = DateTimeOffset.UtcNow;
                        using (ArchiveDbContext archiveDbContext = new ArchiveDbContext())
                        {
                            // The archive context is pointed at that archive's database through
                            // the "CompanyConnectionString" entry. Its ClosingDateTime setting is
                            // then stamped with UTC time in the "s" sortable format,
                            // yyyy-MM-ddTHH:mm:ss with no offset.
                            ConnectionTools.ChangeDatabase(archiveDbContext, comArchiveDatabase1.Database, "", "", "", false, "CompanyConnectionString");
                            AppModel.Archive.ComSystemSetting comSystemSetting1 = archiveDbContext.ComSystemSettings
                                .First(p => p.Id == (int) ArchiveSystemSettingsEnum.ClosingDateTime);
                            comSystemSetting1.VariableValue = DateTimeOffset.UtcNow.ToString("s", CultureInfo.InvariantCulture);
                            archiveDbContext.SaveChanges();
                        }
                    }
                }

                string currentDatabaseName = Context.Database.Connection.Database;
                // The name is the current database name plus "_" and fourteen digits: the local
                // date as yyyyMMdd, then the local time as HHmmss. Two archives created in the
                // same second would therefore get the same name. The local clock is used here,
                // while CreationDateTime below is UTC.
                string newDatabaseName = currentDatabaseName + "_" + DateTime.Now.ToString("yyyyMMdd") + DateTime.Now.ToString("HHmmss");
                comArchiveDatabase.Database = newDatabaseName; //trick to check for uniqueness
                comArchiveDatabase.Database = currentDatabaseName + "_" + DateTime.Now.ToString("yyyyMMdd") + DateTime.Now.ToString("HHmmss");
                comArchiveDatabase.CreationDateTime = DateTimeOffset.UtcNow;

                // Despite its name, this variable holds the new database name. That name is given
                // to CreateDatabase with the "ArchiveConnectionString" entry.
                string connectionString = comArchiveDatabase.Database;
                using (new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (ArchiveDbContext archiveDbContext = new ArchiveDbContext())
                    {
                        // The freshly created database must already contain a CompanyIdentifier
                        // settings row, because First throws otherwise. The save commits outside
                        // any ambient transaction.
                        ConnectionTools.CreateDatabase(archiveDbContext, connectionString, "", "", "", false, "ArchiveConnectionString");
                        AppModel.Archive.ComSystemSetting comSystemSetting1 = archiveDbContext.ComSystemSettings
                            .First(p => p.Id == (int) ArchiveSystemSettingsEnum.CompanyIdentifier);
                        comSystemSetting1.VariableValue = comSystemSetting.VariableValue;
                        archiveDbContext.SaveChanges();
                    }
                }
            }


            // Modified and Deleted archive records pass through with no extra work.
            return true;
        }
    }
}
