/*
 * Access types where Checkedout implicitly takes 2, between the explicit ShortTerm = 1 and
 * Readonly = 3.
 */
namespace Nordetra.Models
{
    public enum RequiredAccessTypesEnum
    {
        ShortTerm = 1,

        Checkedout,

        Readonly = 3,
    }
}
