/*
 * Icon choices with None = 0 as the default and every number written out. Values 1 to 11 are
 * colours, and 12 to 28 are other named kinds.
 */
namespace Nordetra.Models
{    public enum IconsEnum
    {
        None = 0,
        Yellow = 1,
        Red = 2,
        Pink = 3,
        Green = 4,
        Gray = 5,
        Blue = 6,
        Black = 7,
        Aqua = 8,
        Orange = 9,
        Purple = 10,
        Brown = 11,
        Nordetra=12,
        Site =13,
        Cabinet = 14,
        ExternalDataSources =15,
        ExternalDataSource = 16,
        ViewTemplate = 17,
        Client = 18,
        Policy = 19,
        Claim = 20,
        EntityGroupHead = 21,
        /// <summary>
        /// This value is 22, apart from ExternalDataSource at 16, because members are numbered in
        /// the order they are listed.
        /// </summary>
        ExternalDataSourceInActive = 22,
        Bookmarks = 23,
        Favourites = 24,
        RecentDocuments = 25,
        LockedDocuments = 26,
        OpenDocuments = 27,
        Company = 28
    }
}
