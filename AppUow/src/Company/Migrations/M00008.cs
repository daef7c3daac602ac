namespace AppUow.Company.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00008 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_StringValue");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00005");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00006");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00001");
            AlterColumn("dbo.ComFolderAttribute", "StringValue", c => c.String(maxLength: 255, storeType: "varchar"));
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00005");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00006");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00001");
            UpExtension();
        }
        
        public void UpExtension()
        {
            Sql(
   @"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_StringValue] ON [dbo].[ComFolderAttribute]
             (
                [ComAttributeId] ASC,
                [StringValue] ASC 
             )
             WHERE ([StringValue] IS NOT NULL)");
        }
        
        public void DownExtension()
        {
            Sql(
    @"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_StringValue] ON [dbo].[ComFolderAttribute]
             (
                [ComAttributeId] ASC,
                [StringValue] ASC 
             )
             WHERE ([StringValue] IS NOT NULL)");
        }

        public override void Down()
        {
            DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_StringValue");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00001");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00006");
            DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00005");
            AlterColumn("dbo.ComFolderAttribute", "StringValue", c => c.String(maxLength: 200, storeType: "varchar"));
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00001");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "ComAttributeId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00006");
            CreateIndex("dbo.ComFolderAttribute", new[] { "ComFolderId", "StringValue" }, unique: false, name: "ISU_ComFolderAttribute_00005");
            DownExtension();
        }

        string IMigrationMetadata.Id
        {
            get { return "201807271221085_M00008"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(M00008));
    }
}
