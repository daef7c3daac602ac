/*
 * User settings numbered 1 to 3, so a value of 0 names no setting.
 */
namespace Nordetra.Models
{
    public enum UserSettingsEnum
    {
        WorkingFolder = 1,
        MostRecentlyUsedCompany = 2,
        QuickFindHotKey = 3,
    }
}
