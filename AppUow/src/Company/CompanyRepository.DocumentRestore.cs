/*
 * Restores a soft-deleted document into a live folder and checks client edits to documents before
 * they are saved. RestoreDocumentTo rejects a name clash in the target folder. It then joins the
 * document to its deleted-record row and adds a live-record row. It rewrites the status, deletion
 * and restoration attributes, writes audit entries and moves the document, then drops its deletion
 * point and deleted-record row. CreateComFolderDeletionPoint writes deletion-point rows for a
 * folder, its child folders and its documents. BeforeSaveComDocument checks folder permissions on
 * insert, and on update it blocks state changes and checks moves, class changes and renames,
 * writing audit or task-history entries.
 */
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Security.Principal;
using System.Transactions;
using System.Web;
using AppModel;
using AppUow.Company;
using AppUow.Helpers;
using AppModel.Company;
using Z.BulkOperations;
using Z.EntityFramework.Plus;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        public void RestoreDocumentTo(ComDocument comDocument, ComFolder comFolderParent)
        {
            // The restored-by attribute is filled from this "System" account's name, while the
            // audit entries below use the calling user's id and name.
            var currentUser = Context.ComUsers.AsNoTracking().FirstOrDefault(p => p.UserName == "System");
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();
            // Each attribute definition is fetched with First, so a missing definition throws
            // before any row is written.
            var documentDeletedBy =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT DELETED BY");
            var documentDeletionDateTime =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT DELETION DATE");
            var documentRestoredBy =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT RESTORED BY");
            var documentRestorationDateTime =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT RESTORATION DATE");
            var documentStatus =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT STATUS");

            // The restore fails if a live document with the same name already sits in the target
            // folder; deleted or other-state documents with that name do not block it.
            bool documentAlreadyExists = Context.ComDocuments.Any(p => p.ComFolderId == comFolderParent.Id && p.Name == comDocument.Name && p.ObjectState == (int)ObjectStatesEnum.Live);

            if (documentAlreadyExists == true)
            {
                throw new System.Exception(ExceptionEnums.VeltevikExceptionDocumentRestorationFailedNameOfDocumentAlreadyExistsInLive.ToString());
            }



            // The inner join keeps the document only if it has a deleted-record row. Without one,
            // the live insert, attribute updates, audit entries and move below all affect nothing.
            // The query stays unexecuted so later batch statements can reuse it as a server-side
            // filter.
            var docQuery = Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocument.Id)
                .Join(Context.ComDocumentsDeleted.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => new { DeletedComDocument = y, ComDocument = x, ComFolder = x.ComFolder });

            // Materialised once so the live-record rows and the audit entries come from the same
            // snapshot, including the folder the document was in before the move.
            var docList = docQuery.ToList();


            var liveDocList =
                docList.Select(x => new ComDocumentLive() { Id = x.ComDocument.Id });

            // BulkInsert and the batch Update/Delete calls below run directly against the database
            // rather than waiting for SaveChanges.
            Context.BulkInsert(liveDocList);

            // Each attribute update is a single set-based statement limited to this document's
            // rows for one attribute definition. A document with no row for that attribute gets
            // none created.
            var docAttStatus = Context.ComDocumentAttributes.Where(p => p.ComAttributeId == documentStatus.Id)
                .Join(docQuery, x => x.ComDocumentId, y => y.ComDocument.Id, (x, y) => x)
                .Update(x => new ComDocumentAttribute() { StringValue = "LIVE" });

            var docAttDelBy = Context.ComDocumentAttributes.Where(p => p.ComAttributeId == documentDeletedBy.Id)
                .Join(docQuery, x => x.ComDocumentId, y => y.ComDocument.Id, (x, y) => x)
                .Update(x => new ComDocumentAttribute() { StringValue = null });

            var docAttDelDateTime = Context.ComDocumentAttributes.Where(p => p.ComAttributeId == documentDeletionDateTime.Id)
                .Join(docQuery, x => x.ComDocumentId, y => y.ComDocument.Id, (x, y) => x)
                .Update(x => new ComDocumentAttribute() { DateTimeValue = null });

            // Computed outside the update expression so the cleaned value is passed as a plain
            // parameter to the batch statement.
            string restoredByValue = GetCleanValue(currentUser.UserName);
            var docAttResBy = Context.ComDocumentAttributes.Where(p => p.ComAttributeId == documentRestoredBy.Id)
                .Join(docQuery, x => x.ComDocumentId, y => y.ComDocument.Id, (x, y) => x)
                .Update(x => new ComDocumentAttribute() { StringValue = restoredByValue });

            var docAttResDateTime = Context.ComDocumentAttributes.Where(p => p.ComAttributeId == documentRestorationDateTime.Id)
                .Join(docQuery, x => x.ComDocumentId, y => y.ComDocument.Id, (x, y) => x)
                .Update(x => new ComDocumentAttribute() { DateTimeValue = DateTimeOffset.UtcNow });

            var auditTrailEntryList = docList.Select(x =>
             {
                 // Example: a document deleted from folder 5 and restored to folder 5 logs
                 // RestoredDocumentToDefault, while restoring it to folder 9 logs
                 // RestoredDocumentToDifferentLocation.
                 var activityType = x.ComFolder.Id == comFolderParent.Id ? ComActivityTypesEnum.RestoredDocumentToDefault : ComActivityTypesEnum.RestoredDocumentToDifferentLocation;
                 ComAuditEntry entry = new ComAuditEntry()
                 {
                     ActorSid = userSid,
                     AuditDateTime = DateTimeOffset.UtcNow,
                     ComActivityTypeId = (long)activityType,
                     AuditObjectFolderId = x.ComFolder.Id,
                     AuditObjectFolderId2 = comFolderParent.Id,
                     AuditObjectDocumentId = x.ComDocument.Id
                 };

                 // The description records the source folder's path as NamePath and IdPath joined
                 // by "?" in value, and the target folder's path in the same form in value1.
                 entry.Description = GetDescription(
                     Context.Database,
                     activityType,
                     userSid,
                     userName,
                     auditObjectFolderId: x.ComFolder.Id,
                     auditObjectFolderName: x.ComFolder.Name,
                     value: x.ComFolder.NamePath + "?" + x.ComFolder.IdPath,

                     auditObjectDocumentId: x.ComDocument.Id,
                     auditObjectDocumentName: x.ComDocument.Name,
                     value1: comFolderParent.NamePath + "?" + comFolderParent.IdPath);


                 return entry;


             }
            );

            Context.BulkInsert(auditTrailEntryList);

            // Moves the document into the target folder and sets ObjectState to 1 in one batch
            // statement.
            Context.ComDocuments
                .Join(docQuery, x => x.Id, y => y.ComDocument.Id, (x, y) => x)
                .Update(x => new ComDocument() { ObjectState = 1, ComFolderId = comFolderParent.Id });


            // Deletes every deletion point for the document id, whether or not the join above
            // matched anything.
            DeleteDocumetnEntryForDocument(comDocument);


            // This must run last, because every earlier statement that joins docQuery needs the
            // deleted-record row to still exist.
            int batchDelDocumentDeleted = docQuery.Select(p => p.DeletedComDocument)
                                                 .Delete();


            // Flushes only tracked changes; the bulk and batch statements above have already been
            // sent.
            Context.SaveChanges();
        }

        #region CompanyRepositoryMethods

        /// <summary>
        /// Removes the document's deletion point once it is back among the live documents.
        /// </summary>
        private void DeleteDocumetnEntryForDocument(ComDocument comDocument)
        {
            // Runs as one batch delete that removes all deletion points for the document id.
            Context.ComDocumentDeletionPoints.Where(p => p.ComDocumentId == comDocument.Id).Delete();
        }

        /// <summary>
        /// Always returns true. The parent folder's row points to itself and is added through
        /// change tracking, so it waits for SaveChanges. The child-folder and document rows are
        /// bulk-inserted at once.
        /// </summary>
        private bool CreateComFolderDeletionPoint(ComFolder comFolder, List<ComFolder> lstChildFolder, List<ComDocument> lstComDocuments)
        {
            // Drops the folder itself from the child list so it does not get a second row; ToList
            // builds a new list, so the caller's list is untouched.
            lstChildFolder = lstChildFolder.Where(q => q.Id != comFolder.Id).ToList();

            ComFolderDeletionPoint comFolderDeletionPointParent = new ComFolderDeletionPoint()
            {
                ComFolderId = comFolder.Id,
                ParentFolderId = comFolder.Id,
            };


            Context.ComFolderDeletionPoints.Add(comFolderDeletionPointParent);

            var deletionPointChildFolders = lstChildFolder.Select(x =>

                new ComFolderDeletionPoint
                {
                    ComFolderId = x.Id,
                    ParentFolderId = comFolder.Id
                }

            );

            Context.BulkInsert(deletionPointChildFolders);

            // Each document keeps the folder it currently sits in, which may be a child folder
            // rather than the parent.
            var deletionPointDocuments = lstComDocuments.Select(x =>

                new ComDocumentDeletionPoint
                {
                    ComDocumentId = x.Id,
                    ComFolderId = x.ComFolderId

                }
            );

            Context.BulkInsert(deletionPointDocuments);


            return true;
        }


        /// <summary>
        /// Returns true to let the entity be saved; every rejected case throws instead, which stops
        /// the save.
        /// </summary>
        private bool BeforeSaveComDocument(ComDocument comDocument, EntityInfo info)
        {
            string userSid = HttpContext.Current.User.Identity.GetUserId();
            string userName = HttpContext.Current.User.Identity.GetUserName();

            // New documents need the content-creation permission on the folder they are created
            // in.
            if (info.EntityState == Breeze.ContextProvider.EntityState.Added)
            {
                List<long> allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comDocument.ComFolderId, userSid);

                if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                {
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }
            }


            if (info.EntityState == Breeze.ContextProvider.EntityState.Modified)
            {
                // The stored copy is read untracked so the incoming values can be compared without
                // touching the tracked entity.
                var comDocumentOriginal = Context.ComDocuments.AsNoTracking().First(p => p.Id == comDocument.Id);

                // A client edit may never change ObjectState.
                if (!(comDocumentOriginal.ObjectState == comDocument.ObjectState))
                {
                    throw new Exception("ObjectState cannot be altered!");
                }

                // Moving a document needs the content-creation permission on both the folder it
                // leaves and the folder it enters.
                if (comDocumentOriginal.ComFolderId != comDocument.ComFolderId)
                {
                    List<long> sourceOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comDocumentOriginal.ComFolderId, userSid);

                    if (!sourceOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                    List<long> targetOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comDocument.ComFolderId, userSid);

                    if (!targetOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }
                }


                // A class change is allowed only to an existing, active class. Both failures throw
                // the same exception. Permission is checked on the document's folder as submitted.
                if (!(comDocumentOriginal.ComDocumentClassId == comDocument.ComDocumentClassId))
                {
                    var newDocumentClass = Context.ComDocumentClasses.FirstOrDefault(p => p.Id == comDocument.ComDocumentClassId);
                    if (newDocumentClass == null)
                    {
                        throw new DbEntityValidationException(ExceptionEnums.VeltevikExceptionDocumentClassDoesNotExist.ToString());
                    }

                    if (newDocumentClass.IsActive == false)
                    {
                        throw new DbEntityValidationException(ExceptionEnums.VeltevikExceptionDocumentClassDoesNotExist.ToString());
                    }

                    List<long> allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comDocument.ComFolderId, userSid);

                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                    AddAuditEntry(
                        Context.Database,
                        ComActivityTypesEnum.UpdatedDocumentAttribute,
                        actorUserSid: userSid,
                        actorName: userName,
                        auditObjectFolderId: comDocument.ComFolderId,
                        auditObjectDocumentId: comDocument.Id,
                        auditObjectDocumentName: comDocument.Name,

                        property: "DOCUMENT CLASS",
                        value: GetCleanValue(newDocumentClass.Name));
                }

                // Rename permission is checked on the folder stored before the edit, not on any
                // new folder in the same save.
                if (comDocumentOriginal.Name != comDocument.Name)
                {
                    List<long> renameOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comDocumentOriginal.ComFolderId, userSid);

                    if (!renameOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                    // First throws if the document has no DOCUMENT NAME attribute. The attribute
                    // is tracked, so the new name is saved with the rest of the change.
                    var documentNameAttribute =
                        Context.ComDocumentAttributes.First(p =>
                            p.ComDocumentId == comDocument.Id && p.ComAttribute.Name == "DOCUMENT NAME");
                    documentNameAttribute.StringValue = GetCleanValue(comDocument.Name);

                    // The audit entry names the document by its old name and records the new name
                    // as the value.
                    AddAuditEntry(
                        Context.Database,
                        ComActivityTypesEnum.UpdatedDocumentAttribute,
                        actorUserSid: userSid,
                        actorName: userName,

                        auditObjectFolderId: comDocument.ComFolderId,

                        auditObjectDocumentId: comDocument.Id,
                        auditObjectDocumentName: comDocumentOriginal.Name,

                        property: "DOCUMENT NAME",
                        value: comDocument.Name);


                    // When the class's ActionOnModification is ModifyDocumentContentAlert, the
                    // rename also writes a task-history entry keyed by the document id.
                    var currentDocumentClass =
                            Context.ComDocumentClasses.AsNoTracking().FirstOrDefault(
                                p => p.Id == comDocument.ComDocumentClassId);

                    if (
                        currentDocumentClass.ActionOnModification ==
                        (long)ActionOnModificationEnum.ModifyDocumentContentAlert)
                    {
                        AddTaskHistoryEntry(
                        Context.Database,
                        ComActivityTypesEnum.ModifiedDocumentContent,
                        actorUserSid: userSid,
                        actorName: userName,

                        taskId: comDocument.Id,
                        value: comDocument.Name);
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
