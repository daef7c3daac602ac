/*
 * Membership row putting one user, keyed by SID, into one group, keyed by Int64, each paired with
 * its related entity. The class also exposes four read-only NavigationSets: user folder roles,
 * user groups, and two separate sets of audit entries.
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
	public class ComUserGroup : BaseEntity
    {

        /// <summary>
        /// An Int64 is never null, so [Required] is met even by an unsaved Id of 0.
        /// </summary>
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        public String ComUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public ComUser ComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Non-nullable, unlike the string user key above, so a membership row cannot leave its
        /// group null.
        /// </summary>
        public Int64 ComGroupId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComGroup ComGroup
        {
            get { return GetValue<ComGroup>(); }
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




        /// <summary>
        /// Getter-only sets that Breeze creates and fills; callers change them by attaching or
        /// detaching related entities, not by assignment.
        /// </summary>
        public NavigationSet<ComUserFolderRole> ComUserFolderRoles
        {
            get { return GetValue<NavigationSet<ComUserFolderRole>>(); }
        }

        public NavigationSet<ComUserGroup> ComUserGroups
        {
            get { return GetValue<NavigationSet<ComUserGroup>>(); }
        }



        /// <summary>
        /// Activities and AuditEntries are both typed NavigationSet&lt;ComAuditEntry&gt;, but each
        /// property has its own stored value.
        /// </summary>
        public NavigationSet<ComAuditEntry> Activities
        {
            get { return GetValue<NavigationSet<ComAuditEntry>>(); }
        }


        public NavigationSet<ComAuditEntry> AuditEntries
        {
            get { return GetValue<NavigationSet<ComAuditEntry>>(); }
        }
    } 
}
