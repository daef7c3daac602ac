/*
 * Entity for one audit record of a ComTask: who acted, when, which ComActivityType applied and a
 * free-text description. The actor, the activity type and the task are each held as a key plus a
 * reference. Every value lives in BaseEntity behind GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComTaskHistoryEntry : BaseEntity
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
        /// String key for the acting user, paired with the Actor reference; here the user
        /// navigation property is named Actor rather than ComUser as it is in other entities.
        /// </summary>
        public string ActorSid
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComUser Actor
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }
        #endregion

        #region Scalar Properties

        /// <summary>
        /// Non-nullable, so every entry carries a time, but nothing in this class fills it with the
        /// current time on creation.
        /// </summary>
        public DateTimeOffset AuditDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public long ComActivityTypeId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComActivityType ComActivityType
        {
            get { return GetValue<ComActivityType>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        /// <summary>
        /// Non-nullable, so each entry belongs to exactly one task; the other side of this link is
        /// ComTask.ComTaskHistoryEntries.
        /// </summary>
        public long ComTaskId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComTask ComTask
        {
            get { return GetValue<ComTask>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties
        public string Description
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        #endregion    
    }
}
