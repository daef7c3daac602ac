/*
 * Unlike in ObjectKindsEnum, Folder is 4 here, because Task and TaskDocuments take 2 and 3.
 */
namespace Nordetra.Models
{
    public enum ObjectKindsEnum2
    {
        File = 1,

        Task,

        TaskDocuments,

        Folder,
    }
}
