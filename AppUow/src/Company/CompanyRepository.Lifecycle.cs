/*
 * Moves folders and documents between the live, deleted and archived states. Each state change
 * removes ids from one state table, bulk-inserts them into another, sets ObjectState on the main
 * rows and rewrites the STATUS, BY and DATE attributes. The batch Delete and Update calls from
 * Z.EntityFramework.Plus run as SQL straight away, and SaveChanges at the end commits the rest.
 * DeleteFolder records deletion points, and RestoreFolderTo reads them to find what to bring back.
 * ArchiveDocuments copies version contents into the open archive database before clearing them
 * from the company database. ArchiveFolder and StartArchiving both go through it.
 */
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Web;
using AppModel;
using AppModel.Company;
using AppUow.Archive;
using AppUow.Helpers;
using Z.EntityFramework.Plus;

namespace AppUow.Company
{
    /// <summary>
    /// The folder and document life cycle: delete, restore, archive and purge. A folder's state is
    /// its row in ComFoldersLive, ComFoldersArchived or ComFoldersDeleted together with its
    /// ObjectState; the same holds for documents. Each step also keeps the STATUS, BY and DATE
    /// attributes and the audit log in step, as DeleteDocument and RestoreDocumentTo do.
    /// </summary>
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Exposes the context's Database so callers can hand it to AddAuditEntry and
        /// GetDescription, as the methods below do.
        /// </summary>
        public System.Data.Entity.Database Database
        {
            get { return Context.Database; }
        }

        /// <summary>
        /// Delegates to ComFolderQueryHelper, passing this repository so the helper can reach the
        /// context.
        /// </summary>
        public IQueryable<ComFolder> ListOfAccessibleFolders(long startFolderId, string userSid, ObjectStatesEnum objectState, bool includeStartFolder = true)
        {
            return ComFolderQueryHelper.ListOfAccessibleFolders(startFolderId, this, userSid, objectState, includeStartFolder);
        }

        /// <summary>
        /// Deletes the folder with its live subfolders and their live documents. Deletion points
        /// record where each stood, so RestoreFolder can bring them back together.
        /// </summary>
        public void DeleteFolder(ComFolder comFolder)
        {
            // Needs a running web request, because HttpContext.Current is null outside one. For
            // that reason StartArchiving passes its user to ArchiveDocuments instead.
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();

            // Only the top folder's rights are checked. Subfolders are deleted with it whatever
            // their own rights are.
            var rights = ComFolderQueryHelper.GetAllowedOperations(Context, comFolder.Id, userSid);
            if (!rights.Contains((long)FolderOperationsEnum.ContentDeletion))
                throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());

            // The IdPath prefix picks the folder itself and every folder below it. Paths end in a
            // backslash (see 562), so a prefix of 1\5\ does not catch 1\55\. The join with
            // ComFoldersLive leaves out subfolders that are already deleted or archived.
            var folders = Context.ComFolders.AsNoTracking().Where(p => p.IdPath.StartsWith(comFolder.IdPath))
                .Join(Context.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x).ToList();
            var folderIds = folders.Select(p => p.Id).ToList();
            // Only live documents of the selected folders are taken. Archived or already deleted
            // documents stay as they are.
            var documents = Context.ComDocuments.AsNoTracking().Where(p => folderIds.Contains(p.ComFolderId))
                .Join(Context.ComDocumentsLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x).ToList();
            var documentIds = documents.Select(p => p.Id).ToList();
            var now = DateTimeOffset.UtcNow;

