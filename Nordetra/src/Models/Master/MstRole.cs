/*
 * Breeze entity for a role of the master catalogue, keyed by a string Sid. Each property stores
 * its value through BaseEntity's GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// A role of the master catalogue.
    /// </summary>
    public class MstRole : BaseEntity
    {
        [Required]
        public String Sid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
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
        /// Has only a getter because it is Breeze's collection of the linking MstUserRole entities,
        /// the reverse of MstUserRole.MstRole.
        /// </summary>
        public NavigationSet<MstUserRole> MstUserRoles
        {
            get { return GetValue<NavigationSet<MstUserRole>>(); }
        }
    }
}
