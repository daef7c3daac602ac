/*
 * Holds one archive database record as a Breeze.Sharp entity with only scalar values and no
 * navigation to other entities. Each property is stored under its own name through GetValue and
 * SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComArchiveDatabase (same members as the server's).
    /// </summary>
    public class ComArchiveDatabase : BaseEntity
    {
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String Database
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public DateTimeOffset CreationDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This is nullable, unlike CreationDateTime, so a record can exist with no closing time.
        /// </summary>
        public DateTimeOffset? ClosingDateTime
        {
            get { return GetValue<DateTimeOffset?>(); }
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

        /// <summary>
        /// This is an Int32, not a Boolean, so code must compare it to a number rather than test it
        /// as true or false.
        /// </summary>
        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }
    }
}
