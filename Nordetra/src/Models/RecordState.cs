namespace Nordetra.Models
{
    /// <summary>RecordState values of company records.</summary>
    public static class RecordState
    {
        public const int CurrentRecord = 1;
    }
}
