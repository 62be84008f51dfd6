using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The menu prefabs: screens under "Canvas Manager" as the game's scripts instantiate them.</summary>
	public static class Menus
	{
		static UIMovement Movement(GameObject g, bool closeOnStartup = false)
		{
			return g.Add<UIMovement>("closeOnStartup", closeOnStartup);
		}

		public static GameObject TitleScreen()
		{
			GameObject prefab = Prefab("Title Screen Canvas", true);
			GameObject panel = Obj("Title Screen", prefab.transform, true);
			UIMovement panelMovement = Movement(panel);
			Image[] fills = new Image[4];
			string[] names = { "Start Button", "Edit Button", "Settings Button", "Exit Button" };
			Button[] buttons = new Button[4];
			for (int i = 0; i < names.Length; i++)
			{
				buttons[i] = Button(names[i], panel.transform);
				fills[i] = Obj("Fill", buttons[i].transform, true).AddComponent<Image>();
			}
			GameObject achievements = Button("Achievements Button", panel.transform).gameObject;
			GameObject fade = Obj("Fade", panel.transform, true);
			fade.AddComponent<Image>();
			fade.Add<UIMovement>("openAnimation", UIMovement.AnimationTypes.FadeIn, "closeAnimation", UIMovement.AnimationTypes.FadeOut);
			TitleScreen title = prefab.Add<TitleScreen>("exitButton", buttons[3].gameObject, "achievementsButton", achievements,
				"startButtonFillImage", fills[0], "editButtonFillImage", fills[1], "settingsButtonFillImage", fills[2], "exitButtonFillImage", fills[3],
				"levelSelectScreenPrefab", LevelSelectScreen(), "editorMenuScreenPrefab", Prefab("Editor Menu Canvas", true),
				"settingsScreenPrefab", Prefab("Settings Canvas", true), "exitScreenPrefab", Prefab("Exit Screen Canvas", true),
				"titleScreenUIMovement", panelMovement, "settingsUIMovement", panelMovement);
			buttons[0].onClick.AddListener(title.StartButton);
			buttons[1].onClick.AddListener(title.EditButton);
			buttons[2].onClick.AddListener(title.SettingsButton);
			buttons[3].onClick.AddListener(title.ExitButton);
			return prefab;
		}

		public static GameObject LevelSelectScreen()
		{
			return Prefab("Level Select Screen Canvas", true);
		}

		public static GameObject GameCanvas()
		{
			GameObject prefab = Prefab("Game Canvas", true);
			Movement(prefab);
			return prefab;
		}
	}
}
