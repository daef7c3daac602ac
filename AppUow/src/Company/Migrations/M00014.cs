namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00014 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00001");
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00002");
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00003");
            DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00004");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00001");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00002");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00003");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00004");

            UpExtension();
        }
        
        public void UpExtension()
        {
            Sql
(
    @"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_StringValueOnly] ON [dbo].[ComFolderAttribute]
             (
                [StringValue] ASC 
             )
             WHERE ([StringValue] IS NOT NULL)"
);
            Sql
(
    @"CREATE NONCLUSTERED INDEX
             [IFX_ComDocumentAttribute_StringValueOnly] ON [dbo].[ComDocumentAttribute]
             (
                [StringValue] ASC 
             )
             WHERE ([StringValue] IS NOT NULL)"
);
        }
        
        public void DownExtension()
        {
            DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_StringValueOnly");
            DropIndex("dbo.ComDocumentAttribute", "IFX_ComDocumentAttribute_StringValueOnly");
        }

        public override void Down()
        {
            DownExtension();

            CreateIndex("dbo.ComFolderAttribute", new[] { "ComAttributeId", "BooleanValue" }, unique: false, name: "ISU_ComFolderAttribute_00004");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComAttributeId", "IntegerValue" }, unique: false, name: "ISU_ComFolderAttribute_00003");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComAttributeId", "DateTimeValue" }, unique: false, name: "ISU_ComFolderAttribute_00002");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00001");
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComAttributeId", "BooleanValue" }, unique: false, name: "ISU_ComDocumentAttribute_00004");
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComAttributeId", "IntegerValue" }, unique: false, name: "ISU_ComDocumentAttribute_00003");
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComAttributeId", "DateTimeValue" }, unique: false, name: "ISU_ComDocumentAttribute_00002");
            CreateIndex("dbo.ComDocumentAttribute", new[] { "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComDocumentAttribute_00001");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201808051120415_M00014"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(M00014));
    }
}
