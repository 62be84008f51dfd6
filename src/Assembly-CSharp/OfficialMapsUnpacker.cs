/*
 * Copies the bundled official maps from the streaming assets folder into the temporary cache
 * folder at startup, keeping the same World N / Room M folder layout. For each of 12 worlds with
 * 10 rooms each, it creates the destination folders and copies the room's polymap, settings and
 * en-US language files, then the world's own settings file. Missing source files are skipped, and
 * existing destination files are overwritten.
 */
using System.IO;
using UnityEngine;

public static class OfficialMapsUnpacker
{
    /// <summary>
    /// Unity calls this once when the runtime loads, after the first scene by default.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Unpack()
    {
        string sourcePath = Path.Combine(Application.streamingAssetsPath, "Official Maps");
        string destinationPath = Path.Combine(Application.temporaryCachePath, "Official Maps");

        // CreateDirectory returns the existing folder if it is already there, so running this
        // again does not fail.
        DirectoryInfo destinationDirInfo = Directory.CreateDirectory(destinationPath);

        for (int world = 1; world <= 12; world++)
        {
            DirectoryInfo worldInfo = Directory.CreateDirectory(Path.Combine(destinationDirInfo.FullName, string.Format("World {0}", world)));

            for (int room = 1; room <= 10; room++)
            {
                DirectoryInfo roomInfo = Directory.CreateDirectory(Path.Combine(worldInfo.FullName, string.Format("Room {0}", room)));

                string polymapPath = Path.Combine(roomInfo.FullName, "polymap.data");
                string roomSettingsPath = Path.Combine(roomInfo.FullName, "settings.data");
                string roomLanguagePath = Path.Combine(roomInfo.FullName, "en-US.lang");

                string sourceMapFolder = Path.Combine(sourcePath, string.Format("World {0}", world), string.Format("Room {0}", room));

                CopyFile(Path.Combine(sourceMapFolder, "polymap.data"), polymapPath);
                CopyFile(Path.Combine(sourceMapFolder, "settings.data"), roomSettingsPath);
                CopyFile(Path.Combine(sourceMapFolder, "en-US.lang"), roomLanguagePath);
            }

            string worldSettingsPath = Path.Combine(worldInfo.FullName, "settings.data");
            CopyFile(Path.Combine(Application.streamingAssetsPath, "Official Maps", string.Format("World {0}", world), "settings.data"), worldSettingsPath);
        }
    }

    private static void CopyFile(string source, string destination)
    {
        if (File.Exists(source))
        {
            File.Copy(source, destination, true);
        }
    }
}
