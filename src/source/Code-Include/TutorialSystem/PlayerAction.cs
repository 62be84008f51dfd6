/*
 * How an input is to be used: none, press, hold or release. None is the default.
 */
namespace TutorialSystem
{
    public enum PlayerAction
    {
        None,
        Press,
        Hold,
        Release
    }
}
