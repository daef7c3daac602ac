/*
 * Entity that joins a ComExternalApplicationWindowsFolder to a ComFolder and tags the pair with
 * two strings, DatabaseQualifier and SubQualifier. Each link is held twice, once as a non-nullable
 * long id and once as a reference. Every value passes through BaseEntity's GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComExternalApplicationRootFolder : BaseEntity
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
        /// Non-nullable, so a row always carries some Windows folder id; the setter does no check,
        /// so even 0 is accepted.
        /// </summary>
        public long ComExternalApplicationWindowsFolderId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComExternalApplicationWindowsFolder ComExternalApplicationWindowsFolder
        {
            get { return GetValue<ComExternalApplicationWindowsFolder>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// Both qualifier strings can be null or empty, since nothing here validates or trims them.
        /// </summary>
        public String DatabaseQualifier
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String SubQualifier
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Pairs with the ComFolder reference below the same way
        /// ComExternalApplicationWindowsFolderId pairs with its reference above, and the two are
        /// set independently.
        /// </summary>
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
