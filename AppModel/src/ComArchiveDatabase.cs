/*
 * Row for one named database with a creation time, an optional closing time and an integer state;
 * the name is required, at most 50 characters, and unique.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComArchiveDatabase {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public  Int64 Id { get; set;}

        // ----- 

        [Required]
        [StringLength(50)]
        [Index("ISU_ComArchiveDatabase_00001", Order = 1, IsUnique = true)]
        public  String  Database { get; set; }

        public  DateTimeOffset  CreationDateTime { get; set; }
        /// <summary>
        /// Nullable, so a database with no closing time recorded keeps null here.
        /// </summary>
        public  DateTimeOffset? ClosingDateTime { get; set; }
        public  Int32   RecordState { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
