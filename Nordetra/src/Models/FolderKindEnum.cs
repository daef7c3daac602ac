namespace Nordetra.Models
{
    /// <summary>
    /// Folder kinds under which no note, reminder or item may be placed.
    /// </summary>
    public enum FolderKindEnum
    {
        Root = -6,
        Settings = -7,
        TableFavorite = -8
    }
}
