/*
 * Links a ComUser, keyed by a string of up to 128 characters, to a ComFolder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComFavourite {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        // ----- 

        [ForeignKey("ComUser")]
        [StringLength(128)]
        public String ComUserSid { get; set; }
        public ComUser ComUser { get; set; }

        /// <summary>
        /// Non-nullable, so every row must name a folder, while ComUserSid has no Required mark and
        /// may be null.
        /// </summary>
        [ForeignKey("ComFolder")]           
        public Int64 ComFolderId { get; set;}
        public ComFolder ComFolder { get; set;}


        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }
        }
    }
