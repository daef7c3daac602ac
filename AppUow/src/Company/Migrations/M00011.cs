namespace AppUow.Company.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00011 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.ComFolderLine",
                c => new
                    {
                        ParentFolderId = c.Long(nullable: false),
                        ChildFolderId = c.Long(nullable: false),
                        xmin = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.ParentFolderId, t.ChildFolderId })
                .ForeignKey("dbo.ComFolder", t => t.ChildFolderId)
                .ForeignKey("dbo.ComFolder", t => t.ParentFolderId)
                .Index(t => t.ParentFolderId)
                .Index(t => t.ChildFolderId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ComFolderLine", "ParentFolderId", "dbo.ComFolder");
            DropForeignKey("dbo.ComFolderLine", "ChildFolderId", "dbo.ComFolder");
            DropIndex("dbo.ComFolderLine", new[] { "ChildFolderId" });
            DropIndex("dbo.ComFolderLine", new[] { "ParentFolderId" });
            DropTable("dbo.ComFolderLine");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201808020430267_M00011"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(M00011));
    }
}
