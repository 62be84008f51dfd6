/*
 * Face variants, from Default through health-based and dead faces to Blurred and Blank; Default is
 * 0.
 */
namespace ProphecySystem
{
	public enum FaceType
	{
		Default,
		Hurt,
		TwoHealthLeft,
		OneHealthLeft,
		Dead,
		Blurred,
		Blank
	}
}
