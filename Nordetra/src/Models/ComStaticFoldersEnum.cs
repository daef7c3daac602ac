namespace Nordetra.Models
{
    /// <summary>
    /// The negative ids of the static folders, as the server numbers them.
    /// </summary>
    public enum ComStaticFoldersEnum
    {
        Bookmarks = -1,
        Favourites = -2,
        RecentDocuments = -3,
        LockedDocuments = -4,
        OpenDocuments = -5
    }
}
