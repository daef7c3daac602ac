using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity;
using AppModel.Company;
using AppModel.Archive;

namespace AppModel.Company  
{

    /// <summary>
    /// Role assignments in specific systems that have most of the roles allowed
    /// </summary>    
    public class ComUserRole
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        ///<summary>
        ///[FK], StringLength(128), IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserRole_00001", 1, IsUnique = true)]
        [StringLength(128)]
        [ForeignKey("ComUser")]
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }
        ///<summary>
        ///[FK], StringLength(128), IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserRole_00001", 2, IsUnique = true)]
        [StringLength(128)]
        [ForeignKey("ComRole")]
        public string ComRoleSid { get; set; }
        public ComRole ComRole { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }
    }
    public class ComUserGroup
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        ///<summary>
        ///[FK], StringLength(128), IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserGroup_00001", 1, IsUnique = true)]
        [StringLength(128)]
        [ForeignKey("ComUser")]
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }
        ///<summary>
        ///[FK], IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserGroup_00001", 2, IsUnique = true)]
        [ForeignKey("ComGroup")]
        public long ComGroupId { get; set; }
        public ComGroup ComGroup { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }
    }
    /// <summary>
    /// Folder permissions for each user, overrides any permissions in group-folder roles
    /// </summary>    
    public class ComUserFolderRole 
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        ///<summary>
        ///[FK], StringLength(128), IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserFolderRole_00001", 1, IsUnique = true)]
        [StringLength(128)]
        [ForeignKey("ComUser")]                
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }
        ///<summary>
        ///[FK], IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserFolderRole_00001", 2, IsUnique = true)]
        [ForeignKey("ComFolder")]
        public long ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }
        ///<summary>
        ///[FK], IX, For Visualization
        ///</summary>
        [Index("ISU_ComUserFolderRole_00001", 3, IsUnique = true)]
        [ForeignKey("ComFolderRole")]
        public long ComFolderRoleId { get; set; }        
        public ComFolderRole ComFolderRole { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }
    }
    public class ComIcon
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public  bool IsInLibrary { get; set; }
        public  string ImageSource { get; set; }
        public  bool IsDualState { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<ComFolder> ComFolders { get; set; }
        
        public virtual ICollection<ComFolderCategory> ComFolderCategories { get; set; }
        
        public virtual ICollection<ComTemplateFolder> ComTemplateFolders { get; set; }

    }
    public class ComFolder 
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        ///<summary>
        ///Non-Required, Task-Required management
        ///</summary>
        [ForeignKey("ParentFolder")]
        [Index("IMU_ComFolder_00001", 1, IsUnique = false)]
        public long? ParentFolderId { get; set; }
        public  ComFolder ParentFolder { get; set; }
        ///<summary>
        ///Required, StringLength(255), IX, Required, Auto-Generate-Required-StringLength, Required, For Visualization
        ///</summary>
        [Required]
        [StringLength(255)]
        [Index("IMU_ComFolder_00001", 2, IsUnique = false)]
        public string Name { get; set; }
        ///<summary>
        ///Required, Task-Required management, Task-Template-Required, Template folders and task template folder must be special folder.
        ///</summary>
        public int FolderKind { get; set; }
        /// <summary>
        /// FK to ComFolderCategory.Id
        /// </summary>
        [ForeignKey("ComFolderCategory")]
        public long ComFolderCategoryId { get; set; }
        public ComFolderCategory ComFolderCategory { get; set; }
        /// <summary>
        /// FK to ComIcon.Id
        /// </summary>
        [ForeignKey("ComIcon")]
        public long ComIconId { get; set; }
        public ComIcon ComIcon { get; set; }

        ///<summary>
        ///[FK], Non-Required, StringLength(20), Non-Visual Property
        ///</summary>
        [ForeignKey("ComExternalApplication")]
        [StringLength(20)]
        public string ComExternalApplicationCd { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }

        ///<summary>
        ///[FK], Task-Required, Foldering system
        ///</summary>
        [ForeignKey("ComTemplateFolder")]
        public long? ComTemplateFolderId { get; set; }
        public ComTemplateFolder ComTemplateFolder { get; set; }
        ///<summary>
        ///IX, Required, Auto-Generate-Required, Auto-Generated-String-Value-Required, Auto-Generated-Date-Value-Required, Auto-Generated-Bool-Value-Required, Integer-Value-Auto-Generated-Required, Non-Visual Property
        ///</summary>
        [Index("IX_ComFolder_Depth")]
        public int Depth { get; set; }
        ///<summary>
        ///Unique, Required, StringLength(400), Auto-Generate-Required-StringLength, Non-Visual Property, Complex management
        ///</summary>
        [Required()]
        [Index(IsUnique = true)]
        [StringLength(400)]
        public string IdPath { get; set; }
        /// <summary>
        /// Has no StringLength, so Entity Framework maps it to an unbounded column. Such a column
        /// cannot take a regular index, unlike IdPath.
        /// </summary>
        [Required()]
        public  string NamePath { get; set; }
        ///<summary>
        ///Required, Task-Required management
        ///</summary>
        public int ObjectState { get; set; }
        /// <summary>
        /// Row version for optimistic concurrency. Entity Framework adds it to the WHERE clause of
        /// updates and deletes, so saving a copy loaded before someone else's save throws a
        /// concurrency exception instead of silently overwriting.
        /// </summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }

        [NotMapped()]
        public bool HasFolders { get; set; }

        /// <summary>
        /// Unlike HasFolders and HasReminders, this flag has no NotMapped and is stored as a
        /// column, so it must be kept in step with ComNotes when notes are added or removed.
        /// </summary>
        public bool HasNotes { get; set; }

        [NotMapped()]
        public bool HasReminders { get; set; }

        /// <summary>
        /// This is a comma-delimited list of Operations that the user can perform on a folder usin the UserFolderRole and GroupFolderRole class.
        /// </summary>
        [NotMapped()]
        public string AllowedOperations { get; set; }

        [NotMapped()]
        public bool HasPermissionOnSelfOrChild { get; set; }

        [NotMapped()]
        public bool AreChildFoldersLoaded { get; set; }

        public virtual ICollection<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders { get; set; }

        [InverseProperty("ComFolder")]
        public virtual ICollection<ComDocument> ComDocuments { get; set; }

        [InverseProperty("ComFolder")]
        public virtual ICollection<ComFolderAttribute> ComFolderAttributes { get; set; }
        
        /// <summary>
        /// Reverse side of ParentFolder. Without the pairing, Entity Framework could not tell which
        /// end of the self-reference this collection belongs to.
        /// </summary>
        [InverseProperty("ParentFolder")]
        public virtual ICollection<ComFolder> SubFolders { get; set; }
        
        public virtual ICollection<ComNote> ComNotes { get; set; }
        
        public virtual ICollection<ComUserFolderRole> ComUserFolderRoles { get; set; }
        
        public virtual ICollection<ComGroupFolderRole> ComGroupFolderRoles { get; set; }

        public virtual ICollection<ComFavourite> ComFavourites { get; set; }

        /// <summary>
        /// Single references rather than collections, so each folder has at most one related row of
        /// each kind.
        /// </summary>
        public virtual ComFolderLive ComFolderLive { get; set; }

        public virtual ComFolderArchived ComFolderArchived { get; set; }

        public virtual ComFolderDeleted ComFolderDeleted { get; set; }

        public virtual ICollection<ComReminder> ComReminders { get; set; }

        /// <summary>
        /// ComFolderLine refers to ComFolder twice, as parent and as child. InverseProperty pairs
        /// each collection with its own key so the two relations stay separate.
        /// </summary>
        [InverseProperty("ParentFolder")]
        public virtual ICollection<ComFolderLine> ComParentFolderLines { get; set; }

        [InverseProperty("ChildFolder")]
        public virtual ICollection<ComFolderLine> ComChildFolderLines { get; set; }

        /// <summary>
        /// ComFolderDeletionPoint also refers to ComFolder twice. This single reference pairs with
        /// its ComFolder end, while the collection below pairs with ComFolderParent.
        /// </summary>
        [InverseProperty("ComFolder")]
        public virtual ComFolderDeletionPoint ComFolderDeletionPoint { get; set; }

        [InverseProperty("ComFolderParent")]
        public virtual ICollection<ComFolderDeletionPoint> ComFolderParentDeletionPoints { get; set; }

        public virtual ICollection<ComDocumentDeletionPoint> ComDocumentDeletionPoints { get; set; }

        /// <summary>
        /// User who created this folder
        /// </summary>
        [StringLength(255)]
        public string CreatedBy { get; set; }
        /// <summary>
        /// Date/time folder was created
        /// </summary>
        public DateTimeOffset? CreatedDatetime { get; set; }
    }

    /// <summary>
    /// Activity type definitions
    /// </summary>
    public class ComActivityType 
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id  { get; set; }
        ///<summary>
        ///Required, StringLength(50), IX, For Visualization
        ///</summary>
        [Required()]        
        [StringLength(50)]        
        [Index("ISU_ComActivityType_00001", 1, IsUnique=true)]
        public string Name  { get; set; }
        ///<summary>
        ///Required, For Visualization
        ///</summary>
        [Required()]
        public string FormatString  { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp  { get; set; }

        public virtual ICollection<ComAuditEntry> ComAuditEntries { get; set; }
        
        public virtual ICollection<ComTaskHistoryEntry> ComTaskHistoryEntries { get; set; }
    }
       
    public class ComRole
    {
        ///<summary>
        ///Primary Key, StringLength(128), Non-Visual Property
        ///</summary>
        [Key()]
        [StringLength(128)]
        public string Sid { get; set; }
        ///<summary>
        ///IX, StringLength(50), For Visualization
        ///</summary>
        [StringLength(50)]
        [Index(IsUnique = true)]
        public string Name { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }

        public virtual ICollection<ComUserRole> ComUserRoles { get; set; }
    }

    /// <summary>
    /// Sid is the key and is supplied by the caller, up to 128 characters. The user-role, group and
    /// folder-role rows join on it.
    /// </summary>
    public class  ComUser
    {
        ///<summary>
        ///Primary Key, StringLength(128), Non-Visual Property
        ///</summary>
        [Key()]
        [StringLength(128)]
        public string Sid { get; set; }
        ///<summary>
        ///Required
        ///</summary>
        [StringLength(255)]
        [Required()]        
        public string UserName { get; set; }
        [StringLength(256)]
        public string Email { get; set; }
        ///<summary>
        ///Required, StringLength(100), For Visualization
        ///</summary>
        [StringLength(100)]
        [Required()]        
        public string FullName  { get; set; }
        /// <summary>
        /// Is this Built-In?
        /// </summary>
        public bool IsBuiltIn { get; set; }

        public int RecordState { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// This field will determine whether we will delete certain records associated for this user.
        /// </summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// InteractiveUser = normal, InteractiveClient = impersonator, NilUser = system
        /// </summary>
        [NotMapped()]
        public UserKindsEnum UserKind { get; set; }

        public virtual ICollection<ComUserRole> ComUserRoles { get; set; }
        
        public virtual ICollection<ComUserFolderRole> ComUserFolderRoles { get; set; }

        public virtual ICollection<ComUserGroup> ComUserGroups { get; set; }        

        public virtual ICollection<ComTaskParticipant> ComTaskParticipants { get; set; }

        public virtual ICollection<ComNotificationParticipant> ComNotificationParticipants { get; set; }

        /// <summary>
        /// ComDocumentVersion and ComNote can relate to a user in more than one way.
        /// InverseProperty ties these collections to the creator reference only.
        /// </summary>
        [InverseProperty("CreatedByComUser")]
        public virtual ICollection<ComDocumentVersion> ComDocumentVersionsCreated { get; set; }

        public virtual ICollection<ComNotification> ComNotifications { get; set; }

        [InverseProperty("CreatedByComUser")]
        public virtual ICollection<ComNote> ComNotesCreated { get; set; }

        public virtual ICollection<ComTaskNoteMemo> ComTaskNoteMemosCreated { get; set; }
        
        public virtual ICollection<ComAuditEntry> Activities { get; set; }
        
        public virtual ICollection<ComTaskHistoryEntry> ComTaskHistoryEntries { get; set; }

        public virtual ICollection<ComFavourite> ComFavourites { get; set; }

        public virtual ICollection<ComUserSetting> ComUserSettings { get; set; }

    }

    /// <summary>
    /// Not mapped to a table. It is an in-memory tree whose nodes link through Up, Down and Right;
    /// nothing here keeps those links consistent with each other.
    /// </summary>
    [NotMapped()]
    public class ExpressionNode
    {
        public ExpressionNode Up { get; set; }
        public ExpressionNode Down { get; set; }
        public ExpressionNode Right { get; set; }
        public string Value { get; set; }
        public EnumExpressionNodeType NodeType { get; set; }
    }

    /// <summary>
    /// This is a pseudo component class only
    /// </summary>
    [NotMapped()]
    public class PseudoComIcon
    {
        public long Id { get; set; }
        public bool IsDualState { get; set; }
        public byte[] OpenImage { get; set; }
        public byte[] CloseImage { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// This is a pseudo component class only
    /// </summary>
    [NotMapped()]
    public class PseudoFileIcon
    {
        public string Extension { get; set; }
        public byte[] Image { get; set; }
    }

    /// <summary>
    /// This is a pseudo component class only
    /// </summary>
    [NotMapped()]
    public class PseudoComTaskNoteDocument
    {
        public long Id { get; set; }       
        public long ComTaskNoteId { get; set; }       
        public string Name { get; set; }       
        public long DocumentSize { get; set; }        
        public long? ComDocumentExtensionId { get; set; }
        public ComDocumentExtension ComDocumentExtension { get; set; }
        public DateTimeOffset FilingDateTime { get; set; }
        public string FiledByComUserSid { get; set; }
        public byte[] DocumentContent { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public int ToBeDeleted { get; set; }
    }

    [NotMapped()]
    public class IdClass
    {
        public long Id { get; set; }
    }

    /// <summary>
    /// This is a pseudo component class only
    /// </summary>
    [NotMapped()]
    public class DocumentMissingValues
    {
        public string FolderPath { get; set; }
        public DateTimeOffset? CreationDateTime { get; set; }
        public DateTimeOffset? ModificationDateTime { get; set; }
        public DateTimeOffset? UploadDateTime { get; set; }
        public bool HasAttachments { get; set; }
        public long DocumentSize { get; set; }
        public bool HasNotes { get; set; }
        public bool HasReminders { get; set; }
    }

    /// <summary>
    /// This is a pseudo component class only
    /// </summary>
    [NotMapped()]
    public class PseudoComDocument2
    {
        public long? ParentDocumentId { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }        
        public int ObjectState { get; set; }        
        public long? ComExtensionId { get; set; }
        /// <summary>
        /// Holds an ActionOnModificationEnum value as an int. That enum starts at 1, so 0 matches
        /// no member.
        /// </summary>
        public int ActionOnModification { get; set; }
        public long FolderId { get; set; }
        public string FolderPath { get; set; }
        public long ComDocumentClassId { get; set; }
        public string UploadedBy { get; set; }        
        public DateTimeOffset UploadDateTime { get; set; }        
        public DateTimeOffset? CreationDateTime { get; set; }        
        public string ModifiedBy { get; set; }
        public DateTimeOffset? ModificationDateTime { get; set; }
        public bool HasAttachments { get; set; }
        public string LockType { get; set; }
        public string LockedBy { get; set; }
        public DateTimeOffset? LockingDate { get; set; }
        public string CheckoutLocation { get; set; }        
        public long DocumentSize { get; set; }
        public DateTimeOffset? DeletionDateTime { get; set; }        
        public string DeletedBy { get; set; }
        public DateTimeOffset? ArchivalDateTime { get; set; }
        public string ArchivedBy { get; set; }
        public bool HasNotes { get; set; }
        public bool HasNotifications { get; set; }
        public bool HasReminders { get; set; }        
    }    

    [NotMapped()]
    public class PseudoFileWrapper
    {        
        public byte[] DocumentContent { get; set; }        
    }    

    [NotMapped()]
    public  class PseudoComFolder2
    {        
        public long Id { get; set; }        
        public string Name { get; set; }        
        public int ObjectState { get; set; }
        public string NamePath { get; set; }
        public long ComFolderCategoryId { get; set; }
        public long ComIconId { get; set; }               
        public string CreatedBy { get; set; }
        public DateTimeOffset? CreationDateTime { get; set; }
        public DateTimeOffset? DeletionDateTime { get; set; }
        public string DeletedBy { get; set; }
        public DateTimeOffset? ArchivalDateTime { get; set; }
        public string ArchivedBy { get; set; }
        public bool HasNotes { get; set; }
        public bool HasReminders { get; set; }       
    }    

    [NotMapped()]
    public class PseudoComFolder
    {        
        public long Id { get; set; }        
        public long? ParentFolderId { get; set; }
        public string Name { get; set; }
        public string Remarks { get; set; }        
        public int FolderKind { get; set; }
        public long ComIconId { get; set; }
        public long ComFolderCategoryId { get; set; }        
        public int Depth { get; set; }         
        public string IdPath { get; set; }
        public string NamePath { get; set; }        
        public int ObjectState { get; set; }
        public bool HasNotes { get; set; }        
        public string ComExternalApplicationCd { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public int ToBeDeleted { get; set; }
        public bool HasFolders { get; set; }
        /// <summary>
        /// Here the allowed operations are a list of ids, whereas ComFolder.AllowedOperations holds
        /// a comma-delimited string.
        /// </summary>
        public List<long> AllowedOperations { get; set; }
        public bool  HasFiles { get; set; }
        public bool HasPermissionOnSelfOrChild { get; set; }
        public bool HasReminders { get; set; }        
    }    

    [NotMapped()]
    public class PseudoComNotice
    {
        /// <summary>
        /// This class is NotMapped, so the Key attribute creates no table or constraint.
        /// </summary>
        [Key()]
        public long Id { get; set; }
        public int ObjectKind { get; set; }
        public long ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectNamePath { get; set; }
        public long? ComIconId { get; set; }
        public long? ComDocumentClassId { get; set; }
        public string MemoText { get; set; }
        public DateTimeOffset? TriggerDateTime { get; set; }
        public string ComUserSid { get; set; }
        public string ComUserName { get; set; }
        public string Status { get; set; }
        public int NoticeType { get; set; }        
        public long? ComNotificationId { get; set; }
        public long? ComNoteId { get; set; }
        public long? ComReminderId { get; set; }
        public string ComUserSidSupervisor { get; set; }
        public string ComUserNameSupervisor { get; set; }
        public string ComDocumentClassName { get; set; }
        public string TaskKind { get; set; }
        public bool IsHighPriority { get; set; }
    }    

    [NotMapped()]
    public class PseudoComNote
    {
        [Key()]
        public long Id { get; set; }        
        public string MemoText { get; set; }
        public DateTimeOffset StartDateTime { get; set; }
        public long ComFolderId { get; set; }
        public int ObjectKind { get; set; }
        public long ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectIdPathLocation { get; set; }
        public string ObjectNamePathLocation { get; set; }
        public string CreatedByComUserSid { get; set; }
        public string CreatedByComUserName { get; set; }
        public DateTimeOffset CreatedDateTime { get; set; }
        public long? ComIconId { get; set; }       
    }

    [NotMapped()]
    public class PseduoComAuditEntry
    {        
        public long Id  { get; set; }        
        public string ActorSid  { get; set; }        
        public string ActorUserName  { get; set; }                
        public DateTimeOffset AuditDateTime  { get; set; }        
        public long ComActivityTypeId  { get; set; }        
        public string ComActivityTypeName  { get; set; }
        public string AuditObjectUserSid { get; set; }        
        public string AuditObjectRoleSid { get; set; }
        public long? AuditObjectGroupId  { get; set; }
        public long? AuditObjectFolderRoleId { get; set; }
        public long? AuditObjectFolderId  { get; set; }
        public long? AuditObjectFolderId2  { get; set; }
        public long? AuditObjectFolderId3  { get; set; }
        public long? AuditObjectDocumentId  { get; set; }        
        public long? AuditObjectArchiveDatabaseId  { get; set; }        
        public string Description  { get; set; }        
        public byte[] AutoTimeStamp  { get; set; }        
    }
    [NotMapped()]
    public class PseduoComTaskHistoryEntry
    {        
        public long Id  { get; set; }        
        public long ComTaskId  { get; set; }        
        public string ActorSid  { get; set; }        
        public string ActorUserName  { get; set; }        
        public long ComActivityTypeId  { get; set; }        
        public string ComActivityTypeName  { get; set; }        
        public string Description  { get; set; }        
        public DateTimeOffset AuditDateTime  { get; set; }        
        public byte[] AutoTimeStamp  { get; set; }        
    }    
}

namespace AppModel.Archive  
{
           
    /// <summary>
    /// Ids are assigned by the caller. Name is unique, so each setting exists at most once, and
    /// VariableValue is limited to 255 characters.
    /// </summary>
    public class ComSystemSetting 
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        ///<summary>
        ///IX, StringLength(50), For Visualization
        ///</summary>
        [Index("ISU_ComSystemSetting_00001", 1, IsUnique = true)]        
        [StringLength(50)]
        public string  Name { get; set; }
        ///<summary>
        ///StringLength(255)
        ///</summary>
        [StringLength(255)]
        public string  VariableValue { get; set; }
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }
    }
        
    /// <summary>
    /// The id is not generated, so it has to be set by the caller before insert.
    /// </summary>
    public class ComDocumentVersionBlob
    {
        ///<summary>
        ///Primary Key, Non-Visual Property
        ///</summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }        
        public byte[] DocumentContent { get; set; }        
        public byte[] DocumentPreview { get; set; }        
        ///<summary>
        ///Non-Visual Property
        ///</summary>
        [Timestamp()]
        public byte[] AutoTimeStamp { get; set; }
        ///<summary>
        ///This field will determine whether we will delete certain records associated for this user.
        ///</summary>
        [NotMapped()]
        public int ToBeDeleted { get; set; }
    }
}

namespace AppModel  
{
    /// <summary>
    /// Starts at 1, so a default int of 0 converts to no defined member.
    /// </summary>
    public enum ActionOnModificationEnum
    {
        GenerateNewVersionNumber = 1,
        OverwriteExistingDocument = 2,
        Task = 3,
        MoveDescendants = 4,
        ModifyDocumentContentAlert = 5
    }

    public enum Actions
    {
        /// <summary>
        /// 0 is the default value, so an unset field reads as None.
        /// </summary>
        None = 0,
        Added =  1,
        Modified = 2,
        Deleted = 3
    }

    public enum ApplicationTypes
    {
        Native = 1,
        Javascript = 2
    }

    public enum ArchiveSystemSettingsEnum
    {
        /// <summary>
        /// GUID
        /// </summary>
        DatabaseIdentifier = 1,
        /// <summary>
        /// When database was created
        /// </summary>
        CreationDateTime = 2,
        /// <summary>
        /// When database was archived
        /// </summary>
        ClosingDateTime = 3,
        /// <summary>
        /// GUID
        /// </summary>
        CompanyIdentifier = 4
    }    
    
    /// <summary>
    /// This defines the actual data entities located at ComDocumentData class. This is useful in FormWizard modules as well as in archiveTablet.
    /// </summary>
    public enum AtomicDataTypesEnum
    {
        /// <summary>
        /// String is 0, so an uninitialised value of this type reads as String.
        /// </summary>
        String = 0,
        DateTime  = 1,                
        Boolean = 2,
        Integer = 3,
        Double = 4,
        Decimal = 5
    }
}
