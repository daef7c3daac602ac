/*
 * Defines the enumerations the model uses for audit activity kinds, system and user setting keys,
 * folder, document and object kinds and states, roles, locks, tasks, reminders, icons, error codes
 * and string length limits. Each type is a plain set of named integer constants with no
 * attributes. Some enums give every member an explicit number, while others give only the first or
 * none. In those, each later member takes the previous value plus one, so its position in the list
 * decides its value. Where no member is 0, the type's default value has no name.
 */
namespace AppModel
{

    #region Enums

    /// <summary>
    /// Each value is explicit because stored audit rows keep these numbers. Add new members at the
    /// end with the next free value, 83.
    /// </summary>
    public enum ComActivityTypesEnum
    {
        CreatedThisCompany = 1,
        CreatedUser = 2,
        UpdatedProperty = 3,
        GrantedRoleToTheUser = 4,
        RevokedRoleFromTheUser = 5,
        GrantedCompanyAccessToTheUser = 6,
        RevokedCompanyAccessFromTheUser = 7,
        GrantedFolderAccessRoleToTheUser = 8,
        RevokedFolderAccessRoleFromTheUser = 9,
        GrantedFolderAccessRoleToTheGroup = 10,
        RevokedFolderAccessRoleFromTheGroup = 11,
        InActivatedUser = 12,
        ActivatedUser = 13,
        ResetPasswordOfTheUser = 14,
        ResetPassword = 15,
        CreatedGroup = 16,
        AddedUserToGroup = 17,
        RemovedUserFromGroup = 18,
        CreatedArchiveDatabase = 19,
        CreatedFolder = 20,
        UpdatedFolderAttribute = 21,
        DeletedFolder = 22,
        ArchivedFolder = 23,
        UnArchivedFolder = 24,
        RestoredFolderFromArchived = 25,
        RestoredFolderFromDeletedToDefault = 26,
        FolderLocationChanged = 27,
        ArchivedFolderInsteadOfDeletion = 28,
        CreatedDocument = 29,
        UpdatedDocumentAttribute = 30,
        ArchivedDocument = 31,
        DeletedDocument = 32,
        ModifiedDocumentContent = 33,
        ViewedDocument = 34,
        RestoredDocumentToDefault = 35,
        CreatedFavourite = 36,
        RemovedFavourite = 37,
        NoteAddedOnFolder = 38,
        NoteAddedOnFile = 39,
        CreatedTemplateFolder = 40,
        DeletedTemplateFolder = 41,
        CreatedDocumentClass = 42,
        CreatedFolderCategory = 43,
        RestoredFolderToDifferentLocation = 44,
        RestoredDocumentToDifferentLocation = 45,
        RenamedDocument = 46,
        RenamedFolder = 47,
        TaskCreation = 48,
        OwnerDefined = 49,
        ParticipantAdded = 50,
        TaskStartDate = 51,
        TaskDueDate = 52,
        TaskCompletionDate = 53,
        TaskFileCreation = 54,
        ParticipantDeletion = 55,
        UpdateParticipantTaskStatus = 56,
        TaskStatusChange = 57,
        ReopenedTask = 58,
        ReOpenTaskForParticipant = 59,
        TaskNameChanged = 60,
        DelinkedFolder = 61,
        RelinkedFolder = 62,
        SendToOutlook = 63,
        SendFileToMailRecipient = 64,
        SendToMyDocument = 65,
        SendToClipboard = 66,
        Checkout = 67,
        DataExtraction = 68,
        CopyPasteContentToDifferentLocation = 69,
        CutPasteContentToDifferentLocation = 70,
        ImportedFromOldNordetra = 71,
        DocumentLocationChanged = 72,
        SupervisorDefined = 73,
        OwnershipRevoked = 74,
        SupervisorshipRevoked = 75,
        ImportedTask = 76,
        TaskPriorityChanged = 77,
        TaskKindChanged = 78,
        PurgedDocument = 79,
        PurgedFolder = 80,
        PurgedTask = 81,
        AddRemoveHideFolder = 82
    }

