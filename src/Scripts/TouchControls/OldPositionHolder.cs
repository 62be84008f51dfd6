/*
 * A plain holder for an array of positions, which stays null until it is set.
 */
using UnityEngine;

public class OldPositionHolder
{
	public Vector3[] positions;
}
