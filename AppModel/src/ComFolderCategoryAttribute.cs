/*
 * Attaches a ComAttribute to a ComFolderCategory, with flags for built-in, mandatory,
 * multi-valued, auto-managed and enabled, plus a string expression.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComFolderCategoryAttribute
        {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }

        /// <summary>
        /// Unique index over category and attribute: each attribute can be linked to a category
        /// once, and a second insert of the same pair fails in the database.
        /// </summary>
        [ForeignKey("ComFolderCategory")]
        [Index("IDX_ComFolderCategory_00001", Order=1, IsUnique = true)]
        public Int64 ComFolderCategoryId { get; set; }
        public ComFolderCategory ComFolderCategory { get; set; }

        [ForeignKey("ComAttribute")]
        [Index("IDX_ComFolderCategory_00001", Order=2, IsUnique = true)]
        public Int64 ComAttributeId { get; set; }
        public ComAttribute ComAttribute { get; set; }
        public Boolean IsBuiltIn { get; set; }
        public Boolean IsMandatory { get; set; }
        public Boolean IsMultiValued { get; set; }
        public Boolean IsValueAutoManaged { get; set; }
        /// <summary>
        /// Free-form string; nothing here checks or parses it.
        /// </summary>
        public String Expression { get; set; }
        public Boolean IsEnabled { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
