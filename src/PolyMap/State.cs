/*
 * The three modes an item can be in; Item starts in Editor.
 */
namespace PolyMap
{
    public enum State
    {
        Editor,
        Play,
        Paused
    }
}
