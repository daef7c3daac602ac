/*
 * Entity for a named executable that owns a collection of ComExecutableVersion rows, with both the
 * scalar values and the collection held by BaseEntity and reached through GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComExecutable : BaseEntity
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
        /// Name can be null or empty; no check runs before SetValue.
        /// </summary>
        public String Name
        {
            get { return GetValue<String>(); }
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

        #region Collection Properties

        /// <summary>
        /// ComExecutableVersions
        /// </summary>
        public NavigationSet<ComExecutableVersion> ComExecutableVersions
        {
            // Get-only, so callers change the set's contents in place and can never replace the
            // collection object itself.
            get { return GetValue<NavigationSet<ComExecutableVersion>>(); }
        }

        #endregion

        
    }
}
