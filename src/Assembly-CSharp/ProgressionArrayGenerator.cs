/*
 * Works out the linear order of worlds in a world pack, and of rooms in a world, by following door
 * targets stored in each room's polymap file on disk. GetWorldProgressionArray starts at a world's
 * starting room, scans that room's polymap for a door, or a door nested inside a ThrowableItem,
 * that leads to a room not yet visited, and repeats from that room, collecting room GUIDs.
 * GetPackProgressionArray starts at the pack's starting world, makes sure its room progression is
 * stored (computing and saving it with GetWorldProgressionArray if needed), then hops from the
 * polymap of each world's last room to the next world, collecting world GUIDs.
 * GetPackCompleteProgressionAsDisplayArray merges both into one flat list of world and room names.
 * Every settings file is JSON named settings.data and is read with JsonUtility.
 */
using RSSystem;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ProgressionArrayGenerator : MonoBehaviour
{
    /// <summary>
    /// Holds only roomToLoad, so JsonUtility can read that field out of a full door's JSON and
    /// ignore the rest.
    /// </summary>
    public struct DoorImpersonator
    {
#pragma warning disable CS0649
        public string roomToLoad;
#pragma warning restore CS0649
    }

    /// <summary>
    /// Returns a string array of the GUID's of worlds you can visit linearly in a world pack.
    /// If the world pack has no starting world set, this returns a blank string array.
    /// Warning: Call this on a threaded operation or expect hangs. This gets *big* progression arrays.
    /// </summary>
    /// <param name="path">The absolute or relative path to the world pack directory.</param>
    /// <param name="forceSave">If this should save a progression array too the starting world pack.</param>
    public static string[] GetPackProgressionArray(string path, bool forceSave = false)
    {
        #region World Pack Settings
        // A missing pack settings file throws, while most later problems log and return an empty
        // array instead.
        string worldPackSettingsFile = Path.Combine(path, "settings.data");

        if (!File.Exists(worldPackSettingsFile))
            throw new System.Exception($"Could not find world pack settings at {worldPackSettingsFile}");

        WorldPackSettings.Settings worldPackSettings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(worldPackSettingsFile));
        #endregion

        List<string> progressionArray = new List<string>();

        bool endOfLoop = false;

        if (worldPackSettings.startingWorld == string.Empty)
        {
            Debug.LogError($"Starting world not set for: {path}. Returning silently.");
            return new string[0] { };
        }

        /*
         All we need to find the starting room for a level pack is the
         world pack's settings file. A simple Json deserialization and
         we're done. Then we do standard level load process to find the,
         pointer to the next room.

         We need this to use the polymap file and find nearest pointer.
        */

        string worldName = worldPackSettings.startingWorld;
        string polymapFilePath = string.Empty;

        string worldPath = Path.Combine(path, worldName);
        string roomSettingsFile = Path.Combine(worldPath, "settings.data");
        #region Check for First Settings File
        if (!File.Exists(roomSettingsFile))
        {
            throw new System.Exception($"Could not find first world settings at {roomSettingsFile}");
        }
        #endregion
        WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(roomSettingsFile));
        string lastRoomGUID;

        // The starting world's room progression is rebuilt when it is empty or forceSave is set,
        // and written back to its settings file so later calls reuse it.
        if (worldSettings.roomProgression.Count == 0 | forceSave)
        {
            List<string> newProgression = new List<string>(GetWorldProgressionArray(worldPath));
            if (newProgression.Count == 0)
            {
                Debug.LogError($"Could not find get starting world progression for: '{path}' ('{worldName}'). Returning silently.");
                return new string[0] { };
            }
            worldSettings.roomProgression = newProgression;
            File.WriteAllText(roomSettingsFile, JsonUtility.ToJson(worldSettings));
        }

        progressionArray.Add(worldSettings.worldGUID);
        // The last room of the starting world is where the door to the next world is expected.
        lastRoomGUID = worldSettings.roomProgression[worldSettings.roomProgression.Count - 1];

        // Looks in every world folder's room subfolders for the room whose GUID is lastRoomGUID;
        // the break leaves only the subfolder loop, so a match in a later world replaces an
        // earlier one.
        string[] directories = Directory.GetDirectories(path);
        foreach (string dir in directories)
        {
            string worldSettingsFile = Path.Combine(dir, "settings.data");
            if (File.Exists(worldSettingsFile))
            {
                WorldSettings.Settings settingsFile = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(worldSettingsFile));
                string[] subDirectories = Directory.GetDirectories(dir);
                foreach (string subDir in subDirectories)
                {
                    string roomSettingsFilePath = Path.Combine(subDir, "settings.data");
                    if (File.Exists(roomSettingsFilePath))
                    {
                        RoomSettings.Settings roomSettings = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(roomSettingsFilePath));
                        if (roomSettings.roomGUID == lastRoomGUID)
                        {
                            // Built from the room's stored name rather than from subDir.
                            polymapFilePath = Path.Combine(dir, roomSettings.roomName, "polymap.data");
                            break;
                        }
                    }
                }
            }
        }

        // With no matching room there is no map to follow, and the result holds only the starting
        // world's GUID.
        if (polymapFilePath == string.Empty)
        {
            endOfLoop = true;
        }

        if (!File.Exists(polymapFilePath) && polymapFilePath != string.Empty)
        {
            Debug.LogError($"Could not find map to scan at: '{polymapFilePath}'. Returning silently.");
            return new string[0] { };
        }

        // Lets the first hop continue even when it resolves to the same map path; after that, a
        // hop back to the current map ends the walk.
        bool firstSearch = true;

        //Now we have a pointer to get where we're going.
        while (!endOfLoop)
        {
            // Each entry takes two lines: a type tag such as "Door", then that entry's JSON on the
            // next line.
            List<string> polymap = new List<string>(File.ReadAllLines(polymapFilePath));
            string foundWorldGUID = string.Empty;
            string foundWorldName = string.Empty;
            bool foundRoom = false;

            for (int i = 0; i < polymap.Count; i++)
            {
                if (polymap[i] == "Door")
                {
                    DoorImpersonator doorInfo = JsonUtility.FromJson<DoorImpersonator>(polymap[i + 1]);

                    worldName = doorInfo.roomToLoad;
                    // A door with no target is skipped and the scan moves on.
                    if (worldName == string.Empty)
                    {
                        continue;
                    }

                    string backupRoomToLoad = worldName;

                    // The first character is dropped and the rest is used as a world folder name.
                    worldName = worldName.Remove(0, 1);
                    // If path is absolute, Path.Combine discards the earlier segments, so this
                    // resolves to path/worldName/settings.data.
                    if (File.Exists(Path.Combine(Application.persistentDataPath, "Custom", path, worldName, "settings.data")) && worldName != string.Empty)
                    {
                        WorldSettings.Settings founCommunityWorldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Custom", path, worldName, "settings.data")));
                        // Worlds already in the result are skipped, so doors leading back to
                        // earlier worlds can't make the walk loop.
                        if (progressionArray.Contains(founCommunityWorldSettings.worldGUID))
                        {
                            continue;
                        }
                        foundWorldGUID = founCommunityWorldSettings.worldGUID;
                        foundWorldName = founCommunityWorldSettings.worldName;
                        worldName = founCommunityWorldSettings.worldName;
                        foundRoom = true;
                        break;
                    }
                    else if (backupRoomToLoad != string.Empty)
                    {
                        // Otherwise the raw target is compared with each world's GUID; the scan of
                        // the polymap stops once a match sets foundRoom.
                        directories = Directory.GetDirectories(path);

                        foreach (string dir in directories)
                        {
                            string worldSettingsFile = Path.Combine(dir, "settings.data");

                            if (File.Exists(worldSettingsFile))
                            {
                                WorldSettings.Settings foundOfficialWorldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(worldSettingsFile));

                                if (backupRoomToLoad == foundOfficialWorldSettings.worldGUID && !progressionArray.Contains(foundOfficialWorldSettings.worldGUID))
                                {
                                    foundWorldGUID = foundOfficialWorldSettings.worldGUID;
                                    foundWorldName = foundOfficialWorldSettings.worldName;
                                    foundRoom = true;
                                }
                            }
                        }
                        if (foundRoom) break;
                    }
                }

                // A ThrowableItem whose JSON holds an escaped "\nDoor" carries a door serialized
                // inside it.
                if (polymap[i] == "ThrowableItem" && polymap[i + 1].Contains("\\nDoor"))
                {
                    // Cuts from the door marker and then after the first '}', e.g. a tail of
                    // \nDoor\n{"roomToLoad":"x"},"a":1} becomes \nDoor\n{"roomToLoad":"x"}.
                    string doorString = polymap[i + 1].Remove(0, polymap[i + 1].IndexOf("\\nDoor"));
                    int foundAt = doorString.IndexOf('}');
                    if (foundAt != doorString.Length - 1)
                        doorString = doorString.Remove(foundAt + 1);

                    bool unraveled = false;
                    string lastString;

                    // Regex.Unescape is applied until the text stops changing, so escaping nested
                    // to any depth is undone.
                    while (!unraveled)
                    {
                        lastString = doorString;

                        doorString = System.Text.RegularExpressions.Regex.Unescape(doorString);

                        if (lastString == doorString)
                        {
                            unraveled = true;
                        }
                    }

                    // After unescaping, the last line is the door's JSON object.
                    string[] lines = doorString.Split('\n');
                    worldName = JsonUtility.FromJson<DoorImpersonator>(lines[lines.Length - 1]).roomToLoad;

                    string backupRoomToLoad = worldName;

                    if (backupRoomToLoad != string.Empty)
                    {
                        // Unlike a plain door, the folder is looked up directly under path here.
                        worldName = worldName.Remove(0, 1);
                        if (File.Exists(Path.Combine(path, worldName, "settings.data")) && worldName != string.Empty)
                        {
                            WorldSettings.Settings roomSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(path, worldName, "settings.data")));
                            if (progressionArray.Contains(roomSettings.worldGUID))
                            {
                                continue;
                            }
                            foundWorldGUID = roomSettings.worldGUID;
                            foundWorldName = roomSettings.worldName;
                            foundRoom = true;
                            break;
                        }
                        else if (backupRoomToLoad != string.Empty)
                        {
                            directories = Directory.GetDirectories(path);

                            foreach (string dir in directories)
                            {
                                string worldSettingsFile = Path.Combine(dir, "settings.data");

                                if (File.Exists(worldSettingsFile))
                                {
                                    WorldSettings.Settings foundOfficialWorldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(worldSettingsFile));

                                    if (backupRoomToLoad == foundOfficialWorldSettings.worldGUID && !progressionArray.Contains(foundOfficialWorldSettings.worldGUID))
                                    {
                                        foundWorldGUID = foundOfficialWorldSettings.worldGUID;
                                        foundWorldName = foundOfficialWorldSettings.worldName;
                                        foundRoom = true;
                                    }
                                }
                            }
                            if (foundRoom) break;
                        }
                    }
                }
            }

            if (foundRoom)
            {
                // The GUID is recorded before the next map is found, so even a world whose map
                // can't be reached appears in the result.
                progressionArray.Add(foundWorldGUID);

                string roomFolder = Path.Combine(path, foundWorldName);

                string pathToMap = polymapFilePath;

                if (File.Exists(Path.Combine(roomFolder, "settings.data")))
                {
                    WorldSettings.Settings foundWorldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(roomFolder, "settings.data")));

                    string roomName = "";
                    directories = Directory.GetDirectories(roomFolder);
                    foreach (string dir in directories)
                    {
                        if (!File.Exists(Path.Combine(dir, "settings.data")))
                            continue;
                        RoomSettings.Settings room = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(Path.Combine(dir, "settings.data")));
                        // Chooses the room listed last in the found world's stored progression; if
                        // that list is empty, roomName stays "" and the path becomes
                        // roomFolder/polymap.data.
                        if (foundWorldSettings.roomProgression.Count > 0 && room.roomGUID == foundWorldSettings.roomProgression[foundWorldSettings.roomProgression.Count - 1])
                        {
                            roomName = room.roomName;
                            break;
                        }
                    }

                    pathToMap = Path.Combine(roomFolder, roomName, "polymap.data");
                }
                // Jumps to the found world's map; if it is missing, or is the map just scanned
                // (after the first hop), the walk ends.
                if (File.Exists(pathToMap) && !(pathToMap == polymapFilePath && !firstSearch))
                {
                    firstSearch = false;
                    polymapFilePath = pathToMap;
                    continue;
                }

            }

            // Reached when no new door was found or the next map can't be used.
            endOfLoop = true;
        }

        return progressionArray.ToArray();
    }

    /// <summary>
    /// Returns room GUIDs in door order starting with the world's starting room, or an empty array
    /// when settings, starting room or first map are missing.
    /// </summary>
    public static string[] GetWorldProgressionArray(string path)
    {
        string worldSettingsFile = Path.Combine(path, "settings.data");
        if (!File.Exists(worldSettingsFile))
        {
            Debug.LogError($"Could not find world settings at '{worldSettingsFile}'. Failing silently.");
            return new string[0] { };
        }
        WorldSettings.Settings ws = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(worldSettingsFile));
        List<string> progressionArray = new List<string>();
        bool endOfLoop = false;

        string roomName = ws.startingRoom;

        #region Null Room Name
        if (roomName == string.Empty)
        {
            Debug.LogWarning("Encountered world with no starting room set. Returning empty world progression string array.");
            return new string[0] { };
        }
        #endregion

        string polymapFilePath = Path.Combine(path, roomName, "polymap.data");
        string roomSettingsFile = Path.Combine(path, roomName, "settings.data");
        #region Automated Check for Post-Load Settings File
        // Falls back to the world's first subfolder, which throws if there are none;
        // GetDirectories gives full paths, and Path.Combine with a rooted second part returns that
        // part unchanged.
        if (!File.Exists(roomSettingsFile))
        {
            Debug.Log($"Could not find room settings file at {roomSettingsFile}. Attempting automated fix.");
            string newRoomName = Directory.GetDirectories(path)[0];
            roomName = newRoomName;
            polymapFilePath = Path.Combine(path, roomName, "polymap.data");
            roomSettingsFile = Path.Combine(path, roomName, "settings.data");
            if (File.Exists(roomSettingsFile))
            {
                // The fallback room is saved as the starting room only when its settings file
                // exists.
                ws.startingRoom = newRoomName;
                File.WriteAllText(worldSettingsFile, JsonUtility.ToJson(ws));
            }
        }
        #endregion
        if (File.Exists(roomSettingsFile))
        {
            progressionArray.Add(JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(roomSettingsFile)).roomGUID);
        }
        else
        {
            throw new System.Exception($"Could not find room settings file at {roomSettingsFile}");
        }

        // Declared outside the loop, so values from a previous map remain until overwritten.
        string foundWorldGUID = string.Empty;
        string foundRoomName = string.Empty;

        #region Fail Safe
        if (!File.Exists(polymapFilePath))
        {
            Debug.LogError($"Could not find map to scan at: '{polymapFilePath}'. Returning silently.");
            return new string[0] { };
        }
        #endregion

        //Now we have a pointer to get where we're going.
        while (!endOfLoop)
        {
            List<string> polymap = new List<string>(File.ReadAllLines(polymapFilePath));
            bool foundRoom = false;

            for (int i = 0; i < polymap.Count; i++)
            {
                if (polymap[i] == "Door")
                {
                    DoorImpersonator doorInfo = JsonUtility.FromJson<DoorImpersonator>(polymap[i + 1]);

                    // Here the target is used as a room folder name as it stands, with no
                    // character dropped.
                    roomName = doorInfo.roomToLoad;

                    if (File.Exists(Path.Combine(path, roomName, "settings.data")) && roomName != string.Empty)
                    {
                        RoomSettings.Settings roomSettings = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(Path.Combine(path, roomName, "settings.data")));
                        foundWorldGUID = roomSettings.roomGUID;
                        foundRoomName = roomSettings.roomName;
                        // Rooms already visited are skipped, so doors back to earlier rooms don't
                        // loop.
                        if (progressionArray.Contains(foundWorldGUID))
                        {
                            continue;
                        }
                        foundRoom = true;
                        break;
                    }
                    else if (roomName != string.Empty)
                    {
                        string[] directories = Directory.GetDirectories(path);

                        foreach (string dir in directories)
                        {
                            string dirSettingsFile = Path.Combine(dir, "settings.data");

                            if (File.Exists(dirSettingsFile))
                            {
                                RoomSettings.Settings foundOfficialWorldSettings = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(dirSettingsFile));
                                foundWorldGUID = foundOfficialWorldSettings.roomGUID;
                                foundRoomName = foundOfficialWorldSettings.roomName;
                                if (roomName == foundOfficialWorldSettings.roomGUID && !progressionArray.Contains(foundWorldGUID))
                                {
                                    foundRoom = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (polymap[i] == "ThrowableItem" && polymap[i + 1].Contains("\\nDoor"))
                {
                    // Same unwrapping of a door nested in a ThrowableItem as in
                    // GetPackProgressionArray.
                    string doorString = polymap[i + 1].Remove(0, polymap[i + 1].IndexOf("\\nDoor"));
                    int foundAt = doorString.IndexOf('}');
                    if (foundAt != doorString.Length - 1)
                        doorString = doorString.Remove(foundAt + 1);

                    bool unraveled = false;
                    string lastString;

                    while (!unraveled)
                    {
                        lastString = doorString;

                        doorString = System.Text.RegularExpressions.Regex.Unescape(doorString);

                        if (lastString == doorString)
                        {
                            unraveled = true;
                        }
                    }

                    string[] lines = doorString.Split('\n');
                    roomName = JsonUtility.FromJson<DoorImpersonator>(lines[lines.Length - 1]).roomToLoad;

                    if (File.Exists(Path.Combine(path, roomName, "settings.data")) && roomName != string.Empty)
                    {
                        RoomSettings.Settings roomSettings = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(Path.Combine(path, roomName, "settings.data")));
                        foundWorldGUID = roomSettings.roomGUID;
                        foundRoomName = roomSettings.roomName;
                        if (progressionArray.Contains(foundWorldGUID))
                        {
                            continue;
                        }
                        foundRoom = true;
                        break;
                    }
                    else if (roomName != string.Empty)
                    {
                        string[] directories = Directory.GetDirectories(path);

                        foreach (string dir in directories)
                        {
                            string dirSettingsFile = Path.Combine(dir, "settings.data");

                            if (File.Exists(dirSettingsFile))
                            {
                                RoomSettings.Settings foundOfficialWorldSettings = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(dirSettingsFile));

                                foundWorldGUID = foundOfficialWorldSettings.roomGUID;
                                foundRoomName = foundOfficialWorldSettings.roomName;
                                if (roomName == foundOfficialWorldSettings.roomGUID && !progressionArray.Contains(foundWorldGUID))
                                {
                                    foundRoom = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (foundRoom)
            {
                progressionArray.Add(foundWorldGUID);

                // The next map is the found room's polymap; if it is missing the walk ends after
                // recording that room.
                polymapFilePath = Path.Combine(path, foundRoomName, "polymap.data");
                if (File.Exists(polymapFilePath))
                {
                    continue;
                }

            }

            endOfLoop = true;
        }

        return progressionArray.ToArray();
    }

    /// <summary>
    /// Returns world and room names in play order: for each world GUID from the pack walk, finds
    /// the folder with that GUID, adds the world, then adds its rooms.
    /// </summary>
    public static ProgressionDisplayItem[] GetPackCompleteProgressionAsDisplayArray(string packDirectory)
    {
        List<ProgressionDisplayItem> displayItems = new List<ProgressionDisplayItem>();

        string[] packProgression = GetPackProgressionArray(packDirectory, false);

        foreach (string worldProgressionString in packProgression)
        {
            bool foundWorld = false;

            // The pack folder is listed again for each world GUID; GUIDs with no matching folder
            // add nothing.
            string[] directories = Directory.GetDirectories(packDirectory);
            foreach (string dir in directories)
            {
                if (!foundWorld)
                {
                    string worldSettingsFile = Path.Combine(dir, "settings.data");
                    if (File.Exists(worldSettingsFile))
                    {
                        WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(worldSettingsFile));
                        if (worldSettings.worldGUID == worldProgressionString)
                        {
                            displayItems.Add(new ProgressionDisplayItem() { name = worldSettings.worldName, world = true });
                            foundWorld = true;

                            // Room order is recomputed from the maps here rather than read from
                            // the stored roomProgression.
                            string[] progression = GetWorldProgressionArray(dir);

                            foreach (string progressionString in progression)
                            {
                                bool foundRoom = false;

                                string[] roomDirectories = Directory.GetDirectories(dir);
                                // Room GUIDs with no matching subfolder add nothing.
                                foreach (string roomDirectory in roomDirectories)
                                {
                                    if (!foundRoom)
                                    {
                                        string roomSettingsFile = Path.Combine(roomDirectory, "settings.data");
                                        if (File.Exists(roomSettingsFile))
                                        {
                                            RoomSettings.Settings roomSettings = JsonUtility.FromJson<RoomSettings.Settings>(File.ReadAllText(roomSettingsFile));
                                            if (roomSettings.roomGUID == progressionString)
                                            {
                                                displayItems.Add(new ProgressionDisplayItem() { name = roomSettings.roomName, world = false });
                                                foundRoom = true;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        return displayItems.ToArray();
    }

    /// <summary>
    /// One line of the progression list; world is true for a world heading and false for a room
    /// under it.
    /// </summary>
    public struct ProgressionDisplayItem
    {
        public string name;
        public bool world;
    }
}
