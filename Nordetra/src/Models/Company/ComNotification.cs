/*
 * Entity for a notification tied to a user, holding memo text, a creation time, an optional event
 * span and optional links to a ComFolder and a ComDocument. It owns two collections,
 * ComNotificationParticipants and ComReminders; a ComReminder points back through its
 * ComNotificationId. Every value, including the collections, lives in BaseEntity behind GetValue
 * and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComNotification : BaseEntity
    {


        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// String user key, set separately from the ComUser reference; this class does not copy one
        /// into the other, so code that changes one has to change both.
        /// </summary>
        public string ComUserSid
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComUser ComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public String MemoText
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Nullable, unlike ComFavourite's folder id, so a notification can have no folder. Because
        /// ComDocumentId is nullable too, a notification can point at a folder, a document, both or
        /// neither.
        /// </summary>
        public Nullable<long> ComFolderId
        {
            get { return GetValue<Nullable<long>>(); }
            set { SetValue(value); }
        }
        #endregion

        #region Reference Properties

        public ComFolder ComFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public Nullable<long> ComDocumentId
        {
            get { return GetValue<Nullable<long>>(); }
            set { SetValue(value); }
        }
        #endregion

        #region Reference Properties

        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// The creation time is non-nullable, while the two event dates are optional, and nothing
        /// here checks that EventEndDate falls after EventStartDate.
        /// </summary>
        public DateTimeOffset CreatedDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }

        public Nullable<DateTimeOffset> EventStartDate
        {
            get { return GetValue<Nullable<DateTimeOffset>>(); }
            set { SetValue(value); }
        }

        public Nullable<DateTimeOffset> EventEndDate
        {
            get { return GetValue<Nullable<DateTimeOffset>>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Collection Properties

        /// <summary>
        /// ComNotificationParticipants
        /// </summary>
        public NavigationSet<ComNotificationParticipant> ComNotificationParticipants
        {
            // Get-only, like ComReminders below, so the collection object itself cannot be
            // swapped; only its contents can change.
            get { return GetValue<NavigationSet<ComNotificationParticipant>>(); }
        }

        /// <summary>
        /// ComReminders
        /// </summary>
        public NavigationSet<ComReminder> ComReminders
        {
            get { return GetValue<NavigationSet<ComReminder>>(); }
        }

        #endregion

        
    }
}
