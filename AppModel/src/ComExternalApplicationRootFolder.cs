using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComExternalApplicationRootFolder {
        // many-to-many connector between
        // external application's windows folders and SolAce's folders
        // In other words: SolAce folders that represent (mount) specific external application windows folders 
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public  Int64 Id { get; set;}

        // ----- 

        // windows folder on behalf of an external application

        public Int64 ComExternalApplicationWindowsFolderId { get; set; }
        public ComExternalApplicationWindowsFolder ComExternalApplicationWindowsFolder { get; set; }

        // The database path of the document's object is being deducted from these values

        // 1st: the 'database' in the file system
        public String DatabaseQualifier { get; set; }

        // 2nd: (optional) 'subfolder' part
        public String SubQualifier { get; set; }

        /// <summary>
        /// Non-nullable, so every mount maps to a folder.
        /// </summary>
        [ForeignKey("ComFolder")]
        public Int64 ComFolderId { get; set; }
        public ComFolder ComFolder { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