    /// <summary>
    /// Values are explicit and grouped by two-letter prefix rather than numbered in order, running
    /// from 7 to 43 with no member below 7. The compiler accepts a duplicate number without error,
    /// so a new member needs its value checked against the whole list; 44 is the first free value
    /// above the current highest.
    /// </summary>
    public enum ComExternalApplicationFeaturesEnum
    {
        WbClientNamingConvention = 7,
        WbImportClaimLocation = 8,
        WbImportPolicyLocation = 9,

        BaClientNamingConvention = 10,
        BaImportClaimLocation = 11,
        BaImportMemoLocation = 12,
        BaImportPolicyLocation = 13,
        /// <summary>
        /// These two Ba members take 23 and 24, after the In group's 20 to 22, so the Ba group's
        /// numbers are not contiguous.
        /// </summary>
        BaImportPolicyDocument = 23,
        BaImportClaimDocument = 24,

        FtCompanyNamingConvention = 14,
        FtClaimantLocation = 15,
        FtClaimLocation = 16,

        RcCompanyNamingConvention = 17,
        RcClaimantLocation = 18,
        RcClaimLocation = 19,

        InClientNamingConvention = 20,
        InImportClaimLocation = 21,
        InImportPolicyLocation = 22,

        PtClientNamingConvention = 25,
        PtImportClaimLocation = 26,
        PtImportPolicyLocation = 27,

        SfBroker = 28,
        SfAccountRecordType = 29,
        SfSteadfastCompany = 30,
        SfTypeDetail = 31,

        GlDateTimeFormat = 32,
        GlClientNamingConvention = 33,
        GlImportLicenceLocation = 34,
        GlImportPermissionLocation = 35,
        GlImportPermissionDocument = 36,
        GlCaseNamingConvention = 37,
        GlEventNamingConvention = 38,

        /// <summary>
        /// BaSubAgentNamingConvention sits apart from the other Ba members; its value 39 follows
        /// the Gl group's 38.
        /// </summary>
        BaSubAgentNamingConvention = 39,
        INSubQualifierType = 40,

        EnInsuredNamingConvention = 41,
        EnImportPolicyLocation = 42,
        EnImportPolicyDocument = 43
    }

    public enum ComReactionsEnum
    {
        /// <summary>
        /// Implicit numbering after SYNC gives DEL 1, ARCH 2 and UPLOAD 3.
        /// </summary>
        SYNC = 0, DEL, ARCH, UPLOAD
    }

    public enum ComStaticFoldersEnum
    {
        /// <summary>
        /// All five values are negative, falling by one from -1 in the order written; IconsEnum
        /// lists the same five names in the same order as 23 to 27.
        /// </summary>
        Bookmarks = -1,
        Favourites = -2,
        RecentDocuments = -3,
        LockedDocuments = -4,
        OpenDocuments = -5
    }

    public enum ComSystemSettingsEnum
    {
        /// <summary>
        /// Only the first value is explicit, so the members are numbered 1 to 9 in the order
        /// written. Inserting or reordering members would renumber the stored settings.
        /// </summary>
        DatabaseIdentifier = 1,
        DateFormat,
        TimeFormat,
        MasterIdentifier,
        LicenseKey,
        OptimizeFolderDocument,
        Culture,
        SecurityToken,
        UpgradeWindowFileServiceToV2_0
    }

    public enum ComUserSettingsEnum
    {
        NotificationForTaskReminder = 1
    }

    public enum CompanyRecordStatesEnum
    {
        /// <summary>
        /// No value is explicit, so Offline is 0, Live 1 and Readonly 2, and an unassigned field of
        /// this type reads as Offline.
        /// </summary>
        Offline, Live, Readonly
    }

