/*
 * Names the kinds of item and shape change that can be undone.
 */
namespace PuzzleGame
{
    public enum UndoType
    {
        ItemCreate,
        ItemDelete,
        ItemEdit,
        ItemMove,
        ShapeEdit
    }
}
