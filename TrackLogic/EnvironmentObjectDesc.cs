namespace TrackLogic
{
    /// <summary>
    /// An entry of TrackDesc.EnvironmentObjects in the track XML; the track loader reads none of its
    /// members.
    /// </summary>
    public class EnvironmentObjectDesc
    {
    }
}
