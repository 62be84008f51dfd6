/*
 * Registers builders for hazard, enemy, pipe, hookshot and throwable items, and builds the pooled
 * fire, lava drop and projectile objects. HazardParts holds shared layer masks and small helpers
 * that each prefab builder combines. Most colliders that hurt the cat carry the "Damage" tag. Hit
 * masks are formed by OR-ing the Cats, Walls and Ice bits. Builders that pass components to Saved
 * make those components part of the Item's additionalComponents. The others add only a bare Item
 * through ItemPrefab.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DOOFUS;
using PipeSystem;
using PolyMap;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>Hazard, enemy, pipe, hookshot and throwable item prefabs (ids 30-36, 38-46, 55, 56) and the pooled objects they spawn.</summary>
	public static partial class Items
	{
		static partial void RegisterHazardItems()
		{
			// Builders that need arguments are wrapped in lambdas. Throwable serves ids 38 and 45,
			// with the explosive flag set only for 38. HookshotBlock serves 55 and 56, which
			// differ only in name.
			Register(30, HazardParts.Laser);
			Register(31, HazardParts.LavaFall);
			Register(32, HazardParts.JumpingSpike);
			Register(33, HazardParts.FireDispenser);
			Register(34, HazardParts.Boiler);
			Register(35, HazardParts.BeamEmitter);
			Register(36, HazardParts.ProjectileDispenser);
			Register(38, () => HazardParts.Throwable("Throwable Explosive", true));
			Register(39, HazardParts.Enemy);
			Register(40, HazardParts.Pipe);
			Register(41, HazardParts.PipeJunction);
			Register(42, HazardParts.HookshotWall);
			Register(43, HazardParts.HookshotItemLine);
			Register(44, HazardParts.Grabber);
			Register(45, () => HazardParts.Throwable("Throwable Item", false));
			Register(46, HazardParts.PipeEnemy);
			Register(55, () => HazardParts.HookshotBlock("Hookshot Block"));
			Register(56, () => HazardParts.HookshotBlock("Large Hookshot Block"));
		}

		/// <summary>The pooled objects that ObjectPools hands out by name.</summary>
		public static GameObject[] HazardPools() => new[] { HazardParts.FireObject(), HazardParts.LavaFallDrop() }.Concat(HazardParts.Projectiles("(Clone)")).ToArray();
	}

	/// <summary>
	/// Its static masks are computed once, when the class is first used, from the project's layer
	/// names.
	/// </summary>
	static class HazardParts
	{
		/// <summary>
		/// Cats ORs the bits of all seven cat-layer names, so one mask matches any cat form.
		/// </summary>
		public static readonly int Cats = LayerMask.GetMask("Cat", "Liquid Cat", "Floating Cat", "Purple Cat", "Green Cat", "Red Cat", "Blue Cat");
		public static readonly int Walls = LayerMask.GetMask("Static Environment");
		/// <summary>
		/// Ice is a fixed bit for layer 16, not looked up by name. FireObject and BeamEmitter OR it
		/// into their hit masks.
		/// </summary>
		const int Ice = 1 << 16;
		/// <summary>
		/// HookshotLayer is a layer index, not a mask; users shift it with 1 &lt;&lt; HookshotLayer
		/// to get the mask.
		/// </summary>
		static readonly int HookshotLayer = LayerMask.NameToLayer("Hookshot");

		/// <summary>
		/// Adds a renderer of type T and gives it a new Material made from a null shader. Every
		/// renderer built through here gets its own material instance.
		/// </summary>
		static T R<T>(GameObject g) where T : Renderer
		{
			T r = g.AddComponent<T>();
			r.sharedMaterial = new Material((Shader)null);
			return r;
		}

		static LineRenderer Line(GameObject parent, string name) => R<LineRenderer>(Obj(name, parent.transform));
		static ParticleSystem Particles(GameObject parent, string name) => Obj(name, parent.transform).AddComponent<ParticleSystem>();

		/// <summary>
		/// trigger defaults to false, so callers that omit it get a solid collider. A tag, when
		/// given, is set on the whole GameObject, not on the collider.
		/// </summary>
		static T Col<T>(GameObject g, bool trigger = false, string tag = null) where T : Collider2D
		{
			T c = g.AddComponent<T>();
			c.isTrigger = trigger;
			if (tag != null) g.tag = tag;
			return c;
		}

		static GameObject ItemPrefab(string name)
		{
			GameObject prefab = Prefab(name);
			prefab.Add<Item>();
			return prefab;
		}

		/// <summary>
		/// The Item's additionalComponents array is exactly the components passed, in that order.
		/// </summary>
		static void Saved(GameObject prefab, params Component[] saved) => prefab.Add<Item>("additionalComponents", saved);

		/// <summary>
		/// Makes new Point and Point Adder prefabs on each call, so every line item gets its own.
		/// The Shape is in line mode, takes the given edge colliders, and starts with an empty
		/// pointData list.
		/// </summary>
		static Shape LineShape(GameObject prefab, params EdgeCollider2D[] edges)
		{
			GameObject point = Prefab("Point");
			point.AddComponent<Point>();
			GameObject adder = Prefab("Point Adder");
			adder.AddComponent<PointAdder>();
			adder.AddComponent<CircleCollider2D>();
			R<SpriteRenderer>(adder);
			return prefab.Add<Shape>("lineMode", true, "pointPrefab", point, "pointAdderPrefab", adder, "edgeColliders", edges, "pointData", new List<Point.StorableData>());
		}

		/// <summary>
		/// Builds five named expressions, Neutral through Dead, each with an empty element list.
		/// The element key and value lists also start empty.
		/// </summary>
		static ExpressionManager Expressions(GameObject g)
		{
			List<Expression> expressions = new List<Expression>();
			foreach (string n in new[] { "Neutral", "Hurt", "2 Health Left", "1 Health Left", "Dead" })
				expressions.Add(new Expression { name = n, elements = new List<Element>() });
			return g.Add<ExpressionManager>("elementsKeys", new List<string>(), "elementsValues", new List<Transform>(), "expressions", expressions);
		}

		public static GameObject Laser()
		{
			GameObject prefab = ItemPrefab("Laser");
			// The laser body is on Static Environment with a solid circle collider. Its damaging
			// part is the child Laser Hit, whose edge collider is a Damage-tagged trigger.
			prefab.layer = LayerMask.NameToLayer("Static Environment");
			Col<CircleCollider2D>(prefab);
			LineRenderer line = Line(prefab, "Laser Line");
			line.gameObject.AddComponent<ScrollTexture>();
			GameObject hit = Obj("Laser Hit", prefab.transform);
			EdgeCollider2D edge = Col<EdgeCollider2D>(hit, true, "Damage");
			hit.AddComponent<LaserHit>();
			GameObject particles = Prefab("Laser Hit Particles");
			particles.AddComponent<ParticleSystem>();
			// The texture scroller passed is the one added to the Laser Line object above. The
			// three width curves are empty curves, and the line-of-sight mask holds only Walls.
			prefab.Add<Laser>("ringParent", Obj("Ring", prefab.transform), "eyeParent", Obj("Eye", prefab.transform), "laserHitParticles", particles,
				"audioSource", prefab.AddComponent<AudioSource>(), "wakeUpClip", new AudioClip(), "targetLostClip", new AudioClip(), "shutDownClip", new AudioClip(),
				"lineRenderer", line, "lockOnLineRenderer", Line(prefab, "Lock On Line"), "glowLineRenderer", Line(prefab, "Glow Line"),
				"damageLineRenderer", Line(prefab, "Damage Line"), "edgeCollider2D", edge, "textureScroller", line.GetComponent<ScrollTexture>(),
				"laserFollowWidth", new AnimationCurve(), "laserLockOnWidth", new AnimationCurve(), "laserHurtWidth", new AnimationCurve(),
				"laserBaseMaterial", new Material((Shader)null), "laserFollowMaterial", new Material((Shader)null), "laserFollowLostSightMaterial", new Material((Shader)null),
				"lineOfSightLayerMask", Walls);
			return prefab;
		}

		public static GameObject LavaFall()
		{
			GameObject prefab = ItemPrefab("Lava Fall");
			Col<BoxCollider2D>(prefab, true);
			prefab.Add<LavaFall>("holeSpriteTransform", Sprite("Hole", prefab.transform).transform);
			return prefab;
		}

		public static GameObject LavaFallDrop()
		{
			GameObject prefab = Prefab("Lava Fall Drop");
			// Pooled lava drops and fire objects go on Ignore Raycast, which Unity's default
			// raycast mask leaves out.
			prefab.layer = LayerMask.NameToLayer("Ignore Raycast");
			Sprite("Sprite", prefab.transform);
			prefab.AddComponent<Rigidbody2D>();
			Col<CircleCollider2D>(prefab, true, "Damage");
			prefab.AddComponent<LavaFallDrop>();
			return prefab;
		}

		public static GameObject JumpingSpike()
		{
			GameObject prefab = ItemPrefab("Jumping Spike");
			Sprite("Sprite", prefab.transform);
			// The child Jump Trigger is a trigger, while the spike's own collider is solid and
			// tagged Damage.
			Col<BoxCollider2D>(Obj("Jump Trigger", prefab.transform), true);
			Col<BoxCollider2D>(prefab, false, "Damage");
			prefab.Add<JumpingSpike>("rb", prefab.AddComponent<Rigidbody2D>(), "audioSource", prefab.AddComponent<AudioSource>());
			return prefab;
		}

		public static GameObject FireDispenser()
		{
			GameObject prefab = ItemPrefab("Fire Dispenser");
			Sprite("Sprite", prefab.transform);
			Col<BoxCollider2D>(prefab, true);
			Saved(prefab, prefab.Add<FireDispenser>("audioSource", prefab.AddComponent<AudioSource>()));
			return prefab;
		}

		public static GameObject FireObject()
		{
			GameObject prefab = Prefab("Fire Object");
			prefab.layer = LayerMask.NameToLayer("Ignore Raycast");
			Transform[] sprites = { Sprite("Flame", prefab.transform).transform, Sprite("Flame Core", prefab.transform).transform };
			Col<CircleCollider2D>(prefab, true, "Damage");
			// hitLayers is Cats | Walls | Ice. catHitLayers and iceHitLayers are each a subset of
			// it, holding only Cats or only Ice.
			prefab.Add<FireObject>("spriteTransforms", sprites, "hitLayers", Cats | Walls | Ice, "catHitLayers", Cats, "iceHitLayers", Ice);
			return prefab;
		}

		public static GameObject Boiler()
		{
			GameObject prefab = ItemPrefab("Boiler");
			GameObject sprites = Obj("Sprites", prefab.transform);
			SpriteRenderer main = Sprite("Boiler Sprite", sprites.transform);
			GameObject cover = Obj("Cat Cover", prefab.transform);
			Sprite("Sprite", cover.transform);
			GameObject camera = Obj("Boiler Cinemachine Virtual Camera", prefab.transform);
			CinemachineVirtualCamera vcam = camera.AddComponent<CinemachineVirtualCamera>();
			// The boiler's virtual camera starts disabled.
			vcam.enabled = false;
			BoxCollider2D trigger = Col<BoxCollider2D>(Obj("Trigger", prefab.transform), true);
			// The boiler body gets a solid collider added inline, separate from the child Trigger
			// collider. Its cat launch mask is Walls, and it is given two Air Out particle systems
			// in one array.
			Saved(prefab, prefab.Add<Boiler>("virtualCamera", vcam, "boxCollider", Col<BoxCollider2D>(prefab), "trigger", trigger, "spriteParent", sprites,
				"mainSpriteRenderer", main, "catCover", cover, "airInParticles", Particles(prefab, "Air In"),
				"airOutParticles", new[] { Particles(prefab, "Air Out"), Particles(prefab, "Air Out Sides") }, "audioSource", prefab.AddComponent<AudioSource>(),
				"launchClip", new AudioClip(), "buildUpClip", new AudioClip(), "catLaunchLayerMask", Walls));
			return prefab;
		}

		public static GameObject BeamEmitter()
		{
			GameObject prefab = ItemPrefab("Beam Emitter");
			Sprite("Sprite", prefab.transform);
			Col<BoxCollider2D>(prefab);
			GameObject beam = Obj("Beam", prefab.transform);
			EdgeCollider2D edge = Col<EdgeCollider2D>(beam, true, "Damage");
			Spinner spinner = prefab.Add<Spinner>();
			// The Spinner is passed to Saved after BeamEmitter, so both go in additionalComponents
			// in that order. The beam's hit mask is Cats | Walls | Ice.
			Saved(prefab, prefab.Add<BeamEmitter>("beamHitMask", Cats | Walls | Ice, "line", R<LineRenderer>(beam), "edgeCollider", edge, "hitEffect", Obj("Hit Effect", prefab.transform),
				"idleAudioSource", Audio("Idle Audio", prefab.transform), "hitAudioSource", Audio("Hit Audio", prefab.transform), "normalIdleClip", new AudioClip(), "iceIdleClip", new AudioClip(),
				"normalHitClip", new AudioClip(), "iceHitClip", new AudioClip()), spinner);
			return prefab;
		}

		public static GameObject ProjectileDispenser()
		{
			GameObject prefab = ItemPrefab("Projectile Dispenser");
			Sprite("Sprite", prefab.transform);
			Col<BoxCollider2D>(prefab);
			// Projectiles("") builds a new set of prefabs with bare names, separate from the
			// "(Clone)"-suffixed set that HazardPools builds for the pool.
			Saved(prefab, prefab.Add<RoomEditorLib.ProjectileDispenser>("projectilePrefabs", Projectiles("")));
			return prefab;
		}

		/// <summary>The dispenser's projectile types; a projectile goes back to the pool named as its instance ("Projectile(Clone)").</summary>
		public static GameObject[] Projectiles(string suffix)
		{
			// One Explosion prefab is built per call and given only to the explosive cannonball.
			// The plain projectile accelerates at (0, 20), both cannonballs at (0, 12) in impulse
			// mode, and the homing projectile at (0, 14) with rotateTowardsPlayer set.
			GameObject explosion = Explosion();
			return new[]
			{
				Projectile("Projectile" + suffix, false, new Vector2(0f, 20f), false, null), Projectile("Cannonball" + suffix, true, new Vector2(0f, 12f), false, null),
				Projectile("Explosive Cannonball" + suffix, true, new Vector2(0f, 12f), false, explosion), Projectile("Homing Projectile" + suffix, false, new Vector2(0f, 14f), true, null)
			};
		}

		static GameObject Projectile(string name, bool impulse, Vector2 acceleration, bool homing, GameObject spawnOnDeath)
		{
			GameObject prefab = Prefab(name);
			prefab.AddComponent<Rigidbody2D>();
			Col<CircleCollider2D>(prefab, false, "Damage");
			R<TrailRenderer>(prefab);
			Sprite("Sprite", prefab.transform);
			// spawnOnDeath goes through UnityEngine.Object's bool conversion: null gives an empty
			// array, and a prefab gives a one-element array. spawnOnSpawn is always empty, and the
			// collision filter is Cats | Walls.
			prefab.Add<Projectile>("impulseMode", impulse, "acceleration", acceleration, "rotateTowardsPlayer", homing, "collisionFilter", Cats | Walls,
				"spawnOnSpawn", new GameObject[0], "spawnOnDeath", spawnOnDeath ? new[] { spawnOnDeath } : new GameObject[0]);
			return prefab;
		}

		public static GameObject Explosion()
		{
			GameObject prefab = Prefab("Explosion");
			Sprite("Sprite", prefab.transform);
			Col<CircleCollider2D>(prefab, true, "Damage");
			prefab.AddComponent<Explosion>();
			return prefab;
		}

		/// <summary>
		/// The body lives on a child Throwable object. Its main sprite is scaled 8× and its glow
		/// starts fully transparent. The explosive variant adds ThrowableExplosive, which reuses
		/// the child's AudioSource and gets a new Explosion prefab. Either way only ThrowableItem
		/// is saved.
		/// </summary>
		public static GameObject Throwable(string name, bool explosive)
		{
			GameObject prefab = ItemPrefab(name);
			GameObject body = Obj("Throwable", prefab.transform);
			Sprite("Sprite", body.transform).transform.localScale = Vector3.one * 8;
			SpriteRenderer glow = Sprite("Glow", body.transform);
			glow.color = Color.clear;
			body.AddComponent<Rigidbody2D>();
			Col<CircleCollider2D>(body, false, "Pickup Item");
			body.AddComponent<AudioSource>();
			ThrowableItem item = body.Add<ThrowableItem>("transformItemData", new Item.Data(), "glowSprite", glow, "wallCheckLayerMask", Walls,
				"hitSound", new AudioClip(), "pickupSound", new AudioClip(), "receivedSound", new AudioClip());
			if (explosive)
				body.Add<ThrowableExplosive>("audioSource", body.GetComponent<AudioSource>(), "explosionPrefab", Explosion(), "ignitedColor", Color.red, "flashColor", Color.white);
			Saved(prefab, item);
			return prefab;
		}

		public static GameObject Enemy()
		{
			GameObject prefab = ItemPrefab("Enemy");
			prefab.AddComponent<Rigidbody2D>();
			Col<BoxCollider2D>(prefab, false, "Damage");
			SpriteRenderer sprite = Sprite("Sprite", prefab.transform);
			GameObject weakPoint = Obj("Weak Point", prefab.transform);
			weakPoint.transform.localPosition = new Vector3(0f, 0.6f, 0f);
			Col<BoxCollider2D>(weakPoint, true);
			// The weak point is a trigger 0.6 units above the enemy's origin and detects only
			// Cats. The enemy body's collider is solid and tagged Damage.
			weakPoint.Add<Enemy.EnemyWeakPoint>("hitDetectionLayer", (LayerMask)Cats);
			prefab.Add<Enemy.EnemyGeneral>("wallDetectionLayerMask", (LayerMask)Walls, "enemySprite", sprite, "flipEffect", Prefab("Enemy Flip Effect"), "deathEffect", Prefab("Enemy Death Effect"));
			return prefab;
		}

		public static GameObject Pipe()
		{
			GameObject prefab = ItemPrefab("Pipe");
			R<LineRenderer>(prefab);
			EdgeCollider2D edge = Col<EdgeCollider2D>(prefab);
			Shape shape = LineShape(prefab, edge);

			// The corner and end-point prefabs are created on each Pipe call. The end point's cap
			// sits on Static Environment with a solid collider.
			GameObject corner = Prefab("Pipe Corner");
			R<SpriteRenderer>(corner);
			GameObject cap = Prefab("Pipe End Point");
			cap.layer = LayerMask.NameToLayer("Static Environment");
			Sprite("Cap", cap.transform);
			Sprite("Auto Pipe Arrow", cap.transform);
			Col<BoxCollider2D>(cap);
			cap.AddComponent<PipeEndPoint>();

			GameObject audio = Obj("Pipe Audio", prefab.transform);
			// The same edge collider goes to the Shape through LineShape and to Pipe, and both are
			// saved. cornerObjects starts empty. The junction check uses the Default layer, while
			// the pipe check uses Walls.
			Saved(prefab, shape, prefab.Add<Pipe>("cornerObjects", new List<GameObject>(), "catRepresentationPrefab", PipeCat(), "cornerObjectPrefab", corner,
				"lineRenderer", prefab.GetComponent<LineRenderer>(), "editorLineRenderer", Line(prefab, "Editor Line"), "edgeCollider", edge, "capObjectPrefab", cap,
				"autoPipeLineRenderers", new List<LineRenderer> { Line(prefab, "Auto Pipe Line") }, "pipeFlashLineRenderer", Line(prefab, "Flash Line"),
				"pipeFlashWarningLineRenderer", Line(prefab, "Flash Warning Line"), "audioSource", audio.AddComponent<AudioSource>(), "loopAudioSource", Audio("Loop Audio", prefab.transform),
				"activationClip", new AudioClip(), "buildupClip", new AudioClip(), "flashClip", new AudioClip(),
				"pipeJunctionCheckLayerMask", (LayerMask)LayerMask.GetMask("Default"), "pipeCheckLayerMask", (LayerMask)Walls));
			return prefab;
		}

		/// <summary>
		/// Each Pipe and PipeJunction call builds its own representation prefab, so the two never
		/// share one.
		/// </summary>
		static GameObject PipeCat()
		{
			GameObject prefab = Prefab("Pipe Cat Representation");
			GameObject face = Obj("Face", prefab.transform);
			SpriteRenderer eyes = Sprite("Eyes", face.transform);
			Expressions(face);
			Particles(prefab, "Liquid Particles");
			Particles(prefab, "Splash Particles");
			Col<CircleCollider2D>(prefab, true);
			prefab.Add<PipeCatRepresentation>("faceSprites", new[] { eyes }, "materials", new Material[0], "audioSource", prefab.AddComponent<AudioSource>());
			return prefab;
		}

		public static GameObject PipeJunction()
		{
			GameObject prefab = ItemPrefab("Pipe Junction");
			Sprite("Sprite", prefab.transform);
			Col<BoxCollider2D>(prefab);
			// The four connection lines are passed in Up, Down, Left, Right order.
			LineRenderer[] lines = { Line(prefab, "Up"), Line(prefab, "Down"), Line(prefab, "Left"), Line(prefab, "Right") };
			prefab.Add<PipeJunction>("pipeCatRepresentationPrefab", PipeCat(), "pipeEndPointCheckLayerMask", (LayerMask)Walls, "pipeConnectionVisualizations", lines);
			return prefab;
		}

		public static GameObject PipeEnemy()
		{
			GameObject prefab = ItemPrefab("Pipe Enemy");
			GameObject enemy = Obj("Pipe Enemy", prefab.transform);
			Sprite("Sprite", enemy.transform);
			enemy.AddComponent<Rigidbody2D>();
			Col<CircleCollider2D>(enemy, false, "Damage");
			enemy.AddComponent<PipeEnemy>();
			return prefab;
		}

		public static GameObject HookshotWall()
		{
			GameObject prefab = ItemPrefab("Hookshot Wall");
			prefab.layer = LayerMask.NameToLayer("Static Environment");
			EdgeCollider2D wall = Col<EdgeCollider2D>(prefab);
			Shape shape = LineShape(prefab, wall);
			GameObject target = Obj("Hookshot Wall Dash Target", prefab.transform);
			target.layer = LayerMask.NameToLayer("Static Environment");
			// The dash target is scaled to 0.2 and its collider radius is 5, so the radius works
			// out to 1 relative to the prefab's own scale.
			target.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			R<SpriteRenderer>(target);
			Transform[] targetSprites = { Sprite("Ring", target.transform).transform, Sprite("Dot", target.transform).transform };
			Col<CircleCollider2D>(target).radius = 5f;
			// inactiveColor is clear, and hookshotLayers holds only the Hookshot layer bit. The
			// Shape is both saved and handed to HookshotWall as its shape.
			Saved(prefab, shape, prefab.Add<HookshotWall>("activeColor", Color.white, "almostActiveColor", Color.gray, "inactiveColor", Color.clear, "shape", shape,
				"dashTarget", target, "dashTargetSpriteTransforms", targetSprites, "wallCollider", wall, "wallLines", new[] { Line(prefab, "Wall Line") },
				"flashLine", Line(prefab, "Flash Line"), "hookshotLayers", (LayerMask)(1 << HookshotLayer), "playerLayers", (LayerMask)Cats));
			return prefab;
		}

		public static GameObject HookshotItemLine()
		{
			GameObject prefab = ItemPrefab("Hookshot Item Line");
			EdgeCollider2D edge = Col<EdgeCollider2D>(prefab, true);
			// The edge collider is a trigger, listed in componentsToDisableInPlayMode, and also
			// passed to LineShape as the shape's edge.
			prefab.Add<Item>("componentsToDisableInPlayMode", new Component[] { edge });
			Shape shape = LineShape(prefab, edge);
			GameObject indicator = Prefab("Movement Indicator");
			indicator.AddComponent<AudioSource>();
			SpriteRenderer ring = Sprite("Ring", indicator.transform);
			Sprite("Arrow", ring.transform);
			ring.gameObject.AddComponent<Spinner>();
			GameObject returnIndicator = Prefab("Return Indicator");
			Sprite("Sprite", returnIndicator.transform).gameObject.AddComponent<SimpleScaleAnimation>();
			// The movement and return indicators are new prefabs per call. The ring spins and the
			// return sprite plays a SimpleScaleAnimation.
			Saved(prefab, shape, prefab.Add<HookshotItemLine>("movementIndicatorPrefab", indicator, "returnIndicatorPrefab", returnIndicator));
			return prefab;
		}

		public static GameObject HookshotBlock(string name)
		{
			GameObject prefab = ItemPrefab(name);
			prefab.layer = LayerMask.NameToLayer("Static Environment");
			Sprite("Sprite", prefab.transform);
			foreach (string side in new[] { "Left Target", "Right Target" })
			{
				GameObject t = Obj(side, prefab.transform);
				t.layer = LayerMask.NameToLayer("Static Environment");
				// The first letter of the name picks the side: Left Target sits at x = -0.6 and
				// Right Target at +0.6.
				t.transform.localPosition = new Vector3(side[0] == 'L' ? -0.6f : 0.6f, 0f, 0f);
				Sprite("Sprite", t.transform);
				// Each target gets its own solid collider, passed to HookshotItemTarget with the
				// Hookshot layer bit and the Cats mask.
				t.Add<HookshotItemTarget>("collider", Col<BoxCollider2D>(t), "hookshotLayers", (LayerMask)(1 << HookshotLayer), "playerLayers", (LayerMask)Cats);
			}
			Col<BoxCollider2D>(prefab);
			return prefab;
		}

		public static GameObject Grabber()
		{
			GameObject prefab = ItemPrefab("Grabber");
			Sprite("Sprite", prefab.transform);
			Col<CircleCollider2D>(prefab, true);
			GameObject hand = Obj("Hand", prefab.transform);
			Sprite("Sprite", hand.transform);
			// The grabber detects items on the Default layer and checks line of sight against
			// Walls. Its arm is a LineRenderer child.
			prefab.Add<Grabber>("hand", hand, "audioSource", prefab.AddComponent<AudioSource>(), "lineRenderer", Line(prefab, "Arm"),
				"itemDetectionMask", (LayerMask)LayerMask.GetMask("Default"), "lineOfSightMask", (LayerMask)Walls);
			return prefab;
		}
	}
}
