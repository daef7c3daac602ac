/*
 * Key-only companion of a ComDocument: apart from the row version it stores nothing, so having a
 * row is the whole record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace AppModel.Company {
    public partial class ComDocumentDeleted {
        /// <summary>
        /// Id doubles as the foreign key to ComDocument and is never generated; set it to that
        /// document's Id.
        /// </summary>
        [Key, ForeignKey("ComDocument")]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public  Int64 Id { get; set;}


        // -----

        public ComDocument ComDocument {get; set;}

        [Timestamp]
        public byte [] AutoTimeStamp { get; set; }
        }
    }
