/*
 * Two lock types with the same names and numbers as the first two members of
 * RequiredAccessTypesEnum.
 */
namespace Nordetra.Models
{
    public enum LockTypesEnum
    {
        ShortTerm = 1,

        Checkedout = 2
    }
}
