namespace Nordetra.Models
{
    /// <summary>
    /// Folder operation ids in the allowed-operations list: editing and adding items are content creation and modification.
    /// </summary>
    public enum ComPermissionEnum
    {
        View = 1,
        Edit = 2,
        AddItems = 2
    }
}
