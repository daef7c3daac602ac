namespace Nordetra.Models
{
    /// <summary>
    /// Folder operation ids in the allowed-operations list the server returns (FolderOperationsEnum).
    /// </summary>
    public enum OperationTypesEnum
    {
        View = 1,
        Add = 2,
        Cut = 3,
        Delete = 4
    }
}
