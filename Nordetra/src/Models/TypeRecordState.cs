namespace Nordetra.Models
{
    /// <summary>
    /// Record states of users and groups.
    /// </summary>
    public enum TypeRecordState
    {
        Disabled = 0,
        Enabled = 1
    }
}
