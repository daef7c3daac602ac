/*
 * Places one user on the task tied to one document, with ownership, supervisor and
 * self-made-supervisor flags, an Int32 status and a reminder lead time in days. The document is
 * keyed by Int64 and the user by SID string, each paired with its related entity, and all values
 * go through GetValue/SetValue.
 */
using System;
using System.Windows;
using Breeze.Sharp;
using Newtonsoft.Json;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
	public class ComTaskParticipant : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Non-nullable Int64, so every participant row names a document; unset it reads 0.
        /// </summary>
        public Int64 ComDocumentId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }


        public String ComUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }


        public ComUser ComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// The three bool flags are independent stored values, so this class lets any combination
        /// of them be true at once.
        /// </summary>
        public Boolean IsOwner
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Boolean IsSupervisor
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A raw Int32 with no values defined in this class.
        /// </summary>
        public Int32 Status
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public Boolean IsSelfMadeSupervisor
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }


        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// A plain Int32 count of days with no range check here, so negative or zero values are
        /// stored as given.
        /// </summary>
        public Int32 RemindeMeBeforeDays
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

    }
}