            // The folder moves from the live table to the deleted table and its ObjectState
            // changes too, so the three stay consistent. Skipping any one of them would leave a
            // folder that counts as live in one place and deleted in another.
            Context.ComFoldersLive.Where(p => folderIds.Contains(p.Id)).Delete();
            Context.BulkInsert(folderIds.Select(id => new ComFolderDeleted { Id = id }));
            Context.ComFolders.Where(p => folderIds.Contains(p.Id)).Update(x => new ComFolder { ObjectState = (int)ObjectStatesEnum.Deleted });
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER STATUS", ObjectStatesEnum.Deleted.ToString().ToUpper(), null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER DELETED BY", GetCleanValue(userName), null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER DELETION DATE", null, now);
            // The restore attributes are cleared so that values from an earlier restore don't
            // remain on a folder that is deleted again.
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER RESTORED BY", null, null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER RESTORATION DATE", null, null);

            Context.ComDocumentsLive.Where(p => documentIds.Contains(p.Id)).Delete();
            Context.BulkInsert(documentIds.Select(id => new ComDocumentDeleted { Id = id }));
            Context.ComDocuments.Where(p => documentIds.Contains(p.Id)).Update(x => new ComDocument { ObjectState = (int)ObjectStatesEnum.Deleted });
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT STATUS", ObjectStatesEnum.Deleted.ToString().ToUpper(), null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT DELETED BY", GetCleanValue(userName), null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT DELETION DATE", null, now);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT RESTORED BY", null, null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT RESTORATION DATE", null, null);

            // Open reminders on any affected folder or document are dismissed. Reminders that are
            // already dismissed are left alone.
            Context.ComReminders.Where(p => p.IsDismissed == false
                    && ((p.ComFolderId.HasValue && folderIds.Contains(p.ComFolderId.Value))
                        || (p.ComDocumentId.HasValue && documentIds.Contains(p.ComDocumentId.Value))))
                .Update(x => new ComReminder { IsDismissed = true });

            // Gets the full lists captured before the state change, so each deletion point can
            // record where its folder or document stood.
            CreateComFolderDeletionPoint(comFolder, folders, documents);

            // The value holds NamePath and IdPath joined by '?'. The parent id goes in the second
            // folder slot.
            AddAuditEntry(Context.Database, ComActivityTypesEnum.DeletedFolder, userSid, userName,
                auditObjectFolderId: comFolder.Id, auditObjectFolderName: comFolder.Name, objecttype: ObjectTypesEnum.Folder,
                value: comFolder.NamePath + '?' + comFolder.IdPath, auditObjectFolderId2: comFolder.ParentFolderId);

            // Commits the tracked changes. The batch deletes, updates and inserts above have
            // already been sent.
            Context.SaveChanges();
        }

        /// <summary>
        /// Restores a deleted folder under the parent it was deleted from.
        /// </summary>
        public void RestoreFolder(ComFolder comFolder)
        {
            // The former parent must still exist and be live. A deleted or archived parent makes
            // the restore fail.
            var parentFolder = Context.ComFoldersLive.AsNoTracking()
                .Join(Context.ComFolders.AsNoTracking().Where(p => p.Id == comFolder.ParentFolderId), x => x.Id, y => y.Id, (x, y) => y)
                .FirstOrDefault();
            if (parentFolder == null)
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedDestinationFolderDoesNotExist.ToString());

            RestoreFolderTo(comFolder, parentFolder);
        }

        /// <summary>
        /// Restores a deleted folder, with the folders and documents deleted together with it,
        /// under newParentComFolder, moving it there when that is not its former parent.
        /// </summary>
        public void RestoreFolderTo(ComFolder comFolder, ComFolder newParentComFolder)
        {
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();

            // Only a folder that is still in the deleted table can be restored. This also catches
            // a second restore of the same folder.
            if (!Context.ComFoldersDeleted.Any(p => p.Id == comFolder.Id))
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedFolderDoesNotExistInDeletedList.ToString());

            // Checks for a name clash under the target parent. Live and archived siblings both
            // count, deleted siblings and the folder itself do not.
            bool nameTaken = Context.ComFolders.Any(p => p.ParentFolderId == newParentComFolder.Id && p.Name == comFolder.Name
                                                         && p.Id != comFolder.Id && p.ObjectState != (int)ObjectStatesEnum.Deleted);
            if (nameTaken)
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedNameOfFolderOrItsParentAlreadyExistsInLiveOrArchive.ToString());

            // DeleteFolder gave the folder and each subfolder deleted with it a deletion point
            // naming the folder as their parent.
            var folderIds = Context.ComFolderDeletionPoints.AsNoTracking()
                .Where(p => p.ComFolderId == comFolder.Id || p.ParentFolderId == comFolder.Id)
                .Join(Context.ComFoldersDeleted.AsNoTracking(), x => x.ComFolderId, y => y.Id, (x, y) => x.ComFolderId)
                .ToList();
            // Adds the folder itself when no deletion point lists it. The check at 510 has already
            // shown that it is deleted.
            if (!folderIds.Contains(comFolder.Id)) folderIds.Add(comFolder.Id);
            // Documents come back only through deletion points in the restored folders. The join
            // drops any that are no longer deleted.
            var documentIds = Context.ComDocumentDeletionPoints.AsNoTracking()
                .Where(p => p.ComFolderId.HasValue && folderIds.Contains(p.ComFolderId.Value))
                .Join(Context.ComDocumentsDeleted.AsNoTracking(), x => x.ComDocumentId, y => y.Id, (x, y) => x.ComDocumentId)
                .ToList();
            var now = DateTimeOffset.UtcNow;

            // The exact reverse of DeleteFolder's steps: out of the deleted table, into the live
            // table, state set to Live, delete attributes cleared and restore attributes set.
            Context.ComFoldersDeleted.Where(p => folderIds.Contains(p.Id)).Delete();
            Context.BulkInsert(folderIds.Select(id => new ComFolderLive { Id = id }));
            Context.ComFolders.Where(p => folderIds.Contains(p.Id)).Update(x => new ComFolder { ObjectState = (int)ObjectStatesEnum.Live });
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER STATUS", ObjectStatesEnum.Live.ToString().ToUpper(), null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER DELETED BY", null, null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER DELETION DATE", null, null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER RESTORED BY", GetCleanValue(userName), null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER RESTORATION DATE", null, now);

            Context.ComDocumentsDeleted.Where(p => documentIds.Contains(p.Id)).Delete();
            Context.BulkInsert(documentIds.Select(id => new ComDocumentLive { Id = id }));
            Context.ComDocuments.Where(p => documentIds.Contains(p.Id)).Update(x => new ComDocument { ObjectState = (int)ObjectStatesEnum.Live });
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT STATUS", ObjectStatesEnum.Live.ToString().ToUpper(), null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT DELETED BY", null, null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT DELETION DATE", null, null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT RESTORED BY", GetCleanValue(userName), null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT RESTORATION DATE", null, now);

            // The used deletion points are removed so that a later DeleteFolder writes fresh ones.
            Context.ComDocumentDeletionPoints.Where(p => documentIds.Contains(p.ComDocumentId)).Delete();
            Context.ComFolderDeletionPoints.Where(p => folderIds.Contains(p.ComFolderId)).Delete();

            // The old paths are kept before any rewrite, because the audit entry records both the
            // old and the new location.
            var oldIdPath = comFolder.IdPath;
            var oldNamePath = comFolder.NamePath;
            var oldParentId = comFolder.ParentFolderId;
            // oldParentId is nullable, so a folder with no parent always counts as moved.
            bool moved = oldParentId != newParentComFolder.Id;
            if (moved)
            {
                // Same path rewrite as a cut and paste: the old prefix of the folder and of every
                // folder below it is replaced by the new one.
                var oldDepth = comFolder.Depth;
                var newDepth = newParentComFolder.Depth + 1;
                // For example, moving folder 9 from 1\5\9\ (depth 2) under parent 1\3\ (depth 1)
                // gives newDepth 2 and newIdPath 1\3\9\.
                var newIdPath = newParentComFolder.IdPath + comFolder.Id + "\\";
                var newNamePath = newParentComFolder.NamePath + comFolder.Name + "\\";
                // The old prefix lengths let Substring keep only the part of each path below the
                // moved folder.
                int length = oldIdPath.Length;
                int length2 = oldNamePath.Length;

                // Continuing the example at 562, child 1\5\9\12\ at depth 3 becomes 1\3\9\ plus
                // 12\, that is 1\3\9\12\. Its depth becomes 2 + 3 - 2 = 3.
                Context.ComFolders.Where(x => x.IdPath.StartsWith(oldIdPath))
                    .Update(x => new ComFolder()
                    {
                        Depth = newDepth + x.Depth - oldDepth,
                        IdPath = newIdPath + x.IdPath.Substring(length),
                        NamePath = newNamePath + x.NamePath.Substring(length2)
                    });
                var newParentId = newParentComFolder.Id;
                // Only the moved folder gets a new parent id. Its subfolders keep theirs.
                Context.ComFolders.Where(x => x.Id == comFolder.Id).Update(x => new ComFolder() { ParentFolderId = newParentId });

                // Old links are removed only when the folder had a parent. The new parent's links
                // are always added.
                if (oldParentId.HasValue)
                    ComFolderHelper.RemoveLinks(Context, oldParentId.Value, comFolder.Id);
                ComFolderHelper.PopulateLinks(Context, newParentComFolder.Id, comFolder.Id);

                // The in-memory entity gets the new paths so that value1 in the audit entry below
                // shows the new location.
                comFolder.IdPath = newIdPath;
                comFolder.NamePath = newNamePath;
            }

            AddAuditEntry(Context.Database,
                moved ? ComActivityTypesEnum.RestoredFolderToDifferentLocation : ComActivityTypesEnum.RestoredFolderFromDeletedToDefault,
                userSid, userName, auditObjectFolderId: comFolder.Id, auditObjectFolderName: comFolder.Name, objecttype: ObjectTypesEnum.Folder,
                value: oldNamePath + '?' + oldIdPath, auditObjectFolderId2: newParentComFolder.Id,
                value1: comFolder.NamePath + '?' + comFolder.IdPath);

            Context.SaveChanges();
        }

        /// <summary>
        /// Restores a deleted document into the folder it was deleted from. A child document
        /// (parentDocumentId given) comes back only while it still belongs to that parent.
        /// </summary>
        public void RestoreDocument(ComDocument comDocument, long? parentDocumentId = null)
        {
            // A child document that has since moved to another parent is skipped silently, not
            // reported as an error.
            if (parentDocumentId.HasValue && comDocument.ParentDocumentId != parentDocumentId)
                return;

            var comFolder = Context.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComFolderId);
            // The original folder must still exist and be live. Otherwise the restore fails
            // instead of dropping the document into a deleted or archived folder.
            if (comFolder == null || !Context.ComFoldersLive.Any(p => p.Id == comFolder.Id))
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderRestorationFailedDestinationFolderDoesNotExist.ToString());

            RestoreDocumentTo(comDocument, comFolder);
        }

        /// <summary>
        /// Archives the folder with its live subfolders and their live documents.
        /// </summary>
        public void ArchiveFolder(long comFolderId)
        {
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();

            // Only a live folder can be archived. A missing, deleted or archived folder gets the
            // same error.
            var comFolder = Context.ComFolders.AsNoTracking().Where(p => p.Id == comFolderId)
                .Join(Context.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x)
                .FirstOrDefault();
            if (comFolder == null)
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());

            // The folder and its live subtree are selected by IdPath prefix, in the same way as
            // DeleteFolder.
            var folders = Context.ComFolders.AsNoTracking().Where(p => p.IdPath.StartsWith(comFolder.IdPath))
                .Join(Context.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x).ToList();

            // A folder of this system's own may not take imported folders into the archive.
            if (comFolder.ComExternalApplicationCd == null && folders.Any(p => p.ComExternalApplicationCd != null))
                throw new Exception(ExceptionEnums.VeltevikExceptionArchiveFailedUnimportedFolderContainsImportedFolder.ToString());

            var folderIds = folders.Select(p => p.Id).ToList();

            // The query is built here but runs only inside ArchiveDocuments. If there are no live
            // documents, it returns before it looks for an archive database, so a tree with no
            // live documents is archived even without one.
            ArchiveDocuments(
                Context.ComDocumentsLive.AsNoTracking().Join(
                    Context.ComDocuments.AsNoTracking().Where(p => folderIds.Contains(p.ComFolderId)),
                    x => x.Id, y => y.Id, (x, y) => x),
                userSid, userName);

            // The folders are archived after their documents. ArchiveDocuments has already saved
            // by this point.
            Context.ComFoldersLive.Where(p => folderIds.Contains(p.Id)).Delete();
            Context.BulkInsert(folderIds.Select(id => new ComFolderArchived { Id = id }));
            Context.ComFolders.Where(p => folderIds.Contains(p.Id)).Update(x => new ComFolder { ObjectState = (int)ObjectStatesEnum.Archived });
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER STATUS", ObjectStatesEnum.Archived.ToString().ToUpper(), null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER ARCHIVED BY", GetCleanValue(userName), null);
            ComFolderHelper.SetFolderAttribute(Context, folderIds, "FOLDER ARCHIVAL DATE", null, DateTimeOffset.UtcNow);

            AddAuditEntry(Context.Database, ComActivityTypesEnum.ArchivedFolder, userSid, userName,
                auditObjectFolderId: comFolder.Id, auditObjectFolderName: comFolder.Name, objecttype: ObjectTypesEnum.Folder,
                value: comFolder.NamePath + '?' + comFolder.IdPath, auditObjectFolderId2: comFolder.ParentFolderId);

            Context.SaveChanges();
        }

        /// <summary>
        /// Archives the given live documents: their version contents move to the open archive
        /// database (the one whose RecordState is Live), which the DOCUMENT ARCHIVE LOCATION
        /// attribute then names, and the documents become Archived.
        /// </summary>
        public void ArchiveDocuments(IQueryable<ComDocumentLive> comDocuments, string userSid, string userName)
        {
            // Reads the full document rows, which are needed for the folder ids and names in the
            // audit entries.
            var documents = Context.ComDocuments.AsNoTracking()
                .Join(comDocuments, x => x.Id, y => y.Id, (x, y) => x).ToList();
            // Nothing to archive: no archive database is needed and nothing is saved.
            if (documents.Count == 0) return;

            // The first archive database whose RecordState is Live is the target.
            var comArchiveDatabase = Context.ComArchiveDatabases.AsNoTracking()
                .FirstOrDefault(p => p.RecordState == (int)CompanyRecordStatesEnum.Live);
            if (comArchiveDatabase == null)
                throw new Exception(ExceptionEnums.VeltevikExceptionArchiveFailedArchiveDatabaseDoesNotExist.ToString());

            var documentIds = documents.Select(p => p.Id).ToList();
            // The version ids are collected before the copy because the blobs are keyed by version
            // id.
            var versionIds = Context.ComDocumentVersions.AsNoTracking()
                .Where(p => documentIds.Contains(p.ComDocumentId)).Select(p => p.Id).ToList();

            // The archive database is written on its own connection, outside the caller's
            // transaction, as BeforeSaveArchiveDatabase does.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (var archiveDbContext = new ArchiveDbContext())
            {
                // Points the archive context at the open archive's catalog, using the company
                // connection string.
                ConnectionTools.ChangeDatabase(archiveDbContext, comArchiveDatabase.Database, "", "", "", false, "CompanyConnectionString");
                foreach (var versionId in versionIds)
                {
                    // Versions already in the archive are skipped. If a run fails after some
                    // copies, a repeat run does not insert them twice.
                    if (archiveDbContext.ComDocumentVersionBlobs.Any(p => p.Id == versionId)) continue;
                    var blob = Context.ComDocumentVersionBlobs.AsNoTracking().FirstOrDefault(p => p.Id == versionId);
                    // A version with no blob in the company database has nothing to copy.
                    if (blob == null) continue;
                    archiveDbContext.ComDocumentVersionBlobs.Add(new AppModel.Archive.ComDocumentVersionBlob
                    {
                        Id = blob.Id,
                        DocumentContent = blob.DocumentContent,
                        DocumentPreview = blob.DocumentPreview
                    });
                    // Saving after each blob writes every version on its own, so earlier copies
                    // stay in the archive even if a later one fails.
                    archiveDbContext.SaveChanges();
                }
            }
            // Company-side blobs are deleted only after the copy loop finishes. An exception
            // during the copy leaves them in place.
            Context.ComDocumentVersionBlobs.Where(p => versionIds.Contains(p.Id)).Delete();

            Context.ComDocumentsLive.Where(p => documentIds.Contains(p.Id)).Delete();
            Context.BulkInsert(documentIds.Select(id => new ComDocumentArchived { Id = id }));
            Context.ComDocuments.Where(p => documentIds.Contains(p.Id)).Update(x => new ComDocument { ObjectState = (int)ObjectStatesEnum.Archived });
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT STATUS", ObjectStatesEnum.Archived.ToString().ToUpper(), null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT ARCHIVED BY", GetCleanValue(userName), null);
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT ARCHIVAL DATE", null, DateTimeOffset.UtcNow);
            // The location attribute holds the archive database's catalog name.
            ComFolderHelper.SetDocumentAttribute(Context, documentIds, "DOCUMENT ARCHIVE LOCATION", comArchiveDatabase.Database, null);

            // ToList builds every entry before the bulk insert. Each entry's description is built
            // for its own document, and its AuditDateTime is read separately.
            var auditEntries = documents.Select(x => new ComAuditEntry
            {
                ActorSid = userSid,
                AuditDateTime = DateTimeOffset.UtcNow,
                ComActivityTypeId = (long)ComActivityTypesEnum.ArchivedDocument,
                AuditObjectFolderId = x.ComFolderId,
                AuditObjectDocumentId = x.Id,
                AuditObjectArchiveDatabaseId = comArchiveDatabase.Id,
                Description = GetDescription(Context.Database, ComActivityTypesEnum.ArchivedDocument, userSid, userName,
                    auditObjectFolderId: x.ComFolderId, auditObjectDocumentId: x.Id, auditObjectDocumentName: x.Name,
                    auditObjectArchiveDatabaseId: comArchiveDatabase.Id, auditObjectArchiveDatabaseName: comArchiveDatabase.Database)
            }).ToList();
            // One audit row is written for each archived document.
            Context.BulkInsert(auditEntries);

            Context.SaveChanges();
        }

        /// <summary>
        /// The scheduled archiving of this company: every live document older than its class's
        /// LifeSpan (in minutes, as the document class screen stores it, counted from the upload)
        /// is archived in the System user's name.
        /// Classes with no LifeSpan keep their documents live.
        /// </summary>
        public void StartArchiving()
        {
            // First throws if no user is named System. In that case no class is archived.
            var systemUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
            var now = DateTimeOffset.UtcNow;

            // Classes with a LifeSpan of zero or less are never archived automatically.
            var comDocumentClasses = Context.ComDocumentClasses.AsNoTracking().Where(p => p.LifeSpan > 0).ToList();
            foreach (var comDocumentClass in comDocumentClasses)
            {
                var classId = comDocumentClass.Id;
                // With a LifeSpan of 1440, documents uploaded more than 1440 minutes before now
                // are selected.
                var limit = now.AddMinutes(-comDocumentClass.LifeSpan);
                var comDocuments = Context.ComDocumentsLive.AsNoTracking().Join(
                    Context.ComDocuments.AsNoTracking().Where(p => p.ComDocumentClassId == classId && p.UploadedDatetime < limit),
                    x => x.Id, y => y.Id, (x, y) => x);

                // Each class is archived and saved on its own. A failure in a later class leaves
                // the classes already done archived.
                ArchiveDocuments(comDocuments, systemUser.Sid, systemUser.UserName);
            }
        }

        /// <summary>
        /// Purges a deleted folder for good, with the deleted folders below it and their
        /// documents, deepest folders first.
        /// </summary>
        public void purgeFolderInformation(ComFolder comFolder, string userSid, string userName)
        {
            // A folder that is not in the deleted table is ignored without an error.
            if (!Context.ComFoldersDeleted.Any(p => p.Id == comFolder.Id)) return;

            // Sorting by descending depth purges children before their parents.
            var folders = Context.ComFolders.AsNoTracking().Where(p => p.IdPath.StartsWith(comFolder.IdPath))
                .Join(Context.ComFoldersDeleted.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x)
                .OrderByDescending(p => p.Depth).ToList();
            var folderIds = folders.Select(p => p.Id).ToList();

            // All documents in those folders are taken, whatever their state, not only the deleted
            // ones.
            var documents = Context.ComDocuments.AsNoTracking().Where(p => folderIds.Contains(p.ComFolderId)).ToList();
            // The task class ids are read once and checked for every document in the loop.
            var taskClassIds = Context.ComDocumentClasses.AsNoTracking().Where(p => p.ActionOnModification == (int)ActionOnModificationEnum.Task).Select(p => p.Id).ToList();
            foreach (var comDocument in documents)
            {
                // A task's own rows go first, as PurgeDocument does for a task class.
                if (taskClassIds.Contains(comDocument.ComDocumentClassId))
                    purgeTaskInformation(comDocument);
                purgeDocumentInformation(comDocument);
            }

            // The folders are removed only after all of their documents are purged.
            foreach (var folder in folders)
                purgeFolder(folder);

            // Only the folder's name path goes into the audit entry. This method does not call
            // SaveChanges itself.
            AddAuditEntry(Context.Database, ComActivityTypesEnum.PurgedFolder, userSid, userName,
                auditObjectFolderName: comFolder.NamePath, objecttype: ObjectTypesEnum.Folder);
        }
    }
}
