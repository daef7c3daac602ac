namespace Nordetra.Models
{
    /// <summary>
    /// Company system setting ids, as the server numbers them.
    /// </summary>
    public enum ComSystemSettingsEnum
    {
        DatabaseIdentifier = 1,
        DateFormat,
        TimeFormat,
        MasterIdentifier,
        LicenseKey,
        OptimizeFolderDocument
    }
}
