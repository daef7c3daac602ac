/*
 * A plain class of auto-properties with no logic or change tracking. The nullable members are the
 * ones a row may lack, such as a parent document, a lock date, or deletion and archival times.
 */
using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// A row of a document list as the company service sends it (GetComDocuments_By_FolderId, GetPseudoComDocument2_ById).
    /// </summary>
    public class PseudoComDocument2
    {
        public long? ParentDocumentId { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public int ObjectState { get; set; }
        public long? ComExtensionId { get; set; }
        /// <summary>
        /// This is an int, not ActionOnModificationEnum. Cast to that enum, 1 reads as
        /// GenerateNewVersionNumber (which New and HaveChanges share), 2 as
        /// OverwriteExistingDocument and 3 as Task.
        /// </summary>
        public int ActionOnModification { get; set; }
        public long FolderId { get; set; }
        public string FolderPath { get; set; }
        public long ComDocumentClassId { get; set; }
        public string UploadedBy { get; set; }
        /// <summary>
        /// This is the only time here that is not nullable, so it reads DateTimeOffset.MinValue
        /// until it is set.
        /// </summary>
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
}
