/*
 * Saves a note, notification or reminder attached to a folder or a document, reading its fields
 * from a JSON request. Each Save method picks the request section through Section and confirms the
 * target through TargetExists. It then either creates a row (Id absent or 0) or loads the row with
 * that Id, copies the fields and saves through the repository's context. Notifications also
 * reconcile their participant rows against the requested sids in a second SaveChanges.
 */
namespace AppApi.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;
    using AppApi.Providers;
    using AppModel;
    using AppModel.Archive;
    using AppModel.Company;
    using AppUow;
    using AppUow.Company;
    using AppUow.Helpers;
    using MsgReader.Outlook;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Saves the note, notification or reminder that a request carries for a folder (folderId) or a document
    /// (letterId). The values come from the request's "noteInformation", "notificationInformation" or
    /// "reminderInformation" object (or the request itself): Id (absent or 0 for a new one), MemoText,
    /// EventStartDate, EventEndDate, RemindOn and, for a notification, Participants (user sids).
    /// Each returns the saved row, or null when the folder or document does not exist or the row to edit is not there.
    /// </summary>
    public class SharedMethods
    {
        public static ComNote SaveNote(long? folderId, long? letterId, JToken inputValues, CompanyRepository _repository, string userId, string currentLoggedInUser)
        {
            var values = Section(inputValues, "noteInformation");
            if (!TargetExists(folderId, letterId, _repository)) return null;
            var context = _repository.Context;
            // A missing or null Id reads as 0, so the request creates a new row instead of editing
            // one.
            long id = values.Value<long?>("Id") ?? 0;
            ComNote note;
            if (id == 0)
            {
                // Creation time and creator are set only on new rows; an edit changes only the
                // memo text.
                note = new ComNote { ComFolderId = folderId, ComDocumentId = letterId, CreatedDateTime = DateTimeOffset.UtcNow, CreatedByComUserSid = userId };
                context.ComNotes.Add(note);
            }
            else
            {
                note = context.ComNotes.FirstOrDefault(p => p.Id == id);
                if (note == null) return null;
            }
            note.MemoText = values.Value<string>("MemoText");
            // For a new note, SaveChanges fills in the generated Id on the returned object.
            context.SaveChanges();
            return note;
        }

        public static ComNotification SaveNotification(long? folderId, long? letterId, JToken inputValues, CompanyRepository _repository, string userId, string currentLoggedInUser)
        {
            var values = Section(inputValues, "notificationInformation");
            if (!TargetExists(folderId, letterId, _repository)) return null;
            var context = _repository.Context;
            long id = values.Value<long?>("Id") ?? 0;
            ComNotification notification;
            if (id == 0)
            {
                notification = new ComNotification { ComFolderId = folderId, ComDocumentId = letterId, CreatedDateTime = DateTimeOffset.UtcNow, ComUserSid = userId };
                context.ComNotifications.Add(notification);
            }
            else
            {
                notification = context.ComNotifications.FirstOrDefault(p => p.Id == id);
                if (notification == null) return null;
            }
            notification.MemoText = values.Value<string>("MemoText");
            // The explicit cast turns a missing key into null, so an edit that leaves out a date
            // clears it. A value that cannot be read as a date throws.
            notification.EventStartDate = (DateTimeOffset?)values["EventStartDate"];
            notification.EventEndDate = (DateTimeOffset?)values["EventEndDate"];
            // Saving here first gives a new notification its Id before any participant row refers
            // to it.
            context.SaveChanges();

            var participants = values.SelectToken("Participants");
            if (participants != null)
            {
                // Entries may be plain sid strings or objects with ComUserSid. Blank entries are
                // dropped and duplicates removed, e.g. ["a", {"ComUserSid":"a"}, ""] yields ["a"].
                var wanted = participants.Children().Select(p => p.Type == JTokenType.Object ? p.Value<string>("ComUserSid") : p.Value<string>()).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
                var existing = context.ComNotificationParticipants.Where(p => p.ComNotificationId == notification.Id).ToList();
                // Only rows whose sid is no longer wanted are deleted, and only new sids are
                // added, so kept participants keep their rows. An empty Participants array removes
                // everyone, while a missing one leaves participants untouched.
                context.ComNotificationParticipants.RemoveRange(existing.Where(p => !wanted.Contains(p.ComUserSid)));
                foreach (var sid in wanted.Where(s => existing.All(p => p.ComUserSid != s)))
                    context.ComNotificationParticipants.Add(new ComNotificationParticipant { ComNotificationId = notification.Id, ComUserSid = sid });
                context.SaveChanges();
            }
            return notification;
        }

        public static ComReminder SaveReminder(long? folderId, long? letterId, JToken inputValues, CompanyRepository _repository, string userId, string currentLoggedInUser)
        {
            var values = Section(inputValues, "reminderInformation");
            if (!TargetExists(folderId, letterId, _repository)) return null;
            var context = _repository.Context;
            long id = values.Value<long?>("Id") ?? 0;
            ComReminder reminder;
            if (id == 0)
            {
                reminder = new ComReminder { ComFolderId = folderId, ComDocumentId = letterId, ComUserSid = userId };
                context.ComReminders.Add(reminder);
            }
            else
            {
                reminder = context.ComReminders.FirstOrDefault(p => p.Id == id);
                if (reminder == null) return null;
            }
            reminder.MemoText = values.Value<string>("MemoText");
            reminder.EventStartDate = (DateTimeOffset?)values["EventStartDate"];
            reminder.EventEndDate = (DateTimeOffset?)values["EventEndDate"];
            reminder.RemindOn = (DateTimeOffset?)values["RemindOn"];
            // A request without IsDismissed sets it to false, so editing a dismissed reminder
            // without that key makes it active again.
            reminder.IsDismissed = values.Value<bool?>("IsDismissed") ?? false;
            context.SaveChanges();
            return reminder;
        }

        private static JToken Section(JToken inputValues, string name)
        {
            var section = inputValues?.SelectToken(name);
            // A section with no values falls back to the whole request; e.g.
            // {"noteInformation":{}} reads fields from the top level. A null request becomes an
            // empty object, so every field reads as null.
            return section != null && section.HasValues ? section : inputValues ?? new JObject();
        }

        private static bool TargetExists(long? folderId, long? letterId, CompanyRepository repository)
        {
            // When both ids are given, only the folder is checked. With neither id the result is
            // false, and the caller returns null.
            if (folderId.HasValue) return repository.Context.ComFolders.Any(p => p.Id == folderId.Value);
            if (letterId.HasValue) return repository.Context.ComDocuments.Any(p => p.Id == letterId.Value);
            return false;
        }
    }
}
