/*
 * Entity joining one ComSolutionVersion to one ComExecutableVersion, so a solution version with
 * three components names three executable versions. Each side is held as a non-nullable long id
 * and a reference. The row also exposes a ComSolutionVersionComponents collection of its own type.
 * All values live in BaseEntity behind GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComSolutionVersionComponent : BaseEntity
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
        /// Non-nullable, like ComExecutableVersionId, so each component must name both sides.
        /// Because the key is the separate Id, nothing here stops the same pair from appearing
        /// twice.
        /// </summary>
        public long ComSolutionVersionId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComSolutionVersion ComSolutionVersion
        {
            get { return GetValue<ComSolutionVersion>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public long ComExecutableVersionId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComExecutableVersion ComExecutableVersion
        {
            get { return GetValue<ComExecutableVersion>(); }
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
