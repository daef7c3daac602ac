/*
 * One numbered version of a ComExecutable; solution versions reference it through
 * ComSolutionVersionComponent join rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComExecutableVersion
        {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public  Int64 Id { get; set;}

        // ----- 

        [Index("IDX_ComExecutableVersion_1", Order = 2, IsUnique = true)]
        public Int64 ExecutableVersion { get; set; } 

        /// <summary>
        /// The unique index on ExecutableVersion covers only that column, so a number may occur
        /// once in the whole table, not once per executable.
        /// </summary>
        [ForeignKey("ComExecutable")]
        public Int64 ComExecutableId { get; set; } 
        public ComExecutable ComExecutable { get; set; } 

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        public virtual ICollection<ComSolutionVersionComponent> ComSolutionVersionComponents { get; set; }
        }
    }
