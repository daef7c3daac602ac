/*
 * Breeze entity for a text note with creation time and creating user. Its nullable folder and
 * document keys each pair with a navigation property, so a note can be tied to either. All values
 * go through the BaseEntity value store.
 */
using Breeze.Sharp;
using System;

namespace Nordetra.Models.Company
{
    public class ComNote : BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Both keys are nullable, and this class does not require exactly one of them. A note may
        /// carry a folder, a document, both or neither.
        /// </summary>
        public long? ComFolderId
        {
            get { return GetValue<long?>(); }
            set { SetValue(value); }
        }
        public ComFolder ComFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }
        public long? ComDocumentId
        {
            get { return GetValue<long?>(); }
            set { SetValue(value); }
        }
        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }
        public string MemoText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Non-nullable, so it reads as default(DateTimeOffset) until it is set.
        /// </summary>
        public DateTimeOffset CreatedDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// String user key paired with CreatedByComUser, like the version entity's creator
        /// reference.
        /// </summary>
        public string CreatedByComUserSid
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public ComUser CreatedByComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        } 
        public byte[] AutoTimeStamp
        {
            get { return GetValue<byte[]>(); }
            set { SetValue(value); }
        }
        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
    }
    
}
