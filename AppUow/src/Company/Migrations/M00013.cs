namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00013 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00005");
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00006");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00005");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00006");
        }
        
        public override void Down()
        {
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00006");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00005");
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComDocumentId", "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComDocumentAttribute_00006");
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComDocumentId", "StringValue" }, unique: false, name: "ISU_ComDocumentAttribute_00005");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201808040427424_M00013"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(M00013));
    }
}
