/*
 * Folder operations where Undefined = 0 is the default value and ContentDeletion implicitly takes
 * 4.
 */
namespace Nordetra.Models
{
    public enum FolderOperationsEnum
    {
        Undefined = 0,

        ContentView = 1,

        ContentCreationAndModification,

        ContentCut,

        ContentDeletion,
    }
}
