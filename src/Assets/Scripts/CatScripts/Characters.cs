/*
 * Five character choices: Default first, then four colors.
 */
namespace Cat
{
    public enum Characters
    {
        Default,
        Red,
        Green,
        Blue,
        Purple
    }
}
