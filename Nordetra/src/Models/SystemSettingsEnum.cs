namespace Nordetra.Models
{
    /// <summary>
    /// Company system setting ids used for formats.
    /// </summary>
    public enum SystemSettingsEnum
    {
        DefaultDateFormat = 2,
        DefaultDoubleFormat = 3
    }
}
