namespace PolyMap
{
    public enum State
    {
        Editor,
        Edit,
        Play,
        Paused
    }
}
