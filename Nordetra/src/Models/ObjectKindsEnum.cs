/*
 * File = 1 and Folder = 2, so a default value of 0 names neither kind.
 */
namespace Nordetra.Models
{
    public enum ObjectKindsEnum
    {
        File = 1,
        Folder,
    }
}
