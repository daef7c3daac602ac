/*
 * Keeps folder metadata in the company database in step with folder changes: the per-folder
 * attribute rows (name, colour, category and lifecycle fields), the ComFolderLines rows that pair
 * each folder with the folders on its IdPath, and the audit entries. ApplyFolderName,
 * ApplyFolderIcon and ApplyFolderCategory add or edit attribute rows on the tracked context and
 * leave saving to the caller. They read the acting user from HttpContext.Current, so they need a
 * live web request. The bulk and batch calls (BulkInsert, BulkUpdate, BulkDelete, Delete, Update)
 * write to the database directly, outside the change tracker. When a non-template folder gets a
 * category, ApplyFolderCategory rewrites the paths of some folders below it and gives them link
 * rows through PopulateLinks and attribute rows through the list form of
 * PopulateComFolderAttributes; UnarchiveFolder relies on SetFolderAttribute to reset lifecycle
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using Microsoft.AspNet.Identity;
using Z.BulkOperations;
using Z.EntityFramework.Extensions;
using Z.EntityFramework.Plus;

namespace AppUow.Helpers
{
    /// <summary>
    /// Folder attributes are stored as rows keyed by ComFolderId and ComAttributeId, where the
    /// attribute is found by its name, such as "FOLDER NAME". Most lookups use First, so a missing
    /// attribute definition throws InvalidOperationException.
    /// </summary>
    public static class ComFolderHelper
    {
        /// <summary>
        /// Adds or updates the "FOLDER NAME" row for the folder, then writes a
        /// FolderLocationChanged audit entry if the name differs from the one stored in the
        /// database. The folder must already exist in the database, because the old row is read
        /// back with First.
        /// </summary>
        public static void ApplyFolderName(CompanyDbContext context, ComFolder comFolder)
        {
            // Read untracked because only its Id is needed to find or build the folder's attribute
            // row.
            var comAttribute = context.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER NAME");
            var comFolderAttribute = context.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

            // IF it's not there THEN: populate and attach it.

            if (comFolderAttribute == null)
            {
                // A new row takes the raw Name, while the update branch below stores the value
                // passed through GetCleanValue.
                comFolderAttribute = new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = comFolder.Id,
                    StringValue = comFolder.Name
                };
                // Only attached here; the insert happens when the caller calls SaveChanges.
                context.ComFolderAttributes.Add(comFolderAttribute);
            }

            // IF it is there THEN: update the value.
            else
            {
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(comFolder.Name);
            }

            // Set variables for the audit entry

            var userSid = HttpContext.Current.User.Identity.GetUserId();
            // Both values come from the current request's identity, so calling this outside a web
            // request fails on HttpContext.Current.
            var userName = HttpContext.Current.User.Identity.GetUserName();

            // ToLower makes the check case-insensitive, so the two reserved root names, in any
            // casing, never produce an audit entry.
            if ((comFolder.Name.ToLower() != "virtual root") && (comFolder.Name.ToLower() != "nordetra"))
            { 
                // Untracked so the database values are returned rather than the in-memory
                // ComFolder that already holds the new name.
                var oldComFolder = context.ComFolders.AsNoTracking().First(p => p.Id == comFolder.Id);

                if (oldComFolder.Name != comFolder.Name) 
                {
                    // Assumes NamePath ends with a backslash and holds at least one more;
                    // otherwise LastIndexOf returns -1 and Substring throws. For "Root\A\Old\"
                    // this line gives "Root\A\Old" and the next line gives "Root\A".
                    var previousParentNamePath = comFolder.NamePath.Substring(0, comFolder.NamePath.LastIndexOf("\\", StringComparison.Ordinal));
                    previousParentNamePath = previousParentNamePath.Substring(0, previousParentNamePath.LastIndexOf("\\", StringComparison.Ordinal));
                    // For the example, with Name "New" this yields "Root\A\New\": the parent path
                    // with the current name put in place of the last segment.
                    var previousNamePath = previousParentNamePath + "\\" + comFolder.Name + "\\";

                    // Each value is a name path and an id path joined by '?', the first from the
                    // stored row and the second built from the current name.
                    CompanyRepository.AddAuditEntry(context.Database, 
                    ComActivityTypesEnum.FolderLocationChanged,
                    actorUserSid: userSid,
                    actorName: userName,
                    auditObjectFolderId: comFolder.Id,
                    value: (oldComFolder.NamePath + '?' + oldComFolder.IdPath),
                    auditObjectFolderId2: comFolder.ParentFolderId,
                    value1: (previousNamePath + '?' + comFolder.IdPath));
                }
            }
        }

        /// <summary>
        /// Deletes every link from any folder above parentFolderId (itself included, through the
        /// self row the string overload of PopulateLinks adds) to any folder in the subtree under
        /// childFolderId. Example with path 1\2\3\ and folder 4 under 3, called with (2, 3):
        /// ancestors {1, 2}, subtree {3, 4}, so (1,3), (1,4), (2,3) and (2,4) go, while (3,4) and
        /// each self row stay.
        /// </summary>
        public static void RemoveLinks(this CompanyDbContext context, long parentFolderId, long childFolderId )
        {
            // Left as IQueryable, like the next query, so both sets become subqueries of the
            // delete and are never loaded into memory.
            var parentFolderIds = context.ComFolderLines
                .Where(p => p.ChildFolderId == parentFolderId)
                .Select(q => q.ParentFolderId);

            var childFolderIds = context.ComFolderLines
                .Where(p => p.ParentFolderId == childFolderId)
                .Select(q => q.ChildFolderId);

            var query = context.ComFolderLines.Where(
                p => parentFolderIds.Contains(p.ParentFolderId) &&
                     childFolderIds.Contains(p.ChildFolderId));

            // BulkDelete runs against the database directly; SaveChanges afterwards only flushes
            // other pending tracked changes.
            context.BulkDelete(query);
            context.SaveChanges();
        }

        /// <summary>
        /// Adds the links RemoveLinks takes away: every folder above parentFolderId (itself
        /// included) is paired with every folder in the subtree under childFolderId. Example:
        /// parent path 1\5\ and subtree {3, 4} under 3 give (1,3), (1,4), (5,3) and (5,4). If
        /// either set is empty, nothing is inserted.
        /// </summary>
        public static void PopulateLinks(this CompanyDbContext context, long parentFolderId, long childFolderId)
        {
            // Both lists are loaded with ToList, so each set is read once before any insert
            // starts, not queried again on each pass of the loop.
            var parentFolderIds = context.ComFolderLines
                .Where(p => p.ChildFolderId == parentFolderId)
                .Select(q => q.ParentFolderId)
                .ToList();

            var childFolderIds = context.ComFolderLines
                .Where(p => p.ParentFolderId == childFolderId)
                .Select(q => q.ChildFolderId)
                .ToList();

            // One BulkInsert per ancestor, each holding one row for every id in childFolderIds.
            foreach (var tmpParentFolderId in parentFolderIds)
            {
                var comFolderLinks =
                    childFolderIds
                        .Select(x => new ComFolderLine
                        {
                            ParentFolderId = tmpParentFolderId,
                            ChildFolderId = x
                        });

                context.BulkInsert(comFolderLinks);
            }
            context.SaveChanges();
        }


        /// <summary>
        /// Builds every link of one folder from its IdPath, which must end with a single backslash.
        /// Example: "1\5\9\" becomes ids [1, 5, 9] and rows (1,9), (5,9), (9,9), the last one
        /// linking the folder to itself.
        /// </summary>
        public static void PopulateLinks(this CompanyDbContext context, string idPath)
        {
            // Drops the trailing separator before splitting; an empty idPath makes Substring
            // throw, and a leading or doubled backslash leaves an empty part that long.Parse
            // rejects with FormatException.
            var tmpIdPath = idPath.Substring(0, idPath.Length - 1).Split('\\');

            var parentFolderIds = tmpIdPath.Select(long.Parse).ToList();

            // The last id on the path is the folder itself and becomes the child of every row,
            // including its own.
            var currentFolderId = parentFolderIds[parentFolderIds.Count - 1];

            var comFolderLinks =
                parentFolderIds
                    .Select(x => new ComFolderLine
                    {
                        ParentFolderId = x,
                        ChildFolderId = currentFolderId
                    });

            // Written directly in batches of 500 rows, with no SaveChanges needed.
            context.BulkInsert(comFolderLinks, options => { options.BatchSize = 500; });
        }

        /// <summary>
        /// Runs a separate BulkInsert for each folder's IdPath; an empty list does nothing.
        /// </summary>
        public static void PopulateLinks(this CompanyDbContext context, List<ComFolder> comFolders)
        {
            foreach (var comFolder in comFolders)
            {
                PopulateLinks(context, comFolder.IdPath);
            }
        }

        /// <summary>
        /// Checks the folder's category, adds or updates its "FOLDER CATEGORY" row with an audit
        /// entry, and then, for folders that are not template folders, rewrites the paths of some
        /// folders under it, gives them link rows and a full set of attribute rows.
        /// </summary>
        public static void ApplyFolderCategory(this CompanyDbContext context, ComFolder comFolder)
        {
            // Validate that the new Folder Category exists and is active.
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();

            var comFolderCategory =
                context.ComFolderCategories.FirstOrDefault(p => (p.Id == comFolder.ComFolderCategoryId));

            // A missing category and an inactive one throw the same message, so callers cannot
            // tell them apart by the text.
            if (comFolderCategory == null)
            {
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderCategoryDoesNotExist.ToString());
            }

            if (!comFolderCategory.IsActive)
            {
                throw new Exception(ExceptionEnums.VeltevikExceptionFolderCategoryDoesNotExist.ToString());
            }

            var comAttribute = context.ComAttributes.AsNoTracking().First(p => (p.Name == "FOLDER CATEGORY"));

            // Attempt to refetch the ComFolderAttribute using the ComAttributeId

            var comFolderAttribute =
                context.ComFolderAttributes.FirstOrDefault(
                    p => (p.ComFolderId == comFolder.Id && 
                          (p.ComAttributeId == comAttribute.Id)));

            // IF it's not there THEN: populate and attach it.

            if (comFolderAttribute == null)
            {
                // A new row for a template folder holds the fixed text "TEMPLATE FOLDER"; the
                // update branch below always writes the category name, whatever the folder kind.
                comFolderAttribute = new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = comFolder.Id,
                    StringValue = comFolder.FolderKind == (int) FolderKindsEnum.TemplateFolder ? "TEMPLATE FOLDER" : comFolderCategory.Name
                };
                context.ComFolderAttributes.Add(comFolderAttribute);

                if ((comFolder.Name.ToLower() != "virtual root") && (comFolder.Name.ToLower() != "nordetra"))
                {
                    CompanyRepository.AddAuditEntry(context.Database,
                        ComActivityTypesEnum.UpdatedFolderAttribute,
                        actorUserSid: userSid, 
                        actorName:userName,
                        auditObjectFolderId: comFolder.Id,
                        auditObjectFolderName: comFolder.Name,
                        property: comAttribute.Name,
                        value: comFolderAttribute.StringValue);
                }

            }

            // IF it is there THEN: update the value.
            else
            {
                // The old value is kept so the audit entry below is written only when the stored
                // text actually changes.
                var tmpValue = comFolderAttribute.StringValue;
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(comFolderCategory.Name);

                if ((comFolder.Name.ToLower() != "virtual root") && (comFolder.Name.ToLower() != "nordetra") &&
                    (tmpValue != comFolderAttribute.StringValue))
                {
                    CompanyRepository.AddAuditEntry(context.Database,
                        ComActivityTypesEnum.UpdatedFolderAttribute,
                        actorUserSid: userSid,
                        actorName: userName,
                        auditObjectFolderId: comFolder.Id,
                        auditObjectFolderName: comFolder.Name,
                        property: comAttribute.Name,
                        value: comFolderAttribute.StringValue);
                }
            }

            // Everything below runs only for folders that are not template folders, and writes to
            // the database directly with bulk calls.
            if (comFolder.FolderKind != (int)FolderKindsEnum.TemplateFolder)
            {
                var templateFolders =
                    context.ComTemplateFolders.AsNoTracking()
                        .Include("SubFolders")
                        .Where(
                            p =>
                                (p.ComFolderCategoryId == comFolder.ComFolderCategoryId))
                        .OrderBy(q => q.Depth).ToList();

                var comFolderTemplateId =
                    context.ComFolderCategories.AsNoTracking()
                        .First(p => p.Name == "TEMPLATE FOLDER")
                        .Id;

                // Taken once so every attribute row made for these subfolders carries the same
                // creation time.
                var folderCreationDateTimeOffset = DateTimeOffset.UtcNow;
                // The folders rebuilt below are credited to the "System" user rather than the
                // request user; First throws if that user is missing.
                var systemUser = context.ComUsers.First(p => p.UserName == "System");


                // Refetch folders in the namepath...

                var subFolders = context.ComFolders.AsNoTracking()
                    .Where(
                        p =>
                            p.Id != comFolder.Id &&
                            p.NamePath.StartsWith(comFolder.NamePath)).OrderBy(p => p.Depth).ToList();

                // Filter out the top level folders...

                subFolders = subFolders.Where(p => !(p.NamePath.EndsWith("\\" + p.Name + "\\"))).ToList();

                // IF the set of folders DOES contain subfolders THEN: rebuild their paths to match the new structure.


                if (subFolders.Count > 0)
                {
                    // The list is sorted by Depth, so a folder with lower Depth is rewritten
                    // first; when a later folder finds it as its parent, it reads that folder's
                    // already rewritten NamePath and IdPath.
                    foreach (var x in subFolders)
                    {
                        // Example for NamePath "A\B\C\": tmpNamePath is "A\B\C", tmpName becomes
                        // "C\" and then "C", and parentNamePath is "A\B\".
                        var tmpNamePath = x.NamePath.Substring(0, x.NamePath.LastIndexOf("\\", StringComparison.Ordinal));
                        var tmpName = x.NamePath.Substring((tmpNamePath.LastIndexOf("\\") + 1));
                        tmpName = tmpName.Substring(0, tmpName.Length - 1);
                        var parentNamePath = tmpNamePath.Substring(0, tmpNamePath.LastIndexOf("\\", StringComparison.Ordinal) + 1);

                        // The parent is looked for only among the filtered subfolders, by matching
                        // the current NamePath.
                        var result = subFolders.FirstOrDefault(p => p.NamePath == parentNamePath);

                        x.Name = tmpName;

                        // Get the parent folder...

                        if (result != null)
                        {
                            // With a parent in the list, the folder moves under it: its parent id
                            // changes and both paths extend the parent's.
                            x.NamePath = result.NamePath + x.Name + "\\";
                            x.ParentFolderId = result.Id;

                            x.IdPath = result.IdPath + x.Id + "\\";
                        }
                        else
                        {
                            // With no parent in the list, the paths hang directly under comFolder;
                            // ParentFolderId stays as it was.
                            x.NamePath = comFolder.NamePath + x.Name + "\\";
                            x.IdPath = comFolder.IdPath + x.Id + "\\";
                        }
                        // Adds the link rows for the rewritten IdPath straight away, before the
                        // folder row itself is updated below.
                        ComFolderHelper.PopulateLinks(context, x.IdPath);
                    }

                    // The folders were read untracked, so BulkUpdate is what writes the new Name,
                    // NamePath, ParentFolderId and IdPath.
                    context.BulkUpdate(subFolders);


                    // Adds one ComFolderLive row per rewritten folder, keyed by the folder id.
                    var folderLiveList = subFolders.Select(x => new ComFolderLive
                    {
                        Id = x.Id
                    });

                    context.BulkInsert(folderLiveList);

                    #region Audit Folder Moved

                    // The row's activity type and actor come from the request user, while its
                    // Description is built by GetDescription as a CreatedFolder entry for the
                    // System user with the new name path and id path.
                    var comAuditEntryList =
                        subFolders.Select(
                            x =>
                            {
                                var tmp = new ComAuditEntry
                                {
                                    ActorSid = userSid,
                                    AuditDateTime = DateTimeOffset.UtcNow,
                                    ComActivityTypeId = (int) ComActivityTypesEnum.UpdatedFolderAttribute,
                                    AuditObjectFolderId = x.Id,
                                    AuditObjectFolderId2 = x.ParentFolderId
                                };

                                tmp.Description =
                                    CompanyRepository.GetDescription(context.Database,
                                        ComActivityTypesEnum.CreatedFolder, systemUser.Sid, systemUser.UserName,
                                        auditObjectFolderId:
                                            x.Id,
                                        auditObjectFolderName:
                                            x.Name, value: (x.NamePath + '?' + x.IdPath));
                                return tmp;
                            });
                    context.BulkInsert(comAuditEntryList);

                    #endregion 

                    // Trigger update of attributes as well.
                    ComFolderHelper.PopulateComFolderAttributes(context, subFolders, folderCreationDateTimeOffset,
                        systemUser.Sid, systemUser.UserName);
                }
            }



        }


        /// <summary>
        /// Adds or updates the "FOLDER COLOUR" row from ComIconId, writing an audit entry for a new
        /// row or a changed value, or removes the row in the else branch.
        /// </summary>
        public static void ApplyFolderIcon(CompanyDbContext context, ComFolder comFolder)
        {
            // Set variables for the audit entry
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();

            var comAttribute = context.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER COLOUR");

            // If it's a Shared Folder or a TemplateFolder THEN: don't use an icon.
            if ((comFolder.FolderKind != (int)FolderKindsEnum.SharedFolder) && (comFolder.FolderKind != 9) || (comFolder.FolderKind == (int)FolderKindsEnum.SharedFolder) )
            {
                // ComIconId is cast to IconsEnum; its ToString is the member name, or the number
                // as text when no member has that value.
                var icon = (IconsEnum)comFolder.ComIconId;

                // Attempt to fetch the ComFolderAttribute using the ComAttributeId

                var comFolderAttribute =
                    context.ComFolderAttributes.FirstOrDefault(
                        p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

                // IF it's not there THEN: populate and attach it.

                if (comFolderAttribute == null)
                {
                    comFolderAttribute = new ComFolderAttribute
                    {
                        ComAttributeId = comAttribute.Id,
                        ComFolderId = comFolder.Id,
                        StringValue = icon.ToString()
                    };
                    context.ComFolderAttributes.Add(comFolderAttribute);

                    if ((comFolder.Name.ToLower() != "virtual root") && (comFolder.Name.ToLower() != "nordetra"))
                    {
                        CompanyRepository.AddAuditEntry(context.Database,
                            ComActivityTypesEnum.UpdatedFolderAttribute, 
                            actorUserSid: userSid, 
                            actorName: userName, 
                            auditObjectFolderId: comFolder.Id, 
                            auditObjectFolderName:comFolder.Name,
                            property:comAttribute.Name,
                            value: comFolderAttribute.StringValue);
                    }

                }

                    // IF it is there THEN: update the value.
                else
                {
                    var tmpValue = comFolderAttribute.StringValue;
                    comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(icon.ToString());

                    if ((comFolder.Name.ToLower() != "virtual root") && (comFolder.Name.ToLower() != "nordetra") &&
                        (tmpValue != comFolderAttribute.StringValue))
                    {
                        CompanyRepository.AddAuditEntry(context.Database,
                            ComActivityTypesEnum.UpdatedFolderAttribute,
                            actorUserSid: userSid, 
                            actorName: userName,
                            auditObjectFolderId: comFolder.Id,
                            auditObjectFolderName: comFolder.Name,
                            property: comAttribute.Name,
                            value: comFolderAttribute.StringValue);
                    }

                }
            }
            else
            {
                // If this is a TemplateFolder or a SharedFolder THEN: delete any color attribute

                var comFolderAttribute =
                    context.ComFolderAttributes.FirstOrDefault(
                        p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);
                // Removal is only attached to the context and takes effect at the caller's
                // SaveChanges.
                if (comFolderAttribute != null)
                {
                    context.ComFolderAttributes.Remove(comFolderAttribute);
                }
            }
        }


        /// <summary>
        /// Goes through the direct children of comFolder and, for each template-folder child,
        /// either turns it into a plain "Unclassified" folder if it still holds anything, or
        /// deletes it. Non-template children are left unchanged, and comFolder itself is not
        /// modified here.
        /// </summary>
        public static void DetachFolderCategory(CompanyDbContext context, ComFolder comFolder)
        {
            var systemUser = context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
            // First throws if the "Unclassified" category or the "FOLDER CATEGORY" attribute on
            // the next line does not exist.
            var comFolderCategory = context.ComFolderCategories.First(p => p.Name == "Unclassified");
            var folderCategoryAttribute = context.ComAttributes.First(p => p.Name == "FOLDER CATEGORY");

            #region Unpin the FolderCategory from all the subFolders

            var subFolders = context.ComFolders.Where(p => p.ParentFolderId == comFolder.Id).ToList();

            foreach (var subFolder in subFolders)
            {


                if (subFolder.FolderKind == (int) FolderKindsEnum.TemplateFolder)
                {
                    // Recursing first means template folders deeper down are handled, and any
                    // deletions saved, before this child's own content checks run, so an emptied
                    // subtree no longer counts as children.
                    DetachFolderCategory(context, subFolder);

                    var hasChildren = context.ComFolders.Any(p => p.ParentFolderId == subFolder.Id);
                    var hasDocuments = context.ComDocuments.Any(p => p.ComFolderId == subFolder.Id);
                    var hasNotes = context.ComNotes.Any(p => p.ComFolderId == subFolder.Id);
                    var hasReminders = context.ComReminders.Any(p => p.ComFolderId == subFolder.Id);

                    // The single | evaluates all four queries; any of children, documents, notes
                    // or reminders keeps the folder and converts it.
                    if (hasChildren | hasDocuments | hasNotes | hasReminders)
                    {
                        // Detach...
                        subFolder.ComFolderCategoryId = comFolderCategory.Id;
                        subFolder.FolderKind = (int) FolderKindsEnum.Folder;

                        // First throws if the converted folder has no "FOLDER CATEGORY" row.
                        var subFolderCategoryAttribute =
                            context.ComFolderAttributes.First(
                                p => p.ComFolderId == subFolder.Id && p.ComAttributeId == folderCategoryAttribute.Id);

                        subFolderCategoryAttribute.StringValue = "Unclassified";
                        // The reserved-name check looks at the parent comFolder, not at the
                        // converted child.
                        if ((comFolder.Name.ToLower() != "virtual root") && (comFolder.Name.ToLower() != "nordetra"))
                        { 
                            // Changes in this branch are tracked only, so they reach the database
                            // at a later SaveChanges in this loop or at the caller's.
                            CompanyRepository.AddAuditEntry(context.Database,
                                              ComActivityTypesEnum.UpdatedFolderAttribute,
                                              systemUser.Sid, systemUser.UserName,
                                              auditObjectFolderId: subFolder.Id,
                                              auditObjectFolderName: subFolder.Name,
                                              property:folderCategoryAttribute.Name,
                                              value: subFolderCategoryAttribute.StringValue,
                                              auditObjectFolderId2: subFolder.ParentFolderId);
                        }
                    }
                    else
                    {
                        // Delete...
                        var deleteLinks =
                            context.ComFolderLines.Where(p => p.ChildFolderId == subFolder.Id);
                        // Delete runs as a batch statement straight away and removes every link
                        // that has this folder as its child.
                        deleteLinks.Delete();

                        // First throws if the folder has no ComFoldersLive row.
                        var comFolderLive = context.ComFoldersLive.First(p => p.Id == subFolder.Id);
                        context.ComFoldersLive.Remove(comFolderLive);

                        context.ComFolders.Remove(subFolder);
                        // Saved at once so that the queries checking the next folders, and the
                        // caller's checks after a recursive call, see the deletion.
                        context.SaveChanges();
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Inserts a full set of attribute rows for every folder in the list, plus audit entries
        /// for colour and category, all by direct bulk inserts. Existing rows are not checked, so
        /// calling this for folders that already have attributes adds a second set.
        /// </summary>
        public static void PopulateComFolderAttributes(this CompanyDbContext companyDbContext, List<ComFolder> comFolderList, DateTimeOffset comFolderCreationDateTime, string userSid, string userName)
        {
            // Attempt to fetch the ComAttribute using its name
            var comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER NAME");
            

            // populate and attach it.

            var comFolderAttribute =
                comFolderList
                    .Select(x => new ComFolderAttribute
                    {
                        ComAttributeId = comAttribute.Id,
                        ComFolderId = x.Id,
                        StringValue = x.Name
                    });
            // Each Select is lazy and captures the comAttribute variable, not its value; the
            // insert must run before comAttribute is reassigned, or the rows would take the next
            // attribute's id.
            companyDbContext.BulkInsert(comFolderAttribute);


            // ICON
            comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER COLOUR");

            // Colour rows use the same enum name text as ApplyFolderIcon.
            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id,
                    StringValue = ((IconsEnum)x.ComIconId).ToString()
                });

            companyDbContext.BulkInsert(comFolderAttribute);


            // Enumerated while comAttribute still refers to "FOLDER COLOUR", so each description
            // names that attribute.
            var comAuditEntryList =
                comFolderList.Select(
                    x =>
                    {
                        var tmp = new ComAuditEntry
                        {
                            ActorSid = userSid,
                            AuditDateTime = DateTimeOffset.UtcNow,
                            ComActivityTypeId = (int) ComActivityTypesEnum.UpdatedFolderAttribute,
                            AuditObjectFolderId = x.Id
                        };

                        tmp.Description =
                            CompanyRepository.GetDescription(companyDbContext.Database,
                                ComActivityTypesEnum.UpdatedFolderAttribute, userSid,
                                userName, auditObjectFolderId:
                                    x.Id,
                                auditObjectFolderName:
                                    x.Name, property: comAttribute.Name,
                                value: ((IconsEnum)x.ComIconId).ToString());
                        return tmp;
                    });
            companyDbContext.BulkInsert(comAuditEntryList);



            // FOLDER CATEGORY
            comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER CATEGORY");

            // The category name is read with its own query per folder, here and again in the audit
            // entries below; a folder whose ComFolderCategoryId matches no category makes First
            // throw.
            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id,
                    StringValue = companyDbContext.ComFolderCategories.First(p => p.Id == x.ComFolderCategoryId).Name
                });

            companyDbContext.BulkInsert(comFolderAttribute);

            // Audit

            comAuditEntryList =
                comFolderList.Select(
                    x =>
                    {
                        var tmp = new ComAuditEntry
                        {
                            ActorSid = userSid,
                            AuditDateTime = DateTimeOffset.UtcNow,
                            ComActivityTypeId = (int) ComActivityTypesEnum.UpdatedFolderAttribute,
                            AuditObjectFolderId = x.Id
                        };

                        tmp.Description =
                            CompanyRepository.GetDescription(companyDbContext.Database,
                                ComActivityTypesEnum.UpdatedFolderAttribute, userSid,
                                userName, auditObjectFolderId:
                                    x.Id,
                                auditObjectFolderName:
                                    x.Name, property: comAttribute.Name,
                                value:companyDbContext.ComFolderCategories.First(p => p.Id == x.ComFolderCategoryId).Name);
                        return tmp;
                    });
            companyDbContext.BulkInsert(comAuditEntryList);


            // FOLDER CREATION DATE
            comAttribute =
                companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER CREATION DATE");

            // Every folder gets the one creation time passed in, not a time of its own.
            comFolderAttribute =
                comFolderList
                    .Select(
                        x =>
                            new ComFolderAttribute
                            {
                                ComAttributeId = comAttribute.Id,
                                ComFolderId = x.Id,
                                DateTimeValue = comFolderCreationDateTime
                            });
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER CREATED BY
            comAttribute =
                companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER CREATED BY");

            comFolderAttribute =
                comFolderList
                    .Select(
                        x =>
                            new ComFolderAttribute
                            {
                                ComAttributeId = comAttribute.Id,
                                ComFolderId = x.Id,
                                StringValue = userName
                            });
            companyDbContext.BulkInsert(comFolderAttribute);

            // FOLDER ID
            comAttribute =
                companyDbContext.ComAttributes.First(p => p.Name == "FOLDER ID");

            comFolderAttribute =
                comFolderList
                    .Select(
                        x =>
                            new ComFolderAttribute
                            {
                                ComAttributeId = comAttribute.Id,
                                ComFolderId = x.Id,
                                IntegerValue = x.Id
                            });
            // Stores the folder's own Id as an integer attribute value.
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER DELETION DATE
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER DELETION DATE");

            // The deletion, restoration and archival rows here and below are created without a
            // value, so every folder has a row for them from the start.
            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                   ComAttributeId = comAttribute.Id,
                   ComFolderId = x.Id

                });
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER DELETED BY
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER DELETED BY");

            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id
                });
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER RESTORATION DATE
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER RESTORATION DATE");

            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id
                });
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER RESTORED BY
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER RESTORED BY");

            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id
                });
            companyDbContext.BulkInsert(comFolderAttribute);




            // FOLDER ARCHIVAL DATE
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER ARCHIVAL DATE");

            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id
                });
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER ARCHIVED BY
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER ARCHIVED BY");

            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id
                });
            companyDbContext.BulkInsert(comFolderAttribute);

            // FOLDER HAS NOTES
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER HAS NOTES");

            // Every folder starts with no notes, whatever it holds.
            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id,
                    BooleanValue = false
                });
            companyDbContext.BulkInsert(comFolderAttribute);


            // FOLDER STATUS
            comAttribute = companyDbContext.ComAttributes.First(p => p.Name == "FOLDER STATUS");

            // Status text is the ObjectStatesEnum member name in upper case, such as "LIVE" for
            // Live.
            comFolderAttribute = comFolderList
                .Select(x => new ComFolderAttribute
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = x.Id,
                    StringValue = ((ObjectStatesEnum)x.ObjectState).ToString().ToUpper()
                });
            companyDbContext.BulkInsert(comFolderAttribute);
        }

        /// <summary>
        /// Gives one folder its attribute rows: name, colour and category through the Apply
        /// methods, then the lifecycle rows added to the context for the caller to save.
        /// ApplyFolderCategory can throw on a missing or inactive category before any lifecycle row
        /// is added.
        /// </summary>
        public static void PopulateComFolderAttributes(this CompanyDbContext companyDbContext, ComFolder comFolder, DateTimeOffset comFolderCreationDateTime, string userSid, string userName)
        {

            ApplyFolderName(companyDbContext, comFolder);
            ApplyFolderIcon(companyDbContext, comFolder);
            ApplyFolderCategory(companyDbContext, comFolder);

            // All eleven attribute ids are then fetched in one query instead of one query per
            // name.
            var fieldValues = new[]  // optimisation...
            {
                "FOLDER CREATION DATE",
                "FOLDER CREATED BY",
                "FOLDER ID",
                "FOLDER DELETION DATE",
                "FOLDER DELETED BY",
                "FOLDER RESTORATION DATE",
                "FOLDER RESTORED BY",
                "FOLDER ARCHIVAL DATE",
                "FOLDER ARCHIVED BY",
                "FOLDER HAS NOTES",
                "FOLDER STATUS"
            };
            // Keys are compared in upper case on both sides, so definitions stored in any casing
            // are found; two names equal apart from case make ToDictionary throw, and a missing
            // definition makes the indexer throw KeyNotFoundException.
            var upperAttributeNames = fieldValues.Select(name => name.ToUpper()).ToList();
            var typesPerFieldValue =
                companyDbContext.ComAttributes.Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                    .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

            var comFolderAttribute = new List<ComFolderAttribute>();

            comFolderAttribute.Add(new ComFolderAttribute
            {
                ComAttributeId = typesPerFieldValue["FOLDER CREATION DATE"],
                ComFolderId = comFolder.Id,
                DateTimeValue = comFolderCreationDateTime
            });
            // The folder entity gets the same creation time and creator as its attribute rows, so
            // the two stay equal.
            comFolder.CreatedDatetime = comFolderCreationDateTime;

            comFolderAttribute.Add(new ComFolderAttribute
            {
                ComAttributeId = typesPerFieldValue["FOLDER CREATED BY"],
                ComFolderId = comFolder.Id,
                StringValue = userName
            });
            comFolder.CreatedBy = userName;

            comFolderAttribute.Add(new ComFolderAttribute
            {
                ComAttributeId = typesPerFieldValue["FOLDER ID"],
                ComFolderId = comFolder.Id,
                IntegerValue = comFolder.Id
            });


            // Folder kinds 1 and 6 get only the creation date, creator and id rows; every other
            // kind also gets the eight rows below.
            if ((comFolder.FolderKind == 1) || (comFolder.FolderKind == 6))
            {
                companyDbContext.ComFolderAttributes.AddRange(comFolderAttribute);
            }
            else
            {
                // The lifecycle rows start empty, except "FOLDER HAS NOTES", which starts false to
                // match HasNotes on the entity.
                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER DELETION DATE"],
                    ComFolderId = comFolder.Id,
                    DateTimeValue = null
                });

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER DELETED BY"],
                    ComFolderId = comFolder.Id,
                    StringValue = null
                });

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER RESTORATION DATE"],
                    ComFolderId = comFolder.Id,
                    DateTimeValue = null
                });

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER RESTORED BY"],
                    ComFolderId = comFolder.Id,
                    StringValue = null
                });

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER ARCHIVAL DATE"],
                    ComFolderId = comFolder.Id,
                    DateTimeValue = null
                });

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER ARCHIVED BY"],
                    ComFolderId = comFolder.Id,
                    StringValue = null
                });

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER HAS NOTES"],
                    ComFolderId = comFolder.Id,
                    BooleanValue = false
                });
                comFolder.HasNotes = false;

                comFolderAttribute.Add(new ComFolderAttribute
                {
                    ComAttributeId = typesPerFieldValue["FOLDER STATUS"],
                    ComFolderId = comFolder.Id,
                    StringValue = ((ObjectStatesEnum)comFolder.ObjectState).ToString().ToUpper()
                });

                // AddRange only tracks the rows; unlike the list overload, nothing is written
                // until SaveChanges.
                companyDbContext.ComFolderAttributes.AddRange(comFolderAttribute);
            }
        }

        /// <summary>
        /// Unarchives the folder and the archived folders below it. Their documents stay archived,
        /// as their contents stay in the archive database.
        /// </summary>
        public static void UnarchiveFolder(CompanyDbContext context, ComFolder comFolder, string userSid, string userName)
        {
            // Takes the folder and every folder whose IdPath starts with its IdPath, then keeps
            // only those with an archive row. The trailing separator keeps the prefix exact:
            // "1\5\" matches "1\5\9\" but not "1\50\".
            var folderIds = context.ComFolders.AsNoTracking().Where(p => p.IdPath.StartsWith(comFolder.IdPath))
                .Join(context.ComFoldersArchived.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x.Id)
                .ToList();

            // Runs as a batch statement straight away; together with the next line each id moves
            // from the archived set to the live set.
            context.ComFoldersArchived.Where(p => folderIds.Contains(p.Id)).Delete();
            context.BulkInsert(folderIds.Select(id => new ComFolderLive { Id = id }));
            // Batch update in the database; ComFolder entities already tracked in the context do
            // not see the new state.
            context.ComFolders.Where(p => folderIds.Contains(p.Id)).Update(x => new ComFolder { ObjectState = (int)ObjectStatesEnum.Live });
            // Status becomes "LIVE", and the archive user and date attributes are cleared so they
            // no longer show an archival.
            SetFolderAttribute(context, folderIds, "FOLDER STATUS", ObjectStatesEnum.Live.ToString().ToUpper(), null);
            SetFolderAttribute(context, folderIds, "FOLDER ARCHIVED BY", null, null);
            SetFolderAttribute(context, folderIds, "FOLDER ARCHIVAL DATE", null, null);

            // The audit entry is written for comFolder even when it had no archive row and
            // folderIds is empty.
            CompanyRepository.AddAuditEntry(context.Database, ComActivityTypesEnum.UnArchivedFolder, userSid, userName,
                auditObjectFolderId: comFolder.Id, auditObjectFolderName: comFolder.Name, objecttype: ObjectTypesEnum.Folder,
                value: comFolder.NamePath + '?' + comFolder.IdPath, auditObjectFolderId2: comFolder.ParentFolderId);

            // Flushes only tracked changes; the batch and bulk steps above have already run.
            context.SaveChanges();
        }

        /// <summary>
        /// Sets one attribute of the given folders, adding the attribute row where a folder has none.
        /// </summary>
        internal static void SetFolderAttribute(CompanyDbContext context, List<long> folderIds, string attributeName, string stringValue, DateTimeOffset? dateTimeValue)
        {
            // An empty list returns before the attribute lookup, so even an unknown attributeName
            // does not throw then.
            if (folderIds.Count == 0) return;
            var comAttribute = context.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            // Rows is a query, used twice: once to read which folders already have a row, then as
            // the target of the batch update.
            var rows = context.ComFolderAttributes.Where(p => p.ComAttributeId == comAttribute.Id && folderIds.Contains(p.ComFolderId));
            // Read before the update and insert, so the insert below covers exactly the folders
            // that had no row.
            var present = rows.Select(p => p.ComFolderId).ToList();
            // Both value columns are overwritten, so a string-only call also sets DateTimeValue to
            // null, and the reverse.
            rows.Update(x => new ComFolderAttribute { StringValue = stringValue, DateTimeValue = dateTimeValue });
            // Except is set-based, so a folder id given twice gets one new row. Example: ids [3,
            // 4, 7] with rows for 3 and 7 updates those two and inserts one row for 4.
            context.BulkInsert(folderIds.Except(present).Select(id => new ComFolderAttribute
            {
                ComFolderId = id,
                ComAttributeId = comAttribute.Id,
                StringValue = stringValue,
                DateTimeValue = dateTimeValue
            }).ToList());
        }

        /// <summary>
        /// Sets one attribute of the given documents, adding the attribute row where a document has
        /// none.
        /// </summary>
        internal static void SetDocumentAttribute(CompanyDbContext context, List<long> documentIds, string attributeName, string stringValue, DateTimeOffset? dateTimeValue)
        {
            // Works the same way as SetFolderAttribute, on ComDocumentAttributes keyed by
            // ComDocumentId.
            if (documentIds.Count == 0) return;
            var comAttribute = context.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            var rows = context.ComDocumentAttributes.Where(p => p.ComAttributeId == comAttribute.Id && documentIds.Contains(p.ComDocumentId));
            // Read before the update and insert, so only documents without a row get one inserted.
            var present = rows.Select(p => p.ComDocumentId).ToList();
            rows.Update(x => new ComDocumentAttribute { StringValue = stringValue, DateTimeValue = dateTimeValue });
            context.BulkInsert(documentIds.Except(present).Select(id => new ComDocumentAttribute
            {
                ComDocumentId = id,
                ComAttributeId = comAttribute.Id,
                StringValue = stringValue,
                DateTimeValue = dateTimeValue
            }).ToList());
        }
    }
}
