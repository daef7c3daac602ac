/*
 * Normal = 0 is the default priority, and High = 1 is the only other member.
 */
namespace Nordetra.Models
{
    public enum TaskPrioritiesEnum
    {
        Normal = 0,
        High = 1
    }
}
