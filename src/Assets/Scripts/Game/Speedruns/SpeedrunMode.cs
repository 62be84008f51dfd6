using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// The SpeedrunMode class manages the state of the speedrun mode. 
/// If the mode is active (Active is true), the game will count towards a speedrun.
/// 
/// The class is kept as general as possible to minimize impact on other systems, and to minimize dependencies.
/// </summary>
public static class SpeedrunMode 
{
    [System.Serializable]
    public struct RoomTime
    {
        public string room;// the guid of the room
        public string world;// the guid of the world
        public string pack;// the guid of the pack
        public long time;//time in milliseconds
        // the content version of the pack. Times of different versions can not be compared.
        public int version;

        public RoomTime(string room, string world, string pack, int version, long time)
        {
            this.room = room;
            this.world = world;
            this.pack = pack;
            this.time = time;
            this.version = version;
        }
    }
    public class Results
    {
        public long[] oldTimes;
        public RoomTime[] newTimes;
        public bool fullGameRun;
        public string worldName;
    }

    /// <summary>
    /// Action is performed whenever a lap is started.
    /// </summary>
    public static Action lapStartAction;

    /// <summary>
    /// Action is performed whenever a lap is ended.
    /// </summary>
    public static Action lapEndAction;

    /// <summary>
    /// Action is performed when the speedrun is actually started (after countdown).
    /// </summary>
    public static Action speedrunStartAction;

    /// <summary>
    /// Action is performed when speedrun is ended. Provides old and new times in an array.
    /// </summary>
    public static Action<long[], RoomTime[]> speedrunEndAction;

    /// <summary>
    /// Gets the elapsed time in the stopwatch counter.
    /// </summary>
    /// <returns></returns>
    public static TimeSpan GetElapsedTime() { return stopwatch.Elapsed; }

    /// <summary>
    /// Gets a value indicating whether the speedrun mode is currently Active.
    /// Active is toggled by calling Activate and Deactivate.
    /// If speedrun mode is Active, the game is counting time towards a speedrun.
    /// </summary>
    public static bool Active { get; private set; } = false;

    /// <summary>
    /// Gets a value indicating whether a countdown is currently active.
    /// To indicate that a speedrun has started, use OnCountdownComplete().
    /// </summary>
    public static bool IsInCountdown { get; private set; } = false;

    /// <summary>
    /// Stopwatch used to time the run
    /// </summary>
    private static Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// Gets or sets a value indicating whether the current run is of the full game as opposed to a world.
    /// </summary>
    public static bool FullPackRun { get; set; } = false;

    /// <summary>
    /// Previous run record.
    /// </summary>
    private static long[] previousRun = new long[0];

    /// <summary>
    /// Current run record.
    /// </summary>
    private static List<RoomTime> currentRun = new List<RoomTime>();

    /// <summary>
    /// The results of the speedrun. Set when the final room is completed.
    /// </summary>
    public static Results results = null;

    /// <summary>
    /// Gets the PolyMap path of the map where speedrun mode begins
    /// </summary>
    public static string SpeedrunStartMapPath { get; private set; } = string.Empty;

    /// <summary>
    /// Activates speedrun mode. 
    /// You may need to call your own countdown beforehand. If you do, call OnCountdownComplete() to indicate that the speedrun has begun.
    /// </summary>
    public static void Activate()
    {
        Active = true;
        IsInCountdown = true;
        TimeController.FreezeTime();
        currentRun = new List<RoomTime>();
        results = null;

        Spawnpoint.PlayerControlStart += StartLap;
        Door.DoorActivatedAction += EndLap;
        Door.LoadNextWorldAction += HandleNextWorldLoad;
        Door.GameEndReachedAction += HandleNextWorldLoad;
        PauseScreen.pauseScreenExitAction += Cleanup;
        WorldSettings.WorldSettingsLoadedAction += SetPreviousRunTimes;
        Door.CommunityPackCompletedAction += EndRun;
    }

    /// <summary>
    /// To be called when the countdown is complete and the speedrun begins.
    /// If you don't have a countdown, this method should still be called.
    /// </summary>
    public static void OnCountdownComplete()
    {
        IsInCountdown = false;
        stopwatch.Start();
        speedrunStartAction?.Invoke();
        TimeController.UnFreezeTime();
        StartLap();
    }

    /// <summary>
    /// Cleans up all logic from the active speedrun and turns speedrun mode off.
    /// </summary>
    public static void Cleanup()
    {
        Active = false;
        IsInCountdown = false;
        TimeController.UnFreezeTime();

        Spawnpoint.PlayerControlStart -= StartLap;
        Door.DoorActivatedAction -= EndLap;
        Door.LoadNextWorldAction -= HandleNextWorldLoad;
        Door.GameEndReachedAction -= HandleNextWorldLoad;
        PauseScreen.pauseScreenExitAction -= Cleanup;
        Door.CommunityPackCompletedAction -= EndRun;

        stopwatch.Stop();
        stopwatch.Reset();
        previousRun = new long[0];
        currentRun = new List<RoomTime>();
        SpeedrunStartMapPath = string.Empty;
    }

    /// <summary>
    /// Begins the speedrun lap. May only be called while speedrun mode is active.
    /// </summary>
    public static void StartLap()
    {
        if (IsInCountdown)
        {
            return;
        }

        if (!stopwatch.IsRunning)
        {
            // start the timer
            stopwatch.Restart();
            lapStartAction?.Invoke();
        }

        if (SpeedrunStartMapPath == string.Empty)
        {
            SpeedrunStartMapPath = PolyMap.MapManager.LastLoadedPolyMapPath;
        }
    }

