/*
 * A solution version number, unique across the table; its executable versions are listed by
 * ComSolutionVersionComponent rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComSolutionVersion
        {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        // ----- 

        [Index("IDX_ComSolutionVersion_1", Order = 2, IsUnique = true)]
        public Int64 SolutionVersion { get; set; } 

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        /// <summary>
        /// Join rows to ComExecutableVersion, so a solution version can list many executable
        /// versions and each can belong to many solution versions.
        /// </summary>
        public virtual ICollection<ComSolutionVersionComponent> ComSolutionVersionComponents { get; set; }
        }
    }
