/*
 * Builds every object of the "Game" scene in one pass: event system, audio, camera rig, managers,
 * the cat, themes, guides and the UI canvases. Order matters where objects refer to each other.
 * Prefabs are built before the components that take them. The title screen and level select are
 * created first and then pointed at each other with Set. The game canvas and touch-control prefabs
 * are built once and shared by the level select, the pack builder, the level load manager and the
 * canvas manager.
 */
using System.Collections.Generic;
using Cinemachine;
using PolyMap;
using UITransitions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The "Game" scene: the objects that the scripts look up by name, with their components and prefabs.</summary>
	public static class GameScene
	{
		public static void Build()
		{
			Obj("EventSystem").Add<EventSystem>();

			GameObject audio = Obj("UI Audio");
			audio.Add<AudioSource>();
			// UIAudio gets five blank AudioClip objects and Music gets sixteen. The list and array
			// lengths are what those components see.
			audio.Add<UIAudio>("clips", new List<AudioClip> { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() });
			GameObject music = Obj("Music");
			music.Add<AudioSource>();
			AudioClip[] tracks = new AudioClip[16];
			for (int i = 0; i < tracks.Length; i++) tracks[i] = new AudioClip();
			music.Add<Music>("tracks", tracks);

			GameObject floaters = Obj("Floater Container");
			floaters.Add<FloaterContainer>();

			GameObject cameraObject = Obj("Main Camera");
			// The MainCamera tag is what Unity's Camera.main looks up, so this camera is the one
			// that call returns.
			cameraObject.tag = "MainCamera";
			Camera camera = cameraObject.Add<Camera>();
			cameraObject.Add<UnityEngine.PostProcessing.PostProcessingBehaviour>();
			cameraObject.Add<AudioSource>();
			CinemachineBrain brain = cameraObject.Add<CinemachineBrain>();
			brain.enabled = false;
			cameraObject.Add<EditorCamera>().enabled = false;
			CinemachineVirtualCamera virtualCamera = Obj("Main Cinemachine Virtual Camera").Add<CinemachineVirtualCamera>();
			CinemachineVirtualCamera slowMo = Obj("Slow Mo Cinemachine Virtual Camera").Add<CinemachineVirtualCamera>();
			Obj("Spawnpoint Cinemachine Virtual Camera").Add<CinemachineVirtualCamera>();
			GameObject lookAt = Obj("Look At");

			GameObject managers = Obj("Managers");
			Obj("Map Manager", managers.transform).Add<MapManager>();
			Obj("Item Manager", managers.transform).Add<ItemManager>("itemPrefabs", Items.Prefabs());
			Obj("Object Pools", managers.transform).Add<ObjectPools>("startingPoolObjects", Items.HazardPools());
			Obj("Progression System", managers.transform).Add<ProgressionSystem>();
			// Items 2, 3 and 4 cost 10, 0 and 4. Both ban lists name the same three ids.
			Obj("Poly Helper", managers.transform).Add<PolyHelper>("itemCostList", new[] { new ItemCost { itemID = 2, cost = 10 }, new ItemCost { itemID = 3, cost = 0 }, new ItemCost { itemID = 4, cost = 4 } },
				"banLists", new[] { new BanList { name = "ThrowableItem", bannedItemIDs = new List<int> { 2, 3, 4 } }, new BanList { name = "Line/Orbit", bannedItemIDs = new List<int> { 2, 3, 4 } } });
			Obj("Room Settings", managers.transform).Add<RSSystem.RoomSettings>();
			Obj("World Pack Settings", managers.transform).Add<WorldPackSettings>();

			Cat.Build();

			// Both vision masks are ~0, with every layer bit set, so normal and everything vision
			// start with identical masks. The room transition cover is a child of the camera
			// object.
			FollowPlayer follow = cameraObject.Add<FollowPlayer>("camera", camera, "cameraBrain", brain, "virtualCamera", virtualCamera,
				"slowMoVirtualCamera", slowMo, "lookAt", lookAt.transform, "normalVision", (LayerMask)~0, "everythingVision", (LayerMask)~0,
				"roomTransitionCover", Obj("Room Transition Cover", cameraObject.transform));
			follow.enabled = false;

			Themes(managers.transform);
			Prophecies.Build();
			Challenges.Toast();
			Guides.Build();

			GameObject canvasManager = Obj("Canvas Manager", null, true);
			canvasManager.Add<Canvas>();
			Editor.DialogBoxCreator(canvasManager.transform);
			CommunityPackComplete(canvasManager.transform);
			Menus.Build();
			// The canvas and touch controls must exist before the level select is built, because
			// LevelSelectScreen.Build takes both as arguments.
			GameObject gameCanvas = GameCanvas.Build(), touchControls = Remap.TouchControls(), title = Menus.TitleScreen();
			GameObject levelSelect = LevelSelectScreen.Build(gameCanvas, touchControls);
			// The title screen and level select refer to each other, so neither can be handed the
			// other when it is created. Both are built first and the links are set afterwards.
			title.GetComponent<TitleScreen>().Set("levelSelectScreenPrefab", levelSelect);
			levelSelect.GetComponent<LevelSelect>().Set("titleScreenPrefab", title);
			Packs.Build(canvasManager.transform, managers.transform, levelSelect, gameCanvas, touchControls);
			// Gets the same game canvas and touch-control objects already handed to the level
			// select and the packs, not new copies.
			Obj("Level Load Manager", managers.transform).Add<LevelLoadManager>("gameUIPrefab", gameCanvas, "touchControlsPrefab", touchControls);
			// The canvas manager is added last, after the title screen, the speedrun complete
			// screen and the touch migration screen exist. It gets an empty animator controller
			// array.
			canvasManager.Add<CanvasManager>("titleScreen", title, "speedrunCompleteUIPrefab", Speedrun.CompleteScreen(),
				"touchControlsPrefab", touchControls, "touchControlMigrationUIPrefab", Remap.TouchControlMigration(),
				"uiAnimatorControllers", new RuntimeAnimatorController[0]);
		}

		/// <summary>
		/// Builds the screen for a finished community pack under the canvas manager. It has a
		/// background image, a text effect that MulticolorLerper cycles through five colours, and a
		/// continue instruction whose Text is driven by UILanguageSetter. The screen's and text
		/// effect's movements are created inline as arguments. The instruction's movement is added
		/// after the screen component.
		/// </summary>
		static void CommunityPackComplete(Transform parent)
		{
			GameObject screen = Obj("Community Pack Complete Screen", parent, true);
			screen.AddComponent<Image>();
			GameObject text = Obj("Text Effect", screen.transform, true), instruction = Obj("Continue Instruction", screen.transform, true);
			instruction.AddComponent<Text>();
			text.Add<MulticolorLerper>("image", text.Add<Image>(), "colors", new List<Color> { Color.red, Color.yellow, Color.green, Color.cyan, Color.magenta });
			screen.Add<CommunityPackCompleteScreen>("uiMovement", Movement(screen, true), "textEffectUIMovement", Movement(text, true, true),
				"continueInstruction", instruction.Add<Language.UILanguageSetter>(), "audioSource", screen.Add<AudioSource>());
			Movement(instruction, true, true);
		}

		/// <summary>
		/// Creates the background fog, gradient and particles, then twelve themes that differ only
		/// in hue. Theme i uses hue i / 12, so theme 3 has hue 0.25. Its primary colour uses
		/// saturation 0.4 and value 0.8, and its background uses 0.3 and 0.2. All themes share one
		/// particles prefab, but each gets its own new post-processing profile.
		/// </summary>
		static void Themes(Transform parent)
		{
			GameObject background = Obj("Background", parent);
			SpriteRenderer fog1 = Obj("Background Fog 1", background.transform).AddComponent<SpriteRenderer>(), fog2 = Obj("Background Fog 2", background.transform).AddComponent<SpriteRenderer>();
			GameObject gradient = Obj("Background Gradient", background.transform);
			gradient.AddComponent<SpriteRenderer>();
			gradient.AddComponent<Spinner>();
			List<ThemeSystem.Theme> themes = new List<ThemeSystem.Theme>();
			GameObject particles = Prefab("Background Particles");
			particles.AddComponent<ParticleSystem>();
			particles.AddComponent<BackgroundParticles>();
			for (int i = 0; i < 12; i++)
				themes.Add(new ThemeSystem.Theme { name = $"Theme {i}", primaryColor = Color.HSVToRGB(i / 12f, 0.4f, 0.8f), secondaryColor = Color.gray, tertiaryColor = Color.white,
					backgroundColor = Color.HSVToRGB(i / 12f, 0.3f, 0.2f), fogColor1 = Color.gray, fogColor2 = Color.gray, gradientColor = Color.white, mainShapeRepeatableObjectRepeateDistance = 1,
					profile = ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>(), backgroundParticles = particles });
			// The colour id and line id lists start empty. One repeatable object prefab is the
			// only entry in its list.
			Obj("Theme System", parent).Add<ThemeSystem>("themes", themes, "primaryColorIds", new List<int>(), "secondaryColorIds", new List<int>(), "tertiaryColorIds", new List<int>(),
				"lineIds", new List<int>(), "mainShapeRepeatableObjects", new List<GameObject> { Prefab("Main Shape Repeatable Object") },
				"backgroundFog1", fog1, "backgroundFog2", fog2, "backgroundGradient", gradient);
		}
	}
}
