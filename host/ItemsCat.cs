/*
 * Registers builders for item ids 10, 11, 13 and 18. Each lambda runs only when Items.Prefabs
 * calls it and returns a new prefab. Ids 10, 11 and 13 pass their behaviour component as the
 * Item's additionalComponents. The checkpoint instead adds an Item with none.
 */
using Cat;
using PolyMap;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>The cat's items: 10 the ability ring, 11 the NPC spawn point, 13 the NPC action trigger, 18 the checkpoint.</summary>
	public static partial class Items
	{
		static partial void RegisterCatItems()
		{
			Register(10, () =>
			{
				GameObject prefab = Prefab("Ability Ring");
				prefab.Add<SpriteRenderer>();
				prefab.Add<CircleCollider2D>().isTrigger = true;
				// AbilityRing is added inline, so the component on the prefab is the same one
				// listed in additionalComponents.
				prefab.Add<Item>("additionalComponents", new Component[] { prefab.Add<AbilityRing>() });
				return prefab;
			});
			Register(11, () =>
			{
				GameObject prefab = Prefab("NPC Spawnpoint");
				prefab.Add<SpriteRenderer>();
				// The builder calls Cat.Npc each time it runs, giving the spawn point a freshly
				// built NPC prefab.
				prefab.Add<Item>("additionalComponents", new Component[] { prefab.Add<NPCSpawnpoint>("npcPrefab", Cat.Npc()) });
				return prefab;
			});
			Register(13, () =>
			{
				GameObject prefab = Prefab("NPC Action Trigger");
				prefab.Add<SpriteRenderer>();
				prefab.Add<BoxCollider2D>().isTrigger = true;
				prefab.Add<Item>("additionalComponents", new Component[] { prefab.Add<NPCPathfinderActionTrigger>() });
				return prefab;
			});
			Register(18, () =>
			{
				GameObject prefab = Prefab("Checkpoint");
				// The pole, flag and glow are child sprite objects and the activation audio is a
				// separate child. The trigger collider, Checkpoint and Item sit on the root.
				foreach (string name in new[] { "Checkpoint Pole", "Checkpoint Flag", "Checkpoint Glow" }) Obj(name, prefab.transform).Add<SpriteRenderer>();
				Obj("Checkpoint Activation Audio", prefab.transform).Add<AudioSource>();
				prefab.Add<BoxCollider2D>().isTrigger = true;
				prefab.Add<Checkpoint>();
				prefab.Add<Item>();
				return prefab;
			});
		}
	}
}
