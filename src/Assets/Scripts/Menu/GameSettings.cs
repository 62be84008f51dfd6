using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A static class that stores and looks up game settings.
/// Settings are saved to the persistent data path.
/// Many settings that require a simple update are done without a direct reference to the game settings menu.
/// </summary>
public static class GameSettings
{
	/// <summary>
	/// A public struct containing all the game settings.
	/// </summary>
	public struct SettingsFile
	{
		public int version;
		public int aspectRatio;
		public int resolution;
		public int fullscreenMode;
		public bool fullscreen;
		public int volume;
		public int musicVolume;
		public bool removeFlashes;
		public bool useMetaballs;
		public bool disablePostProcessing;
		public bool useTouchJoystick;
		public string savedCreatorName;
	}

	/// <summary>
	/// A public readable instance of the SettingsFile.
	/// </summary>
	private static SettingsFile currentSettings;
	public static SettingsFile CurrentSettings { get { return currentSettings; } }

	/// <summary>
	/// Whether or not the context is loading
	/// </summary>
	private static bool loading = false;

	/// <summary>
	/// The current version of the settings file to maintain version control.
	/// </summary>
	private static int currentVersion = 2;

	/// <summary>
	/// The enum containing all the possible desktop aspect ratios.
	/// </summary>
	[System.Serializable]
	public enum AspectRatio
	{
		Widescreen169,
		Widescreen1610,
		Legacy54,
		Legacy43,
		Legacy32
	}

	/// <summary>
	/// A wrapper for resolutions that can be serialized.
	/// </summary>
	[System.Serializable]
	public struct Resolution
	{
		public int width;
		public int height;
	}

	/// <summary>
	/// A wrapper for resolution settings with an Aspect Ratio and a display name.
	/// </summary>
	[System.Serializable]
	public struct ResolutionSetting
	{
		public string displayName;
		public AspectRatio aspectRatio;
		public Resolution resolution;
	}

