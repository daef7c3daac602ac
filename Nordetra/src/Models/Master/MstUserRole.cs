/*
 * Breeze entity for a many-to-many join row linking one MstUser to one MstRole. MstUserSid and
 * MstRoleSid hold the two string keys, while MstUser and MstRole hold the same links as entities.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// Links a user to a role.
    /// </summary>
    public class MstUserRole : BaseEntity
    {
        /// <summary>
        /// This Int64 is the row's own key, so the key alone does not keep a user and role pair
        /// unique.
        /// </summary>
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String MstUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public MstUser MstUser
        {
            get { return GetValue<MstUser>(); }
            set { SetValue(value); }
        }

        public String MstRoleSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public MstRole MstRole
        {
            get { return GetValue<MstRole>(); }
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
