/*
 * Links one user to one notification as a participant. The notification is held by Int64 key and
 * the user by SID string, each paired with its related entity, and every value goes through
 * GetValue/SetValue.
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
	public class ComNotificationParticipant : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Non-nullable Int64, so a participant cannot be detached from a notification by nulling
        /// the key; unset it reads 0.
        /// </summary>
        public Int64 ComNotificationId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComNotification ComNotification
        {
            get { return GetValue<ComNotification>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Users are keyed by SID string, so this key is a reference type and can be null, unlike
        /// the Int64 notification key.
        /// </summary>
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
    }
}