    public enum DocumentKindsEnum
    {
        /// <summary>
        /// Document is 1 and TaskDocument 2; nothing is named 0, so default(DocumentKindsEnum)
        /// prints as "0".
        /// </summary>
        Document = 1, TaskDocument
    }

    public enum EnumExpressionNodeType
    {
        /// <summary>
        /// None is 0, so it is also the default; Function is 1 and Param 2.
        /// </summary>
        None, Function, Param
    }

    /// <summary>
    /// Numbering is implicit from 0, so the forty members run 0 to 39 in the order written, and
    /// inserting one in the middle shifts every value after it; the trailing comma after the last
    /// member is legal C#.
    /// </summary>
    public enum ExceptionEnums
    {
        VeltevikExceptionOperationFailedYouDoNotHavePermission,
        VeltevikExceptionMoveFailedTargetFolderIsNotLive,
        VeltevikExceptionMoveFailedCausesLoop,
        VeltevikExceptionMoveFailedFolderDoesNotExist,
        VeltevikExceptionMoveFailedDocumentDoesNotExist,
        VeltevikExceptionCopyFailedTargetFolderIsNotLive,
        VeltevikExceptionCopyFailedOnlyLiveObjectsCanBeCopied,
        VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist,
        VeltevikExceptionAddNoteFailedFolderIsNotLive,
        VeltevikExceptionAddNoteFailedDocumentIsNotLive,
        VeltevikExceptionArchiveFailedArchiveDatabaseDoesNotExist,
        VeltevikExceptionArchiveFailedUnimportedFolderContainsImportedFolder,
        VeltevikExceptionApplyingFolderCategoryFailedFolderCategoryDoesNotExist,
        VeltevikExceptionApplyingDocumentClassFailedDocumentClassDoesNotExist,
        VeltevikExceptionBookmarkFolderFailedComFolderDoesNotExist,
        VeltevikExceptionFolderDoesNotExist,
        VeltevikExceptionFolderRestorationFailedFolderDoesNotExistInDeletedList,
        VeltevikExceptionFolderRestorationFailedDestinationFolderDoesNotExist,
        VeltevikExceptionFolderRestorationFailedNameOfFolderOrItsParentAlreadyExistsInLiveOrArchive,
        VeltevikExceptionDocumentRestorationFailedFileDoesNotExistInDeletedList,
        VeltevikExceptionDocumentRestorationFailedNameOfDocumentAlreadyExistsInLive,
        VeltevikExceptionFolderIsNotBookmarked,
        VeltevikExceptionDocumentClassUpdateionFailedDocumentIsNotLive,
        VeltevikExceptionFolderCreationFailedExistInLive,
        VeltevikExceptionCopyFailedTargetFolderIsNotValid,
        VeltevikExceptionSessionTerminated,
        VeltevikExceptionDocumentClassDoesNotExist,
        VeltevikExceptionFolderCategoryDoesNotExist,
        VeltevikExceptionDocumentUploadFailedFolderHasViewPermission,
        VeltevikExceptionUpdateDocumentFailedDocumentNotLocked,
        VeltevikExceptionReleaseLockFailedDocumentNotLockedByYou,
        VeltevikExceptionSupervisorAlreadyExists,
        VeltevikExceptionDocumentIsNotLive,
        VeltevikExceptionParticipantAlreadyExists,
        VeltevikExceptionParticipantDoesNotExist,
        VeltevikExceptionOwnerMadeSupervisor,
        VeltevikExceptionParticipantDoesNotExistAsSupervisor,
        VeltevikExceptionMoveFailedTargetFolderIsNotValid,
        VeltevikExceptionMoveFailedFolderIsLinked,
        VeltevikExceptionUpdateDocumentFailedDocumentVersionNotLatest,
    }

    #region FileSystem Operations

    public enum FileSystemOperationsEnum
    {
        Copy = 1, Cut
    }

    public enum Filesize
    {

        /// <summary>
        /// These are positions 1 to 4 in the order KB, MB, GB, TB, not byte counts or multipliers.
        /// </summary>
        KB = 1, MB, GB, TB

    }

