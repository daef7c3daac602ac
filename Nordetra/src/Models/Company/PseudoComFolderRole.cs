using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// A folder role as offered for a user or group: IsAdded when it is assigned.
    /// </summary>
    public class PseudoComFolderRole
    {
        public long ComFolderRoleId { get; set; }
        public long ComFolderId { get; set; }
        public string ComUserSid { get; set; }
        public long? ComGroupId { get; set; }
        public string Name { get; set; }
        public bool IsAdded { get; set; }
        public string UserName { get; set; }
        public string GroupName { get; set; }
        public string FolderNamePath { get; set; }
    }
}
