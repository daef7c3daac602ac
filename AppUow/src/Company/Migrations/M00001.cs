/*
 * Defines the database rollback for the Company schema, plus a set of filtered indexes written as
 * raw T-SQL. UpExtension adds partial unique and non-unique indexes on ComFolder, ComDocument and
 * ComFolderAttribute. DownExtension drops those same eight indexes by name. Down calls
 * DownExtension first, then drops every foreign key, then the remaining indexes, then every table,
 * so no constraint or index is left pointing at a table that is already gone. The explicit
 * IMigrationMetadata members give Entity Framework the migration's Id, a null Source and a Target
 * string read from this type's resources.
 */
using System;
using System.Data.Entity.Migrations;

namespace AppUow.Company.Migrations
{   
    public sealed partial class M00001 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        /// <summary>
        /// Each index is a filtered index, so it covers and, if unique, constrains only the rows
        /// that match its WHERE clause. For example, under IFX_ComFolder_ParentFolder_Name, two
        /// folders with the same ParentFolderId and Name conflict only if both have ObjectState 1
        /// or 2. If one has ObjectState 3, the insert succeeds. SQL Server treats NULL keys as
        /// equal in a unique index, so root folders with a NULL ParentFolderId and the same Name
        /// also collide while in those states. IFX_ComDocument_ComFolderId_Name only covers
        /// documents with ObjectState 1 and no parent document.
        /// </summary>
        public void UpExtension()
        {
            // [dbo].[ComFolder] User-Defined Constraint:
            // The name should be unique within the parent folder
            this.Sql(@"CREATE UNIQUE NONCLUSTERED INDEX
             [IFX_ComFolder_ParentFolder_Name] ON [dbo].[ComFolder]
             (
                [ParentFolderId] ASC,
                [Name] ASC 
             )
             WHERE ([ObjectState] IN (1,2))");
            
            // [dbo].[ComDocument] User-Defined Constraint:
            // The name should be unique within the root folder.
            this.Sql(@"CREATE UNIQUE NONCLUSTERED INDEX
             [IFX_ComDocument_ComFolderId_Name] ON [dbo].[ComDocument]
             (
                [ComFolderId] ASC,
                [Name] ASC 
             )
             WHERE (([ObjectState] = 1) AND (ParentDocumentId IS NULL))");
            
            // Unique over child documents only: the filter keeps just rows with a parent, and it
            // does not look at ObjectState. So two children of the same parent can never share a
            // Name, whatever their state. Leaving out the NULL-parent rows also keeps top-level
            // documents from colliding with each other here. The ComFolderAttribute indexes below
            // are not unique; each leads with ComAttributeId and covers only rows where its typed
            // value column is filled. The FolderKind filter lists sixteen values, so folders of
            // any other kind are not in that index.
            this.Sql(@"CREATE UNIQUE NONCLUSTERED INDEX
             [IFX_ComDocument_ParentDocument_Name] ON [dbo].[ComDocument]
             (
                [ParentDocumentId] ASC,
                [Name] ASC 
             )
             WHERE ([ParentDocumentId] IS NOT NULL)");
             
            // [dbo].[ComFolderAttribute] User-Defined Constraint:
            // String Attribute Index
            this.Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_StringValue] ON [dbo].[ComFolderAttribute]
             (
                [ComAttributeId] ASC,
                [StringValue] ASC 
             )
             WHERE ([StringValue] IS NOT NULL)");

            // [dbo].[ComFolderAttribute] User-Defined Constraint:
            // Integer Attribute Index
            this.Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_IntegerValue] ON [dbo].[ComFolderAttribute]
             (
                [ComAttributeId] ASC,
                [IntegerValue] ASC 
             )
             WHERE ([IntegerValue] IS NOT NULL)");
            
            // [dbo].[ComFolderAttribute] User-Defined Constraint:
            // DateTime Attribute Index
            this.Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_DateTimeValue] ON [dbo].[ComFolderAttribute]
             (
                [ComAttributeId] ASC,
                [DateTimeValue] ASC 
             )
             WHERE ([DateTimeValue] IS NOT NULL)");
             
            // [dbo].[ComFolderAttribute] User-Defined Constraint:
            // Boolean Attribute Index
            this.Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComFolderAttribute_BooleanValue] ON [dbo].[ComFolderAttribute]
             (
                [ComAttributeId] ASC,
                [BooleanValue] ASC 
             )
             WHERE ([BooleanValue] IS NOT NULL)");
             
