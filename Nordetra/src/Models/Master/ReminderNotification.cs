using System;
using System.Collections.Generic;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// A reminder of the signed-in user that is due, as RepositoryServer.GetMyNotifications lists it from a company's ComReminders.
    /// </summary>
    public class ReminderNotification
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public int ObjectKind { get; set; }
        public long ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string MemoText { get; set; }
        public DateTimeOffset? TriggerDateTime { get; set; }

        public override string ToString()
        {
            return TriggerDateTime + "  " + ObjectName + ": " + MemoText;
        }
    }
}
