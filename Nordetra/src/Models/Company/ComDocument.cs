/*
 * Breeze entity for one document. It holds scalar state and foreign keys to its folder, extension,
 * class and optional parent document, each paired with a navigation property that Breeze keeps in
 * step with its key. The reference-only properties ComSimpleDocument to ComDocumentDeleted have no
 * key property in this class. The read-only NavigationSet members collect the notes, task rows,
 * attribute values, versions, notifications and reminders that point back to this document. Every
 * property here is held in the BaseEntity value store except none: all go through
 * GetValue/SetValue.
 */
using Breeze.Sharp;
using System;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    public class ComDocument : BaseEntity
    {

        /// <summary>
        /// The DataAnnotations [Key] attribute marks Id as the entity key. It is the only Id in
        /// these files that is marked this way.
        /// </summary>
        [Key]
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Non-nullable: every document carries a folder key, which reads as 0 until it is set.
        /// </summary>
        public long ComFolderId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComFolder ComFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }
        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public int ObjectState
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Nullable, so a document may have no extension. A null key leaves ComDocumentExtension
        /// unresolved.
        /// </summary>
        public long? ComDocumentExtensionId
        {
            get { return GetValue<long?>(); }
            set { SetValue(value); }
        }
        public ComDocumentExtension ComDocumentExtension
        {
            get { return GetValue<ComDocumentExtension>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Non-nullable class key. It must point at an existing ComDocumentClass for the navigation
        /// below to resolve.
        /// </summary>
        public long ComDocumentClassId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComDocumentClass ComDocumentClass
        {
            get { return GetValue<ComDocumentClass>(); }
            set { SetValue(value); }
        } 
        /// <summary>
        /// Self-reference: null means the document has no parent. A value links to another
        /// ComDocument through ParentDocument.
        /// </summary>
        public long? ParentDocumentId
        {
            get { return GetValue<long?>(); }
            set { SetValue(value); }
        }
        public ComDocument ParentDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }
        public byte[] AutoTimeStamp
        {
            get { return GetValue<byte[]>(); }
            set { SetValue(value); }
        }
        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Plain int whose values are not defined in this class. Unset, it reads as 0.
        /// </summary>
        public int DocumentKind
        {
            get { return GetValue<int>();  }
            set { SetValue(value); }
        }
        /// <summary>
        /// Single-entity navigations with no matching key property declared here. Breeze resolves
        /// them from keys held on the related entities.
        /// </summary>
        public ComSimpleDocument ComSimpleDocument
        {
            get { return GetValue<ComSimpleDocument>(); }
            set { SetValue(value); }
        }
        public ComTask ComTask
        {
            get { return GetValue<ComTask>(); }
            set { SetValue(value); }
        }
        public ComTaskDocument ComTaskDocument
        {
            get { return GetValue<ComTaskDocument>(); }
            set { SetValue(value); }
        } 
        public ComDocumentLive ComDocumentLive
        {
            get { return GetValue<ComDocumentLive>(); }
            set { SetValue(value); }
        }
        public ComDocumentArchived ComDocumentArchived
        {
            get { return GetValue<ComDocumentArchived>(); }
            set { SetValue(value); }
        }
        public ComDocumentDeleted ComDocumentDeleted
        {
            get { return GetValue<ComDocumentDeleted>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Read-only collections that Breeze builds from the child entities' ComDocumentId keys. To
        /// add a member, set the child's key or its ComDocument reference, not this set.
        /// </summary>
        public NavigationSet<ComNote> ComNotes
        {
            get { return GetValue<NavigationSet<ComNote>>(); }
        }
        public NavigationSet<ComTaskNote> ComTaskNotes
        {
            get { return GetValue<NavigationSet<ComTaskNote>>(); }
        }
        public NavigationSet<ComTaskParticipant> ComTaskParticipants
        {
            get { return GetValue<NavigationSet<ComTaskParticipant>>(); }
        }
        public NavigationSet<ComTaskNoteDocument> ComTaskNoteDocuments
        {
            get { return GetValue<NavigationSet<ComTaskNoteDocument>>(); }
        }
        public NavigationSet<ComDocumentAttribute> ComDocumentAttributes
        {
            get { return GetValue<NavigationSet<ComDocumentAttribute>>(); }
        }
        public NavigationSet<ComDocumentVersion> ComDocumentVersions
        {
            get { return GetValue<NavigationSet<ComDocumentVersion>>(); }
        }
        public NavigationSet<ComNotification> ComNotifications
        {
            get { return GetValue<NavigationSet<ComNotification>>(); }
        }
        public NavigationSet<ComReminder> ComReminders
        {
            get { return GetValue<NavigationSet<ComReminder>>(); }
        }
        /// <summary>
        /// Kept as a string rather than a date type, so any parsing of TaskReminOn happens outside
        /// this class.
        /// </summary>
        public String TaskReminOn
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Non-nullable int, so the default value is 0.
        /// </summary>
        public int RemindeMeBeforeDays
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
    }
    
}
