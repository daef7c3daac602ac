/*
 * Message row for an optional ComUser, optionally tied to a folder, a document or both. It has a
 * required creation time and an optional event window, and participant and reminder rows point
 * back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    // Notification is the information (in the form of a message) when something happened (WHAT, 5W1H)

    public partial class ComNotification {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        // ----- 

        [ForeignKey("ComUser")]
        [StringLength(128)]
        public String ComUserSid { get; set; }
        public ComUser ComUser { get; set; }
        
        public String MemoText {get; set;}

        /// <summary>
        /// Folder and document keys are both nullable, so a notification may refer to either, both
        /// or neither.
        /// </summary>
        [ForeignKey("ComFolder")]
        public Int64? ComFolderId { get; set;}
        public ComFolder ComFolder { get; set; }

        [ForeignKey("ComDocument")]
        public Int64? ComDocumentId { get; set;}
        public ComDocument ComDocument { get; set; }

        // ----- 

        [Required]
        public DateTimeOffset CreatedDateTime { get; set; }

        /// <summary>
        /// Nullable start and end of the event; nothing here requires the end to follow the start.
        /// </summary>
        public DateTimeOffset? EventStartDate { get; set; }

        public DateTimeOffset? EventEndDate { get; set; }


        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        /// <summary>
        /// Virtual collections of rows that reference this notification, lazy-loadable through EF
        /// proxies.
        /// </summary>
        public virtual ICollection<ComNotificationParticipant> ComNotificationParticipants { get; set; }
                
        public virtual ICollection<ComReminder> ComReminders { get; set; }
        }
    }
