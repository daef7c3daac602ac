/*
 * Size units starting at KB = 1, so MB, GB and TB take 2, 3 and 4.
 */
namespace Nordetra.Models
{
    public enum Filesize
    {
        KB = 1,
        MB,
        GB,
        TB
    }
}
