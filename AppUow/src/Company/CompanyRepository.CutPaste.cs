/*
 * Moves a document or a folder to another folder, and logically deletes a document, through the
 * shared CompanyDbContext. CutPaste first checks the user's cut right on the source and
 * create/modify right on the target, then applies kind-specific rules before changing anything.
 * For a folder it rewrites its own and its whole subtree's Depth, IdPath and NamePath, then
 * relinks it under the new parent and writes an audit entry. DeleteDocument removes the live row,
 * marks the document deleted, resets its status attributes, dismisses its reminders and records a
 * deletion point in one save. Both read the user from the current HTTP context, so they need a
 * request with an authenticated identity.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using AppModel;
using AppModel.Company;
using AppUow.Helpers;
using Microsoft.AspNet.Identity;
using Z.EntityFramework.Plus;


namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        //CUT AND PASTE METHOD FOR FOLDERS AND DOCUMENTS  

        public bool CutPaste(Int64 comNewLocationId, string objectKind, Int64 comItemId, SqlConnection con) //con is SqlConnection
        {
          
            // Both the id and the name come from the current request's identity; the id drives
            // every permission check below, and both are written to the audit entries.
            string userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            string userName = System.Web.HttpContext.Current.User.Identity.GetUserName();
            
          


            // objectKind is compared with the enum's name as text; a value matching neither File
            // nor Folder changes nothing and the method still returns true.
            if (objectKind == ObjectKindsEnum.File.ToString()) //MOVE A DOCUMENT
            {
                //  DEFINITIONS
                ComDocument comItem = Context.ComDocuments.Include("ComFolder").FirstOrDefault(p => p.Id == comItemId); //document being moved 
                // ComFolder is included so its NamePath and IdPath can be read for the audit entry
                // below.
                if (comItem == null) //NO DOCUMENT FOUND
                {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionMoveFailedDocumentDoesNotExist.ToString());
                }
                  
            

                //the folder from which the document is moved from is the source folder  
                List<Int64> rightsListInFolderFrom = ComFolderQueryHelper.GetAllowedOperations(Context , comItem.ComFolderId , userId );



                // For a document the cut right is checked on the folder that holds it, not on the
                // document itself.
                if (!(rightsListInFolderFrom.Contains((long)FolderOperationsEnum.ContentCut))) {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString()); //CUT PERMISSION NEEDED
                }


                //the folder to which the document is moved into is the target folder 
                List<Int64> rightsListInFolderTo = ComFolderQueryHelper.GetAllowedOperations(Context, comNewLocationId, userId);

                // Pasting needs the ContentCreationAndModification right on the target; both
                // checks throw the same permission exception, so a caller cannot tell which side
                // failed.
                if (!(rightsListInFolderTo.Contains((long)FolderOperationsEnum.ContentCreationAndModification))) {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString()); //PASTE PERMISSION NEEDED
                }




                //GET INFORMATION ABOUT TARGET FOLDER 
                var tmp = Context.ComFoldersLive.AsNoTracking()
                    .Where(p => p.Id == comNewLocationId).Join(Context.ComFolders.AsNoTracking(),
                        x => x.Id, //outer key
                        y => y.Id, //inner key
                        (x, y) => y).FirstOrDefault();

               
                // The join with ComFoldersLive means only a folder that also has a live row is
                // accepted as a target; a folder present only in ComFolders gives null here.
                if (tmp == null) //NO FOLDER FOUND
                {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());
                }


                // Depth counts from the top, so documents may only land at depth 3 or deeper; for
                // example a target at depth 2 is refused.
                if (tmp.Depth < 3) { //TARGET FOLDER MAY NOT BE IN THE TOP 2 LEVELS

                    throw new System.Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                }
              


                //AUDIT QUERY 
                AddAuditEntry(
                    Context.Database,
                    ComActivityTypesEnum.CutPasteContentToDifferentLocation,
                    userId,
                    userName,
                    null, //impersonatedUserId
                    null, //impersonatedUserName
                    null,
                    null,
                    null,
                    null,
                    comItem.ComFolderId,
                    null,
                    null,
                    null,
                    ObjectTypesEnum.Document,
                    null,
                    comItem.ComFolder.NamePath + '?' + comItem.ComFolder.IdPath,
                    comNewLocationId,
                    comItem.Id,
                    comItem.Name,
                    null,
                    null,
                    tmp.NamePath + '?' + tmp.IdPath,
                    null);




                //MOVE THE FILE TO ITS NEW LOCATION 
                comItem.ComFolderId = comNewLocationId;
                // The audit entry is added before this save, so it records the old folder path
                // taken from the still-loaded ComFolder and the new path from the target.
                Context.SaveChanges();



                //DETERMIN THE DOCUMENT CLASS OF THE DOCUMENT BEING MOVED 
                ComDocumentClass comDocumentClass = Context.ComDocumentClasses.FirstOrDefault(q => q.Id == comItem.ComDocumentClassId);




                //IF DOCUMENT CLASS HAS THE ATTRIBUTE ACTION ON MODIFICATION TO MOVE CHILDREN , THE DESCENDANTS ARE MOVED TOO 
                if (comDocumentClass.ActionOnModification == (Int64) ActionOnModificationEnum.MoveDescendants)
                {
                    // Only documents whose ParentDocumentId equals the moved document's id are
                    // fetched, which is one level of children, not their children in turn.
                    var childdocuments = Context.ComDocuments.Where(q => q.ParentDocumentId == comItem.Id).ToList();

                    // Each child is audited with its own former folder and then given the same
                    // target folder id as the parent document.
                    foreach (var doc in childdocuments) //LOOP THROUGH THE DESCENDANTS 
                    {

                        //AUDIT QUERY 
                        AddAuditEntry(
                            Context.Database,
                            ComActivityTypesEnum.CutPasteContentToDifferentLocation,
                            userId,
                            userName,
                            null, //impersonatedUserId
                            null, //impersonatedUserName
                            null,
                            null,
                            null,
                            null,
                            doc.ComFolderId,
                            null,
                            null,
                            null,
                            ObjectTypesEnum.Document,
                            null,
                            doc.ComFolder.NamePath + '?' + doc.ComFolder.IdPath,
                            comNewLocationId,
                            doc.Id,
                            doc.Name,
                            null,
                            null,
                            tmp.NamePath + '?' + tmp.IdPath,
                            null);

                        //MOVE THE DESCENDANT DOCUMENT 
                        doc.ComFolderId = comNewLocationId;

                    }
                    // The changed children are written in one bulk call rather than through the
                    // SaveChanges already done above.
                    Context.BulkUpdate(childdocuments);
                };
                



            };

            // Moving a folder reuses the same target lookup as documents, but adds loop, depth and
            // folder-kind rules before any path is rewritten.
            if (objectKind == ObjectKindsEnum.Folder.ToString()) //MOVE A FOLDER 
            {

                //DEFINITIONS
                ComFolder comItem = Context.ComFolders.FirstOrDefault(p => p.Id == comItemId); //FOLDER BEING MOVED

                if (comItem == null) //NO FOLDER FOUND
                {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionMoveFailedFolderDoesNotExist.ToString());
                }


                // Unlike the document branch, the cut right is checked on the folder being moved
                // itself.
                List<Int64> rights = ComFolderQueryHelper.GetAllowedOperations(Context, comItemId, userId);

                if (!(rights.Contains((long)FolderOperationsEnum.ContentCut)))
                {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString()); //CUT PERMISSION NEEDED
                }



                // The paste right is checked on the target exactly as for documents.
                List<Int64> rightsListInFolderTo = ComFolderQueryHelper.GetAllowedOperations(Context, comNewLocationId, userId);

                if (!(rightsListInFolderTo.Contains((long)FolderOperationsEnum.ContentCreationAndModification))) {
                    throw new System.Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString()); //PASTE PERMISSION NEEDED
                }




                //THIS IS THE TARGET FOLDER WHERE THIS FOLDER WILL BE MOVED   
                var tmp = Context.ComFoldersLive.AsNoTracking()
                    .Where(p => p.Id == comNewLocationId).Join(Context.ComFolders.AsNoTracking(),
                        x => x.Id, //outer key
                        y => y.Id, //inner key
                        (x, y) => y).FirstOrDefault();

                // As above, a target without a live row counts as missing.
                if (tmp == null) //NO FOLDER FOUND
                    throw new Exception(ExceptionEnums.VeltevikExceptionFolderDoesNotExist.ToString());



                //CHECK IF THE PATH OF THE FOLDER BEING MOVED DOES NOT CONTAIN THE IDPATH OF THE TARGET FOLDER IN ORDER TO PREVENT CIRCULAR REFERENCES 
                if (tmp.IdPath.StartsWith(comItem.IdPath))
                {
                    // Every IdPath ends with a backslash after each id, so a prefix match means
                    // the target is the folder itself or lies inside it; for example moving 1\5\9\
                    // into 1\5\9\12\ is refused, while 1\5\90\ does not match.
                    throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedCausesLoop.ToString());
                }


                //CHECK IF DEPTH OF THE TARGET FOLDER IS INVALID 
                if (tmp.Depth == 0) {
                    // Depth pairs checked here and below: a target at depth 0 is refused; a target
                    // at depth 1 refuses folders at depth 1 and above 2; a target at depth 2
                    // refuses folders at depth 1 or 2; a deeper target refuses folders above depth
                    // 3.
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }
                        


                //MAKE SURE THE  SPECIAL FOLDERS CAN NOT BE MOVED 
                
                if (tmp.Depth == 1 && comItem.Depth == 1) 
                {
                    // Together with the neighbouring checks, a folder at depth 1 or 2 can only
                    // move into a target at depth 1, and only when the folder is at depth 2.
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }


                if (tmp.Depth == 1 && comItem.Depth > 2) 
                {
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }


                if (tmp.Depth == 2 && comItem.Depth == 1)
                {
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }



                if (tmp.Depth == 2 && comItem.Depth == 2)
                {
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }



                if (tmp.Depth > 2 && comItem.Depth < 3)
                {
                    throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                }



              //CHECK THE FOLDERKIND
              if (comItem.FolderKind == (Int64)FolderKindsEnum.VirtualRoot)
                    {
                        // A VirtualRoot folder can never be moved, whatever the target.
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                // The chain below tests the moved folder's kind; kinds not named here pass with no
                // extra rule.
                if (comItem.FolderKind == (Int64)FolderKindsEnum.EntityDefinitions)
                {
                    if (!(tmp.FolderKind == (Int64)FolderKindsEnum.VirtualRoot))
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }
                }

                else if (comItem.FolderKind == (Int64)FolderKindsEnum.FilteredFolder || comItem.FolderKind == (Int64)FolderKindsEnum.PassiveFilteredFolder)
                {

                    if (tmp.FolderKind == (Int64)FolderKindsEnum.LiveFolder || tmp.FolderKind == (Int64)FolderKindsEnum.VirtualRoot)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }
                }

                else if (comItem.FolderKind == (Int64)FolderKindsEnum.SentItem)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }

                else if (comItem.FolderKind == (Int64)FolderKindsEnum.SpecialProject)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    }


                else if (comItem.FolderKind == (Int64)FolderKindsEnum.ProjectFolder)
                {

                    // First throws if no attribute named "FOLDER LINK STATUS" exists, so a project
                    // folder cannot be moved without that attribute defined.
                    ComAttribute comAttribute = Context.ComAttributes.First(p => p.Name == "FOLDER LINK STATUS");

                    ComFolderAttribute comFolderAttribute =
                        Context.ComFolderAttributes.FirstOrDefault(
                            q => q.ComAttributeId == comAttribute.Id && q.ComFolderId == comItem.Id);


                    // A project folder with no value for that attribute is treated as unlinked and
                    // may move; only the exact string "Linked" blocks it.
                    if (comFolderAttribute != null && comFolderAttribute.StringValue == "Linked")
                    {

                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedFolderIsLinked.ToString());

                    }

                }



                //STORE ORIGINAL FOLDER VALUES 
                var comOldDepth = comItem.Depth;

                // The old paths and parent are kept because the subtree update, the link removal
                // and the audit entry all need them after comItem is overwritten.
                var comOldIdPath = comItem.IdPath;

                var comOldNamePath = comItem.NamePath;

                var comOldParentid = comItem.ParentFolderId;

                

                //UPDATE FOLDER BEING MOVED WITH NEW VALUES 
                comItem.ParentFolderId = tmp.Id;

                // New values are derived from the target; for example a target with IdPath 1\4\7\
                // and Depth 3 makes folder 9 get Depth 4 and IdPath 1\4\7\9\, and the NamePath is
                // built the same way from names.
                comItem.Depth = tmp.Depth + 1;

                // The trailing backslash keeps the prefix tests on IdPath from matching a longer
                // id that starts with the same digits.
                comItem.IdPath = tmp.IdPath + comItem.Id + "\\";

                comItem.NamePath = tmp.NamePath + comItem.Name + "\\";



                // These lengths cut the old prefix off each descendant's paths in the batch update
                // below, which runs in the database as soon as it is called, before SaveChanges.
                // Example: old IdPath 1\5\9\ (length 6), old Depth 3, new IdPath 1\4\7\9\, new
                // Depth 4; a child 1\5\9\12\ at depth 4 becomes 1\4\7\9\12\ at depth 4 + 4 - 3 =
                // 5.
                int length = comOldIdPath.Length; //LENGTH OF THE OLD ID PATH 
                // NamePath is cut by its own length because names and ids differ in length;
                // descendants must share the old NamePath prefix for this to hold.
                int length2 = comOldNamePath.Length; //LENGTH OF THE OLD NAME PATH


                //UPDATE THE PATHS OF THE MOVED FOLDER'S CHILDREN , STRIP THE OLD BEGINNING AND INSERT THE NEW BEGINNING 

                Context.ComFolders.Where(x => x.Id != comItem.Id && x.IdPath.StartsWith(comOldIdPath))
                    .Update(x => new ComFolder()
                    {
                        Depth = comItem.Depth + x.Depth - comOldDepth,
                        IdPath = comItem.IdPath + x.IdPath.Substring(length),
                        NamePath = comItem.NamePath + x.NamePath.Substring(length2)
                    });



                // Saves the moved folder's own new values; afterwards its links to the old parent
                // are removed, then links under the new parent are populated, and the audit entry
                // records old and new paths joined by '?' plus the old parent id.
                // ParentFolderId.Value there throws if the folder had no parent.
                Context.SaveChanges();



                //CUT THE LINKS TO THE OLD PARENT FOLDER 
                ComFolderHelper.RemoveLinks(Context, comOldParentid.Value, comItem.Id);



                //POPULATE THE NEW LINKS IN NEW PARENT FOLDER 
                ComFolderHelper.PopulateLinks(Context, comItem.ParentFolderId.Value, comItem.Id);



                //LOG THIS UNIT OF WORK FOR AUDIT PURPOSES
                AddAuditEntry(
                    Context.Database,
                    ComActivityTypesEnum.CutPasteContentToDifferentLocation,
                    userId,
                    userName,
                    null, //impersonatedUserId
                    null, //impersonatedUserName
                    null,
                    null,
                    null,
                    null,
                    comItem.Id,
                    null,
                    null,
                    null,
                    ObjectTypesEnum.Document,
                    null,
                    comOldNamePath + '?' + comOldIdPath,
                    tmp.Id,
                    null,
                    null,
                    null,
                    null,
                    comItem.NamePath + '?' + comItem.IdPath, 
                    comOldParentid
                );

            };




            // Reaching here means every check passed; all refusals are reported by exceptions,
            // never by a false result.
            return true;

        }

        //METHOD TO LOGICALLY DELETE A DOCUMENT 

        public void DeleteDocument(ComDocument comDocument)
        {
            // As in CutPaste, the user comes from the current request; the name is stored in the
            // DOCUMENT DELETED BY attribute below.
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();

            
            // First throws if any of these five attributes is not defined, so all five must exist
            // before any document can be deleted.
            var documentDeletedBy =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT DELETED BY");
            var documentDeletionDateTime =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT DELETION DATE");
            var documentRestoredBy =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT RESTORED BY");
            var documentRestorationDateTime =
                Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT RESTORATION DATE");
            var documentStatus = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT STATUS");


            // These ids limit the attribute query below to the five deletion-related attributes.
            var listOfAttributeIdsForDeletion = new List<Int64>()
            {
                documentDeletedBy.Id,
                documentDeletionDateTime.Id,
                documentRestoredBy.Id,
                documentRestorationDateTime.Id,
                documentStatus.Id
            };


            // The inner join pairs the document with its live row; a document that is not live,
            // such as one already deleted, yields no pair.
            var tmp =
                Context.ComDocuments.AsNoTracking().Where(p => p.Id == comDocument.Id).Join(
                        Context.ComDocumentsLive.AsNoTracking(), x => x.Id, //outer key
                        y => y.Id, //inner key
                        (x, y) => new {LiveComDocument = y, ComDocument = x})
                    .FirstOrDefault();

            // Rights are taken from the document's folder as stored, not from the passed entity.
            var rights = ComFolderQueryHelper.GetAllowedOperations(Context, tmp.ComDocument.ComFolderId, userId);

            if (!(rights.Contains((long)FolderOperationsEnum.ContentDeletion)))
            {
                // Without the ContentDeletion right the method returns quietly with nothing
                // changed, so callers get no error.
                return; //UNSUPPORTED OPERATION - NO PERMISSION TO DELETE
            }


            // Both rows were read with AsNoTracking, so they are attached first; attaching then
            // removing the live row makes SaveChanges delete it.
            Context.ComDocumentsLive.Attach(tmp.LiveComDocument);
            Context.ComDocumentsLive.Remove(tmp.LiveComDocument);
            Context.ComDocuments.Attach(tmp.ComDocument);
            // The document is attached unchanged, so this state change is picked up as a
            // modification when SaveChanges detects changes.
            tmp.ComDocument.ObjectState = (int)ObjectStatesEnum.Deleted;

            
            var documentsDeleted =
                Context.ComDocumentsDeleted.FirstOrDefault(q => q.Id == tmp.LiveComDocument.Id);
            // A row in ComDocumentsDeleted is added only when none exists for this id, so deleting
            // again does not add a second one.
            if (documentsDeleted == null)
            {
                ComDocumentDeleted newComDocumentDeleted = new ComDocumentDeleted()
                {
                    Id = tmp.ComDocument.Id
                };
                Context.ComDocumentsDeleted.Add(newComDocumentDeleted);
            }

            // The query stays lazy; each First below runs it again with its own filter and throws
            // if that attribute row is missing for the document.
            var attributeList = Context.ComDocumentAttributes.Where(p => p.ComDocumentId == tmp.ComDocument.Id && listOfAttributeIdsForDeletion.Contains(p.ComAttribute.Id));

            // The status becomes DELETED, and the deleter's name is passed through GetCleanValue
            // before it is stored.
            var attribute = attributeList.First(p => p.ComAttributeId == documentStatus.Id);
            attribute.StringValue = "DELETED";

            attribute = attributeList.First(p => p.ComAttributeId == documentDeletedBy.Id);
            attribute.StringValue = GetCleanValue(userName);
           
           
            attribute = attributeList.First(p => p.ComAttributeId == documentDeletionDateTime.Id);
            // The deletion time is stored in UTC, and the restored-by and restoration fields are
            // cleared so an earlier restore no longer shows.
            attribute.DateTimeValue = DateTimeOffset.UtcNow;
         
            attribute = attributeList.First(p => p.ComAttributeId == documentRestoredBy.Id);
            attribute.StringValue = null;
            
            attribute = attributeList.First(p => p.ComAttributeId == documentRestorationDateTime.Id);
            attribute.DateTimeValue = null;


            // This batch update dismisses the document's open reminders in the database right
            // away, ahead of the SaveChanges that commits the other changes.
            Context.ComReminders
                    .Where(p => p.ComDocumentId.Value == comDocument.Id && p.IsDismissed == false).Update(x => new ComReminder() { IsDismissed = true });



            // A deletion point is added for each successful call, even when the deleted-table row
            // already existed.
            var comDocumentDeletionPoint = new ComDocumentDeletionPoint() { ComDocumentId = comDocument.Id };


            Context.ComDocumentDeletionPoints.Add(comDocumentDeletionPoint);


            // Removing the live row, the state change, the deleted-table row, the attribute values
            // and the deletion point are all committed in this one call.
            Context.SaveChanges();
        }
    }
}
