/*
 * A plain class rather than a Breeze entity, so setting a property tracks no change and raises no
 * notification.
 */
using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// A document being uploaded: what the upload dialog edits before it posts the file.
    /// </summary>
    public class PseudoComDocument
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// This is nullable, so a document can have no date.
        /// </summary>
        public DateTime? DocumentDate { get; set; }
        public bool DateExistsInPattern { get; set; }
        public long ComFolderId { get; set; }
        public long DocumentSize { get; set; }
        public string NamePath { get; set; }
        public long ComDocumentClassId { get; set; }
        public bool IsAvailableForManualSelection { get; set; }
        public string Description { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// This has no initializer and stays null until assigned. As an ObservableCollection, it
        /// raises a change event whenever attributes are added or removed.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PseudoComDocumentAttribute> PseudoComDocumentAttributes { get; set; }
    }
}
