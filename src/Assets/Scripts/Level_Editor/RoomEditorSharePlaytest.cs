/*
 * Runs a playtest of a world pack and records which worlds and rooms were entered, and in what
 * order. StartPlaytest resets the shared static state, loads the pack's starting world and
 * switches to Play mode. Each room load during the test then adds the room's GUID and notes rooms
 * whose item checks fail. Re-entering an earlier world flags an invalid progression. When the pack
 * is completed, the recorded order is written into the pack and world settings files and the
 * content version is raised. Then either the share UI or the fail UI opens. A mode toggle ends the
 * test early. The static lists are reset on start and on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Language;
using PolyMap;

public class RoomEditorSharePlaytest : MonoBehaviour
{
    private static RoomEditorSharePlaytest instance;

    [SerializeField]
    private GameObject playtestingNotification;
    [SerializeField]
    private GameObject shareUIPrefab;

    /// <summary>
    /// Every event handler here returns at once unless this is true, so room loads and pack
    /// completion outside a playtest are ignored.
    /// </summary>
    public static bool PlaytestActive { get; private set; } = false;

    public static string packPath = string.Empty;
    public static string packName = string.Empty;

    private static string previousWorldName = string.Empty;
    private static string previousRoomName = string.Empty;

    // world GUID with list of room GUIDs in the order visited
    private static Dictionary<string, List<string>> progressionGUIDs = new Dictionary<string, List<string>>();

    /// <summary>
    /// Entries have the form "world — room" and are built from the last two segments of the loaded
    /// room path.
    /// </summary>
    private static List<string> roomsWithFailedChecks = new List<string>();

    public static List<string> roomsWithInvalidProgression { get; private set; } = new List<string>();  // name

    public static List<string> visitedWorlds = new List<string>(); // GUID

    /// <summary>
    /// Becomes false again once OpenFailUI has shown the invalid list, because that call clears it.
    /// </summary>
    public static bool IsPackProgressionInvalid()
    {
        return (roomsWithInvalidProgression.Count > 0);
    }

    /// <summary>
    /// Static events are subscribed here and removed in OnDestroy, so a destroyed instance is never
    /// called.
    /// </summary>
    private void Awake() {
        instance = this;
        RoomEditor.ModeToggleAction += OnPlaytestInterrupt;
        Door.CommunityPackCompletedAction += OnPackComplete;
        MapManager.PolyMapLoadedAction += OnRoomLoad;
        playtestingNotification.SetActive(false);
    }

    private void OnDestroy()
    {
        PlaytestActive = false;
        roomsWithFailedChecks = new List<string>();
        roomsWithInvalidProgression = new List<string>();
        progressionGUIDs = new Dictionary<string, List<string>>();
        visitedWorlds = new List<string>();
        RoomEditor.ModeToggleAction -= OnPlaytestInterrupt;
        Door.CommunityPackCompletedAction -= OnPackComplete;
        MapManager.PolyMapLoadedAction -= OnRoomLoad;
    }

    public static void StartPlaytest () {
        if (PlaytestActive)
        {
            return;
        }
        instance.StartCoroutine(instance.StartPlaytestCoroutine());
    }

    private IEnumerator StartPlaytestCoroutine () {
        // Set before the coroutine's first yield, so a second StartPlaytest call in the same
        // frames returns early.
        PlaytestActive = true;
        roomsWithFailedChecks = new List<string>();
        roomsWithInvalidProgression = new List<string>();
        progressionGUIDs = new Dictionary<string, List<string>>();
        visitedWorlds = new List<string>();
        playtestingNotification.SetActive(true);

        // Builds persistentDataPath/Custom/<current pack>/<starting world>.
        RoomEditor.LoadWorld(Path.Combine(Path.Combine(new string[] { Application.persistentDataPath, "Custom", ListUI.currentWorldPack }), WorldPackSettings.CurrentWorldPackSettings.startingWorld));
        yield return new WaitForEndOfFrame();
        // The loaded world is given two end-of-frame waits before the mode switch and before its
        // settings are read.
        yield return new WaitForEndOfFrame();

        GetComponent<RoomEditor>().SetEditingMode(RoomEditor.EditorMode.Play);
        RoomEditor.CheckVoidLineActive();

        AddCurrentGUID();
    }

    private static void OnRoomLoad (string a) {
        if (!PlaytestActive)
        {
            return;
        }
        instance.StartCoroutine(instance.OnRoomLoadCoroutine());
    }

    private IEnumerator OnRoomLoadCoroutine () {
        // Waits until the end of the frame before reading the current world and room settings and
        // the check results.
        yield return new WaitForEndOfFrame();

        AddCurrentGUID();

        if (ItemManager.AreChecksFailing())
        {
            // Example: a path ending in World1/Room3 gives the entry "World1 — Room3".
            string[] pathArray = MapManager.LastLoadedPolyMapPath.Split(Path.DirectorySeparatorChar);
            string roomName = pathArray[pathArray.Length - 1];
            string worldName = pathArray[pathArray.Length - 2];
            roomsWithFailedChecks.Add(worldName + " — " + roomName);
            GetComponent<RoomEditor>().UpdateToggleButtonSpriteWarning(true);
        } else {
            GetComponent<RoomEditor>().UpdateToggleButtonSpriteWarning(false);
        }
    }

    private static void OnPlaytestInterrupt () {
        if (!PlaytestActive)
        {
            return;
        }
        instance.playtestingNotification.SetActive(false);
        PlaytestActive = false;
    }

    private static void OnPackComplete ()
    {
        if (!PlaytestActive) {
            return;
        }

        SetProgressionArrays();
        IncrementContentVersion();

        if (roomsWithFailedChecks.Count == 0 && roomsWithInvalidProgression.Count == 0) {
            OpenShareUI();
        } else {
            OpenFailUI();
        }
        instance.playtestingNotification.SetActive(false);
        PlaytestActive = false;
    }

    /// <summary>
    /// Builds the visit record. A new world gets an empty room list and is added to visitedWorlds.
    /// A world that is already known but is not the latest one in visitedWorlds, as in A, then B,
    /// then A again, flags the room that was entered before and toggles the editing mode. Room
    /// GUIDs are added per world in first-visit order without duplicates, so r1, r2, r1 gives [r1,
    /// r2].
    /// </summary>
    private static void AddCurrentGUID () {
        string worldGUID = WorldSettings.CurrentWorldSettings.worldGUID;
        string roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;

        if (!progressionGUIDs.ContainsKey(worldGUID)) {
            progressionGUIDs.Add(worldGUID, new List<string>());
            visitedWorlds.Add(worldGUID);
        } else if (progressionGUIDs.ContainsKey(worldGUID) && visitedWorlds[visitedWorlds.Count - 1] != worldGUID) {
            roomsWithInvalidProgression.Add(previousWorldName + " — " + previousRoomName);
            GameObject.Find("Room Editor Canvas(Clone)").GetComponent<RoomEditor>().ToggleEditingMode();
            return;
        }

        // Saved only after the progression check, so these always name the room entered before the
        // current one.
        previousWorldName = WorldSettings.CurrentWorldSettings.worldName;
        previousRoomName = RSSystem.RoomSettings.CurrentRoomSettings.roomName;

        List<string> worldRoomGUIDList = new List<string>();
        // After the branch above the key always exists, so TryGetValue replaces the placeholder
        // list with the stored one.
        progressionGUIDs.TryGetValue(worldGUID, out worldRoomGUIDList);
        
        if (!worldRoomGUIDList.Contains(roomGUID)) {
            worldRoomGUIDList.Add(roomGUID);
        }
        
        progressionGUIDs[worldGUID] = worldRoomGUIDList;
    }

    private static void SetProgressionArrays () {
        // get the folder of this pack
        string augmentedPackPath = new DirectoryInfo(MapManager.LastLoadedPolyMapPath).Parent.Parent.FullName;
        string packSettingsPath = Path.Combine(augmentedPackPath, "settings.data");

        // get the file that contains the pack settings
        string packFile = File.ReadAllText(packSettingsPath);
        WorldPackSettings.Settings packSettings = JsonUtility.FromJson<WorldPackSettings.Settings>(packFile);
        // Replaced, not appended to, so the settings hold only this run's world order, in the
        // dictionary's enumeration order.
        packSettings.worldProgression = new List<string>();

        foreach (KeyValuePair<string, List<string>> pair in progressionGUIDs) {
            // add world entry
            packSettings.worldProgression.Add(pair.Key);

            // open this world's settings file
            string worldSettingsPath = Path.Combine(PackFileHelper.GetPathFromWorldGUID(pair.Key, augmentedPackPath), "settings.data");
            string worldSettingsText = File.ReadAllText(worldSettingsPath);
            WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(worldSettingsText);
            worldSettings.roomProgression = new List<string>();

            // set room progression to the current test run and close
            foreach (string guid in pair.Value) {
                worldSettings.roomProgression.Add(guid);
            }

            // set file contents and close
            File.WriteAllText(worldSettingsPath, JsonUtility.ToJson(worldSettings));
        }

        // set world progression to the current test run and close
        File.WriteAllText(packSettingsPath, JsonUtility.ToJson(packSettings));
    }

    /// <summary>
    /// Re-reads the pack settings from disk, so the progression that SetProgressionArrays has just
    /// written is kept.
    /// </summary>
    private static void IncrementContentVersion () {
        // get the folder of this pack
        string augmentedPackPath = new DirectoryInfo(MapManager.LastLoadedPolyMapPath).Parent.Parent.FullName;
        string packSettingsPath = Path.Combine(augmentedPackPath, "settings.data");

        // get the file that contains the settings for the pack
        string packFile = File.ReadAllText(packSettingsPath);
        WorldPackSettings.Settings packSettings = JsonUtility.FromJson<WorldPackSettings.Settings>(packFile);

        // increment and close
        packSettings.contentVersion++;
        File.WriteAllText(packSettingsPath, JsonUtility.ToJson(packSettings));
    }

    private static void OpenShareUI () {
        // open the share UI for the pack
        instance.GetComponent<RoomEditor>().SetEditingMode(RoomEditor.EditorMode.Edit);
        // Returns to Edit mode and the pack's starting world before the share UI is built over it.
        RoomEditor.LoadWorld(Path.Combine(packPath, WorldPackSettings.CurrentWorldPackSettings.startingWorld));
        Instantiate(instance.shareUIPrefab, instance.transform.parent);
        ShareUI.Open();
        try
        {
            // Writes the .worldpack into the export folder. If this fails, the error is logged,
            // the fail view is shown and the ShareRoomButton statics below are left unchanged.
            WorldPacker.PackToFile(packPath, Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.exportDirectory, packName + ".worldpack"));
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to open share UI: {e}");
            ShareUI.ShowFailUI();
            return;
        }

        // set the most recent pack ID, path, and name for future use
        string settingsFile = Path.Combine(packPath, "settings.data");
        // Reads the workshop ID from the pack settings after the pack file has been written.
        ShareRoomButton.lastSharedSteamID = JsonUtility.FromJson<WorldPackSettings.Settings>(System.IO.File.ReadAllText(settingsFile)).steamWorkshopID;
        ShareRoomButton.lastSharedSourcePath = packPath;
        ShareRoomButton.lastSharedName = packName;
        ShareRoomButton.lastSharedPath = Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.exportDirectory, packName + ".worldpack");

        ShareUI.ShowSuccessUI();
    }

    public static void OpenFailUI () {
        // open the fail UI for the pack
        instance.GetComponent<RoomEditor>().SetEditingMode(RoomEditor.EditorMode.Edit);
        RoomEditor.LoadWorld(Path.Combine(packPath, WorldPackSettings.CurrentWorldPackSettings.startingWorld));
        Instantiate(instance.shareUIPrefab, instance.transform.parent);
        ShareUI.Open();

        // Invalid progression takes precedence: failed-check rooms are shown only when no
        // progression fault was recorded.
        if (roomsWithInvalidProgression.Count == 0) {
            ShareUI.ShowPlaytestFailUI(roomsWithFailedChecks, false);
        } else {
            bool fromSolved = true;
            ShareUI.ShowPlaytestFailUI(roomsWithInvalidProgression, fromSolved);
            roomsWithInvalidProgression = new List<string>();
        }
    }
}