    /// <summary>
    /// Completes the current speedrun lap, resulting in the stopwatch pausing.
    /// If not in full game mode, the speedrun will complete when the current room is finished.
    /// </summary>
    public static void EndLap()
    {
        stopwatch.Stop();
        lapEndAction?.Invoke();

        string roomguid = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
        string worldguid = WorldSettings.CurrentWorldSettings.worldGUID;
        string packguid = WorldPackSettings.CurrentWorldPackSettings.worldPackGUID;
        int version = WorldPackSettings.CurrentWorldPackSettings.contentVersion;

        AddRoomCompleteTime(stopwatch.ElapsedMilliseconds, roomguid, worldguid, packguid, version);  
    }

    /// <summary>
    /// Called when the final lap is complete. Sets the results, saves the current run and turns speedrun mode off.
    /// </summary>
    private static void EndRun()
    {
        SetResults(WorldSettings.CurrentWorldSettings.worldName);
        speedrunEndAction?.Invoke(previousRun, currentRun.ToArray());

        Save();
        Cleanup();
        PauseScreen.StaticExitButton();
    }

    /// <summary>
    /// Pauses the speedrun mode timer in order to prevent time-keeping.
    /// Has no effect if speedrun mode is not active.
    /// </summary>
    public static void Pause()
    {
        if (Active && stopwatch.IsRunning)
        {
            stopwatch.Stop();
        }
    }

    /// <summary>
    /// Unpauses the speedrun mode timer, continuing the time-keeping.
    /// Has no effect if speedrun mode is not active.
    /// </summary>
    public static void Unpause()
    {
        if (Active && !stopwatch.IsRunning)
        {
            stopwatch.Start();
        }
    }

    /// <summary>
    /// Sets the previous run times
    /// </summary>
    private static void SetPreviousRunTimes()
    {
        string enjoyPath = Directory.GetParent(PolyMap.MapManager.PolyMapProjectFolder).FullName;
        List<long> currentWorldRunTimes = new List<long>();

        if (!FullPackRun)
        {
            // get the times for the current world only
            foreach (string room in WorldSettings.CurrentWorldSettings.roomProgression)
            {
                (long time, _) = SpeedrunSaveSystem.GetRoomTime(room, false, WorldPackSettings.CurrentWorldPackSettings.contentVersion);
                currentWorldRunTimes.Add(time);
            }
        }
        else
        {
            // get the times from all worlds
            foreach (string world in WorldPackSettings.CurrentWorldPackSettings.worldProgression)
            {
                foreach (string room in PackFileHelper.GetSettingsFromWorldGUID(world, enjoyPath).roomProgression)
                {
                    (long time, _) = SpeedrunSaveSystem.GetRoomTime(room, true, WorldPackSettings.CurrentWorldPackSettings.contentVersion);
                    currentWorldRunTimes.Add(time);
                }
            }
        }

        previousRun = currentWorldRunTimes.ToArray();
        WorldSettings.WorldSettingsLoadedAction -= SetPreviousRunTimes;
    }

    /// <summary>
    /// handles the speedrun logic when a new world is loaded
    /// </summary>
    private static void HandleNextWorldLoad()
    {
        if (!FullPackRun || (FullPackRun && GetCurrentWorldIndex() == 11))
        {
            EndRun();
        }
    }

    /// <summary>
    /// gets the current world index
    /// </summary>
    /// <returns></returns>
    public static int GetCurrentWorldIndex()
    {
        string worldGUID = WorldSettings.CurrentWorldSettings.worldGUID;
        return WorldPackSettings.CurrentWorldPackSettings.worldProgression.IndexOf(worldGUID);
    }

    /// <summary>
    /// Gets the current room index.
    /// </summary>
    /// <returns></returns>
    public static int GetCurrentRoomIndex()
    {
        string roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
        return WorldSettings.CurrentWorldSettings.roomProgression.IndexOf(roomGUID);
    }

    /// <summary>
    /// Adds the given room time into the current run list.
    /// </summary>
    /// <param name="time"></param>
    private static void AddRoomCompleteTime(long time, string room, string world, string pack, int version)
    {
        currentRun.Add(new RoomTime(room, world, pack, version, time));
    }


    /// <summary>
    /// Sets the results to be displayed to the newly completed run.
    /// </summary>
    /// <param name="worldName"></param>
    private static void SetResults(string worldName)
    {
        results = new Results()
        {
            oldTimes = previousRun,
            newTimes = currentRun.ToArray(),
            fullGameRun = FullPackRun,
            worldName = worldName
        };
    }

    /// <summary>
    /// Saves the current run.
    /// </summary>
    private static void Save()
    {
        // sum up the new times
        long newTimeSum = 0;
        foreach(RoomTime newTime in currentRun)
        {
            newTimeSum += newTime.time;
        }

        long oldTimeSum = 0;
        foreach(long oldTime in previousRun)
        {
            oldTimeSum += oldTime;
        }

        if(newTimeSum > oldTimeSum && oldTimeSum > 0)
        {
            UnityEngine.Debug.Log("[SpeedrunMode] Current run took longer than the previous run. Not saving.");
            return; // run was slower than previous run, don't save
        }

        foreach (RoomTime newTime in currentRun)
        {   
            SpeedrunSaveSystem.SetTime(newTime.pack, newTime.world, newTime.room, newTime.version, newTime.time, FullPackRun);
        }
    }
}
