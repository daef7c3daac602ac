/*
 * Names a folder role and links it both to what the role may do and to who holds it.
 * ComFolderRoleOperations lists its operation/permission rows, while ComGroupFolderRoles and
 * ComUserFolderRoles list the groups and users that hold the role on particular folders.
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
	public class ComFolderRole : BaseEntity
    {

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
        /// The getter-only navigation sets are owned by Breeze; membership changes when related
        /// rows are attached or their role key is changed, not by assigning a new set.
        /// </summary>
        public NavigationSet<ComFolderRoleOperation> ComFolderRoleOperations
        {
            get { return GetValue<NavigationSet<ComFolderRoleOperation>>(); }
        }

        public NavigationSet<ComGroupFolderRole> ComGroupFolderRoles
        {
            get { return GetValue<NavigationSet<ComGroupFolderRole>>(); }
        }

        public NavigationSet<ComUserFolderRole> ComUserFolderRoles
        {
            get { return GetValue<NavigationSet<ComUserFolderRole>>(); }
        }

    }
}
