/*
 * Converts a world-pack folder into a single text file and back. Packing writes a version line,
 * then the pack, world and room settings JSON and each room's polymap text between the marker
 * lines described below, walking the pack, then its worlds, then their rooms. Importing runs in
 * CheckImportFolder on Start and on each focus change: every file in the Inbox folder under
 * persistentDataPath goes to UnpackFromFile, which checks the version and header, and is then
 * deleted. UnpackPack writes into Packs/Imported/<pack GUID>/<pack name>, with UnpackWorld and
 * UnpackRoom creating one folder per world and room. Names must pass NameCleaner unchanged, and
 * any failure below the pack level deletes the whole pack folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WorldPacker : MonoBehaviour
{
    /// <summary>
    /// Receives the number of packs imported in one CheckImportFolder pass, and is only invoked
    /// when that number is above zero.
    /// </summary>
    public static Action<int> PackListUpdatedAction;
    /// <summary>
    /// Receives a short reason code, such as "INCOMPATIBLE_VERSION" or "INVALID_ROOM_NAME", when an
    /// import is refused.
    /// </summary>
    public static Action<string> PackImportFailedAction;

    /// <summary>
    /// UnpackFromFile reads characters 1 to 3 of this line as the version, so "v001" gives 1. It
    /// uses the line's full length of 5 as the offset where the pack start marker must begin.
    /// </summary>
    private static readonly string versionMarker = "v001\n";

    // ---
    // Pack format:
    // ---PACK START---
    // {These settings resemble the one readable within WorldPackSettings.cs. This defines every clearable world within the pack.}
    // ---PACK DATA START---
    // ---WORLD START---
    // {Every world within the pack which you want cleared.}
    // ---WORLD DATA START---
    // ---ROOM START---
    // {Checkpoint room settings.}
    // ---ROOM DATA START---
    // {Checkpoint polymap.}
    // ---ROOM END---
    // ---ROOM START---
    // {Following checkpoint room settings.}
    // ---ROOM DATA START---
    // {Following checkpoint polymap.}
    // ---ROOM END---
    // {Repeat from '---ROOM START---' for any number of rooms within this given world.}
    // ---WORLD END---
    // {Repeat from '---WORLD START---' for any number of worlds within this given world pack folder.}
    // ---PACK END---

    public static readonly string packDirectory = "Packs";
    public static readonly string importDirectory = "Imported";
    public static readonly string exportDirectory = "Exported";

    /// <summary>
    /// Every marker ends in a newline, and their lengths are used as offsets when slicing packs
    /// apart. Changing any marker text moves those offsets and breaks reading of existing files.
    /// </summary>
    public static readonly string packStartMarker = "---PACK START---\n";
    public static readonly string packDataStartMarker = "---PACK DATA START---\n";
    public static readonly string packEndMarker = "---PACK END---\n";

    private static readonly string worldStartMarker = "---WORLD START---\n";
    private static readonly string worldDataStartMarker = "---WORLD DATA START---\n";
    private static readonly string worldEndMarker = "---WORLD END---\n";

    private static readonly string roomStartMarker = "---ROOM START---\n";
    private static readonly string roomDataStartMarker = "---ROOM DATA START---\n";
    private static readonly string roomEndMarker = "---ROOM END---\n";

    /// <summary>
    /// Pack, world and room settings all share the file name settings.data and are told apart only
    /// by folder depth.
    /// </summary>
    private static readonly string roomPolyMapFileName = "polymap.data";
    private static readonly string roomSettingsFileName = "settings.data";
    private static readonly string worldSettingsFileName = "settings.data";
    private static readonly string packSettingsFileName = "settings.data";

    /// <summary>
    /// Reset at the start of each CheckImportFolder pass and raised by UnpackPack after each pack
    /// it finishes.
    /// </summary>
    private static int packImportCounter = 0;

    void Start()
    {
        // Inbox, Packs/Exported and Packs/Imported are created up front so the import scan and
        // later writes find their folders.
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Inbox")))
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Inbox"));
        }
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, packDirectory, exportDirectory)))
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, packDirectory, exportDirectory));
        }
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, packDirectory, importDirectory)))
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, packDirectory, importDirectory));
        }

        CheckImportFolder();
    }

    void OnApplicationFocus()
    {
        CheckImportFolder();
    }

    public static void CheckImportFolder()
    {
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Inbox"))) return;

        packImportCounter = 0;
        string[] filesInInbox = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Inbox"));
        // UnpackFromFile logs its own failures, so each file is normally deleted after one
        // attempt, whether or not it was imported.
        foreach (string file in filesInInbox)
        {
            try
            {
                Debug.Log("[WorldPacker] Unpacking: " + file);
                UnpackFromFile(file);
                File.Delete(file);
            }
            catch (Exception e)
            {
                Debug.LogError("[WorldPacker] Couldn't import world pack file. More info below.");
                Debug.LogError(e);
            }
        }

        if (packImportCounter > 0)
            PackListUpdatedAction?.Invoke(packImportCounter);
    }

    /// <summary>
    /// Writes the given Workshop ID into a packed file, then into the settings of the source pack
    /// under Custom/&lt;last shared name&gt;. A missing packed file is logged and nothing changes.
    /// </summary>
    public static void InjectSteamWorkshopIDToWorldPackFile(string path, string id)
    {
        if (!File.Exists(path))
        {
            Debug.LogError("[WorldPacker] Couldn't inject Steam Workshop ID to World Pack file. File not found.");
            return;
        }

        string fileText = File.ReadAllText(path);

        // This is a plain text replacement of each empty "steamWorkshopID":"" entry. It matches
        // only JSON written without spaces, as JsonUtility.ToJson writes it, and only while the
        // field is still empty.
        fileText = fileText.Replace("\"steamWorkshopID\":\"\"", "\"steamWorkshopID\":\"" + id + "\"");

        File.WriteAllText(path, fileText);

        Debug.Log("[WorldPacker] Steam Workshop ID injected to World Pack file. Injected ID: " + id + ", to: " + path);

        InjectSteamWorkshopIDToWorldPackSettings(Path.Combine(new string[] { Application.persistentDataPath, "Custom", ShareRoomButton.lastSharedName, "settings.data" }), id);
    }

    private static void InjectSteamWorkshopIDToWorldPackSettings(string path, string id)
    {
        if (!File.Exists(path))
        {
            Debug.LogError("[WorldPacker] Couldn't inject Steam Workshop ID to World Pack settings. File not found.");
            return;
        }

        WorldPackSettings.Settings settings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(path));

        settings.steamWorkshopID = id;

        File.WriteAllText(path, JsonUtility.ToJson(settings));

        Debug.Log("[WorldPacker] Steam Workshop ID injected to World Pack settings. Injected ID: " + id + ", to: " + path);
    }

    /// <summary>
    /// A folder is packed only if it holds settings.data. Otherwise packString stays empty, and
    /// resultPath is still created and written as an empty file.
    /// </summary>
    public static void PackToFile(string folder, string resultPath)
    {
        string packString = string.Empty;

        if (File.Exists(Path.Combine(folder, packSettingsFileName)))
        {
            Debug.Log("[WorldPacker] Found " + Path.Combine(folder, packSettingsFileName) + ". Recognized as world pack.");
            packString = versionMarker + PackWorldPack(folder);
        }
        else
        {
            Debug.Log("[WorldPacker] Didn't find: " + Path.Combine(folder, packSettingsFileName) + ".");
            Debug.LogError("[WorldPacker] Couldn't indentify folder structure.");
        }

        if (!File.Exists(resultPath))
        {
            File.Create(resultPath).Close();
        }

        File.WriteAllText(resultPath, packString);
    }

    private static string PackWorldPack(string packFolder)
    {
        string packString = "";

        packString += packStartMarker;
        packString += File.ReadAllText(Path.Combine(packFolder, packSettingsFileName)) + "\n";
        packString += packDataStartMarker;

        // Worlds are packed in the order of worldProgression: for each GUID, the first subfolder
        // whose world settings match is taken. Every subfolder must hold settings.data, or
        // File.ReadAllText throws.
        string[] worldDirectories = Directory.GetDirectories(packFolder);
        List<string> worlds = new List<string>();
        WorldPackSettings.Settings packSettings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(Path.Combine(packFolder, packSettingsFileName)));
        for (int w = 0; w < packSettings.worldProgression.Count; w++)
        {
            string guidToFind = packSettings.worldProgression[w];
            foreach (string wDir in worldDirectories)
            {
                if (JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(wDir, worldSettingsFileName))).worldGUID == guidToFind)
                {
                    worlds.Add(wDir);
                    break;
                }
            }
        }
        // If the matched list and the subfolder count differ, for example three world folders but
        // two GUIDs in worldProgression, the progression order is dropped. All subfolders are then
        // packed in GetDirectories order.
        if (worldDirectories.Length != worlds.Count)
        {
            worlds = new List<string>(worldDirectories);
        }

        foreach (string worldDirectory in worlds)
        {
            packString += PackWorld(worldDirectory);
        }

        packString += packEndMarker;

        return packString;
    }

    /// <summary>
    /// Folders without settings.data are logged and contribute nothing. Before packing, worldName
    /// is set to the folder's last path segment and saved back to disk, so ".../MyPack/Forest"
    /// packs as "Forest", the name UnpackWorld later uses as the folder name.
    /// </summary>
    private static string PackWorld(string worldFolder)
    {
        string packString = "";

        if (!File.Exists(Path.Combine(worldFolder, worldSettingsFileName)))
        {
            Debug.LogError("[WorldPacker] Missing files. Path: " + worldFolder + ".");
            return "";
        }

        WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(worldFolder, worldSettingsFileName)));
        worldSettings.worldName = worldFolder.Split(Path.DirectorySeparatorChar)[worldFolder.Split(Path.DirectorySeparatorChar).Length - 1];
        File.WriteAllText(Path.Combine(worldFolder, worldSettingsFileName), JsonUtility.ToJson(worldSettings));

        string[] roomDirectories = Directory.GetDirectories(worldFolder);

        // World opening.
        packString += worldStartMarker;
        packString += File.ReadAllText(Path.Combine(worldFolder, worldSettingsFileName));
        // This newline after the settings JSON is removed again on import, because UnpackWorld's
        // slice stops one character before the world data marker.
        packString += "\n" + worldDataStartMarker;

        // Rooms.
        for (int i = 0; i < roomDirectories.Length; i++)
        {
            packString += PackRoom(roomDirectories[i]);
        }

        // World ending.
        packString += worldEndMarker;

        return packString;
    }

    /// <summary>
    /// A room missing either file is logged and skipped with an empty string. As with worlds,
    /// roomName is rewritten from the folder name and saved before packing.
    /// </summary>
    private static string PackRoom(string roomFolder)
    {
        string packString = "";

        if (!File.Exists(Path.Combine(roomFolder, roomPolyMapFileName)) || !File.Exists(Path.Combine(roomFolder, roomSettingsFileName)))
        {
            Debug.LogError("[WorldPacker] Missing files. Path: " + roomFolder + ".");
            return "";
        }

        RSSystem.RoomSettings.Settings roomSettings = JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(File.ReadAllText(Path.Combine(roomFolder, roomSettingsFileName)));
        roomSettings.roomName = roomFolder.Split(Path.DirectorySeparatorChar)[roomFolder.Split(Path.DirectorySeparatorChar).Length - 1];
        File.WriteAllText(Path.Combine(roomFolder, roomSettingsFileName), JsonUtility.ToJson(roomSettings));

        // Room opening.
        packString += roomStartMarker;
        // Unlike the world case, UnpackRoom keeps this newline as part of the settings text it
        // writes back.
        packString += File.ReadAllText(Path.Combine(roomFolder, roomSettingsFileName)) + "\n";
        packString += roomDataStartMarker;

        // Room contents.
        packString += File.ReadAllText(Path.Combine(roomFolder, roomPolyMapFileName)) + "\n";

        // Room ending.
        packString += roomEndMarker;

        return packString;
    }

    public static void UnpackFromFile(string pathToPackedFile)
    {
        try
        {
            if (!Directory.Exists(Path.Combine(Application.persistentDataPath, packDirectory, importDirectory)))
            {
                Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, packDirectory, importDirectory));
            }

            if (!File.Exists(pathToPackedFile))
            {
                Debug.LogError("[WorldPacker] Couldn't find packed file.");
                return;
            }

            string pack = File.ReadAllText(pathToPackedFile);

            // A file shorter than four characters makes Substring throw, which the outer catch
            // logs.
            string versionString = pack.Substring(0, 4);
            if (versionString != string.Empty)
            {
                string possibleVersionKeyString = versionString.Substring(1, 3);
                int version = 0;
                // For example, "v001" yields "001" and version 1. A pack from before the version
                // line starts with "---P", so "--P" fails to parse and version stays 0. Such a
                // file is accepted as legacy only if it begins with the pack start marker.
                if (int.TryParse(possibleVersionKeyString, out version))
                {
                    Debug.Log(string.Format("[WorldPacker] Version number extracted: {0}", version));
                }
                else
                {
                    Debug.LogWarning("[WorldPacker] Couldn't parse version number. Checking if this is a legacy pack (before 1.2).");

                    if (pack.Substring(0, packStartMarker.Length) == packStartMarker)
                    {
                        UnpackPack(pack, version);
                        return;
                    }

                    PackImportFailedAction?.Invoke("NOT_LEGACY");
                    Debug.LogError("[WorldPacker] Pack is not a legacy pack. Unable to unpack.");
                    return;
                }

                // Versions above 1 are refused with INCOMPATIBLE_VERSION.
                if (version > 1)
                {
                    PackImportFailedAction?.Invoke("INCOMPATIBLE_VERSION");
                    Debug.LogError("[WorldPacker] Incompatible version. Update the game and retry unpack.");
                    return;
                }

                // For versioned files, the pack start marker must sit right after the 5-character
                // version line.
                if (pack.Substring(versionMarker.Length, packStartMarker.Length) == packStartMarker)
                {
                    Debug.Log("[WorldPacker] Pack is valid. Starting unpack.");
                    UnpackPack(pack, version);
                    return;
                }
            }

            Debug.LogError("[WorldPacker] Couldn't indentify folder structure.");
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't unpack file: " + pathToPackedFile + ". Reason in next log message.");
            Debug.LogError(e);
        }
    }

    private static void UnpackPack(string pack, int version)
    {
        string packSettings = string.Empty;
        if (version > 0)
        {
            // With the version line, settings start at 5 + 17 = 22. For 40 characters of JSON the
            // data marker sits at 22 + 40 + 1 = 63, and 63 − 17 − 1 − 5 = 40, so the length
            // excludes the newline PackWorldPack adds after the settings.
            packSettings = pack.Substring(versionMarker.Length + packStartMarker.Length, pack.IndexOf(packDataStartMarker) - packStartMarker.Length - 1 - versionMarker.Length);
        }
        else
        {
            // Legacy packs have no version line, so only the 17-character start marker and the
            // trailing newline are removed.
            packSettings = pack.Substring(packStartMarker.Length, pack.IndexOf(packDataStartMarker) - packStartMarker.Length - 1);
        }

        WorldPackSettings.Settings settings = JsonUtility.FromJson<WorldPackSettings.Settings>(packSettings);

        // The GUID becomes the top import folder name, so a pack without one is refused.
        if (settings.worldPackGUID == string.Empty)
        {
            PackImportFailedAction?.Invoke("MISSING_PACK_GUID");
            Debug.LogError("Attempting to unpack a world pack which has no GUID. Cannot import safely. Not importing pack.");
            return;
        }

        // A name that NameCleaner.Clean would change is refused rather than cleaned.
        if (settings.worldPackName != NameCleaner.Clean(settings.worldPackName))
        {
            PackImportFailedAction?.Invoke("INVALID_PACK_NAME");
            Debug.LogError("Attempting to unpack a world pack which has an invalid name. Not importing pack.");
            return;
        }

        string importFolder = Path.Combine(Application.persistentDataPath, packDirectory, importDirectory);
        string pathToPackFolder = Path.Combine(importFolder, settings.worldPackGUID);
        string packFolder = Path.Combine(pathToPackFolder, settings.worldPackName);

        // The GUID and the name must each resolve to a path one or more levels inside their
        // parent. This stops values such as ".." or an absolute path from placing the pack outside
        // the import folder.
        if (!IsInsideFolder(pathToPackFolder, importFolder) || !IsInsideFolder(packFolder, pathToPackFolder))
        {
            PackImportFailedAction?.Invoke("MISSING_PACK_GUID");
            Debug.LogError("Attempting to unpack a world pack which has an invalid GUID. Not importing pack.");
            return;
        }

        try
        {
            // An earlier import with the same GUID is removed first, so a reimport replaces it
            // completely.
            if (Directory.Exists(pathToPackFolder))
            {
                Directory.Delete(pathToPackFolder, true);
            }

            Directory.CreateDirectory(packFolder);

            string packSettingsPath = Path.Combine(packFolder, packSettingsFileName);
            if (!File.Exists(packSettingsPath))
            {
                File.Create(packSettingsPath).Close();
            }
            File.WriteAllText(packSettingsPath, packSettings);

            // Splitting on the world start marker leaves the version line, pack header and
            // settings in piece 0, so the loop starts at 1. Each later piece holds one world with
            // its rooms and end markers, and the last piece also carries the pack end marker.
            string[] worlds = pack.Split(new string[] { worldStartMarker }, StringSplitOptions.RemoveEmptyEntries);
            for (int w = 1; w < worlds.Length; w++)
            {
                UnpackWorld(packFolder, worlds[w], version);
            }
        }
        catch (Exception e)
        {
            // Any failure from a world or room removes the partly written pack folder and is
            // rethrown for UnpackFromFile to log. In that case the counter is not raised.
            if (Directory.Exists(pathToPackFolder))
            {
                Directory.Delete(pathToPackFolder, true);
            }
            Debug.LogError("Pack import failed. (Cleaned up remnants.)");
            throw e;
        }

        packImportCounter++;
    }

    /// <summary>
    /// Both paths are made absolute, and the folder gets exactly one trailing separator before an
    /// ordinal, case-sensitive prefix test. For folder "/data/Imported", the path
    /// "/data/Imported/abc" passes, while "/data/Imported2" and "/data/Imported" itself fail.
    /// </summary>
    private static bool IsInsideFolder(string path, string folder)
    {
        string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.Ordinal);
    }

    private static void UnpackWorld(string pathToWorldPackFolder, string world, int version)
    {
        // The one character dropped before the data marker is the newline PackWorld writes after
        // the world settings.
        string worldSettings = world.Substring(0, world.IndexOf(worldDataStartMarker) - 1);

        WorldSettings.Settings settings = JsonUtility.FromJson<WorldSettings.Settings>(worldSettings);

        if (settings.worldName != NameCleaner.Clean(settings.worldName))
        {
            PackImportFailedAction?.Invoke("INVALID_WORLD_NAME");
            throw new Exception("Invalid world name.");
        }

        string pathToWorldFolder = Path.Combine(pathToWorldPackFolder, settings.worldName);

        if (!Directory.Exists(pathToWorldFolder))
        {
            Directory.CreateDirectory(pathToWorldFolder);
        }

        string worldSettingsPath = Path.Combine(pathToWorldFolder, worldSettingsFileName);
        if (!File.Exists(worldSettingsPath))
        {
            File.Create(worldSettingsPath).Close();
        }
        File.WriteAllText(worldSettingsPath, worldSettings);

        // As with worlds, piece 0 of the split is the world's own settings and data marker, so
        // rooms start at index 1.
        string[] rooms = world.Split(new string[] { roomStartMarker }, StringSplitOptions.RemoveEmptyEntries);
        for (int r = 1; r < rooms.Length; r++)
        {
            UnpackRoom(pathToWorldFolder, rooms[r], version);
        }
    }

    private static void UnpackRoom(string pathToWorldFolder, string room, int version)
    {
        // The settings slice keeps the newline written before the room data marker.
        string roomSettings = room.Substring(0, room.IndexOf(roomDataStartMarker));

        RSSystem.RoomSettings.Settings settings = JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(roomSettings);

        if (settings.roomName != NameCleaner.Clean(settings.roomName))
        {
            PackImportFailedAction?.Invoke("INVALID_ROOM_NAME");
            throw new Exception("Invalid room name.");
        }

        string pathToRoomFolder = Path.Combine(pathToWorldFolder, settings.roomName);

        Directory.CreateDirectory(pathToRoomFolder);

        File.WriteAllText(Path.Combine(pathToRoomFolder, roomSettingsFileName), roomSettings);

        // The polymap runs from just after the data marker to the room end marker, so it includes
        // the trailing newline PackRoom added.
        int pmStart = room.IndexOf(roomDataStartMarker) + roomDataStartMarker.Length;
        int pmEnd = room.IndexOf(roomEndMarker);

        // Only versioned packs are checked against the combined item cost limit; legacy packs are
        // written as they are. A failing room throws after its settings file is written, and
        // UnpackPack then deletes the whole pack folder.
        if (version > 0)
        {
            if (PolyMap.ItemManager.GetCombinedCostFromString(room.Substring(pmStart, pmEnd - pmStart)) > PolyMap.ItemManager.MaxCombinedItemCost)
            {
                PackImportFailedAction?.Invoke("ROOM_EXCEEDED_MAXIMUM_TOTAL_ITEM_COST");
                throw new Exception("Item maximum cost exceeded.");
            }
        }

        File.WriteAllText(Path.Combine(pathToRoomFolder, roomPolyMapFileName), room.Substring(pmStart, pmEnd - pmStart));
    }
}