    #endregion

    /// <summary>
    /// Special is 0 and therefore the default; the RecordTypes region holds the five members
    /// numbered 0 to 4.
    /// </summary>
    public enum FolderKindsEnum
    {
        #region RecordTypes

        Special,
        Nordetra,
        Site,
        Cabinet,
        Folder,

        #endregion

        /// <summary>
        /// This value is set explicitly to 5 so it continues straight after Folder (4). The members
        /// after it become 6 to 23.
        /// </summary>
        VirtualRoot = 5,
        ExternalDataFolder,

        Entity,
        EntityGroupHead,
        TemplateFolder,

        Attachment,
        Email,
        EntityDefinitions,
        FilteredFolder,
        LiveFolder,
        PassiveFilteredFolder,
        ProjectFolder,
        SentItem,
        SharedFolder,
        SpecialProject,
        Unclassified,
        DocumentClassFolder,
        DocumentFolder,
        LinkFolder
    }

    public enum FolderOperationsEnum
    {
        /// <summary>
        /// Undefined is 0 and the default; the four operations follow as 1 to 4.
        /// </summary>
        Undefined,
        ContentView,
        ContentCreationAndModification,
        ContentCut,
        ContentDeletion
    }

    public enum FolderPermissionsEnum
    {
        /// <summary>
        /// Allowed is the only member, so 0 and every other number have no name.
        /// </summary>
        Allowed = 1
    }

    public enum FolderRolesEnum
    {
        /// <summary>
        /// Viewer is 1, Creator 2, Organizer 3 and FullAccess 4, so the numbers rise in the order
        /// written.
        /// </summary>
        Viewer = 1, Creator, Organizer, FullAccess
    }

    public enum GroupRecordStatesEnum
    {
        /// <summary>
        /// InActive is 0 and so the default; Active is 1. UserRecordStatesEnum uses the same names
        /// and numbers.
        /// </summary>
        InActive, Active
    }

    public enum IconsEnum
    {
        /// <summary>
        /// The members are numbered in the order written: colours 1-11, Nordetra 12, Cabinet 14,
        /// Company 28. Reordering them would change the icon stored for every record.
        /// </summary>
        None = 0,
        Yellow, Red, Pink, Green, Gray, Blue, Black, Aqua, Orange, Purple, Brown,
        Nordetra, Site, Cabinet,
        ExternalDataSources, ExternalDataSource, ViewTemplate,
        Client, Policy, Claim,
        EntityGroupHead,
        ExternalDataSourceInActive,
        /// <summary>
        /// Bookmarks through OpenDocuments are 23 to 27, the last icons before Company at 28.
        /// </summary>
        Bookmarks, Favourites, RecentDocuments, LockedDocuments, OpenDocuments,
        Company
    }

    public enum LockTypesEnum
    {
        /// <summary>
        /// ShortTerm is 1 and Checkedout 2, the same numbers RequiredAccessTypesEnum gives these
        /// names.
        /// </summary>
        ShortTerm = 1, Checkedout
    }

    public enum MstActivityTypesEnum
    {
        /// <summary>
        /// UserLoggedIn shares value 1 with CreatedThisCompany in ComActivityTypesEnum, while the
        /// other eight members repeat that enum's names and numbers (2 to 5 and 12 to 15), so 6 to
        /// 11 are skipped here.
        /// </summary>
        UserLoggedIn = 1,
        CreatedUser = 2,
        UpdatedProperty = 3,
        GrantedRoleToTheUser = 4,
        RevokedRoleFromTheUser = 5,
        InActivatedUser = 12,
        ActivatedUser = 13,
        ResetPasswordOfTheUser = 14,
        ResetPassword = 15,
    }

