/*
 * Finds world and room folders on disk by GUID. Each direct subfolder of the given directory is
 * checked for a settings.data JSON file, and the first one whose GUID matches is returned. Folders
 * without that file, or whose file can't be read or parsed, are skipped, and null means no match.
 * The GetSettings methods repeat the lookup and then parse the same file again, so the GUID must
 * exist: a null path makes Path.Combine throw.
 */
using System.IO;
using UnityEngine;

public static class PackFileHelper
{
    public static string GetPathFromWorldGUID(string guid, string packDirectory)
    {
        string[] foldersInWorldPacksDir = Directory.GetDirectories(packDirectory);
        // Only one level is searched, and matches are tried in the order Directory.GetDirectories
        // returns.
        foreach (string childDirectory in foldersInWorldPacksDir)
        {
            string tempSettingsPath = Path.Combine(childDirectory, "settings.data");
            if (File.Exists(tempSettingsPath))
            {
                // Read or parse errors for one folder are swallowed so the search moves on to the
                // next folder.
                try
                {
                    WorldSettings.Settings settingsFromChild = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(tempSettingsPath));
                    if (settingsFromChild.worldGUID == guid)
                    {
                        return childDirectory;
                    }
                }
                catch
                {
                }
            }
        }

        // No worlds with matching GUID found.
        return null;
    }

    public static string GetPathFromRoomGUID(string guid, string worldDirectory)
    {
        string[] foldersInWorldPacksDir = Directory.GetDirectories(worldDirectory);
        foreach (string childDirectory in foldersInWorldPacksDir)
        {
            string tempSettingsPath = Path.Combine(childDirectory, "settings.data");
            if (File.Exists(tempSettingsPath))
            {
                try
                {
                    // Same search as the world lookup, matching roomGUID from the room settings
                    // instead.
                    RSSystem.RoomSettings.Settings settingsFromChild = JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(File.ReadAllText(tempSettingsPath));
                    if (settingsFromChild.roomGUID == guid)
                    {
                        return childDirectory;
                    }
                }
                catch
                {
                }
            }
        }

        // No rooms with matching GUID found.
        return null;
    }

    public static WorldSettings.Settings GetSettingsFromWorldGUID(string guid, string packDirectory)
    {
        return JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(GetPathFromWorldGUID(guid, packDirectory), "settings.data")));
    }

    public static RSSystem.RoomSettings.Settings GetSettingsFromRoomGUID(string guid, string worldDirectory)
    {
        return JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(File.ReadAllText(Path.Combine(GetPathFromRoomGUID(guid, worldDirectory), "settings.data")));
    }
}
