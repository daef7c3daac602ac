namespace Nordetra.Models
{
    /// <summary>
    /// Per-user company setting ids, as the server numbers them.
    /// </summary>
    public enum ComUserSettingsEnum
    {
        NotificationForTaskReminder = 1
    }
}
