/*
 * Keeps map folders on disk and the scene objects built from them. Map folders sit under the
 * persistent data path plus a static project folder, each holding a polymap.data item file. Saving
 * writes the current items there. Loading builds a new parent object, fills it with items, and
 * then, at the end of the frame, runs subscriber callbacks and loads world settings. A scene
 * instance is needed, because Awake sets both the default-files folder and the instance that runs
 * the load coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PolyMap
{
    public class MapManager : MonoBehaviour
    {
        /// <summary>
        /// Name of the item file inside each map folder; save, load and delete look for it through
        /// this field.
        /// </summary>
        private static readonly string polyMapFileName = "polymap.data";

        /// <summary>
        /// Folder whose polymap.data and settings.data seed a new map; it stays empty until Awake
        /// runs, and while it is empty CreateNewPolyMap skips the copy.
        /// </summary>
        private static string defaultPolyMapLocation = "";

        /// <summary>
        /// Subfolder that map names resolve against; loading refuses to run while it is empty.
        /// Path.Combine drops earlier parts when a later one is rooted, so an absolute value here
        /// replaces the persistent data path.
        /// </summary>
        private static string polyMapProjectFolder = "";
        /// <summary>
        /// LoadPolyMap starts its coroutine on this, so loading throws until some MapManager has
        /// run Awake.
        /// </summary>
        private static MapManager instance;

        public static string PolyMapProjectFolder
        {
            get { return polyMapProjectFolder; }
            set
            {
                polyMapProjectFolder = value;

                Debug.Log($"[PolyMap] PolyMap project folder set to: {value}");
            }
        }

        public static string LastLoadedPolyMapPath { get; private set; }

        /// <summary>
        /// Static callbacks shared by every caller: the first runs before a save touches disk, the
        /// second after the folder is written but before world settings are saved.
        /// </summary>
        public static System.Action PolyMapAboutToBeSavedAction;
        public static System.Action PolyMapSavedAction;
        /// <summary>
        /// Runs synchronously inside LoadPolyMap once the items exist; the two below run at frame
        /// end from CallMapLoadedActions, picked by whether the state is Editor.
        /// </summary>
        public static System.Action<string> PolyMapLoadedImmediateAction;    
        public static System.Action<string> PolyMapLoadedAction;
        public static System.Action<string> PolyMapLoadedToEditorAction;

        private void Awake()
        {
            instance = this;

            // This gets the default room files from the PolyMap folder
            defaultPolyMapLocation = Path.Combine(Application.streamingAssetsPath, "Default Room");
        }


        /// <summary>
        /// Resets static state so a later instance starts with no project folder, no last path and
        /// no tracked maps; the save and delayed-load callbacks lose their subscribers too.
        /// </summary>
        private void OnDestroy()
        {
            polyMapProjectFolder = string.Empty;
            LastLoadedPolyMapPath = string.Empty;

            MapManager.maps = new List<GameObject>();

            PolyMapAboutToBeSavedAction = null;
            PolyMapSavedAction = null;
            PolyMapLoadedAction = null;
            PolyMapLoadedToEditorAction = null;
        }

        /// <summary>
        /// Disabling drops the same callbacks, so subscribers must register again to hear later
        /// saves and loads.
        /// </summary>
        private void OnDisable()
        {
            PolyMapAboutToBeSavedAction = null;
            PolyMapSavedAction = null;
            PolyMapLoadedAction = null;
            PolyMapLoadedToEditorAction = null;
        }

        /// <summary>
        /// Returns false if the folder already exists, or if a copy or the settings save throws; in
        /// the throw case the new folder is left on disk. With no default location it returns true
        /// and leaves the folder empty.
        /// </summary>
        private static bool CreateNewPolyMap(String mapName)
        {
            string newPath = Path.Combine(Application.persistentDataPath, MapManager.polyMapProjectFolder, mapName);

            // Checks if directory does not exist
            if (!Directory.Exists(newPath))
            {
                // Create the PolyMap directory
                Directory.CreateDirectory(newPath);

                // Create default polymap file
                if (!string.IsNullOrEmpty(MapManager.defaultPolyMapLocation))
                {           
                    // Copy over the default data file, since there is no other PolyMap file
                    try
                    {
                        File.Copy(System.IO.Path.Combine(defaultPolyMapLocation, "polymap.data"), System.IO.Path.Combine(newPath, "polymap.data"));
                        File.Copy(System.IO.Path.Combine(defaultPolyMapLocation, "settings.data"), System.IO.Path.Combine(newPath, "settings.data"));

                        RSSystem.RoomSettings.SaveSettingsToFile();
                    }
                    catch
                    {
                        Debug.LogError("[PolyMap] Couldn't copy default polymap.data file.");
                        return false;
                    }

                    return true;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                Debug.LogError("[PolyMap] Tried to create a new PolyMap, but one with the same name already exists. Not creating new PolyMap.");

                return false;
            }
        }

        // Gets the current item positions and writes them to the polymap file
        public static bool SavePolyMap(string polyMapName)
        {
            if (string.IsNullOrWhiteSpace(polyMapName))
            {
                Debug.LogError("[PolyMap] Empty map name! Won't save.");
                return false;
            }

            string polyMapPath = Path.Combine(Application.persistentDataPath, MapManager.polyMapProjectFolder, polyMapName);

            // An absolute project folder under the temporary cache path passes through
            // Path.Combine unchanged, so this check stops saves aimed at cache-loaded maps before
            // any callback runs.
            if (polyMapPath.Contains(Application.temporaryCachePath))
            {
                Debug.LogError("[PolyMap] Attempting a save to temp cache path! Won't save.");
                return false;
            }

            if (PolyMapAboutToBeSavedAction != null)
                PolyMapAboutToBeSavedAction();

            // A missing folder is created and filled from the default files, so that call does not
            // write the current items; only an existing folder receives the serialized items.
            Debug.Log($"[PolyMap] Saving '{polyMapName}' to: {polyMapPath}");

            // If no path exists, create new map at path
            if (!Directory.Exists(polyMapPath))
            {
                // Create the PolyMap directory and file
                if (!CreateNewPolyMap(polyMapName))
                {
                    // On this path neither the saved callback nor the world-settings save runs.
                    return false;
                }
            }
            else
            {
                // Get the jsondata
                string jsonDataString = ItemManager.GetStringFromAllItems();

                // Fill the polymap almost by magic
                File.WriteAllText(Path.Combine(polyMapPath, polyMapFileName), jsonDataString);
            }

            if (PolyMapSavedAction != null)
                PolyMapSavedAction();

            WorldSettings.SaveSettingsToFile();

            return true;
        }

        public static void SetActiveStatusOfPolyMap(GameObject mapParent, bool activeStatus)
        {
            mapParent.SetActive(activeStatus);
        }

        /// <summary>
        /// Set once the map directory is found and cleared when CallMapLoadedActions finishes, so
        /// it stays true through the frame the callbacks wait for; an item-creation failure clears
        /// it at once.
        /// </summary>
        public static bool LoadingMap { get; private set; } = false;

        // Load a polymap from disk
        public static bool LoadPolyMap(string mapName, State state, bool fullPath = false)
        {
            // Resolves the directory, builds items under a new parent and schedules the delayed
            // callbacks; returns false on an empty input, a missing directory or an item-creation
            // exception.
            if (string.IsNullOrEmpty(mapName))
            {
                Debug.LogError("[PolyMap] PolyMap name given to SaveSystem is empty.");
                return false;
            }

            if (string.IsNullOrEmpty(MapManager.polyMapProjectFolder))
            {
                Debug.LogError("[PolyMap] polyMapProjectFolder must be set.");
                return false;
            }

            string path = string.Empty;

            if (fullPath)
            {
                path = mapName; // Here it is assumed that 'room' is actually the full path to the dir            
            }
            else
            {                
                // Official Maps folders are read from the temporary cache path. For example,
                // folder "Official Maps/Pack" with name "Cave" gives <cache>/Official
                // Maps/Pack/Cave, while a folder already containing the cache path is used as it
                // is.
                if (MapManager.polyMapProjectFolder.Contains("Official Maps"))
                {
                    if (MapManager.polyMapProjectFolder.Contains(Application.temporaryCachePath))
                    {
                        path = Path.Combine(MapManager.polyMapProjectFolder, mapName);
                    }
                    else
                    {                        
                        path = Path.Combine(Application.temporaryCachePath, MapManager.polyMapProjectFolder, mapName);
                    }                   
                }
                else
                {
                   path = Path.Combine(Application.persistentDataPath, MapManager.polyMapProjectFolder, mapName);
                }
            }            

            if (Directory.Exists(path))
            {
                Debug.Log($"[PolyMap] Loading PolyMap (full: {fullPath}) from: {path}");

                LoadingMap = true;

                GameObject mapParent = new GameObject(mapName);               
                ItemManager.ItemsParent = mapParent.transform;

                try
                {
                    // Pass the file to create the items
                    ItemManager.CreateItemsFromString(File.ReadAllText(Path.Combine(path, polyMapFileName)), state);
                }
                catch (Exception e)
                {
                    // The parent object created above is not added to maps on this path.
                    Debug.Log($"[PolyMap] Unable to create items from file string: {e}");

                    LoadingMap = false;
                    return false;
                }

                // Make sure that the items are not being editing after loading
                ItemManager.SetEditingState(false, state);

                // Store the path of the last loaded level
                MapManager.LastLoadedPolyMapPath = path;

                maps.Add(mapParent);

                if (PolyMapLoadedImmediateAction != null)
                    PolyMapLoadedImmediateAction(mapName);

                // Call the loaded actions after the next frame has initialized, else item deep copies does not work properly
                instance.StartCoroutine(instance.CallMapLoadedActions(state, mapName));
               
                // Returns before the delayed callbacks and the settings load have run.
                return true;
            }
            else
            {
                Debug.LogError($"[PolyMap] Path not found. Path: {path}");
                return false;
            }
        }

        // Wait until the end of the frame to call the map loaded actions because 
        // otherwise item deep copies will not work after loading
        private IEnumerator CallMapLoadedActions(State state, string mapName)
        {            
            yield return new WaitForEndOfFrame();
                       
            if (state == State.Editor)
            {
                // Do PolyMapLoadedToEditorAction delegate things for all actions.
                if (PolyMapLoadedToEditorAction != null)
                {
                    // Each subscriber is called on its own, so one that throws is logged and the
                    // rest still run; DynamicInvoke wraps the thrown exception in a
                    // TargetInvocationException.
                    foreach (Action<string> action in PolyMapLoadedToEditorAction.GetInvocationList())
                    {
                        try
                        {
                            action.DynamicInvoke(mapName);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Failed to invoke PolyMapLoadedToEditorAction for {action.Method.DeclaringType} -> {action.Method.Name}: {e}");
                        }
                    }
                }
            }
            else
            {
                // Do PolyMapLoadedAction delegate things for all actions.
                if (PolyMapLoadedAction != null)
                {
                    foreach (Action<string> action in PolyMapLoadedAction.GetInvocationList())
                    {
                        try
                        {
                            action.DynamicInvoke(mapName);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Failed to invoke PolyMapLoadedAction for {action.Method.DeclaringType} -> {action.Method.Name}: {e}");
                        }
                    }
                }
            }

            // Always try to load the settings file
            try
            {
                // Runs whatever the callbacks did; a failure is logged and LoadingMap is still
                // cleared.
                WorldSettings.LoadSettingsFromFile(mapName);
            }
            catch (Exception e)
            {
                Debug.LogError($"Unable to load world settings from file: {e}");
            }

            LoadingMap = false;
        }

        /// <summary>
        /// Parents of successful loads; the unload methods remove entries and OnDestroy replaces
        /// the list.
        /// </summary>
        private static List<GameObject> maps = new List<GameObject>();

        public static void UnloadAllPolymaps()
        {
            // Items are detached from ItemManager before each parent is destroyed; Destroy is
            // deferred until after the current update loop.
            for (int i = 0; i < maps.Count; i++)
            {
                ItemManager.RemoveItemsFromMap(maps[i]);
                Destroy(maps[i]);
            }

            maps.Clear();
        }

        /// <summary>
        /// A parent missing from the list is still cleared of items and destroyed; List.Remove just
        /// returns false.
        /// </summary>
        public static void UnloadPolyMap(GameObject mapParent)
        {
            ItemManager.RemoveItemsFromMap(mapParent);

            maps.Remove(mapParent);

            Destroy(mapParent);
        }

        /// <summary>
        /// With fullPath the name is the directory itself. The folder is deleted recursively only
        /// if it contains polymap.data; otherwise the folder is kept and false is returned.
        /// </summary>
        public static bool DeletePolyMap(string mapName, bool fullPath = false)
        {
            string polyMapPath = Path.Combine(Application.persistentDataPath, MapManager.polyMapProjectFolder, mapName);

            if (fullPath) {
                polyMapPath = mapName; // Here it is assumed that 'room' is actually the full path to the directory to be deleted.
            }

            if (Directory.Exists(polyMapPath) && File.Exists(Path.Combine(polyMapPath, polyMapFileName)))
            {
                Directory.Delete(polyMapPath, true);
                return true;
            }

            Debug.LogError("[PolyMap] Could not delete PolyMap at path: " + polyMapPath);
            return false;
        }
    }
}
