/*
 * Folder kinds numbered from 1; each later member takes the next number, so TemplateFolder is 9.
 */
namespace Nordetra.Models
{
    public enum FolderKindsEnum
    {
        Nordetra = 1,
        Site,
        Cabinet,
        Folder,
        VirtualRoot,
        ExternalDataFolder,
        Entity,
        EntityGroupHead,
        TemplateFolder
    }
}
