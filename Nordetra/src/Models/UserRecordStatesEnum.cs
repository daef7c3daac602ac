/*
 * Same numbers as GroupRecordStatesEnum: InActive = 0, which is the default, and Active = 1.
 */
namespace Nordetra.Models
{
    public enum UserRecordStatesEnum
    {
        InActive = 0, Active = 1
    }
}
