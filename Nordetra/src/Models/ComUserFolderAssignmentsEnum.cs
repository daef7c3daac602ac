namespace Nordetra.Models
{
    /// <summary>
    /// Folder operation ids in the allowed-operations list: reading is content view.
    /// </summary>
    public enum ComUserFolderAssignmentsEnum
    {
        Read = 1
    }
}
