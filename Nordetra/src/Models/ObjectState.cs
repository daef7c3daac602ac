namespace Nordetra.Models
{
    /// <summary>The ObjectState a new entity gets (ObjectStatesEnum.Live), as an int constant.</summary>
    public static class ObjectState
    {
        public const int New = (int)ObjectStatesEnum.Live;
    }
}
