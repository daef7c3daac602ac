namespace Nordetra.Models
{
    /// <summary>
    /// How a user joins a task: the server's isSupervisor flag.
    /// </summary>
    public enum TaskParticipantTypesEnum
    {
        Participant = 0,
        Supervisor = 1
    }
}
