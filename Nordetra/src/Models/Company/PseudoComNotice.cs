/*
 * One row type serves notes, notifications and reminders. ComNoteId, ComNotificationId and
 * ComReminderId are each nullable, so a row can carry the id of its own kind and null for the
 * others.
 */
using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// A note, notification or reminder row of the diary, as the company service sends it.
    /// </summary>
    public class PseudoComNotice
    {
        public long Id { get; set; }
        /// <summary>
        /// ObjectKind and NoticeType are plain ints with no enum here, so they are compared as
        /// numbers.
        /// </summary>
        public int ObjectKind { get; set; }
        public long ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectNamePath { get; set; }
        public long? ComIconId { get; set; }
        public long? ComDocumentClassId { get; set; }
        public string MemoText { get; set; }
        public DateTimeOffset? TriggerDateTime { get; set; }
        public string ComUserSid { get; set; }
        public string ComUserName { get; set; }
        public string Status { get; set; }
        public int NoticeType { get; set; }
        public long? ComNotificationId { get; set; }
        public long? ComNoteId { get; set; }
        public long? ComReminderId { get; set; }
        /// <summary>
        /// The supervisor's sid and name sit beside the user's as plain strings, with no reference
        /// to a user entity.
        /// </summary>
        public string ComUserSidSupervisor { get; set; }
        public string ComUserNameSupervisor { get; set; }
        public string ComDocumentClassName { get; set; }
        public string TaskKind { get; set; }
        public bool IsHighPriority { get; set; }
    }
}
