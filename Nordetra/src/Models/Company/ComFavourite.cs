/*
 * Entity linking a user, held as a string SID and a ComUser reference, to a ComFolder, held as a
 * long id and a reference. Values are kept in BaseEntity through GetValue and SetValue, and the
 * class adds no logic of its own.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComFavourite : BaseEntity
    {

        public ComFavourite() { }

        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// The user key is a string, unlike the long folder id, and null is accepted because the
        /// setter does no check.
        /// </summary>
        public string ComUserSid
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComUser ComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// Non-nullable long, so each favourite points at exactly one folder id; a user with two
        /// favourite folders needs two rows.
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
