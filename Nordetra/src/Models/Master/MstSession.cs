/*
 * Breeze entity for one signed-in session. MaintainCompanyViewModel lists these per company and
 * ends a session by passing its MstUserSid to RepositoryServer.KillUserSession.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// A signed-in session of a user in a client application.
    /// </summary>
    public class MstSession : BaseEntity
    {
        /// <summary>
        /// The key is a Guid, unlike the Int64 ids and string Sids of the other master entities.
        /// </summary>
        [Required]
        public Guid Sid
        {
            get { return GetValue<Guid>(); }
            set { SetValue(value); }
        }

        public String MstUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Navigation to the user whose Sid MstUserSid holds; MstUser.MstSessions is its reverse.
        /// </summary>
        public MstUser MstUser
        {
            get { return GetValue<MstUser>(); }
            set { SetValue(value); }
        }

        public String MstClientApplicationId
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public DateTimeOffset CreationDateTime
        {
            get { return GetValue<DateTimeOffset>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }
    }
}
