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
			audio.Add<UIAudio>("clips", new List<AudioClip> { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() });
			GameObject music = Obj("Music");
			music.Add<AudioSource>();
			AudioClip[] tracks = new AudioClip[12];
			for (int i = 0; i < tracks.Length; i++) tracks[i] = new AudioClip();
			music.Add<Music>("tracks", tracks);

			GameObject floaters = Obj("Floater Container");
			floaters.Add<FloaterContainer>();

			GameObject cameraObject = Obj("Main Camera");
			cameraObject.tag = "MainCamera";
			Camera camera = cameraObject.Add<Camera>();
			cameraObject.Add<UnityEngine.PostProcessing.PostProcessingBehaviour>();
			CinemachineBrain brain = cameraObject.Add<CinemachineBrain>();
			brain.enabled = false;
			CinemachineVirtualCamera virtualCamera = Obj("Main Cinemachine Virtual Camera").Add<CinemachineVirtualCamera>();
			CinemachineVirtualCamera slowMo = Obj("Slow Mo Cinemachine Virtual Camera").Add<CinemachineVirtualCamera>();
			Obj("Spawnpoint Cinemachine Virtual Camera").Add<CinemachineVirtualCamera>();
			GameObject lookAt = Obj("Look At");

			Cat.Build();

			FollowPlayer follow = cameraObject.Add<FollowPlayer>("camera", camera, "cameraBrain", brain, "virtualCamera", virtualCamera,
				"slowMoVirtualCamera", slowMo, "lookAt", lookAt.transform, "normalVision", (LayerMask)~0, "everythingVision", (LayerMask)~0);
			follow.enabled = false;

			GameObject managers = Obj("Managers");
			Obj("Map Manager", managers.transform).Add<MapManager>();
			Obj("Item Manager", managers.transform).Add<ItemManager>("itemPrefabs", Items.Prefabs());
			Obj("Progression System", managers.transform).Add<ProgressionSystem>();

			GameObject canvasManager = Obj("Canvas Manager", null, true);
			canvasManager.Add<Canvas>();
			Obj("Level Load Manager", managers.transform).Add<LevelLoadManager>("gameUIPrefab", Menus.GameCanvas(), "touchControlsPrefab", Prefab("Touch Controls Canvas", true));
			canvasManager.Add<CanvasManager>("titleScreen", Menus.TitleScreen(), "speedrunCompleteUIPrefab", Prefab("Speedrun Complete Canvas", true),
				"touchControlsPrefab", Prefab("Touch Controls Canvas", true), "touchControlMigrationUIPrefab", Prefab("Touch Control Migration Canvas", true),
				"uiAnimatorControllers", new RuntimeAnimatorController[0]);
		}
	}
}
