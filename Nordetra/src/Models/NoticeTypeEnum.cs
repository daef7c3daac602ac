/*
 * Notice types numbered 1 to 4: Note, Notification, Reminder, then Task.
 */
namespace Nordetra.Models
{
    public enum NoticeTypeEnum
    {
        Note = 1,
        Notification,
        Reminder,
        Task,
    }
}
