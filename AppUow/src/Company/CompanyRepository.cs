/*
 * Lays a tree of template folders over a live folder tree in a company database, and can point the
 * context at another database catalog first. ProcessFolder looks for a live child of the given
 * folder with the template's name. If none exists, it creates one with its full set of folder
 * attributes and audit entries. If one exists, it re-tags it with the template category, first
 * resetting affected children to the unclassified category through the recursive ResetChildFolder.
 * It then recurses into the template's own children. All reads and writes go through the
 * CompanyDbContext passed in, not through the provider's own Context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Transactions;
using AppModel;
using AppModel.Company;
using Breeze.ContextProvider.EF6;
using Z.EntityFramework.Plus;
using System.Data.Entity.Migrations;
using Breeze.ContextProvider;
using AppUow.Helpers;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        public CompanyRepository() : base()
        {
        }

        /// <summary>
        /// Rewrites only the Initial Catalog of the context's connection string. SqlConnection
        /// rejects a new connection string while open, so call this before the context opens its
        /// connection.
        /// </summary>
        public void SetDatabase(string database)
        {
            var connectionstring = Context.Database.Connection.ConnectionString;

            // Parses the current string into its keywords; a malformed string makes the builder
            // throw ArgumentException.
            var builder = new SqlConnectionStringBuilder(connectionstring);

            // The comparison ignores case, so for "Sales" against "sales" the catalog is left as
            // it is.
            if (!String.Equals(builder.InitialCatalog, database, StringComparison.InvariantCultureIgnoreCase))
            {
                builder.InitialCatalog = database;
            }

            // The string is reassigned even when the catalog did not change, in the builder's own
            // keyword format.
            var newConnectionstring = builder.ConnectionString;
            Context.Database.Connection.ConnectionString = newConnectionstring;
        }

        /// <summary>
        /// Moves a folder out of the template category into the unclassified one. It clears its
        /// template link, rewrites its FOLDER CATEGORY attribute and logs an audit entry. It then
        /// repeats this down through every live descendant still in the template category. It never
        /// calls SaveChanges, so the edits stay tracked until the caller saves.
        /// </summary>
        private void ResetChildFolder(ComFolder comFolder, ComFolderCategory unclassified, ComFolderCategory templateFolder, ComAttribute comFolderCategoryAttribute, ComUser sysUser, CompanyDbContext comDbContext)
            {
                comFolder.ComFolderCategoryId = unclassified.Id;
                comFolder.FolderKind = 4;
                comFolder.ComTemplateFolderId = null;

                // First throws InvalidOperationException if the folder has no FOLDER CATEGORY
                // attribute row; the same check in ProcessFolder creates the row instead.
                var comFolderAttribute = comDbContext.ComFolderAttributes.First(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comFolderCategoryAttribute.Id);
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(unclassified.Name);

                AddAuditEntry(comDbContext.Database, ComActivityTypesEnum.UpdatedFolderAttribute, sysUser.Sid, sysUser.UserName, null, null, null, null, null, null, comFolder.Id, comFolder.Name, null, null, ObjectTypesEnum.Folder, "FOLDER CATEGORY", unclassified.Name);

            // ToList reads all matching children before the recursive calls run their own queries
            // against the same context.
            var comFolderChilds = comDbContext.ComFolders.Where(p => p.ParentFolderId == comFolder.Id && p.ComFolderCategoryId == templateFolder.Id && p.ObjectState == (int)ObjectStatesEnum.Live).ToList();

            foreach (var comFolderChild in comFolderChilds)
            {
                ResetChildFolder(comFolderChild, unclassified, templateFolder, comFolderCategoryAttribute, sysUser, comDbContext);
            }
        }

        /// <summary>
        /// Makes the live child of comFolder that matches childTemplateFolder, by creating it or
        /// re-tagging an existing one. It then recurses with that folder as the parent for each
        /// child of the template, so the whole template subtree is mirrored below comFolder.
        /// </summary>
        public void ProcessFolder(ComFolder comFolder, ComTemplateFolder childTemplateFolder, List<ComTemplateFolder> comTemplateFolders, ComFolderCategory unclassifiedFolderCategory, ComFolderCategory templateFolderCategory, ComAttribute comFolderCategoryAttribute, ComUser sysUser, CompanyDbContext comDbContext)
        {
            // Matching is by name among live children only, so a deleted folder with the same name
            // does not count and a new one is created beside it.
            ComFolder existingFolder = comDbContext.ComFolders.FirstOrDefault(p => p.ParentFolderId == comFolder.Id && p.Name == childTemplateFolder.Name && p.ObjectState == (int)ObjectStatesEnum.Live);
            ComFolder newFolder = null;

            if (existingFolder == null)
            {
                // IdPath cannot hold the new Id yet, so it is first given a GUID-based
                // placeholder. NamePath gets one more level; for example parent "Root\Clients\"
                // plus "Invoices" gives "Root\Clients\Invoices\".
                newFolder = new ComFolder()
                {
                    ComTemplateFolderId = childTemplateFolder.Id,
                    ComIconId = childTemplateFolder.ComIconId,
                    Depth = comFolder.Depth + 1,
                    FolderKind = 9,
                    ComExternalApplicationCd = comFolder.ComExternalApplicationCd,
                    Name = childTemplateFolder.Name,
                    NamePath = comFolder.NamePath + childTemplateFolder.Name + "\\",
                    ObjectState = (int)ObjectStatesEnum.Live,
                    ParentFolderId = comFolder.Id,
                    ComFolderCategoryId = templateFolderCategory.Id,
                    IdPath = comFolder.IdPath + System.Guid.NewGuid().ToString(),
                    CreatedBy = sysUser.UserName,
                    CreatedDatetime = DateTimeOffset.UtcNow,
                    HasNotes = false
                };

                comDbContext.ComFolders.Add(newFolder);

                // This save makes the database assign newFolder.Id, which the IdPath and every
                // attribute row below need.
                comDbContext.SaveChanges();

                // For example, parent IdPath "1\5\" and new Id 42 give "1\5\42\". The placeholder
                // from the initializer was stored in the row until the next save.
                newFolder.IdPath = comFolder.IdPath + newFolder.Id + "\\";

                // Called only once IdPath holds the real Id, so the helper sees the final path.
                ComFolderHelper.PopulateLinks(comDbContext, newFolder.IdPath);

                // Adds a companion row in ComFoldersLive that uses the folder's own Id.
                var comFolderLive = new ComFolderLive() { Id = newFolder.Id };

                comDbContext.ComFoldersLive.Add(comFolderLive);

                comDbContext.SaveChanges();

                // The audit detail joins the name path and id path with '?', e.g.
                // "Root\Clients\Invoices\?1\5\42\".
                AddAuditEntry(comDbContext.Database, ComActivityTypesEnum.CreatedFolder, sysUser.Sid, sysUser.UserName, null, null, null, null, null, null, comFolder.Id, null, null, null, ObjectTypesEnum.Folder, null, newFolder.NamePath + '?' + newFolder.IdPath);

                // Each attribute definition is looked up by its exact name without tracking. First
                // throws InvalidOperationException if a definition is missing, which stops the
                // remaining attributes from being created after the earlier saves. Each attribute
                // row is then added and saved on its own.
                var comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER NAME");

                var comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    StringValue = CompanyRepository.GetCleanValue(newFolder.Name)
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER CATEGORY");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    StringValue = CompanyRepository.GetCleanValue(templateFolderCategory.Name)
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                AddAuditEntry(comDbContext.Database, ComActivityTypesEnum.UpdatedFolderAttribute, sysUser.Sid, sysUser.UserName, null, null, null, null, null, null, newFolder.Id, newFolder.Name, null, null, ObjectTypesEnum.Folder, "FOLDER CATEGORY", templateFolderCategory.Name);

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER COLOUR");

                // Casting the icon id to the enum gives the member's name as the colour text; an
                // id with no matching member gives its number as text.
                IconsEnum icon = (IconsEnum)childTemplateFolder.ComIconId;

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    StringValue = icon.ToString()
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                AddAuditEntry(comDbContext.Database, ComActivityTypesEnum.UpdatedFolderAttribute, sysUser.Sid, sysUser.UserName, null, null, null, null, null, null, newFolder.Id, newFolder.Name, null, null, ObjectTypesEnum.Folder, "FOLDER COLOUR", icon.ToString());

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER CREATION DATE");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    DateTimeValue = DateTimeOffset.UtcNow
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                // Copies the attribute's timestamp back onto the folder, so the column and the
                // attribute hold the same instant rather than the earlier one set in the
                // initializer.
                newFolder.CreatedDatetime = comFolderAttribute.DateTimeValue;

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER CREATED BY");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    StringValue = CompanyRepository.GetCleanValue(sysUser.UserName)
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                newFolder.CreatedBy = sysUser.UserName;

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER ID");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    IntegerValue = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                // The deletion, restoration and archival attributes are created with no value set,
                // so the folder has these rows before any such event occurs.
                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER DELETION DATE");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER DELETED BY");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER RESTORATION DATE");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER RESTORED BY");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER ARCHIVAL DATE");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER ARCHIVED BY");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER HAS NOTES");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    BooleanValue = false
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                // Reassigned to the same value the initializer gave it, keeping the column in line
                // with the attribute row just added.
                newFolder.HasNotes = false;

                comDbContext.SaveChanges();

                comAttribute = comDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER STATUS");

                comFolderAttribute = new ComFolderAttribute()
                {
                    ComAttributeId = comAttribute.Id,
                    ComFolderId = newFolder.Id,
                    StringValue = ObjectStatesEnum.Live.ToString().ToUpper()
                };

                comDbContext.ComFolderAttributes.Add(comFolderAttribute);

                comDbContext.SaveChanges();
            }
            else
            {
                // An existing folder is reused as the parent for the recursion below, which keeps
                // its Id, paths and other attributes.
                newFolder = existingFolder;

                // This test reads the folder's category before the assignment further down. A
                // folder that was unclassified keeps its children as they are. Otherwise its live
                // children in the template category are first moved to unclassified, and the
                // recursion below then re-tags those that still match a template child.
                if (existingFolder.ComFolderCategoryId != unclassifiedFolderCategory.Id)
                {
                    var comFolderChilds = comDbContext.ComFolders.Where(p => p.ParentFolderId == newFolder.Id && p.ComFolderCategoryId == templateFolderCategory.Id && p.ObjectState == (int)ObjectStatesEnum.Live).ToList();

                    foreach (var comFolderChild in comFolderChilds)
                    {
                        ResetChildFolder(comFolderChild, unclassifiedFolderCategory, templateFolderCategory, comFolderCategoryAttribute, sysUser, comDbContext);
                    }
                }

                // Nothing in this branch calls SaveChanges. These edits are saved by a later
                // SaveChanges on the same context, such as one in the create branch of a recursive
                // call, or otherwise by the caller.
                newFolder.ComFolderCategoryId = templateFolderCategory.Id;
                newFolder.ComTemplateFolderId = childTemplateFolder.Id;
                newFolder.FolderKind = 9;

                // The row may be missing for a folder that never got its attributes, so it is
                // created here rather than looked up with First.
                var comFolderAttribute = comDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == newFolder.Id && p.ComAttributeId == comFolderCategoryAttribute.Id);

                if (comFolderAttribute == null)
                {
                    comFolderAttribute = new ComFolderAttribute()
                    {
                        ComFolderId = newFolder.Id,
                        ComAttributeId = comFolderCategoryAttribute.Id,
                        StringValue = CompanyRepository.GetCleanValue(templateFolderCategory.Name)
                    };

                    comDbContext.ComFolderAttributes.Add(comFolderAttribute);
                }
                else
                {
                    comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(templateFolderCategory.Name);
                }

                AddAuditEntry(comDbContext.Database, ComActivityTypesEnum.UpdatedFolderAttribute, sysUser.Sid, sysUser.UserName, null, null, null, null, null, null, newFolder.Id, newFolder.Name, null, null, ObjectTypesEnum.Folder, "FOLDER CATEGORY", templateFolderCategory.Name);
            }

            // Child templates come from the in-memory list by parent id, not from the database. A
            // template with no children ends the recursion at this level.
            var childTemplateFolders = comTemplateFolders.Where(p => p.ParentFolderId == childTemplateFolder.Id);

            foreach (var template in childTemplateFolders)
            {
                ProcessFolder(newFolder, template, comTemplateFolders, unclassifiedFolderCategory, templateFolderCategory, comFolderCategoryAttribute, sysUser, comDbContext);
            }
        }
    }
}
