using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComUserSetting (same members as the server's).
    /// </summary>
    public class ComUserSetting : BaseEntity
    {
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String ComUserSid
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public ComUser ComUser
        {
            get { return GetValue<ComUser>(); }
            set { SetValue(value); }
        }

        /// <summary>The setting's name (ComUserSettingsEnum) and its value, as the client stores user settings.</summary>
        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String VariableValue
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
