/*
 * The cat's three physical states; Normal is the default.
 */
namespace Cat
{
    public enum State
    {
        Normal,
        Liquid,
        Float
    }
}
