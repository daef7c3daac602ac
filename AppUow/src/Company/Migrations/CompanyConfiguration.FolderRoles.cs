using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using AppModel;
using AppModel.Company;
using System.Web;
using Z.EntityFramework.Extensions;
using Z.EntityFramework.Plus;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
#if SEED_AUDIT_ENTRIES
        public void SeedAuditEntriesForFile(CompanyDbContext context, ComUser sysUser)
        {
            // First throws if no attribute with this exact name exists, so the attribute must be
            // seeded before this method runs.
            var attributeCreationDateTime = context.ComAttributes
                .AsNoTracking()
                .First(p => p.Name == "DOCUMENT CREATION DATE");

            // Selects documents that carry a creation-date attribute but have no CreateFile or
            // Import audit entry, so rerunning the seed adds entries only for documents still
            // missing one; documents without that attribute are never covered.
            var query = context.ComDocuments.Include("ComFolder")
                .Join(context.ComDocumentAttributes.Where(q => q.ComAttributeId == attributeCreationDateTime.Id), a => a.Id, b => b.ComDocumentId,
                    (a, b) => new { a, b })
                .Where(o => !context.ComAuditEntries
                    .Where(q => q.ComActivityTypeId == (long)AppModel.CompanyActivityType.CreateFile || q.ComActivityTypeId == (long)AppModel.CompanyActivityType.Import)
                    .Select(e => e.AuditObjectDocumentId)
                    .Contains(o.a.Id))
                .OrderBy(o => o.a.Id)
                .Select(h => new
                {
                    Id = h.a.Id,
                    ComFolderId = h.a.ComFolderId,
                    Name = h.a.Name,
                    DateTimeValue = h.b.DateTimeValue,
                    ComFolder = h.a.ComFolder
                }).ToList();

            // Nothing to insert; skips the bulk loop and the save.
            if (query.Count == 0)
                return;

            // Deferred projection: no audit entries are built until a batch is enumerated below.
            var list = query.Select(a => new ComAuditEntry()
            {
                ComActivityTypeId = (long) AppModel.CompanyActivityType.CreateFile,
                AuditObjectDocumentId = a.Id,
                UserName = a.ComFolder.Manager.Worker.FullName,
                DateTimeUtc = a.DateTimeValue ?? DateTimeOffset.UtcNow,
            });

            int i = 0;

            while (true)
            {
                // Re-enumerates the deferred projection on each pass; with 4,500 pending documents
                // this inserts 2,000, 2,000 and 500 rows, and the loop ends on the first empty
                // batch.
                var batch = list.Skip(i++ * 2000).Take(2000).ToList();

                if (batch.Count < 1) break;

                // BulkInsert writes straight to the database, so these rows exist even if the
                // later SaveChanges fails.
                context.BulkInsert(batch);
            }

            context.SaveChanges();
        }
#endif

        public void SeedFolderOperations(CompanyDbContext context)
        {
            var op = new ComFolderOperation()
            {
                Id = 1,
                Name = FolderOperationsEnum.ContentView.ToString()
            };
            // Matches on Name rather than Id, so rerunning updates the existing row instead of
            // adding a duplicate.
            context.ComFolderOperations.AddOrUpdate(p => p.Name, op);

            op = new ComFolderOperation()
            {
                Id = 2,
                Name = FolderOperationsEnum.ContentCreationAndModification.ToString()
            };
            context.ComFolderOperations.AddOrUpdate(p => p.Name, op);

            op = new ComFolderOperation()
            {
                Id = 3,
                Name = FolderOperationsEnum.ContentCut.ToString()
            };
            context.ComFolderOperations.AddOrUpdate(p => p.Name, op);

            op = new ComFolderOperation()
            {
                Id = 4,
                Name = FolderOperationsEnum.ContentDeletion.ToString()
            };
            context.ComFolderOperations.AddOrUpdate(p => p.Name, op);

            context.SaveChanges();
        }

        public void SeedFolderRoles(CompanyDbContext context)
        {
            // Roles grow cumulatively: Reader has operation 1, Editor 1 to 2, Contributor 1 to 3,
            // Owner 1 to 4, all with permission 1; the operation ids refer to the rows seeded in
            // SeedFolderOperations.
            var role = new ComFolderRole()
            {
                Id = 1,
                Name = FolderRolesEnum.Viewer.ToString(),
                ComFolderRoleOperations = new List<ComFolderRoleOperation>()
                {
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 1,
                        ComFolderPermissionId = 1
                    }
                }
            };
            // Matches roles by Name, so each role keeps one row across reruns.
            context.ComFolderRoles.AddOrUpdate(p => p.Name, role);

            role = new ComFolderRole()
            {
                Id = 2,
                Name = FolderRolesEnum.Creator.ToString(),
                ComFolderRoleOperations = new List<ComFolderRoleOperation>()
                {
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 1,
                        ComFolderPermissionId = 1
                    },
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 2,
                        ComFolderPermissionId = 1
                    }
                }
            };
            context.ComFolderRoles.AddOrUpdate(p => p.Name, role);

            role = new ComFolderRole()
            {
                Id = 3,
                Name = FolderRolesEnum.Organizer.ToString(),
                ComFolderRoleOperations = new List<ComFolderRoleOperation>()
                {
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 1,
                        ComFolderPermissionId = 1
                    },
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 2,
                        ComFolderPermissionId = 1
                    },
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 3,
                        ComFolderPermissionId = 1
                    }
                }
            };
            context.ComFolderRoles.AddOrUpdate(p => p.Name, role);

            role = new ComFolderRole()
            {
                Id = 4,
                Name = FolderRolesEnum.FullAccess.ToString(),
                ComFolderRoleOperations = new List<ComFolderRoleOperation>()
                {
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 1,
                        ComFolderPermissionId = 1
                    },
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 2,
                        ComFolderPermissionId = 1
                    },
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 3,
                        ComFolderPermissionId = 1
                    },
                    new ComFolderRoleOperation()
                    {
                        ComFolderOperationId = 4,
                        ComFolderPermissionId = 1
                    }
                }
            };
            context.ComFolderRoles.AddOrUpdate(p => p.Name, role);

            context.SaveChanges();
        }

        public void SeedRemoveFolderRoles(CompanyDbContext context)
        {
            // Delete runs as a single set-based statement immediately, outside the SaveChanges
            // below, and deletes nothing when no rows match.
            var opq = context.ComFolderRoleOperations.Where(p => p.ComFolderPermissionId == 2);
            opq.Delete();

            // Roles 5 to 8 are removed only if present, so the method can run repeatedly; the
            // removals are committed together by the final SaveChanges.
            var role = context.ComFolderRoles.FirstOrDefault(p => p.Id == 5);
            if (role != null)
                context.ComFolderRoles.Remove(role);

            role = context.ComFolderRoles.FirstOrDefault(p => p.Id == 6);
            if (role != null)
                context.ComFolderRoles.Remove(role);

            role = context.ComFolderRoles.FirstOrDefault(p => p.Id == 7);
            if (role != null)
                context.ComFolderRoles.Remove(role);

            role = context.ComFolderRoles.FirstOrDefault(p => p.Id == 8);
            if (role != null)
                context.ComFolderRoles.Remove(role);

            context.SaveChanges();
        }
    }
}
