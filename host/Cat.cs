using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>The player's cat as the game scene holds it: "Cat" with its controls, health and parts.</summary>
	public static class Cat
	{
		public static GameObject Build()
		{
			GameObject cat = Obj("Cat");
			return cat;
		}
	}
}
