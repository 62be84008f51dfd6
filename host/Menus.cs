/*
 * Builds the title, settings, exit and pause screens as object trees in code. Each builder
 * attaches the screen's controller component with its references, then wires button and value
 * events to that controller's methods. Screens that open other screens receive them as prefabs
 * built by calling the other builders, so building the title screen also builds its settings, exit
 * and editor menu screens. Text that needs translating is tagged with a language key through
 * Translated. Listeners that call a screen controller are added only after that controller exists,
 * because they bind to its instance methods.
 */
using System.Collections.Generic;
using Language;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;
namespace Host
{
	/// <summary>The menu prefabs: screens under "Canvas Manager" as the game's scripts instantiate them.</summary>
	public static class Menus
	{
		/// <summary>
		/// Tags a Text with a UILanguageSetter holding the key. A Text component is tagged itself;
		/// any other component is tagged on its first Text child, so a non-Text component without
		/// one fails with a null reference. Returns the input so calls can nest inline.
		/// </summary>
		static T Translated<T>(T c, string key) where T : Component
		{
			(c is Text ? c.gameObject : c.GetComponentInChildren<Text>().gameObject).Add<UILanguageSetter>("key", key);
			return c;
		}
		public static GameObject TitleScreen()
		{
			GameObject prefab = Prefab("Title Screen Canvas", true);
			GameObject panel = Obj("Title Screen", prefab.transform, true);
			UIMovement panelMovement = Movement(panel);
			// fills, names, keys and buttons are parallel arrays indexed alike: 0 start, 1 edit, 2
			// settings, 3 exit. The fill-image fields and the listeners below rely on that order.
			Image[] fills = new Image[4];
			string[] names = { "Start Button", "Edit Button", "Settings Button", "Exit Button" };
			string[] keys = { "TITLESCREEN_BUTTON_START", "TITLESCREEN_BUTTON_EDIT", "TITLESCREEN_BUTTON_SETTINGS", "TITLESCREEN_BUTTON_EXIT" };
			Button[] buttons = new Button[4];
			for (int i = 0; i < names.Length; i++)
			{
				buttons[i] = Translated(Button(names[i], panel.transform), keys[i]);
				fills[i] = Obj("Fill", buttons[i].transform, true).AddComponent<Image>();
			}
			GameObject achievements = Button("Achievements Button", panel.transform).gameObject;
			Button store = Button("Store Page Button", panel.transform);
			// The store button's click goes to OpenLink on a Weblink component added to the button
			// here.
			store.onClick.AddListener(store.gameObject.Add<Weblink>("link", "https://store.steampowered.com/app/YOUR_STEAM_APP_ID").OpenLink);
			GameObject fade = Obj("Fade", panel.transform, true);
			fade.AddComponent<Image>();
			fade.Add<UIMovement>("openAnimation", UIMovement.AnimationTypes.FadeIn, "closeAnimation", UIMovement.AnimationTypes.FadeOut);
			// One panel movement is passed as both the title and the settings movement. The
			// settings screen gets this prefab as its title screen so it can refer back to it.
			TitleScreen title = prefab.Add<TitleScreen>("exitButton", buttons[3].gameObject, "achievementsButton", achievements,
				"startButtonFillImage", fills[0], "editButtonFillImage", fills[1], "settingsButtonFillImage", fills[2], "exitButtonFillImage", fills[3],
				"editorMenuScreenPrefab", Editor.MenuPrefab(prefab),
				"settingsScreenPrefab", SettingsScreen(prefab), "exitScreenPrefab", ExitScreen(),
				"titleScreenUIMovement", panelMovement, "settingsUIMovement", panelMovement);
			buttons[0].onClick.AddListener(title.StartButton);
			buttons[1].onClick.AddListener(title.EditButton);
			buttons[2].onClick.AddListener(title.SettingsButton);
			buttons[3].onClick.AddListener(title.ExitButton);
			return prefab;
		}
		public static GameObject SettingsScreen(GameObject titleScreen)
		{
			GameObject prefab = Prefab("Settings Canvas", true);
			Movement(prefab);
			Translated(Label("Title", prefab.transform), "SETTINGSSCREEN_TITLE");
			// These local builders capture prefab, so every control lands directly under the
			// settings canvas with a translated label. Dropdown also gets a caption label and
			// starts with the given options, which may be none.
			Dropdown Dropdown(string name, string key, params string[] options)
			{
				Dropdown d = Obj(name, prefab.transform, true).AddComponent<Dropdown>();
				d.captionText = Label("Label", d.transform);
				Translated(Label("Title", d.transform), key);
				d.AddOptions(new List<string>(options));
				return d;
			}
			Toggle Toggle(string name, string key)
			{
				Toggle t = Obj(name, prefab.transform, true).AddComponent<Toggle>();
				Translated(Label("Label", t.transform), key);
				return t;
			}
			Slider Slider(string name, string key)
			{
				Slider s = Obj(name, prefab.transform, true).AddComponent<Slider>();
				// Volumes move in whole steps from the slider's minimum, 0 unless changed, up to
				// 100.
				s.maxValue = 100;
				s.wholeNumbers = true;
				Translated(Label("Label", s.transform), key);
				return s;
			}
			// The resolution dropdown is created with no options here.
			Dropdown resolution = Dropdown("Resolution Dropdown", "SETTINGSSCREEN_RESOLUTION_TITLE");
			Dropdown aspectRatio = Dropdown("Aspect Ratio Dropdown", "SETTINGSSCREEN_ASPECTRATIO_TITLE", "16:9", "16:10", "5:4", "4:3", "3:2");
			Toggle fullScreen = Toggle("Fullscreen Toggle", "SETTINGSSCREEN_FULLSCREEN_TOGGLE_LABEL");
			// The three English options match, in order, the three keys of the language setter
			// added next. The aspect ratio options get no translation.
			Dropdown fullScreenMode = Dropdown("Fullscreen Mode Dropdown", "SETTINGSSCREEN_FULLSCREENMODE_TITLE", "Exclusive", "Borderless", "Maximized");
			fullScreenMode.gameObject.Add<UILanguageSetter>("keys", new[] { "SETTINGSSCREEN_FULLSCREENMODE_DROPDOWN_EXCLUSIVE",
				"SETTINGSSCREEN_FULLSCREENMODE_DROPDOWN_NOBORDER", "SETTINGSSCREEN_FULLSCREENMODE_DROPDOWN_MAXIMIZED" });
			Slider volume = Slider("Volume Slider", "SETTINGSSCREEN_VOLUME_SLIDER_LABEL");
			Slider musicVolume = Slider("Music Volume Slider", "SETTINGSSCREEN_MUSICVOLUME_SLIDER_LABEL");
			Toggle removeFlashes = Toggle("Remove Flashes Toggle", "SETTINGSSCREEN_REMOVEFLASHES_TOGGLE_LABEL");
			Toggle metaballs = Toggle("Metaballs Toggle", "SETTINGSSCREEN_METABALLS_TOGGLE_LABEL");
			Toggle postProcessing = Toggle("Disable Post Processing Toggle", "SETTINGSSCREEN_DISABLEPOSTPROCESSING_TOGGLE_LABEL");
			Toggle touchJoystick = Toggle("Use Touch Joystick Toggle", "SETTINGSSCREEN_USETOUCHJOYSTICK_TOGGLE_LABEL");
			Button remap = Translated(Button("Remap Controls Button", prefab.transform), "SETTINGSSCREEN_CONTROLS_BUTTON");
			Button adjust = Translated(Button("Adjust Touch Controls Button", prefab.transform), "SETTINGSSCREEN_ADJUSTTOUCHCONTROLS_BUTTON");
			Button apply = Translated(Button("Apply Button", prefab.transform), "GENERIC_UIACTION_APPLY");
			Button close = Translated(Button("Settings Close Button", prefab.transform), "GENERIC_UIACTION_CLOSE");
			// Each call builds new touch-control and remapping screens, so every settings screen
			// gets its own copies.
			GameSettingsUI ui = prefab.Add<GameSettingsUI>("titleScreenPrefab", titleScreen, "touchControlCanvasPrefab", Remap.TouchControls(),
				"controlRemappingScreenPrefab", Remap.ControlRemappingScreen(), "closeButton", close,
				"resolutionDropdown", resolution, "aspectRatioDropdown", aspectRatio, "fullScreenToggle", fullScreen, "fullScreenModeDropdown", fullScreenMode,
				"volumeSlider", volume, "musicVolumeSlider", musicVolume, "removeFlashes", removeFlashes, "useMetaballs", metaballs,
				"disablePostProcessing", postProcessing, "useTouchJoystick", touchJoystick, "remapControls", remap, "adjustControls", adjust);
			// Each slider change goes through a Relay on the slider's own object. The change event
			// feeds the Relay's Float entry, and the Relay's call event plays the change sound.
			// The Relay is added before GetComponent fetches it on the next line.
			foreach (Slider s in new[] { volume, musicVolume })
			{
				s.gameObject.Add<Relay>().call.AddListener(ui.PlayValueChangeSound);
				s.onValueChanged.AddListener(s.GetComponent<Relay>().Float);
			}
			// Toggles use the Relay's Bool entry the same way; the dropdowns get no sound hookup.
			foreach (Toggle t in new[] { fullScreen, removeFlashes, metaballs, postProcessing, touchJoystick })
			{
				t.gameObject.Add<Relay>().call.AddListener(ui.PlayValueChangeSound);
				t.onValueChanged.AddListener(t.GetComponent<Relay>().Bool);
			}
			remap.onClick.AddListener(ui.RemapControlsButton);
			adjust.onClick.AddListener(ui.EditTouchControlsButton);
			apply.onClick.AddListener(ui.Apply);
			close.onClick.AddListener(ui.Close);
			return prefab;
		}
		public static GameObject ExitScreen()
		{
			GameObject prefab = Prefab("Exit Screen Canvas", true);
			prefab.Add<ExitScreen>();
			// The ExitScreen component sits on the canvas root, while the inner panel carries the
			// movement.
			GameObject panel = Obj("Exit Screen", prefab.transform, true);
			Movement(panel, true);
			return prefab;
		}
		public static GameObject PauseScreen(Transform gameCanvas)
		{
			// Unlike the other builders, this one places the pause screen directly under the given
			// game canvas instead of in a separate prefab.
			GameObject pause = Obj("Pause Screen", gameCanvas, true);
			// images and texts are handed to the pause component as arrays. They hold the screen's
			// own Image, then the title (index 0) and room info (index 1) texts, then each
			// button's Image and Text in creation order. roomInfo reads texts[1], so the first two
			// entries must stay in place.
			List<Image> images = new List<Image> { pause.AddComponent<Image>() };
			List<Text> texts = new List<Text> { Translated(Label("Title", pause.transform), "PAUSESCREEN_TITLE"), Label("Room Info", pause.transform) };
			// Expects Button to give the new button an Image and a Text child, since both are
			// collected here.
			Button PauseButton(string name, string key)
			{
				Button b = Translated(Button(name, pause.transform), key);
				images.Add(b.GetComponent<Image>());
				texts.Add(b.GetComponentInChildren<Text>());
				return b;
			}
			Button resume = PauseButton("Resume Button", "PAUSESCREEN_BUTTON_RESUME"), restart = PauseButton("Restart Button", "PAUSESCREEN_BUTTON_RESTART"),
				exit = PauseButton("Pause Exit Button", "PAUSESCREEN_BUTTON_EXIT"), speedrunRestart = PauseButton("Restart Speedrun Button", "PAUSESCREEN_BUTTON_RESTARTSPEEDRUN"),
				history = PauseButton("Text History Button", "PAUSESCREEN_BUTTON_HISTORY"), settings = PauseButton("Pause Settings Button", "SETTINGSSCREEN_TITLE");
			// The movement is added after all the buttons exist.
			Movement(pause, true, true);
			// SettingsScreen(null) gives the pause copy of the settings screen no title screen to
			// go back to.
			PauseScreen screen = pause.Add<PauseScreen>("roomInfo", texts[1], "restartButton", restart.transform, "continueButton", resume.transform,
				"exitButton", exit.transform, "speedrunRestartButton", speedrunRestart.transform, "pauseScreenImages", images.ToArray(), "pauseScreenTexts", texts.ToArray(),
				"settingsScreenPrefab", SettingsScreen(null), "historyScreenPrefab", Prophecies.TextHistoryScreen());
			resume.onClick.AddListener(screen.TogglePauseButton);
			restart.onClick.AddListener(screen.RestartButton);
			exit.onClick.AddListener(screen.ExitButton);
			speedrunRestart.onClick.AddListener(screen.RestartSpeedrunButton);
			history.onClick.AddListener(screen.ShowTextHistoryButton);
			// The settings button reuses the settings screen's title key as its label.
			settings.onClick.AddListener(screen.SettingsButton);
			return pause;
		}
		public static void Build()
		{
			// Build only creates the rich presence updater object.
			Obj("Rich Presence").Add<RichPresenceUpdater>();
		}
	}
}
