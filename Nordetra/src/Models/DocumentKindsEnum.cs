namespace Nordetra.Models
{
    /// <summary>
    /// Document kinds, as the server numbers them.
    /// </summary>
    public enum DocumentKindsEnum
    {
        Document = 1,
        TaskDocument
    }
}
