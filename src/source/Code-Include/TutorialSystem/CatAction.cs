/*
 * Inputs that can be asked for: single and grouped directions, liquid, jump, action, and character
 * switches, either general or to a named character. MoveLeft is the default.
 */
namespace TutorialSystem
{
    public enum CatAction
    {
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        MoveHorizontal,
        MoveVertical,
        MoveAll,
        Liquid,
        Jump,
        Action,
        SwitchCharacter,
        SwitchCharacterLumi,
        SwitchCharacterRed,
        SwitchCharacterGreen,
        SwitchCharacterBlue
    }
}
