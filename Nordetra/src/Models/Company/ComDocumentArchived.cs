/*
 * Entity that ties one ComDocument to its own Id and a byte-array timestamp, with every property
 * value kept by BaseEntity and reached through GetValue and SetValue rather than through fields of
 * this class.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComDocumentArchived : BaseEntity
    {

        public ComDocumentArchived() { }


        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        /// <summary>
        /// No ComDocumentId scalar sits beside this reference, so the document link exists only
        /// through the navigation property.
        /// </summary>
        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        #endregion
    }
}
