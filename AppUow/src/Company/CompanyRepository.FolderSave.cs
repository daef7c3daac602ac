/*
 * Validation and auditing hooks that run before a Breeze save of folders, users, group
 * memberships, folder role grants and groups. Each hook reads the stored row without tracking and
 * compares it with the incoming entity. It rejects a save by throwing, records audit entries
 * through AddAuditEntry, and otherwise returns true. A folder update also rewrites the
 * materialized IdPath, NamePath and Depth of the folder and of its whole subtree with one bulk
 * update, then bulk-inserts audit entries for the moved descendants. Static helpers clean names
 * and build a document file name from a class's bracketed naming pattern.
 */
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using System;
using System.Data;
using System.IO;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Transactions;
using System.Linq;
using System.Web;
using Microsoft.AspNet.Identity;
using Z.EntityFramework.Extensions;
using Z.EntityFramework.Plus;
using AppUow.Helpers;
using AppModel;
using AppModel.Company;
using EntityState = Breeze.ContextProvider.EntityState;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// For Added, the parent must exist and be live, and the new folder inherits its
        /// application code. The name is cleaned and must not repeat a sibling with ObjectState 1.
        /// For Modified, FolderKind and ObjectState are frozen and moves are checked against kind
        /// rules. Name, icon and category changes are propagated, and the subtree paths are
        /// rewritten.
        /// </summary>
        private bool BeforeSaveComFolder(ComFolder comFolder, EntityInfo info)
        {
            // Identity comes from HttpContext.Current, so this needs a live web request; the id
            // and name feed the audit entry written when the folder moves.
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();         

            // Add Event
            if (info.EntityState == EntityState.Added)
            {
                // The join keeps the parent only if its Id also appears in ComFoldersLive, so a
                // parent that exists only in ComFolders counts as missing below.
                var queryParent = Context.ComFolders.AsNoTracking()
                    .Where(p => p.Id == comFolder.ParentFolderId)
                    .Join(Context.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x,y) => x);
                
                var parentFolder = queryParent.FirstOrDefault();

                // The enum member's name becomes the exception message, as in every rejection in
                // this method.
                if (parentFolder == null)
                    throw new DbEntityValidationException(ExceptionEnums.VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist.ToString());

                // Whatever application code the client sent is overwritten by the parent's.
                comFolder.ComExternalApplicationCd = parentFolder.ComExternalApplicationCd;

                // Get a clean product Name;
                comFolder.Name = GetCleanValue(comFolder.Name);

                // 'Folder is 'Live' and cannot have duplicate soft deleted folders within itself
                var duplicateFolder = Context.ComFolders.AsNoTracking()
                    .FirstOrDefault(p => p.ParentFolderId == comFolder.ParentFolderId && p.Name == comFolder.Name && p.ObjectState == 1);
                // The check runs on the cleaned name, so a client name "A?B" is stored as "A:B"
                // and collides with an existing live sibling "A:B".
                if (duplicateFolder != null)
                {
                    // Binding the error to this EntityInfo and the "Name" property lets a Breeze
                    // client show it against that field; the enum name serves as both error name
                    // and message.
                    var entityError = new EFEntityError(info, ExceptionEnums.VeltevikExceptionFolderCreationFailedExistInLive.ToString(), ExceptionEnums.VeltevikExceptionFolderCreationFailedExistInLive.ToString(), "Name");

                    var errors = new List<EntityError>();
                    errors.Add(entityError);

                    throw new EntityErrorsException(ExceptionEnums.VeltevikExceptionFolderCreationFailedExistInLive.ToString(), errors);
                }


            }
            // Update Event - Log
            if (info.EntityState == EntityState.Modified)
            {
                // Folder Kind cannot be changed
                ComFolder folderDb = Context.ComFolders.AsNoTracking().First(p => p.Id == comFolder.Id);
                // folderDb is the stored row, read without tracking, so these comparisons set
                // client values against the database values before anything is applied.
                if (folderDb.FolderKind != comFolder.FolderKind)
                    { throw new Exception("FolderKind cannot be altered!");}

                if (folderDb.ObjectState != comFolder.ObjectState)
                    throw new Exception("ObjectState cannot be altered!");


                ComFolder parentFolder = null;

                // The parent is loaded on every update, not only on moves, and its Depth, IdPath
                // and NamePath drive the path rewrite below; First throws if no folder has that
                // id.
                parentFolder = Context.ComFolders.AsNoTracking().First(p => p.Id == comFolder.ParentFolderId);            


                // If folder is being moved to a new parent folder
                if (folderDb.ParentFolderId != comFolder.ParentFolderId)
                {
                    // Validate Move
                    if (folderDb.FolderKind == (int)FolderKindsEnum.Cabinet)
                    {
                        // A Cabinet can never be moved to another parent.
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    else if (folderDb.FolderKind == (int)FolderKindsEnum.Folder)
                    {
                        // A plain Folder may move only directly under a Cabinet.
                        if (parentFolder.FolderKind != (int)FolderKindsEnum.Cabinet)
                            throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    else if (folderDb.FolderKind == (int)FolderKindsEnum.DocumentClassFolder
                         || folderDb.FolderKind == (int)FolderKindsEnum.DocumentFolder)
                    {
                        // Document class and document folders may go anywhere except directly
                        // under the virtual root or a Cabinet.
                        if (parentFolder.FolderKind == (int)FolderKindsEnum.VirtualRoot
                            || parentFolder.FolderKind == (int)FolderKindsEnum.Cabinet)
                            { throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString()); }
                    }
                    else if (folderDb.FolderKind == (int)FolderKindsEnum.TemplateFolder)
                    {
                        // Template folders cannot be moved.
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    else if (folderDb.FolderKind == (int)FolderKindsEnum.TemplateFolder)
                    {
                        throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedTargetFolderIsNotValid.ToString());
                    }
                    else if (folderDb.FolderKind == (int)FolderKindsEnum.LinkFolder)
                    {
                        // Check if link is already consumed
                        var comAttribute = Context.ComAttributes.First(p => p.Name == "FOLDER LINK STATUS");
                        // First throws if the status attribute is not defined at all. A link
                        // folder with no status row for that attribute is free to move, and only
                        // the value "Linked" blocks the move.
                        var comFolderAttribute = Context.ComFolderAttributes.FirstOrDefault(q => q.ComAttributeId == comAttribute.Id && q.ComFolderId == comFolder.Id);
                        if (comFolderAttribute != null && comFolderAttribute.StringValue == "Linked")
                            throw new Exception(ExceptionEnums.VeltevikExceptionMoveFailedFolderIsLinked.ToString());

                    }
                }

                // Get a clean product Name;
                comFolder.Name = GetCleanValue(comFolder.Name);

                // Update File backing Name of Document
			    if (folderDb.Name != comFolder.Name)
			    {
                    // Conditional apply - propagate Name change through Folders and Docs
                    ComFolderHelper.ApplyFolderName(Context, comFolder);
		        }

		        // Update assigned from Folder Class
		        if (folderDb.FolderKind != comFolder.FolderKind || folderDb.ComIconId != comFolder.ComIconId)
		        {
                    // FolderKind changes already threw above, so in practice only a changed
                    // ComIconId reaches this call.
                    ComFolderHelper.ApplyFolderIcon(Context, comFolder);
		        }

                // Update assigned Document Category
                if (folderDb.ComFolderCategoryId != comFolder.ComFolderCategoryId)
                {
                    // The old category is detached using the stored row before the new one is
                    // applied, so the folder is never left holding both.
                    ComFolderHelper.DetachFolderCategory(Context, folderDb);
                    ComFolderHelper.ApplyFolderCategory(Context, comFolder);
                }

                // Flushes the tracked changes made by the helpers before the bulk update below,
                // which runs as its own statement in the database.
                Context.SaveChanges();

                // Update Hierarchy Path and Depth from changes
                if (parentFolder != null || folderDb.Name != comFolder.Name || folderDb.ComIconId != comFolder.ComIconId)
                {
                    // Descendants are read before their paths change, so the audit text can show
                    // old paths. Every IdPath ends with the id and a backslash, so prefix "1\5\"
                    // matches "1\5\9\" but not "1\50\". The same rule drives the loop check: a
                    // target whose IdPath starts with the old IdPath lies inside the moved
                    // subtree.
                    var existingFoldersFromLive = Context.ComFolders
                        .Where(x => x.Id != folderDb.Id && x.IdPath.StartsWith(folderDb.IdPath)).ToList();

                    // Circular reference - Parent cannot be placed under Child folders
                    if (parentFolder.IdPath.StartsWith(folderDb.IdPath))
                        throw new DbEntityValidationException(ExceptionEnums.VeltevikExceptionMoveFailedCausesLoop.ToString());

                    // New Depth, Path and NamePath
                    comFolder.Depth = parentFolder.Depth + 1;
                    // Example: a parent with Depth 1, IdPath "1\" and NamePath "Root\" gives
                    // folder 5 named "Docs" Depth 2, IdPath "1\5\" and NamePath "Root\Docs\".
                    comFolder.IdPath = parentFolder.IdPath + comFolder.Id.ToString() + "\\";
                    comFolder.NamePath = parentFolder.NamePath + comFolder.Name + "\\";

                    // Update all children and adjust PhPath and NamePath and Depth

                    // Ignore current modified entity.
                    info.OriginalValuesMap["Depth"] = null;
                    // Breeze writes only the properties listed in OriginalValuesMap for a modified
                    // entity. Adding these keys makes the server-computed Depth, IdPath and
                    // NamePath part of the save of comFolder.
                    info.OriginalValuesMap["IdPath"] = null;
                    info.OriginalValuesMap["NamePath"] = null;

                    // Update Descendants
                    var len = folderDb.IdPath.Length;
                    // len and len2 are the lengths of the old prefixes. Substring past them keeps
                    // each descendant's tail below this folder: old "1\5\9\" with len 4 keeps
                    // "9\", which is appended to the new IdPath.
                    var len2 = folderDb.NamePath.Length;

                    // This is a single set-based UPDATE that changes matching rows without loading
                    // them. Depth shifts by the folder's own change: moving from depth 2 to depth
                    // 1 turns a child at depth 3 into 1 + 3 - 2 = 2.
                    Context.ComFolders.Where(x => x.Id != folderDb.Id && x.IdPath.StartsWith(folderDb.IdPath))
                        .Update(x => new ComFolder
                        {
                            Depth = comFolder.Depth + x.Depth - folderDb.Depth,
                            IdPath = comFolder.IdPath  + x.IdPath.Substring(len),
                            NamePath = comFolder.NamePath  + x.NamePath.Substring(len2)
                        });

		            // Link rows and the location audit apply only to moves; a rename alone skips
		            // them.
		            if(folderDb.ParentFolderId != comFolder.ParentFolderId)
		            {
                        // Update ComFolderLink
                        ComFolderHelper.RemoveLinks(Context, (long)folderDb.ParentFolderId, comFolder.Id);
                        // Links under the old parent are removed before those under the new parent
                        // are built.
                        ComFolderHelper.PopulateLinks(Context, (long)comFolder.ParentFolderId, comFolder.Id);

                        // Old and new locations are each passed as NamePath and IdPath joined by
                        // '?', with the new parent id and, last, the old parent id.
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.FolderLocationChanged, userId, userName, 
                            null, null, 
                            null, null, 
                            null, null, 
                            comFolder.Id, null, null, null, 
                            ObjectTypesEnum.Folder, 
                            null, 
                            folderDb.NamePath + '?' + folderDb.IdPath, 
                            comFolder.ParentFolderId, 
                            null, null, 
                            null, null, 
                            comFolder.NamePath + '?' + comFolder.IdPath,  
                            folderDb.ParentFolderId);
		             }

		             // Descendant paths change on a move and on a rename, so both cases audit
		             // every descendant found before the update.
		             if(folderDb.ParentFolderId != comFolder.ParentFolderId || folderDb.Name != comFolder.Name)
		             {
			            if (existingFoldersFromLive.Count > 0)
			            {
				            // Descendant entries are attributed to the user named "System"; First
				            // throws if that user is absent.
				            var sysUser = Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");

				            // Select is lazy, so the entries are built while BulkInsert enumerates
				            // them. Each new path is derived from the old tail exactly as in the
				            // bulk update, using len2 and len.
				            var auditEntries = existingFoldersFromLive.Select(x => { 
					            var auditEntry = new ComAuditEntry
					            {
						            ActorSid = sysUser.Sid,
						            AuditDateTime = DateTimeOffset.UtcNow, // Times are always UTC
						            ComActivityTypeId = (long)ComActivityTypesEnum.FolderLocationChanged,
						            AuditObjectFolderId = x.Id,
						            AuditObjectFolderId2 = x.ParentFolderId
					            };
					            // GetDescription takes the same argument layout as AddAuditEntry,
					            // so the stored text matches entries written for the moved folder
					            // itself.
					            auditEntry.Description = GetDescription(Context.Database, ComActivityTypesEnum.FolderLocationChanged, 
						            sysUser.Sid, sysUser.UserName,  null, null, 
						            null, null, null, null, 
						            x.Id, null, null, null, ObjectTypesEnum.Folder, null, 
						            x.NamePath + '?' + x.IdPath,   x.ParentFolderId, null, null, null, null, 
						            comFolder.NamePath + x.NamePath.Substring(len2) + '?' + comFolder.IdPath + x.IdPath.Substring(len));
					            return auditEntry;
				            });

                            // All descendant entries are written in one bulk operation instead of
                            // one insert per row.
                            Context.BulkInsert(auditEntries);
			            }
		             }
                }                  

            }

            // Rejection is only by exception; this method never returns false.
            return true;
        }

        /// <summary>
        /// Only updates are handled. When RecordState changes, deactivating a SystemAdministrator
        /// is rejected, and a change to Active or InActive is audited as granting or revoking
        /// company access.
        /// </summary>
        private bool BeforeSaveComUser(ComUser comUser, EntityInfo info)
        {
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();

            // Update Event - Log
            if (info.EntityState == EntityState.Modified)
            {
                // Roles and their ComRole are eagerly included because the administrator check
                // below reads ComRole.Name on the stored user.
                var userDb = Context.ComUsers.AsNoTracking()
                    .Include("ComUserRoles")
                    .Include("ComUserRoles.ComRole")
                    .FirstOrDefault(p => p.Sid == comUser.Sid);

                if (userDb == null)
                {
                    var exception = new Exception("Specified User does not exist in the sytem");
                    throw exception;
                }

                if (userDb.RecordState != comUser.RecordState)
                {
                    var comUserRole = userDb.ComUserRoles.FirstOrDefault(p => p.ComRole.Name == "SystemAdministrator");
                    // The block applies only when the stored user holds the role and the new state
                    // is InActive; activating such a user is allowed.
                    if (comUserRole != null && comUser.RecordState == (int)UserRecordStatesEnum.InActive)
                    {
                        var exception = new Exception("Access cannot be revoed from SystemAdministrator");
                        throw exception;
                    }

                    // A change to any RecordState other than Active or InActive is saved without
                    // an audit entry.
                    if (comUser.RecordState == (int)UserRecordStatesEnum.Active)
                    {
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.GrantedCompanyAccessToTheUser, 
                            userId, 
                            userName, 
                            comUser.Sid, 
                            comUser.UserName, 
                            null, null, null, null, null, null, null,null,ObjectTypesEnum.Folder, null, null, null, null, null, null, null, null, null);
                    }

                    if (comUser.RecordState == (int)UserRecordStatesEnum.InActive)
                    {
                        AddAuditEntry(Context.Database, ComActivityTypesEnum.RevokedCompanyAccessFromTheUser,
                            userId,
                            userName, 
                            comUser.Sid, 
                            comUser.UserName, 
                            null, null, null, null, null, null, null, null, ObjectTypesEnum.Folder, null, null, null, null, null, null, null, null, null);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Both lookups run for every entity state, including deletion, so the group and the user
        /// must still exist in the database.
        /// </summary>
        private bool BeforeSaveComUserGroup(ComUserGroup comUserGroup, EntityInfo info)
        {
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();

             var gr = Context.ComGroups.AsNoTracking().FirstOrDefault(p => p.Id == comUserGroup.ComGroupId);

            if (gr == null)
            {
                var exception = new Exception("Specified group does not exist in the sytem");
                  throw exception;
            }

            var user = Context.ComUsers.AsNoTracking().FirstOrDefault(p => p.Sid == comUserGroup.ComUserSid);

            if (user == null)
            {
                var exception = new Exception("Specified group does not exist in the sytem");
                throw exception;
            }

            // Add Event
            if (info.EntityState == EntityState.Added)
            {
                // Adding a membership is always audited with the user's and group's names read
                // above.
                AddAuditEntry(Context.Database, ComActivityTypesEnum.AddedUserToGroup, userId, userName, 
                    comUserGroup.ComUserSid, user.UserName, comUserGroup.ComGroupId, gr.Name, null, null, null, null, null,null, ObjectTypesEnum.Folder, null, null, null, null, null, null, null, null, null);
            }

            // Delete
            if (info.EntityState == EntityState.Deleted)
            {
                // A deleted membership is audited only when its ToBeDeleted flag is 1; other
                // deletions pass silently.
                if (comUserGroup.ToBeDeleted == 1)
                {
                    AddAuditEntry(Context.Database, ComActivityTypesEnum.RemovedUserFromGroup, userId, userName,
                        comUserGroup.ComUserSid, user.UserName, comUserGroup.ComGroupId, gr.Name, null, null, null, null, null, null, ObjectTypesEnum.Folder, null, null, null, null, null, null, null, null, null);
                }
            }

            return true;
        }

        /// <summary>
        /// Only deletions are handled. The group, role and folder are read from the database, and
        /// First throws if any of them has already been removed.
        /// </summary>
        private bool BeforeSaveComGroupFolderRole(ComGroupFolderRole comGroupFolderRole, EntityInfo info)
        {
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();

            // Delete
            if (info.EntityState == EntityState.Deleted)
            {
                // Assume users do not have Breeze predetermined this array with exising folders
                var group = Context.ComGroups.AsNoTracking().First(p => p.Id == comGroupFolderRole.ComGroupId);
                var userFolderRole = Context.ComFolderRoles.AsNoTracking().First(p => p.Id == comGroupFolderRole.ComFolderRoleId);
                var userFolder = Context.ComFolders.AsNoTracking().First(p => p.Id == comGroupFolderRole.ComFolderId);

                // The folder's NamePath and parent id are stored in the entry, so the audit keeps
                // the location even after the folder later moves.
                AddAuditEntry(Context.Database, ComActivityTypesEnum.RevokedFolderAccessRoleFromTheGroup, userId, userName, 
                    null, null, group.Id, group.Name, userFolderRole.Id, userFolderRole.Name, userFolder.Id, userFolder.NamePath, null, null, ObjectTypesEnum.Folder, null, null, 
                    userFolder.ParentFolderId, 
                    null, null, null, null, null, null);
            }
            return true;
        }

        /// <summary>
        /// Same as the group version but for a single user: the user, role and folder are reloaded
        /// by id, and First throws if any is missing.
        /// </summary>
        private bool BeforeSaveComUserFolderRole(ComUserFolderRole comUserFolderRole, EntityInfo info)
        {
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();

            // Delete
            if (info.EntityState == EntityState.Deleted)
            {
                // Assume users do not have Breeze predetermined this array with exising folders
                var user = Context.ComUsers.AsNoTracking().First(p => p.Sid == comUserFolderRole.ComUserSid);
                var userFolderRole = Context.ComFolderRoles.AsNoTracking().First(p => p.Id == comUserFolderRole.ComFolderRoleId);
                var userFolder = Context.ComFolders.AsNoTracking().First(p => p.Id == comUserFolderRole.ComFolderId);

                AddAuditEntry(Context.Database, ComActivityTypesEnum.RevokedFolderAccessRoleFromTheUser, userId, userName, 
                    user.Sid, user.UserName, null, null, userFolderRole.Id, userFolderRole.Name, userFolder.Id, userFolder.NamePath, null, null, ObjectTypesEnum.Folder, null, null, 
                    userFolder.ParentFolderId, 
                    null, null, null, null, null, null);
            }

            return true;
        }

        /// <summary>
        /// Lookup is by Name, not Id. An update that renames a group to a name no stored group has
        /// is therefore rejected, while an unchanged name passes.
        /// </summary>
        private bool BeforeSaveComGroup(ComGroup comGroup, EntityInfo info)
        {
            var userId = System.Web.HttpContext.Current.User.Identity.GetUserId();
            var userName = System.Web.HttpContext.Current.User.Identity.GetUserName();

            // Update Event - Log
            if (info.EntityState == EntityState.Modified)
            {
                var gr = Context.ComGroups.AsNoTracking().FirstOrDefault(p => p.Name == comGroup.Name);

                if (gr == null)
                {
                    var exception = new Exception("Specified Group does not exist in the sytem");
                    throw exception;
                }
            }

            return true;
        }

        /// <summary>
        /// Each invalid file name character becomes a split point and the parts are rejoined with
        /// spaces: "a/b" gives "a b", and adjacent invalid characters leave several spaces.
        /// </summary>
        public static String GetCleanFileName(String fileName)
        {
            var invalids = System.IO.Path.GetInvalidFileNameChars();
            var newName = String.Join(" ", fileName.Trim().Split(invalids));
            return newName.Trim();
        }

        /// <summary>The name up to its last dot, as the task memo texts show a task: "Report.task" gives "Report";
        /// a name without a dot is used whole.</summary>
        public static string GetNameWithoutExtension(string name) =>
            name.Contains(".") ? name.Substring(0, name.LastIndexOf(".")) : name;

        /// <summary>
        /// Names are kept free of the backslash that separates NamePath segments and of the '?'
        /// that joins NamePath and IdPath in audit text: "A\B?" becomes "A/B:". A null value is
        /// returned as null.
        /// </summary>
        public static string GetCleanValue (string value)
        {
            if (value != null)
            {
                var newValue = value.Trim().Replace("?",":").Replace(@"\", "/");
                return newValue.Trim();
            }
            else
            {
                return value;
            }

        }

        /// <summary>
        /// With pattern "Inv-[Client]" and Client "Acme", the literal "Inv-" is appended, then the
        /// Client attribute's value, then any trailing text, then the extension's Name. An absent
        /// or null attribute value contributes nothing. The result is always passed through
        /// GetCleanFileName.
        /// </summary>
        public static string GetDocumentNameFromPattern(CompanyDbContext dbContext, ComDocumentClass comDocumentClass, ComDocument comDocument)
        {
            // If there is a naming pattern - then apply it else just use the Name
            string documentName = null;
            if (comDocumentClass.FileNamingPattern != null && comDocumentClass.FileNamingPattern != "")
            {
                var comDateFormat = dbContext.ComSystemSettings.First(p => p.Id == (long)ComSystemSettingsEnum.DateFormat);
                var comStringFormat = dbContext.ComSystemSettings.First(p => p.Id == (long)ComSystemSettingsEnum.TimeFormat);

                var valuesToReplace = comDocumentClass.FileNamingPattern;
                // documentName starts as null, and concatenating null with a string yields the
                // string, so the first append needs no special case.
                var idxStart = valuesToReplace.IndexOf("[");

                // Each pass appends the literal text before the next "[", reads the token up to
                // the first "]", and drops everything through that "]" from the remainder.
                while (idxStart > -1)
                {
                    documentName = documentName + valuesToReplace.Substring(0, idxStart);

                    var idxEnd = valuesToReplace.IndexOf("]");

                    var token = valuesToReplace.Substring(idxStart + 1, idxEnd - idxStart - 1);

                    valuesToReplace = valuesToReplace.Substring(idxEnd + 1);

                    // Lookup Attribute By Name
                    var comAttribute = dbContext.ComAttributes.First(p => p.Name == token);

                    // Values come from the document's in-memory attribute collection, so they
                    // reflect unsaved client changes, matched by the attribute id found by name.
                    var comDocumentAttribute = comDocument.ComDocumentAttributes.FirstOrDefault(p => p.ComAttributeId == comAttribute.Id);

                    if (comDocumentAttribute != null)
                    {
                        // Retrieve folder Format preferences
                        if (comAttribute != null)
                        {
                            // Look at Datatype
                            if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                            {
                                if (comDocumentAttribute.DateTimeValue.HasValue)
                                {
		                            // Dates use the DateFormat system setting's VariableValue as a
		                            // .NET format string.
		                            documentName  = documentName + comDocumentAttribute.DateTimeValue.Value.ToString(comDateFormat.VariableValue);
                                }

                            }
                            else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                            {
                                if (comDocumentAttribute.StringValue != null)
                                {
                                    documentName = documentName + comDocumentAttribute.StringValue;
                                }
                            }
                            else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Integer)
                            {
                                if (comDocumentAttribute.IntegerValue.HasValue)
                                {
                                    // Integers use their default ToString, so 42 appears as "42".
                                    documentName = documentName + comDocumentAttribute.IntegerValue.ToString();
                                }
                            }
                            else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                            {
                                if (comDocumentAttribute.BooleanValue.HasValue)
                                {
                                    // Booleans render as "True" or "False".
                                    documentName = documentName + comDocumentAttribute.BooleanValue.Value.ToString();
                                }
                            }
                        }

                    }

                    idxStart = valuesToReplace.IndexOf("[");
                }

                // Text after the last "]" is appended as it stands.
                documentName = documentName + valuesToReplace;

                // Get Format
                var comDocumentExtension = dbContext.ComDocumentExtensions.First(p => p.Id == comDocument.ComDocumentExtensionId);
                // The extension's Name is appended directly, with no separator added.
                documentName = documentName + comDocumentExtension.Name;

            }
            else
            {
                // Without a pattern the document keeps its own Name, which is still cleaned below.
                documentName = comDocument.Name;
            }

            // File Name issues may exist, so resolve the document name issues
            documentName = GetCleanFileName(documentName);

            return documentName;
        }

        /// <summary>
        /// Instance form that supplies the repository's own Context to the static builder.
        /// </summary>
        public string GetDocumentNameFromNamePattern(ComDocumentClass comDocumentClass, ComDocument comDocument)
        {
            return GetDocumentNameFromPattern(Context, comDocumentClass, comDocument);
        }
    }
}
