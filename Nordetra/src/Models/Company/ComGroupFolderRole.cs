/*
 * Grants one group one folder role on one folder, with each link held both as an Int64 key and as
 * the related entity. Permissions is a plain auto-property, unlike the other values. It is neither
 * stored in nor read from the Breeze backing store.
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
	public class ComGroupFolderRole : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// The group, folder and role keys are non-nullable Int64, so every grant names all three,
        /// and an unset key reads 0.
        /// </summary>
        public Int64 ComGroupId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComGroup ComGroup
        {
            get { return GetValue<ComGroup>(); }
            set { SetValue(value); }
        }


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
        /// Bypasses GetValue/SetValue: the value lives only in this instance's field, and setting
        /// it does not go through Breeze change tracking.
        /// </summary>
        public Int32 Permissions { get; set; }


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
