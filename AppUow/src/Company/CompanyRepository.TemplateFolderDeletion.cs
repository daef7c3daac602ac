/*
 * Before a save bundle is written, processes each template folder the bundle deletes: the folders
 * built from it are either removed or kept with their template link cleared, using bulk database
 * operations. Deleted template folders are handled deepest first. For each one, live folders with
 * no content lose their attributes and folder lines and are then removed. Deleted, archived and
 * non-empty live folders are moved to the Unclassified category, their FOLDER CATEGORY attribute
 * is rewritten and their template link is cleared. Audit entries naming the built-in System user
 * are bulk inserted for the removed and the reclassified live folders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using AppModel;
using AppModel.Company;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;

namespace AppUow.Company {
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext> {
        /// <summary>
        /// Runs before Breeze saves the bundle, and only Deleted template folders start any work;
        /// other entries in saveMap pass through untouched. Every bulk step below filters by the
        /// current template folder's Id, so the steps for one template never touch folders built
        /// from another.
        /// </summary>
        protected override Dictionary<Type, List<EntityInfo>> BeforeSaveEntities(Dictionary<Type, List<EntityInfo>> saveMap) {
            var sysUserId = HttpContext.Current.User.Identity.GetUserId();
            var errors = new List<EFEntityError>();
            if (errors.Count > 0) {
                throw new EntityErrorsException(errors);
            }

            List<EntityInfo> templateFolders;
            // If the bundle holds no ComTemplateFolder entries, none of the lookups or bulk
            // operations run.
            if (saveMap.TryGetValue(typeof(ComTemplateFolder), out templateFolders)) {
                // First throws InvalidOperationException if no built-in user named System exists,
                // which ends the save before any bulk change. The same holds for the Unclassified
                // category and the FOLDER CATEGORY attribute looked up below. This user is the
                // actor on every audit entry written here.
                var sysUser = Context.ComUsers.AsNoTracking().First(p => p.IsBuiltIn == true && p.UserName == "System");

                // Order by depth (recursion level) DESC, with leaf folders (having no subfolders) first:
                var results = from p in templateFolders where p.EntityState == Breeze.ContextProvider.EntityState.Deleted orderby ((ComTemplateFolder) p.Entity).Depth descending select p;

                // Determine "safe" kind of folder (when moving the folder to UNCLASSIFIED status):
                // ---
                var comUnclassifiedFoldercategory = Context.ComFolderCategories.AsNoTracking().First(q => q.Name == "Unclassified");
                var comAttribute = Context.ComAttributes.AsNoTracking().First(q => q.Name == "FOLDER CATEGORY");

                // Added or modified template folders were filtered out above. With the Depth
                // ordering, a template folder at Depth 3 is processed before one at Depth 1 in the
                // same bundle.
                foreach (var entityInfo in results) {                    
                    if (entityInfo.Entity is ComTemplateFolder templateFolder) {
                        // foldersLiveList stays an unexecuted query, so each later use re-reads
                        // the database. That makes order matter: the attributes and folder lines
                        // of these folders must be removed, and the audit list read, while the
                        // live rows still exist. After those rows are deleted, this query matches
                        // nothing.
                        var foldersLiveList = (from x in Context.ComFoldersLive.AsNoTracking()
                            join y in Context.ComFolders.AsNoTracking()
                                on x.Id equals y.Id
                            where y.ComTemplateFolderId == templateFolder.Id                               
                                  && !y.ComDocuments.Any()
                                  && !y.ComNotes.Any()
                                  && !y.ComReminders.Any()
                                  && !y.SubFolders.Any()
                            select x);

                        // Bulk delete all folder attributes of the empty user visible folders, without firing the event:
                        var query1 = from x in Context.ComFolderAttributes.AsNoTracking()
                            join y in foldersLiveList
                                on x.ComFolderId equals y.Id
                            select x;
                        query1.DeleteFromQuery(bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);
                        Context.SaveChanges();

                        // Bulk update the folder category attribute of all deleted folders:
                        var query2 = Context.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolder.ComTemplateFolderId == templateFolder.Id);
                        // The join narrows the template's attributes to the FOLDER CATEGORY ones
                        // of folders in the deleted set. The filter goes through
                        // ComFolder.ComTemplateFolderId, so this update must run before query4
                        // clears that column, or it would match no rows.
                        var query3 = from x in query2
                            join y in Context.ComFoldersDeleted
                                on x.ComFolderId equals y.Id
                            where x.ComAttributeId == comAttribute.Id
                            select x;

                        var cleanedName = GetCleanValue(comUnclassifiedFoldercategory.Name);
                        query3.UpdateFromQuery(x => new ComFolderAttribute {
                                StringValue = cleanedName
                            },
                            bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);

                        // Bulk update all deleted folders, which were not visible to System:
                        var query4 = from x in Context.ComFoldersDeleted.AsNoTracking()
                            join y in Context.ComFolders.AsNoTracking()
                                on x.Id equals y.Id
                            where x.ComFolder.ComTemplateFolderId == templateFolder.Id
                            select y;
                        // Clearing ComTemplateFolderId detaches these folders from the template,
                        // which also keeps query11 at the end from deleting them even when they
                        // are empty.
                        query4.UpdateFromQuery(x => new ComFolder {
                                ComFolderCategoryId = comUnclassifiedFoldercategory.Id,
                                ComTemplateFolderId = null
                            },
                            bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);                        

                        // Bulk update the folder category attribute of all archived folders:
                        var archivedAttributes = Context.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolder.ComTemplateFolderId == templateFolder.Id);
                        // Same pattern for archived folders, and it must likewise run before
                        // query5 clears the template link this filter depends on.
                        var archivedCategoryAttributes = from x in archivedAttributes
                            join y in Context.ComFoldersArchived
                                on x.ComFolderId equals y.Id
                            where x.ComAttributeId == comAttribute.Id
                            select x;

                        cleanedName = GetCleanValue(comUnclassifiedFoldercategory.Name);
                        archivedCategoryAttributes.UpdateFromQuery(x => new ComFolderAttribute {
                                StringValue = cleanedName
                            },
                            bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);

                        // Bulk update all archived folders, which were not visible to System:
                        var query5 = from x in Context.ComFoldersArchived.AsNoTracking()
                            join y in Context.ComFolders.AsNoTracking()
                                on x.Id equals y.Id
                            where x.ComFolder.ComTemplateFolderId == templateFolder.Id
                            select y;
                        query5.UpdateFromQuery(x => new ComFolder {
                                ComFolderCategoryId = comUnclassifiedFoldercategory.Id,
                                ComTemplateFolderId = null
                            },
                            bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);

                        // Bulk remove the folder lines, where an empty user visible folder is the parent:
                        var query7 = from x in Context.ComFolderLines.AsNoTracking() join y in foldersLiveList on x.ParentFolderId equals y.Id select x;
                        // Folder lines refer to folders as parent and as child. Both kinds are
                        // removed here, before the live rows and the folder rows themselves are
                        // deleted further down.
                        query7.DeleteFromQuery(bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);
                        Context.SaveChanges();
                        
                        // Bulk remove the folder lines, where an empty user visible folder is the child:
                        var query8 = from x in Context.ComFolderLines.AsNoTracking() join y in foldersLiveList on x.ChildFolderId equals y.Id select x;
                        query8.DeleteFromQuery(bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);
                        Context.SaveChanges();

                        // 3) Bulk audit the status effect (UNCLASSIFIED):
                        // ---
                        var foldersAffected = Context.ComFolders
                            .AsNoTracking()
                            .Join(foldersLiveList, x => x.Id, y => y.Id, (x, y) => x)
                            .ToList();

                        // foldersAffected was read into a list, so these entries can still be
                        // built after the empty folders are deleted. Each entry records the folder
                        // and its parent, and each takes its own UtcNow, so timestamps within one
                        // batch can differ slightly.
                        var auditEntriesFolders = foldersAffected.Select(x => new ComAuditEntry {
                                ActorSid = sysUser.Sid,
                                AuditDateTime = DateTimeOffset.UtcNow,
                                ComActivityTypeId = (long) ComActivityTypesEnum.DeletedFolder,
                                AuditObjectFolderId = x.Id,
                                AuditObjectFolderId2 = x.ParentFolderId,
                                Description = GetDescription(Context.Database,
                                    ComActivityTypesEnum.DeletedFolder,
                                    sysUser.Sid,
                                    sysUser.UserName,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    x.Id,
                                    null,
                                    null,
                                    null,
                                    ObjectTypesEnum.None,
                                    null,
                                    x.NamePath + "?" + x.IdPath,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null)
                            });

                        // The Select is lazy, so GetDescription runs for each folder while
                        // BulkInsert enumerates it, inserting in batches of 500 rows.
                        Context.BulkInsert(auditEntriesFolders, options => options.BatchSize = 500);

                        // 2) Create audit for changed attribute:
                        // ---
                        var foldersWithContent = from p in Context.ComFolders.AsNoTracking()
                            where p.ComTemplateFolderId == templateFolder.Id && (p.ComDocuments.Any() || p.ComNotes.Any() || p.ComReminders.Any() || p.SubFolders.Any())
                            join x in Context.ComFoldersLive.AsNoTracking() on p.Id equals x.Id
                            select p;

                        // A folder lands in foldersWithContent when it has any document, note,
                        // reminder or subfolder, the exact opposite of the foldersLiveList test.
                        // The Ids and names are captured with ToList before the update below
                        // clears ComTemplateFolderId; after that update, this query would match
                        // nothing.
                        var attributesAffected = foldersWithContent
                            .Select(p => new {
                                p.Id,
                                p.Name
                            })
                            .ToList();

                        // Each entry records the FOLDER CATEGORY attribute changing to the
                        // Unclassified category name for one non-empty live folder. Unlike the
                        // removal entries, no parent folder is recorded.
                        var auditEntriesFoldersAttributesModified = attributesAffected.Select(x => new ComAuditEntry {
                                ActorSid = sysUser.Sid,
                                AuditDateTime = DateTimeOffset.UtcNow,
                                ComActivityTypeId = (long) ComActivityTypesEnum.UpdatedFolderAttribute,
                                AuditObjectFolderId = x.Id,
                                AuditObjectFolderId2 = null,
                                Description = GetDescription(Context.Database,
                                    ComActivityTypesEnum.UpdatedFolderAttribute,
                                    sysUser.Sid,
                                    sysUser.UserName,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    x.Id,
                                    x.Name,
                                    null,
                                    null,
                                    ObjectTypesEnum.None,
                                    "FOLDER CATEGORY",
                                    comUnclassifiedFoldercategory.Name,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null)
                            });

                        Context.BulkInsert(auditEntriesFoldersAttributesModified, options => options.BatchSize = 500);

                        // 1) Bulk update folder attribute "COMFOLDER_CATEGORY" from "COMPLIED" to "UNCLASSIFIED":
                        // ---                        
                        var query9 = from x in foldersWithContent
                            join y in Context.ComFolderAttributes.AsNoTracking()
                                on x.Id equals y.ComFolderId
                            where y.ComAttributeId == comAttribute.Id
                            select y;
                        // query9 and the folder update after it both filter on ComTemplateFolderId
                        // through foldersWithContent, so the attribute update has to come first.
                        cleanedName = GetCleanValue(comUnclassifiedFoldercategory.Name);
                        query9.UpdateFromQuery(x => new ComFolderAttribute {StringValue = cleanedName},
                            bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);

                        // 1) Bulk update all folders, which are visible to System (COMFOLDER_CATEGORY="COMPLIED"), which are discharged (COMTEMPLATEFOLDER_ID = NULL): 
                        foldersWithContent.UpdateFromQuery(x => new ComFolder {
                                ComFolderCategoryId = comUnclassifiedFoldercategory.Id,
                                ComTemplateFolderId = null,
                                FolderKind = (int) FolderKindsEnum.Folder
                            },
                            bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);

                        // Now delete the (non-user-visible) System artefacts: live folder entries, "empty" folders:
                        // ---
                        foldersLiveList.DeleteFromQuery(bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);
                        // The live rows go only after their attributes, folder lines and audit
                        // entries have been handled, because every one of those steps looked them
                        // up through foldersLiveList.
                        Context.SaveChanges();

                        // This matches folders still linked to the template that have no content.
                        // Deleted, archived and non-empty live folders had ComTemplateFolderId
                        // cleared above, so they fall outside this filter and are kept.
                        var query11 = Context.ComFolders.AsNoTracking().Where(y => y.ComTemplateFolderId == templateFolder.Id
                                                                               && !y.ComDocuments.Any() && !y.ComNotes.Any() && !y.ComReminders.Any() && !y.SubFolders.Any());
                        query11.DeleteFromQuery(bulkOperationFactory => bulkOperationFactory.BatchTimeout = 18000);
                        Context.SaveChanges();
                    }
                }
            }


            // The map is returned unchanged, so Breeze goes on to delete the template folders
            // themselves after the bulk work above.
            return saveMap;
        }
    }
}
