/*
 * Folder roles numbered 1 to 4, from Viewer through Creator and Organizer to FullAccess.
 */
namespace Nordetra.Models
{
    public enum FolderRolesEnum
    {
        Viewer = 1,
        Creator,
        Organizer,
        FullAccess
    }
}
