/*
 * Evolves the database schema in both directions. Up widens name and path columns on the document
 * class, template folder and document extension tables, and drops their unique indexes before the
 * change and rebuilds them after it under the same names. It then adds four tables that each share
 * a primary key with ComTask, new task and participant columns, and two task indexes. Down undoes
 * each step in reverse order, so constraints and indexes are released before the columns and
 * tables they depend on change.
 */
namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class M00035 : DbMigration
    {
        public override void Up()
        {
            // SQL Server will not alter a column that an index uses, so these indexes are dropped
            // first and recreated after the AlterColumn calls.
            DropIndex("dbo.ComDocumentClass", "ISU_ComDocumentClass_00001");
            DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00001");
            DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00002");
            DropIndex("dbo.ComDocumentExtension", "IDX_ComExtension_Name");
            // Id is both the primary key and a foreign key to ComTask, so each row pairs with
            // exactly one existing task and a task has at most one row here. UpdateIndex is a
            // rowversion that the server rewrites on every insert and update.
            CreateTable(
                "dbo.ComTaskClosed",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        UpdateIndex = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComTask", t => t.Id)
                .Index(t => t.Id);
            
            // Same one-to-one shape as ComTaskClosed.
            CreateTable(
                "dbo.ComTaskOpen",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        UpdateIndex = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComTask", t => t.Id)
                .Index(t => t.Id);
            
            // Same one-to-one shape as ComTaskClosed.
            CreateTable(
                "dbo.ComTaskPrivate",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        UpdateIndex = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComTask", t => t.Id)
                .Index(t => t.Id);
            
            // Same one-to-one shape as ComTaskClosed.
            CreateTable(
                "dbo.ComTaskPublic",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        UpdateIndex = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComTask", t => t.Id)
                .Index(t => t.Id);
            
            // These columns are non-nullable and are added to a table that may already hold rows,
            // so existing rows need a default value, which is zero or false.
            AddColumn("dbo.ComTask", "TaskKind", c => c.Int(nullable: false));
            AddColumn("dbo.ComTask", "TaskStatus", c => c.Int(nullable: false));
            // The supervisor and owner strings are nullable, so existing tasks get NULL. A 255
            // limit keeps them short enough to index.
            AddColumn("dbo.ComTask", "TaskSupervisor", c => c.String(maxLength: 255));
            AddColumn("dbo.ComTask", "TaskOwner", c => c.String(maxLength: 255));
            AddColumn("dbo.ComTask", "IsHighPriority", c => c.Boolean(nullable: false));
            AddColumn("dbo.ComTaskParticipant", "IsSupervisor", c => c.Boolean(nullable: false));
            AddColumn("dbo.ComTaskParticipant", "IsSelfMadeSupervisor", c => c.Boolean(nullable: false));
            // The limit grows from 50 to 255. Down restores 50, so that step requires every stored
            // name to fit in 50 characters.
            AlterColumn("dbo.ComDocumentClass", "Name", c => c.String(nullable: false, maxLength: 255));
            AlterColumn("dbo.ComTemplateFolder", "Name", c => c.String(nullable: false, maxLength: 255));
            // IdPath grows from 200 to 255 and stays required.
            AlterColumn("dbo.ComTemplateFolder", "IdPath", c => c.String(nullable: false, maxLength: 255));
            // Name stays nullable. A unique index in SQL Server still allows only one NULL row.
            AlterColumn("dbo.ComDocumentExtension", "Name", c => c.String(maxLength: 255));
            CreateIndex("dbo.ComDocumentClass", "Name", unique: true, name: "ISU_ComDocumentClass_00001");
            // Uniqueness is per category. For example, two folders may share an IdPath if their
            // ComFolderCategoryId values are 1 and 2, but not if both are 1.
            CreateIndex("dbo.ComTemplateFolder", new[] { "ComFolderCategoryId", "IdPath" }, unique: true, name: "ISU_ComTemplateFolder_00001");
            CreateIndex("dbo.ComTemplateFolder", new[] { "ComFolderCategoryId", "ParentFolderId", "Name" }, unique: true, name: "ISU_ComTemplateFolder_00002");
            CreateIndex("dbo.ComDocumentExtension", "Name", unique: true, name: "IDX_ComExtension_Name");
            // No unique flag is set, so many tasks may share a supervisor or an owner.
            CreateIndex("dbo.ComTask", "TaskSupervisor", name: "ISU_ComTask_00001");
            CreateIndex("dbo.ComTask", "TaskOwner", name: "ISU_ComTask_00002");
        }
        
        /// <summary>
        /// Foreign keys go before their tables, and indexes go before the columns they cover are
        /// narrowed or dropped. The four unique indexes are rebuilt last, on the narrowed columns.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.ComTaskPublic", "Id", "dbo.ComTask");
            DropForeignKey("dbo.ComTaskPrivate", "Id", "dbo.ComTask");
            DropForeignKey("dbo.ComTaskOpen", "Id", "dbo.ComTask");
            DropForeignKey("dbo.ComTaskClosed", "Id", "dbo.ComTask");
            // These drop the indexes that the CreateTable calls in Up created on each Id column.
            DropIndex("dbo.ComTaskPublic", new[] { "Id" });
            DropIndex("dbo.ComTaskPrivate", new[] { "Id" });
            DropIndex("dbo.ComTaskOpen", new[] { "Id" });
            DropIndex("dbo.ComTaskClosed", new[] { "Id" });
            DropIndex("dbo.ComTask", "ISU_ComTask_00002");
            DropIndex("dbo.ComTask", "ISU_ComTask_00001");
            DropIndex("dbo.ComDocumentExtension", "IDX_ComExtension_Name");
            DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00002");
            DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00001");
            DropIndex("dbo.ComDocumentClass", "ISU_ComDocumentClass_00001");
            AlterColumn("dbo.ComDocumentExtension", "Name", c => c.String(maxLength: 50));
            AlterColumn("dbo.ComTemplateFolder", "IdPath", c => c.String(nullable: false, maxLength: 200));
            AlterColumn("dbo.ComTemplateFolder", "Name", c => c.String(nullable: false, maxLength: 50));
            AlterColumn("dbo.ComDocumentClass", "Name", c => c.String(nullable: false, maxLength: 50));
            // Dropping these columns discards their data. Running Up again brings back only
            // defaults and NULLs.
            DropColumn("dbo.ComTaskParticipant", "IsSelfMadeSupervisor");
            DropColumn("dbo.ComTaskParticipant", "IsSupervisor");
            DropColumn("dbo.ComTask", "IsHighPriority");
            DropColumn("dbo.ComTask", "TaskOwner");
            DropColumn("dbo.ComTask", "TaskSupervisor");
            DropColumn("dbo.ComTask", "TaskStatus");
            DropColumn("dbo.ComTask", "TaskKind");
            // The tables can be dropped only now, because their foreign keys to ComTask were
            // released first.
            DropTable("dbo.ComTaskPublic");
            DropTable("dbo.ComTaskPrivate");
            DropTable("dbo.ComTaskOpen");
            DropTable("dbo.ComTaskClosed");
            CreateIndex("dbo.ComDocumentExtension", "Name", unique: true, name: "IDX_ComExtension_Name");
            CreateIndex("dbo.ComTemplateFolder", new[] { "ComFolderCategoryId", "ParentFolderId", "Name" }, unique: true, name: "ISU_ComTemplateFolder_00002");
            CreateIndex("dbo.ComTemplateFolder", new[] { "ComFolderCategoryId", "IdPath" }, unique: true, name: "ISU_ComTemplateFolder_00001");
            CreateIndex("dbo.ComDocumentClass", "Name", unique: true, name: "ISU_ComDocumentClass_00001");
        }
    }
}
