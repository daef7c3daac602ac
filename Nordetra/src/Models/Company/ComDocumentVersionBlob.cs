/*
 * Entity that stores two byte arrays for a document version, its content and its preview, together
 * with a timestamp and an int ToBeDeleted value. Every value passes through BaseEntity's GetValue
 * and SetValue, and the class holds no reference to a document.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComDocumentVersionBlob : BaseEntity
    {


        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// Either array can be null or empty, since neither setter checks the value before handing
        /// it to SetValue.
        /// </summary>
        public Byte[] DocumentContent
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Byte[] DocumentPreview
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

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
