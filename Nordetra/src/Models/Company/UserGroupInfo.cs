using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// A user or a group in one list (Type "User" or "Group"); Id is the user's Sid or the group's id.
    /// </summary>
    public class UserGroupInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Type { get; set; }
        public int TypeValue { get; set; }
        public long? ComFolderRoleId { get; set; }
    }
}
