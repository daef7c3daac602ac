/*
 * One text memo on a task note, recording the text, when it was created and the user who created
 * it. The note is keyed by Int64 and the creator by SID string, each paired with its related
 * entity.
 */
using System;
using System.Windows;
using Breeze.Sharp;
using Newtonsoft.Json;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
	public class ComTaskNoteMemo : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Non-nullable, so every memo belongs to a note; an unset key reads 0.
        /// </summary>
        public Int64 ComTaskNoteId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        public ComTaskNote ComTaskNote
        {
            get { return GetValue<ComTaskNote>(); }
            set { SetValue(value); }
        }

        public String MemoText
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// DateTimeOffset keeps the offset, so sorting memos by this value orders them by absolute
        /// instant.
        /// </summary>
        public DateTimeOffset CreatedDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// The creator is keyed by SID string, which can be null, whereas the note key cannot.
        /// </summary>
        public String CreatedByComUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }


        public ComUser CreatedByComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }



        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }
    }
}
