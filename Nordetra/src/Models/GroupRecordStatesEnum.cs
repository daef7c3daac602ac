/*
 * Record state for groups, where InActive = 0 is also the default value.
 */
namespace Nordetra.Models
{
    public enum GroupRecordStatesEnum
    {
      InActive = 0, Active = 1
    }
}
