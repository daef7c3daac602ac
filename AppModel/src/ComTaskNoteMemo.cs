/*
 * One timed text entry in a ComTaskNote, recording which ComUser created it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComTaskNoteMemo
        {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        /// <summary>
        /// Non-nullable, so each memo belongs to exactly one note.
        /// </summary>
        [ForeignKey("ComTaskNote")]           
        public Int64 ComTaskNoteId { get; set; }
        public ComTaskNote ComTaskNote { get; set;}

        public String MemoText { get; set;}

        [Required]
        public DateTimeOffset CreatedDateTime { get; set; }

        /// <summary>
        /// Required key of up to 128 characters for the creating user; EF validation rejects null
        /// or empty values on save.
        /// </summary>
        [Required]  // many-to-one
        [ForeignKey("CreatedByComUser")]           
        [StringLength(128)] 
        public string CreatedByComUserSid { get; set; }
        public ComUser CreatedByComUser { get; set; }

        // ----- common auxiliary properties

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
