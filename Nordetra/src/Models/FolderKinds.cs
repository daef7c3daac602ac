namespace Nordetra.Models
{
    /// <summary>
    /// Folder kinds whose nodes may be ticked in the folder tree.
    /// </summary>
    public enum FolderKinds
    {
        Task = 16,
        ProcessType = 17,
        AccessControlList = 18
    }
}
