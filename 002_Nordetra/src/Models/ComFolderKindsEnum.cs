namespace Nordetra.Models
{
    /// <summary>
    /// Kinds of business folders (ComFolder.FolderKind beyond the structural FolderKindsEnum).
    /// </summary>
    public enum ComFolderKindsEnum
    {
        Normal = 4,
        Document = 10,
        Inbox = 11,
        Order = 12,
        PlanningLink = 13,
        ProjectLink = 14,
        TimeStamp = 15
    }
}
