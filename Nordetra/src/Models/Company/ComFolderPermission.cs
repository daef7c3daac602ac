/*
 * Lookup entity naming one folder permission; ComFolderRoleOperation rows reference it alongside a
 * role and an operation.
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
	public class ComFolderPermission : BaseEntity
    {

        /// <summary>
        /// As a non-nullable Int64, Id always has a value, so [Required] is met even when it is 0.
        /// </summary>
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }



        /// <summary>
        /// Read-only set of the role-operation rows that carry this permission, populated by Breeze
        /// rather than assigned.
        /// </summary>
        public NavigationSet<ComFolderRoleOperation> ComFolderRoleOperations
        {
            get { return GetValue<NavigationSet<ComFolderRoleOperation>>(); }
        }


    }
}
