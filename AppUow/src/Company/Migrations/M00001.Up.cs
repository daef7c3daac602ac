using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace AppUow.Company.Migrations
{
    public sealed partial class M00001 : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Creates the first schema: the tables, keys and indexes that Down drops (with the Identity
        /// tables of the base context), in the shapes they had before the later migrations changed them.
        /// </summary>
        public override void Up()
        {
            // Id is not an identity, so every row must be inserted with an explicit Id. The same
            // holds for the other lookup tables with plain Long keys (ComAtomicDataType, ComIcon,
            // ComFolderRole, ComFolderOperation, ComFolderPermission,
            // ComExternalApplicationFeature). AutoTimeStamp, as on every Com table, is a
            // rowversion that SQL Server sets on each insert and update and that cannot be written
            // explicitly.
            this.CreateTable("dbo.ComActivityType", c => new
                {
                    Id = c.Long(nullable: false), Name = c.String(nullable: false, maxLength: 50), FormatString = c.String(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "ISU_ComActivityType_00001");
            // The AuditObject* columns hold ids of users, roles, groups, folders, documents and
            // archive databases with no foreign key. An audit row can therefore outlive the object
            // it names, and deleting that object never fails because of its audit trail. Only
            // ActorSid and ComActivityTypeId are checked. ActorSid points at dbo.ComUser, which is
            // created further down, so the order of these CreateTable calls does not follow the
            // key dependencies.
            this.CreateTable("dbo.ComAuditEntry", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ActorSid = c.String(maxLength: 128),
                    AuditDateTime = c.DateTimeOffset(nullable: false, precision: 7), ComActivityTypeId = c.Long(nullable: false),
                    AuditObjectUserSid = c.String(maxLength: 128), AuditObjectRoleSid = c.String(maxLength: 128), AuditObjectGroupId = c.Long(),
                    AuditObjectFolderRoleId = c.Long(), AuditObjectFolderId = c.Long(), AuditObjectFolderId2 = c.Long(),
                    AuditObjectFolderId3 = c.Long(), AuditObjectDocumentId = c.Long(), AuditObjectArchiveDatabaseId = c.Long(),
                    Description = c.String(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComUser", t => t.ActorSid).ForeignKey("dbo.ComActivityType", t => t.ComActivityTypeId)
                .Index(t => t.ActorSid, name: "ISU_ComAuditEntry_00001").Index(t => t.AuditDateTime, name: "ISU_ComAuditEntry_00002")
                .Index(t => t.ComActivityTypeId, name: "ISU_ComAuditEntry_00003").Index(t => t.AuditObjectUserSid, name: "ISU_ComAuditEntry_00004")
                .Index(t => t.AuditObjectRoleSid, name: "ISU_ComAuditEntry_00005").Index(t => t.AuditObjectGroupId, name: "ISU_ComAuditEntry_00006")
                .Index(t => t.AuditObjectFolderRoleId, name: "ISU_ComAuditEntry_00007")
                .Index(t => t.AuditObjectFolderId, name: "ISU_ComAuditEntry_00008")
                .Index(t => t.AuditObjectFolderId2, name: "ISU_ComAuditEntry_00009")
                .Index(t => t.AuditObjectFolderId3, name: "ISU_ComAuditEntry_00010")
                .Index(t => t.AuditObjectDocumentId, name: "ISU_ComAuditEntry_00011")
                .Index(t => t.AuditObjectArchiveDatabaseId, name: "ISU_ComAuditEntry_00012");
            // The key is the caller-supplied Sid (up to 128 characters), not an identity. Every
            // Com table that refers to a user stores this string.
            this.CreateTable("dbo.ComUser", c => new
                {
                    Sid = c.String(nullable: false, maxLength: 128), UserName = c.String(nullable: false, maxLength: 100),
                    Email = c.String(maxLength: 256), FullName = c.String(nullable: false, maxLength: 100), IsBuiltIn = c.Boolean(nullable: false),
                    RecordState = c.Int(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Sid);
            // The unique (ComDocumentId, DocumentVersion) index lets each version number occur
            // once per document. Inserting an existing number for the same document fails.
            // ComDocument is created further down.
            this.CreateTable("dbo.ComDocumentVersion", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComDocumentId = c.Long(nullable: false), DocumentVersion = c.Long(nullable: false),
                    CreationDateTime = c.DateTimeOffset(nullable: false, precision: 7), CreatedByComUserSid = c.String(maxLength: 128),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).ForeignKey("dbo.ComUser", t => t.CreatedByComUserSid)
                .Index(t => new { t.ComDocumentId, t.DocumentVersion }, unique: true, name: "IDX_ComDocumentVersion_1")
                .Index(t => t.CreatedByComUserSid);
            // ParentDocumentId points back at this table without cascade, so a document that still
            // has children cannot be deleted. The (ComFolderId, Name) index is not unique, so
            // equal names within one folder are not rejected here.
            this.CreateTable("dbo.ComDocument", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComFolderId = c.Long(nullable: false),
                    Name = c.String(nullable: false, maxLength: 255), ObjectState = c.Int(nullable: false), ComDocumentExtensionId = c.Long(),
                    ComDocumentClassId = c.Long(nullable: false), ParentDocumentId = c.Long(),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.ComFolderId).ForeignKey("dbo.ComDocumentClass", t => t.ComDocumentClassId)
                .ForeignKey("dbo.ComDocumentExtension", t => t.ComDocumentExtensionId).ForeignKey("dbo.ComDocument", t => t.ParentDocumentId)
                .Index(t => new { t.ComFolderId, t.Name }, name: "ISU_ComDocument_00001").Index(t => t.ComDocumentExtensionId)
                .Index(t => t.ComDocumentClassId).Index(t => t.ParentDocumentId);
            // This is a subtype table. Id is both the primary key and a foreign key to
            // dbo.ComDocument, and it is not an identity, so the ComDocument row must exist first
            // and the subtype row reuses its Id. The Live, Deleted, Simple, Task and TaskDocument
            // tables below follow the same rule.
            this.CreateTable("dbo.ComDocumentArchived", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.Id).Index(t => t.Id);
            // Each (ComAttributeId, XValue) index supports searching documents by the value of one
            // attribute in its typed column.
            this.CreateTable("dbo.ComDocumentAttribute", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComDocumentId = c.Long(nullable: false), ComAttributeId = c.Long(nullable: false),
                    StringValue = c.String(maxLength: 255), DateTimeValue = c.DateTimeOffset(precision: 7), IntegerValue = c.Long(),
                    BooleanValue = c.Boolean(),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComAttribute", t => t.ComAttributeId).ForeignKey("dbo.ComDocument", t => t.ComDocumentId)
                .Index(t => t.ComDocumentId).Index(t => new { t.ComAttributeId, t.StringValue }, name: "ISU_ComDocumentAttribute_00001")
                .Index(t => new { t.ComAttributeId, t.DateTimeValue }, name: "ISU_ComDocumentAttribute_00002")
                .Index(t => new { t.ComAttributeId, t.IntegerValue }, name: "ISU_ComDocumentAttribute_00003")
                .Index(t => new { t.ComAttributeId, t.BooleanValue }, name: "ISU_ComDocumentAttribute_00004");
            this.CreateTable("dbo.ComAttribute", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(maxLength: 50), IsBuiltIn = c.Boolean(nullable: false),
                    IsAvailableForManualAddition = c.Boolean(nullable: false), ApplicableObjectKind = c.Int(),
                    ComExternalApplicationCd = c.String(maxLength: 20), ComAtomicDataTypeId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComAtomicDataType", t => t.ComAtomicDataTypeId)
                .ForeignKey("dbo.ComExternalApplication", t => t.ComExternalApplicationCd)
                .Index(t => t.Name, unique: true, name: "ISU_ComAttribute_00001").Index(t => t.ComExternalApplicationCd)
                .Index(t => t.ComAtomicDataTypeId);
            // Name is nullable yet uniquely indexed, so at most one row can have no name. The same
            // applies to the nullable unique names of ComAttribute, ComExternalApplication,
            // ComFolderCategory, ComFolderRole and ComDocumentExtension.
            this.CreateTable("dbo.ComAtomicDataType", c => new
                {
                    Id = c.Long(nullable: false), Name = c.String(maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "ISU_ComAtomicDataType_00001");
            // The unique (class, attribute) index attaches each attribute to a document class only
            // once.
            this.CreateTable("dbo.ComDocumentClassAttribute", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComDocumentClassId = c.Long(nullable: false),
                    ComAttributeId = c.Long(nullable: false), IsBuiltIn = c.Boolean(nullable: false), IsMandatory = c.Boolean(nullable: false),
                    IsMultiValued = c.Boolean(nullable: false), IsValueAutoManaged = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComAttribute", t => t.ComAttributeId)
                .ForeignKey("dbo.ComDocumentClass", t => t.ComDocumentClassId)
                .Index(t => new { t.ComDocumentClassId, t.ComAttributeId }, unique: true, name: "IDX_ComDocumentClass_00001");
            // LifeSpan and ActionOnModification are required, so every class row must supply them.
            this.CreateTable("dbo.ComDocumentClass", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(nullable: false, maxLength: 50),
                    ComExternalApplicationCd = c.String(maxLength: 20), FileNamingPattern = c.String(), ActionOnModification = c.Int(nullable: false),
                    IsBuiltIn = c.Boolean(nullable: false), IsActive = c.Boolean(nullable: false),
                    IsAvailableForManualSelection = c.Boolean(nullable: false), LifeSpan = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExternalApplication", t => t.ComExternalApplicationCd)
                .Index(t => t.Name, unique: true, name: "ISU_ComDocumentClass_00001").Index(t => t.ComExternalApplicationCd);
            // The key is a caller-supplied code of up to 20 characters. Every
            // ComExternalApplicationCd column elsewhere has the same length.
            this.CreateTable("dbo.ComExternalApplication", c => new
                {
                    Cd = c.String(nullable: false, maxLength: 20), Name = c.String(maxLength: 50), IsEnabled = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Cd).Index(t => t.Name, unique: true, name: "ISU_ComExternalApplication_00001");
            // Id is supplied by the caller. The unique (Cd, Name) index keeps feature names
            // distinct within one external application.
            this.CreateTable("dbo.ComExternalApplicationFeature", c => new
                {
                    Id = c.Long(nullable: false), ComExternalApplicationCd = c.String(nullable: false, maxLength: 20),
                    Name = c.String(maxLength: 255), IsEnabled = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExternalApplication", t => t.ComExternalApplicationCd)
                .Index(t => new { t.ComExternalApplicationCd, t.Name }, unique: true, name: "ISU_ComExternalApplicationFeature_00001");
            this.CreateTable("dbo.ComExternalApplicationWindowsFolder", c => new
                {
                    Id = c.Long(nullable: false, identity: true), WindowsFolder = c.String(), IsActive = c.Boolean(nullable: false),
                    ComExternalApplicationCd = c.String(maxLength: 20),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExternalApplication", t => t.ComExternalApplicationCd)
                .Index(t => t.ComExternalApplicationCd);
            // Both keys are required, so a root folder row always ties one Windows folder entry to
            // one ComFolder.
            this.CreateTable("dbo.ComExternalApplicationRootFolder", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComExternalApplicationWindowsFolderId = c.Long(nullable: false),
                    DatabaseQualifier = c.String(), SubQualifier = c.String(), ComFolderId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExternalApplicationWindowsFolder", t => t.ComExternalApplicationWindowsFolderId)
                .ForeignKey("dbo.ComFolder", t => t.ComFolderId).Index(t => t.ComExternalApplicationWindowsFolderId).Index(t => t.ComFolderId);
            // IdPath is varchar(255) with a unique index, so no two folders can share a path, and
            // a path longer than 255 characters cannot be stored. NamePath is nvarchar(max), which
            // SQL Server cannot use as an index key, so it stays unindexed. The (ParentFolderId,
            // Name) index is not unique, so sibling folders with the same name are not blocked
            // here. Root folders have a NULL ParentFolderId.
            this.CreateTable("dbo.ComFolder", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ParentFolderId = c.Long(), Name = c.String(nullable: false, maxLength: 255),
                    FolderKind = c.Int(nullable: false), ComFolderCategoryId = c.Long(nullable: false), ComIconId = c.Long(nullable: false),
                    ComExternalApplicationCd = c.String(maxLength: 20), ComTemplateFolderId = c.Long(), Depth = c.Int(nullable: false),
                    IdPath = c.String(nullable: false, maxLength: 255, unicode: false), NamePath = c.String(nullable: false),
                    ObjectState = c.Int(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExternalApplication", t => t.ComExternalApplicationCd)
                .ForeignKey("dbo.ComFolderCategory", t => t.ComFolderCategoryId).ForeignKey("dbo.ComIcon", t => t.ComIconId)
                .ForeignKey("dbo.ComTemplateFolder", t => t.ComTemplateFolderId).ForeignKey("dbo.ComFolder", t => t.ParentFolderId)
                .Index(t => new { t.ParentFolderId, t.Name }, name: "IMU_ComFolder_00001").Index(t => t.ComFolderCategoryId).Index(t => t.ComIconId)
                .Index(t => t.ComExternalApplicationCd).Index(t => t.ComTemplateFolderId).Index(t => t.IdPath, unique: true);
            // There is no unique index, so the same user can hold the same folder as a favourite
            // more than once. ComUserSid is nullable.
            this.CreateTable("dbo.ComFavourite", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComUserSid = c.String(maxLength: 128), ComFolderId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.ComFolderId).ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => t.ComUserSid).Index(t => t.ComFolderId);
            // Same subtype rule as the document tables. Id must already exist in dbo.ComFolder,
            // and the row shares that Id. ComFolderDeleted and ComFolderLive work the same way.
            this.CreateTable("dbo.ComFolderArchived", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.Id).Index(t => t.Id);
            // Unlike ComDocumentAttribute, the folder key uses cascadeDelete, so deleting a folder
            // also removes its attribute rows. StringValue is varchar(200) here but nvarchar(255)
            // on documents, so a value that fits a document attribute can be too long, or lose
            // characters outside the column's code page, on a folder.
            this.CreateTable("dbo.ComFolderAttribute", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComFolderId = c.Long(nullable: false), ComAttributeId = c.Long(nullable: false),
                    StringValue = c.String(maxLength: 200, storeType: "varchar"), DateTimeValue = c.DateTimeOffset(precision: 7),
                    IntegerValue = c.Long(), BooleanValue = c.Boolean(),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComAttribute", t => t.ComAttributeId)
                .ForeignKey("dbo.ComFolder", t => t.ComFolderId, cascadeDelete: true).Index(t => t.ComFolderId)
                .Index(t => new { t.ComAttributeId, t.StringValue }, name: "ISU_ComFolderAttribute_00001")
                .Index(t => new { t.ComAttributeId, t.DateTimeValue }, name: "ISU_ComFolderAttribute_00002")
                .Index(t => new { t.ComAttributeId, t.IntegerValue }, name: "ISU_ComFolderAttribute_00003")
                .Index(t => new { t.ComAttributeId, t.BooleanValue }, name: "ISU_ComFolderAttribute_00004");
            // ComIconId is optional here but required on ComFolder and ComTemplateFolder.
            this.CreateTable("dbo.ComFolderCategory", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(maxLength: 50), ComExternalApplicationCd = c.String(maxLength: 20),
                    ComIconId = c.Long(), IsBuiltIn = c.Boolean(nullable: false), IsAvailableForManualSelection = c.Boolean(nullable: false),
                    IsActive = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExternalApplication", t => t.ComExternalApplicationCd)
                .ForeignKey("dbo.ComIcon", t => t.ComIconId).Index(t => t.Name, unique: true, name: "ISU_ComFolderCategory_00001")
                .Index(t => t.ComExternalApplicationCd).Index(t => t.ComIconId);
            // The unique (category, attribute) index attaches each attribute to a folder category
            // only once.
            this.CreateTable("dbo.ComFolderCategoryAttribute", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComFolderCategoryId = c.Long(nullable: false),
                    ComAttributeId = c.Long(nullable: false), IsBuiltIn = c.Boolean(nullable: false), IsMandatory = c.Boolean(nullable: false),
                    IsMultiValued = c.Boolean(nullable: false), IsValueAutoManaged = c.Boolean(nullable: false), Expression = c.String(),
                    IsEnabled = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComAttribute", t => t.ComAttributeId)
                .ForeignKey("dbo.ComFolderCategory", t => t.ComFolderCategoryId)
                .Index(t => new { t.ComFolderCategoryId, t.ComAttributeId }, unique: true, name: "IDX_ComFolderCategory_00001");
            this.CreateTable("dbo.ComIcon", c => new
                {
                    Id = c.Long(nullable: false), IsInLibrary = c.Boolean(nullable: false), ImageSource = c.String(),
                    IsDualState = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id);
            // The second unique index includes a nullable ParentFolderId. Since SQL Server treats
            // NULLs as equal there, root templates must also have distinct names within a
            // category. IdPath is unique per category only, not across categories.
            this.CreateTable("dbo.ComTemplateFolder", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComIconId = c.Long(nullable: false), ComFolderCategoryId = c.Long(nullable: false),
                    ParentFolderId = c.Long(), Name = c.String(nullable: false, maxLength: 50), Depth = c.Int(nullable: false),
                    IdPath = c.String(nullable: false, maxLength: 200), NamePath = c.String(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolderCategory", t => t.ComFolderCategoryId).ForeignKey("dbo.ComIcon", t => t.ComIconId)
                .ForeignKey("dbo.ComTemplateFolder", t => t.ParentFolderId).Index(t => t.ComIconId)
                .Index(t => new { t.ComFolderCategoryId, t.IdPath }, unique: true, name: "ISU_ComTemplateFolder_00001")
                .Index(t => new { t.ComFolderCategoryId, t.ParentFolderId, t.Name }, unique: true, name: "ISU_ComTemplateFolder_00002");
            this.CreateTable("dbo.ComFolderDeleted", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.Id).Index(t => t.Id);
            this.CreateTable("dbo.ComFolderLive", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.Id).Index(t => t.Id);
            // The unique (group, folder, role) index stops the same folder role being granted
            // twice to a group. None of these columns is nullable.
            this.CreateTable("dbo.ComGroupFolderRole", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComGroupId = c.Long(nullable: false), ComFolderId = c.Long(nullable: false),
                    ComFolderRoleId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.ComFolderId).ForeignKey("dbo.ComFolderRole", t => t.ComFolderRoleId)
                .ForeignKey("dbo.ComGroup", t => t.ComGroupId)
                .Index(t => new { t.ComGroupId, t.ComFolderId, t.ComFolderRoleId }, unique: true, name: "ISU_ComGroupFolderRole_00001");
            // This index has no explicit name, so EF names it from its column (IX_Name). Down has
            // to drop it by that same name. The unnamed indexes elsewhere follow the same rule.
            this.CreateTable("dbo.ComFolderRole", c => new
                {
                    Id = c.Long(nullable: false), Name = c.String(maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true);
            // The unique (role, operation) index gives each operation exactly one permission row
            // per role.
            this.CreateTable("dbo.ComFolderRoleOperation", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComFolderRoleId = c.Long(nullable: false),
                    ComFolderOperationId = c.Long(nullable: false), ComFolderPermissionId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolderOperation", t => t.ComFolderOperationId)
                .ForeignKey("dbo.ComFolderPermission", t => t.ComFolderPermissionId).ForeignKey("dbo.ComFolderRole", t => t.ComFolderRoleId)
                .Index(t => new { t.ComFolderRoleId, t.ComFolderOperationId }, unique: true, name: "IMU_ComFolderRoleOperation_00001")
                .Index(t => t.ComFolderPermissionId);
            this.CreateTable("dbo.ComFolderOperation", c => new
                {
                    Id = c.Long(nullable: false), Name = c.String(nullable: false, maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true);
            this.CreateTable("dbo.ComFolderPermission", c => new
                {
                    Id = c.Long(nullable: false), Name = c.String(nullable: false, maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true);
            // ComUserSid is nullable but part of a unique index. SQL Server treats NULLs as equal
            // in a unique index, so each (folder, role) pair can have only one row without a user.
            // Otherwise the same user cannot be given the same folder role twice.
            this.CreateTable("dbo.ComUserFolderRole", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComUserSid = c.String(maxLength: 128), ComFolderId = c.Long(nullable: false),
                    ComFolderRoleId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComFolder", t => t.ComFolderId).ForeignKey("dbo.ComFolderRole", t => t.ComFolderRoleId)
                .ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => new { t.ComUserSid, t.ComFolderId, t.ComFolderRoleId }, unique: true, name: "ISU_ComUserFolderRole_00001");
            this.CreateTable("dbo.ComGroup", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(nullable: false, maxLength: 50),
                    RecordState = c.Int(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true);
            // ComUserSid is nullable inside the unique index, so only one row per group may have
            // no user. A user can join a given group only once.
            this.CreateTable("dbo.ComUserGroup", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComUserSid = c.String(maxLength: 128), ComGroupId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComGroup", t => t.ComGroupId).ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => new { t.ComUserSid, t.ComGroupId }, unique: true, name: "ISU_ComUserGroup_00001");
            // ComFolderId and ComDocumentId are both nullable. The schema does not require a note
            // to be attached to either one.
            this.CreateTable("dbo.ComNote", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComFolderId = c.Long(), ComDocumentId = c.Long(), MemoText = c.String(),
                    CreatedDateTime = c.DateTimeOffset(nullable: false, precision: 7), CreatedByComUserSid = c.String(maxLength: 128),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).ForeignKey("dbo.ComFolder", t => t.ComFolderId)
                .ForeignKey("dbo.ComUser", t => t.CreatedByComUserSid).Index(t => t.ComFolderId).Index(t => t.ComDocumentId)
                .Index(t => t.CreatedByComUserSid);
            // Folder, document and notification links are all optional. IsDismissed is the only
            // required flag.
            this.CreateTable("dbo.ComReminder", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComUserSid = c.String(maxLength: 128), MemoText = c.String(),
                    EventStartDate = c.DateTimeOffset(precision: 7), EventEndDate = c.DateTimeOffset(precision: 7),
                    RemindOn = c.DateTimeOffset(precision: 7), ComFolderId = c.Long(), ComDocumentId = c.Long(), ComNotificationId = c.Long(),
                    IsDismissed = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).ForeignKey("dbo.ComFolder", t => t.ComFolderId)
                .ForeignKey("dbo.ComNotification", t => t.ComNotificationId).ForeignKey("dbo.ComUser", t => t.ComUserSid).Index(t => t.ComUserSid)
                .Index(t => t.ComFolderId).Index(t => t.ComDocumentId).Index(t => t.ComNotificationId);
            this.CreateTable("dbo.ComNotification", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComUserSid = c.String(maxLength: 128), MemoText = c.String(),
                    ComFolderId = c.Long(), ComDocumentId = c.Long(), CreatedDateTime = c.DateTimeOffset(nullable: false, precision: 7),
                    EventStartDate = c.DateTimeOffset(precision: 7), EventEndDate = c.DateTimeOffset(precision: 7),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).ForeignKey("dbo.ComFolder", t => t.ComFolderId)
                .ForeignKey("dbo.ComUser", t => t.ComUserSid).Index(t => t.ComUserSid).Index(t => t.ComFolderId).Index(t => t.ComDocumentId);
            // The unique index allows each user once per notification, and only one participant
            // row per notification with a NULL ComUserSid.
            this.CreateTable("dbo.ComNotificationParticipant", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComNotificationId = c.Long(nullable: false), ComUserSid = c.String(maxLength: 128),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComNotification", t => t.ComNotificationId).ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => new { t.ComNotificationId, t.ComUserSid }, unique: true, name: "IMU_ComNotificationParticipant_00001");
            this.CreateTable("dbo.ComDocumentDeleted", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.Id).Index(t => t.Id);
            this.CreateTable("dbo.ComDocumentExtension", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "IDX_ComExtension_Name");
            this.CreateTable("dbo.ComDocumentLive", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.Id).Index(t => t.Id);
            this.CreateTable("dbo.ComSimpleDocument", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.Id).Index(t => t.Id);
            this.CreateTable("dbo.ComTask", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.Id).Index(t => t.Id);
            // ComTaskId points at dbo.ComTask, which is itself a subtype row of ComDocument.
            // History entries can only be attached to documents that have a ComTask row.
            this.CreateTable("dbo.ComTaskHistoryEntry", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ActorSid = c.String(maxLength: 128),
                    AuditDateTime = c.DateTimeOffset(nullable: false, precision: 7), ComActivityTypeId = c.Long(nullable: false),
                    ComTaskId = c.Long(nullable: false), Description = c.String(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComUser", t => t.ActorSid).ForeignKey("dbo.ComActivityType", t => t.ComActivityTypeId)
                .ForeignKey("dbo.ComTask", t => t.ComTaskId).Index(t => t.ActorSid).Index(t => t.ComActivityTypeId).Index(t => t.ComTaskId);
            this.CreateTable("dbo.ComTaskDocument", c => new
                {
                    Id = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.Id).Index(t => t.Id);
            this.CreateTable("dbo.ComTaskNoteDocument", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComTaskNoteId = c.Long(nullable: false), ComDocumentId = c.Long(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).ForeignKey("dbo.ComTaskNote", t => t.ComTaskNoteId)
                .Index(t => t.ComTaskNoteId).Index(t => t.ComDocumentId);
            this.CreateTable("dbo.ComTaskNote", c => new
                {
                    Id = c.Long(nullable: false, identity: true), ComDocumentId = c.Long(),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).Index(t => t.ComDocumentId);
            // The column names come from the property names of the anonymous type below, not from
            // ColumnSets. Item1..Item6 must line up with the order in which
            // ColumnSets.ComTaskNoteMemo returns its columns, or names and types get swapped
            // silently.
            this.CreateTable("dbo.ComTaskNoteMemo", c =>
                {
                    var s = new ColumnSets().ComTaskNoteMemo(c);
                    // PrimaryKey, ForeignKey and Index below refer to these property names.
                    // Renaming one here renames the column and breaks those references and the
                    // matching Down.
                    return new { Id = s.Item1, ComTaskNoteId = s.Item2, MemoText = s.Item3, CreatedDateTime = s.Item4, CreatedByComUserSid = s.Item5, AutoTimeStamp = s.Item6 };
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComTaskNote", t => t.ComTaskNoteId).ForeignKey("dbo.ComUser", t => t.CreatedByComUserSid)
                .Index(t => t.ComTaskNoteId).Index(t => t.CreatedByComUserSid);
            // Same naming rule as for ComTaskNoteMemo. The unique (ComDocumentId, ComUserSid)
            // index allows each user once per task document.
            this.CreateTable("dbo.ComTaskParticipant", c =>
                {
                    var s = new ColumnSets().ComTaskParticipant(c);
                    return new { Id = s.Item1, ComDocumentId = s.Item2, ComUserSid = s.Item3, IsOwner = s.Item4, Status = s.Item5, AutoTimeStamp = s.Item6 };
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocument", t => t.ComDocumentId).ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => new { t.ComDocumentId, t.ComUserSid }, unique: true, name: "IMU_ComTaskParticipant_00001");
            // One blob row per document version. Its Id is the ComDocumentVersion Id, not a new
            // identity, so the version row must be inserted first.
            this.CreateTable("dbo.ComDocumentVersionBlob", c =>
                {
                    var s = new ColumnSets().ComDocumentVersionBlob(c);
                    return new { Id = s.Item1, DocumentContent = s.Item2, DocumentPreview = s.Item3, AutoTimeStamp = s.Item4 };
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComDocumentVersion", t => t.Id).Index(t => t.Id);
            // Same naming rule. The unique (ComUserSid, ComRoleSid) index allows each role once
            // per user. ComRole is created just below.
            this.CreateTable("dbo.ComUserRole", c =>
                {
                    var s = new ColumnSets().ComUserRole(c);
                    return new { Id = s.Item1, ComUserSid = s.Item2, ComRoleSid = s.Item3, AutoTimeStamp = s.Item4 };
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComRole", t => t.ComRoleSid).ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => new { t.ComUserSid, t.ComRoleSid }, unique: true, name: "ISU_ComUserRole_00001");
            this.CreateTable("dbo.ComRole", c =>
                {
                    var s = new ColumnSets().ComRole(c);
                    return new { Sid = s.Item1, Name = s.Item2, AutoTimeStamp = s.Item3 };
                })
                .PrimaryKey(t => t.Sid).Index(t => t.Name, unique: true);
            // Database is unique, so an archive database name can be registered only once.
            this.CreateTable("dbo.ComArchiveDatabase", c =>
                {
                    var s = new ColumnSets().ComArchiveDatabase(c);
                    return new { Id = s.Item1, Database = s.Item2, CreationDateTime = s.Item3, ClosingDateTime = s.Item4, RecordState = s.Item5, AutoTimeStamp = s.Item6 };
                })
                .PrimaryKey(t => t.Id).Index(t => t.Database, unique: true, name: "ISU_ComArchiveDatabase_00001");
            this.CreateTable("dbo.ComExecutable", c =>
                {
                    var s = new ColumnSets().ComExecutable(c);
                    return new { Id = s.Item1, Name = s.Item2, AutoTimeStamp = s.Item3 };
                })
                .PrimaryKey(t => t.Id);
            // ExecutableVersion is unique across the whole table, not per executable. Two
            // executables cannot register the same version value.
            this.CreateTable("dbo.ComExecutableVersion", c =>
                {
                    var s = new ColumnSets().ComExecutableVersion(c);
                    return new { Id = s.Item1, ExecutableVersion = s.Item2, ComExecutableId = s.Item3, AutoTimeStamp = s.Item4 };
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExecutable", t => t.ComExecutableId)
                .Index(t => t.ExecutableVersion, unique: true, name: "IDX_ComExecutableVersion_1").Index(t => t.ComExecutableId);
            this.CreateTable("dbo.ComSolutionVersionComponent", c =>
                {
                    var s = new ColumnSets().ComSolutionVersionComponent(c);
                    return new { Id = s.Item1, ComSolutionVersionId = s.Item2, ComExecutableVersionId = s.Item3, AutoTimeStamp = s.Item4 };
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.ComExecutableVersion", t => t.ComExecutableVersionId)
                .ForeignKey("dbo.ComSolutionVersion", t => t.ComSolutionVersionId).Index(t => t.ComSolutionVersionId)
                .Index(t => t.ComExecutableVersionId);
            this.CreateTable("dbo.ComSolutionVersion", c =>
                {
                    var s = new ColumnSets().ComSolutionVersion(c);
                    return new { Id = s.Item1, SolutionVersion = s.Item2, AutoTimeStamp = s.Item3 };
                })
                .PrimaryKey(t => t.Id).Index(t => t.SolutionVersion, unique: true, name: "IDX_ComSolutionVersion_1");
            // Name is unique, so each setting exists once.
            this.CreateTable("dbo.ComSystemSetting", c =>
                {
                    var s = new ColumnSets().ComSystemSetting(c);
                    return new { Id = s.Item1, Name = s.Item2, VariableValue = s.Item3, AutoTimeStamp = s.Item4 };
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "ISU_ComSystemSetting_00001");
            this.CreateTable("dbo.AspNetRoles", c => new
                {
                    Id = c.String(nullable: false, maxLength: 128), Name = c.String(nullable: false, maxLength: 256),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "RoleNameIndex");
            // The composite key (UserId, RoleId) lets a user hold each Identity role only once.
            // AspNetUsers is created just below.
            this.CreateTable("dbo.AspNetUserRoles", c => new
                {
                    UserId = c.String(nullable: false, maxLength: 128), RoleId = c.String(nullable: false, maxLength: 128),
                })
                .PrimaryKey(t => new { t.UserId, t.RoleId }).ForeignKey("dbo.AspNetRoles", t => t.RoleId).ForeignKey("dbo.AspNetUsers", t => t.UserId)
                .Index(t => t.UserId).Index(t => t.RoleId);
            // LockoutEndDateUtc is a plain DateTime without an offset, unlike the DateTimeOffset
            // columns of the Com tables.
            this.CreateTable("dbo.AspNetUsers", c => new
                {
                    Id = c.String(nullable: false, maxLength: 128), UserName = c.String(nullable: false, maxLength: 256),
                    Email = c.String(maxLength: 256), EmailConfirmed = c.Boolean(nullable: false), PasswordHash = c.String(),
                    SecurityStamp = c.String(), PhoneNumber = c.String(), PhoneNumberConfirmed = c.Boolean(nullable: false),
                    TwoFactorEnabled = c.Boolean(nullable: false), LockoutEndDateUtc = c.DateTime(), LockoutEnabled = c.Boolean(nullable: false),
                    AccessFailedCount = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.Id).Index(t => t.UserName, unique: true, name: "UserNameIndex");
            this.CreateTable("dbo.AspNetUserClaims", c => new
                {
                    Id = c.Int(nullable: false, identity: true), UserId = c.String(nullable: false, maxLength: 128), ClaimType = c.String(),
                    ClaimValue = c.String(),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.AspNetUsers", t => t.UserId).Index(t => t.UserId);
            // The three-part key allows one row per provider key and user. The same provider key
            // can still be linked to different users.
            this.CreateTable("dbo.AspNetUserLogins", c => new
                {
                    LoginProvider = c.String(nullable: false, maxLength: 128), ProviderKey = c.String(nullable: false, maxLength: 128),
                    UserId = c.String(nullable: false, maxLength: 128),
                })
                .PrimaryKey(t => new { t.LoginProvider, t.ProviderKey, t.UserId }).ForeignKey("dbo.AspNetUsers", t => t.UserId).Index(t => t.UserId);
            // This runs after every CreateTable above, so anything it adds can rely on all these
            // tables and keys being declared first.
            this.UpExtension();
        }
    }
}
