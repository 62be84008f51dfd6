using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// worldGUIDs and progress are parallel lists: progress[i] is the highest room index reported done
/// for worldGUIDs[i].
/// </summary>
public class ProgressionSystem : MonoBehaviour
{
    public static ProgressionSystem Instance { get; private set; }

    public List<string> worldGUIDs = new List<string>();
    public List<int> progress = new List<int>();

    /// <summary>
    /// List order defines the official world numbers, 1 to 12, used by
    /// CheckIfOfficialRoomUnlocked(int, int).
    /// </summary>
    List<string> officialWorldGUIDS = new List<string>();

    private void Awake()
    {
        Instance = this;

        //Official Worlds
        officialWorldGUIDS.Add("d13309c1-6f5d-4dc5-998c-74eb3e080e94");
        officialWorldGUIDS.Add("f1282f0e-4939-4698-b18f-5879c158d8cb");
        officialWorldGUIDS.Add("071ca262-30b0-41ad-9b8c-8985e3e3213f");
        officialWorldGUIDS.Add("f8294612-fe4b-4875-9249-121759b4c065");
        officialWorldGUIDS.Add("17cc16ee-792a-45f7-8768-0de5ff0b71c4");
        officialWorldGUIDS.Add("78c43bcd-216c-4007-b534-4136c609345b");
        officialWorldGUIDS.Add("d7915beb-6944-4abd-981c-52033df3f4f8");
        officialWorldGUIDS.Add("cc2ea206-1777-4e62-ae76-f456bddb1dba");
        officialWorldGUIDS.Add("137af624-71fb-4a1f-9ee5-701caa2b0ec3");
        officialWorldGUIDS.Add("f43e9f4f-4b99-4aa6-bfac-b8176302a455");
        officialWorldGUIDS.Add("f3d38a42-4924-420d-9731-542320f5fb24");
        officialWorldGUIDS.Add("45063969-725b-45ec-a53c-52c1f7c48a88");

        Load();
    }

    /// <summary>
    /// Replaces both lists with copies of the saved arrays. Does nothing before Awake has set
    /// Instance.
    /// </summary>
    public static void Load()
    {
        if (!Instance)
            return;

        var savedWorlds = SaveSystem.GetProgressionArrays();

        Instance.worldGUIDs = new List<string>(savedWorlds.Item1);
        Instance.progress = new List<int>(savedWorlds.Item2);
    }

    public static bool CheckIfOfficialRoomUnlocked(string worldGUID, int roomIndex)
    {
        // An unknown GUID gives IndexOf -1, which becomes world 0. The int overload then fails its
        // lookup and returns false.
        try { return CheckIfOfficialRoomUnlocked(Instance.officialWorldGUIDS.IndexOf(worldGUID) + 1, roomIndex); }
        catch { return false; }
    }

    //returns TRUE if the room is unlocked
    public static bool CheckIfOfficialRoomUnlocked(int world, int room)
    {
        try
        {
            // Room 1 of world n > 1 needs world n - 1 to reach progress 10; for example, world 3
            // checks officialWorldGUIDS[1]. Room r otherwise needs progress ≥ r - 1 in its own
            // world. A world with no saved entry makes the lookup throw, so the result is false,
            // even for world 1 room 1.
            if (room == 1 && world != 1)
            {
                return Instance.progress[Instance.worldGUIDs.IndexOf(Instance.officialWorldGUIDS[world - 2])] >= 10;
            }
            else
            {
                return Instance.progress[Instance.worldGUIDs.IndexOf(Instance.officialWorldGUIDS[world - 1])] >= (room - 1);
            }
        }
        catch { return false; }
    }

    /// <summary>
    /// When enabled, the numbers 1 to 8 logged below identify which return path was taken.
    /// </summary>
    private static bool logCommunityLockChecks = false;

    //returns TRUE if the room is locked    -  PreviousGUID is the world progress is checked on, whereas CurrentGUID is the world the room to check is in
    public static bool CheckIfCommunityRoomLocked(string previousWorldGUID, int previousWorldRoomAmount, string currentWorldGUID, int room)
    {
        //if there is no previous world
        if (previousWorldGUID == string.Empty)
        {
            //and the current world's GUID hasn't been saved, then that means that the player has started the world before, but in a higher state (if the current world ISN'T the first being loaded in the directory) the following code will lock the level (this will also work with the first world if it has a room progression array that empty)
            if (room == 1)
            {
                if (logCommunityLockChecks)
                    Debug.Log("1");

                return false;
            }

            if (Instance.worldGUIDs.Contains(currentWorldGUID) && Instance.progress[Instance.worldGUIDs.IndexOf(currentWorldGUID)] >= room - 1)
            {
                if (logCommunityLockChecks)
                    Debug.Log("2");

                return false;
            }

            if (logCommunityLockChecks)
                Debug.Log("3");

            return true;
        }

        if (!Instance.worldGUIDs.Contains(previousWorldGUID))
        {
            //if there is a previous world, but the GUID is not in the progression system's saved worlds, return false for the algorithm to be able to load the first room in the world, however returning true on room 1 will stop all rooms in that world
            if (logCommunityLockChecks)
                Debug.Log("4");

            return true;
        }

        if (room == 1)
        {
            // Room 1 of a later world unlocks only when the previous world's progress exactly
            // equals its room count.
            if (Instance.worldGUIDs.Contains(previousWorldGUID) && Instance.progress[Instance.worldGUIDs.IndexOf(previousWorldGUID)] == previousWorldRoomAmount)
            {
                if (logCommunityLockChecks)
                    Debug.Log("5");

                return false;
            }

            if (logCommunityLockChecks)
                Debug.Log("6");

            return true;
        }

        // Without a saved entry for the current world, any room past the first is locked.
        if (Instance.worldGUIDs.Contains(currentWorldGUID) && Instance.progress[Instance.worldGUIDs.IndexOf(currentWorldGUID)] >= room - 1)
        {
            if (logCommunityLockChecks)
                Debug.Log("7");

            return false;
        }

        if (logCommunityLockChecks)
            Debug.Log("8");

        return true;
    }

    public static void ReportRoomDone(string worldGUID, int roomIndex)
    {
        if (Instance.worldGUIDs.Contains(worldGUID))
        {
            // Progress in memory only increases.
            if (Instance.progress[Instance.worldGUIDs.IndexOf(worldGUID)] < roomIndex)
                Instance.progress[Instance.worldGUIDs.IndexOf(worldGUID)] = roomIndex;
        }
        else
        {
            Instance.worldGUIDs.Add(worldGUID);
            Instance.progress.Add(roomIndex);
        }

        // SaveSystem receives roomIndex as passed, even when the in-memory value was already
        // higher.
        SaveSystem.SetProgress(worldGUID, roomIndex);
    }

    public static void UnlockProgressionAchievement(int world)
    {
    }
}
