/*
 * Keeps one static set of per-room settings in step with the map lifecycle. Loading a map, to play
 * or to the editor, reads the settings from a JSON file in the map's project folder, or makes and
 * saves a new one if it is missing. Saving a map pulls the current values back from the UI and
 * writes them out, and leaving the editor resets them. All state is static, and the component
 * instance is only used to run a coroutine. That coroutine waits two frames after a load and, if
 * no void has been set yet, places the void below the lowest item.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;
using PolyMap;

namespace RSSystem
{
    public class RoomSettings : MonoBehaviour
    {
        private static RoomSettings instance;

        internal static Settings CurrentRoomSettings;

        /// <summary>
        /// Empty until a map is loaded, and cleared again by Reset; SaveSettingsToFile does nothing
        /// while it is empty.
        /// </summary>
        internal static string savedMapName = "";

        public static System.Action RoomSettingsLoadedAction;

        /// <summary>
        /// Settings is a struct, so callers get a copy, and changing it does not change the stored
        /// settings.
        /// </summary>
        public static RoomSettings.Settings GetCurrentRoomSettings
        {
            get
            {
                return CurrentRoomSettings;
            }
        }

        /// <summary>
        /// Serialized with JsonUtility, so these public fields are exactly what goes into
        /// settings.data.
        /// </summary>
        public struct Settings
        {
            public string roomGUID;
            public string roomName;
            public string roomDisplayTitle;

            //1 = Red
            //2 = Green
            //3 = Blue

            public int[] availableFriends;
            public int companionHealthDegradationMultiplier;

            public int themeID;
            public int musicID;
            public int abilityID;

            public bool blueLiquid;
            public bool redDamageFlash;

            /// <summary>
            /// False means no void height has been decided for this room yet;
            /// SetVoidHeightIfNecessary works one out and sets this to true.
            /// </summary>
            public bool hasVoid;
            public float voidHeight;
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Each subscription is removed again in OnDisable, so a disabled component no longer
        /// responds to map or editor events.
        /// </summary>
        private void OnEnable()
        {
            PolyMap.MapManager.PolyMapLoadedAction += LoadSettingsFromFile;
            PolyMap.MapManager.PolyMapLoadedToEditorAction += LoadSettingsFromFile;
            PolyMap.MapManager.PolyMapSavedAction += SaveSettingsToFile;
            RoomEditor.EditorExitAction += Reset;
        }

        private void OnDisable()
        {
            PolyMap.MapManager.PolyMapLoadedAction -= LoadSettingsFromFile;
            PolyMap.MapManager.PolyMapLoadedToEditorAction -= LoadSettingsFromFile;
            PolyMap.MapManager.PolyMapSavedAction -= SaveSettingsToFile;
            RoomEditor.EditorExitAction -= Reset;
        }

        /// <summary>
        /// The blank settings get a fresh GUID from UpdateGUID, and their name is read from the
        /// editor's name display.
        /// </summary>
        public static void Reset()
        {
            CurrentRoomSettings = new Settings();
            savedMapName = "";
            UpdateGUID();
        }

        public static void UpdateGUID(bool force = false)
        {
            // An existing GUID is kept unless force is true, so a room keeps the same GUID across
            // saves.
            if ((CurrentRoomSettings.roomGUID == string.Empty || CurrentRoomSettings.roomGUID == null) || force)
                CurrentRoomSettings.roomGUID = System.Guid.NewGuid().ToString();
            UpdateRoomName();
        }

        public static void UpdateRoomName()
        {
            CurrentRoomSettings.roomName = RoomEditor.RoomNameDisplay.text;
        }

        public static void UpdateRoomName(string newName)
        {
            CurrentRoomSettings.roomName = newName;
        }

        public static void UpdateVoidHeight(float newVoidHeight)
        {
            CurrentRoomSettings.voidHeight = newVoidHeight;
        }

        public static void SaveSettingsToFile()
        {
            if (savedMapName == "")
                return;

            // Reads the UI first so the file holds the latest edits, then makes sure a GUID
            // exists.
            RoomSettingsUI.UpdateDataFromUI();
            UpdateGUID();

            try
            {
                string path = Path.Combine(Application.persistentDataPath, MapManager.PolyMapProjectFolder, savedMapName, "settings.data");

                // Only on the first save of a map, the friends array becomes {1, 1, 1} and the
                // multiplier 10, replacing whatever was in memory.
                if (!File.Exists(path))
                {
                    CurrentRoomSettings.availableFriends = new int[3] { 1, 1, 1 };
                    CurrentRoomSettings.companionHealthDegradationMultiplier = 10;

                    File.Create(path).Close();
                }

                File.WriteAllText(path, JsonUtility.ToJson(CurrentRoomSettings));
            }
            catch { }
        }

        public static void LoadSettingsFromFile(string mapName)
        {
            LoadSettingsFromFile(mapName, false);
        }

        public static void LoadSettingsFromFile(string mapName, bool quiet)
        {
            // Set before anything else so that the SaveSettingsToFile call below, for a missing
            // file, is not skipped.
            savedMapName = mapName;

            string path = Path.Combine(MapManager.PolyMapProjectFolder, mapName, "settings.data");

            if (!File.Exists(path))
            {
                // Blank settings go to the UI and are then read back by SaveSettingsToFile, which
                // writes the file with its first-save defaults.
                CurrentRoomSettings = new Settings();
                RoomSettingsUI.UpdateDataToUI();
                SaveSettingsToFile();
            }
            else
            {
                try
                {
                    // If parsing fails, CurrentRoomSettings keeps whatever it held before.
                    CurrentRoomSettings = JsonUtility.FromJson<Settings>(File.ReadAllText(path));
                }
                catch (System.Exception e)
                {
                    Debug.LogError("[RoomSettings] Couldn't parse room settings JSON. More info below.");
                    Debug.LogError(e);
                }
            }

            // Needs Awake to have run on a RoomSettings component, since instance is used here.
            instance.StartCoroutine(instance.SetVoidHeightIfNecessary());

            RoomSettingsUI.UpdateDataToUI();
            // quiet suppresses only the loaded event; the UI is still refreshed.
            if (!quiet)
                RoomSettingsLoadedAction?.Invoke();
            RoomEditor.CheckVoidLineActive();
        }

        private IEnumerator SetVoidHeightIfNecessary()
        {
            // The check is deferred by two end-of-frame waits, so it reads ItemManager.Items as
            // they are at that point, not during the load call.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            if (!CurrentRoomSettings.hasVoid)
            {
                CurrentRoomSettings.hasVoid = true;

                if (ItemManager.Items.Count == 0)
                {
                    Debug.Log("[RoomSettings] No items found. Setting void height to default of -100.");
                    CurrentRoomSettings.voidHeight = -100;

                    yield break;
                }

                // Starting at -10 puts the void at -20 or lower. For example, a lowest point at
                // -35 gives -45, while items that all sit above -10 give -20.
                float lowestHeight = -10;
                float paddingAmount = 10;

                foreach (Item curItem in ItemManager.Items)
                {
                    Shape shape = curItem.GetComponent<Shape>();

                    // Shapes are measured by each of their points, and other items by their own
                    // position.
                    if (shape)
                    {
                        foreach (Point point in shape.Points)
                        {
                            if (point.storableData.position.y < lowestHeight)
                                lowestHeight = point.storableData.position.y;
                        }
                    }
                    else
                    {
                        if (curItem.data.position.y < lowestHeight)
                            lowestHeight = curItem.data.position.y;
                    }
                }

                CurrentRoomSettings.voidHeight = lowestHeight - paddingAmount;
            }
        }
    }
}
