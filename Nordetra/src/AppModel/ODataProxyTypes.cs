// Classes of the OData proxy for the entity, complex and enum types of the service schema embedded in
// Default/Container.cs that the earlier generated files (NordetraWCF.Context.cs, CompanyModel_Use.Partial.cs)
// do not define. Each entity has its schema properties, its key attribute and a *Single query class, as the
// proxy generator writes them; the namespaces are the schema namespaces, as Container.ResolveNameFromType needs.
#pragma warning disable 1591

namespace AppModel.Master
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.OData.Client;

    /// <summary>
    /// A typed query for one MstCompany. Building it sends no request; the request goes out only
    /// when the value is read through the members inherited from DataServiceQuerySingle. The other
    /// *Single classes below follow the same pattern for their own entity types.
    /// </summary>
    public class MstCompanySingle : DataServiceQuerySingle<MstCompany>
    {
        /// <summary>
        /// The path is a resource path that the context resolves against its base URI, such as an
        /// entity set name followed by a key segment. Nothing checks it until the query runs, so a
        /// misspelled set name fails only at that point.
        /// </summary>
        public MstCompanySingle(DataServiceContext context, string path) : base(context, path) { }
        /// <summary>
        /// isComposable tells the base query whether further segments, such as a navigation
        /// property, may be appended to this path. Pass false when the path already ends in a
        /// segment that cannot be extended.
        /// </summary>
        public MstCompanySingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        /// <summary>
        /// Re-types an existing single-entity query for MstCompany, so a query built elsewhere can
        /// be passed on under this class without rebuilding its path.
        /// </summary>
        public MstCompanySingle(DataServiceQuerySingle<MstCompany> query) : base(query) { }
    }

    /// <summary>
    /// The client reads the key value from the property named here, so the name must match Id
    /// exactly. A company whose Id is 7 is addressed with the key segment (7) after its entity set.
    /// </summary>
    [Key("Id")]
    public class MstCompany : BaseEntityType
    {
        /// <summary>
        /// A long key always has a value. A new MstCompany that is never given an Id therefore
        /// carries 0 as its key, not an empty one.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public string Database { get; set; }
        /// <summary>
        /// RecordState is a plain int, so a new object holds 0 until it is set. No enum type in
        /// this file is bound to it.
        /// </summary>
        public int RecordState { get; set; }
        /// <summary>
        /// Reference-type default: null on an object built in code. The property holds bytes only
        /// once the service has returned them in a payload.
        /// </summary>
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ApplicationUser. Its constructors mean the same as those on
    /// MstCompanySingle.
    /// </summary>
    public class ApplicationUserSingle : DataServiceQuerySingle<ApplicationUser>
    {
        public ApplicationUserSingle(DataServiceContext context, string path) : base(context, path) { }
        public ApplicationUserSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ApplicationUserSingle(DataServiceQuerySingle<ApplicationUser> query) : base(query) { }
    }

    /// <summary>
    /// Id is declared further down the class. The attribute matches properties by name, not by
    /// position, and a string key appears as a quoted literal in the URI, as in ('u1').
    /// </summary>
    [Key("Id")]
    public class ApplicationUser : BaseEntityType
    {
        public string FullName { get; set; }
        public int LoginAttemptCount { get; set; }
        /// <summary>
        /// Non-nullable DateTimeOffset: if it is never set, it holds DateTimeOffset.MinValue rather
        /// than null, and that value is sent when the object is written back.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }
        public int RecordState { get; set; }
        public bool IsBuiltIn { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        /// <summary>
        /// Nullable, unlike CreationDate. Null here means there is no lockout end value at all,
        /// which is different from a minimum date.
        /// </summary>
        public DateTimeOffset? LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        /// <summary>
        /// Holds IdentityUserRole complex values (UserId, RoleId), not entities. The initializer
        /// makes Roles, Logins and Claims empty, never null, on an object built in code, so Add
        /// works at once.
        /// </summary>
        public Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole> Roles { get; set; } = new Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole>();
        public Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserLogin> Logins { get; set; } = new Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserLogin>();
        public string Id { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// A single-valued navigation to the matching MstUser, which points back through its own
        /// ApplicationUser property. It stays null unless it is expanded in a query or set by the
        /// caller.
        /// </summary>
        public MstUser MstUser { get; set; }
        /// <summary>
        /// Unlike Roles and Logins, IdentityUserClaim is an entity with its own key, so each claim
        /// can also be addressed on its own through an IdentityUserClaimSingle.
        /// </summary>
        public Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserClaim> Claims { get; set; } = new Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserClaim>();
    }

    /// <summary>
    /// Query wrapper for one MstUser, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class MstUserSingle : DataServiceQuerySingle<MstUser>
    {
        public MstUserSingle(DataServiceContext context, string path) : base(context, path) { }
        public MstUserSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public MstUserSingle(DataServiceQuerySingle<MstUser> query) : base(query) { }
    }

    /// <summary>
    /// The key is the string Sid, so URIs carry it quoted. MstUserRole and MstSession refer to a
    /// user by a string MstUserSid of the same type.
    /// </summary>
    [Key("Sid")]
    public class MstUser : BaseEntityType
    {
        public string Sid { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public int RecordState { get; set; }
        public bool IsBuiltIn { get; set; }
        /// <summary>
        /// bool defaults to false, so a new MstUser reads as not being a first login unless this is
        /// set explicitly.
        /// </summary>
        public bool IsFirstLogin { get; set; }
        /// <summary>
        /// Nullable: null when no reset date is recorded, as distinct from a date value.
        /// </summary>
        public DateTimeOffset? PasswordResetDate { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ApplicationUser ApplicationUser { get; set; }
        /// <summary>
        /// Filled only when expanded or added by the caller. An empty collection on a loaded user
        /// does not prove that the user has no roles on the service.
        /// </summary>
        public Collection<MstUserRole> MstUserRoles { get; set; } = new Collection<MstUserRole>();
        /// <summary>
        /// Holds MstSession objects, each of which links back to this user through MstUser and
        /// MstUserSid.
        /// </summary>
        public Collection<MstSession> MstSessions { get; set; } = new Collection<MstSession>();
    }

    /// <summary>
    /// Query wrapper for one MstUserRole, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class MstUserRoleSingle : DataServiceQuerySingle<MstUserRole>
    {
        public MstUserRoleSingle(DataServiceContext context, string path) : base(context, path) { }
        public MstUserRoleSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public MstUserRoleSingle(DataServiceQuerySingle<MstUserRole> query) : base(query) { }
    }

    /// <summary>
    /// The key is a numeric Id, so one user and role pair may occur in more than one row. Nothing
    /// in this class prevents duplicates.
    /// </summary>
    [Key("Id")]
    public class MstUserRole : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// Holds the Sid of the user and, on the next line, of the role. These are plain
        /// auto-properties: setting MstUserSid does not fill the MstUser navigation below, and
        /// setting the navigation does not change the string.
        /// </summary>
        public string MstUserSid { get; set; }
        public string MstRoleSid { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public MstUser MstUser { get; set; }
        public MstRole MstRole { get; set; }
    }

    /// <summary>
    /// Query wrapper for one MstRole, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class MstRoleSingle : DataServiceQuerySingle<MstRole>
    {
        public MstRoleSingle(DataServiceContext context, string path) : base(context, path) { }
        public MstRoleSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public MstRoleSingle(DataServiceQuerySingle<MstRole> query) : base(query) { }
    }

    /// <summary>
    /// The string key Sid has the same type as MstUserRole.MstRoleSid, so a role is found from a
    /// link row by matching those two strings.
    /// </summary>
    [Key("Sid")]
    public class MstRole : BaseEntityType
    {
        public string Sid { get; set; }
        public string Name { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// A single-valued navigation to the identity-side role. ApplicationRole has no navigation
        /// back to MstRole.
        /// </summary>
        public ApplicationRole ApplicationRole { get; set; }
        public Collection<MstUserRole> MstUserRoles { get; set; } = new Collection<MstUserRole>();
    }

    /// <summary>
    /// Query wrapper for one ApplicationRole, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ApplicationRoleSingle : DataServiceQuerySingle<ApplicationRole>
    {
        public ApplicationRoleSingle(DataServiceContext context, string path) : base(context, path) { }
        public ApplicationRoleSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ApplicationRoleSingle(DataServiceQuerySingle<ApplicationRole> query) : base(query) { }
    }

    /// <summary>
    /// The key Id is a string declared after Users. Key matching is by name, so moving the property
    /// does not change the key.
    /// </summary>
    [Key("Id")]
    public class ApplicationRole : BaseEntityType
    {
        public bool IsBuiltIn { get; set; }
        /// <summary>
        /// The same complex type that ApplicationUser.Roles holds. One user and role pair can
        /// therefore appear in both the user's Roles and the role's Users when both are loaded.
        /// </summary>
        public Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole> Users { get; set; } = new Collection<Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole>();
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Query wrapper for one MstSession, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class MstSessionSingle : DataServiceQuerySingle<MstSession>
    {
        public MstSessionSingle(DataServiceContext context, string path) : base(context, path) { }
        public MstSessionSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public MstSessionSingle(DataServiceQuerySingle<MstSession> query) : base(query) { }
    }

    /// <summary>
    /// The key Sid here is a Guid, unlike the string Sid keys of MstUser and MstRole. OData writes
    /// a Guid key bare, without quotes, in the URI.
    /// </summary>
    [Key("Sid")]
    public class MstSession : BaseEntityType
    {
        public Guid Sid { get; set; }
        /// <summary>
        /// String links to MstUser.Sid and to MstClientApplication.Id, whose types match. Each is
        /// kept apart from the navigation property with the same role.
        /// </summary>
        public string MstUserSid { get; set; }
        public string MstClientApplicationId { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTimeOffset.MinValue, which would be sent as is.
        /// </summary>
        public DateTimeOffset CreationDateTime { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public MstUser MstUser { get; set; }
        public MstClientApplication MstClientApplication { get; set; }
    }

    /// <summary>
    /// Query wrapper for one MstClientApplication, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class MstClientApplicationSingle : DataServiceQuerySingle<MstClientApplication>
    {
        public MstClientApplicationSingle(DataServiceContext context, string path) : base(context, path) { }
        public MstClientApplicationSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public MstClientApplicationSingle(DataServiceQuerySingle<MstClientApplication> query) : base(query) { }
    }

    /// <summary>
    /// String key Id, the same type as MstSession.MstClientApplicationId and
    /// MstRefreshToken.MstClientApplicationId.
    /// </summary>
    [Key("Id")]
    public class MstClientApplication : BaseEntityType
    {
        public string Id { get; set; }
        public string Secret { get; set; }
        public string Name { get; set; }
        public int ApplicationType { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Plain ints with no unit fixed by this class. Both default to 0 on an object built in
        /// code.
        /// </summary>
        public int RefreshTokenLifeTime { get; set; }
        public int AccessTokenLifeTime { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// Inverse collections of refresh tokens and sessions that name this application. Both
        /// start empty and are filled only by expansion or by the caller.
        /// </summary>
        public Collection<MstRefreshToken> MstRefreshTokens { get; set; } = new Collection<MstRefreshToken>();
        public Collection<MstSession> MstSessions { get; set; } = new Collection<MstSession>();
    }

    /// <summary>
    /// Query wrapper for one MstRefreshToken, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class MstRefreshTokenSingle : DataServiceQuerySingle<MstRefreshToken>
    {
        public MstRefreshTokenSingle(DataServiceContext context, string path) : base(context, path) { }
        public MstRefreshTokenSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public MstRefreshTokenSingle(DataServiceQuerySingle<MstRefreshToken> query) : base(query) { }
    }

    /// <summary>
    /// Keyed by a string Id, quoted in URIs like the other string keys.
    /// </summary>
    [Key("Id")]
    public class MstRefreshToken : BaseEntityType
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string MstClientApplicationId { get; set; }
        /// <summary>
        /// Both IssuedUtc and ExpiresUtc are non-nullable. If either is left unset it holds
        /// DateTimeOffset.MinValue, so a token built in code without ExpiresUtc compares as
        /// expiring before any real issue time.
        /// </summary>
        public DateTimeOffset IssuedUtc { get; set; }
        public DateTimeOffset ExpiresUtc { get; set; }
        public string ProtectedTicket { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public MstClientApplication MstClientApplication { get; set; }
    }
}

namespace AppModel.Company
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.OData.Client;

    /// <summary>
    /// Query wrapper for one ComUser in the company model, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComUserSingle : DataServiceQuerySingle<ComUser>
    {
        public ComUserSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComUserSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComUserSingle(DataServiceQuerySingle<ComUser> query) : base(query) { }
    }

    /// <summary>
    /// String key Sid. Every company-side link to a user (ComUserRole, ComUserGroup,
    /// ComTaskParticipant, ComNotification, ComReminder, ComFavourite, ComUserSetting) uses a
    /// string ComUserSid of this type.
    /// </summary>
    [Key("Sid")]
    public class ComUser : BaseEntityType
    {
        public string Sid { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public bool IsBuiltIn { get; set; }
        public int RecordState { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// ComUser gathers the inverse side of every company entity that names a user. Each
        /// collection starts empty and holds items only when expanded or added, so a count of zero
        /// after a plain query is not a fact about the service.
        /// </summary>
        public Collection<ComUserRole> ComUserRoles { get; set; } = new Collection<ComUserRole>();
        public Collection<ComUserFolderRole> ComUserFolderRoles { get; set; } = new Collection<ComUserFolderRole>();
        public Collection<ComUserGroup> ComUserGroups { get; set; } = new Collection<ComUserGroup>();
        public Collection<ComTaskParticipant> ComTaskParticipants { get; set; } = new Collection<ComTaskParticipant>();
        public Collection<ComNotificationParticipant> ComNotificationParticipants { get; set; } = new Collection<ComNotificationParticipant>();
        /// <summary>
        /// Holds versions whose CreatedByComUser refers to a ComUser. The name differs from the
        /// navigation on ComDocumentVersion.
        /// </summary>
        public Collection<ComDocumentVersion> ComDocumentVersionsCreated { get; set; } = new Collection<ComDocumentVersion>();
        public Collection<ComNotification> ComNotifications { get; set; } = new Collection<ComNotification>();
        /// <summary>
        /// Holds ComNote objects, and on the next line ComTaskNoteMemo objects, which each name
        /// their author through CreatedByComUserSid.
        /// </summary>
        public Collection<ComNote> ComNotesCreated { get; set; } = new Collection<ComNote>();
        public Collection<ComTaskNoteMemo> ComTaskNoteMemosCreated { get; set; } = new Collection<ComTaskNoteMemo>();
        /// <summary>
        /// Named Activities but typed as ComAuditEntry. The entries name their actor through
        /// ActorSid and the Actor navigation.
        /// </summary>
        public Collection<ComAuditEntry> Activities { get; set; } = new Collection<ComAuditEntry>();
        /// <summary>
        /// Task history entries also point to their user through ActorSid and Actor, just as audit
        /// entries do.
        /// </summary>
        public Collection<ComTaskHistoryEntry> ComTaskHistoryEntries { get; set; } = new Collection<ComTaskHistoryEntry>();
        public Collection<ComFavourite> ComFavourites { get; set; } = new Collection<ComFavourite>();
        public Collection<ComUserSetting> ComUserSettings { get; set; } = new Collection<ComUserSetting>();
    }

    /// <summary>
    /// Query wrapper for one PseduoComAuditEntry. The type name is used exactly as written, and the
    /// constructors mean the same as on MstCompanySingle.
    /// </summary>
    public class PseduoComAuditEntrySingle : DataServiceQuerySingle<PseduoComAuditEntry>
    {
        public PseduoComAuditEntrySingle(DataServiceContext context, string path) : base(context, path) { }
        public PseduoComAuditEntrySingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public PseduoComAuditEntrySingle(DataServiceQuerySingle<PseduoComAuditEntry> query) : base(query) { }
    }

    /// <summary>
    /// ComFolder is the central node of the folder tree. Documents, notes, attributes, roles,
    /// favourites, reminders and deletion points all hang off it through the collections below.
    /// </summary>
    [Key("Id")]
    public class ComFolder : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// Nullable, so a folder can have no parent. For such a folder both ParentFolderId and
        /// ParentFolder are null.
        /// </summary>
        public long? ParentFolderId { get; set; }
        public string Name { get; set; }
        public int FolderKind { get; set; }
        public long? ComFolderCategoryId { get; set; }
        public long? ComIconId { get; set; }
        public string ComExternalApplicationCd { get; set; }
        public long? ComTemplateFolderId { get; set; }
        /// <summary>
        /// Depth, IdPath and NamePath are stored values. They are plain properties, so changing
        /// ParentFolder on the client does not recompute them.
        /// </summary>
        public int Depth { get; set; }
        public string IdPath { get; set; }
        public string NamePath { get; set; }
        /// <summary>
        /// ObjectState is a plain int. The single-valued ComFolderLive, ComFolderArchived and
        /// ComFolderDeleted navigations below are separate objects and are not derived from this
        /// number here.
        /// </summary>
        public int ObjectState { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// A stored flag, not computed from ComNotes. A folder read without expanding ComNotes can
        /// show HasNotes true next to an empty ComNotes collection.
        /// </summary>
        public bool HasNotes { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? CreatedDatetime { get; set; }
        /// <summary>
        /// ParentFolder and SubFolders form the direct tree link in both directions. ComFolderLine
        /// below is a separate pair of collections between folders.
        /// </summary>
        public ComFolder ParentFolder { get; set; }
        public ComFolderCategory ComFolderCategory { get; set; }
        public ComIcon ComIcon { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }
        public ComTemplateFolder ComTemplateFolder { get; set; }
        /// <summary>
        /// Links that tie this folder to an external application's Windows folder, through
        /// ComExternalApplicationRootFolder.ComFolderId.
        /// </summary>
        public Collection<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders { get; set; } = new Collection<ComExternalApplicationRootFolder>();
        public Collection<ComDocument> ComDocuments { get; set; } = new Collection<ComDocument>();
        public Collection<ComFolderAttribute> ComFolderAttributes { get; set; } = new Collection<ComFolderAttribute>();
        public Collection<ComFolder> SubFolders { get; set; } = new Collection<ComFolder>();
        public Collection<ComNote> ComNotes { get; set; } = new Collection<ComNote>();
        public Collection<ComUserFolderRole> ComUserFolderRoles { get; set; } = new Collection<ComUserFolderRole>();
        public Collection<ComGroupFolderRole> ComGroupFolderRoles { get; set; } = new Collection<ComGroupFolderRole>();
        public Collection<ComFavourite> ComFavourites { get; set; } = new Collection<ComFavourite>();
        /// <summary>
        /// Each of these three is a one-to-one companion entity that carries only a key, a
        /// timestamp and a link back to this folder.
        /// </summary>
        public ComFolderLive ComFolderLive { get; set; }
        public ComFolderArchived ComFolderArchived { get; set; }
        public ComFolderDeleted ComFolderDeleted { get; set; }
        public Collection<ComReminder> ComReminders { get; set; } = new Collection<ComReminder>();
        /// <summary>
        /// Both collections hold ComFolderLine, which names a ParentFolder and a ChildFolder. Which
        /// side this folder takes depends on the collection the line sits in.
        /// </summary>
        public Collection<ComFolderLine> ComParentFolderLines { get; set; } = new Collection<ComFolderLine>();
        public Collection<ComFolderLine> ComChildFolderLines { get; set; } = new Collection<ComFolderLine>();
        /// <summary>
        /// The single deletion point keyed by this folder's Id, and on the next line the deletion
        /// points that name this folder as their parent.
        /// </summary>
        public ComFolderDeletionPoint ComFolderDeletionPoint { get; set; }
        public Collection<ComFolderDeletionPoint> ComFolderParentDeletionPoints { get; set; } = new Collection<ComFolderDeletionPoint>();
        /// <summary>
        /// Holds document deletion points that record this folder through ComFolderId.
        /// </summary>
        public Collection<ComDocumentDeletionPoint> ComDocumentDeletionPoints { get; set; } = new Collection<ComDocumentDeletionPoint>();
    }

    /// <summary>
    /// Query wrapper for one PseudoComFolder2, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class PseudoComFolder2Single : DataServiceQuerySingle<PseudoComFolder2>
    {
        public PseudoComFolder2Single(DataServiceContext context, string path) : base(context, path) { }
        public PseudoComFolder2Single(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public PseudoComFolder2Single(DataServiceQuerySingle<PseudoComFolder2> query) : base(query) { }
    }

    /// <summary>
    /// PseudoComFolder2 is a flat record: scalar values only and no navigation properties, so there
    /// is nothing for Expand to follow.
    /// </summary>
    [Key("Id")]
    public class PseudoComFolder2 : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int ObjectState { get; set; }
        public string NamePath { get; set; }
        /// <summary>
        /// Non-nullable long here, while ComFolder holds the same ids as long?. A folder row with
        /// no category cannot show null in this type.
        /// </summary>
        public long ComFolderCategoryId { get; set; }
        public long ComIconId { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Each creation, deletion and archival time is paired with a user name string. Both halves
        /// are nullable, so a live folder can carry null deletion and archival values.
        /// </summary>
        public DateTimeOffset? CreationDateTime { get; set; }
        public DateTimeOffset? DeletionDateTime { get; set; }
        public string DeletedBy { get; set; }
        public DateTimeOffset? ArchivalDateTime { get; set; }
        public string ArchivedBy { get; set; }
        /// <summary>
        /// HasNotes and HasReminders are stored flags, since this flat type has no collections to
        /// count.
        /// </summary>
        public bool HasNotes { get; set; }
        public bool HasReminders { get; set; }
    }

    /// <summary>
    /// Query wrapper for one PseudoComDocument2, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class PseudoComDocument2Single : DataServiceQuerySingle<PseudoComDocument2>
    {
        public PseudoComDocument2Single(DataServiceContext context, string path) : base(context, path) { }
        public PseudoComDocument2Single(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public PseudoComDocument2Single(DataServiceQuerySingle<PseudoComDocument2> query) : base(query) { }
    }

    /// <summary>
    /// A flat record of a document together with its folder path, lock, deletion, archival and flag
    /// values. It has no navigation properties.
    /// </summary>
    [Key("Id")]
    public class PseudoComDocument2 : BaseEntityType
    {
        public long? ParentDocumentId { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public int ObjectState { get; set; }
        /// <summary>
        /// Named ComExtensionId here but ComDocumentExtensionId on ComDocument, so mapping code
        /// must pair these two names by hand.
        /// </summary>
        public long? ComExtensionId { get; set; }
        public int ActionOnModification { get; set; }
        public long FolderId { get; set; }
        /// <summary>
        /// The folder's path as text, held beside the numeric FolderId, so no second query is
        /// needed to show where the document lies.
        /// </summary>
        public string FolderPath { get; set; }
        public long ComDocumentClassId { get; set; }
        public string UploadedBy { get; set; }
        /// <summary>
        /// Non-nullable here, whereas ComDocument.UploadedDatetime is nullable and spelled
        /// differently. An unset value in this type is DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset UploadDateTime { get; set; }
        public DateTimeOffset? CreationDateTime { get; set; }
        public string ModifiedBy { get; set; }
        public DateTimeOffset? ModificationDateTime { get; set; }
        public bool HasAttachments { get; set; }
        /// <summary>
        /// LockType, LockedBy and LockingDate are independent properties. Nothing here keeps them
        /// consistent, so a null LockedBy can sit next to a LockType value.
        /// </summary>
        public string LockType { get; set; }
        public string LockedBy { get; set; }
        public DateTimeOffset? LockingDate { get; set; }
        public string CheckoutLocation { get; set; }
        /// <summary>
        /// A non-nullable long here, while ComDocument.DocumentSize is long?.
        /// </summary>
        public long DocumentSize { get; set; }
        public DateTimeOffset? DeletionDateTime { get; set; }
        public string DeletedBy { get; set; }
        public DateTimeOffset? ArchivalDateTime { get; set; }
        public string ArchivedBy { get; set; }
        public bool HasNotes { get; set; }
        public bool HasNotifications { get; set; }
        public bool HasReminders { get; set; }
    }

    /// <summary>
    /// Query wrapper for one PseudoComNotice, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class PseudoComNoticeSingle : DataServiceQuerySingle<PseudoComNotice>
    {
        public PseudoComNoticeSingle(DataServiceContext context, string path) : base(context, path) { }
        public PseudoComNoticeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public PseudoComNoticeSingle(DataServiceQuerySingle<PseudoComNotice> query) : base(query) { }
    }

    /// <summary>
    /// One flat notice row. ObjectKind says what sort of object ObjectId refers to, and the three
    /// nullable ids below say which source the notice came from.
    /// </summary>
    [Key("Id")]
    public class PseudoComNotice : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// ObjectId is a single long for every kind, so the same number can refer to a folder in
        /// one row and to a document in another. It must be read together with ObjectKind.
        /// </summary>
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
        /// <summary>
        /// Status is a string here, while ComTaskParticipant.Status is an int. Values cannot be
        /// compared across the two without converting them.
        /// </summary>
        public string Status { get; set; }
        public int NoticeType { get; set; }
        /// <summary>
        /// ComNotificationId, ComNoteId and ComReminderId are each nullable. A notice row can fill
        /// one or more of them.
        /// </summary>
        public long? ComNotificationId { get; set; }
        public long? ComNoteId { get; set; }
        public long? ComReminderId { get; set; }
        /// <summary>
        /// The supervisor's Sid and name are carried flat, beside the main user's ComUserSid and
        /// ComUserName.
        /// </summary>
        public string ComUserSidSupervisor { get; set; }
        public string ComUserNameSupervisor { get; set; }
        public string ComDocumentClassName { get; set; }
        /// <summary>
        /// TaskKind is a string here, while ComTask.TaskKind is an int.
        /// </summary>
        public string TaskKind { get; set; }
        public bool IsHighPriority { get; set; }
    }

    /// <summary>
    /// Query wrapper for one PseduoComTaskHistoryEntry. The type name is used exactly as written.
    /// </summary>
    public class PseduoComTaskHistoryEntrySingle : DataServiceQuerySingle<PseduoComTaskHistoryEntry>
    {
        public PseduoComTaskHistoryEntrySingle(DataServiceContext context, string path) : base(context, path) { }
        public PseduoComTaskHistoryEntrySingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public PseduoComTaskHistoryEntrySingle(DataServiceQuerySingle<PseduoComTaskHistoryEntry> query) : base(query) { }
    }

    /// <summary>
    /// A flat copy of ComTaskHistoryEntry that adds the actor's user name and the activity type's
    /// name, so a history list needs no expansion.
    /// </summary>
    [Key("Id")]
    public class PseduoComTaskHistoryEntry : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// A non-nullable long here, while ComTaskHistoryEntry.ComTaskId is long?.
        /// </summary>
        public long ComTaskId { get; set; }
        public string ActorSid { get; set; }
        public string ActorUserName { get; set; }
        public long ComActivityTypeId { get; set; }
        public string ComActivityTypeName { get; set; }
        public string Description { get; set; }
        public DateTimeOffset AuditDateTime { get; set; }
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComUserRole, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComUserRoleSingle : DataServiceQuerySingle<ComUserRole>
    {
        public ComUserRoleSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComUserRoleSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComUserRoleSingle(DataServiceQuerySingle<ComUserRole> query) : base(query) { }
    }

    /// <summary>
    /// A link row between a ComUser and a ComRole by their string Sids. The string properties and
    /// the navigations are set independently.
    /// </summary>
    [Key("Id")]
    public class ComUserRole : BaseEntityType
    {
        public long Id { get; set; }
        public string ComUserSid { get; set; }
        public string ComRoleSid { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser ComUser { get; set; }
        public ComRole ComRole { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComAttribute, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComAttributeSingle : DataServiceQuerySingle<ComAttribute>
    {
        public ComAttributeSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComAttributeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComAttributeSingle(DataServiceQuerySingle<ComAttribute> query) : base(query) { }
    }

    /// <summary>
    /// ComAttribute defines an attribute once. Document classes and folder categories attach it
    /// through their own link rows, and documents and folders store values for it through
    /// ComDocumentAttribute and ComFolderAttribute.
    /// </summary>
    [Key("Id")]
    public class ComAttribute : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsAvailableForManualAddition { get; set; }
        /// <summary>
        /// Nullable int, so an attribute can have no applicable object kind at all.
        /// </summary>
        public int? ApplicableObjectKind { get; set; }
        public string ComExternalApplicationCd { get; set; }
        /// <summary>
        /// Links to the ComAtomicDataType that names the kind of value the attribute holds.
        /// </summary>
        public long? ComAtomicDataTypeId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }
        public ComAtomicDataType ComAtomicDataType { get; set; }
        public Collection<ComDocumentClassAttribute> ComDocumentClassAttributes { get; set; } = new Collection<ComDocumentClassAttribute>();
        public Collection<ComDocumentAttribute> ComDocumentAttributes { get; set; } = new Collection<ComDocumentAttribute>();
        public Collection<ComFolderCategoryAttribute> ComFolderCategoryAttributes { get; set; } = new Collection<ComFolderCategoryAttribute>();
        public Collection<ComFolderAttribute> ComFolderAttributes { get; set; } = new Collection<ComFolderAttribute>();
    }

    /// <summary>
    /// Query wrapper for one ComAtomicDataType, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComAtomicDataTypeSingle : DataServiceQuerySingle<ComAtomicDataType>
    {
        public ComAtomicDataTypeSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComAtomicDataTypeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComAtomicDataTypeSingle(DataServiceQuerySingle<ComAtomicDataType> query) : base(query) { }
    }

    /// <summary>
    /// A named data type that holds a back collection of the attributes using it.
    /// </summary>
    [Key("Id")]
    public class ComAtomicDataType : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComAttribute> ComAttributes { get; set; } = new Collection<ComAttribute>();
    }

    /// <summary>
    /// Query wrapper for one ComDocumentClassAttribute, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentClassAttributeSingle : DataServiceQuerySingle<ComDocumentClassAttribute>
    {
        public ComDocumentClassAttributeSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentClassAttributeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentClassAttributeSingle(DataServiceQuerySingle<ComDocumentClassAttribute> query) : base(query) { }
    }

    /// <summary>
    /// Attaches a ComAttribute to a ComDocumentClass. The flags below belong to this pairing, not
    /// to the attribute itself.
    /// </summary>
    [Key("Id")]
    public class ComDocumentClassAttribute : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// Both ids are nullable, so a row built in code can lack either side until it is set.
        /// </summary>
        public long? ComDocumentClassId { get; set; }
        public long? ComAttributeId { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsMultiValued { get; set; }
        public bool IsValueAutoManaged { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocumentClass ComDocumentClass { get; set; }
        public ComAttribute ComAttribute { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentClass, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentClassSingle : DataServiceQuerySingle<ComDocumentClass>
    {
        public ComDocumentClassSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentClassSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentClassSingle(DataServiceQuerySingle<ComDocumentClass> query) : base(query) { }
    }

    [Key("Id")]
    public class ComDocumentClass : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string ComExternalApplicationCd { get; set; }
        /// <summary>
        /// The pattern is kept as text. This class neither parses nor checks it.
        /// </summary>
        public string FileNamingPattern { get; set; }
        public int ActionOnModification { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsActive { get; set; }
        public bool IsAvailableForManualSelection { get; set; }
        /// <summary>
        /// A plain long with no unit fixed by this class. It is 0 when unset.
        /// </summary>
        public long LifeSpan { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }
        public Collection<ComDocumentClassAttribute> ComDocumentClassAttributes { get; set; } = new Collection<ComDocumentClassAttribute>();
        public Collection<ComDocument> ComDocuments { get; set; } = new Collection<ComDocument>();
    }

    /// <summary>
    /// Query wrapper for one ComDocument, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComDocumentSingle : DataServiceQuerySingle<ComDocument>
    {
        public ComDocumentSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentSingle(DataServiceQuerySingle<ComDocument> query) : base(query) { }
    }

    /// <summary>
    /// ComDocument is the hub of the document side. Tasks, task notes, participants, versions,
    /// attributes, notifications and reminders all link here by ComDocumentId.
    /// </summary>
    [Key("Id")]
    public class ComDocument : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// Nullable, so a document object can exist without a folder. ComFolder then stays null as
        /// well.
        /// </summary>
        public long? ComFolderId { get; set; }
        public string Name { get; set; }
        public int ObjectState { get; set; }
        public long? ComDocumentExtensionId { get; set; }
        public long? ComDocumentClassId { get; set; }
        /// <summary>
        /// Points to another ComDocument, and ParentDocument below is its navigation. Nothing here
        /// stops a document from naming itself.
        /// </summary>
        public long? ParentDocumentId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public string UploadedBy { get; set; }
        public DateTimeOffset? UploadedDatetime { get; set; }
        public long? DocumentSize { get; set; }
        public DateTimeOffset? CreatedDatetime { get; set; }
        /// <summary>
        /// LockedBy, LockType and LockingDate are all nullable and not tied to each other by this
        /// class.
        /// </summary>
        public string LockedBy { get; set; }
        public string LockType { get; set; }
        public DateTimeOffset? LockingDate { get; set; }
        public string ModifiedBy { get; set; }
        public DateTimeOffset? ModificationDateTime { get; set; }
        /// <summary>
        /// HasAttachments and HasNotes are stored flags, not counts of the collections below.
        /// </summary>
        public bool HasAttachments { get; set; }
        public bool HasNotes { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComDocumentExtension ComDocumentExtension { get; set; }
        public ComDocumentClass ComDocumentClass { get; set; }
        public ComDocument ParentDocument { get; set; }
        public Collection<ComNote> ComNotes { get; set; } = new Collection<ComNote>();
        /// <summary>
        /// ComTaskNotes, ComTaskParticipants and ComTaskNoteDocuments hold the task-side rows that
        /// name this document. A document that is a task reaches its notes, participants and note
        /// files through them.
        /// </summary>
        public Collection<ComTaskNote> ComTaskNotes { get; set; } = new Collection<ComTaskNote>();
        public Collection<ComTaskParticipant> ComTaskParticipants { get; set; } = new Collection<ComTaskParticipant>();
        public Collection<ComTaskNoteDocument> ComTaskNoteDocuments { get; set; } = new Collection<ComTaskNoteDocument>();
        public Collection<ComDocumentAttribute> ComDocumentAttributes { get; set; } = new Collection<ComDocumentAttribute>();
        public Collection<ComDocumentVersion> ComDocumentVersions { get; set; } = new Collection<ComDocumentVersion>();
        public Collection<ComNotification> ComNotifications { get; set; } = new Collection<ComNotification>();
        public Collection<ComReminder> ComReminders { get; set; } = new Collection<ComReminder>();
        /// <summary>
        /// The single deletion point keyed by this document's Id.
        /// </summary>
        public ComDocumentDeletionPoint ComDocumentDeletionPoint { get; set; }
        /// <summary>
        /// Each of these is a one-to-one companion that holds only a key, a timestamp and a link
        /// back. They are set by the service or by the caller, not derived from ObjectState here.
        /// </summary>
        public ComDocumentLive ComDocumentLive { get; set; }
        public ComDocumentArchived ComDocumentArchived { get; set; }
        public ComDocumentDeleted ComDocumentDeleted { get; set; }
        public ComSimpleDocument ComSimpleDocument { get; set; }
        /// <summary>
        /// Single-valued link to the ComTask row that shares this document. ComTask.ComDocument
        /// points back.
        /// </summary>
        public ComTask ComTask { get; set; }
        public ComTaskDocument ComTaskDocument { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentExtension, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentExtensionSingle : DataServiceQuerySingle<ComDocumentExtension>
    {
        public ComDocumentExtensionSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentExtensionSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentExtensionSingle(DataServiceQuerySingle<ComDocumentExtension> query) : base(query) { }
    }

    /// <summary>
    /// A named extension plus the documents that use it through ComDocument.ComDocumentExtensionId.
    /// </summary>
    [Key("Id")]
    public class ComDocumentExtension : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComDocument> ComDocuments { get; set; } = new Collection<ComDocument>();
    }

    /// <summary>
    /// Query wrapper for one ComNote, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComNoteSingle : DataServiceQuerySingle<ComNote>
    {
        public ComNoteSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComNoteSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComNoteSingle(DataServiceQuerySingle<ComNote> query) : base(query) { }
    }

    /// <summary>
    /// A note can belong to a folder or to a document. Both ComFolderId and ComDocumentId are
    /// nullable, and this class does not require exactly one of them.
    /// </summary>
    [Key("Id")]
    public class ComNote : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComFolderId { get; set; }
        public long? ComDocumentId { get; set; }
        public string MemoText { get; set; }
        /// <summary>
        /// Non-nullable: an unset value is DateTimeOffset.MinValue, and the creator is named by a
        /// string Sid beside the CreatedByComUser navigation.
        /// </summary>
        public DateTimeOffset CreatedDateTime { get; set; }
        public string CreatedByComUserSid { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComDocument ComDocument { get; set; }
        public ComUser CreatedByComUser { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTaskNote, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComTaskNoteSingle : DataServiceQuerySingle<ComTaskNote>
    {
        public ComTaskNoteSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskNoteSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskNoteSingle(DataServiceQuerySingle<ComTaskNote> query) : base(query) { }
    }

    /// <summary>
    /// A task note owns a list of memos and a list of files. The TaskNote template in Resources has
    /// one block for files and one for memos, matching these two collections.
    /// </summary>
    [Key("Id")]
    public class ComTaskNote : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComDocumentId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
        public Collection<ComTaskNoteMemo> ComTaskNoteMemos { get; set; } = new Collection<ComTaskNoteMemo>();
        public Collection<ComTaskNoteDocument> ComTaskNoteDocuments { get; set; } = new Collection<ComTaskNoteDocument>();
    }

    /// <summary>
    /// Query wrapper for one ComTaskNoteMemo, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComTaskNoteMemoSingle : DataServiceQuerySingle<ComTaskNoteMemo>
    {
        public ComTaskNoteMemoSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskNoteMemoSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskNoteMemoSingle(DataServiceQuerySingle<ComTaskNoteMemo> query) : base(query) { }
    }

    /// <summary>
    /// One text memo under a task note, with its creation time and the author's Sid.
    /// </summary>
    [Key("Id")]
    public class ComTaskNoteMemo : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComTaskNoteId { get; set; }
        public string MemoText { get; set; }
        public DateTimeOffset CreatedDateTime { get; set; }
        public string CreatedByComUserSid { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComTaskNote ComTaskNote { get; set; }
        public ComUser CreatedByComUser { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTaskNoteDocument, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComTaskNoteDocumentSingle : DataServiceQuerySingle<ComTaskNoteDocument>
    {
        public ComTaskNoteDocumentSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskNoteDocumentSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskNoteDocumentSingle(DataServiceQuerySingle<ComTaskNoteDocument> query) : base(query) { }
    }

    /// <summary>
    /// A link row between a ComTaskNote and a ComDocument. One document may be linked to several
    /// notes, and one note to several documents.
    /// </summary>
    [Key("Id")]
    public class ComTaskNoteDocument : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComTaskNoteId { get; set; }
        public long? ComDocumentId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComTaskNote ComTaskNote { get; set; }
        public ComDocument ComDocument { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTaskParticipant, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComTaskParticipantSingle : DataServiceQuerySingle<ComTaskParticipant>
    {
        public ComTaskParticipantSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskParticipantSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskParticipantSingle(DataServiceQuerySingle<ComTaskParticipant> query) : base(query) { }
    }

    /// <summary>
    /// One user's role in a task document. IsOwner, IsSupervisor and IsSelfMadeSupervisor are
    /// independent bools, so one row may set several of them.
    /// </summary>
    [Key("Id")]
    public class ComTaskParticipant : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComDocumentId { get; set; }
        public string ComUserSid { get; set; }
        public bool IsOwner { get; set; }
        public bool IsSupervisor { get; set; }
        /// <summary>
        /// Status is an int with no enum bound to it in this file. It is 0 when unset.
        /// </summary>
        public int Status { get; set; }
        public bool IsSelfMadeSupervisor { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
        public ComUser ComUser { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentAttribute, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentAttributeSingle : DataServiceQuerySingle<ComDocumentAttribute>
    {
        public ComDocumentAttributeSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentAttributeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentAttributeSingle(DataServiceQuerySingle<ComDocumentAttribute> query) : base(query) { }
    }

    /// <summary>
    /// Stores one attribute value for a document in four typed slots (string, date, integer,
    /// boolean). Every slot is nullable, so a reader has to check each slot; this class does not
    /// say which one is used.
    /// </summary>
    [Key("Id")]
    public class ComDocumentAttribute : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComDocumentId { get; set; }
        public long? ComAttributeId { get; set; }
        public string StringValue { get; set; }
        public DateTimeOffset? DateTimeValue { get; set; }
        public long? IntegerValue { get; set; }
        public bool? BooleanValue { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
        public ComAttribute ComAttribute { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentVersion, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentVersionSingle : DataServiceQuerySingle<ComDocumentVersion>
    {
        public ComDocumentVersionSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentVersionSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentVersionSingle(DataServiceQuerySingle<ComDocumentVersion> query) : base(query) { }
    }

    [Key("Id")]
    public class ComDocumentVersion : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComDocumentId { get; set; }
        /// <summary>
        /// A plain long version number kept beside the row's own Id. Nothing here makes it unique
        /// per document.
        /// </summary>
        public long DocumentVersion { get; set; }
        public DateTimeOffset CreationDateTime { get; set; }
        public string CreatedByComUserSid { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
        public ComUser CreatedByComUser { get; set; }
        /// <summary>
        /// The bytes of this version sit in a separate entity. Reading a version without expanding
        /// this property does not bring the file content along.
        /// </summary>
        public ComDocumentVersionBlob ComDocumentVersionBlob { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentVersionBlob, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentVersionBlobSingle : DataServiceQuerySingle<ComDocumentVersionBlob>
    {
        public ComDocumentVersionBlobSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentVersionBlobSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentVersionBlobSingle(DataServiceQuerySingle<ComDocumentVersionBlob> query) : base(query) { }
    }

    /// <summary>
    /// Keyed by a nullable Id. The key must hold a value before the blob can be addressed by URI.
    /// </summary>
    [Key("Id")]
    public class ComDocumentVersionBlob : BaseEntityType
    {
        public long? Id { get; set; }
        /// <summary>
        /// Whole byte arrays: in a JSON payload OData writes them as base64 text, so reading a blob
        /// moves the full content and preview at once.
        /// </summary>
        public byte[] DocumentContent { get; set; }
        public byte[] DocumentPreview { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocumentVersion ComDocumentVersion { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComNotification, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComNotificationSingle : DataServiceQuerySingle<ComNotification>
    {
        public ComNotificationSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComNotificationSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComNotificationSingle(DataServiceQuerySingle<ComNotification> query) : base(query) { }
    }

    /// <summary>
    /// A notification is raised by one user (ComUserSid) about a folder or a document. Its
    /// participants and reminders hang off the two collections.
    /// </summary>
    [Key("Id")]
    public class ComNotification : BaseEntityType
    {
        public long Id { get; set; }
        public string ComUserSid { get; set; }
        public string MemoText { get; set; }
        public long? ComFolderId { get; set; }
        public long? ComDocumentId { get; set; }
        public DateTimeOffset CreatedDateTime { get; set; }
        /// <summary>
        /// EventStartDate and EventEndDate are both nullable. This class does not check that the
        /// end comes after the start.
        /// </summary>
        public DateTimeOffset? EventStartDate { get; set; }
        public DateTimeOffset? EventEndDate { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser ComUser { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComDocument ComDocument { get; set; }
        public Collection<ComNotificationParticipant> ComNotificationParticipants { get; set; } = new Collection<ComNotificationParticipant>();
        public Collection<ComReminder> ComReminders { get; set; } = new Collection<ComReminder>();
    }

    /// <summary>
    /// Query wrapper for one ComNotificationParticipant, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComNotificationParticipantSingle : DataServiceQuerySingle<ComNotificationParticipant>
    {
        public ComNotificationParticipantSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComNotificationParticipantSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComNotificationParticipantSingle(DataServiceQuerySingle<ComNotificationParticipant> query) : base(query) { }
    }

    /// <summary>
    /// A link row that adds a ComUser to a ComNotification.
    /// </summary>
    [Key("Id")]
    public class ComNotificationParticipant : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComNotificationId { get; set; }
        public string ComUserSid { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComNotification ComNotification { get; set; }
        public ComUser ComUser { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComReminder, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComReminderSingle : DataServiceQuerySingle<ComReminder>
    {
        public ComReminderSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComReminderSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComReminderSingle(DataServiceQuerySingle<ComReminder> query) : base(query) { }
    }

    /// <summary>
    /// A reminder for one user that can point at a folder, a document or a notification. All three
    /// ids are nullable and independent.
    /// </summary>
    [Key("Id")]
    public class ComReminder : BaseEntityType
    {
        public long Id { get; set; }
        public string ComUserSid { get; set; }
        public string MemoText { get; set; }
        public DateTimeOffset? EventStartDate { get; set; }
        public DateTimeOffset? EventEndDate { get; set; }
        /// <summary>
        /// Nullable: a reminder can exist with no RemindOn time.
        /// </summary>
        public DateTimeOffset? RemindOn { get; set; }
        public long? ComFolderId { get; set; }
        public long? ComDocumentId { get; set; }
        public long? ComNotificationId { get; set; }
        /// <summary>
        /// A plain bool, false on a new object, so a reminder starts out not dismissed.
        /// </summary>
        public bool IsDismissed { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser ComUser { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComDocument ComDocument { get; set; }
        public ComNotification ComNotification { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentDeletionPoint, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComDocumentDeletionPointSingle : DataServiceQuerySingle<ComDocumentDeletionPoint>
    {
        public ComDocumentDeletionPointSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentDeletionPointSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentDeletionPointSingle(DataServiceQuerySingle<ComDocumentDeletionPoint> query) : base(query) { }
    }

    /// <summary>
    /// Keyed by the document's own id, so there is at most one deletion point per document.
    /// ComFolderId records the folder it is tied to.
    /// </summary>
    [Key("ComDocumentId")]
    public class ComDocumentDeletionPoint : BaseEntityType
    {
        public long? ComDocumentId { get; set; }
        public long? ComFolderId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
        public ComFolder ComFolder { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComDocumentLive. ComDocumentArchived, ComDocumentDeleted and
    /// ComSimpleDocument below follow the same shape.
    /// </summary>
    public class ComDocumentLiveSingle : DataServiceQuerySingle<ComDocumentLive>
    {
        public ComDocumentLiveSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentLiveSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentLiveSingle(DataServiceQuerySingle<ComDocumentLive> query) : base(query) { }
    }

    /// <summary>
    /// Shares its key with a ComDocument and holds nothing else but the timestamp, so its presence
    /// is the information. Id is nullable and must be set before the row can be addressed.
    /// </summary>
    [Key("Id")]
    public class ComDocumentLive : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
    }

    public class ComDocumentArchivedSingle : DataServiceQuerySingle<ComDocumentArchived>
    {
        public ComDocumentArchivedSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentArchivedSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentArchivedSingle(DataServiceQuerySingle<ComDocumentArchived> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComDocumentLive: key, timestamp and a link back to the document.
    /// </summary>
    [Key("Id")]
    public class ComDocumentArchived : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
    }

    public class ComDocumentDeletedSingle : DataServiceQuerySingle<ComDocumentDeleted>
    {
        public ComDocumentDeletedSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComDocumentDeletedSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComDocumentDeletedSingle(DataServiceQuerySingle<ComDocumentDeleted> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComDocumentLive.
    /// </summary>
    [Key("Id")]
    public class ComDocumentDeleted : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
    }

    public class ComSimpleDocumentSingle : DataServiceQuerySingle<ComSimpleDocument>
    {
        public ComSimpleDocumentSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComSimpleDocumentSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComSimpleDocumentSingle(DataServiceQuerySingle<ComSimpleDocument> query) : base(query) { }
    }

    /// <summary>
    /// The same shape again, reached from ComDocument.ComSimpleDocument.
    /// </summary>
    [Key("Id")]
    public class ComSimpleDocument : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTask, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComTaskSingle : DataServiceQuerySingle<ComTask>
    {
        public ComTaskSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskSingle(DataServiceQuerySingle<ComTask> query) : base(query) { }
    }

    /// <summary>
    /// A task is a ComDocument extended with task values. ComTaskOpen, ComTaskClosed, ComTaskPublic
    /// and ComTaskPrivate hang off it as companion rows.
    /// </summary>
    [Key("Id")]
    public class ComTask : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// TaskKind and TaskStatus are ints here, while PseudoComNotice.TaskKind is a string.
        /// </summary>
        public int TaskKind { get; set; }
        public int TaskStatus { get; set; }
        /// <summary>
        /// The supervisor and owner are kept as strings on the task as well as through participant
        /// flags. Nothing here keeps the two in step.
        /// </summary>
        public string TaskSupervisor { get; set; }
        public string TaskOwner { get; set; }
        public bool IsHighPriority { get; set; }
        public ComDocument ComDocument { get; set; }
        public Collection<ComTaskHistoryEntry> ComTaskHistoryEntries { get; set; } = new Collection<ComTaskHistoryEntry>();
        public ComTaskOpen ComTaskOpen { get; set; }
        public ComTaskClosed ComTaskClosed { get; set; }
        public ComTaskPublic ComTaskPublic { get; set; }
        public ComTaskPrivate ComTaskPrivate { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTaskHistoryEntry, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComTaskHistoryEntrySingle : DataServiceQuerySingle<ComTaskHistoryEntry>
    {
        public ComTaskHistoryEntrySingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskHistoryEntrySingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskHistoryEntrySingle(DataServiceQuerySingle<ComTaskHistoryEntry> query) : base(query) { }
    }

    /// <summary>
    /// One recorded event on a task: the actor's Sid, the time, the activity type and free text.
    /// </summary>
    [Key("Id")]
    public class ComTaskHistoryEntry : BaseEntityType
    {
        public long Id { get; set; }
        public string ActorSid { get; set; }
        public DateTimeOffset AuditDateTime { get; set; }
        public long? ComActivityTypeId { get; set; }
        public long? ComTaskId { get; set; }
        public string Description { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser Actor { get; set; }
        public ComActivityType ComActivityType { get; set; }
        public ComTask ComTask { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComAuditEntry, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComAuditEntrySingle : DataServiceQuerySingle<ComAuditEntry>
    {
        public ComAuditEntrySingle(DataServiceContext context, string path) : base(context, path) { }
        public ComAuditEntrySingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComAuditEntrySingle(DataServiceQuerySingle<ComAuditEntry> query) : base(query) { }
    }

    /// <summary>
    /// A general audit row. The many AuditObject ids are all nullable, so an entry fills only those
    /// that apply to its activity.
    /// </summary>
    [Key("Id")]
    public class ComAuditEntry : BaseEntityType
    {
        public long Id { get; set; }
        public string ActorSid { get; set; }
        public DateTimeOffset AuditDateTime { get; set; }
        public long? ComActivityTypeId { get; set; }
        public string AuditObjectUserSid { get; set; }
        public string AuditObjectRoleSid { get; set; }
        public long? AuditObjectGroupId { get; set; }
        public long? AuditObjectFolderRoleId { get; set; }
        /// <summary>
        /// AuditObjectFolderId, AuditObjectFolderId2 and AuditObjectFolderId3 let one entry name up
        /// to three folders.
        /// </summary>
        public long? AuditObjectFolderId { get; set; }
        public long? AuditObjectFolderId2 { get; set; }
        public long? AuditObjectFolderId3 { get; set; }
        public long? AuditObjectDocumentId { get; set; }
        public long? AuditObjectArchiveDatabaseId { get; set; }
        public string Description { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser Actor { get; set; }
        public ComActivityType ComActivityType { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTaskOpen. ComTaskClosed, ComTaskPublic and ComTaskPrivate below
    /// have the same shape.
    /// </summary>
    public class ComTaskOpenSingle : DataServiceQuerySingle<ComTaskOpen>
    {
        public ComTaskOpenSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskOpenSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskOpenSingle(DataServiceQuerySingle<ComTaskOpen> query) : base(query) { }
    }

    /// <summary>
    /// A companion row that shares its key with a ComTask and holds only a timestamp and a link
    /// back.
    /// </summary>
    [Key("Id")]
    public class ComTaskOpen : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComTask ComTask { get; set; }
    }

    public class ComTaskClosedSingle : DataServiceQuerySingle<ComTaskClosed>
    {
        public ComTaskClosedSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskClosedSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskClosedSingle(DataServiceQuerySingle<ComTaskClosed> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComTaskOpen.
    /// </summary>
    [Key("Id")]
    public class ComTaskClosed : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComTask ComTask { get; set; }
    }

    public class ComTaskPublicSingle : DataServiceQuerySingle<ComTaskPublic>
    {
        public ComTaskPublicSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskPublicSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskPublicSingle(DataServiceQuerySingle<ComTaskPublic> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComTaskOpen.
    /// </summary>
    [Key("Id")]
    public class ComTaskPublic : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComTask ComTask { get; set; }
    }

    public class ComTaskPrivateSingle : DataServiceQuerySingle<ComTaskPrivate>
    {
        public ComTaskPrivateSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskPrivateSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskPrivateSingle(DataServiceQuerySingle<ComTaskPrivate> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComTaskOpen.
    /// </summary>
    [Key("Id")]
    public class ComTaskPrivate : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComTask ComTask { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComTaskDocument, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComTaskDocumentSingle : DataServiceQuerySingle<ComTaskDocument>
    {
        public ComTaskDocumentSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTaskDocumentSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTaskDocumentSingle(DataServiceQuerySingle<ComTaskDocument> query) : base(query) { }
    }

    /// <summary>
    /// A companion to ComDocument reached through ComDocument.ComTaskDocument. It has the same key,
    /// timestamp and link shape as ComDocumentLive.
    /// </summary>
    [Key("Id")]
    public class ComTaskDocument : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComDocument ComDocument { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderCategoryAttribute, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComFolderCategoryAttributeSingle : DataServiceQuerySingle<ComFolderCategoryAttribute>
    {
        public ComFolderCategoryAttributeSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderCategoryAttributeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderCategoryAttributeSingle(DataServiceQuerySingle<ComFolderCategoryAttribute> query) : base(query) { }
    }

    /// <summary>
    /// Attaches a ComAttribute to a ComFolderCategory. It adds Expression and IsEnabled to the
    /// flags that ComDocumentClassAttribute also has.
    /// </summary>
    [Key("Id")]
    public class ComFolderCategoryAttribute : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComFolderCategoryId { get; set; }
        public long? ComAttributeId { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsMultiValued { get; set; }
        public bool IsValueAutoManaged { get; set; }
        /// <summary>
        /// The expression is stored as text only. This class does not evaluate it.
        /// </summary>
        public string Expression { get; set; }
        public bool IsEnabled { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolderCategory ComFolderCategory { get; set; }
        public ComAttribute ComAttribute { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderAttribute, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComFolderAttributeSingle : DataServiceQuerySingle<ComFolderAttribute>
    {
        public ComFolderAttributeSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderAttributeSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderAttributeSingle(DataServiceQuerySingle<ComFolderAttribute> query) : base(query) { }
    }

    /// <summary>
    /// A folder's attribute value, laid out with the same four nullable typed slots as
    /// ComDocumentAttribute.
    /// </summary>
    [Key("Id")]
    public class ComFolderAttribute : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComFolderId { get; set; }
        public long? ComAttributeId { get; set; }
        public string StringValue { get; set; }
        public DateTimeOffset? DateTimeValue { get; set; }
        public long? IntegerValue { get; set; }
        public bool? BooleanValue { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComAttribute ComAttribute { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComExternalApplicationFeature, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComExternalApplicationFeatureSingle : DataServiceQuerySingle<ComExternalApplicationFeature>
    {
        public ComExternalApplicationFeatureSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComExternalApplicationFeatureSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComExternalApplicationFeatureSingle(DataServiceQuerySingle<ComExternalApplicationFeature> query) : base(query) { }
    }

    /// <summary>
    /// A named setting of an external application, with a location expression and a string value,
    /// both kept as text.
    /// </summary>
    [Key("Id")]
    public class ComExternalApplicationFeature : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string ComExternalApplicationCd { get; set; }
        public string LocationExpression { get; set; }
        public string StringValue { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComExternalApplicationWindowsFolder, with the same constructor
    /// meanings as MstCompanySingle.
    /// </summary>
    public class ComExternalApplicationWindowsFolderSingle : DataServiceQuerySingle<ComExternalApplicationWindowsFolder>
    {
        public ComExternalApplicationWindowsFolderSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComExternalApplicationWindowsFolderSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComExternalApplicationWindowsFolderSingle(DataServiceQuerySingle<ComExternalApplicationWindowsFolder> query) : base(query) { }
    }

    /// <summary>
    /// A Windows folder tied to an external application. Its long Id has the same type as
    /// XmlChunkModel.ComExternalApplicationWindowsFolderId in the monitoring service.
    /// </summary>
    [Key("Id")]
    public class ComExternalApplicationWindowsFolder : BaseEntityType
    {
        public long Id { get; set; }
        /// <summary>
        /// The path is kept as text. MonitoringServiceModel carries a WindowsFolder string and a
        /// ComExternalApplicationCd of the same kinds.
        /// </summary>
        public string WindowsFolder { get; set; }
        /// <summary>
        /// A plain bool, false on an object built in code until it is set.
        /// </summary>
        public bool IsActive { get; set; }
        public string ComExternalApplicationCd { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }
        public Collection<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders { get; set; } = new Collection<ComExternalApplicationRootFolder>();
    }

    /// <summary>
    /// Query wrapper for one ComExternalApplicationRootFolder, with the same constructor meanings
    /// as MstCompanySingle.
    /// </summary>
    public class ComExternalApplicationRootFolderSingle : DataServiceQuerySingle<ComExternalApplicationRootFolder>
    {
        public ComExternalApplicationRootFolderSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComExternalApplicationRootFolderSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComExternalApplicationRootFolderSingle(DataServiceQuerySingle<ComExternalApplicationRootFolder> query) : base(query) { }
    }

    /// <summary>
    /// Maps a Windows folder, qualified by DatabaseQualifier and SubQualifier, to a ComFolder. Both
    /// ids are nullable.
    /// </summary>
    [Key("Id")]
    public class ComExternalApplicationRootFolder : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComExternalApplicationWindowsFolderId { get; set; }
        public string DatabaseQualifier { get; set; }
        public string SubQualifier { get; set; }
        public long? ComFolderId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComExternalApplicationWindowsFolder ComExternalApplicationWindowsFolder { get; set; }
        public ComFolder ComFolder { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComIcon, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComIconSingle : DataServiceQuerySingle<ComIcon>
    {
        public ComIconSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComIconSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComIconSingle(DataServiceQuerySingle<ComIcon> query) : base(query) { }
    }

    /// <summary>
    /// An icon shared by folders, folder categories and template folders through their ComIconId.
    /// </summary>
    [Key("Id")]
    public class ComIcon : BaseEntityType
    {
        public long Id { get; set; }
        public bool IsInLibrary { get; set; }
        public string ImageSource { get; set; }
        public bool IsDualState { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComFolder> ComFolders { get; set; } = new Collection<ComFolder>();
        public Collection<ComFolderCategory> ComFolderCategories { get; set; } = new Collection<ComFolderCategory>();
        public Collection<ComTemplateFolder> ComTemplateFolders { get; set; } = new Collection<ComTemplateFolder>();
    }

    /// <summary>
    /// Query wrapper for one ComTemplateFolder, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComTemplateFolderSingle : DataServiceQuerySingle<ComTemplateFolder>
    {
        public ComTemplateFolderSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComTemplateFolderSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComTemplateFolderSingle(DataServiceQuerySingle<ComTemplateFolder> query) : base(query) { }
    }

    /// <summary>
    /// Template folders form their own tree, with the same Depth, IdPath and NamePath fields as
    /// ComFolder. ComFolders holds the folders whose ComTemplateFolderId names this template.
    /// </summary>
    [Key("Id")]
    public class ComTemplateFolder : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComIconId { get; set; }
        public long? ComFolderCategoryId { get; set; }
        public long? ParentFolderId { get; set; }
        public string Name { get; set; }
        public int Depth { get; set; }
        public string IdPath { get; set; }
        public string NamePath { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComIcon ComIcon { get; set; }
        public ComFolderCategory ComFolderCategory { get; set; }
        public ComTemplateFolder ParentFolder { get; set; }
        public Collection<ComTemplateFolder> SubFolders { get; set; } = new Collection<ComTemplateFolder>();
        public Collection<ComFolder> ComFolders { get; set; } = new Collection<ComFolder>();
    }

    /// <summary>
    /// Query wrapper for one ComGroupFolderRole, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComGroupFolderRoleSingle : DataServiceQuerySingle<ComGroupFolderRole>
    {
        public ComGroupFolderRoleSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComGroupFolderRoleSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComGroupFolderRoleSingle(DataServiceQuerySingle<ComGroupFolderRole> query) : base(query) { }
    }

    /// <summary>
    /// A three-way link row: a group holds a folder role on a folder. All three ids are nullable.
    /// </summary>
    [Key("Id")]
    public class ComGroupFolderRole : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComGroupId { get; set; }
        public long? ComFolderId { get; set; }
        public long? ComFolderRoleId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComGroup ComGroup { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComFolderRole ComFolderRole { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComGroup, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComGroupSingle : DataServiceQuerySingle<ComGroup>
    {
        public ComGroupSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComGroupSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComGroupSingle(DataServiceQuerySingle<ComGroup> query) : base(query) { }
    }

    [Key("Id")]
    public class ComGroup : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The sample data script in Resources inserts groups with RecordState 0, which is also the
        /// value a new ComGroup built in code holds.
        /// </summary>
        public int RecordState { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComUserGroup> ComUserGroups { get; set; } = new Collection<ComUserGroup>();
        public Collection<ComGroupFolderRole> ComGroupFolderRoles { get; set; } = new Collection<ComGroupFolderRole>();
    }

    /// <summary>
    /// Query wrapper for one ComUserGroup, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComUserGroupSingle : DataServiceQuerySingle<ComUserGroup>
    {
        public ComUserGroupSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComUserGroupSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComUserGroupSingle(DataServiceQuerySingle<ComUserGroup> query) : base(query) { }
    }

    /// <summary>
    /// A link row putting a ComUser into a ComGroup. It names the user by string Sid and the group
    /// by nullable long id.
    /// </summary>
    [Key("Id")]
    public class ComUserGroup : BaseEntityType
    {
        public long Id { get; set; }
        public string ComUserSid { get; set; }
        public long? ComGroupId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser ComUser { get; set; }
        public ComGroup ComGroup { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderRole, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComFolderRoleSingle : DataServiceQuerySingle<ComFolderRole>
    {
        public ComFolderRoleSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderRoleSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderRoleSingle(DataServiceQuerySingle<ComFolderRole> query) : base(query) { }
    }

    /// <summary>
    /// A named folder role. What it allows comes from its ComFolderRoleOperations, and users and
    /// groups receive it through the two link collections.
    /// </summary>
    [Key("Id")]
    public class ComFolderRole : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComFolderRoleOperation> ComFolderRoleOperations { get; set; } = new Collection<ComFolderRoleOperation>();
        public Collection<ComGroupFolderRole> ComGroupFolderRoles { get; set; } = new Collection<ComGroupFolderRole>();
        public Collection<ComUserFolderRole> ComUserFolderRoles { get; set; } = new Collection<ComUserFolderRole>();
    }

    /// <summary>
    /// Query wrapper for one ComFolderRoleOperation, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComFolderRoleOperationSingle : DataServiceQuerySingle<ComFolderRoleOperation>
    {
        public ComFolderRoleOperationSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderRoleOperationSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderRoleOperationSingle(DataServiceQuerySingle<ComFolderRoleOperation> query) : base(query) { }
    }

    /// <summary>
    /// A three-way link row that pairs a folder role and an operation with the permission that
    /// applies.
    /// </summary>
    [Key("Id")]
    public class ComFolderRoleOperation : BaseEntityType
    {
        public long Id { get; set; }
        public long? ComFolderRoleId { get; set; }
        public long? ComFolderOperationId { get; set; }
        public long? ComFolderPermissionId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolderRole ComFolderRole { get; set; }
        public ComFolderOperation ComFolderOperation { get; set; }
        public ComFolderPermission ComFolderPermission { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderOperation, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComFolderOperationSingle : DataServiceQuerySingle<ComFolderOperation>
    {
        public ComFolderOperationSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderOperationSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderOperationSingle(DataServiceQuerySingle<ComFolderOperation> query) : base(query) { }
    }

    [Key("Id")]
    public class ComFolderOperation : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComFolderRoleOperation> ComFolderRoleOperations { get; set; } = new Collection<ComFolderRoleOperation>();
    }

    /// <summary>
    /// Query wrapper for one ComFolderPermission, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComFolderPermissionSingle : DataServiceQuerySingle<ComFolderPermission>
    {
        public ComFolderPermissionSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderPermissionSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderPermissionSingle(DataServiceQuerySingle<ComFolderPermission> query) : base(query) { }
    }

    [Key("Id")]
    public class ComFolderPermission : BaseEntityType
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public Collection<ComFolderRoleOperation> ComFolderRoleOperations { get; set; } = new Collection<ComFolderRoleOperation>();
    }

    /// <summary>
    /// Query wrapper for one ComFavourite, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComFavouriteSingle : DataServiceQuerySingle<ComFavourite>
    {
        public ComFavouriteSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFavouriteSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFavouriteSingle(DataServiceQuerySingle<ComFavourite> query) : base(query) { }
    }

    /// <summary>
    /// Marks a folder as a favourite of one user. This class does not stop the same pair from being
    /// stored twice.
    /// </summary>
    [Key("Id")]
    public class ComFavourite : BaseEntityType
    {
        public long Id { get; set; }
        public string ComUserSid { get; set; }
        public long? ComFolderId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser ComUser { get; set; }
        public ComFolder ComFolder { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderLive. ComFolderArchived and ComFolderDeleted below follow the
    /// same shape.
    /// </summary>
    public class ComFolderLiveSingle : DataServiceQuerySingle<ComFolderLive>
    {
        public ComFolderLiveSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderLiveSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderLiveSingle(DataServiceQuerySingle<ComFolderLive> query) : base(query) { }
    }

    /// <summary>
    /// A companion row that shares its key with a ComFolder and holds only a timestamp and a link
    /// back. A nullable Id must be set before the row can be addressed.
    /// </summary>
    [Key("Id")]
    public class ComFolderLive : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ComFolder { get; set; }
    }

    public class ComFolderArchivedSingle : DataServiceQuerySingle<ComFolderArchived>
    {
        public ComFolderArchivedSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderArchivedSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderArchivedSingle(DataServiceQuerySingle<ComFolderArchived> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComFolderLive.
    /// </summary>
    [Key("Id")]
    public class ComFolderArchived : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ComFolder { get; set; }
    }

    public class ComFolderDeletedSingle : DataServiceQuerySingle<ComFolderDeleted>
    {
        public ComFolderDeletedSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderDeletedSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderDeletedSingle(DataServiceQuerySingle<ComFolderDeleted> query) : base(query) { }
    }

    /// <summary>
    /// The same shape as ComFolderLive.
    /// </summary>
    [Key("Id")]
    public class ComFolderDeleted : BaseEntityType
    {
        public long? Id { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ComFolder { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderLine, with the same constructor meanings as MstCompanySingle.
    /// </summary>
    public class ComFolderLineSingle : DataServiceQuerySingle<ComFolderLine>
    {
        public ComFolderLineSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderLineSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderLineSingle(DataServiceQuerySingle<ComFolderLine> query) : base(query) { }
    }

    /// <summary>
    /// A composite key: both ids are needed to address a line. A line from folder 3 to folder 9
    /// uses the key segment (ParentFolderId=3,ChildFolderId=9), so the same pair cannot occur
    /// twice.
    /// </summary>
    [Key("ParentFolderId", "ChildFolderId")]
    public class ComFolderLine : BaseEntityType
    {
        public long? ParentFolderId { get; set; }
        public long? ChildFolderId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ParentFolder { get; set; }
        public ComFolder ChildFolder { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComFolderDeletionPoint, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComFolderDeletionPointSingle : DataServiceQuerySingle<ComFolderDeletionPoint>
    {
        public ComFolderDeletionPointSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComFolderDeletionPointSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComFolderDeletionPointSingle(DataServiceQuerySingle<ComFolderDeletionPoint> query) : base(query) { }
    }

    /// <summary>
    /// Keyed by the folder's own id, so there is one deletion point per folder. ParentFolderId and
    /// ComFolderParent record the folder above it.
    /// </summary>
    [Key("ComFolderId")]
    public class ComFolderDeletionPoint : BaseEntityType
    {
        public long? ComFolderId { get; set; }
        public long? ParentFolderId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComFolder ComFolder { get; set; }
        public ComFolder ComFolderParent { get; set; }
    }

    /// <summary>
    /// Query wrapper for one ComUserSetting, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class ComUserSettingSingle : DataServiceQuerySingle<ComUserSetting>
    {
        public ComUserSettingSingle(DataServiceContext context, string path) : base(context, path) { }
        public ComUserSettingSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public ComUserSettingSingle(DataServiceQuerySingle<ComUserSetting> query) : base(query) { }
    }

    /// <summary>
    /// A name and value pair of strings stored per user. Nothing in this class prevents two rows
    /// with the same name for one user.
    /// </summary>
    [Key("Id")]
    public class ComUserSetting : BaseEntityType
    {
        public long Id { get; set; }
        public string ComUserSid { get; set; }
        public string Name { get; set; }
        public string VariableValue { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        public ComUser ComUser { get; set; }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.OData.Client;

    /// <summary>
    /// A complex type: it has no key attribute, no base class and no query wrapper. It exists only
    /// inside ApplicationUser.Roles and ApplicationRole.Users and cannot be addressed on its own.
    /// </summary>
    public class IdentityUserRole
    {
        public string UserId { get; set; }
        public string RoleId { get; set; }
    }

    /// <summary>
    /// Query wrapper for one IdentityUserClaim, with the same constructor meanings as
    /// MstCompanySingle.
    /// </summary>
    public class IdentityUserClaimSingle : DataServiceQuerySingle<IdentityUserClaim>
    {
        public IdentityUserClaimSingle(DataServiceContext context, string path) : base(context, path) { }
        public IdentityUserClaimSingle(DataServiceContext context, string path, bool isComposable) : base(context, path, isComposable) { }
        public IdentityUserClaimSingle(DataServiceQuerySingle<IdentityUserClaim> query) : base(query) { }
    }

    /// <summary>
    /// An int key, unlike the string Id of ApplicationUser. UserId is a string of the same type as
    /// ApplicationUser.Id.
    /// </summary>
    [Key("Id")]
    public class IdentityUserClaim : BaseEntityType
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    }

    /// <summary>
    /// Another complex type, held only in ApplicationUser.Logins. A login is described by its
    /// provider, provider key and user id, not by a key of its own.
    /// </summary>
    public class IdentityUserLogin
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string UserId { get; set; }
    }
}

namespace AppModel
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.OData.Client;

    /// <summary>
    /// Each member has an explicit number, so reordering the members does not change their values.
    /// Casting an int outside 0 to 6 raises no error: (UserKindsEnum)7 is simply unnamed and prints
    /// as 7.
    /// </summary>
    public enum UserKindsEnum
    {
        /// <summary>
        /// BuiltIn is 0, the default of the enum, so an unset UserKindsEnum field reads as BuiltIn.
        /// </summary>
        BuiltIn = 0,
        SystemAdministrator = 1,
        CompanyAdministrator = 2,
        User = 3,
        InActive = 4,
        Auditor = 5,
        DataExtractor = 6,
    }
}
