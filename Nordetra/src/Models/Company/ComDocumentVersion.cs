/*
 * Breeze entity recording one version of a document. It links to the document and to the creating
 * user through key and navigation pairs, and stores a version number and creation time. All values
 * go through the BaseEntity value store.
 */
using Breeze.Sharp;
using System;

namespace Nordetra.Models.Company
{
    public class ComDocumentVersion: BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public long ComDocumentId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Long version number. Nothing here enforces that numbers are unique or increase per
        /// document.
        /// </summary>
        public long DocumentVersion
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Non-nullable, so an unset value reads as default(DateTimeOffset) rather than null.
        /// </summary>
        public DateTimeOffset CreationDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The user key is a string, unlike the long keys used for other relations. It pairs with
        /// CreatedByComUser.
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
