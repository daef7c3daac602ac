/*
 * Folder category with a unique name, optional external application and icon, and three flags; it
 * owns per-category attribute links and is referenced by folders and template folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComFolderCategory {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public  Int64 Id { get; set; }

        // ----- 

        [Index("ISU_ComFolderCategory_00001", Order = 1, IsUnique = true)]
        [StringLength(50)]
        public String Name { get; set; }

        [ForeignKey("ComExternalApplication")]
        public String ComExternalApplicationCd { get; set; }
        public ComExternalApplication ComExternalApplication { get; set; }

        /// <summary>
        /// Nullable, so a category may have no icon.
        /// </summary>
        [ForeignKey("ComIcon")]
        public Int64? ComIconId { get; set; }
        public ComIcon ComIcon { get; set; }

        public Boolean IsBuiltIn { get; set; }
        public Boolean IsAvailableForManualSelection { get; set; }
        public Boolean IsActive { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        /// <summary>
        /// Not mapped, so EF never saves it and does not fill it on load; any value comes from
        /// calling code.
        /// </summary>
        [NotMapped]
        public Boolean IsUsed { get; set; }

        public virtual ICollection<ComFolderCategoryAttribute> ComFolderCategoryAttributes { get; set; }

        /// <summary>
        /// Inverse of the folders that reference this category.
        /// </summary>
        public virtual ICollection<ComFolder> ComFolders { get; set; }

        public virtual ICollection<ComTemplateFolder> ComTemplateFolders { get; set; }
        }
    }
