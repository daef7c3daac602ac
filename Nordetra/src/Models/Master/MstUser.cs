/*
 * Breeze entity for a user of the master catalogue. Every property is stored through BaseEntity's
 * GetValue and SetValue, so the entity's manager tracks changes to it. The user links to roles
 * through MstUserRoles and to signed-in sessions through MstSessions; both sets have only getters
 * because Breeze fills them from the related entities.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// A user of the system. UserKind says what the user may administer.
    /// </summary>
    public class MstUser : BaseEntity
    {
        /// <summary>
        /// The string key that MstUserRole.MstUserSid and MstSession.MstUserSid hold.
        /// </summary>
        [Required]
        public String Sid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String UserName
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String Email
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String FullName
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Stored as UserKindsEnum directly, not as an Int32 like RecordState.
        /// </summary>
        public UserKindsEnum UserKind
        {
            get { return GetValue<UserKindsEnum>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Follows TypeRecordState: 0 disabled, 1 enabled.
        /// </summary>
        public Int32 RecordState
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public Boolean IsBuiltIn
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Boolean IsFirstLogin
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Nullable; null means no reset date is stored.
        /// </summary>
        public DateTime? PasswordResetDate
        {
            get { return GetValue<DateTime?>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public String Password
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String PasswordConfirm
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public NavigationSet<MstUserRole> MstUserRoles
        {
            get { return GetValue<NavigationSet<MstUserRole>>(); }
        }

        public NavigationSet<MstSession> MstSessions
        {
            get { return GetValue<NavigationSet<MstSession>>(); }
        }
    }
}
