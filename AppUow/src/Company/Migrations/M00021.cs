/*
 * Creates dbo.ComDocumentDeletionPoint and dbo.ComFolderDeletionPoint. Each is keyed by the id of
 * the document or folder it points to, so each row pairs one-to-one with a ComDocument or
 * ComFolder. Down takes the schema apart again.
 */
namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class M00021 : DbMigration
    {
        public override void Up()
        {
            // The primary key is also the foreign key to ComDocument, which allows at most one row
            // per document. ComFolderId may be null. RowVersion is a rowversion column that the
            // server updates on every write, and EF uses it as a concurrency token.
            CreateTable(
                "dbo.ComDocumentDeletionPoint",
                c => new
                    {
                        ComDocumentId = c.Long(nullable: false),
                        ComFolderId = c.Long(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.ComDocumentId)
                .ForeignKey("dbo.ComDocument", t => t.ComDocumentId)
                .ForeignKey("dbo.ComFolder", t => t.ComFolderId)
                .Index(t => t.ComDocumentId)
                .Index(t => t.ComFolderId);
            
            // ComFolderId both keys the row and references ComFolder, and ParentFolderId is a
            // second, optional reference to the same table.
            CreateTable(
                "dbo.ComFolderDeletionPoint",
                c => new
                    {
                        ComFolderId = c.Long(nullable: false),
                        ParentFolderId = c.Long(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.ComFolderId)
                .ForeignKey("dbo.ComFolder", t => t.ComFolderId)
                .ForeignKey("dbo.ComFolder", t => t.ParentFolderId)
                .Index(t => t.ComFolderId)
                .Index(t => t.ParentFolderId);
            
        }
        
        public override void Down()
        {
            // Foreign keys are removed first, then indexes, then both tables, which reverses the
            // order Up built them in.
            DropForeignKey("dbo.ComFolderDeletionPoint", "ParentFolderId", "dbo.ComFolder");
            DropForeignKey("dbo.ComFolderDeletionPoint", "ComFolderId", "dbo.ComFolder");
            DropForeignKey("dbo.ComDocumentDeletionPoint", "ComFolderId", "dbo.ComFolder");
            DropForeignKey("dbo.ComDocumentDeletionPoint", "ComDocumentId", "dbo.ComDocument");
            DropIndex("dbo.ComFolderDeletionPoint", new[] { "ParentFolderId" });
            DropIndex("dbo.ComFolderDeletionPoint", new[] { "ComFolderId" });
            DropIndex("dbo.ComDocumentDeletionPoint", new[] { "ComFolderId" });
            DropIndex("dbo.ComDocumentDeletionPoint", new[] { "ComDocumentId" });
            DropTable("dbo.ComFolderDeletionPoint");
            DropTable("dbo.ComDocumentDeletionPoint");
        }
    }
}
