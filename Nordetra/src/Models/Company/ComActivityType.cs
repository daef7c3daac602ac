/*
 * Holds one activity type as a Breeze.Sharp entity. Every property reads and writes through
 * GetValue and SetValue, which store the value under the calling property's name, so renaming a
 * property cuts it off from its metadata.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComActivityType (same members as the server's).
    /// </summary>
    public class ComActivityType : BaseEntity
    {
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

        public String FormatString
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
        /// These sets have no setter. Breeze fills each set from related entities in its cache, and
        /// callers add or remove items rather than replace the set.
        /// </summary>
        public NavigationSet<ComAuditEntry> ComAuditEntries
        {
            get { return GetValue<NavigationSet<ComAuditEntry>>(); }
        }

        public NavigationSet<ComTaskHistoryEntry> ComTaskHistoryEntries
        {
            get { return GetValue<NavigationSet<ComTaskHistoryEntry>>(); }
        }
    }
}
