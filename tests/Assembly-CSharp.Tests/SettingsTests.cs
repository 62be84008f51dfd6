using System.IO;
using Language;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class SettingsTests
	{
		static string SettingsFile => Path.Combine(Application.persistentDataPath, "settings.prefs");
		static GameSettings.SettingsFile Saved() => JsonUtility.FromJson<GameSettings.SettingsFile>(File.ReadAllText(SettingsFile));
		static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
		/// <summary>
		/// Writes settings.prefs into the folder the booted game reads it from. fresh: false keeps
		/// the file.
		/// </summary>
		static void BootWith(string settings)
		{
			Boot.Prepare();
			Directory.CreateDirectory(Path.Combine(Boot.Root, "persistent"));
			File.WriteAllText(Path.Combine(Boot.Root, "persistent", "settings.prefs"), settings);
			Boot.Start(300, fresh: false);
		}

		[Fact]
		public void SettingsScreenAppliesVolumesThatTheNextStartRestores()
		{
			Boot.Start(300);
			GameSettings.SettingsFile defaults = Saved();
			// Defaults: version 2, resolution 3, both volumes 100, metaballs on.
			Assert.Equal((2, 3, 100, 100, true), (defaults.version, defaults.resolution, defaults.volume, defaults.musicVolume, defaults.useMetaballs));
			UILanguage.UILang lang = JsonUtility.FromJson<UILanguage.UILang>(File.ReadAllText(Path.Combine(Boot.StreamingAssets, "lang", "en-US.uilang")));
			Assert.Equal(lang.TITLESCREEN_BUTTON_SETTINGS, GameObject.Find("Settings Button").GetComponentInChildren<Text>().text);

			Click("Settings Button");
			EngineHost.Step(30);
			GameObject settings = GameObject.Find("Settings Canvas(Clone)");
			Assert.Equal(lang.SETTINGSSCREEN_TITLE, settings.transform.Find("Title").GetComponent<Text>().text);
			Assert.Equal(100f, GameObject.Find("Volume Slider").GetComponent<Slider>().value);
			GameObject.Find("Volume Slider").GetComponent<Slider>().value = 40;
			GameObject.Find("Music Volume Slider").GetComponent<Slider>().value = 70;
			GameObject.Find("Disable Post Processing Toggle").GetComponent<Toggle>().isOn = true;
			bool applied = false;
			GameSettingsUI.settingsAppliedAction += () => applied = true;
			Click("Apply Button");
			EngineHost.Step(5);
			// The action is static, so the handler is dropped to keep it out of other tests.
			GameSettingsUI.settingsAppliedAction = null;
			Assert.True(applied);
			Assert.Equal((40, 70, true), (Saved().volume, Saved().musicVolume, Saved().disablePostProcessing));
			Assert.False(Camera.main.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled);

			Click("Settings Close Button");
			EngineHost.Step(5);
			Assert.NotNull(GameObject.Find("Title Screen Canvas(Clone)"));
			Boot.Start(300, fresh: false);
			// Volume 40 becomes 0.4 on the listener, and music volume 70 becomes a 0.7 multiplier.
			Assert.Equal(0.4f, AudioListener.volume, 3);
			Assert.Equal(0.7f, Music.volumeMultiplier, 3);
			Assert.False(Camera.main.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled);
		}

		[Fact]
		public void OlderSettingsAreUpgradedAndBrokenOnesLeaveTheDefaults()
		{
			BootWith("{\"version\":1,\"resolution\":3,\"volume\":50,\"musicVolume\":100,\"useMetaballs\":false}");
			// A version 1 file is raised to 2 with useMetaballs forced on, while its volume of 50
			// is kept.
			Assert.Equal((2, true, 50), (Saved().version, Saved().useMetaballs, Saved().volume));
			Assert.Equal(0.5f, AudioListener.volume, 3);

			BootWith("{\"version\":2,\"resolution\":3,\"volume\":100,\"musicVolume\":100,\"useMetaballs\":false}");
			Assert.False(GameSettings.CurrentSettings.useMetaballs);

			// The multiplier is static and was set by the previous boot, so it is reset here to
			// show that the broken file leaves it at 1.
			Music.volumeMultiplier = 1f;
			// Truncated JSON leaves the defaults in place, and the title screen still opens.
			BootWith("{\"version\":2,\"volume\":");
			Assert.Equal((1f, 1f), (AudioListener.volume, Music.volumeMultiplier));
			Assert.NotNull(GameObject.Find("Title Screen Canvas(Clone)"));
		}
	}
}
