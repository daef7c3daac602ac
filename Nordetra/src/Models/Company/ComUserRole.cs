/*
 * Assigns one role to one user, both keyed by SID strings and paired with their related entities,
 * with every value stored through GetValue/SetValue.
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
	public class ComUserRole : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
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
        /// Roles are keyed by SID string like users, so both keys of this row are reference types
        /// and can be null, unlike the Int64 keys of the folder role rows.
        /// </summary>
        public String ComRoleSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public ComRole ComRole
        {
            get { return GetValue<ComRole>(); }
            set { SetValue(value); }
        }


        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// An Int32 rather than a bool, stored as given with no range check in this class.
        /// </summary>
        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }


    }
}
