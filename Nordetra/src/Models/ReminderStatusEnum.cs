/*
 * Reminder states numbered 1 to 3: Open, Dismissed, then Aborted.
 */
namespace Nordetra.Models
{
    public enum ReminderStatusEnum
    {
        Open = 1,
        Dismissed,
        Aborted,
    }
}
