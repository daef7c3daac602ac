/*
 * Represents a user group as a Breeze.Sharp entity, with its user memberships (ComUserGroups) and
 * its folder role grants (ComGroupFolderRoles). Stored values go through GetValue/SetValue.
 * IsGroupAssignedState is a plain auto-property kept outside that store.
 */
using System;
using System.Windows;
using Breeze.Sharp;
using Newtonsoft.Json;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComGroup : BaseEntity
    {

        /// <summary>
        /// Because Id is a non-nullable Int64, [Required] is met even by the default 0.
        /// </summary>
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Stored as a raw Int32; this class assigns no meaning to particular values, so read it
        /// against whatever code sets it.
        /// </summary>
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

        /// <summary>
        /// An Int32 rather than a bool, so it can carry values other than 0 and 1.
        /// </summary>
        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }


        public NavigationSet<ComUserGroup> ComUserGroups
        {
            get { return GetValue<NavigationSet<ComUserGroup>>(); }
        }



        public NavigationSet<ComGroupFolderRole> ComGroupFolderRoles
        {
            get { return GetValue<NavigationSet<ComGroupFolderRole>>(); }
        }

        /// <summary>Client-side only: ticked when the group is assigned to the user being edited.</summary>
        public Boolean IsGroupAssignedState { get; set; }


    }
}
