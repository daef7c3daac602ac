/*
 * Entity for a numbered solution version that owns a set of ComSolutionVersionComponent rows, each
 * of which links it to one ComExecutableVersion. Both the values and the set are kept in
 * BaseEntity through GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComSolutionVersion : BaseEntity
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
        /// Stored as a long, with no range or uniqueness check here.
        /// </summary>
        public long SolutionVersion
        {
            get { return GetValue<long>(); }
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
            // No setter, so the set is always fetched from BaseEntity and filled or emptied in
            // place.
            get { return GetValue<NavigationSet<ComSolutionVersionComponent>>(); }
        }

        #endregion

        
    }
}
