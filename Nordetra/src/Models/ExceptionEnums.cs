using System.ComponentModel;

namespace Nordetra.Models
{
    /// <summary>
    /// No member has an explicit value, so each takes its declaration position starting at 0.
    /// Inserting, removing or reordering members shifts every later code, which breaks any stored
    /// or transmitted numeric value. New codes belong at the end. The member names keep their
    /// existing spelling, including "Com" and "Updateion", because renaming one changes what
    /// ToString produces for that code. The summaries hold the human-readable messages for each
    /// failure.
    /// </summary>
    public enum ExceptionEnums
    {
        /// <summary>
        /// Operation Failed -You Do Not Have Permission<br />
        /// </summary>
        VeltevikExceptionOperationFailedYouDoNotHavePermission,


        /// <summary>
        /// Move Failed -Target Folder is not Live<br />
        /// </summary>
        VeltevikExceptionMoveFailedTargetFolderIsNotLive,

        /// <summary>
        /// Move Failed -Causes loop<br />
        /// </summary>
        VeltevikExceptionMoveFailedCausesLoop,

        /// <summary>
        /// Move Failed -Folder does not exist<br />
        /// </summary>
        VeltevikExceptionMoveFailedFolderDoesNotExist,


        /// <summary>
        /// Move Failed -Document does not exist<br />
        /// </summary>
        VeltevikExceptionMoveFailedDocumentDoesNotExist,

        /// <summary>
        /// Copy Failed -Target Folder is not Live<br />
        /// </summary>
        VeltevikExceptionCopyFailedTargetFolderIsNotLive,

        /// <summary>
        /// Copy Failed -Only live objects can be copied<br />
        /// </summary>
        VeltevikExceptionCopyFailedOnlyLiveObjectsCanBeCopied,

        /// <summary>
        /// Folder Creation Failed -Parent Folder Does Not Exist<br />
        /// </summary>
        VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist,

        /// <summary>
        /// Add Note Failed -Folder is Not Live<br />
        /// </summary>
        VeltevikExceptionAddNoteFailedFolderIsNotLive,

        /// <summary>
        /// Add Note Failed -Document is Not Live<br />
        /// </summary>
        VeltevikExceptionAddNoteFailedDocumentIsNotLive,

        /// <summary>
        ///  Archive Failed -Archive database does not exist<br />
        /// </summary>
        VeltevikExceptionArchiveFailedArchiveDatabaseDoesNotExist,

        /// <summary>
        /// Archive Failed -Unimported Folder Contains Imported Folder<br />
        /// </summary>
        VeltevikExceptionArchiveFailedUnimportedFolderContainsImportedFolder,


        /// <summary>
        /// Applying Folder Category Failed -Folder Category Does Not Exist<br />
        /// </summary>
        VeltevikExceptionApplyingFolderCategoryFailedFolderCategoryDoesNotExist,

        /// <summary>
        /// ApplyingDocument Class Failed -Document Class Does Not Exist
        /// </summary>
        
        VeltevikExceptionApplyingDocumentClassFailedDocumentClassDoesNotExist,

        /// <summary>
        /// Bookmark Folder Failed -Folder Does Not Exist<br />
        /// </summary>
        VeltevikExceptionBookmarkFolderFailedComFolderDoesNotExist,


        /// <summary>
        /// Folder Does Not Exist<br />
        /// </summary>
        VeltevikExceptionFolderDoesNotExist,

        /// <summary>
        /// Folder Restoration Failed -Folder Does Not Exist In Deleted List<br />
        /// </summary>
        VeltevikExceptionFolderRestorationFailedFolderDoesNotExistInDeletedList,

        /// <summary>
        /// Folder Restoration Failed -Destination Folder Does Not Exist<br />
        /// </summary>
        VeltevikExceptionFolderRestorationFailedDestinationFolderDoesNotExist,


        /// <summary>
        /// Folder Restoration Failed -Name Of Folder Or Its Ancestor Already Exists In Live Or Archive<br />
        /// </summary>
        VeltevikExceptionFolderRestorationFailedNameOfFolderOrItsParentAlreadyExistsInLiveOrArchive,

        /// <summary>
        /// Document Restoration Failed -File Does Not Exist In Deleted List<br />
        /// </summary>
        VeltevikExceptionDocumentRestorationFailedFileDoesNotExistInDeletedList,

        /// <summary>
        /// Document Restoration Failed -Name Of Document Already Exists In Live<br />
        /// </summary>
        VeltevikExceptionDocumentRestorationFailedNameOfDocumentAlreadyExistsInLive,


        /// <summary>
        /// Folder Is Not Bookmarked<br />
        /// </summary>
        VeltevikExceptionFolderIsNotBookmarked,

        /// <summary>
        /// Document Class Update Ion Failed -Document Is Not Live <br />
        /// </summary>
        VeltevikExceptionDocumentClassUpdateionFailedDocumentIsNotLive,

        /// <summary>
        /// Folder Creation Failed -Exist In Live <br />
        /// </summary>
        VeltevikExceptionFolderCreationFailedExistInLive,

        /// <summary>
        /// Copy Failed -Target Folder Is Not Valid <br />
        /// </summary>
        VeltevikExceptionCopyFailedTargetFolderIsNotValid,


        /// <summary>
        /// Session terminated<br />
        /// </summary>
        VeltevikExceptionSessionTerminated,

        /// <summary>
        /// Document Class Does Not Exist <br />
        /// </summary>
        VeltevikExceptionDocumentClassDoesNotExist,


        /// <summary>
        /// Folder Category Does Not Exist<br />
        /// </summary>
        VeltevikExceptionFolderCategoryDoesNotExist,

        /// <summary>
        /// Document Upload Failed -Folder Has View Permission  <br />
        /// </summary>
        VeltevikExceptionDocumentUploadFailedFolderHasViewPermission,


        /// <summary>
        /// Update Document Failed -Document Not Locked<br />
        /// </summary>
        VeltevikExceptionUpdateDocumentFailedDocumentNotLocked,

        /// <summary>
        /// Release Lock Failed -Document Not Locked By You<br />
        /// </summary>
        VeltevikExceptionReleaseLockFailedDocumentNotLockedByYou,

        /// <summary>
        /// Supervisor Already Exists<br />
        /// </summary>
        VeltevikExceptionSupervisorAlreadyExists,

        /// <summary>
        /// Document is not live<br />
        /// </summary>
        VeltevikExceptionDocumentIsNotLive,

        /// <summary>
        /// Participant Already Exists<br />
        /// </summary>
        VeltevikExceptionParticipantAlreadyExists,

        /// <summary>
        /// Participant Does Not Exist<br />
        /// </summary>
        VeltevikExceptionParticipantDoesNotExist,

        /// <summary>
        /// Owner Made Supervisor<br />
        /// </summary>
        VeltevikExceptionOwnerMadeSupervisor,

        /// <summary>
        /// Participant Does Not Exist As Supervisor<br />
        /// </summary>
        VeltevikExceptionParticipantDoesNotExistAsSupervisor,


        /// <summary>
        /// Move Failed -Target Folder is not Valid<br />
        /// </summary>
        VeltevikExceptionMoveFailedTargetFolderIsNotValid,

        /// <summary>
        /// Move Failed -Folder is linked<br />
        /// </summary>
        VeltevikExceptionMoveFailedFolderIsLinked,

        /// <summary>
        /// Update Document Failed -Document Version Not Latest<br />
        /// </summary>
        VeltevikExceptionUpdateDocumentFailedDocumentVersionNotLatest,
    }
}
