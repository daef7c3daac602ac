/*
 * Entity for one numbered version of a ComExecutable, linked both by the scalar ComExecutableId
 * and by the ComExecutable reference. ComSolutionVersionComponent rows refer to it, and it lists
 * them through its own collection. All values live in BaseEntity behind GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComExecutableVersion : BaseEntity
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
        /// A plain long with no check here, so any number, including zero or a repeat within the
        /// same executable, is accepted.
        /// </summary>
        public long ExecutableVersion
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// Non-nullable, so every version carries an executable id, e.g. 3 for a version under the
        /// executable whose Id is 3; the setter does not copy it into the reference below.
        /// </summary>
        public long ComExecutableId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComExecutable ComExecutable
        {
            get { return GetValue<ComExecutable>(); }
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

        #region Collection Properties

        /// <summary>
        /// ComSolutionVersionComponents
        /// </summary>
        public NavigationSet<ComSolutionVersionComponent> ComSolutionVersionComponents
        {
            get { return GetValue<NavigationSet<ComSolutionVersionComponent>>(); }
        }

        #endregion

        
    }
}
