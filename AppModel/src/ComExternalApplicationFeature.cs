/*
 * A named setting of an external application, with a location expression and a string value; the
 * code and name pair must be unique.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComExternalApplicationFeature
        {
        /// <summary>
        /// Not an identity column, so callers must assign Id before inserting.
        /// </summary>
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Int64 Id { get; set;}

        [Required]  // many-to-one
        [ForeignKey("ComExternalApplication")]
        [Index("ISU_ComExternalApplicationFeature_00001", Order = 1, IsUnique = true)]
        [StringLength(20)]
        public String ComExternalApplicationCd { get; set; }
        public ComExternalApplication ComExternalApplication {get; set;}

        /// <summary>
        /// Second column of the unique index: one application cannot have two features with the
        /// same name.
        /// </summary>
        [Index("ISU_ComExternalApplicationFeature_00001", Order = 2, IsUnique = true)]
        [StringLength(255)]
        public String Name { get; set; }

        public String LocationExpression {get;set;}
        public String StringValue { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        }
    }
