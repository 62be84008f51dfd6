/*
 * Registers builders for the room's own items. The main shape builds its own Shape with point
 * prefabs from ShapePoint and an optimization mesh renderer. The water shape reuses PlayShape from
 * the play items. Items with no collider in play get an EditorCollider trigger that is listed in
 * componentsToDisableInPlayMode.
 */
using Cinemachine;
using PolyMap;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>The room's own items: 2 the main shape, 3 the spawn point, 4 the door, 5 the Z block, 7 the water shape.</summary>
	public static partial class Items
	{
		static partial void RegisterRoomItems()
		{
			Register(2, () =>
			{
				GameObject prefab = Prefab("Main Shape");
				prefab.layer = LayerMask.NameToLayer("Static Environment");
				LineRenderer line = Obj("Line", prefab.transform).AddComponent<LineRenderer>();
				MeshFilter mesh = prefab.Add<MeshFilter>();
				MeshRenderer renderer = prefab.Add<MeshRenderer>();
				PolygonCollider2D collider = prefab.Add<PolygonCollider2D>();
				// Unlike PlayShape, this shape gets no edge collider or repeat object, and it
				// receives the MeshRenderer as optimizationMeshRenderer.
				Shape shape = prefab.Add<Shape>("pointPrefab", ShapePoint<Point>("Point"), "pointAdderPrefab", ShapePoint<PointAdder>("Point Adder"),
					"lineRenderers", new[] { line }, "meshFilters", new[] { mesh }, "polyColliders", new[] { collider }, "optimizationMeshRenderer", renderer);
				shape.pointData = new System.Collections.Generic.List<Point.StorableData>();
				prefab.Add<Item>("additionalComponents", new Component[] { shape });
				return prefab;
			});
			Register(3, () =>
			{
				GameObject prefab = Prefab("Spawnpoint");
				prefab.Add<SpriteRenderer>();
				prefab.Add<Spawnpoint>();
				// Besides the box trigger disabled in play, the Item sets allowOnlyOne true and
				// canDestroyWithMouseClick false.
				prefab.Add<Item>("allowOnlyOne", true, "canDestroyWithMouseClick", false, "componentsToDisableInPlayMode", new Component[] { EditorCollider<BoxCollider2D>(prefab) });
				return prefab;
			});
			Register(4, () =>
			{
				GameObject prefab = Prefab("Door");
				// The door's virtual camera child starts disabled.
				Obj("Door Cinemachine Virtual Camera", prefab.transform).Add<CinemachineVirtualCamera>().enabled = false;
				prefab.Add<SpriteRenderer>();
				prefab.Add<BoxCollider2D>().isTrigger = true;
				// The Clip Check child has its own box collider that ItemClipCheck tests, separate
				// from the root's trigger.
				BoxCollider2D clip = Obj("Clip Check", prefab.transform).AddComponent<BoxCollider2D>();
				// The mask is the single bit of the "Static Environment" layer. If that name is
				// not defined, NameToLayer returns -1, and 1 << -1 shifts by 31 in C#, giving the
				// top bit instead.
				ItemClipCheck clipCheck = prefab.Add<ItemClipCheck>("clipLayerMask", (LayerMask)(1 << LayerMask.NameToLayer("Static Environment")), "colliderToCheck", clip);
				prefab.Add<Item>("additionalComponents", new Component[] { prefab.Add<Door>() }, "clipCheck", clipCheck);
				return prefab;
			});
			Register(5, () =>
			{
				GameObject prefab = Prefab("Z Block");
				prefab.layer = 9;
				BoxCollider2D box = prefab.Add<BoxCollider2D>();
				// Active means white at full scale; inactive means 30% alpha at one fifth of the
				// scale.
				ZBlock zBlock = prefab.Add<ZBlock>("playerLayers", CatLayers, "boxCollider2D", box, "spriteRenderer", prefab.Add<SpriteRenderer>(),
					"activeColor", Color.white, "inactiveColor", new Color(1, 1, 1, 0.3f), "activeScale", Vector3.one, "inactiveScale", Vector3.one * 0.2f);
				prefab.Add<Item>("additionalComponents", new Component[] { zBlock });
				return prefab;
			});
			Register(7, () =>
			{
				GameObject prefab = PlayShape("Water Shape", false, null);
				// Replaces the layer 9 that PlayShape set.
				prefab.layer = LayerMask.NameToLayer("Water");
				prefab.GetComponent<PolygonCollider2D>().isTrigger = true;
				WaterShape water = prefab.Add<WaterShape>("movementIndicatorParticles", Obj("Movement Indicator Particles", prefab.transform).Add<ParticleSystem>(), "moveSpeed", 1f);
				prefab.Add<Item>("additionalComponents", new Component[] { prefab.GetComponent<Shape>(), water });
				return prefab;
			});
		}

		/// <summary>The trigger by which the editor's pointer selects an item that has no collider of its own in play.</summary>
		static T EditorCollider<T>(GameObject prefab) where T : Collider2D
		{
			T collider = prefab.Add<T>();
			collider.isTrigger = true;
			return collider;
		}

		/// <summary>
		/// Builds a point or point-adder prefab with a sprite, a circle collider and the given
		/// component T.
		/// </summary>
		static GameObject ShapePoint<T>(string name) where T : Component
		{
			GameObject prefab = Prefab(name);
			prefab.Add<SpriteRenderer>();
			prefab.Add<CircleCollider2D>();
			prefab.Add<T>();
			return prefab;
		}
	}
}
