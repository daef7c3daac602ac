using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComTaskPublic (same members as the server's).
    /// </summary>
    public class ComTaskPublic : BaseEntity
    {
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComTask ComTask
        {
            get { return GetValue<ComTask>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }
    }
}
