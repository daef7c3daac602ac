/*
 * Holds the display text for one error code as a Breeze entity; ExceptionHelper fetches it by an
 * ExceptionEnums value cast to int and shows ErrorMessage when found, otherwise the code's name.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// The text shown for an error code (ids in ExceptionEnums order).
    /// </summary>
    public class MstErrorMessage : BaseEntity
    {
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String ErrorMessage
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
