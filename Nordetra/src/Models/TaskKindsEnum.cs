/*
 * Task kinds where Private = 0, so a default value reads as Private.
 */
namespace Nordetra.Models
{
    public enum TaskKindsEnum
    {
        Private = 0,

        Public  = 1,

    }
}
