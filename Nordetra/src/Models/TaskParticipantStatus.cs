namespace Nordetra.Models
{
    /// <summary>
    /// Status of a task participant.
    /// </summary>
    public enum TaskParticipantStatus
    {
        New = 1
    }
}
