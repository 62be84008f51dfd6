/*
 * Twelve cat commands for moving, climbing, switching state, visibility and freezing.
 */
namespace Cat
{
    public enum CatAction
    {
        StopMoving,
        MoveLeft,
        MoveRight,
        Jump,
        Climb,
        StopClimb,
        SwitchToDefaultState,
        SwitchToLiquidState,
        Show,
        Hide,
        Unfreeze,
        Freeze
    }
}
