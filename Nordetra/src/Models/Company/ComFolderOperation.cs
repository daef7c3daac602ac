/*
 * Lookup entity naming one folder operation; ComFolderRoleOperation rows reference it to tie
 * operations to folder roles.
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
	public class ComFolderOperation : BaseEntity
    {

        /// <summary>
        /// Int64 can never be null, so [Required] is satisfied even by an unset Id of 0.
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
        /// Read-only set of every role-operation row that points at this operation; Breeze fills it
        /// from those rows.
        /// </summary>
        public NavigationSet<ComFolderRoleOperation> ComFolderRoleOperations
        {
            get { return GetValue<NavigationSet<ComFolderRoleOperation>>(); }
        }


    }
}
