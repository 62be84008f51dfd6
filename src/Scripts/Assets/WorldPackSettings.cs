using PolyMap;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the current world pack's settings in static state and saves them as settings.data in the
/// pack folder, one level above a world's folder.
/// </summary>
public class WorldPackSettings : MonoBehaviour
{
    /// <summary>
    /// JsonUtility reads and writes this struct field by field, using the field names as JSON keys.
    /// Renaming a field stops existing files from loading that value.
    /// </summary>
    public struct Settings
    {
        public string worldPackGUID;
        public string worldPackName;
        public string startingWorld;
        public bool speedrunnable;
        public List<string> worldProgression;
        public int timestamp;
        public string featureImage;
        public string creator;
        public string steamWorkshopID;
        public int contentVersion;
    }

    //Reference in-class so editor code doesn't need to reference this class directly.
    private static WorldPackSettings instance;
    private static Settings currentWorldPackSettings;
    public static Settings CurrentWorldPackSettings
    {
        get { return currentWorldPackSettings; }
    }

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        // Subscribing in OnEnable means a disabled component neither loads nor saves pack
        // settings.
        MapManager.PolyMapLoadedAction     += LoadSettingsFromFile;
        MapManager.PolyMapLoadedToEditorAction += LoadSettingsFromFile;
        WorldSettings.WorldSettingsSavedAction += SaveSettingsToFile;
    }

    void OnDisable()
    {
        MapManager.PolyMapLoadedAction         -= LoadSettingsFromFile;
        MapManager.PolyMapLoadedToEditorAction -= LoadSettingsFromFile;
        WorldSettings.WorldSettingsSavedAction -= SaveSettingsToFile;
    }

    /// <summary>
    /// Reset the pack settings, including generating a new GUID for the current pack.
    /// </summary>
    public static void Reset()
    {
        currentWorldPackSettings = new Settings();
        UpdateSettings();
    }

    /// <summary>
    /// Set the starting world of the current world pack
    /// </summary>
    public static void SetStartingWorld(string startingWorldName, string worldPackPath)
    {
        // The order matters. The first save writes the new starting world without checking it. The
        // second save checks that the folder exists and may replace it with the first world folder
        // that has a settings.data.
        currentWorldPackSettings.startingWorld = startingWorldName;
        //Save settings with the new starting world
        SaveSettingsToFile(worldPackPath, false);
        UpdateSettings();

        //Save again so any edits to the starting world path get saved.
        SaveSettingsToFile(worldPackPath);
    }

    static void UpdateSettings()
    {
        GenerateGUIDIfNeeded();

        // The pack name is the second-to-last segment of the project folder path. For example,
        // "Packs/MyPack/World 1" gives "MyPack". The path needs at least two segments.
        if (currentWorldPackSettings.worldPackName == "")
        {
            //Set the pack name to the directory enclosing the current poly map path (set after load).
            currentWorldPackSettings.worldPackName = MapManager.PolyMapProjectFolder.Split(Path.DirectorySeparatorChar)[MapManager.PolyMapProjectFolder.Split(Path.DirectorySeparatorChar).Length - 2];
        }

        // This is seconds since the Unix epoch, but taken from the local clock rather than UTC,
        // and truncated to int.
        currentWorldPackSettings.timestamp = (int)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

        //Try and set the creator name to the saved creator name.

        if (currentWorldPackSettings.creator == string.Empty || currentWorldPackSettings.creator == null)
        {
            // The saved creator name is used only if the pack has no creator yet. An existing
            // creator is never overwritten here.
            if (GameSettings.CurrentSettings.savedCreatorName != string.Empty)
                currentWorldPackSettings.creator = GameSettings.CurrentSettings.savedCreatorName;
        }
    }

    public static void SetFeatureImage(string featureImageString)
    {
        currentWorldPackSettings.featureImage = featureImageString;
    }

    public static void SetCreatorName(string creatorName)
    {
        //Only save the creator name if we're in the editor and typing it.
        if (!RoomEditor.instance)
            return;

        // An empty name is ignored, so clearing the field never erases the stored creator.
        if (creatorName == string.Empty)
            return;

        if(currentWorldPackSettings.creator != creatorName)
        {
            currentWorldPackSettings.creator = creatorName;
        }

        //Save it to the pack settings
        SaveSettingsToFile(null, true);

        //Save it to the game's settings; we don't need to save that one to file since it will be saved on exit.
        GameSettings.SetSavedCreatorName(creatorName);
    }

    public static void SetSpeedrunnable(bool value)
    {
        currentWorldPackSettings.speedrunnable = value;
    }

    public static void GenerateGUIDIfNeeded()
    {
        //If we don't have a GUID assigned yet, create one.
        if (string.IsNullOrEmpty(currentWorldPackSettings.worldPackGUID))
        {
            currentWorldPackSettings.worldPackGUID = Guid.NewGuid().ToString();
        }
    }

    private void SaveSettingsToFile()
    {
        SaveSettingsToFile(null, true);
    }

    public static void SaveSettingsToFile(string polyMapProjectRoot = null, bool updateSettings = true)
    {
        //Remove 'map.poly' from the map path and get the current path of the world pack.
        if (polyMapProjectRoot == null)
        {
            polyMapProjectRoot = MapManager.PolyMapProjectFolder;
            // This removes the last path segment but keeps the trailing separator. For example,
            // "Packs/MyPack/World 1" becomes "Packs/MyPack/".
            polyMapProjectRoot = polyMapProjectRoot.Remove(polyMapProjectRoot.Length - polyMapProjectRoot.Split(Path.DirectorySeparatorChar)[polyMapProjectRoot.Split(Path.DirectorySeparatorChar).Length - 1].Length);
        }

        //Create settings path
        string settingsPath = Path.Combine(polyMapProjectRoot, "settings.data");

        // A GUID is guaranteed before any write, so a saved pack never has an empty GUID.
        GenerateGUIDIfNeeded();

        if (updateSettings)
        {
            //If something goes wrong here, complain in the log.
            bool worldPackCouldNotBeFound = false;

            //If we have a starting room set...
            if (currentWorldPackSettings.startingWorld != null)
            {
                //Make sure that it exists...
                string targetDirectory = Path.Combine(polyMapProjectRoot, currentWorldPackSettings.startingWorld);
                if (!Directory.Exists(targetDirectory))
                {
                    Debug.Log("Couldn't find starting world at '" + targetDirectory + "'");
                    worldPackCouldNotBeFound = true;
                }
            }

            //If there's no starting room or the starting room is invalid...
            if (string.IsNullOrEmpty(currentWorldPackSettings.startingWorld) || worldPackCouldNotBeFound == true)
            {
                // The search covers the sibling folders of the current world. The first one
                // returned by the file system that contains a settings.data becomes the starting
                // world.
                string[] fileLocations = Directory.GetDirectories(new DirectoryInfo(MapManager.PolyMapProjectFolder).Parent.ToString());
                //Search through all world directories in this world pack...
                foreach (string fileLocation in fileLocations)
                {
                    //If we can find a settings.data in that directory...
                    if (File.Exists(Path.Combine(fileLocation, "settings.data")))
                    {
                        //Set it as the starting room.
                        currentWorldPackSettings.startingWorld = new DirectoryInfo(fileLocation).Name;
                        Debug.Log("[WorldPackSettings] Starting world set to empty / not found. Setting starting world to: " + currentWorldPackSettings.startingWorld);
                        //Save settings
                        File.WriteAllText(settingsPath, JsonUtility.ToJson(currentWorldPackSettings));
                        break;
                    }
                }
            }
            UpdateSettings();
        }

        //Don't allow saving the OG worlds pack settings for now.
        if (settingsPath.Contains("Official Maps"))
            return;

        //Create a new settings file.
        if (!File.Exists(settingsPath)) 
            File.Create(settingsPath).Close();

        //Write the setting file contents
        File.WriteAllText(settingsPath, JsonUtility.ToJson(currentWorldPackSettings));
    }

    /// <summary>
    /// Called from lateinit in MapManager after the new world has loaded.
    /// </summary>
    public static void LoadSettingsFromFile(string name)
    {
        //Testing stuff
        bool loadingOGSettings = false;

        string location = MapManager.PolyMapProjectFolder;
        location = location.Remove(location.Length - location.Split(Path.DirectorySeparatorChar)[location.Split(Path.DirectorySeparatorChar).Length - 1].Length);
        //Determine which file to save to (the map.poly is stored in the worldname subfolders...)
        string settingsPath = Path.Combine(location, "settings.data");

        // Paths under "Official Maps" return here before the loaded action is invoked, so
        // listeners are not notified.
        if (settingsPath.Contains("Official Maps"))
        {
            return;
        }

        // If the file is missing, the defaults are written straight away, so the generated GUID
        // stays the same on later loads.
        if (!loadingOGSettings)
        {
            //Remove whatever settings are already loaded...
            if (!File.Exists(settingsPath))
            {
                //Load a new set of default world settings if previous doesn't exist
                currentWorldPackSettings = new Settings();
                //Save default settings as new settings
                SaveSettingsToFile(null, true);
            }
            else //If we already have a world pack and are loading it.
            {
                // On a parse error, the settings already in memory are kept, and the loaded action
                // below still fires.
                try
                {
                    currentWorldPackSettings = JsonUtility.FromJson<Settings>(File.ReadAllText(settingsPath));
                }
                catch (Exception e)
                {
                    Debug.LogError("[WorldPackSettings] Couldn't parse world pack settings JSON. More info below.");
                    Debug.LogError(e);
                }
            }
            loadingOGSettings = true;
        }

        WorldPackSettingsLoadedAction?.Invoke();
    }

    public static void LoadOfficialPackSettings()
    {
        // JsonUtility gives any field missing from this JSON its default value, so speedrunnable
        // is false and contentVersion is 0.
        currentWorldPackSettings = JsonUtility.FromJson<Settings>("{\"worldPackGUID\":\"8651f68f-f757-4108-a6f9-28afd861a110\",\"worldPackName\":\"Official Worlds\",\"startingWorld\":\"World 1\",\"worldProgression\":[\"d13309c1-6f5d-4dc5-998c-74eb3e080e94\",\"f1282f0e-4939-4698-b18f-5879c158d8cb\",\"071ca262-30b0-41ad-9b8c-8985e3e3213f\",\"f8294612-fe4b-4875-9249-121759b4c065\",\"17cc16ee-792a-45f7-8768-0de5ff0b71c4\",\"78c43bcd-216c-4007-b534-4136c609345b\",\"d7915beb-6944-4abd-981c-52033df3f4f8\",\"cc2ea206-1777-4e62-ae76-f456bddb1dba\",\"137af624-71fb-4a1f-9ee5-701caa2b0ec3\",\"f43e9f4f-4b99-4aa6-bfac-b8176302a455\",\"f3d38a42-4924-420d-9731-542320f5fb24\",\"45063969-725b-45ec-a53c-52c1f7c48a88\"],\"timestamp\":0,\"featureImage\":\"\",\"creator\":\"Example Game Team\",\"steamWorkshopID\":\"\"}");
    }

    /// <summary>
    /// Called from Room Editor Canvas after a world is loaded and the World Pack Settings items are created.
    /// </summary>
    public static Action WorldPackSettingsLoadedAction;
}
