namespace Nordetra.Models
{
    public enum TaskStatusEnum
    {
        /// <summary>
        /// Values run from 1 to 3 in declaration order, so zero is not a status.
        /// </summary>
        Open =1,
        Completed,
        Aborted,
        // A task not yet saved is open.
        Assigned = Open}
}
