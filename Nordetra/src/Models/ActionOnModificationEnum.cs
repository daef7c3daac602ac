namespace Nordetra.Models
{
    /// <summary>
    /// What happens when a document of a class is changed; the values are the server's (GenerateNewVersionNumber, OverwriteExistingDocument, Task). New and HaveChanges name the version-generating class the client creates and offers for tasks.
    /// </summary>
    public enum ActionOnModificationEnum
    {
        GenerateNewVersionNumber = 1,
        OverwriteExistingDocument = 2,
        Task = 3,
        New = GenerateNewVersionNumber,
        HaveChanges = GenerateNewVersionNumber
    }
}
