/*
 * Entity Framework code-first classes for the company database: documents with their classes,
 * extensions, versions and one-to-one kind rows, tasks with state, visibility and history rows,
 * audit entries, reminders, notes, groups, folder roles, operations and permissions, folder tree
 * links and deletion points, user and system settings, external applications with watched folders,
 * data types and folder templates. Attributes fix keys, foreign keys, composite index names and
 * column orders, string lengths and concurrency columns, and several row version properties map to
 * differently named columns. NotMapped members such as ToBeDeleted travel with the object but have
 * no column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

// Company entities whose classes were missing. Their shapes follow the company migrations (keys,
// foreign keys and index names of M00001, the later CreateTable/AddColumn steps and the seed's
// column patches) and the OData model the client reads.
namespace AppModel.Company
{
    public partial class ComDocument
    {
        /// <summary>
        /// The database assigns Id on insert; the kind rows below take the same value as their own
        /// key once the document is inserted.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// First column of ISU_ComDocument_00001, with Name second; the index is not marked unique,
        /// so the database itself accepts two documents of one name in the same folder.
        /// </summary>
        [ForeignKey("ComFolder")]
        [Index("ISU_ComDocument_00001", 1)]
        public long ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        [Required]
        [StringLength(255)]
        [Index("ISU_ComDocument_00001", 2)]
        public string Name { get; set; }

        public int ObjectState { get; set; }

        /// <summary>
        /// Nullable, so a document can exist with no extension row.
        /// </summary>
        [ForeignKey("ComDocumentExtension")]
        public long? ComDocumentExtensionId { get; set; }
        public ComDocumentExtension ComDocumentExtension { get; set; }

        /// <summary>
        /// Not nullable, so every document must name a class, which makes the relationship
        /// required.
        /// </summary>
        [ForeignKey("ComDocumentClass")]
        public long ComDocumentClassId { get; set; }
        public ComDocumentClass ComDocumentClass { get; set; }

        /// <summary>
        /// Self-reference to another document; null when the document has no parent.
        /// </summary>
        [ForeignKey("ParentDocument")]
        public long? ParentDocumentId { get; set; }
        public ComDocument ParentDocument { get; set; }

        /// <summary>
        /// A concurrency token: Entity Framework puts the value it read into the WHERE of updates
        /// and deletes and throws DbUpdateConcurrencyException when another write changed the row
        /// in between.
        /// </summary>
        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        /// <summary>
        /// Not a column, so setting it writes nothing to the database; it only travels with the
        /// object.
        /// </summary>
        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// Sent with a task's save: how many days before the due date its reminders fall.
        /// </summary>
        [NotMapped]
        public int RemindeMeBeforeDays { get; set; }

        // Added by the company seed (ALTER TABLE), not by a migration.
        [StringLength(255)]
        public string UploadedBy { get; set; }
        public DateTimeOffset? UploadedDatetime { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no size; nothing here derives it from the version blobs.
        /// </summary>
        public long? DocumentSize { get; set; }

        // Added by M00057.
        public DateTimeOffset? CreatedDatetime { get; set; }
        [StringLength(255)]
        public string LockedBy { get; set; }
        [StringLength(255)]
        public string LockType { get; set; }
        public DateTimeOffset? LockingDate { get; set; }
        [StringLength(255)]
        public string ModifiedBy { get; set; }
        public DateTimeOffset? ModificationDateTime { get; set; }
        /// <summary>
        /// Stored flags that nothing in this class derives from ComNotes or the attachments;
        /// whatever adds or removes those has to keep them in step.
        /// </summary>
        public bool HasAttachments { get; set; }
        public bool HasNotes { get; set; }

        /// <summary>
        /// Virtual navigations let Entity Framework lazy-load them through proxies when lazy
        /// loading is on; otherwise they stay null unless included in the query.
        /// </summary>
        public virtual ICollection<ComNote> ComNotes { get; set; }
        public virtual ICollection<ComTaskNote> ComTaskNotes { get; set; }
        public virtual ICollection<ComTaskParticipant> ComTaskParticipants { get; set; }
        public virtual ICollection<ComTaskNoteDocument> ComTaskNoteDocuments { get; set; }
        public virtual ICollection<ComDocumentAttribute> ComDocumentAttributes { get; set; }
        public virtual ICollection<ComDocumentVersion> ComDocumentVersions { get; set; }
        public virtual ICollection<ComNotification> ComNotifications { get; set; }
        public virtual ICollection<ComReminder> ComReminders { get; set; }
        /// <summary>
        /// The one-to-one rows that share this document's Id; each stays null when no such row
        /// exists.
        /// </summary>
        public virtual ComDocumentDeletionPoint ComDocumentDeletionPoint { get; set; }
        public virtual ComDocumentLive ComDocumentLive { get; set; }
        public virtual ComDocumentArchived ComDocumentArchived { get; set; }
        public virtual ComDocumentDeleted ComDocumentDeleted { get; set; }
        public virtual ComSimpleDocument ComSimpleDocument { get; set; }
        public virtual ComTask ComTask { get; set; }
        public virtual ComTaskDocument ComTaskDocument { get; set; }
    }

    public partial class ComDocumentClass
    {
        /// <summary>
        /// Identity key; a document of this class points here through ComDocumentClassId.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Unique across all classes, so inserting a second class with the same name fails at
        /// SaveChanges with a DbUpdateException.
        /// </summary>
        [Required]
        [StringLength(255)]
        [Index("ISU_ComDocumentClass_00001", IsUnique = true)]
        public string Name { get; set; }

        /// <summary>
        /// Keyed by the application's string Cd, with the same 20-character length as that key; a
        /// null value leaves the class without an application.
        /// </summary>
        [ForeignKey("ComExternalApplication")]
        [StringLength(20)]
        public string ComExternalApplicationCd { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }

        public string FileNamingPattern { get; set; }
        /// <summary>
        /// An ActionOnModificationEnum value.
        /// </summary>
        public int ActionOnModification { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsActive { get; set; }
        public bool IsAvailableForManualSelection { get; set; }
        public long LifeSpan { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        /// <summary>
        /// Like the other ToBeDeleted members, a flag without a column.
        /// </summary>
        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// Not stored; it is false unless the code that loads the class sets it.
        /// </summary>
        [NotMapped]
        public bool IsUsed { get; set; }

        public virtual ICollection<ComDocumentClassAttribute> ComDocumentClassAttributes { get; set; }
        public virtual ICollection<ComDocument> ComDocuments { get; set; }
    }

    public partial class ComDocumentClassAttribute
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique pair (class, attribute) lets an attribute join a class only once: adding
        /// attribute 4 to class 2 twice fails at the second insert.
        /// </summary>
        [ForeignKey("ComDocumentClass")]
        [Index("IDX_ComDocumentClass_00001", 1, IsUnique = true)]
        public long ComDocumentClassId { get; set; }
        public ComDocumentClass ComDocumentClass { get; set; }

        /// <summary>
        /// Second column of the same unique index; the flags below belong to this pair.
        /// </summary>
        [ForeignKey("ComAttribute")]
        [Index("IDX_ComDocumentClass_00001", 2, IsUnique = true)]
        public long ComAttributeId { get; set; }
        public ComAttribute ComAttribute { get; set; }

        public bool IsBuiltIn { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsMultiValued { get; set; }
        public bool IsValueAutoManaged { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    public partial class ComDocumentExtension
    {
        /// <summary>
        /// Identity key referenced by ComDocument.ComDocumentExtensionId.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Unique but not Required, so a row may also carry no name.
        /// </summary>
        [StringLength(255)]
        [Index("IDX_ComExtension_Name", IsUnique = true)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<ComDocument> ComDocuments { get; set; }
    }

    public partial class ComDocumentVersion
    {
        /// <summary>
        /// Identity key, distinct from DocumentVersion, which numbers the versions within one
        /// document.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique pair (document, version): document 7 may hold versions 1, 2 and 3, but a
        /// second version 2 fails at SaveChanges. Nothing here assigns the number, so the writer
        /// has to pick the next free one.
        /// </summary>
        [ForeignKey("ComDocument")]
        [Index("IDX_ComDocumentVersion_1", 1, IsUnique = true)]
        public long ComDocumentId { get; set; }
        public ComDocument ComDocument { get; set; }

        [Index("IDX_ComDocumentVersion_1", 2, IsUnique = true)]
        public long DocumentVersion { get; set; }

        /// <summary>
        /// Not nullable, so an unset value is stored as default(DateTimeOffset).
        /// </summary>
        public DateTimeOffset CreationDateTime { get; set; }

        /// <summary>
        /// 128 characters, the same length as the other user Sid columns in this file.
        /// </summary>
        [ForeignKey("CreatedByComUser")]
        [StringLength(128)]
        public string CreatedByComUserSid { get; set; }
        public ComUser CreatedByComUser { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// The version's content row, one to one; null until loaded or when there is none.
        /// </summary>
        public virtual ComDocumentVersionBlob ComDocumentVersionBlob { get; set; }
    }

    /// <summary>
    /// The document's kind rows share the document's Id, one to one.
    /// </summary>
    public partial class ComSimpleDocument
    {
        /// <summary>
        /// Key and foreign key at once: its Id is the document's Id. DatabaseGeneratedOption.None
        /// keeps Entity Framework from expecting the database to create it.
        /// </summary>
        [Key, ForeignKey("ComDocument")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComDocument ComDocument { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComTaskDocument
    {
        /// <summary>
        /// Same shape as ComSimpleDocument: the row exists for a document of this kind and shares
        /// its Id.
        /// </summary>
        [Key, ForeignKey("ComDocument")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComDocument ComDocument { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComTask
    {
        /// <summary>
        /// Shares the document's Id, and in turn is the principal whose Id the state and visibility
        /// rows reuse.
        /// </summary>
        [Key, ForeignKey("ComDocument")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComDocument ComDocument { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        // Added by M00035.
        public int TaskKind { get; set; }
        public int TaskStatus { get; set; }
        /// <summary>
        /// Plain strings rather than foreign keys to ComUser, indexed but not unique, so many tasks
        /// can share one supervisor.
        /// </summary>
        [StringLength(255)]
        [Index("ISU_ComTask_00001")]
        public string TaskSupervisor { get; set; }
        /// <summary>
        /// Same shape as TaskSupervisor: a non-unique index over a plain 255-character string.
        /// </summary>
        [StringLength(255)]
        [Index("ISU_ComTask_00002")]
        public string TaskOwner { get; set; }
        public bool IsHighPriority { get; set; }

        /// <summary>
        /// History rows point back here by ComTaskId, so a task can gather any number of them.
        /// </summary>
        public virtual ICollection<ComTaskHistoryEntry> ComTaskHistoryEntries { get; set; }
        /// <summary>
        /// Four optional one-to-one rows sharing the task's Id; nothing in these classes stops a
        /// task from having both an open and a closed row.
        /// </summary>
        public virtual ComTaskOpen ComTaskOpen { get; set; }
        public virtual ComTaskClosed ComTaskClosed { get; set; }
        public virtual ComTaskPublic ComTaskPublic { get; set; }
        public virtual ComTaskPrivate ComTaskPrivate { get; set; }
    }

    /// <summary>
    /// The task state and visibility rows (M00035) share the task's Id; their row version column is
    /// named UpdateIndex.
    /// </summary>
    public partial class ComTaskOpen
    {
        /// <summary>
        /// Key and foreign key to ComTask together, so the row can only exist for an existing task.
        /// </summary>
        [Key, ForeignKey("ComTask")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComTask ComTask { get; set; }

        /// <summary>
        /// The property stays AutoTimeStamp in code while the column is UpdateIndex; renaming
        /// either side without the other breaks the mapping.
        /// </summary>
        [Timestamp, Column("UpdateIndex")]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComTaskClosed
    {
        /// <summary>
        /// Shares the task's Id the same way ComTaskOpen does.
        /// </summary>
        [Key, ForeignKey("ComTask")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComTask ComTask { get; set; }

        [Timestamp, Column("UpdateIndex")]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComTaskPublic
    {
        /// <summary>
        /// Shares the task's Id the same way ComTaskOpen does.
        /// </summary>
        [Key, ForeignKey("ComTask")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComTask ComTask { get; set; }

        [Timestamp, Column("UpdateIndex")]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComTaskPrivate
    {
        /// <summary>
        /// Shares the task's Id the same way ComTaskOpen does.
        /// </summary>
        [Key, ForeignKey("ComTask")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public ComTask ComTask { get; set; }

        [Timestamp, Column("UpdateIndex")]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComTaskHistoryEntry
    {
        /// <summary>
        /// Identity key; history rows are independent rows, many per task.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Nullable string foreign key to ComUser, so an entry may have no actor.
        /// </summary>
        [ForeignKey("Actor")]
        [StringLength(128)]
        public string ActorSid { get; set; }
        public ComUser Actor { get; set; }

        public DateTimeOffset AuditDateTime { get; set; }

        /// <summary>
        /// Required: every entry names an activity type.
        /// </summary>
        [ForeignKey("ComActivityType")]
        public long ComActivityTypeId { get; set; }
        public ComActivityType ComActivityType { get; set; }

        [ForeignKey("ComTask")]
        public long ComTaskId { get; set; }
        public ComTask ComTask { get; set; }

        /// <summary>
        /// The Required attribute makes Entity Framework's validation reject null and, by default,
        /// an empty string when saving.
        /// </summary>
        [Required]
        public string Description { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// The AuditObject* columns are plain values, not foreign keys, so audit rows outlive the objects
    /// they name. Their single-column indexes are the filtered ones of M00031.
    /// </summary>
    public partial class ComAuditEntry
    {
        /// <summary>
        /// Identity key; entries are only referenced by Id.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Single-column indexes on actor, time and activity type, each non-unique, so many entries
        /// can share a value.
        /// </summary>
        [ForeignKey("Actor")]
        [StringLength(128)]
        [Index("ISU_ComAuditEntry_00001")]
        public string ActorSid { get; set; }
        /// <summary>
        /// Unlike the AuditObject columns, the actor is a real foreign key to ComUser.
        /// </summary>
        public ComUser Actor { get; set; }

        [Index("ISU_ComAuditEntry_00002")]
        public DateTimeOffset AuditDateTime { get; set; }

        [ForeignKey("ComActivityType")]
        [Index("ISU_ComAuditEntry_00003")]
        public long ComActivityTypeId { get; set; }
        public ComActivityType ComActivityType { get; set; }

        [StringLength(128)]
        public string AuditObjectUserSid { get; set; }
        [StringLength(128)]
        public string AuditObjectRoleSid { get; set; }
        public long? AuditObjectGroupId { get; set; }
        public long? AuditObjectFolderRoleId { get; set; }
        public long? AuditObjectFolderId { get; set; }
        public long? AuditObjectFolderId2 { get; set; }
        public long? AuditObjectFolderId3 { get; set; }
        public long? AuditObjectDocumentId { get; set; }
        public long? AuditObjectArchiveDatabaseId { get; set; }

        /// <summary>
        /// Required as in ComTaskHistoryEntry: null or empty text fails validation on save.
        /// </summary>
        [Required]
        public string Description { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    public partial class ComReminder
    {
        /// <summary>
        /// Identity key for a reminder row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Nullable foreign key, so a reminder may be saved without a user.
        /// </summary>
        [ForeignKey("ComUser")]
        [StringLength(128)]
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }

        public string MemoText { get; set; }
        /// <summary>
        /// All three dates are nullable, so a reminder can lack an event span or a reminding time.
        /// </summary>
        public DateTimeOffset? EventStartDate { get; set; }
        public DateTimeOffset? EventEndDate { get; set; }
        public DateTimeOffset? RemindOn { get; set; }

        /// <summary>
        /// Folder, document and notification links are each optional; nothing in this class
        /// requires any one of them, or only one, to be set.
        /// </summary>
        [ForeignKey("ComFolder")]
        public long? ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        [ForeignKey("ComDocument")]
        public long? ComDocumentId { get; set; }
        public ComDocument ComDocument { get; set; }

        [ForeignKey("ComNotification")]
        public long? ComNotificationId { get; set; }
        public ComNotification ComNotification { get; set; }

        /// <summary>
        /// Not nullable, so a new reminder starts as false unless set.
        /// </summary>
        public bool IsDismissed { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    public partial class ComNote
    {
        /// <summary>
        /// Identity key for a note row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// A note can point at a folder, a document or neither; both keys are nullable and nothing
        /// here makes them exclusive.
        /// </summary>
        [ForeignKey("ComFolder")]
        public long? ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        [ForeignKey("ComDocument")]
        public long? ComDocumentId { get; set; }
        public ComDocument ComDocument { get; set; }

        public string MemoText { get; set; }

        /// <summary>
        /// Not nullable: an unset value is stored as default(DateTimeOffset) rather than rejected.
        /// </summary>
        public DateTimeOffset CreatedDateTime { get; set; }

        /// <summary>
        /// Nullable string foreign key to ComUser with the usual 128-character length.
        /// </summary>
        [ForeignKey("CreatedByComUser")]
        [StringLength(128)]
        public string CreatedByComUserSid { get; set; }
        public ComUser CreatedByComUser { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    public partial class ComNotificationParticipant
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique pair (notification, user) lets a user take part in a notification only once;
        /// a duplicate fails at SaveChanges.
        /// </summary>
        [ForeignKey("ComNotification")]
        [Index("IMU_ComNotificationParticipant_00001", 1, IsUnique = true)]
        public long ComNotificationId { get; set; }
        public ComNotification ComNotification { get; set; }

        [ForeignKey("ComUser")]
        [StringLength(128)]
        [Index("IMU_ComNotificationParticipant_00001", 2, IsUnique = true)]
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    public partial class ComGroup
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// A nameless Index attribute, so Entity Framework names it from the column; the name is
        /// required, at most 50 characters and unique among groups.
        /// </summary>
        [Required]
        [StringLength(50)]
        [Index(IsUnique = true)]
        public string Name { get; set; }

        /// <summary>
        /// A GroupRecordStatesEnum value.
        /// </summary>
        public int RecordState { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// Both collections point back here through ComGroupId.
        /// </summary>
        public virtual ICollection<ComUserGroup> ComUserGroups { get; set; }
        public virtual ICollection<ComGroupFolderRole> ComGroupFolderRoles { get; set; }
    }

    public partial class ComGroupFolderRole
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique triple (group, folder, role): group 3 may hold roles 1 and 2 on folder 8, but
        /// holding role 1 there twice fails.
        /// </summary>
        [ForeignKey("ComGroup")]
        [Index("ISU_ComGroupFolderRole_00001", 1, IsUnique = true)]
        public long ComGroupId { get; set; }
        public ComGroup ComGroup { get; set; }

        [ForeignKey("ComFolder")]
        [Index("ISU_ComGroupFolderRole_00001", 2, IsUnique = true)]
        public long ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        [ForeignKey("ComFolderRole")]
        [Index("ISU_ComGroupFolderRole_00001", 3, IsUnique = true)]
        public long ComFolderRoleId { get; set; }
        public ComFolderRole ComFolderRole { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    /// <summary>
    /// Ids are the FolderRolesEnum values, set by the seed.
    /// </summary>
    public partial class ComFolderRole
    {
        /// <summary>
        /// Not generated: an inserted role keeps whatever Id the caller sets, and one left unset
        /// would be saved as 0.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        /// <summary>
        /// Unique but not Required, so a role may lack a name.
        /// </summary>
        [StringLength(50)]
        [Index(IsUnique = true)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<ComFolderRoleOperation> ComFolderRoleOperations { get; set; }
        public virtual ICollection<ComGroupFolderRole> ComGroupFolderRoles { get; set; }
        public virtual ICollection<ComUserFolderRole> ComUserFolderRoles { get; set; }
    }

    /// <summary>
    /// Ids are the FolderOperationsEnum values, set by the seed.
    /// </summary>
    public partial class ComFolderOperation
    {
        /// <summary>
        /// Not generated, like ComFolderRole.Id; the caller chooses the value.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        /// <summary>
        /// Required, at most 50 characters and unique among operations.
        /// </summary>
        [Required]
        [StringLength(50)]
        [Index(IsUnique = true)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<ComFolderRoleOperation> ComFolderRoleOperations { get; set; }
    }

    /// <summary>
    /// Ids are the FolderPermissionsEnum values, set by the seed.
    /// </summary>
    public partial class ComFolderPermission
    {
        /// <summary>
        /// Not generated either: the permission Id comes from whoever inserts the row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        [Required]
        [StringLength(50)]
        [Index(IsUnique = true)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<ComFolderRoleOperation> ComFolderRoleOperations { get; set; }
    }

    public partial class ComFolderRoleOperation
    {
        /// <summary>
        /// Identity key; the meaningful identity of a row is the role and operation pair.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique pair (role, operation) gives each role at most one permission per operation:
        /// role 2 with operation 5 can map to only one ComFolderPermissionId.
        /// </summary>
        [ForeignKey("ComFolderRole")]
        [Index("IMU_ComFolderRoleOperation_00001", 1, IsUnique = true)]
        public long ComFolderRoleId { get; set; }
        public ComFolderRole ComFolderRole { get; set; }

        [ForeignKey("ComFolderOperation")]
        [Index("IMU_ComFolderRoleOperation_00001", 2, IsUnique = true)]
        public long ComFolderOperationId { get; set; }
        public ComFolderOperation ComFolderOperation { get; set; }

        /// <summary>
        /// Not in the index, so it is the value of the pair rather than part of its identity.
        /// </summary>
        [ForeignKey("ComFolderPermission")]
        public long ComFolderPermissionId { get; set; }
        public ComFolderPermission ComFolderPermission { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    /// <summary>
    /// Parent-child pairs of folders (M00011); its row version column is named xmin.
    /// </summary>
    public partial class ComFolderLine
    {
        /// <summary>
        /// Composite key of two folder ids; Column(Order) fixes the key order, so DbSet.Find takes
        /// the parent id first and the child id second.
        /// </summary>
        [Key, Column(Order = 0)]
        [ForeignKey("ParentFolder")]
        public long ParentFolderId { get; set; }
        public ComFolder ParentFolder { get; set; }

        /// <summary>
        /// Second key column; both keys are also required foreign keys to ComFolder.
        /// </summary>
        [Key, Column(Order = 1)]
        [ForeignKey("ChildFolder")]
        public long ChildFolderId { get; set; }
        public ComFolder ChildFolder { get; set; }

        /// <summary>
        /// Maps the concurrency property to a column named xmin rather than AutoTimeStamp.
        /// </summary>
        [Timestamp, Column("xmin")]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// Where a deleted folder stood (M00021): it shares the folder's Id; ParentFolderId is the former
    /// parent.
    /// </summary>
    public partial class ComFolderDeletionPoint
    {
        /// <summary>
        /// Key and foreign key to the deleted folder itself, so a folder has at most one such row.
        /// </summary>
        [Key, ForeignKey("ComFolder")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        /// <summary>
        /// A second relationship to ComFolder in the same class, told apart by the distinct
        /// navigation names; nullable, so a row can record no parent.
        /// </summary>
        [ForeignKey("ComFolderParent")]
        public long? ParentFolderId { get; set; }
        public ComFolder ComFolderParent { get; set; }

        /// <summary>
        /// Maps the concurrency property to a column named RowVersion.
        /// </summary>
        [Timestamp, Column("RowVersion")]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// Where a deleted document stood (M00021): it shares the document's Id.
    /// </summary>
    public partial class ComDocumentDeletionPoint
    {
        /// <summary>
        /// Key and foreign key to the document, so a document has at most one deletion point.
        /// </summary>
        [Key, ForeignKey("ComDocument")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ComDocumentId { get; set; }
        public ComDocument ComDocument { get; set; }

        /// <summary>
        /// Nullable, so the point may record no folder.
        /// </summary>
        [ForeignKey("ComFolder")]
        public long? ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        [Timestamp, Column("RowVersion")]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// One row of settings per user (M00049): a setting's name (ComUserSettingsEnum) and its value (M00062), as the
    /// client's preferences save the task-reminder choice.
    /// </summary>
    public partial class ComUserSetting
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique index covers ComUserSid alone, so a second row for the same user fails at
        /// SaveChanges whatever its Name.
        /// </summary>
        [ForeignKey("ComUser")]
        [StringLength(128)]
        [Index("ISU_ComUserSetting_00001", IsUnique = true)]
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }

        /// <summary>
        /// Required and at most 50 characters; validation rejects an empty name.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// Kept as text of at most 255 characters, whatever type the setting means.
        /// </summary>
        [StringLength(255)]
        public string VariableValue { get; set; }

        [Timestamp, Column("RowVersion")]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    public partial class ComExternalApplication
    {
        /// <summary>
        /// A string key set by the caller, not generated; the foreign keys to it elsewhere in this
        /// file use the same 20-character length.
        /// </summary>
        [Key]
        [StringLength(20)]
        public string Cd { get; set; }

        /// <summary>
        /// Unique, at most 50 characters, not Required.
        /// </summary>
        [StringLength(50)]
        [Index("ISU_ComExternalApplication_00001", IsUnique = true)]
        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// Each collection gathers rows that point here through ComExternalApplicationCd.
        /// </summary>
        public virtual ICollection<ComAttribute> ComAttributes { get; set; }
        public virtual ICollection<ComExternalApplicationFeature> ComExternalApplicationFeatures { get; set; }
        public virtual ICollection<ComFolder> ComFolders { get; set; }
        public virtual ICollection<ComFolderCategory> ComFolderCategories { get; set; }
        public virtual ICollection<ComDocumentClass> ComDocumentClasses { get; set; }
        public virtual ICollection<ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders { get; set; }
    }

    public partial class ComExternalApplicationWindowsFolder
    {
        /// <summary>
        /// Identity key for a watched folder row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// No length limit and not Required, so the path may be long or null.
        /// </summary>
        public string WindowsFolder { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Nullable string foreign key, so a watched folder may have no application.
        /// </summary>
        [ForeignKey("ComExternalApplication")]
        [StringLength(20)]
        public string ComExternalApplicationCd { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// Root folder rows that point back to this watched folder.
        /// </summary>
        public virtual ICollection<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders { get; set; }
    }

    /// <summary>
    /// Ids are the AtomicDataTypesEnum values (String is 0), set by the seed.
    /// </summary>
    public partial class ComAtomicDataType
    {
        /// <summary>
        /// Not generated: the Id is set by whoever inserts the row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        /// <summary>
        /// Unique, at most 50 characters, not Required.
        /// </summary>
        [StringLength(50)]
        [Index("ISU_ComAtomicDataType_00001", IsUnique = true)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<ComAttribute> ComAttributes { get; set; }
    }

    /// <summary>
    /// Ids are the ComSystemSettingsEnum values, set by the caller; Name is unique.
    /// </summary>
    public partial class ComSystemSetting
    {
        /// <summary>
        /// Not generated: an unset Id would be saved as 0.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        /// <summary>
        /// Unique on its own, so two settings cannot share a name even with different Ids.
        /// </summary>
        [Index("ISU_ComSystemSetting_00001", 1, IsUnique = true)]
        [StringLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// Kept as text of at most 255 characters; readers have to parse it into the type they
        /// expect.
        /// </summary>
        [StringLength(255)]
        public string VariableValue { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    /// <summary>
    /// Folder templates: a tree per folder category (ParentFolderId), copied into ComFolder rows.
    /// </summary>
    public partial class ComTemplateFolder
    {
        /// <summary>
        /// Identity key for a template folder.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Not nullable, so each template must name an icon.
        /// </summary>
        [ForeignKey("ComIcon")]
        public long ComIconId { get; set; }
        public ComIcon ComIcon { get; set; }

        /// <summary>
        /// The category heads two unique indexes: with IdPath, so an IdPath occurs once per
        /// category, and with parent and Name, so under parent 10 in category 3 only one template
        /// may be named "Invoices".
        /// </summary>
        [ForeignKey("ComFolderCategory")]
        [Index("ISU_ComTemplateFolder_00001", 1, IsUnique = true)]
        [Index("ISU_ComTemplateFolder_00002", 1, IsUnique = true)]
        public long ComFolderCategoryId { get; set; }
        public ComFolderCategory ComFolderCategory { get; set; }

        /// <summary>
        /// Self-reference to the parent template; nullable, so a template can sit at the top of its
        /// category's tree.
        /// </summary>
        [ForeignKey("ParentFolder")]
        [Index("ISU_ComTemplateFolder_00002", 2, IsUnique = true)]
        public long? ParentFolderId { get; set; }
        public ComTemplateFolder ParentFolder { get; set; }

        [Required]
        [StringLength(255)]
        [Index("ISU_ComTemplateFolder_00002", 3, IsUnique = true)]
        public string Name { get; set; }

        /// <summary>
        /// Depth, IdPath and NamePath are stored values that nothing in this class derives from
        /// ParentFolderId; code that moves or renames a template has to rewrite them.
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// Required and limited to 400 characters, so a very deep path of long ids can exceed the
        /// limit and fail on save.
        /// </summary>
        [Required]
        [StringLength(400)]
        [Index("ISU_ComTemplateFolder_00001", 2, IsUnique = true)]
        public string IdPath { get; set; }

        /// <summary>
        /// Required but with no length limit, unlike IdPath.
        /// </summary>
        [Required]
        public string NamePath { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// InverseProperty pairs SubFolders with ParentFolder, so Entity Framework builds one
        /// self-relationship instead of two.
        /// </summary>
        [InverseProperty("ParentFolder")]
        public virtual ICollection<ComTemplateFolder> SubFolders { get; set; }
        /// <summary>
        /// ComFolder rows that point back to this template.
        /// </summary>
        public virtual ICollection<ComFolder> ComFolders { get; set; }
    }

    /// <summary>
    /// A folder id row, the shape of the folder id unions.
    /// </summary>
    [NotMapped]
    public class ComFolderId
    {
        /// <summary>
        /// NotMapped keeps the class out of the model, so it has no table; filling it from a query
        /// needs only a column named Id.
        /// </summary>
        public long Id { get; set; }
    }
}
