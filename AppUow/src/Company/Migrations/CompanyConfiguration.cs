using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Migrations;
using System.Data.Entity;
using AppModel;
using AppModel.Company;
using System.Data.Entity.Migrations.Model;
using Z.EntityFramework.Plus;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        public CompanyConfiguration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = @"Company\Migrations";
        }
        public void SeedFolderPermissions(CompanyDbContext context)
        {
            // AddOrUpdate matches on Name, not Id, so a row with the same name is updated rather
            // than added again.
            var initialRecord1 = new ComFolderPermission { Id = 1, Name = FolderPermissionsEnum.Allowed.ToString() };
            context.ComFolderPermissions.AddOrUpdate(p => p.Name, initialRecord1);

            context.SaveChanges();
        }
        public void SeedRemoveFolderPermissions(CompanyDbContext context)
        {
            // If no permission with Id 2 exists, nothing is removed and SaveChanges runs with no
            // pending changes.
            var record = context.ComFolderPermissions.FirstOrDefault(p => p.Id == 2);
            if (record != null)
            {
                context.ComFolderPermissions.Remove(record);
            }
            context.SaveChanges();
        }
        public void PopulateLinks(CompanyDbContext context, string idPath)
        {
            // IdPath is expected to end with a trailing backslash, which is cut off before
            // splitting; "1\5\9\" becomes [1, 5, 9]. An empty or non-numeric path throws here.
            var parentFolders = idPath.Substring(0, idPath.Length - 1).Split('\\').Select(long.Parse).ToList();
            // The last id in the path is the folder itself, so the folder is also linked to itself
            // as its own parent.
            var currentFolderId = parentFolders[parentFolders.Count - 1];
            // For path "1\5\9\" this gives the pairs (1,9), (5,9) and (9,9), one per ancestor
            // including the folder.
            var lines = parentFolders.Select(x => new ComFolderLine() {ParentFolderId = x, ChildFolderId = currentFolderId});
            // BulkInsert writes straight to the database, so the rows don't wait for SaveChanges.
            context.BulkInsert(lines);
        }
        public void SeedFolderLines(CompanyDbContext context)
        {
            //if seeded already, bye
            var seeded = context.ComFolderLines.Any();
            // Any existing link row skips the whole seed, so a run that stopped halfway is never
            // finished by this method.
            if (seeded) return;

            // Only Id and IdPath are loaded, which keeps folder entities out of the change tracker
            // while links are built.
            var folders = context.ComFolders.Select(p => new { p.Id, p.IdPath }).ToList();
            foreach (var folder in folders)
            {
                this.PopulateLinks(context, folder.IdPath);
            }

            context.SaveChanges();
        }

        public void SeedDefaultAttributes(CompanyDbContext context)
        {

            // Each statement copies one named attribute into its column. Where the attribute name
            // doesn't exist, the subquery yields NULL, the comparison matches no row and nothing
            // changes.
            var sql = @"
                    UPDATE 
                        ComFolder
                    SET 
                        ComFolder.HasNotes = ComFolderAttribute.BooleanValue
                    FROM 
                        ComFolder
                        JOIN ComFolderAttribute ON ComFolderAttribute.ComFolderId = ComFolder.Id
                    WHERE 
                        ComFolderAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'FOLDER HAS NOTES');";

            // Each SQL statement runs on its own, so a failure part-way leaves the earlier columns
            // already updated.
            context.Database.ExecuteSqlCommand(sql);

            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.HasNotes = ComDocumentAttribute.BooleanValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT HAS NOTES');";

            context.Database.ExecuteSqlCommand(sql);


            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.LockType = ComDocumentAttribute.StringValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT LOCK TYPE');";

            context.Database.ExecuteSqlCommand(sql);

            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.LockingDate = ComDocumentAttribute.DateTimeValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT LOCKING DATE');";

            context.Database.ExecuteSqlCommand(sql);

            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.LockedBy = ComDocumentAttribute.StringValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT LOCKED BY');";

            context.Database.ExecuteSqlCommand(sql);


            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.CreatedDatetime = ComDocumentAttribute.DateTimeValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT CREATION DATE');";

            context.Database.ExecuteSqlCommand(sql);

            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.ModifiedBy = ComDocumentAttribute.StringValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT MODIFIED BY');";

            context.Database.ExecuteSqlCommand(sql);

            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.ModificationDateTime = ComDocumentAttribute.DateTimeValue
                    FROM 
                        ComDocument
                        JOIN ComDocumentAttribute ON ComDocumentAttribute.ComDocumentId = ComDocument.Id
                    WHERE 
                        ComDocumentAttribute.ComAttributeId = (Select Id from ComAttribute where Name = 'DOCUMENT MODIFICATION DATE');";

            context.Database.ExecuteSqlCommand(sql);

            // HasAttachments is only ever set to 1 here. Documents with no attachment attribute
            // keep whatever value they already had.
            sql = @"
                    UPDATE 
                        ComDocument
                    SET 
                        ComDocument.HasAttachments = 1
                    FROM 
                        ComDocument
                        INNER JOIN
                            (
                                     SELECT  DISTINCT ComDocumentId 
                                     FROM    ComDocumentAttribute
                                     WHERE   ComAttributeId = (Select Id from ComAttribute where Name = 'EmailAttachment')
                            ) t  ON t.ComDocumentId = ComDocument.Id;";

            context.Database.ExecuteSqlCommand(sql);

            // All changes above go through raw SQL, so this SaveChanges has no tracked changes
            // from this method to write.
            context.SaveChanges();
        }

