/*
 * Entity that attaches one ComAttribute to one ComFolder and stores a value for that pairing in
 * four typed slots: a string, a date-time offset, a long and a bool. Both links are held as a
 * non-nullable id plus a reference. Every value goes through BaseEntity's GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComFolderAttribute : BaseEntity
    {

        public ComFolderAttribute() { }

        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public long ComFolderId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComFolder ComFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public long ComAttributeId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComAttribute ComAttribute
        {
            get { return GetValue<ComAttribute>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties
        /// <summary>
        /// The four value slots are independent, and nothing here ensures that just one of them is
        /// set, so a reader has to know which slot applies. Each slot can be null, meaning no value
        /// of that type was stored.
        /// </summary>
        public String StringValue
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Nullable<DateTimeOffset> DateTimeValue
        {
            get { return GetValue<Nullable<DateTimeOffset>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A long rather than an int, so whole numbers beyond the int range, such as 3000000000,
        /// fit without overflow.
        /// </summary>
        public Nullable<long> IntegerValue
        {
            get { return GetValue<Nullable<long>>(); }
            set { SetValue(value); }
        }

        public Nullable<bool> BooleanValue
        {
            get { return GetValue<Nullable<bool>>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        #endregion
    }
}
