namespace Nordetra.Models
{
    /// <summary>
    /// Master system setting ids beyond MstSystemSettingsEnum.
    /// </summary>
    public enum SettingVariablesEnum
    {
        IsSuperAdminAccessToAuditTrail = 8
    }
}
