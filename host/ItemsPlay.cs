/*
 * Builds the play-mode item prefabs in code and registers a builder for each item id. Most
 * builders create a root object, add sprites and colliders, and attach the item's behaviour
 * component with named values. They finish through PlayItem, which adds an Item holding the listed
 * components as additionalComponents. Shaped items start from PlayShape, which adds the Shape, an
 * outline LineRenderer child named "Line", point and point-adder prefabs, and either an edge
 * collider or a polygon collider with a mesh. Builders that look up the PolygonCollider2D or the
 * "Line" child depend on that setup.
 */
using PolyMap;
using StoryBox;
using TutorialSystem;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>Play items: 1 toggle-platform shape, 6 light crate, 14 floating platform, 15 dash target, 16 breakable item, 17 spore, 20 toggle platform,
	/// 21 falling block, 22 hidden platform, 23 and 48 buttons, 24 jump pad, 25 the tract (MovingItemLine), 26 orbit, 27 story box trigger,
	/// 28 tutorial shape, 29 viewport hint, 53 two-point line.</summary>
	public static partial class Items
	{
		/// <summary>
		/// Bitmask of layers 8, 10 and 14: 256 + 1024 + 16384 = 17664. It is passed to every
		/// check-mask value below (playerCheckLayerMask, triggerLayers, catLayer, objectCheckMask
		/// and the like), so changing it changes what all of those items react to.
		/// </summary>
		const int CatLayers = 1 << 8 | 1 << 10 | 1 << 14;

		/// <summary>
		/// Each Register call pairs an item id with a lambda that builds that item's prefab.
		/// </summary>
		static partial void RegisterPlayItems()
		{
			Register(1, () =>
			{
				// The block is the repeatObject handed to PlayShape. Its collider child sits on
				// layer 9 and carries PassCollisionToTogglePlatform, while the TogglePlatform,
				// starting active, sits on the shape root.
				GameObject block = Prefab("Toggle Platform Block");
				Obj("Sprite", block.transform).Add<SpriteRenderer>();
				GameObject hit = Obj("Collider", block.transform);
				hit.layer = 9;
				hit.Add<BoxCollider2D>();
				hit.Add<PassCollisionToTogglePlatform>();
				GameObject prefab = PlayShape("Toggle Platform Shape", false, block);
				return PlayItem(prefab, prefab.GetComponent<Shape>(), prefab.Add<TogglePlatform>("active", true));
			});
			Register(6, () =>
			{
				GameObject prefab = Prefab("Light Crate");
				prefab.layer = 9;
				prefab.Add<SpriteRenderer>();
				prefab.Add<BoxCollider2D>();
				// The beams prefab is a separate root object, not a child of the crate, and is
				// handed to LightCrate as beamsPrefab.
				GameObject beams = Prefab("Light Crate Beams");
				beams.Add<SpriteRenderer>();
				beams.Add<SelfDestruct>();
				return PlayItem(prefab, prefab.Add<LightCrate>("explosionPrefab", HazardParts.Explosion(), "beamsPrefab", beams));
			});
			Register(14, () =>
			{
				GameObject prefab = Prefab("Floating Platform");
				prefab.layer = 9;
				prefab.Add<SpriteRenderer>();
				prefab.Add<BoxCollider2D>();
				Rigidbody2D rb = prefab.Add<Rigidbody2D>();
				// The body keeps the default dynamic type but cannot rotate. The same Rigidbody2D
				// is passed to FloatingPlatform as rb.
				rb.constraints = RigidbodyConstraints2D.FreezeRotation;
				return PlayItem(prefab, prefab.Add<FloatingPlatform>("rb", rb));
			});
			Register(15, () =>
			{
				GameObject prefab = Prefab("Dash Target");
				// Unity throws when a tag that is not defined in the project is assigned, so this
				// builder needs the "Dash Target" tag to exist.
				prefab.tag = "Dash Target";
				prefab.Add<SpriteRenderer>();
				prefab.Add<CircleCollider2D>().isTrigger = true;
				return PlayItem(prefab, prefab.Add<DashTarget>("lineRenderer", Obj("Line", prefab.transform).Add<LineRenderer>()));
			});
			Register(16, () =>
			{
				GameObject prefab = Prefab("Breakable Item");
				prefab.layer = 9;
				Obj("Sprite", prefab.transform).Add<SpriteRenderer>();
				prefab.Add<BoxCollider2D>();
				// A static body keeps the item fixed in place while its collider still has a
				// Rigidbody2D.
				prefab.Add<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
				return PlayItem(prefab, prefab.Add<BreakableItem>("collisionCheckLayers", CatLayers));
			});
			Register(17, () =>
			{
				GameObject prefab = Prefab("Spore");
				GameObject sprite = Obj("Sprite", prefab.transform);
				sprite.Add<VisibilityChild>();
				prefab.Add<CircleCollider2D>();
				// The second CircleCollider2D, from AddComponent, is the trigger; the first one
				// stays solid.
				prefab.AddComponent<CircleCollider2D>().isTrigger = true;
				Rigidbody2D rb = prefab.Add<Rigidbody2D>();
				rb.gravityScale = 0;
				prefab.Add<AudioSource>();
				// The sprite child serves as spriteTransform and is also the parent of the Glow
				// renderer. The agitation colours run from white at minimum to red at maximum.
				return PlayItem(prefab, prefab.Add<Spore>("rigidbody", rb, "spriteTransform", sprite.transform, "mainSprite", sprite.Add<SpriteRenderer>(),
					"glowSprite", Obj("Glow", sprite.transform).Add<SpriteRenderer>(), "sporeExplosion", SporeExplosion(), "playerCheckLayerMask", CatLayers,
					"maxAgitationColor", Color.red, "minAgitationColor", Color.white, "wakeUpSound", new AudioClip(), "hitSound", new AudioClip()));
			});
			Register(20, () =>
			{
				GameObject prefab = Prefab("Toggle Platform");
				prefab.layer = 9;
				prefab.Add<SpriteRenderer>();
				prefab.Add<BoxCollider2D>();
				return PlayItem(prefab, prefab.Add<TogglePlatform>("active", true));
			});
			Register(21, () =>
			{
				GameObject prefab = Prefab("Falling Block");
				// The sprite and the solid layer 9 collider live on children. The root's editor
				// trigger is listed in componentsToDisableInPlayMode.
				Transform sprite = Obj("Sprite", prefab.transform).transform;
				sprite.gameObject.Add<SpriteRenderer>();
				GameObject collider = Obj("Falling Block Collider", prefab.transform);
				collider.layer = 9;
				collider.Add<BoxCollider2D>();
				prefab.Add<Rigidbody2D>();
				prefab.Add<AudioSource>();
				prefab.Add<Item>("componentsToDisableInPlayMode", new Component[] { EditorCollider<BoxCollider2D>(prefab) });
				// Ground and ceiling checks use 1 << 9 = 512, the same layer the collider child is
				// put on, while the player check uses CatLayers.
				return PlayItem(prefab, prefab.Add<FallingBlock>("groundHitParticleEffect", Prefab("Falling Block Hit Particles"), "spriteTransform", sprite,
					"playerCheckLayerMask", CatLayers, "groundCheckLayerMask", 1 << 9, "ceilingCheckLayerMask", 1 << 9, "shakeSound", new AudioClip(), "hitSound", new AudioClip()));
			});
			Register(22, () =>
			{
				// Polygon mode gives this root the PolygonCollider2D and MeshRenderer that
				// ColliderOptimizer and HiddenPlatform read below.
				GameObject prefab = PlayShape("Hidden Platform", false, null);
				prefab.Add<ColliderOptimizer>("polyCollider", prefab.GetComponent<PolygonCollider2D>(), "edgeCollider", prefab.Add<EdgeCollider2D>(), "edgeColliderUsePolyColliderPath", true);
				GameObject scroll = Obj("Scroll", prefab.transform);
				// The Scroll child gets its own MeshRenderer; the GetComponent<MeshRenderer> call
				// below returns the root's renderer from PlayShape, not this one.
				scroll.Add<MeshRenderer>().sharedMaterial = new Material((Shader)null);
				scroll.Add<ScrollTexture>();
				return PlayItem(prefab, prefab.GetComponent<Shape>(), prefab.Add<HiddenPlatform>("polyCollider", prefab.GetComponent<PolygonCollider2D>(),
					"edgeCollider", prefab.Add<EdgeCollider2D>(), "meshRenderer", prefab.GetComponent<MeshRenderer>()));
			});
			// Both button ids share PlayButton and differ only in the prefab name.
			Register(23, () => PlayButton("Button"));
			Register(48, () => PlayButton("Prophecy Button"));
			Register(24, () =>
			{
				GameObject prefab = Prefab("Jump Pad");
				prefab.Add<SpriteRenderer>();
				prefab.Add<Item>("componentsToDisableInPlayMode", new Component[] { EditorCollider<BoxCollider2D>(prefab) });
				// The root trigger is disabled in play mode. Jumper's object checks use CatLayers
				// with companionLayer 0.
				return PlayItem(prefab, prefab.Add<Jumper>("audioSource", prefab.Add<AudioSource>(), "objectCheckMask", CatLayers, "companionLayer", 0));
			});
			Register(25, () =>
			{
				// The indicator is built as its own root and handed to MovingItemLine as
				// movementIndicatorPrefab.
				GameObject indicator = Prefab("Movement Indicator");
				indicator.Add<AudioSource>();
				GameObject spin = Obj("Spinner", indicator.transform);
				spin.Add<SpriteRenderer>();
				spin.Add<Spinner>();
				spin.Add<SimpleScaleAnimation>();
				// Line mode gives the tract an EdgeCollider2D instead of a polygon. The
				// Find("Line") call below relies on the child PlayShape names "Line"; if that name
				// changes, Find returns null and GetComponent throws.
				GameObject prefab = PlayShape("Tract", true, null);
				GameObject guide = Obj("Editor Guide", prefab.transform);
				MovingItemLine line = prefab.Add<MovingItemLine>("movementIndicatorPrefab", indicator, "playerLayerMask", CatLayers,
					"playModeLineRenderer", prefab.transform.Find("Line").GetComponent<LineRenderer>(), "editorGuideLineRenderer", guide.Add<LineRenderer>(), "editorGuideParticleSystem", GuideParticles());
				return PlayItem(prefab, prefab.GetComponent<Shape>(), line);
			});
			Register(26, () =>
			{
				GameObject prefab = Prefab("Orbit");
				prefab.Add<SpriteRenderer>();
				prefab.Add<Item>("componentsToDisableInPlayMode", new Component[] { EditorCollider<CircleCollider2D>(prefab) });
				GameObject lineRenderer = Prefab("Orbit Line");
				lineRenderer.Add<LineRenderer>();
				// An empty child, passed as editorGuideParticles; the orbit line is a separate
				// prefab given as lineRendererPrefab.
				GameObject particles = Obj("Editor Guide Particles", prefab.transform);
				return PlayItem(prefab, prefab.Add<ItemOrbit>("audioSource", prefab.Add<AudioSource>(), "lineRendererPrefab", lineRenderer,
					"editorGuideSprite", Obj("Editor Guide", prefab.transform).Add<SpriteRenderer>(), "editorGuideParticles", particles));
			});
			Register(27, () =>
			{
				GameObject prefab = Prefab("Story Box Trigger");
				prefab.Add<BoxCollider2D>().isTrigger = true;
				return PlayItem(prefab, prefab.Add<StoryBoxTrigger>("autoConnectBox", true, "triggerLayers", CatLayers));
			});
			Register(28, () =>
			{
				GameObject prefab = PlayShape("Tutorial Shape", false, null);
				// The polygon collider from PlayShape is made a trigger, so the tutorial shape
				// does not block movement.
				prefab.GetComponent<PolygonCollider2D>().isTrigger = true;
				return PlayItem(prefab, prefab.GetComponent<Shape>(), prefab.Add<TutorialShape>("tutorialCanvasPrefab", Guides.TutorialCanvas()));
			});
			Register(29, () =>
			{
				GameObject hint = Prefab("Viewport Hint Arrow");
				hint.Add<SpriteRenderer>();
				GameObject arrow = Obj("Arrow", hint.transform);
				arrow.Add<SpriteRenderer>();
				// The arrow loops toward endPosition (0, 0.5, 0) and back: the curve is 0 at time
				// 0, 1 at 0.5 and 0 again at 1.
				arrow.Add<PositionAnimation>("endPosition", new Vector3(0, 0.5f, 0), "getStartPositionOnAwake", true, "loop", true,
					"animationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)));
				GameObject point = Prefab("Viewport Hint Static Point");
				point.Add<CircleCollider2D>();
				GameObject marker = Obj("Marker", point.transform);
				Obj("Point", marker.transform).Add<SpriteRenderer>();
				Obj("Connection", marker.transform).Add<SpriteRenderer>();
				point.Add<ViewportHintStaticPoint>();
				GameObject prefab = PlayShape("Viewport Hint", false, null);
				prefab.GetComponent<PolygonCollider2D>().isTrigger = true;
				// The Shape goes both into the Item's components and into ViewportHint's shape
				// value.
				return PlayItem(prefab, prefab.GetComponent<Shape>(), prefab.Add<ViewportHint>("hintPrefab", hint, "staticPointPrefab", point,
					"shape", prefab.GetComponent<Shape>(), "connectionIndicationLineRenderer", Obj("Connection", prefab.transform).Add<LineRenderer>()));
			});
			Register(53, () =>
			{
				GameObject prefab = PlayShape("Line Platform", true, null);
				// maximumPointAmount 2 keeps this line shape to two points.
				prefab.GetComponent<Shape>().Set("maximumPointAmount", 2);
				return PlayItem(prefab, prefab.GetComponent<Shape>());
			});
		}

		/// <summary>
		/// Adds the Item carrying the given components as additionalComponents, in the order the
		/// caller passes them, and returns the same prefab so a builder can end with return
		/// PlayItem(...).
		/// </summary>
		static GameObject PlayItem(GameObject prefab, params Component[] saved)
		{
			prefab.Add<Item>("additionalComponents", saved);
			return prefab;
		}

		/// <summary>
		/// Builds either button: a timer indicator sprite and a connection LineRenderer whose width
		/// animates between 0.1 and 0.2 at speed 4. All of them are handed to InteractableButton,
		/// with catLayer set to CatLayers.
		/// </summary>
		static GameObject PlayButton(string name)
		{
			GameObject prefab = Prefab(name);
			prefab.Add<SpriteRenderer>();
			prefab.Add<BoxCollider2D>();
			SpriteRenderer timer = Obj("Timer Indicator", prefab.transform).Add<SpriteRenderer>();
			timer.sharedMaterial = new Material((Shader)null);
			LineRenderer connection = Obj("Connection", prefab.transform).Add<LineRenderer>();
			connection.gameObject.Add<SimpleWidthAnimation>("lineRenderer", connection, "startWidth", 0.1f, "endWidth", 0.2f, "speed", 4f);
			return PlayItem(prefab, prefab.Add<InteractableButton>("companionLayer", 0, "catLayer", CatLayers, "audioSource", prefab.Add<AudioSource>(),
				"timerIndicator", timer, "defaultClip", new AudioClip(), "timerClip", new AudioClip(),
				"connectionIndicationLineRenderer", connection));
		}

		/// <summary>
		/// Particle holder handed to the tract as editorGuideParticleSystem.
		/// </summary>
		static GameObject GuideParticles()
		{
			GameObject prefab = Prefab("Guide Particles");
			prefab.Add<ParticleSystem>();
			return prefab;
		}

		/// <summary>
		/// The pitch is drawn between 0.8 and 1.2. The flash lerps toward Color.clear over 0.5, and
		/// ToggleComponentTimer toggles that ColorLerper at 0.6, just after the fade's duration.
		/// </summary>
		static GameObject SporeExplosion()
		{
			GameObject prefab = Prefab("Spore Explosion");
			prefab.Add<AudioSource>();
			prefab.Add<RandomAudioPitch>("minPitch", 0.8f, "maxPitch", 1.2f);
			GameObject flash = Obj("Flash", prefab.transform);
			ColorLerper lerper = flash.Add<ColorLerper>("spriteRenderer", flash.Add<SpriteRenderer>(), "endColor", Color.clear, "duration", 0.5f);
			prefab.Add<ToggleComponentTimer>("componentsToToggle", new Component[] { lerper }, "timer", 0.6f);
			return prefab;
		}

		/// <summary>
		/// Only the polygon branch adds a PolygonCollider2D and MeshFilter; the line branch adds an
		/// EdgeCollider2D instead. Every builder that calls GetComponent&lt;PolygonCollider2D&gt;
		/// on the result therefore passes lineMode false.
		/// </summary>
		static GameObject PlayShape(string name, bool lineMode, GameObject repeatObject)
		{
			GameObject point = Prefab("Point");
			point.Add<SpriteRenderer>();
			point.Add<Point>();
			GameObject adder = Prefab("Point Adder");
			adder.Add<SpriteRenderer>();
			adder.Add<CircleCollider2D>();
			adder.Add<PointAdder>();
			GameObject prefab = Prefab(name);
			// The root starts on layer 9; the water shape builder reassigns it afterwards.
			prefab.layer = 9;
			LineRenderer line = Obj("Line", prefab.transform).Add<LineRenderer>();
			if (lineMode)
				prefab.Add<Shape>("lineMode", true, "edgeColliders", new[] { prefab.Add<EdgeCollider2D>() }, "lineRenderers", new[] { line },
					"pointPrefab", point, "pointAdderPrefab", adder);
			else
				prefab.Add<Shape>("polyColliders", new[] { prefab.Add<PolygonCollider2D>() }, "lineRenderers", new[] { line },
					"meshFilters", new[] { prefab.Add<MeshFilter>() }, "repeatObject", repeatObject, "pointPrefab", point, "pointAdderPrefab", adder);
			// Added after the branch, so both modes get a MeshRenderer.
			prefab.Add<MeshRenderer>();
			// pointData starts as an empty list rather than null.
			prefab.GetComponent<Shape>().pointData = new System.Collections.Generic.List<Point.StorableData>();
			return prefab;
		}
	}
}