            // [dbo].[ComFolder] User-Defined Constraint:
            // FolderKind Index
            this.Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComFolder_FolderKind] ON [dbo].[ComFolder]
             (
                [FolderKind] ASC
             )
             WHERE ([FolderKind] IN (1,2,3,5,6,7,8,9,11,13,14,15,16,17,18,19))");
        }

        /// <summary>
        /// Removes exactly the eight indexes that UpExtension creates, each named as in its CREATE
        /// statement. It is the first step of Down, so these drops run while their tables still
        /// exist.
        /// </summary>
        public void DownExtension()
        {
            // This DropIndex overload takes an explicit index name, not columns. The name must
            // match the CREATE text exactly, or the generated DROP INDEX fails to find the index.
            this.DropIndex("dbo.ComDocument", "IFX_ComDocument_ParentDocument_Name");
            this.DropIndex("dbo.ComDocument", "IFX_ComDocument_ComFolderId_Name");
            this.DropIndex("dbo.ComFolder", "IFX_ComFolder_ParentFolder_Name");
            // The four typed-value indexes on ComFolderAttribute do not depend on one another, so
            // their drop order here does not matter.
            this.DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_StringValue");
            this.DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_IntegerValue");
            this.DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_DateTimeValue");
            this.DropIndex("dbo.ComFolderAttribute", "IFX_ComFolderAttribute_BooleanValue");
            // This index sits on the same table as IFX_ComFolder_ParentFolder_Name, dropped above;
            // each drop only touches its own named index.
            this.DropIndex("dbo.ComFolder", "IFX_ComFolder_FolderKind");
        }

        /// <summary>
        /// Rolls back the whole schema in four phases: the hand-written filtered indexes, then all
        /// foreign keys, then all remaining indexes, then all tables. Moving a DropTable above the
        /// DropForeignKey calls that reference its table would make SQL Server refuse the drop,
        /// because a table cannot be dropped while a foreign key constraint still references it.
        /// </summary>
        public override void Down()
        {
            // This must run before any DropTable. Each DropIndex targets a table by name and would
            // fail once that table had been removed.
            this.DownExtension();
            
            // From here to the first DropIndex, every foreign key in the schema is dropped. After
            // that, the tables can be removed in any order. Each call names the dependent table,
            // its column and the principal table.
            this.DropForeignKey("dbo.AspNetUserRoles", "UserId", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.AspNetUserLogins", "UserId", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.AspNetUserClaims", "UserId", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.AspNetUserRoles", "RoleId", "dbo.AspNetRoles");
            this.DropForeignKey("dbo.ComSolutionVersionComponent", "ComSolutionVersionId", "dbo.ComSolutionVersion");
            this.DropForeignKey("dbo.ComSolutionVersionComponent", "ComExecutableVersionId", "dbo.ComExecutableVersion");
            this.DropForeignKey("dbo.ComExecutableVersion", "ComExecutableId", "dbo.ComExecutable");
            this.DropForeignKey("dbo.ComAuditEntry", "ComActivityTypeId", "dbo.ComActivityType");
            // ComAuditEntry references both ComActivityType and ComUser. Both links must be gone
            // before either principal table is dropped near the end of this method.
            this.DropForeignKey("dbo.ComAuditEntry", "ActorSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComUserRole", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComUserRole", "ComRoleSid", "dbo.ComRole");
            this.DropForeignKey("dbo.ComNote", "CreatedByComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComDocumentVersion", "CreatedByComUserSid", "dbo.ComUser");
            // ComDocumentVersionBlob uses its own Id as the foreign key to ComDocumentVersion, so
            // the two tables share primary key values.
            this.DropForeignKey("dbo.ComDocumentVersionBlob", "Id", "dbo.ComDocumentVersion");
            this.DropForeignKey("dbo.ComDocumentVersion", "ComDocumentId", "dbo.ComDocument");
            // Self-reference: ComDocument.ParentDocumentId points back into ComDocument. Dropping
            // it first lets the table itself be dropped later without a constraint on itself
            // blocking it.
            this.DropForeignKey("dbo.ComDocument", "ParentDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComTaskParticipant", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComTaskParticipant", "ComDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComTaskNoteDocument", "ComTaskNoteId", "dbo.ComTaskNote");
            this.DropForeignKey("dbo.ComTaskNoteMemo", "CreatedByComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComTaskNoteMemo", "ComTaskNoteId", "dbo.ComTaskNote");
            this.DropForeignKey("dbo.ComTaskNote", "ComDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComTaskNoteDocument", "ComDocumentId", "dbo.ComDocument");
            // Like ComTask, ComSimpleDocument, ComDocumentLive, ComDocumentDeleted and
            // ComDocumentArchived, ComTaskDocument keys its Id to ComDocument.Id. Each such row
            // extends one ComDocument row.
            this.DropForeignKey("dbo.ComTaskDocument", "Id", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComTaskHistoryEntry", "ComTaskId", "dbo.ComTask");
            this.DropForeignKey("dbo.ComTaskHistoryEntry", "ComActivityTypeId", "dbo.ComActivityType");
            this.DropForeignKey("dbo.ComTaskHistoryEntry", "ActorSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComTask", "Id", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComSimpleDocument", "Id", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComDocumentLive", "Id", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComDocument", "ComDocumentExtensionId", "dbo.ComDocumentExtension");
            this.DropForeignKey("dbo.ComDocumentDeleted", "Id", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComDocument", "ComDocumentClassId", "dbo.ComDocumentClass");
            this.DropForeignKey("dbo.ComDocumentAttribute", "ComDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComDocumentAttribute", "ComAttributeId", "dbo.ComAttribute");
            this.DropForeignKey("dbo.ComDocumentClassAttribute", "ComDocumentClassId", "dbo.ComDocumentClass");
            this.DropForeignKey("dbo.ComDocumentClass", "ComExternalApplicationCd", "dbo.ComExternalApplication");
            this.DropForeignKey("dbo.ComExternalApplicationRootFolder", "ComFolderId", "dbo.ComFolder");
            // ComFolder's own parent link, the folder counterpart of ComDocument.ParentDocumentId
            // above.
            this.DropForeignKey("dbo.ComFolder", "ParentFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFolder", "ComTemplateFolderId", "dbo.ComTemplateFolder");
            this.DropForeignKey("dbo.ComReminder", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComReminder", "ComNotificationId", "dbo.ComNotification");
            this.DropForeignKey("dbo.ComNotification", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComNotificationParticipant", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComNotificationParticipant", "ComNotificationId", "dbo.ComNotification");
            this.DropForeignKey("dbo.ComNotification", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComNotification", "ComDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComReminder", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComReminder", "ComDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComNote", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComNote", "ComDocumentId", "dbo.ComDocument");
            this.DropForeignKey("dbo.ComFolder", "ComIconId", "dbo.ComIcon");
            this.DropForeignKey("dbo.ComGroupFolderRole", "ComGroupId", "dbo.ComGroup");
            this.DropForeignKey("dbo.ComUserGroup", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComUserGroup", "ComGroupId", "dbo.ComGroup");
            this.DropForeignKey("dbo.ComGroupFolderRole", "ComFolderRoleId", "dbo.ComFolderRole");
            this.DropForeignKey("dbo.ComUserFolderRole", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComUserFolderRole", "ComFolderRoleId", "dbo.ComFolderRole");
            this.DropForeignKey("dbo.ComUserFolderRole", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFolderRoleOperation", "ComFolderRoleId", "dbo.ComFolderRole");
            this.DropForeignKey("dbo.ComFolderRoleOperation", "ComFolderPermissionId", "dbo.ComFolderPermission");
            this.DropForeignKey("dbo.ComFolderRoleOperation", "ComFolderOperationId", "dbo.ComFolderOperation");
            this.DropForeignKey("dbo.ComGroupFolderRole", "ComFolderId", "dbo.ComFolder");
            // ComFolderLive, ComFolderDeleted and ComFolderArchived each key their Id to
            // ComFolder.Id, the same pattern the document tables use.
            this.DropForeignKey("dbo.ComFolderLive", "Id", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFolderDeleted", "Id", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFolder", "ComFolderCategoryId", "dbo.ComFolderCategory");
            this.DropForeignKey("dbo.ComFolderCategory", "ComIconId", "dbo.ComIcon");
            // ComTemplateFolder has its own ParentFolderId self-reference, separate from
            // ComFolder's.
            this.DropForeignKey("dbo.ComTemplateFolder", "ParentFolderId", "dbo.ComTemplateFolder");
            this.DropForeignKey("dbo.ComTemplateFolder", "ComIconId", "dbo.ComIcon");
            this.DropForeignKey("dbo.ComTemplateFolder", "ComFolderCategoryId", "dbo.ComFolderCategory");
            this.DropForeignKey("dbo.ComFolderCategoryAttribute", "ComFolderCategoryId", "dbo.ComFolderCategory");
            this.DropForeignKey("dbo.ComFolderCategoryAttribute", "ComAttributeId", "dbo.ComAttribute");
            this.DropForeignKey("dbo.ComFolderCategory", "ComExternalApplicationCd", "dbo.ComExternalApplication");
            this.DropForeignKey("dbo.ComFolderAttribute", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFolderAttribute", "ComAttributeId", "dbo.ComAttribute");
            this.DropForeignKey("dbo.ComFolderArchived", "Id", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFavourite", "ComUserSid", "dbo.ComUser");
            this.DropForeignKey("dbo.ComFavourite", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComFolder", "ComExternalApplicationCd", "dbo.ComExternalApplication");
            // ComDocument.ComFolderId is the link that places documents in folders. It is also the
            // first key column of IFX_ComDocument_ComFolderId_Name, which DownExtension has
            // already removed.
            this.DropForeignKey("dbo.ComDocument", "ComFolderId", "dbo.ComFolder");
            this.DropForeignKey("dbo.ComExternalApplicationRootFolder", "ComExternalApplicationWindowsFolderId", "dbo.ComExternalApplicationWindowsFolder");
            this.DropForeignKey("dbo.ComExternalApplicationWindowsFolder", "ComExternalApplicationCd", "dbo.ComExternalApplication");
            this.DropForeignKey("dbo.ComExternalApplicationFeature", "ComExternalApplicationCd", "dbo.ComExternalApplication");
            this.DropForeignKey("dbo.ComAttribute", "ComExternalApplicationCd", "dbo.ComExternalApplication");
            this.DropForeignKey("dbo.ComDocumentClassAttribute", "ComAttributeId", "dbo.ComAttribute");
            this.DropForeignKey("dbo.ComAttribute", "ComAtomicDataTypeId", "dbo.ComAtomicDataType");
            this.DropForeignKey("dbo.ComDocumentArchived", "Id", "dbo.ComDocument");
            // Index drops start here. Calls that pass a column array let Entity Framework derive
            // the default IX_ name from the columns. Calls that pass a string use that exact index
            // name.
            this.DropIndex("dbo.AspNetUserLogins", new[] { "UserId" });
            this.DropIndex("dbo.AspNetUserClaims", new[] { "UserId" });
            // AspNetUsers and AspNetRoles carry named unique indexes on the user and role names.
            // They are dropped by those names, not by column.
            this.DropIndex("dbo.AspNetUsers", "UserNameIndex");
            this.DropIndex("dbo.AspNetUserRoles", new[] { "RoleId" });
            this.DropIndex("dbo.AspNetUserRoles", new[] { "UserId" });
            this.DropIndex("dbo.AspNetRoles", "RoleNameIndex");
            // The ISU_, IMU_ and IDX_ names are explicit index names and must match the names the
            // indexes were created with.
            this.DropIndex("dbo.ComSystemSetting", "ISU_ComSystemSetting_00001");
            this.DropIndex("dbo.ComSolutionVersion", "IDX_ComSolutionVersion_1");
            this.DropIndex("dbo.ComSolutionVersionComponent", new[] { "ComExecutableVersionId" });
            this.DropIndex("dbo.ComSolutionVersionComponent", new[] { "ComSolutionVersionId" });
            this.DropIndex("dbo.ComExecutableVersion", new[] { "ComExecutableId" });
            this.DropIndex("dbo.ComExecutableVersion", "IDX_ComExecutableVersion_1");
            this.DropIndex("dbo.ComArchiveDatabase", "ISU_ComArchiveDatabase_00001");
            this.DropIndex("dbo.ComRole", new[] { "Name" });
            this.DropIndex("dbo.ComUserRole", "ISU_ComUserRole_00001");
            this.DropIndex("dbo.ComDocumentVersionBlob", new[] { "Id" });
            this.DropIndex("dbo.ComTaskParticipant", "IMU_ComTaskParticipant_00001");
            this.DropIndex("dbo.ComTaskNoteMemo", new[] { "CreatedByComUserSid" });
            this.DropIndex("dbo.ComTaskNoteMemo", new[] { "ComTaskNoteId" });
            this.DropIndex("dbo.ComTaskNote", new[] { "ComDocumentId" });
            this.DropIndex("dbo.ComTaskNoteDocument", new[] { "ComDocumentId" });
            this.DropIndex("dbo.ComTaskNoteDocument", new[] { "ComTaskNoteId" });
            this.DropIndex("dbo.ComTaskDocument", new[] { "Id" });
            this.DropIndex("dbo.ComTaskHistoryEntry", new[] { "ComTaskId" });
            this.DropIndex("dbo.ComTaskHistoryEntry", new[] { "ComActivityTypeId" });
            this.DropIndex("dbo.ComTaskHistoryEntry", new[] { "ActorSid" });
            this.DropIndex("dbo.ComTask", new[] { "Id" });
            this.DropIndex("dbo.ComSimpleDocument", new[] { "Id" });
            this.DropIndex("dbo.ComDocumentLive", new[] { "Id" });
            this.DropIndex("dbo.ComDocumentExtension", "IDX_ComExtension_Name");
            this.DropIndex("dbo.ComDocumentDeleted", new[] { "Id" });
            this.DropIndex("dbo.ComNotificationParticipant", "IMU_ComNotificationParticipant_00001");
            this.DropIndex("dbo.ComNotification", new[] { "ComDocumentId" });
            this.DropIndex("dbo.ComNotification", new[] { "ComFolderId" });
            this.DropIndex("dbo.ComNotification", new[] { "ComUserSid" });
            this.DropIndex("dbo.ComReminder", new[] { "ComNotificationId" });
            this.DropIndex("dbo.ComReminder", new[] { "ComDocumentId" });
            this.DropIndex("dbo.ComReminder", new[] { "ComFolderId" });
            this.DropIndex("dbo.ComReminder", new[] { "ComUserSid" });
            this.DropIndex("dbo.ComNote", new[] { "CreatedByComUserSid" });
            this.DropIndex("dbo.ComNote", new[] { "ComDocumentId" });
            this.DropIndex("dbo.ComNote", new[] { "ComFolderId" });
            this.DropIndex("dbo.ComUserGroup", "ISU_ComUserGroup_00001");
            this.DropIndex("dbo.ComGroup", new[] { "Name" });
            this.DropIndex("dbo.ComUserFolderRole", "ISU_ComUserFolderRole_00001");
            this.DropIndex("dbo.ComFolderPermission", new[] { "Name" });
            this.DropIndex("dbo.ComFolderOperation", new[] { "Name" });
            this.DropIndex("dbo.ComFolderRoleOperation", new[] { "ComFolderPermissionId" });
            this.DropIndex("dbo.ComFolderRoleOperation", "IMU_ComFolderRoleOperation_00001");
            this.DropIndex("dbo.ComFolderRole", new[] { "Name" });
            this.DropIndex("dbo.ComGroupFolderRole", "ISU_ComGroupFolderRole_00001");
            this.DropIndex("dbo.ComFolderLive", new[] { "Id" });
            this.DropIndex("dbo.ComFolderDeleted", new[] { "Id" });
            this.DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00002");
            this.DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00001");
            this.DropIndex("dbo.ComTemplateFolder", new[] { "ComIconId" });
            this.DropIndex("dbo.ComFolderCategoryAttribute", "IDX_ComFolderCategory_00001");
            this.DropIndex("dbo.ComFolderCategory", new[] { "ComIconId" });
            this.DropIndex("dbo.ComFolderCategory", new[] { "ComExternalApplicationCd" });
            this.DropIndex("dbo.ComFolderCategory", "ISU_ComFolderCategory_00001");
            // These four ISU_ComFolderAttribute indexes are separate from the
            // IFX_ComFolderAttribute filtered indexes that DownExtension already dropped.
            this.DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00004");
            this.DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00003");
            this.DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00002");
            this.DropIndex("dbo.ComFolderAttribute", "ISU_ComFolderAttribute_00001");
            this.DropIndex("dbo.ComFolderAttribute", new[] { "ComFolderId" });
            this.DropIndex("dbo.ComFolderArchived", new[] { "Id" });
            this.DropIndex("dbo.ComFavourite", new[] { "ComFolderId" });
            this.DropIndex("dbo.ComFavourite", new[] { "ComUserSid" });
            // ComFolder's IdPath column index is dropped with the column overload, as are the
            // other single-column ComFolder indexes that follow.
            this.DropIndex("dbo.ComFolder", new[] { "IdPath" });
            this.DropIndex("dbo.ComFolder", new[] { "ComTemplateFolderId" });
            this.DropIndex("dbo.ComFolder", new[] { "ComExternalApplicationCd" });
            this.DropIndex("dbo.ComFolder", new[] { "ComIconId" });
            this.DropIndex("dbo.ComFolder", new[] { "ComFolderCategoryId" });
            this.DropIndex("dbo.ComFolder", "IMU_ComFolder_00001");
            this.DropIndex("dbo.ComExternalApplicationRootFolder", new[] { "ComFolderId" });
            this.DropIndex("dbo.ComExternalApplicationRootFolder", new[] { "ComExternalApplicationWindowsFolderId" });
            this.DropIndex("dbo.ComExternalApplicationWindowsFolder", new[] { "ComExternalApplicationCd" });
            this.DropIndex("dbo.ComExternalApplicationFeature", "ISU_ComExternalApplicationFeature_00001");
            this.DropIndex("dbo.ComExternalApplication", "ISU_ComExternalApplication_00001");
            this.DropIndex("dbo.ComDocumentClass", new[] { "ComExternalApplicationCd" });
            this.DropIndex("dbo.ComDocumentClass", "ISU_ComDocumentClass_00001");
            this.DropIndex("dbo.ComDocumentClassAttribute", "IDX_ComDocumentClass_00001");
            this.DropIndex("dbo.ComAtomicDataType", "ISU_ComAtomicDataType_00001");
            this.DropIndex("dbo.ComAttribute", new[] { "ComAtomicDataTypeId" });
            this.DropIndex("dbo.ComAttribute", new[] { "ComExternalApplicationCd" });
            this.DropIndex("dbo.ComAttribute", "ISU_ComAttribute_00001");
            // The numbered ISU_ComDocumentAttribute indexes mirror the numbered set on
            // ComFolderAttribute above.
            this.DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00004");
            this.DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00003");
            this.DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00002");
            this.DropIndex("dbo.ComDocumentAttribute", "ISU_ComDocumentAttribute_00001");
            this.DropIndex("dbo.ComDocumentAttribute", new[] { "ComDocumentId" });
            this.DropIndex("dbo.ComDocumentArchived", new[] { "Id" });
            this.DropIndex("dbo.ComDocument", new[] { "ParentDocumentId" });
            this.DropIndex("dbo.ComDocument", new[] { "ComDocumentClassId" });
            this.DropIndex("dbo.ComDocument", new[] { "ComDocumentExtensionId" });
            this.DropIndex("dbo.ComDocument", "ISU_ComDocument_00001");
            this.DropIndex("dbo.ComDocumentVersion", new[] { "CreatedByComUserSid" });
            this.DropIndex("dbo.ComDocumentVersion", "IDX_ComDocumentVersion_1");
            // ComAuditEntry carries the longest run of numbered indexes; all of them are dropped
            // here before the table is removed.
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00012");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00011");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00010");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00009");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00008");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00007");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00006");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00005");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00004");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00003");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00002");
            this.DropIndex("dbo.ComAuditEntry", "ISU_ComAuditEntry_00001");
            this.DropIndex("dbo.ComActivityType", "ISU_ComActivityType_00001");
            // All foreign keys and non-default indexes are gone by now. Each DropTable therefore
            // succeeds whichever table it removes first, including principal tables such as
            // ComUser and ComDocument that were referenced earlier.
            this.DropTable("dbo.AspNetUserLogins");
            this.DropTable("dbo.AspNetUserClaims");
            this.DropTable("dbo.AspNetUsers");
            this.DropTable("dbo.AspNetUserRoles");
            this.DropTable("dbo.AspNetRoles");
            this.DropTable("dbo.ComSystemSetting");
            this.DropTable("dbo.ComSolutionVersion");
            this.DropTable("dbo.ComSolutionVersionComponent");
            this.DropTable("dbo.ComExecutableVersion");
            this.DropTable("dbo.ComExecutable");
            this.DropTable("dbo.ComArchiveDatabase");
            this.DropTable("dbo.ComRole");
            this.DropTable("dbo.ComUserRole");
            this.DropTable("dbo.ComDocumentVersionBlob");
            this.DropTable("dbo.ComTaskParticipant");
            this.DropTable("dbo.ComTaskNoteMemo");
            this.DropTable("dbo.ComTaskNote");
            this.DropTable("dbo.ComTaskNoteDocument");
            this.DropTable("dbo.ComTaskDocument");
            this.DropTable("dbo.ComTaskHistoryEntry");
            this.DropTable("dbo.ComTask");
            this.DropTable("dbo.ComSimpleDocument");
            this.DropTable("dbo.ComDocumentLive");
            this.DropTable("dbo.ComDocumentExtension");
            this.DropTable("dbo.ComDocumentDeleted");
            this.DropTable("dbo.ComNotificationParticipant");
            this.DropTable("dbo.ComNotification");
            this.DropTable("dbo.ComReminder");
            this.DropTable("dbo.ComNote");
            this.DropTable("dbo.ComUserGroup");
            this.DropTable("dbo.ComGroup");
            this.DropTable("dbo.ComUserFolderRole");
            this.DropTable("dbo.ComFolderPermission");
            this.DropTable("dbo.ComFolderOperation");
            this.DropTable("dbo.ComFolderRoleOperation");
            this.DropTable("dbo.ComFolderRole");
            this.DropTable("dbo.ComGroupFolderRole");
            this.DropTable("dbo.ComFolderLive");
            this.DropTable("dbo.ComFolderDeleted");
            this.DropTable("dbo.ComTemplateFolder");
            this.DropTable("dbo.ComIcon");
            this.DropTable("dbo.ComFolderCategoryAttribute");
            this.DropTable("dbo.ComFolderCategory");
            this.DropTable("dbo.ComFolderAttribute");
            this.DropTable("dbo.ComFolderArchived");
            this.DropTable("dbo.ComFavourite");
            // ComFolder can be dropped before ComDocument here only because the
            // ComDocument.ComFolderId foreign key was removed in the earlier phase.
            this.DropTable("dbo.ComFolder");
            this.DropTable("dbo.ComExternalApplicationRootFolder");
            this.DropTable("dbo.ComExternalApplicationWindowsFolder");
            this.DropTable("dbo.ComExternalApplicationFeature");
            this.DropTable("dbo.ComExternalApplication");
            this.DropTable("dbo.ComDocumentClass");
            this.DropTable("dbo.ComDocumentClassAttribute");
            this.DropTable("dbo.ComAtomicDataType");
            this.DropTable("dbo.ComAttribute");
            this.DropTable("dbo.ComDocumentAttribute");
            this.DropTable("dbo.ComDocumentArchived");
            this.DropTable("dbo.ComDocument");
            this.DropTable("dbo.ComDocumentVersion");
            // ComUser was the principal for many foreign keys above; all of them were already
            // dropped, so it can go before ComAuditEntry, which referenced it.
            this.DropTable("dbo.ComUser");
            this.DropTable("dbo.ComAuditEntry");
            this.DropTable("dbo.ComActivityType");
        }
        
        /// <summary>
        /// Entity Framework reads this identifier to find the migration and to record it in its
        /// history table. Changing the string makes an already applied migration look like a new
        /// one.
        /// </summary>
        System.String System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            // The returned text is a fixed literal; the Id getter reads no state.
            get { return "201805040325479_M00001"; }
        }
        
        /// <summary>
        /// Returns null for the source model, so no source snapshot is supplied for this migration.
        /// </summary>
        System.String System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            // Null here is the value the migrator receives for Source.
            get { return null; }
        }
        
        /// <summary>
        /// Supplies the stored target model string. Entity Framework uses it to compare the model
        /// after this migration with later models.
        /// </summary>
        System.String System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            // Looks up the resource named "Target" through the Resources field. The lookup depends
            // on the embedded resource file keyed to this type being present in the assembly.
            get { return Resources.GetString("Target"); }
        }
        
        /// <summary>
        /// The ResourceManager is built from typeof(M00001), so it looks for resources named after
        /// this class's full type name. Being an instance field initializer, it is set when the
        /// migration object is constructed, before Target can be read.
        /// </summary>
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(M00001));
    }
}
