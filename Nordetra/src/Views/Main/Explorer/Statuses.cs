/*
 * Explorer statuses where Active = 0 is the default value and Unknown is 2.
 */
using Nordetra.Models;

namespace Nordetra.Views.Main.Explorer
{
    public enum Statuses
    {
        Active =0,
        Inactive =1,
        Unknown =2,

    }
}
