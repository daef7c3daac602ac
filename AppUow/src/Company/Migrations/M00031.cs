namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00031 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00004");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00005");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00006");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00007");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00008");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00009");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00010");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00011");
            DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00012");

            UpExtension();
        }

        public void UpExtension()
        {
            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectFolderId] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectFolderId] ASC
             )
             WHERE ([AuditObjectFolderId] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectFolderId2] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectFolderId2] ASC
             )
             WHERE ([AuditObjectFolderId2] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectFolderId3] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectFolderId3] ASC
             )
             WHERE ([AuditObjectFolderId3] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectUserSid] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectUserSid] ASC
             )
             WHERE ([AuditObjectUserSid] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectRoleSid] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectRoleSid] ASC
             )
             WHERE ([AuditObjectRoleSid] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectGroupId] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectGroupId] ASC
             )
             WHERE ([AuditObjectGroupId] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectFolderRoleId] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectFolderRoleId] ASC
             )
             WHERE ([AuditObjectFolderRoleId] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectDocumentId] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectDocumentId] ASC
             )
             WHERE ([AuditObjectDocumentId] IS NOT NULL)"
             );

            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComAuditEntry_AuditObjectArchiveDatabaseId] ON [dbo].[ComAuditEntry]
             (
                [AuditObjectArchiveDatabaseId] ASC
             )
             WHERE ([AuditObjectArchiveDatabaseId] IS NOT NULL)"
             );
        }

        public void DownExtension()
        {
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectFolderId");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectFolderId2");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectFolderId3");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectUserSid");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectRoleSid");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectGroupId");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectFolderRoleId");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectDocumentId");
            DropIndex("dbo.ComAuditEntry", "IFX_ComAuditEntry_AuditObjectArchiveDatabaseId");
        }

        public override void Down()
        {
            DownExtension();

            CreateIndex("dbo.ComAuditEntry", "AuditObjectArchiveDatabaseId", unique: false, name: "ISU_ComAuditEntry_00012");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectDocumentId", unique: false, name: "ISU_ComAuditEntry_00011");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectFolderId3", unique: false, name: "ISU_ComAuditEntry_00010");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectFolderId2", unique: false, name: "ISU_ComAuditEntry_00009");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectFolderId", unique: false, name: "ISU_ComAuditEntry_00008");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectFolderRoleId", unique: false, name: "ISU_ComAuditEntry_00007");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectGroupId", unique: false, name: "ISU_ComAuditEntry_00006");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectRoleSid", unique: false, name: "ISU_ComAuditEntry_00005");
            CreateIndex("dbo.ComAuditEntry", "AuditObjectUserSid", unique: false, name: "ISU_ComAuditEntry_00004");
        }

        string IMigrationMetadata.Id
        {
            get { return "201901090845147_M00031"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return ((global::System.Resources.ResourceManager)(this.Resources)).GetString("Target"); }
        }

        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(M00031));
    }
}
