using System;

namespace Nordetra.Models
{
    /// <summary>
    /// Flags attribute: states are distinct bits that can be combined, for example Live | Archived
    /// is 3.
    /// </summary>
    [Flags]
    public enum ObjectStatesEnum
    {
        None = 0,

        Live = 1,

        Archived = 2,

        Deleted = 4,

        // The server gives no object this state; the folder picker refuses it with Deleted.
        CheckIn = 8,
    }
}
