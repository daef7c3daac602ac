namespace Nordetra.Models
{
    /// <summary>
    /// The task value of ActionOnModificationEnum, as document classes store it.
    /// </summary>
    public enum TypeAction
    {
        Task = 3
    }
}
