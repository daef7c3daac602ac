/*
 * Records one ComUser's role on a ComDocument: owner and supervisor flags, an integer status and a
 * self-made supervisor flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company
    {
    public partial class ComTaskParticipant
        {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }

        /// <summary>
        /// Unique index over document and user, so a user appears once per document and a second
        /// insert of the pair fails.
        /// </summary>
        [ForeignKey("ComDocument")]
        [Index("IMU_ComTaskParticipant_00001", Order=1, IsUnique = true)] 
        public Int64 ComDocumentId { get; set; }
        public ComDocument ComDocument { get; set; }

        [StringLength(128)]
        [ForeignKey("ComUser")]
        [Index("IMU_ComTaskParticipant_00001", Order=2, IsUnique = true)] 
        public string ComUserSid { get; set; }
        public ComUser ComUser { get; set; }

        /// <summary>
        /// Independent flags; nothing here stops owner and supervisor both being true.
        /// </summary>
        public bool IsOwner { get; set; }
        public bool IsSupervisor { get; set; }
        public Int32 Status { get; set; }
        public bool IsSelfMadeSupervisor { get; set; }


        // ----- common auxiliary properties

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        /// <summary>
        /// Not mapped: neither saved nor loaded, so it holds a value only while code keeps this
        /// object.
        /// </summary>
        [NotMapped]
        public Int32 RemindeMeBeforeDays { get; set; }
        }
    }
