/*
 * Join row linking a ComTaskNote to a ComDocument.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComTaskNoteDocument {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }

        /// <summary>
        /// Both keys are non-nullable, so every link names a note and a document.
        /// </summary>
        [ForeignKey("ComTaskNote")]           
        public Int64 ComTaskNoteId { get; set;}
        public ComTaskNote ComTaskNote { get; set;}

        [ForeignKey("ComDocument")]           
        public Int64 ComDocumentId { get; set;}
        /// <summary>
        /// Non-virtual navigation: EF will not lazy-load it, so use Include when it is needed.
        /// </summary>
        public ComDocument ComDocument { get; set;}

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }


        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        }
    }
