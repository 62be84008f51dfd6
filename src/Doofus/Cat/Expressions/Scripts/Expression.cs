/*
 * Serializable data for a named expression made of elements. Each element has its own sprite,
 * position, rotation, scale and transition speed multiplier, with scale and multiplier defaulting
 * to one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DOOFUS
{
	[Serializable]
	public class Expression
	{
		public string name;
		public List<Element> elements = new List<Element>();
	}

	[Serializable]
	public class Element
	{
		public string name;
		public Vector2 position;
		public Vector3 rotation;
		public Vector3 scale = Vector3.one;
		public Sprite sprite;
		public float transitionSpeedMultiplier = 1f;
	}
}
