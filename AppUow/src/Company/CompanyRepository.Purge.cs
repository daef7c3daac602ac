/*
 * Exposes the company context's entity sets as queryables and offers three purge methods and one
 * business method that act on folders, documents and tasks. The purge methods permanently remove a
 * folder, a document or a task by issuing a series of BulkDelete calls from
 * Z.EntityFramework.Extensions. Each call turns its query into a set-based delete run against the
 * database without loading entities or going through SaveChanges, so the order of the calls is
 * what keeps dependent rows from outliving the rows they point to. For a task document,
 * purgeTaskInformation also purges the direct child documents through purgeDocumentInformation.
 * ChangeTaskPriority instead reads the current user from the HTTP context, checks folder
 * permissions, edits tracked entities and saves them once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Breeze.ContextProvider;

using Breeze.ContextProvider.EF6;

using AppModel;
using System.Data.Entity;
using System.Transactions;
using System.Security.Principal;
using System.Web;
using Microsoft.AspNet.Identity;
using AppUow.Helpers;
using AppModel.Company;
using Z.EntityFramework.Extensions;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {

            #region DbSet
            /// <summary>
            /// Every property here returns the context's set as an IQueryable, so callers compose
            /// filters that run in the database and nothing is loaded until the query is
            /// enumerated.
            /// </summary>
            public IQueryable<ComArchiveDatabase> ComArchiveDatabases
            {
                get { return Context.ComArchiveDatabases; }
            }
            public IQueryable<ComActivityType> ComActivityTypes
            {
                get { return Context.ComActivityTypes; }
            }
            public IQueryable<ComAuditEntry> ComAuditEntries
            {
                get { return Context.ComAuditEntries; }
            }
            public IQueryable<ComNote> ComNotes
            {
                get { return Context.ComNotes; }
            }
            public IQueryable<ComNotification> ComNotifications
            {
                get { return Context.ComNotifications; }
            }
            public IQueryable<ComTask> ComTasks
            {
                get { return Context.ComTasks; }
            }

            public IQueryable<ComTaskPrivate> ComTasksPrivate
            {
                get { return Context.ComTasksPrivate; }
            }

            public IQueryable<ComTaskPublic> ComTasksPublic
            {
                get { return Context.ComTasksPublic; }
            }

            public IQueryable<ComTaskOpen> ComTasksOpen
            {
                get { return Context.ComTasksOpen; }
            }

            public IQueryable<ComTaskClosed> ComTasksClosed
            {
                get { return Context.ComTasksClosed; }
            }
            public IQueryable<ComSimpleDocument> ComSimpleDocuments
            {
                get { return Context.ComSimpleDocuments; }
            }
            public IQueryable<ComTaskDocument> ComTaksDocuments
            {
                get { return Context.ComTaskDocuments; }
            }
            public IQueryable<ComTaskParticipant> ComTaskParticipants
            {
                get { return Context.ComTaskParticipants; }
            }
            public IQueryable<ComNotificationParticipant> ComNotificationParticipants
            {
                get { return Context.ComNotificationParticipants; }
            }
            public IQueryable<ComIcon> ComIcons
            {
                get { return Context.ComIcons; }
            }
            public IQueryable<ComFolderRole> ComFolderRoles
            {
                get { return Context.ComFolderRoles; }
            }
            public IQueryable<ComFolderRoleOperation> ComFolderRoleOperations
            {
                get { return Context.ComFolderRoleOperations; }
            }
            public IQueryable<ComFolderOperation> ComFolderOperations
            {
                get { return Context.ComFolderOperations; }
            }            
            public IQueryable<ComExternalApplicationFeature> ComExternalApplicationFeatures
            {
                get { return Context.ComExternalApplicationFeatures; }
            }
            public IQueryable<ComSystemSetting> ComSystemSettings
            {
                get { return Context.ComSystemSettings; }
            }

            public IQueryable<ComUserSetting> comUserSettings
            {
                get { return Context.ComUserSettings; }
            }
            public IQueryable<ComFolderPermission> ComFolderPermissions
            {
                get { return Context.ComFolderPermissions; }
            }
            public IQueryable<ComGroup> ComGroups
            {
                get { return Context.ComGroups; }
            }
            public IQueryable<ComDocumentClass> ComDocumentClasses
            {
                get { return Context.ComDocumentClasses; }
            }

            public IQueryable<ComDocumentClassAttribute> ComDocumentClassAttributes
            {
                get { return Context.ComDocumentClassAttributes; }
            }            
            public IQueryable<ComFolderCategoryAttribute> ComFolderCategoryAttributes
            {
                get { return Context.ComFolderCategoryAttributes; }
            }            
            public IQueryable<ComTemplateFolder> ComTemplateFolders
            {
                get { return Context.ComTemplateFolders; }
            }
            public IQueryable<ComFolderAttribute> ComFolderAttributes
            {
                get { return Context.ComFolderAttributes; }
            }
            public IQueryable<ComDocumentAttribute> ComDocumentAttributes
            {
                get { return Context.ComDocumentAttributes; }
            }
            public IQueryable<ComFolderCategory> ComFolderCategories
            {
                get { return Context.ComFolderCategories; }
            }
            public IQueryable<ComDocument> ComDocuments
            {
                get { return Context.ComDocuments; }
            }
            public IQueryable<ComDocumentVersion> ComDocumentVersions
            {
                get { return Context.ComDocumentVersions; }
            }
            public IQueryable<ComAtomicDataType> ComAtomicDataTypes
            {
                get { return Context.ComAtomicDataTypes; }
            }
            public IQueryable<ComAttribute> ComAttributes
            {
                get { return Context.ComAttributes; }
            }
            public IQueryable<ComUserGroup> ComUserGroups
            {
                get { return Context.ComUserGroups; }
            }
            public IQueryable<ComUserRole> ComUserRoles
            {
                get { return Context.ComUserRoles; }
            }
            public IQueryable<ComExternalApplication> ComExternalApplications
            {
                get { return Context.ComExternalApplications; }
            }
            public IQueryable<ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders
            {
                get { return Context.ComExternalApplicationWindowsFolders; }
            }
            public IQueryable<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders
            {
                get { return Context.ComExternalApplicationRootFolders; }
            }
            public IQueryable<ComRole> ComRoles
            {
                get { return Context.ComRoles; }
            }                     
            public IQueryable<ComUserFolderRole> ComUserFolderRoles
            {
                get { return Context.ComUserFolderRoles; }
            }
            public IQueryable<ComGroupFolderRole> ComGroupFolderRoles
            {
                get { return Context.ComGroupFolderRoles; }
            }            
            public IQueryable<ComFolder> ComFolders
            {
                get { return Context.ComFolders; }
            }
            public IQueryable<ComFavourite> ComFavourites
            {
                get { return Context.ComFavourites; }
            }
            public IQueryable<ComFolderLive> ComFoldersLive
            {
                get { return Context.ComFoldersLive; }
            }
            public IQueryable<ComFolderLine> ComFolderLines
            {
                get { return Context.ComFolderLines; }
            }
            public IQueryable<ComDocumentLive> ComDocumentsLive
            {
                get { return Context.ComDocumentsLive; }
            }
            public IQueryable<ComDocumentArchived> ComDocumentsArchived
            {
                get { return Context.ComDocumentsArchived; }
            }
            public IQueryable<ComDocumentDeleted> ComDocumentsDeleted
            {
                get { return Context.ComDocumentsDeleted; }
            }
            public IQueryable<ComFolderArchived> ComFoldersArchived
            {
                get { return Context.ComFoldersArchived; }
            }
            public IQueryable<ComFolderDeleted> ComFoldersDeleted
            {
                get { return Context.ComFoldersDeleted; }
            }
            public IQueryable<ComDocumentExtension> ComDocumentExtensions
            {
                get { return Context.ComDocumentExtensions; }
            }

        #endregion
        #region purge(commits immediately)
        /// <summary>
        /// Removes every row keyed to the folder and then the folder itself; because BulkDelete
        /// skips the change tracker, entities already tracked by Context are not marked deleted and
        /// can still hold stale copies.
        /// </summary>
        public async Task<bool> purgeFolder(AppModel.Company.ComFolder comFolder)
        {
            try
            {
                // Folder lines are cleared in both roles, as child and as parent, so no link row
                // is left pointing at the folder from either side.
                var xComFolderLine = Context.ComFolderLines.Where(q => q.ChildFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFolderLine);

                xComFolderLine = Context.ComFolderLines.Where(q => q.ParentFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFolderLine);

                // Deletion points are cleared both for the folder itself and where it is recorded
                // as the parent; rows whose nullable ParentFolderId is null never match the
                // comparison.
                var xComFolderDeletionPoint = Context.ComFolderDeletionPoints.Where(q => q.ComFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFolderDeletionPoint);

                xComFolderDeletionPoint = Context.ComFolderDeletionPoints.Where(q => q.ParentFolderId.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFolderDeletionPoint);

                var xComExternalApplicationRootFolder = Context.ComExternalApplicationRootFolders.Where(q => q.ComFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComExternalApplicationRootFolder);

                var xComFavourite = Context.ComFavourites.Where(q => q.ComFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFavourite);
                
                // Participants and reminders are found by joining to this folder's notifications,
                // so both deletes must run while those notifications still exist; after the delete
                // on the next lines the join would match nothing.
                var xComNotificationParticipant = Context.ComNotificationParticipants.Join(Context.ComNotifications.Where(q => q.ComFolderId.Value == comFolder.Id), x => x.ComNotificationId, y => y.Id, (x, y) => x);
                Context.BulkDelete(xComNotificationParticipant);

                var xComReminder =Context.ComReminders.Join(Context.ComNotifications.Where(q => q.ComFolderId.Value == comFolder.Id), x => x.ComNotificationId, y => y.Id, (x, y) => x);
                Context.BulkDelete(xComReminder);

                var xComNotification = Context.ComNotifications.Where(q => q.ComFolderId.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComNotification);

                // Reminders keyed straight to the folder are removed here, which covers those not
                // reached through a folder notification above.
                var xComReminder1 = Context.ComReminders.Where(q => q.ComFolderId.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComReminder1);

                var xComNote =Context.ComNotes.Where(q => q.ComFolderId.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComNote);

                var xComFolderAttribute = Context.ComFolderAttributes.Where(q => q.ComFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFolderAttribute);

                // The live row shares the folder's Id; the two Where calls test the same
                // predicate, so they select exactly what one would.
                var xComFolderLive =Context.ComFoldersLive.Where(q=>q.Id==comFolder.Id).Where(x => x.Id == comFolder.Id);
                Context.BulkDelete(xComFolderLive);

                // An audit entry can reference the folder through any of three columns, and each
                // column gets its own delete so none is left behind.
                var xComAuditEntry =Context.ComAuditEntries.Where(q => q.AuditObjectFolderId.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComAuditEntry);

                xComAuditEntry = Context.ComAuditEntries.Where(q => q.AuditObjectFolderId2.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComAuditEntry);

                xComAuditEntry = Context.ComAuditEntries.Where(q => q.AuditObjectFolderId3.Value == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComAuditEntry);

                // The deleted-state row shares the folder's Id.
                var xComFolderDeleted = Context.ComFoldersDeleted.Where(q => q.Id == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComFolderDeleted);

                var xComUserFolderRole = Context.ComUserFolderRoles.Where(q => q.ComFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComUserFolderRole);

                var xComGroupFolderRole = Context.ComGroupFolderRoles.Where(q => q.ComFolderId == comFolder.Id).Select(x => x);
                Context.BulkDelete(xComGroupFolderRole);

                // The folder row goes last, once every row keyed to it above has been removed.
                var xComFolder = Context.ComFolders.Where(q => q.Id == comFolder.Id).Select(x => x);

                Context.BulkDelete(xComFolder);

                // True only means no step threw; for an Id with no rows each delete simply matches
                // zero rows and the method still returns true.
                return true;
             }
            catch (Exception ex)
            {
                // The exception is discarded, and deletes that already ran before the failing step
                // are not undone by this method.
                return false;
            }
        }
        /// <summary>
        /// Permanently removes the document and every row keyed to it, dependent rows before the
        /// rows they point to and the document row last, as purgeFolder does. Returns false on any
        /// exception.
        /// </summary>
        public async Task<bool> purgeDocumentInformation(ComDocument comDocument)
        {
            try
            {
                // Each blob row shares its version's Id, hence the join on Id; it must run before
                // the versions are deleted or the join would find nothing.
                var xComDocumentVersionBlob = Context.ComDocumentVersionBlobs.Join(Context.ComDocumentVersions.Where(q => q.ComDocumentId == comDocument.Id), x => x.Id, y => y.Id, (x, y) => x);
                Context.BulkDelete(xComDocumentVersionBlob);

                var xComDocumentVersion = Context.ComDocumentVersions.Where(q => q.ComDocumentId == comDocument.Id).Select(x => x);
                Context.BulkDelete(xComDocumentVersion);

                var xComDocumentAttribute = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == comDocument.Id).Select(x => x);
                Context.BulkDelete(xComDocumentAttribute);

                var xComDocumentDeletionPoint = Context.ComDocumentDeletionPoints.Where(q => q.ComDocumentId == comDocument.Id).Select(x => x);
                Context.BulkDelete(xComDocumentDeletionPoint);

                // Participants and reminders are reached through this document's notifications, so
                // both deletes run before the notifications are removed below.
                var xComNotificationParticipant = Context.ComNotificationParticipants.Join(Context.ComNotifications.Where(q => q.ComDocumentId.Value == comDocument.Id), x => x.ComNotificationId, y => y.Id, (x, y) => x);
                Context.BulkDelete(xComNotificationParticipant);

                var xComReminder = Context.ComReminders.Join(Context.ComNotifications.Where(q => q.ComDocumentId.Value == comDocument.Id), x => x.ComNotificationId, y => y.Id, (x, y) => x);
                Context.BulkDelete(xComReminder);

                // Reminders tied directly to the document are a second set, removed separately
                // from those found through notifications.
                xComReminder = Context.ComReminders.Where(q => q.ComDocumentId.Value == comDocument.Id).Select(x => x);
                Context.BulkDelete(xComReminder);

                var xComNotification = Context.ComNotifications.Where(q => q.ComDocumentId.Value == comDocument.Id).Select(x => x);
                Context.BulkDelete(xComNotification);

                var xComNote = Context.ComNotes.Where(q => q.ComDocumentId.Value == comDocument.Id).Select(x => x);
                Context.BulkDelete(xComNote);

                // The state and kind rows share the document's Id.
                Context.BulkDelete(Context.ComDocumentsLive.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComDocumentsArchived.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComDocumentsDeleted.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComSimpleDocuments.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComTaskDocuments.Where(q => q.Id == comDocument.Id));

                // The document row is removed last, after every row keyed to it.
                var xComDocument = Context.ComDocuments.Where(q => q.Id == comDocument.Id).Select(x => x);

                Context.BulkDelete(xComDocument);

                // As in purgeFolder, calling this for a document with no rows returns true.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Permanently removes the task's own rows keyed to the document, dependent rows first: its task notes with
        /// their memos and document links, its child documents (through purgeDocumentInformation), history,
        /// participants and the task with its state and kind rows. The document's own rows and the document row
        /// itself are left to purgeDocumentInformation, which the caller runs next. Returns false on any exception.
        /// </summary>
        public async Task<bool> purgeTaskInformation(ComDocument comDocument)
        {
            try
            {
                // xComTaskNote stays an unexecuted query that the two joins reuse, so the memo and
                // document-link rows have to be deleted while the notes still exist, and the notes
                // themselves only after.
                var xComTaskNote = Context.ComTaskNotes.Where(q => q.ComDocumentId.Value == comDocument.Id);
                Context.BulkDelete(Context.ComTaskNoteDocuments.Join(xComTaskNote, x => x.ComTaskNoteId, y => y.Id, (x, y) => x));
                Context.BulkDelete(Context.ComTaskNoteMemos.Join(xComTaskNote, x => x.ComTaskNoteId, y => y.Id, (x, y) => x));
                Context.BulkDelete(xComTaskNote);

                // The children are read untracked and materialised with ToList before the loop, so
                // the read has finished before the child purges issue their own deletes. Only
                // direct children are purged, since purgeDocumentInformation does not look for
                // children of its own. Each child's true/false result is ignored, so a failed
                // child purge does not stop the task purge.
                foreach (var childDocument in Context.ComDocuments.AsNoTracking().Where(q => q.ParentDocumentId == comDocument.Id).ToList())
                    await purgeDocumentInformation(childDocument);

                // History rows key the task through ComTaskId, which holds the document's Id.
                Context.BulkDelete(Context.ComTaskHistoryEntries.Where(q => q.ComTaskId == comDocument.Id));
                Context.BulkDelete(Context.ComTaskParticipants.Where(q => q.ComDocumentId == comDocument.Id));

                // The state and kind rows share the task's Id.
                Context.BulkDelete(Context.ComTasksOpen.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComTasksClosed.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComTasksPublic.Where(q => q.Id == comDocument.Id));
                Context.BulkDelete(Context.ComTasksPrivate.Where(q => q.Id == comDocument.Id));
                // The base task row is deleted after its state and kind rows, which share its Id.
                Context.BulkDelete(Context.ComTasks.Where(q => q.Id == comDocument.Id));

                return true;
            }
            catch (Exception ex)
            {
                // Deletes completed before the exception, including child purges, stay in effect.
                return false;
            }
        }



        #endregion

        #region Business


        /// <summary>
        /// Does nothing, and saves nothing, when the document is missing, when the user lacks the
        /// content creation and modification operation on its folder, or when the task is not open;
        /// it relies on HttpContext.Current holding the signed-in user.
        /// </summary>
        public void ChangeTaskPriority(ComDocument updateComDocument,int taskPriority)
        {
            string userID = HttpContext.Current.User.Identity.GetUserId();
            string userName = HttpContext.Current.User.Identity.GetUserName();


            // Read untracked and used only to find the folder, so the permission check uses the
            // stored folder and not whatever ComFolderId the incoming object carries.
            var storedComDocument = Context.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == updateComDocument.Id);

            if (storedComDocument == null)
                return;

            // Allowed operations are resolved for this user on the document's folder; the
            // comparison below casts the enum to long to match the list's element type.
            List<long> allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, storedComDocument.ComFolderId, userID);

            if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
            {
                return;
            }

            // Loaded tracked so the IsHighPriority change below is written by SaveChanges; only a
            // task whose status is Open qualifies.
            var comTask = Context.ComTasks.FirstOrDefault(p => p.Id == updateComDocument.Id && p.TaskStatus == (int)TaskStatusEnum.Open);

            if (comTask == null)
                return;

            // First throws InvalidOperationException when no attribute is named "TASK PRIORITY",
            // and the same holds for the document attribute on the next statement, so unlike the
            // early returns above these cases end in an exception.
            ComAttribute taskPriorityAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK PRIORITY");

            // Tracked, so the new text is saved. The stored text is the enum member's name: a
            // value matching TaskPrioritiesEnum.High is stored as "High", while a number with no
            // matching member, such as 7, is stored as "7".
            ComDocumentAttribute oComDocumentAttribute= Context.ComDocumentAttributes.First(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId== taskPriorityAttribute.Id);
            oComDocumentAttribute.StringValue = Convert.ToString((TaskPrioritiesEnum)taskPriority);

            // The flag is true only for the High priority and false for every other value, which
            // keeps it in step with the attribute text.
            comTask.IsHighPriority = taskPriority == (int)TaskPrioritiesEnum.High;

            // The history entry records the priority text just written to the attribute.
            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskPriorityChanged, userID, userName, comTask.Id, oComDocumentAttribute.StringValue, null);


            // One SaveChanges writes the attribute text and the task flag together, along with any
            // other pending changes tracked by Context.
            Context.SaveChanges();
            return;

        }

        #endregion
    }
}
