/*
 * Holds one role as a Breeze.Sharp entity whose required key is the string Sid, not an Int64 Id,
 * so code that looks up a role must match on Sid.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComRole (same members as the server's).
    /// </summary>
    public class ComRole : BaseEntity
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

        /// <summary>
        /// This set has no setter, so callers change its items and never replace the set.
        /// </summary>
        public NavigationSet<ComUserRole> ComUserRoles
        {
            get { return GetValue<NavigationSet<ComUserRole>>(); }
        }
    }
}
