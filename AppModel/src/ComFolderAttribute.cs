/*
 * Stores one ComAttribute value on a ComFolder in four nullable typed columns: string up to 255
 * characters, date-time, integer and Boolean.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComFolderAttribute {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        // ----- 

        [ForeignKey("ComFolder")]
        [Index("ISU_ComFolderAttribute_00007", Order = 1, IsUnique = false)]
        public Int64 ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        /// <summary>
        /// ComFolderId and ComAttributeId form a non-unique index, so a folder may hold an
        /// attribute more than once, and queries filtering on the folder alone or with the
        /// attribute can use it.
        /// </summary>
        [ForeignKey("ComAttribute")]
        [Index("ISU_ComFolderAttribute_00007", Order = 2, IsUnique = false)]
        public Int64 ComAttributeId { get; set; }
        public ComAttribute ComAttribute { get; set; }

        [StringLength(255)]
        public String     StringValue { get; set; }
        public DateTimeOffset? DateTimeValue { get; set; }
        public Int64?      IntegerValue { get; set; }
        public Boolean?    BooleanValue { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
