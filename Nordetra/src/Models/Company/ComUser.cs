/*
 * A company user held as a Breeze entity: every mapped property reads and writes through the base
 * entity's GetValue and SetValue instead of a field, while the group-editing flag is a plain
 * auto-property kept outside that store.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// A user as the company knows it (Sid is the master user's Sid). Roles, groups and folder
    /// rights come through the navigation sets.
    /// </summary>
    public class ComUser : BaseEntity
    {
        /// <summary>
        /// Of all the members here, only Sid carries Required.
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

        public String FullName
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String Email
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// UserKind is stored as the enum itself, whereas isActiveInSystem, RecordState and
        /// ToBeDeleted are raw Int32 values whose numbers this class does not interpret.
        /// </summary>
        public UserKindsEnum UserKind
        {
            get { return GetValue<UserKindsEnum>(); }
            set { SetValue(value); }
        }

        /// <summary>1 while the master user is active.</summary>
        public Int32 isActiveInSystem
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public Boolean IsBuiltIn
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Int32 RecordState
        {
            get { return GetValue<Int32>(); }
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

        /// <summary>Client-side only: ticked when the user belongs to the group being edited.</summary>
        public Boolean IsGroupAssignedState { get; set; }

        /// <summary>
        /// The three navigation sets have getters only, so a user's roles, groups and folder roles
        /// change by adding to or removing from the returned set, never by assigning a new one.
        /// </summary>
        public NavigationSet<ComUserRole> ComUserRoles
        {
            get { return GetValue<NavigationSet<ComUserRole>>(); }
        }

        public NavigationSet<ComUserGroup> ComUserGroups
        {
            get { return GetValue<NavigationSet<ComUserGroup>>(); }
        }

        public NavigationSet<ComUserFolderRole> ComUserFolderRoles
        {
            get { return GetValue<NavigationSet<ComUserFolderRole>>(); }
        }
    }
}
