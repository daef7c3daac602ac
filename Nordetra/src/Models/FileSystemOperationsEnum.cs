/*
 * Copy is 1 and Cut follows implicitly as 2, so a default of 0 names neither.
 */
namespace Nordetra.Models
{
    public enum FileSystemOperationsEnum
    {
        Copy = 1,
        Cut
    }
}
