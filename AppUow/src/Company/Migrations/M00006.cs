namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00006 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComDocumentId", "ComAttributeId" }, unique: false, name: "ISU_ComDocumentAttribute_00007");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "ComAttributeId" }, unique: false, name: "ISU_ComFolderAttribute_00007");
        }
        
        public override void Down()
        {
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00007");
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00007");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201807161124494_M00006"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(M00006));
    }
}
