/*
 * Publishes the player's current activity to Discord as a status line. Initialize runs once before
 * the first scene loads; if the client constructor throws, discord stays null and every setter
 * returns without doing anything. Each setter builds an Activity, sends it through the activity
 * manager, and then records what it showed in cacheState. The in-game setters use that record to
 * skip repeats, while the generic and menu setters clear it so the next in-game call always sends.
 */
using System;
using Discord;
using UnityEngine;

public static class RichPresence
{
    public static Discord.Discord discord;
    static ActivityManager activityManager;
    static CacheState cacheState;
    
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        // The guard keeps a second call from creating another client.
        if (discord != null) return;

        try
        {
            discord = new Discord.Discord(0, (ulong)CreateFlags.NoRequireDiscord);
            activityManager = discord.GetActivityManager();
        }
        catch (Exception exception)
        {
            Debug.LogError(String.Format("Unable to start Discord rich presence: {0}", exception));
        }
    }

    public static void SetGenericState(string newState)
    {
        if (discord == null) return;

        var activity = new Discord.Activity
        {
            State = newState
        };

        activityManager.UpdateActivity(activity, (result) => { });
        // Clearing the cache sets its fields to null, so a later SetInGameState with the same
        // world and room still sends instead of returning early.
        cacheState = new CacheState();
    }

    public static void SetMenuState(string menuName)
    {
        if (discord == null) return;

        string[] adjectives = new string[] { "Looking at", "Inspecting", "Checking out", "Viewing", "Glancing at" };

        var activity = new Discord.Activity
        {
            State = $"{adjectives[UnityEngine.Random.Range(0, adjectives.Length)]} the {menuName}",
        };

        activityManager.UpdateActivity(activity, (result) => { });
        cacheState = new CacheState();
    }

    public static void SetInGameState(string worldName, string roomName)
    {
        if (discord == null) return;

        //Don't update stuff that hasn't changed.
        if (cacheState.worldName == worldName && cacheState.roomName == roomName)
            return;
        
        // Because unchanged calls return early, the elapsed-time start only resets when the world
        // or room actually changes.
        var activity = new Discord.Activity
        {
            State = $"{GetGameStateIntro()} {worldName} - {roomName}",
            Timestamps =
            {
                Start = DateTimeOffset.Now.ToUnixTimeSeconds(),
            }
        };

        activityManager.UpdateActivity(activity, (result) => { });
        cacheState = new CacheState
        {
            roomName = roomName,
            worldName = worldName
        };
    }

    public static void SetInCommunityGameState(string worldName, string roomName, string packName, string creatorName)
    {
        if (discord == null) return;

        //Don't update stuff that hasn't changed.
        if (cacheState.worldName == worldName && cacheState.roomName == roomName && cacheState.packName == packName)
            return;

        var activity = new Discord.Activity
        {
            State = $"{GetGameStateIntro()} {worldName} - {roomName}",
            Details = $"Pack '{packName}' {(!string.IsNullOrEmpty(creatorName) ? "by " + creatorName : string.Empty)}",
            Timestamps =
            {
                Start = DateTimeOffset.Now.ToUnixTimeSeconds(),
            }
        };

        activityManager.UpdateActivity(activity, (result) => { });
        cacheState = new CacheState
        {
            roomName = roomName,
            worldName = worldName,
            packName = packName
        };
    }

    private static string GetGameStateIntro()
    {
        string[] adjectives = new string[] { "Venturing", "Leaping", "Dashing", "Speeding", "Liquiding", "Jumping", "Stumbling" };
        string[] prepositions = new string[] { "in", "into", "through", "inside" };

        // The integer Range excludes its upper bound, so the picks run 0–6 and 0–3, giving 28
        // possible intros.
        return $"{adjectives[UnityEngine.Random.Range(0, adjectives.Length)]} {prepositions[UnityEngine.Random.Range(0, prepositions.Length)]}";
    }

    struct CacheState
    {
        public string roomName;
        public string worldName;
        public string packName;
    }
}
