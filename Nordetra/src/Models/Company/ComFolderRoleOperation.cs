/*
 * Join entity that ties one folder role to one folder operation and one folder permission. Each
 * link is held twice in the backing store, once as an Int64 key and once as the related entity, so
 * code can read the id without loading the entity.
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
	public class ComFolderRoleOperation : BaseEntity
    {

        /// <summary>
        /// Int64 cannot hold null, so [Required] on Id passes even for an unsaved 0.
        /// </summary>
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// The three keys are Int64, not Int64?, so none of the links can be left null; an unset
        /// key simply reads 0.
        /// </summary>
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


        public Int64 ComFolderOperationId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComFolderOperation ComFolderOperation
        {
            get { return GetValue<ComFolderOperation>(); }
            set { SetValue(value); }
        }


        public Int64 ComFolderPermissionId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComFolderPermission ComFolderPermission
        {
            get { return GetValue<ComFolderPermission>(); }
            set { SetValue(value); }
        }




        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }
    }
}