    public enum MstSystemSettingsEnum
    {
        /// <summary>
        /// Members are numbered 1 to 15 from this first explicit value. DatabaseIdentifier and
        /// LicenseKey also appear in ComSystemSettingsEnum, where DatabaseIdentifier is also 1 but
        /// LicenseKey is 5 rather than 3.
        /// </summary>
        DatabaseIdentifier = 1,
        LastArchivedDateTime,
        LicenseKey,
        ShowPasswordPolicy,
        PasswordLifeInDays,
        PasswordLength,
        ShowAuditLogToUsers,
        MasterDatbaseEncryptionKey,
        TempFilesPath,
        ExportFilesPath,
        RecordsToSkipInReportProcedure,
        RecordsTakenInReportProcedure,
        ProductionVersionNumberRequired,
        ProductionVersionValidationFrequency,
        MaxLoginTriesId
    }

    public enum NoticeTypeEnum
    {
        /// <summary>
        /// Note is 1, Notification 2, Reminder 3 and Task 4.
        /// </summary>
        Note = 1, Notification, Reminder, Task
    }

    public enum ObjectKindsEnum
    {
        File = 1, Folder
    }

    public enum ObjectStatesEnum
    {
        /// <summary>
        /// The states are single bits 1, 2 and 4 rather than a run of 1 to 3, so OR-ing Live and
        /// Archived yields 3. The type has no Flags attribute and no member named 3, so ToString on
        /// that result gives "3".
        /// </summary>
        None = 0, Live = 1, Archived = 2, Deleted = 4,
    }

    public enum ObjectTypesEnum
    {
        /// <summary>
        /// Folder is 2 here as in ObjectKindsEnum, but File there is 1 while User here is 1 and
        /// Document 3, so casting a number from one type to the other does not keep File and
        /// Document paired.
        /// </summary>
        None = 0, User = 1, Folder = 2, Document = 3
    }

    public enum ReminderStatusEnum
    {
        /// <summary>
        /// Open is 1, Dismissed 2 and Aborted 3; TaskStatusEnum also gives Open 1 and Aborted 3,
        /// with Completed in the middle.
        /// </summary>
        Open = 1, Dismissed, Aborted
    }

    public enum RequiredAccessTypesEnum
    {
        /// <summary>
        /// Readonly adds 3 after the two members shared with LockTypesEnum.
        /// </summary>
        ShortTerm = 1, Checkedout, Readonly
    }

    public enum StringSizes
    {
        /// <summary>
        /// Every value is explicit, so order does not matter: String400 is written last but still
        /// lies between String256 and String500, and IdentityFrameworkId is 128.
        /// </summary>
        String5 = 5,
        String20 = 20,
        String50 = 50,
        String100 = 100,
        IdentityFrameworkId = 128,
        String200 = 200,
        String255 = 255,
        String256 = 256,
        String500 = 500,
        String2000 = 2000,
        String400 = 400
    }

    public enum TaskKindsEnum
    {
        /// <summary>
        /// Private is 0 and so the default.
        /// </summary>
        Private = 0, Public = 1
    }

    public enum TaskPrioritiesEnum
    {
        /// <summary>
        /// Normal is 0 and so the default; High is 1.
        /// </summary>
        Normal = 0, High = 1
    }

    public enum TaskStatusEnum
    {
        Open = 1, Completed, Aborted
    }

    public enum UserKindsEnum
    {
        /// <summary>
        /// BuiltIn is 0 and the rest follow as 1 to 6, ending with DataExtractor. InActive here is
        /// the kind numbered 4, a separate value from UserRecordStatesEnum.InActive, which is 0.
        /// </summary>
        BuiltIn = 0, SystemAdministrator, CompanyAdministrator, User, InActive, Auditor, DataExtractor
    }

    public enum UserRecordStatesEnum
    {
        InActive, Active
    }

    public enum UserSettingsEnum
    {
        /// <summary>
        /// Values are explicit, 1 to 3.
        /// </summary>
        WorkingFolder = 1,
        MostRecentlyUsedCompany = 2,
        QuickFindHotKey = 3
    }

    #endregion
}
