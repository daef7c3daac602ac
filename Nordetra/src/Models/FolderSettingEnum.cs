namespace Nordetra.Models
{
    /// <summary>
    /// The id of the favourites folder among the static folders.
    /// </summary>
    public enum FolderSettingEnum
    {
        MyFavorites = -2
    }
}
