/*
 * A named executable whose numbered versions are ComExecutableVersion rows that point back through
 * ComExecutableId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComExecutable {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set;}

        // ----- 

        public String  Name { get; set; }

        // ----- 

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }

        [NotMapped]
        public Int32 ToBeDeleted { get; set; }

        /// <summary>
        /// Virtual, so EF can lazy-load the versions through a proxy; without proxies, load them
        /// with Include.
        /// </summary>
        public virtual ICollection<ComExecutableVersion> ComExecutableVersions { get; set; }
        }
    }
