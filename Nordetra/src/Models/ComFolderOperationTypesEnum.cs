namespace Nordetra.Models
{
    /// <summary>
    /// Folder operation ids in the allowed-operations list: creating a task is content creation.
    /// </summary>
    public enum ComFolderOperationTypesEnum
    {
        CreateTask = 2
    }
}
