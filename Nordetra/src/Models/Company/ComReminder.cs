/*
 * Entity for a user's reminder that holds memo text, an optional event span, an optional RemindOn
 * time and an IsDismissed flag. It can optionally link to a ComFolder, a ComDocument and a
 * ComNotification, each held as both a nullable id and a reference. The user is held as both a
 * string SID and a ComUser reference. All values pass through BaseEntity's GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComReminder : BaseEntity
    {


        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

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

        /// <summary>
        /// Nullable, so a reminder can exist with no time set. Nothing here compares it with the
        /// event dates, so it can fall before, inside or after the event span.
        /// </summary>
        public Nullable<DateTimeOffset> RemindOn
        {
            get { return GetValue<Nullable<DateTimeOffset>>(); }
            set { SetValue(value); }
        }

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
        /// Nullable, so a reminder need not belong to a notification. When it does, the other side
        /// of that link is ComNotification.ComReminders.
        /// </summary>
        public Nullable<long> ComNotificationId
        {
            get { return GetValue<Nullable<long>>(); }
            set { SetValue(value); }
        }
        #endregion

        #region Reference Properties

        public ComNotification ComNotification
        {
            get { return GetValue<ComNotification>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// A plain bool with no null state, so a reminder is always either dismissed or not;
        /// undoing a dismissal means setting it back to false.
        /// </summary>
        public bool IsDismissed
        {
            get { return GetValue<bool>(); }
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

        
    }
}
