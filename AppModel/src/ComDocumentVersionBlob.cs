/*
 * Holds the raw bytes of one ComDocumentVersion together with a PDF preview made from them, in a
 * row that shares the version's primary key.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComDocumentVersionBlob {
        /// <summary>
        /// Not generated: Id is also the foreign key, so it must equal the owning
        /// ComDocumentVersion's Id before insert.
        /// </summary>
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        [ForeignKey("ComDocumentVersion")]
        public  Int64 Id { get; set;}
                    
        public ComDocumentVersion ComDocumentVersion { get; set; }


        // -----

        public Byte[] DocumentContent { get; set; }
        
        // This is a PDF created from DocumentContent

        public Byte[] DocumentPreview { get; set; }

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
