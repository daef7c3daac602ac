namespace Nordetra.Models
{
    /// <summary>
    /// The negative folder ids the document list shows without a real folder.
    /// </summary>
    public enum SpecialFolderIdEnums
    {
        OtherFiles = -3,
        LockedDocuments = -4
    }
}
