/*
 * Attribute definition that value and link rows point back to through ComAttributeId. It has a
 * unique name, two flags, an optional object-kind number, an optional external application code
 * and a required data type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComAttribute {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public  Int64 Id { get; set;}

        // ----- 

        [Index("ISU_ComAttribute_00001", Order = 1, IsUnique = true)]
        [StringLength (50)]
        public String  Name { get; set; }
        public  Boolean   IsBuiltIn { get; set; }
        public  Boolean   IsAvailableForManualAddition { get; set; }
        public  Int32?  ApplicableObjectKind { get; set; }

        /// <summary>
        /// Optional code of at most 20 characters, the same length ComExternalApplicationFeature
        /// gives its ComExternalApplicationCd.
        /// </summary>
        [StringLength(20)]
        public String  ComExternalApplicationCd { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }

        /// <summary>
        /// Non-nullable, so every attribute must reference an existing ComAtomicDataType row.
        /// </summary>
        [ForeignKey("ComAtomicDataType")]
        public Int64  ComAtomicDataTypeId { get; set; }
        public  ComAtomicDataType  ComAtomicDataType { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        /// <summary>
        /// Inverse sides of the link and value rows whose ComAttributeId is this Id; virtual, so EF
        /// can lazy-load them through a proxy.
        /// </summary>
        public virtual ICollection<ComDocumentClassAttribute> ComDocumentClassAttributes { get; set; }
        public virtual ICollection<ComDocumentAttribute> ComDocumentAttributes { get; set; }
        public virtual ICollection<ComFolderCategoryAttribute> ComFolderCategoryAttributes { get; set; }
        public virtual ICollection<ComFolderAttribute> ComFolderAttributes { get; set; }
        }
    }
