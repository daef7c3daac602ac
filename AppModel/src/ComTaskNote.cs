/*
 * A task note optionally tied to one ComDocument, holding a list of memo rows and a list of linked
 * documents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComTaskNote {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }

        /// <summary>
        /// Nullable, so a note can exist without a main document; further documents attach through
        /// ComTaskNoteDocuments.
        /// </summary>
        [ForeignKey("ComDocument")]           
        public Int64? ComDocumentId { get; set;}
        public ComDocument ComDocument { get; set;}

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        public virtual ICollection<ComTaskNoteMemo> ComTaskNoteMemos { get; set; }

        public virtual ICollection<ComTaskNoteDocument> ComTaskNoteDocuments { get; set; }
        }
    }
