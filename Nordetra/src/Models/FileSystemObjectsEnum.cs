/*
 * Two object kinds, numbered from 1, so a default value of 0 matches neither.
 */
namespace Nordetra.Models
{
    public enum FileSystemObjectsEnum {Document = 1, Folder = 2}
}
