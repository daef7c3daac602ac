/*
 * Holds one audit record as a Breeze.Sharp entity: who acted, when, which activity type, and which
 * user, role, group, folder role, folders, document or archive database the action touched, plus a
 * free-text description. Every property reads and writes through BaseEntity's GetValue/SetValue,
 * so values live in the entity's backing store and changes go through Breeze change tracking.
 */
using System;
using System.Windows;

using Breeze.Sharp;
using Newtonsoft.Json;
using System.Security.Claims;

namespace Nordetra.Models.Company
{
	public class ComAuditEntry : BaseEntity
    {
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }
        
        /// <summary>
        /// The acting user is keyed by a string SID, not a numeric id; ActorSid is the key and
        /// Actor is the related ComUser for that same link.
        /// </summary>
        public String ActorSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

       public ComUser Actor
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// DateTimeOffset keeps the offset with the time, so comparing two entries compares
        /// absolute instants even when they were written in different zones.
        /// </summary>
        public DateTimeOffset AuditDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Non-nullable Int64, so the activity type cannot be left null; a new entry whose type is
        /// never set reads 0.
        /// </summary>
        public Int64 ComActivityTypeId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }
        
       public ComActivityType ComActivityType
        {
            get { return GetValue<ComActivityType>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// The affected user and role are identified by SID strings; a null reference means that
        /// kind of object is not part of this entry.
        /// </summary>
        public String AuditObjectUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String AuditObjectRoleSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// From here on the object references are Int64?, so an entry can fill any subset of them
        /// and leave the rest null.
        /// </summary>
        public Int64? AuditObjectGroupId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public Int64? AuditObjectFolderRoleId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public Int64? AuditObjectFolderId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Together with AuditObjectFolderId and AuditObjectFolderId3, this gives one entry room to
        /// reference up to three folders.
        /// </summary>
        public Int64? AuditObjectFolderId2
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public Int64? AuditObjectFolderId3
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public Int64? AuditObjectDocumentId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public Int64? AuditObjectArchiveDatabaseId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public String Description
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }
	}
}
