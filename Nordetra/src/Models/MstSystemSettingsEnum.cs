/*
 * System settings numbered 1 to 7, each written out, so a value of 0 names no setting.
 */
namespace Nordetra.Models
{
    public enum MstSystemSettingsEnum
    {
        DatabaseIdentifier = 1,
        LastArchivedDateTime = 2,
        LicenseKey = 3,
        ShowPasswordPolicy = 4,
        PasswordLifeInDays = 5,
        PasswordLength = 6,
        ShowAuditLogToUsers = 7
    }
}
