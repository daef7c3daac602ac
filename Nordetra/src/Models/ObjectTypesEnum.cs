/*
 * Besides None = 0, which is the default value, the only member is User = 1.
 */
namespace Nordetra.Models
{
    public enum ObjectTypesEnum
    {
        None =0,

        User = 1,

    }
}
