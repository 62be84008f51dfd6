/// <summary>
/// Holds the ControlProhibitionState enum, whose only value is Nothing.
/// </summary>
public static class ProphecyPunishment
{
    public enum ControlProhibitionState
    {
        Nothing
    }
}
