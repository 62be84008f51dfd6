/*
 * Loads a polymap level into play mode from a file path: either a level stored under the temporary
 * cache, or a community level at an absolute path. Both static methods create the game UI if
 * needed and unload all polymaps. They then set the project folder that MapManager resolves
 * against, load the map in Play state, open the game canvas, enable camera following and notify
 * LevelSelect listeners. They depend on Awake having stored the instance first, and any exception
 * is logged instead of thrown.
 */
using System;
using System.IO;
using PolyMap;
using UITransitions;
using Cinemachine;
using UnityEngine;
public class LevelLoadManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and used by the static methods for prefab access; before Awake runs, this
    /// is null and the load fails into the catch block.
    /// </summary>
    private static LevelLoadManager instance;
    [SerializeField]
    private GameObject gameUIPrefab;
    [SerializeField]
    private GameObject touchControlsPrefab;
    void Awake()
    {
        instance = this;
    }
    public static void LoadLevel(string levelPath)
    {
        // levelPath is a path in local app storage to the level's polymap file
        try
        {
            if (!GameObject.Find("Game Canvas(Clone)"))
            {
                Instantiate(instance.gameUIPrefab, GameObject.Find("Canvas Manager").transform);
            }
            // Recombining drops the empty segment a leading separator leaves, so "/a/b/x.polymap"
            // becomes "a/b/x.polymap" with directory "a/b"; a path with no separator makes Remove
            // throw.
            string[] splitUp = levelPath.Split(Path.DirectorySeparatorChar);
            string fullName = Path.Combine(splitUp);
            string directory = fullName.Remove(fullName.LastIndexOf(Path.DirectorySeparatorChar));

            MapManager.UnloadAllPolymaps();

            // Substring(1) strips the cache path's root character to match the stripped form;
            // matching paths get their root back, others are treated as relative to the cache.
            if (directory.Contains(Application.temporaryCachePath.Substring(1)))
            {
                fullName = Path.Combine(Path.DirectorySeparatorChar.ToString(), fullName);
                MapManager.PolyMapProjectFolder = Path.Combine(Path.DirectorySeparatorChar.ToString(), directory);
            }
            else
            {
                MapManager.PolyMapProjectFolder = Path.Combine(Application.temporaryCachePath, directory);
            }
            // A rooted second argument makes Path.Combine return it unchanged, so the cache prefix
            // is not doubled.
            MapManager.LoadPolyMap(Path.Combine(Application.temporaryCachePath, fullName), State.Play, true);
            GameObject.Find("Game Canvas(Clone)").GetComponent<UIMovement>().Open(false, false);
            GameObject.Find("Main Camera").GetComponent<FollowPlayer>().enabled = true;
            GameObject.Find("Main Camera").GetComponent<CinemachineBrain>().enabled = true;
            LevelSelect.LoadLevelAction?.Invoke(levelPath);
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't load level. More info below.");
            Debug.LogError(e);
        }
    }
    public static void LoadCommunityLevel(string communityLevelPath)
    {
        // communityLevelPath is a path to the level's polymap file
        try
        {
            if (!GameObject.Find("Game Canvas(Clone)"))
            {
                Instantiate(instance.gameUIPrefab, GameObject.Find("Canvas Manager").transform);
            }
            string[] splitUp = communityLevelPath.Split(Path.DirectorySeparatorChar);
            // Unlike LoadLevel, the root separator is always restored, so the path is treated as
            // absolute.
            string fullName = Path.Combine(Path.DirectorySeparatorChar.ToString(), Path.Combine(splitUp));
            string directory = fullName.Remove(fullName.LastIndexOf(Path.DirectorySeparatorChar));
            MapManager.UnloadAllPolymaps();
            MapManager.PolyMapProjectFolder = directory;
            Debug.Log("Project folder: " + MapManager.PolyMapProjectFolder);
            Debug.Log("Loading from: " + fullName);
            MapManager.LoadPolyMap(fullName, State.Play, true);
            GameObject.Find("Game Canvas(Clone)").GetComponent<UIMovement>().Open(false, false);
            GameObject.Find("Main Camera").GetComponent<FollowPlayer>().enabled = true;
            GameObject.Find("Main Camera").GetComponent<CinemachineBrain>().enabled = true;
            LevelSelect.LoadLevelAction?.Invoke(communityLevelPath);
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't load community level. More info below.");
            Debug.LogError(e);
        }
    }
}
