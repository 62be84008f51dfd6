/*
 * Tracks rooms that the player clears without being hit by a laser, persisting the list via
 * ChallengeSaveSystem. LaserHit.PlayerHitAction sets a per-attempt flag. The door handler credits
 * the current room only when the flag is clear, and then resets it. Initialize subscribes and then
 * restores the saved list; Cleanup unsubscribes and saves.
 */
using Cat;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World3Challenge : IChallenge
    {

        /// <summary>
        /// Serialized by JsonUtility because it is public; Save writes it and Initialize restores
        /// it.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Not saved; set by OnPlayerHitByLaser and cleared by Initialize, OnRestart and every door
        /// activation.
        /// </summary>
        bool playerHitByLaser;

        /// <summary>
        /// Five valid rooms, so all five must be stored for the completed value to become 1.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //ReachGoalWithoutGettingShot
        "08f8993d-73ea-4f6d-adf3-0a69699abdbe",
        //LightBeamGunner
        "21fb881a-83d5-44e5-a5f2-8958edbd54e5",
        //LightBeamGunner2
        "5e99262b-f7d3-488a-b0b3-c5e4328b2d08",
        //LightBeamGunner3
        "14af480d-9487-459c-ac18-88ebb545759a",
        //LightBeamGunner4
        "0c53f266-ba03-4dbd-a3dc-2d8a8934ab97"
    };

        public string Id => "official_world3";

        public string World => "071ca262-30b0-41ad-9b8c-8985e3e3213f";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            // Cleared before the handlers are attached, so no hit from an earlier session counts
            // against the first room.
            playerHitByLaser = false;
            Door.DoorActivatedAction += OnDoorActivate;
            LaserHit.PlayerHitAction += OnPlayerHitByLaser;

            // If nothing is stored, successfulRooms stays as the fresh empty list created above.
            var data = ChallengeSaveSystem.GetChallengeData(Id);
            if (!string.IsNullOrEmpty(data.StringData))
            {
                JsonUtility.FromJsonOverwrite(data.StringData, this);
            }
        }

        public void Update()
        {

        }

        public void Cleanup()
        {
            Door.DoorActivatedAction -= OnDoorActivate;
            LaserHit.PlayerHitAction -= OnPlayerHitByLaser;
            Save();
        }

        public void OnRestart()
        {
            playerHitByLaser = false;

        }

        void OnDoorActivate()
        {
            // A single laser hit at any time before this door disqualifies the room.
            if (!playerHitByLaser)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    // Saving immediately after each newly credited room means progress is kept
                    // even if Cleanup never runs.
                    Save();
                }
            }
            // Reset unconditionally, so the next room starts as a clean attempt.
            playerHitByLaser = false;
        }

        void OnPlayerHitByLaser()
        {
            playerHitByLaser = true;
        }
        void Save()
        {
            // Example: 3 of 5 rooms stored gives 0; 5 of 5 gives 1.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
