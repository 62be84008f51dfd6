using System.Collections.Generic;
using PolyMap;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>ItemManager's item prefabs, indexed by item id, with blank placeholder art.</summary>
	public static class Items
	{
		public static List<GameObject> Prefabs()
		{
			List<GameObject> prefabs = new List<GameObject>();
			for (int id = 0; id < 60; id++)
			{
				GameObject prefab = Prefab($"Item {id}");
				prefab.Add<Item>();
				prefabs.Add(prefab);
			}
			return prefabs;
		}
	}
}
