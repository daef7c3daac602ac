/*
 * Join row for the many-to-many link between ComSolutionVersion and ComExecutableVersion.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComSolutionVersionComponent
        {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        /// <summary>
        /// EF finds these foreign keys by convention (navigation name plus Id); both are
        /// non-nullable, so every row needs both ends.
        /// </summary>
        public Int64 ComSolutionVersionId { get; set; }
        public ComSolutionVersion ComSolutionVersion { get; set; }

        public Int64 ComExecutableVersionId { get; set; }
        public ComExecutableVersion ComExecutableVersion { get; set; }

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
