/*
 * Builds ItemManager's prefab list. The partial Register methods fill a shared id-to-builder
 * table, then Prefabs walks ids 0 to 59. Each registered id calls its builder, and every other id
 * gets a bare prefab with only an Item. The list index equals the item id, so the list always has
 * 60 entries and builders for ids of 60 or more are never called.
 */
using System;
using System.Collections.Generic;
using PolyMap;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>ItemManager's item prefabs, indexed by item id, with blank placeholder art.</summary>
	public static partial class Items
	{
		static readonly Dictionary<int, Func<GameObject>> builders = new Dictionary<int, Func<GameObject>>();

		static void Register(int id, Func<GameObject> build) => builders[id] = build;

		static partial void RegisterRoomItems();
		static partial void RegisterCatItems();
		static partial void RegisterPlayItems();
		static partial void RegisterHazardItems();
		static partial void RegisterProphetItems();

		public static List<GameObject> Prefabs()
		{
			// The table is cleared first so a repeat call starts fresh. Register overwrites on a
			// duplicate id, so among Room, Cat, Play, Hazard and Prophet the later registration
			// wins.
			builders.Clear();
			RegisterRoomItems();
			RegisterCatItems();
			RegisterPlayItems();
			RegisterHazardItems();
			RegisterProphetItems();
			List<GameObject> prefabs = new List<GameObject>();
			for (int id = 0; id < 60; id++)
			{
				if (builders.TryGetValue(id, out Func<GameObject> build))
				{
					prefabs.Add(build());
					continue;
				}
				GameObject prefab = Prefab($"Item {id}");
				prefab.Add<Item>();
				prefabs.Add(prefab);
			}
			return prefabs;
		}
	}
}