#if SEED_AUDIT_ENTRIES
        public void SeedAuditEntries(CompanyDbContext context, bool addMigrationEntries)
        {
            // Migration audit entries are written only when the caller asks for them.
            if (addMigrationEntries == false) return;

            // First throws if no built-in user named "System" exists, so this user must be seeded
            // before audit entries are.
            var sysUser = context.ComUsers
                .AsNoTracking()
                .First(p => p.IsBuiltIn == true && p.UserName == "System");


            this.SeedAuditEntriesForFolder(context, sysUser);
            this.SeedAuditEntriesForFile(context, sysUser);
        }

        public void SeedAuditEntriesForFolder(CompanyDbContext context, ComUser sysUser)
        {
            // First throws when the creation-date attribute is missing, which stops both folder
            // and file audit seeding.
            var attributeCreationDateTime = context.ComAttributes
                .AsNoTracking()
                .First(p => p.Name == "FOLDER CREATION DATE");

            // Main and Total folders never get a migration audit entry.
            var queryFolders = context.ComFolders
                .Where(q => q.FolderKind != FolderKindEnum.Main && q.FolderKind != FolderKindEnum.Total);

            var queryFolderAttrs = context.ComFolderAttributes
                    .Where(q => q.ComAttributeId == attributeCreationDateTime.Id);


            // Folders that already have an audit entry of activity type 20 or 71 are left out, so
            // running this again doesn't add duplicates for them. A folder with no creation-date
            // attribute row is also left out by the inner join.
            var rows = (from a in queryFolders
                        join b in queryFolderAttrs on a.Id equals b.ComFolderId
                        where !context.ComAuditEntries
                                    .Where
                                    (
                                        q => q.ComActivityTypeId == 20 ||
                                        q.ComActivityTypeId == 71
                                    )
                                    .Select(o => o.AuditObjectFolderId).Contains(a.Id)
                        orderby a.Id
                        select new
                        {
                            a.Id,
                            a.IdPath,
                            a.Name,
                            a.NamePath,
                            a.ParentFolderId,
                            b.DateTimeValue
                        }).ToList();

            // Nothing to insert, so the chunk loop and SaveChanges are skipped.
            if (rows.Count == 0) return;


            var entries = rows.Select(row =>
                new ComAuditEntry()
                {   
                    ComActivityTypeId = AppUowConstants.ComActivityType_Migration,
                    AuditObjectFolderId = row.Id,
                    AuditObjectFolderIdPath = row.IdPath,
                    AuditObjectFolderName = row.Name,
                    AuditObjectFolderNamePath = row.NamePath,
                    ExtraPropValue1 = row.ParentFolderId,
                    CreatedDatetime = row.DateTimeValue ?? DateTime.Today,

                    IsArchivedPermanent = false, 
                    IsArchivedTemporary = false,
                    AuditObjectDocumentId = null,
                    ModifiedBy = null,
                    DocumentEntityId = null,
                    DocumentExtension = null,
                    DocumentFullName = null,
                    DocumentName = null,
                    DocumentSubject = null,
                    EmailSent = false,
                    ExternalUrl = null,
                    FileLength = null,
                    FolderEntityKindId = null,
                    FolderEntityStatusId = null,
                    HasNotes = false,
                    IsBuiltIn = false,
                    IsDefaultAttachment = false,
                    IsEmailInFolderEnabled = false,
                    IsReceived = false,
                    IsSent = false,
                    ModificationDateTime = DateTimeOffset.MinValue,
                    UniqueIdValidity = null,

                    DocumentId = null,
                    FileGroup = null,
                    FileId = null,

                    ComUserId = sysUser.Id,
                    ComUserName = sysUser.UserName,
                    ComUserIdCase = sysUser.Id,
                    ComUserNameCase = sysUser.UserName
                });

            var skipIterations = 0;
            while (true)
            {
                // Entries are built lazily, so each pass re-projects from the start of rows and
                // skips earlier chunks; with 5,000 rows the passes take 2000, 2000 and 1000, and a
                // fourth pass finds an empty chunk and stops the loop.
                var chunk = entries.Skip(skipIterations * 2000).Take(2000).ToList();
                if (chunk.Count < 1) break;
                context.BulkInsert(chunk);
                skipIterations += 1;
            }

            context.SaveChanges();
        }
#endif
    }
}
