/*
 * Builds the cat and its prefabs in code. Build takes the scene object named Cat, and Npc takes a
 * prefab; both go through Equip, which differs only on the npc flag. Equip first makes the shared
 * materials and face prefabs, then the part manager and metaball objects, then the ice block,
 * companion, hookshot, light and other prefabs that CatControls is handed, and adds CatControls
 * last with all of them. The player branch ends with PlayerActor. The NPC branch instead adds
 * pathfinding, collision and a metaball camera with its own render textures.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cat;
using Cinemachine;
using DOOFUS;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>The player's cat as the game scene holds it: "Cat" with its controls, health and parts, and the NPC cat prefab.</summary>
	public static class Cat
	{
		/// <summary>
		/// Layer of the companion body, also passed as the one-bit mask 1 &lt;&lt; 15 for
		/// companionReturnCheckLayerMask, so that mask holds no other layer.
		/// </summary>
		public const int CompanionLayer = 15;
		/// <summary>
		/// Every layer except 2, 5, 8, 10, 11, 14, 22, 24, 26 and 27. It leaves out layer 8 of the
		/// cat parts, layer 11 of the hookshot and the four layers used by the NPC metaball colour
		/// masks. It keeps 15 and 16, so the ice-block masks subtract 16 themselves.
		/// </summary>
		public static readonly int Environment = ~((1 << 2) | (1 << 5) | (1 << 8) | (1 << 10) | (1 << 11) | (1 << 14) | (1 << 22) | (1 << 24) | (1 << 26) | (1 << 27));
		/// <summary>
		/// Tints shared by the coloured face prefabs and the matching CharacterSwitcher
		/// configurations, so each colour's features and configuration agree.
		/// </summary>
		static readonly Color Red = new Color(0.922f, 0.060707822f, 0f), Green = new Color(0.3988441f, 0.81960785f, 0.32046664f), Blue = new Color(0.15511504f, 0.3268496f, 0.626f);

		public static GameObject Build()
		{
			// Only the player's cat comes from Obj; passing false keeps the root AudioSource, the
			// Player tag on parts and PlayerActor.
			GameObject cat = Obj("Cat");
			Equip(cat, false);
			return cat;
		}

		/// <summary>The NPC cat that NPCSpawnpoint instantiates.</summary>
		public static GameObject Npc()
		{
			// Same setup as Build with npc true: no root AudioSource, untagged parts, and the NPC
			// components in place of PlayerActor.
			GameObject npc = Prefab("NPC Cat");
			Equip(npc, true);
			return npc;
		}

		/// <summary>
		/// Order matters wherever one object is handed to another. The part manager exists before
		/// MoveToCatCenter receives it, and every prefab passed to CatControls is built before that
		/// call.
		/// </summary>
		static void Equip(GameObject cat, bool npc)
		{
			Transform t = cat.transform;
			// NPC cats get no root AudioSource, so CatControls receives null here and gets
			// audioSourceNPCPrefab as well.
			AudioSource audio = npc ? null : cat.Add<AudioSource>();
			// All three are made with a null shader. liquidMaterial is shared by the part manager
			// and the metaball plane's renderer; particleMaterial is shared by both liquid effects
			// and CatControls.
			Material liquidMaterial = new Material((Shader)null), particleMaterial = new Material((Shader)null), trailMaterial = new Material((Shader)null);
			// liquid builds only the first three face features (eyes, nose, mouth). The same
			// liquid and tail prefabs are reused by all four character configurations.
			GameObject normal = Features("Cat Features", Color.white, 6), liquid = Features("Cat Liquid Features", Color.white, 3), tail = Tail("Cat Secondary Features");
			GameObject red = Features("Red Cat Features", Red, 6), green = Features("Green Cat Features", Green, 6), blue = Features("Blue Cat Features", Blue, 6);
			// Both are children of the cat; the metaball camera's Camera is disabled right after
			// it is added.
			GameObject metaballCamera = Obj("Metaball Camera", t), metaballPlane = Obj("Metaball Plane", t);

			cat.Add<CatHealth>("healthAudio", Audio("Health Audio Source", t), "damageClips", new[] { new AudioClip(), new AudioClip() }, "deathClip", new AudioClip());
			cat.Add<CatCollision>("catGroundHitAudioSource", Audio("Ground Hit Audio Source", t), "staticEnvironmentLayer", 1 << 9,
				"bottomRaycastLayerMask", Environment, "sideRaycastLayerMask", Environment);
			CatPartManager parts = cat.Add<CatPartManager>("partPrefab", Part(npc), "regularPartTexture", new Sprite(), "noMetaballsPartTexture", new Sprite(),
				"normalFeaturesPrefab", normal, "normalSecondaryFeaturesPrefab", tail, "redNormalFeaturesPrefab", red, "greenNormalFeaturesPrefab", green,
				"blueNormalFeaturesPrefab", blue, "liquidFeaturesPrefab", liquid, "liquidSecondaryFeaturesPrefab", Tail("Cat Liquid Secondary Features"),
				"floatFeaturesPrefab", Features("Cat Float Features", Color.white, 6), "floatSecondaryFeaturesPrefab", Tail("Cat Float Secondary Features"),
				"metaballCamera", metaballCamera, "metaballPlane", metaballPlane, "liquidMaterial", liquidMaterial,
				"liquidIdleEffect", Effect("Liquid Idle Effect", particleMaterial, false), "liquidActiveEffect", Effect("Liquid Splash Effect", particleMaterial, true),
				"climbingEffect", ClimbingEffect(), "climbingEffectMaterial", new Material((Shader)null));
			metaballCamera.Add<Camera>().enabled = false;
			metaballCamera.Add<CatMetaballCamera>();
			metaballPlane.Add<MeshRenderer>().sharedMaterial = liquidMaterial;
			// The plane's mover gets the part manager created just above.
			metaballPlane.Add<MoveToCatCenter>("catPartManager", parts);

			// Ice block prefab on layer 16 with a gravity scale of 20. Its wall, ground-lock and
			// alignment masks drop layer 16 from Environment, so they ignore the layer the block
			// itself is on.
			GameObject ice = Prefab("Cat Ice Block");
			Obj("Cat Ice Block Indicator", ice.transform).Add<SpriteRenderer>();
			SpriteRenderer iceSprite = Obj("Cat Ice Block Sprite", ice.transform).Add<SpriteRenderer>();
			GameObject decorations = Obj("Cat Ice Block Decorations", ice.transform);
			Obj("Cat Ice Block Distortion Sprite", ice.transform).Add<SpriteRenderer>();
			ParticleSystem iceParticles = Obj("Cat Ice Block Particles", ice.transform).Add<ParticleSystem>();
			CinemachineVirtualCamera iceCamera = Obj("Cat Ice Block Virtual Camera", ice.transform).Add<CinemachineVirtualCamera>();
			ice.layer = 16;
			ice.Add<Rigidbody2D>().gravityScale = 20f;
			ice.Add<BoxCollider2D>();
			ice.Add<IceBlock>("mainSprite", iceSprite, "decorationSpriteParent", decorations, "movementParticles", iceParticles, "virtualCamera", iceCamera,
				"loopAudioSource", Audio("Loop Audio Source", ice.transform), "oneShotAudioSource", Audio("One Shot Audio Source", ice.transform),
				"spawnClip", new AudioClip(), "destroyClip", new AudioClip(), "waterLayers", (1 << 4) | (1 << 13), "wallCheckLayers", Environment & ~(1 << 16),
				"groundLockLayers", Environment & ~(1 << 16), "alignmentLayers", Environment & ~(1 << 16), "wallStuckCheckLayers", 1 << 9);

			// The companion body goes on CompanionLayer, matching the mask CatControls gets for
			// its companion return check; its virtual camera starts disabled.
			GameObject companion = Prefab("Cat Companion");
			GameObject companionBody = Obj("Companion", companion.transform);
			CinemachineVirtualCamera companionCamera = Obj("Companion Virtual Camera", companion.transform).Add<CinemachineVirtualCamera>();
			companionCamera.enabled = false;
			companionBody.layer = CompanionLayer;
			companionBody.Add<SpriteRenderer>();
			companionBody.Add<Rigidbody2D>().gravityScale = 5f;
			companionBody.Add<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
			companionBody.Add<Companion>("virtualCamera", companionCamera);

			// The hookshot sits on layer 11, which Environment excludes, so its surfaceLayers mask
			// never contains its own layer; its collider is a trigger.
			GameObject hookshot = Prefab("Cat Hookshot");
			Transform hookshotTail = Obj("Hookshot Tail", hookshot.transform).transform;
			hookshotTail.gameObject.Add<SpriteRenderer>();
			hookshot.layer = 11;
			hookshot.Add<CircleCollider2D>().isTrigger = true;
			hookshot.Add<Hookshot>("lineRenderer", hookshot.Add<LineRenderer>(), "tailSpriteParent", hookshotTail, "surfaceLayers", Environment);

			GameObject light = Prefab("Cat Light");
			light.Add<SpriteRenderer>();
			light.Add<CircleCollider2D>().isTrigger = true;
			light.Add<CatLight>();

			GameObject freezeArea = Prefab("Turbo Freeze Area");
			freezeArea.Add<SpriteRenderer>();
			freezeArea.Add<BoxCollider2D>().isTrigger = true;
			freezeArea.Add<TurboFreezeArea>("layerMask", Environment);

			GameObject stateSwitch = Prefab("State Switch Effect");
			stateSwitch.Add<ParticleSystem>();
			stateSwitch.Add<SelfDestruct>();

			GameObject npcAudio = Prefab("NPC Audio Source");
			npcAudio.Add<AudioSource>();

			GameObject dashCooldown = Sprite("Dash Cooldown Visualizer").gameObject;
			dashCooldown.Add<DashCooldownVisualizer>();

			// playerControlled is the inverse of npc. dashLayerMask ~0 sets every bit, unlike the
			// other checks that use Environment or single layers.
			cat.Add<CatControls>("playerControlled", !npc, "liquidOneShots", new[] { new AudioClip(), new AudioClip() }, "jumpSFX", new AudioClip(),
				"audioSource", audio, "audioSourceNPCPrefab", npcAudio, "liquidLoopAudioSource", Audio("Liquid Loop Audio Source", t),
				"liquidOneShotAudioSource", Audio("Liquid One Shot Audio Source", t), "oneShotAudioSource", Audio("One Shot Audio Source", t),
				"floatClip", new AudioClip(), "hookshotClip", new AudioClip(), "iceSpawnFailClip", new AudioClip(),
				"bottomRaycastLayerMask", Environment, "dashLayerMask", ~0, "dashLOSCheckLayerMask", Environment, "companionReturnCheckLayerMask", 1 << CompanionLayer,
				"floatGrateSplitCheckLayerMask", 1 << 9, "catPartSpawnYCheckLayerMask", Environment, "catIcePrefabSpawnCheckLayerMask", Environment & ~(1 << 16),
				"dashCooldownVisualizerPrefab", dashCooldown,
				"turboFreezeAreaIndicatorPrefab", Sprite("Turbo Freeze Area Indicator").gameObject, "turboFreezeAreaPrefab", freezeArea,
				"companionPrefab", companion, "catHookshotPrefab", hookshot, "stateSwitchEffect", stateSwitch,
				"liquidParticleMaterial", particleMaterial, "liquidTrailMaterial", trailMaterial,
				"directionGuideArrowPrefab", Sprite("Direction Guide Arrow").gameObject, "catLightPrefab", light, "catIcePrefab", ice);

			// Each configuration pairs a tint with its face prefab; the liquid and tail prefabs
			// are shared, and only the default uses the white features.
			cat.Add<CharacterSwitcher>("defaultCharacterConfiguration", Config(Color.white, normal, liquid, tail),
				"redCharacterConfiguration", Config(Red, red, liquid, tail), "greenCharacterConfiguration", Config(Green, green, liquid, tail),
				"blueCharacterConfiguration", Config(Blue, blue, liquid, tail));
			cat.Add<PickupItemCarry>();
			// The player path stops here after PickupItemCarry, so none of the NPC components
			// below are added.
			if (!npc)
			{
				cat.Add<PlayerActor>();
				return;
			}
			cat.Add<NPCPathfinder>();
			// Checks only layer 9, the same single layer used for staticEnvironmentLayer and the
			// grate and wall-stuck masks.
			cat.Add<NPCCollision>("layerMask", 1 << 9);
			// The NPC camera renders into its own texture and holds a plane child.
			GameObject npcCamera = Obj("NPC Metaball Camera", t);
			npcCamera.Add<Camera>().targetTexture = Texture();
			Obj("NPC Metaball Plane", npcCamera.transform).Add<MeshRenderer>();
			// One layer, target texture and null-shader material per colour. The four layers 26,
			// 24, 27 and 22 are among those Environment leaves out.
			cat.Add<NPCMetaballCamera>("redLayerMask", 1 << 26, "greenLayerMask", 1 << 24, "blueLayerMask", 1 << 27, "purpleLayerMask", 1 << 22,
				"redTargetTexture", Texture(), "greenTargetTexture", Texture(), "blueTargetTexture", Texture(), "purpleTargetTexture", Texture(),
				"redMaterial", new Material((Shader)null), "greenMaterial", new Material((Shader)null), "blueMaterial", new Material((Shader)null), "purpleMaterial", new Material((Shader)null));
		}

		/// <summary>
		/// Each call makes a new 64 by 64 texture, so the NPC camera and the four colour targets
		/// never share one.
		/// </summary>
		static RenderTexture Texture() => new RenderTexture(new RenderTextureDescriptor(64, 64));

		static CharacterConfiguration Config(Color color, GameObject features, GameObject liquid, GameObject secondary) =>
			new CharacterConfiguration { color = color, featuresPrefab = features, liquidFeaturesPrefab = liquid, secondaryFeaturesPrefab = secondary };

		/// <summary>
		/// Part prefab for CatPartManager: layer 8, the Player tag only for the player's cat, a
		/// 0.22-radius circle collider, a DistanceJoint2D, and a sprite child with a dynamic
		/// scaler.
		/// </summary>
		static GameObject Part(bool npc)
		{
			GameObject part = Prefab("Cat Part");
			if (!npc) part.tag = "Player";
			part.layer = 8;
			GameObject sprite = Obj("Cat Part Sprite", part.transform);
			sprite.Add<SpriteRenderer>();
			sprite.Add<CatPartDynamicScaler>();
			part.Add<Rigidbody2D>();
			part.Add<CircleCollider2D>().radius = 0.22f;
			part.Add<DistanceJoint2D>();
			part.Add<CatPart>();
			return part;
		}

		/// <summary>
		/// count takes entries of names from the front: 6 gives the full face and 3 gives only
		/// eyes, nose and mouth. count must stay at 6 or below to index names.
		/// </summary>
		static GameObject Features(string name, Color fill, int count)
		{
			string[] names = { "Cat Eyes", "Cat Nose", "Cat Mouth", "Cat Ear Left", "Cat Ear Right", "Cat Ear Fill" };
			GameObject prefab = Prefab(name);
			for (int i = 0; i < count; i++)
			{
				GameObject feature = Obj(names[i], prefab.transform);
				// The first three features stay white; ears and ear fill take the tint and get
				// per-character CatFeature settings.
				feature.Add<SpriteRenderer>().color = i < 3 ? Color.white : fill;
				if (i >= 3) feature.Add<CatFeature>("featureSettings", FeatureSettings());
			}
			List<Expression> expressions = new List<Expression>();
			// Five expressions are created by name only; every other field keeps its default.
			foreach (string face in new[] { "Neutral", "Hurt", "Dead", "1 Health Left", "2 Health Left" }) expressions.Add(new Expression { name = face });
			prefab.Add<ExpressionManager>("elementsKeys", new List<string>(), "elementsValues", new List<Transform>(), "expressions", expressions,
				"scaleAnimationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
			return prefab;
		}

		/// <summary>
		/// FeatureSetting is a private nested type, so the array is built by reflection. It holds
		/// one entry per Characters value, each with scale Vector3.one; for example, an enum of
		/// four values gives four unit-scale entries.
		/// </summary>
		static Array FeatureSettings()
		{
			Type type = typeof(CatFeature).GetNestedType("FeatureSetting", BindingFlags.NonPublic);
			Array settings = Array.CreateInstance(type, Enum.GetValues(typeof(Characters)).Length);
			for (int i = 0; i < settings.Length; i++)
			{
				object setting = Activator.CreateInstance(type);
				type.GetField("scale").SetValue(setting, Vector3.one);
				settings.SetValue(setting, i);
			}
			return settings;
		}

		static GameObject Tail(string name)
		{
			GameObject prefab = Prefab(name);
			Obj("Cat Tail", prefab.transform).Add<SpriteRenderer>();
			return prefab;
		}

		/// <summary>
		/// With splash true, builds a mesh-particle child with its own renderer and a sprite
		/// grandchild; with false, builds a single sprite child. The root gets a particle system
		/// that uses material in both cases.
		/// </summary>
		static GameObject Effect(string name, Material material, bool splash)
		{
			GameObject prefab = Prefab(name);
			GameObject child = Obj(splash ? "Liquid Splash Mesh Particles" : "Liquid Idle Sprite", prefab.transform);
			if (splash)
			{
				child.Add<ParticleSystem>();
				child.Add<ParticleSystemRenderer>().sharedMaterial = material;
				Obj("Liquid Splash Sprite", child.transform).Add<SpriteRenderer>();
			}
			else child.Add<SpriteRenderer>();
			prefab.Add<ParticleSystem>();
			prefab.Add<ParticleSystemRenderer>().sharedMaterial = material;
			return prefab;
		}

		/// <summary>
		/// CatClimbEffect is handed an AudioSource added to the same prefab.
		/// </summary>
		static GameObject ClimbingEffect()
		{
			GameObject prefab = Prefab("Cat Climbing Effect");
			prefab.Add<ParticleSystem>();
			prefab.Add<ParticleSystemRenderer>();
			prefab.Add<CatClimbEffect>("audioSource", prefab.Add<AudioSource>());
			return prefab;
		}
	}
}
