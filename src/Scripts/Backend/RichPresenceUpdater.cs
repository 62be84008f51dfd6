using System;
using System.IO;
using UnityEngine;

public class RichPresenceUpdater : MonoBehaviour
{
    private bool hasEncounteredException = false;

    private void Awake()
    {
        PolyMap.MapManager.PolyMapLoadedAction += OnRoomLoad;
    }

    private void OnDestroy()
    {
        PolyMap.MapManager.PolyMapLoadedAction -= OnRoomLoad;
    }

    void Update()
    {
        if (hasEncounteredException == true) return;

        // Must run RunCallbacks() to keep Rich Presence running
        if (RichPresence.discord != null)
        {
            try
            {
                RichPresence.discord.RunCallbacks();
            }
            catch (Exception exception)
            {
                Debug.LogError(String.Format("Error running callbacks for Discord rich presence: {0}", exception));
                hasEncounteredException = true;
            }
        }
    }

    void OnApplicationQuit()
    {
        // Must dispose before application quits!!
        // If you don't, your game will crash on exit.
        if (RichPresence.discord != null)
            RichPresence.discord.Dispose();
    }

    private void OnRoomLoad(string roomName)
    {
        //Setting state while inside the editor looks weird.
        if (GameObject.Find("Room Editor Canvas(Clone)")) return;

        UpdateInGameState(PolyMap.MapManager.LastLoadedPolyMapPath);
    }

    void UpdateInGameState(string path)
    {
        //Empty path. LastLoadedPolyMapPath isn't directly used here so this shouldn't error.
        if (path.IndexOf(Path.DirectorySeparatorChar) == -1) path = PolyMap.MapManager.LastLoadedPolyMapPath;

        string[] splitPath = path.Split(Path.DirectorySeparatorChar);
        string worldName = splitPath[splitPath.Length - 1];
        string roomName = splitPath[splitPath.Length - 2];

        //Official world pack
        if (path.Contains("Official Maps"))
        {
            RichPresence.SetInGameState(roomName, worldName);
        }
        else //Community level; portalmanager and other related parts will bug otherwise.
        {
            string packName = splitPath[splitPath.Length - 3];
            string creatorName = string.Empty;

            try
            {
                creatorName = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(Path.Combine(CommunityLevelSelect.lastGeneratedPath, "settings.data"))).creator;
            }
            catch (Exception e)
            {
                Debug.LogError($"Couldn't get pack creator name: {e}");
            }

            RichPresence.SetInCommunityGameState(roomName, worldName, packName, creatorName);
        }

    }
}
