/*
 * Breeze entity holding one attribute value on one document. It links a ComDocument and a
 * ComAttribute through paired key and navigation properties. It stores the value in one of four
 * nullable typed slots: string, date-time, integer or boolean. ListOfValues is a plain CLR
 * property kept outside the entity value store.
 */
using Breeze.Sharp;
using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    public class ComDocumentAttribute: BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Both foreign keys are non-nullable longs, so each value row names a document and an
        /// attribute.
        /// </summary>
        public long ComDocumentId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }
        public long ComAttributeId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComAttribute ComAttribute
        {
            get { return GetValue<ComAttribute>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Only one slot is meant to be filled, matching the attribute's data type. Nullable types
        /// let unused slots stay null instead of 0 or false.
        /// </summary>
        public string StringValue
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset together with the moment.
        /// </summary>
        public DateTimeOffset? DateTimeValue
        {
            get { return GetValue<DateTimeOffset?>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The slot is a 64-bit long, not an int, so integer values up to long.MaxValue fit.
        /// </summary>
        public long? IntegerValue
        {
            get { return GetValue<long?>(); }
            set { SetValue(value); }
        }
        public bool? BooleanValue
        {
            get { return GetValue<bool?>(); }
            set { SetValue(value); }
        }
        public byte[] AutoTimeStamp
        {
            get { return GetValue<byte[]>(); }
            set { SetValue(value); }
        }
        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Auto-property outside GetValue/SetValue, so Breeze neither tracks nor saves it. It is
        /// null until assigned.
        /// </summary>
        public List<String> ListOfValues { get; set; }

    } 
}
