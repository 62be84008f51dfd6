/*
 * The kinds of action a step can be; Talk is the default value.
 */
namespace ProphecySystem
{
    public enum ActionType
    {
        Talk,
        Move,
        Wait,
        Theme,
        Emote,
        Effect,
        Music,
        Face,
        Button
    }
}
