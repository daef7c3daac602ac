namespace Nordetra.Models
{
    /// <summary>
    /// Operation ids in the allowed-operations list: maintaining is content creation and modification.
    /// </summary>
    public enum AdministrationOperationsEnum
    {
        Maintain = 2
    }
}
