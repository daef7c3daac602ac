/*
 * Only one member, Allowed = 1, so a default value of 0 is not a named member.
 */
namespace Nordetra.Models
{
    public enum FolderPermissionsEnum
    {
        Allowed = 1
    }
}
