/*
 * Movement and state commands; StopMoving is the default value.
 */
namespace ProphecySystem
{
	public enum MoveType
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
