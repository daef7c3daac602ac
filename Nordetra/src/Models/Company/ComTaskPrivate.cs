/*
 * Entity holding an Id, a byte-array timestamp and a reference to one ComTask, which points back
 * through its ComTaskPrivate property; every value goes through BaseEntity's GetValue and
 * SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComTaskPrivate : BaseEntity
    {

        public ComTaskPrivate() { }


        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        /// <summary>
        /// There is no ComTaskId property, so the task can be reached only through this navigation
        /// reference.
        /// </summary>
        public ComTask ComTask
        {
            get { return GetValue<ComTask>(); }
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
