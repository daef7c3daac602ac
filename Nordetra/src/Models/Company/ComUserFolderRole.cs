/*
 * Gives one user one folder role on one folder, mirroring ComGroupFolderRole but keyed by user
 * SID. Permissions, AllowUserModification and AllowModification are plain auto-properties outside
 * the Breeze backing store, and the last two also carry [NotMapped].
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
	public class ComUserFolderRole : BaseEntity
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
        /// Folder and role keys are non-nullable Int64, so each row names both; the user key is a
        /// SID string.
        /// </summary>
        public Int64 ComFolderId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComFolder ComFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }


        public Int64 ComFolderRoleId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComFolderRole ComFolderRole
        {
            get { return GetValue<ComFolderRole>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Bypasses GetValue/SetValue, so setting it does not go through Breeze change tracking,
        /// and the value lives only on this instance.
        /// </summary>
        public Int32 Permissions { get; set; }

        /// <summary>
        /// [NotMapped] excludes the property from data-annotation-based mapping, and as an
        /// auto-property it also stays out of the Breeze store.
        /// </summary>
        [NotMapped]
        public Boolean AllowUserModification { get; set; }

        [NotMapped]
        public Boolean AllowModification { get; set; }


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
