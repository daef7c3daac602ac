/*
 * Holds one attribute value of a document in a plain class, with a separate value field for each
 * data type.
 */
using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// An attribute value of a document being uploaded (one per Gid).
    /// </summary>
    public class PseudoComDocumentAttribute
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long ComFolderId { get; set; }
        public long? ComDocumentClassId { get; set; }
        public long ComAttributeId { get; set; }
        public string ComAttributeName { get; set; }
        public string Gid { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Read as AtomicDataTypesEnum, 0 is String, 1 DateTime, 2 Boolean and 3 Integer, matching
        /// StringValue, DateTimeValue, BooleanValue and IntegerValue below. The nullable value
        /// fields let an unset value be told apart from false or 0.
        /// </summary>
        public long ComAtomicDataTypeId { get; set; }
        public bool IsMultiValued { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsValueAutoManaged { get; set; }
        public long ComDocumentId { get; set; }
        public byte[] AutoTimeStamp { get; set; }
        /// <summary>
        /// This has no initializer, so it is null until assigned.
        /// </summary>
        public List<string> ListOfValues { get; set; }
        public string StringValue { get; set; }
        public DateTimeOffset? DateTimeValue { get; set; }
        public long? IntegerValue { get; set; }
        public bool? BooleanValue { get; set; }
    }
}
