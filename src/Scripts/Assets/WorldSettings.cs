using PolyMap;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Save the properties of the current level.
/// Data is saved to a setting.data file in the root of the world's folder.
/// </summary>
public static class WorldSettings
{
    /// <summary>
    /// Saved as settings.data directly inside the world folder. Pack settings live one level
    /// higher.
    /// </summary>
    public struct Settings
    {
        public string worldGUID;
        public string worldName;
        public string startingRoom;
        public List<string> roomProgression;
    }

    private static Settings currentWorldSettings;
    public static Settings CurrentWorldSettings
    {
        get { return currentWorldSettings; }
    }

    /// <summary>
    /// Called from InitializeBeforeSceneLoad in GameCore.
    /// </summary>
    public static void Reset()
    {
        // UpdateSettings reads the room set name display, so RoomEditor must already be set up
        // when this is called.
        currentWorldSettings = new Settings();
        UpdateSettings();
    }

    /// <summary>
    /// Set the starting room of the current world
    /// </summary>
    public static void SetStartingRoom(string startingRoomName)
    {
        currentWorldSettings.startingRoom = startingRoomName;
        // The settings are updated before saving so the file gets a GUID and the current world
        // name.
        UpdateSettings();
        SaveSettingsToFile();
    }

    static void UpdateSettings()
    {
        //If we don't have a GUID assigned yet, create one.
        if (string.IsNullOrEmpty(currentWorldSettings.worldGUID))
        {
            currentWorldSettings.worldGUID = Guid.NewGuid().ToString();
        }

        //Set the world name
        UpdateWorldName();
    }

    public static void UpdateWorldName()
    {
        // The display text always overwrites the name, so a name loaded from file is replaced on
        // the next update.
        currentWorldSettings.worldName = RoomEditor.RoomSetNameDisplay.text;
    }

    public static void SaveSettingsToFile()
    {
        //Create settings path
        string settingsPath = Path.Combine(MapManager.PolyMapProjectFolder, "settings.data");

        //If we're saving a world with an empty starting room somehow encoded into it, find the first room directory with settings to start us off and save that.

        if (string.IsNullOrEmpty(currentWorldSettings.startingRoom))
        {
            string currentlyLoadedWorldDirectory = MapManager.PolyMapProjectFolder;

            // Room folders inside this world are checked in the order the file system returns
            // them. The first one containing a settings.data becomes the starting room.
            string[] worldDirectories = Directory.GetDirectories(currentlyLoadedWorldDirectory);
            //Search through all directories in this world...
            foreach (string worldDirectory in worldDirectories)
            {
                //If we can find a settings.data in that directory...
                if (File.Exists(Path.Combine(worldDirectory, "settings.data")))
                {
                    //Set it as the starting room.
                    currentWorldSettings.startingRoom = new DirectoryInfo(worldDirectory).Name;
                    Debug.Log("[WorldSettings] Starting room set to empty. Setting starting room to: " + currentWorldSettings.startingRoom);
                    //Save settings
                    File.WriteAllText(settingsPath, JsonUtility.ToJson(currentWorldSettings));
                    break;
                }
            }
        }

        UpdateSettings();
        //Create a new settings file.
        try
        {
            // Any IO error is swallowed, and WorldSettingsSavedAction fires whether or not the
            // write succeeded.
            if (!File.Exists(settingsPath)) File.Create(settingsPath).Close();

            //Write the setting file contents
            File.WriteAllText(settingsPath, JsonUtility.ToJson(currentWorldSettings));
        }
        catch { }

        WorldSettingsSavedAction?.Invoke();
    }

    /// <summary>
    /// Called from lateinit in MapManager after the new world has loaded.
    /// </summary>
    public static void LoadSettingsFromFile(string name)
    {
        //Testing stuff
        int loadingOGSettings = 0;

        //Determine which file to save to (the map.poly is stored in the worldname subfolders...)
        string settingsPath = Path.Combine(MapManager.PolyMapProjectFolder, "settings.data");

        if (loadingOGSettings == 0)
        {
            //Remove whatever settings are already loaded...
            if (!File.Exists(settingsPath))
            {
                //Load a new set of default world settings if previous doesn't exist
                currentWorldSettings = new Settings();
                //Save default settings as new settings
                SaveSettingsToFile();
            }
            else
            {
                try
                {
                    // On a parse error, the previously loaded settings stay active, and the loaded
                    // action still fires.
                    currentWorldSettings = JsonUtility.FromJson<Settings>(File.ReadAllText(settingsPath));
                }
                catch (Exception e)
                {
                    Debug.LogError("[WorldSettings] Couldn't parse world settings JSON. More info below.");
                    Debug.LogError(e);
                }
            }
        }

        WorldSettingsLoadedAction?.Invoke();
    }

    /// <summary>
    /// Called from SaveSettingsToFile() after world settings are saved.
    /// WorldParallax subscribe to this event as to not immediately bake parallax sprites when loading a world.
    /// </summary>
    public static Action WorldSettingsSavedAction;

    /// <summary>
    /// Called from LoadSettingsFromFile() after world settings are loaded.
    /// WorldParallax subscribe to this event as to not immediately bake parallax sprites when loading a world.
    /// </summary>
    public static Action WorldSettingsLoadedAction;
}
