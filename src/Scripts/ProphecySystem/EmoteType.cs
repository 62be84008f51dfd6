/*
 * The emotes that can be shown; Nothing is the default value.
 */
namespace ProphecySystem
{
	public enum EmoteType
	{
		Nothing,
		ExclamationPoint,
		QuestionMark,
		ThreeDots,
		DottedQuestion,
		Heart,
		ArrowUp,
		ArrowDown,
		ArrowLeft,
		ArrowRight
	}
}
