/*
 * Prepares each entity in a Breeze save bundle before Entity Framework writes it, and decides
 * whether the save may go ahead. BeforeSaveEntity reads the current user's id and name from the
 * HTTP context, turns any entity whose ToBeDeleted flag is 1 into a deletion, then dispatches on
 * the entity's runtime type. Some types pass through unchanged, others go to type-specific
 * BeforeSave methods, and notes, reminders and notifications are handled inline. For those inline
 * cases, adds first resolve the owning folder through the live document or folder sets, then throw
 * a permission exception if the item is not found there or the user lacks
 * content-creation-and-modification rights on that folder. The attribute and
 * notification-participant helpers clean string values, record folder link-status audit entries or
 * dismiss a linked reminder, and two of them call Context.SaveChanges themselves.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using AppModel;
using AppModel.Company;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using AppUow.Helpers;
using EntityState = Breeze.ContextProvider.EntityState;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Returning true keeps the entity in the save and throwing aborts the whole bundle;
        /// branches here return true, return a helper's result, or throw.
        /// </summary>
        protected override bool BeforeSaveEntity(EntityInfo entityInfo)
        {
            //this is used by all commands that create or udpate entities in the data model.
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();
            // Holds the entity object itself, not its Type; each `is` test below checks its
            // runtime class, and the first matching test decides the branch.
            var entityType = entityInfo.Entity;

            //security handling for commands that delete 
            //done in each before save method
            //set entity state to deleted for ALL commands that delete
            var toBeDeletedValue = entityType.GetType().GetProperty("ToBeDeleted")
                                .GetValue(entityInfo.Entity);
            // The reflected value is unboxed straight to int, so every saved entity type must have
            // an int ToBeDeleted property; a missing property or a null value throws before any
            // dispatch.
            if ((int)toBeDeletedValue == 1)
            {
                // Setting the state before dispatch means the branches below see Deleted, so a
                // note flagged with ToBeDeleted = 1 goes through the modify-or-delete permission
                // check further down.
                entityInfo.EntityState = EntityState.Deleted;
            }
            // Settings, document classes, folder categories and plain attribute definitions are
            // saved as sent, with no checks.
            if (entityType is ComSystemSetting)
            {
                return true;
            }

            if (entityType is ComUserSetting)
            {
                return true;
            }

            if (entityType is ComGroup)
            {
                return BeforeSaveComGroup(entityType as ComGroup, entityInfo);
            }

            if (entityType is ComUser)
            {
                return BeforeSaveComUser(entityType as ComUser, entityInfo);
            }

            if (entityType is ComUserGroup)
            {
                return BeforeSaveComUserGroup(entityType as ComUserGroup, entityInfo);
            }

            if (entityType is ComDocumentClass)
            {
                return true;
            }

            if (entityType is ComDocument)
            {
                return BeforeSaveComDocument(entityType as ComDocument, entityInfo);
            }

            if (entityType is ComFolderCategory)
            {
                return true;
            }
            if (entityType is ComAttribute)
            {
                return true;
            }

            if (entityType is ComDocumentClassAttribute)
            {
                return true;
            }

            if (entityType is ComFolderCategoryAttribute)
            {
                return true;
            }

            if (entityType is ComDocumentAttribute)
            {
                return BeforeSaveComDocumentAttribute(entityType as ComDocumentAttribute, entityInfo);
            }

            if (entityType is ComTaskParticipant)
            {
                return BeforeSaveComTaskParticipant(entityType as ComTaskParticipant, entityInfo);
            }

            if (entityType is ComFolderAttribute)
            {
                return BeforeSaveComFolderAttribute(entityType as ComFolderAttribute, entityInfo);
            }

            #region Notes

            if (entityType is ComNote)
            {
                // Only new notes get the live-item check, the audit entry, the has-notes flag
                // update and the creator stamp.
                if (entityInfo.EntityState == EntityState.Added)
                {

                    var note = entityType as ComNote;
                    //block adding notes to deleted documents or folders


                    #region Audit Trail

                    long folderId;

                    // A note belongs to a document when ComDocumentId is set; otherwise
                    // ComFolderId is read with .Value, so one of the two ids must be present.
                    if (note.ComDocumentId != null)
                    {

                        // Joining the live set to the full set by Id returns the document only if
                        // it is live, and Include loads its folder for the audit path; a document
                        // absent from the live set yields null.
                        var varObject = Context.ComDocumentsLive.AsNoTracking().Where(p => p.Id == note.ComDocumentId.Value).Join
                            (Context.ComDocuments.AsNoTracking(),
                        x => x.Id,
                        y => y.Id,
                        (x, y) => y).Include("ComFolder").FirstOrDefault();

                        if (varObject == null)
                        {

                            // A missing or non-live document raises the same permission exception
                            // as denied access.
                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }
                        // For a document note, permissions are checked on the folder that holds
                        // the document.
                        folderId = varObject.ComFolderId;

                        // The audit entry is added before the permission check below, and its path
                        // is the folder's NamePath and IdPath joined by '?', with the document's
                        // id and name passed as well.
                        AddAuditEntry
                        (Context.Database, ComActivityTypesEnum.NoteAddedOnFile,
                        userSid, userName, null, null, null, null, null,
                        null, varObject.ComFolderId, null,
                        null, null, ObjectTypesEnum.Folder, null, varObject.ComFolder.NamePath + '?' + varObject.ComFolder.IdPath, null, varObject.Id, varObject.Name, null, null, null);
                    }
                    else
                    {

                        // Same live-set join as for documents, but for the folder named on the
                        // note.
                        var varObject = Context.ComFoldersLive.AsNoTracking().Where(p => p.Id == note.ComFolderId.Value).Join
                        (Context.ComFolders.AsNoTracking(),
                        x => x.Id,
                        y => y.Id,
                        (x, y) => y).FirstOrDefault();

                        if (varObject == null)
                        {

                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }
                        folderId = note.ComFolderId.Value;

                        AddAuditEntry
                        (Context.Database, ComActivityTypesEnum.NoteAddedOnFolder,
                        userSid, userName, null, null, null, null, null,
                        null, folderId, null,
                        null, null, ObjectTypesEnum.Folder, null, varObject.NamePath + '?' + varObject.IdPath, null, null, null, null, null, null);
                    }
                    #endregion







                    #region Security
                    // Both note kinds reach this check with folderId set: the document's folder or
                    // the note's own folder.
                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, folderId, userSid);

                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }


                    #endregion


                    //update document or folder note attribute in ComDocumentAttribute or ComFolderAttribute
                    //this is done to facilitate search filtering by Has Notes

                    if (note.ComDocumentId != null)
                    {

                        //ComDocumentAttribute

                        var varAttributeDocumentHasNotes = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT HAS NOTES");

                        // First throws if the document has no row for the has-notes attribute, so
                        // such a row must already exist for every document that takes notes; this
                        // query is tracked, so the edits below are part of the context's pending
                        // changes.
                        var varDocumentAttribute = Context.ComDocumentAttributes
                                            .First(p => (p.ComDocumentId == note.ComDocumentId) && (p.ComAttributeId == varAttributeDocumentHasNotes.Id));

                        // True when the value is false or null; once it is already true, neither
                        // the attribute nor the document row is touched again.
                        if ((varDocumentAttribute.BooleanValue != true) || (varDocumentAttribute.BooleanValue == null))
                        {
                            varDocumentAttribute.BooleanValue = true;

                            // The document's HasNotes column is set alongside the attribute so
                            // both stay in step for search filtering.
                            var varDocument = Context.ComDocuments.First(q => q.Id == note.ComDocumentId);
                            varDocument.HasNotes = true;
                        }
                    }

                    else
                    {
                        var varAttributeFolderHasNotes = Context.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER HAS NOTES");

                        // For folder id 1 no has-notes attribute is looked up or set; the note
                        // itself is still saved.
                        if (note.ComFolderId != 1)
                        {
                            // As with documents, First requires an existing has-notes attribute
                            // row for the folder.
                            var varFolderAttribute = Context.ComFolderAttributes
                                                            .First(p => (p.ComFolderId == note.ComFolderId) && (p.ComAttributeId == varAttributeFolderHasNotes.Id));


                            if ((varFolderAttribute.BooleanValue != true) || (varFolderAttribute.BooleanValue == null))
                            {
                                varFolderAttribute.BooleanValue = true;
                                var varFolder = Context.ComFolders.First(q => q.Id == note.ComFolderId);
                                varFolder.HasNotes = true;
                            }
                        }

                    }
                    // Creator and timestamp come from the server, replacing anything the client
                    // sent.
                    note.CreatedByComUserSid = userSid;
                    note.CreatedDateTime = DateTimeOffset.UtcNow;
                }

                // Edits and deletes need the same folder right as adds, but skip the live-set
                // lookup and audit entry.
                if (entityInfo.EntityState == EntityState.Modified || entityInfo.EntityState == EntityState.Deleted)
                {
                    var changedNote = (entityType as ComNote);
                    // The document's folder is read from the full document set; an unknown
                    // document id gives FirstOrDefault's 0, and the rights check then runs for
                    // folder 0.
                    var noteFolderId = changedNote.ComDocumentId != null
                        ? Context.ComDocuments.AsNoTracking().Where(p => p.Id == changedNote.ComDocumentId.Value).Select(p => p.ComFolderId).FirstOrDefault()
                        : changedNote.ComFolderId.Value;
                    var noteAllowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, noteFolderId, userSid);
                    if (!noteAllowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }
                }

                if (entityInfo.EntityState == EntityState.Modified)
                {
                    var note = (entityType as ComNote);

                    // On every edit the creation time and creator are reset to now and the editing
                    // user.
                    note.CreatedDateTime = DateTimeOffset.UtcNow;
                    note.CreatedByComUserSid = userSid;
                }
                return true;
            }

            #endregion

            if (entityType is ComExternalApplicationRootFolder)
            {
                return true;
            }

            if (entityType is ComExternalApplication)
            {

                return true;
            }

            if (entityType is ComFolder)
            {
                return BeforeSaveComFolder(entityType as ComFolder, entityInfo);
            }

            if (entityType is ComTemplateFolder)
            {
                return BeforeSaveComTemplateFolder(entityType as ComTemplateFolder, entityInfo);
            }

            if (entityType is ComGroupFolderRole)
            {
                return BeforeSaveComGroupFolderRole(entityType as ComGroupFolderRole, entityInfo);
            }

            if (entityType is ComUserFolderRole)
            {
                return BeforeSaveComUserFolderRole(entityType as ComUserFolderRole, entityInfo);
            }

            if (entityType is ComArchiveDatabase)
            {
                return BeforeSaveArchiveDatabase(entityType as ComArchiveDatabase, entityInfo, userSid);
            }

            if (entityType is ComFavourite)
            {
                return BeforeSaveFavourite(entityType as ComFavourite, entityInfo, userSid);
            }

            if (entityType is ComTaskNote)
            {
                return true;
            }

            // The memo's creator is stamped for every state, not only for adds.
            if (entityType is ComTaskNoteMemo)
            {
                var note = (entityType as ComTaskNoteMemo);
                note.CreatedByComUserSid = userSid;
                return true;
            }

            #region Reminder
            if (entityType is ComReminder)
            {
                // Only new reminders are checked; edits and deletions pass through unchanged.
                if (entityInfo.EntityState == EntityState.Added)
                {

                    var reminder = entityType as ComReminder;


                    #region Security


                    long fId;
                    if (reminder.ComDocumentId != null)
                    {
                        // Same live-document join as for notes; the reminder is rejected when the
                        // document is not live.
                        var varFolder = Context.ComDocumentsLive.AsNoTracking().Where(p => p.Id == reminder.ComDocumentId.Value).Join
                        (Context.ComDocuments.AsNoTracking(),
                        x => x.Id,
                        y => y.Id,
                        (x, y) => y).Include("ComFolder").FirstOrDefault();

                        if (varFolder == null)
                        {

                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }
                        fId = varFolder.ComFolderId;
                    }

                    else
                    {
                        // Same live-folder join; a folder that is not live rejects the reminder.
                        var varFolder = Context.ComFoldersLive.AsNoTracking().Where(p => p.Id == reminder.ComFolderId.Value).Join
                      (Context.ComFolders.AsNoTracking(),
                      x => x.Id,
                      y => y.Id,
                      (x, y) => y).FirstOrDefault();

                        if (varFolder == null)
                        {

                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }

                        // For folder reminders the rights check uses the reminder's own folder id.
                        fId = (long)reminder.ComFolderId;
                    }

                    // fId is the document's folder or the reminder's folder, so both paths need
                    // content-creation-and-modification rights there.
                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, fId, userSid);

                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }


                    #endregion

                }
                return true;
            }

            #endregion



            if (entityType is ComNotification)
            {
                var comNotification = entityType as ComNotification;

                // New notifications go through the same live-item and folder-rights checks as
                // reminders.
                if (entityInfo.EntityState == EntityState.Added)
                {

                    #region Security


                    long fId;
                    if (comNotification.ComDocumentId != null)
                    {
                        var varFolder = Context.ComDocumentsLive.AsNoTracking().Where(p => p.Id == comNotification.ComDocumentId.Value).Join
                        (Context.ComDocuments.AsNoTracking(),
                        x => x.Id,
                        y => y.Id,
                        (x, y) => y).Include("ComFolder").FirstOrDefault();

                        if (varFolder == null)
                        {

                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }
                        fId = varFolder.ComFolderId;
                    }

                    else
                    {
                        var varFolder = Context.ComFoldersLive.AsNoTracking().Where(p => p.Id == comNotification.ComFolderId.Value).Join
                      (Context.ComFolders.AsNoTracking(),
                      x => x.Id,
                      y => y.Id,
                      (x, y) => y).FirstOrDefault();

                        if (varFolder == null)
                        {

                            throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                        }

                        fId = (long)comNotification.ComFolderId;
                    }

                    var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, fId, userSid);

                    if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentCreationAndModification))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }


                    #endregion

                }
                // The timestamp is set for every state, so edits and deletes also overwrite
                // CreatedDateTime.
                comNotification.CreatedDateTime = DateTimeOffset.UtcNow;

                return true;
            }

            if (entityType is ComNotificationParticipant)
            {
                // Only deletions run the participant helper; its return value is not used and the
                // entity is always kept.
                if (entityInfo.EntityState == EntityState.Deleted)
                {
                    
                    BeforeSaveComNotificationParticipant(entityType as ComNotificationParticipant, entityInfo, userSid);
                }
                return true;
            }

            // Any type not matched above fails the whole save bundle.
            throw new Exception("Cannot save entity of unknown type");
        }


        /// <summary>
        /// Cleans the string value of new or edited document attributes, and turns task start and
        /// due dates to UTC.
        /// </summary>
        private bool BeforeSaveComDocumentAttribute(ComDocumentAttribute comDocumentAttribute, EntityInfo entityInfo)
        {
            if (entityInfo.EntityState == EntityState.Added || entityInfo.EntityState == EntityState.Modified)
            {
                // First throws if the attribute id is unknown, and that rejects the save.
                var attribute = Context.ComAttributes.First(p => p.Id == comDocumentAttribute.ComAttributeId);
                comDocumentAttribute.StringValue = GetCleanValue(comDocumentAttribute.StringValue);
                // Only the two task date attributes are converted; other date attributes keep the
                // offset the client sent.
                if(comDocumentAttribute.DateTimeValue.HasValue && (attribute.Name == "TASK START DATE" || attribute.Name=="TASK DUE DATE"))
                {
                    // UtcDateTime gives a UTC DateTime that is stored back with a zero offset, so
                    // 09:00 at +02:00 becomes 07:00 at +00:00, the same instant.
                    comDocumentAttribute.DateTimeValue = comDocumentAttribute.DateTimeValue.Value.UtcDateTime;
                }
                // Commits whatever the context already tracks at this point, before Breeze saves
                // this attribute.
                Context.SaveChanges();
            }

            return true;
        }

        /// <summary>
        /// When a notification participant is removed, dismisses that user's reminder for the
        /// notification and flags it for deletion.
        /// </summary>
        private bool BeforeSaveComNotificationParticipant(ComNotificationParticipant comNotificationparticipant, EntityInfo entityInfo, string userSid)
        {
            var userName = HttpContext.Current.User.Identity.GetUserName();

            if (entityInfo.EntityState == EntityState.Deleted)
            {
                // Matches on both the notification and the participant's user; only the first
                // matching reminder is changed.
                var varReminders = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotificationparticipant.ComNotificationId && (p.ComUserSid == comNotificationparticipant.ComUserSid));

                if (varReminders != null)
                {
                    varReminders.IsDismissed = true;
                    varReminders.ToBeDeleted = 1;
                }
              
                // Runs on every deletion, whether or not a reminder was found.
                Context.SaveChanges();
            }

            return true;
        }

        /// <summary>
        /// Cleans folder attribute strings and writes relink or delink audit entries when a
        /// folder's link status changes.
        /// </summary>
        private bool BeforeSaveComFolderAttribute(ComFolderAttribute comFolderAttribute, EntityInfo entityInfo)
        {
            var userName = HttpContext.Current.User.Identity.GetUserName();
            var userSid = HttpContext.Current.User.Identity.GetUserId();

            if (entityInfo.EntityState == EntityState.Added)
            {
                comFolderAttribute.StringValue = GetCleanValue(comFolderAttribute.StringValue);
            }
          
            if (entityInfo.EntityState == EntityState.Modified)
            {
                comFolderAttribute.StringValue = GetCleanValue(comFolderAttribute.StringValue);

                //folder link disabling audit trail
                var originalValue = entityInfo.OriginalValuesMap.FirstOrDefault(p => p.Key == "StringValue");

                //get id
                var folderLinkStatusAttribute = Context.ComAttributes.First(p => p.Name == "FOLDER LINK STATUS");

                if (null != folderLinkStatusAttribute)
                {
                    if (originalValue.Value != null)
                    {
                        // An audit entry is written only when the link-status attribute's string
                        // actually changed from its original value.
                        if (Convert.ToString(originalValue.Value) != comFolderAttribute.StringValue && comFolderAttribute.ComAttributeId == folderLinkStatusAttribute.Id)
                        {
                           
                            var varObject = Context.ComFolders.FirstOrDefault(q => q.Id == comFolderAttribute.ComFolderId);
                           
                            // Drops the last two backslash-separated segments of NamePath; for
                            // example Root\Parent\Child\ becomes Root\Parent, and the audit path
                            // is then rebuilt with the folder's current Name.
                            var p1 = varObject.NamePath.Substring(0, varObject.NamePath.LastIndexOf("\\", StringComparison.Ordinal));
                            p1 = p1.Substring(0, p1.LastIndexOf("\\", StringComparison.Ordinal));


                            // The value "Linked" is logged as a relink; any other new value is
                            // logged as a delink.
                            if (comFolderAttribute.StringValue == "Linked")
                            {
                                // Both lookups use First, so relinking throws if the FOLDER
                                // CATEGORY attribute or this folder's row for it is missing.
                                var comAttributesCategory = Context.ComAttributes.First(p => p.Name == "FOLDER CATEGORY");

                                //if the value has changed to Linked, fid out the status of the FOLDER CATEGORY attribute
                                var folderCategory = Context.ComFolderAttributes.First(q => q.ComAttributeId == comAttributesCategory.Id && q.ComFolderId == varObject.Id);

                                // The entry carries the folder id, its parent folder id and a path
                                // made of the rebuilt name path and IdPath joined by '?'.
                                AddAuditEntry
                                       (Context.Database, ComActivityTypesEnum.RelinkedFolder,
                                       userSid, userName, null, null, null, null, null,
                                       null, comFolderAttribute.ComFolderId, null,
                                       null, null, ObjectTypesEnum.Folder, null, p1 + '\\' + varObject.Name + '\\' + '?' + varObject.IdPath, varObject.ParentFolderId, null, null, null, null, null, null);
                            }
                            else
                            {
                                AddAuditEntry
                                      (Context.Database, ComActivityTypesEnum.DelinkedFolder,
                                      userSid, userName, null, null, null, null, null,
                                      null, comFolderAttribute.ComFolderId, null,
                                      null, null, ObjectTypesEnum.Folder, null, p1 + '\\' + varObject.Name + '\\' + '?' + varObject.IdPath, varObject.ParentFolderId, null, null, null, null, null, null);
                            }
                        }
                    }
                }
            }
            // Folder attributes are always kept in the save once the audit handling above has not
            // thrown.
            return true;
        }

    }
}