	/// <summary>
	/// The list of resolutions in the resolution order.
	/// </summary>
	[SerializeField] private static ResolutionSetting[] resolutionSettings = new ResolutionSetting[]
	{
		new ResolutionSetting { displayName = "1280 x 720", aspectRatio = AspectRatio.Widescreen169, resolution = new Resolution { width = 1280, height = 720 } },
		new ResolutionSetting { displayName = "1366 x 768", aspectRatio = AspectRatio.Widescreen169, resolution = new Resolution { width = 1366, height = 768 } },
		new ResolutionSetting { displayName = "1600 x 900", aspectRatio = AspectRatio.Widescreen169, resolution = new Resolution { width = 1600, height = 900 } },
		new ResolutionSetting { displayName = "1920 x 1080", aspectRatio = AspectRatio.Widescreen169, resolution = new Resolution { width = 1920, height = 1080 } },
		new ResolutionSetting { displayName = "2560 x 1440", aspectRatio = AspectRatio.Widescreen169, resolution = new Resolution { width = 2560, height = 1440 } },
		new ResolutionSetting { displayName = "3840 x 2160", aspectRatio = AspectRatio.Widescreen169, resolution = new Resolution { width = 3840, height = 2160 } },

		new ResolutionSetting { displayName = "1280 x 800", aspectRatio = AspectRatio.Widescreen1610, resolution = new Resolution { width = 1280, height = 800 } },
		new ResolutionSetting { displayName = "1440 x 900", aspectRatio = AspectRatio.Widescreen1610, resolution = new Resolution { width = 1440, height = 900 } },
		new ResolutionSetting { displayName = "1680 x 1050", aspectRatio = AspectRatio.Widescreen1610, resolution = new Resolution { width = 1680, height = 1050 } },
		new ResolutionSetting { displayName = "1920 x 1200", aspectRatio = AspectRatio.Widescreen1610, resolution = new Resolution { width = 1920, height = 1200 } },
		new ResolutionSetting { displayName = "2560 x 1600", aspectRatio = AspectRatio.Widescreen1610, resolution = new Resolution { width = 2560, height = 1600 } },
		new ResolutionSetting { displayName = "3840 x 2400", aspectRatio = AspectRatio.Widescreen1610, resolution = new Resolution { width = 3840, height = 2400 } },

		new ResolutionSetting { displayName = "1280 x 1024", aspectRatio = AspectRatio.Legacy54, resolution = new Resolution { width = 1280, height = 1024 } },
		new ResolutionSetting { displayName = "1600 x 1280", aspectRatio = AspectRatio.Legacy54, resolution = new Resolution { width = 1600, height = 1280 } },
		new ResolutionSetting { displayName = "1800 x 1440", aspectRatio = AspectRatio.Legacy54, resolution = new Resolution { width = 1800, height = 1440 } },

		new ResolutionSetting { displayName = "1440 x 960", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 1440, height = 960 } },
		new ResolutionSetting { displayName = "1920 x 1280", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 1920, height = 1280 } },
		new ResolutionSetting { displayName = "2160 x 1440", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 2160, height = 1440 } },
		new ResolutionSetting { displayName = "2560 x 1700", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 2560, height = 1700 } },
		new ResolutionSetting { displayName = "2736 x 1824", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 2736, height = 1824 } },
		new ResolutionSetting { displayName = "3000 x 2000", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 3000, height = 2000 } },
		new ResolutionSetting { displayName = "3240 x 2160", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 3240, height = 2160 } },
		new ResolutionSetting { displayName = "4500 x 3000", aspectRatio = AspectRatio.Legacy32, resolution = new Resolution { width = 4500, height = 3000 } },

		new ResolutionSetting { displayName = "1280 x 960", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 1280, height = 960 } },
		new ResolutionSetting { displayName = "1400 x 1050", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 1400, height = 1050 } },
		new ResolutionSetting { displayName = "1440 x 1080", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 1440, height = 1080 } },
		new ResolutionSetting { displayName = "1600 x 1200", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 1600, height = 1200 } },
		new ResolutionSetting { displayName = "1920 x 1440", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 1920, height = 1440 } },
		new ResolutionSetting { displayName = "2048 x 1536", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 2048, height = 1536 } },
		new ResolutionSetting { displayName = "2304 x 1728", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 2304, height = 1728 } },
		new ResolutionSetting { displayName = "2560 x 1920", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 2560, height = 1920 } },
		new ResolutionSetting { displayName = "2732 x 2048", aspectRatio = AspectRatio.Legacy43, resolution = new Resolution { width = 2732, height = 2048 } }
	};

	/// <summary>
	/// Runs once when the game first initializes.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Startup()
	{
		if (File.Exists(Path.Combine(Application.persistentDataPath, "settings.prefs")) == false)
		{
			CreateNewSettingsFile();
		}

		// V-SYNC IS ON BY DEFAULT
		QualitySettings.vSyncCount = 1;
		Load();
		VersionUpgrade();
	}

	/// <summary>
	/// Based upon the version of the settings file, new properties will be added.
	/// </summary>
	static void VersionUpgrade()
	{
		if (currentSettings.version < 2)
		{
			currentSettings.useMetaballs = true;
		}

		// SETS THE CURRENT VERSION AND SAVES
		currentSettings.version = currentVersion;
		Save();
	}

	/// <summary>
	/// Saves the current settings into the settings file.
	/// </summary>
	public static void Save()
	{
		string settingsFile = Path.Combine(Application.persistentDataPath, "settings.prefs");

		if (File.Exists(settingsFile) == false)
		{
			File.Create(settingsFile).Close();
		}

		File.WriteAllText(settingsFile, JsonUtility.ToJson(currentSettings));
	}

	/// <summary>
	/// Gets the saved settings file and applies the settings to the game.
	/// </summary>
	public static void Load()
	{
		loading = true;
		string settingsFile = Path.Combine(Application.persistentDataPath, "settings.prefs");

		if (File.Exists(settingsFile) == false)
		{
			return;
		}

		JsonUtility.FromJsonOverwrite(File.ReadAllText(settingsFile), currentSettings);
		currentSettings = JsonUtility.FromJson<SettingsFile>(File.ReadAllText(settingsFile));

		loading = false;

		SetResolution(CurrentSettings.resolution);
		SetFullscreen(CurrentSettings.fullscreen, CurrentSettings.fullscreenMode);
		SetVolumes(CurrentSettings.volume, CurrentSettings.musicVolume);

		if (SceneManager.GetActiveScene().name == "Game")
		{
			SetPostProcessingDisabled(CurrentSettings.disablePostProcessing);
		}
	}

	/// <summary>
	/// If the settings file does not exist, a default, empty settings object with some initial values will be created.
	/// </summary>
	static void CreateNewSettingsFile()
	{
		currentSettings.version = currentVersion;
		currentSettings.aspectRatio = 0;
		currentSettings.resolution = 3;
		currentSettings.fullscreenMode = 0;
		currentSettings.volume = 100;
		currentSettings.musicVolume = 100;
		currentSettings.useMetaballs = true;
		Save();
		Load();
	}

	/// <summary>
	/// Gets the available resolutions based upon the current aspect ratio.
	/// </summary>
	/// <returns>All available resolutions</returns>
	public static List<Resolution> GetAvailableResolutions()
	{
		List<Resolution> availableResolutions = new List<Resolution>();
		
		foreach (ResolutionSetting setting in resolutionSettings)
		{
			if ((int)setting.aspectRatio == currentSettings.aspectRatio)
			{
				availableResolutions.Add(setting.resolution);
			}
		}

		return availableResolutions;
	}

	/// <summary>
	/// Sets the resolution of the window based upon the index of a lookup with a resolution.
	/// </summary>
	/// <param name="index">The index of a resolution to set</param>
	public static void SetResolution(int index)
	{
		List<Resolution> resolutions = GetAvailableResolutions();
		currentSettings.resolution = index;
		Screen.SetResolution(resolutions[index].width, resolutions[index].height, Screen.fullScreenMode, Application.targetFrameRate);
	}
	
	/// <summary>
	/// Sets the aspect ratio, but it does not apply changes until the resolution is set again.
	/// </summary>
	/// <param name="index">The index of the aspect ratio</param>
	public static void SetAspectRatio(int index)
	{
		currentSettings.aspectRatio = index;
	}

	/// <summary>
	/// Sets fullscreen as active or not.
	/// </summary>
	/// <param name="active">Whether or not to be fullscreen</param>
	/// <param name="mode">The full screen mode to enter into</param>
	public static void SetFullscreen(bool active, int mode)
	{
		if (active)
		{
			switch (mode)
			{
				case 0:
					Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
					break;
				case 1:
					Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
					break;
				case 2:
					Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
					break;
				default:
					break;
			}
		}
		else
		{
			Screen.fullScreenMode = FullScreenMode.Windowed;
		}

		currentSettings.fullscreen = active;
		currentSettings.fullscreenMode = (int)Screen.fullScreenMode;
	}

	/// <summary>
	/// Sets a flag that disables post processing
	/// </summary>
	/// <param name="disabled">Whether or not the post processing is disabled</param>
	public static void SetPostProcessingDisabled(bool disabled)
	{
		currentSettings.disablePostProcessing = disabled;
		GameObject.Find("Main Camera").GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled = !currentSettings.disablePostProcessing;
	}
	
	/// <summary>
	/// Sets the volumes of the game.
	/// </summary>
	/// <param name="main">The value of the volume between 0 and 100.</param>
	/// <param name="music">The value of the music volume between 0 and 100.</param>
	public static void SetVolumes(int main, int music)
	{
		if (loading)
		{
			return;
		}

		AudioListener.volume = (float)main / 100;
		Music.volumeMultiplier = (float)music / 100;
		currentSettings.volume = Mathf.RoundToInt(main);
		currentSettings.musicVolume = Mathf.RoundToInt(music);
	}

	/// <summary>
	/// Sets the flag to remove flashes in the game.
	/// </summary>
	/// <param name="active">Whether or not to remove flashes</param>
	public static void SetRemoveFlashes(bool active)
	{
		currentSettings.removeFlashes = active;
	}

	/// <summary>
	/// Sets the flag to use metaballs or not in the Room Editor.
	/// </summary>
	/// <param name="active">Whether or not to use Metaballs in the Room Editor</param>
	public static void SetUseMetaballs(bool active)
	{
		currentSettings.useMetaballs = active;
	}

	/// <summary>
	/// Sets the flag to use the Touch Joystick or not in the game.
	/// </summary>
	/// <param name="active">Whether or not to use the Touch Joystick in the game</param>
	public static void SetTouchJoystick(bool active)
	{
		currentSettings.useTouchJoystick = active;
	}

	/// <summary>
	/// Sets the saved Creator Name globally for starter changes in the Room Editor
	/// </summary>
	/// <param name="newCreatorName">The new creator name</param>
	public static void SetSavedCreatorName(string newCreatorName)
	{
		if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit)
		{
			currentSettings.savedCreatorName = newCreatorName;
			Save();
		}
	}
}
