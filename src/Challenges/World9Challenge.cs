/*
 * Credits a room when the player reaches its door after destroying at least a required number of
 * crates in a counted way, and persists the list through ChallengeSaveSystem.
 * LightCrate.CrateDestroyedAction reports three flags for each destroyed crate, and only crates
 * with all three false are counted. The door handler checks the count against the threshold,
 * records the room if it is met, and then clears the count. Initialize subscribes and loads saved
 * rooms; Cleanup unsubscribes and saves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World9Challenge : IChallenge
    {
        /// <summary>
        /// The only public field, so it is the only state JsonUtility saves and restores.
        /// </summary>
        public List<string> successfulRooms = new List<string>();

        static readonly List<string> validRooms = new List<string>
    {
        //CrateGame
        "89795b0a-b3b4-4890-8c1b-440c356e2463"
    };

        /// <summary>
        /// Not persisted; it is cleared by OnRestart and after each door, and it starts at 0 as an
        /// int default.
        /// </summary>
        int validDestroyedCrates;
        /// <summary>
        /// Private, so JsonUtility neither saves nor overwrites it, and the threshold is always the
        /// value set here.
        /// </summary>
        private int requiredDestroyedCrates = 153;

        public string Id => "official_world9";

        public string World => "137af624-71fb-4a1f-9ee5-701caa2b0ec3";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            Door.DoorActivatedAction += OnDoorActivate;
            LightCrate.CrateDestroyedAction += OnCrateDestroyed;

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
            LightCrate.CrateDestroyedAction -= OnCrateDestroyed;
            Save();
        }

        public void OnRestart()
        {
            validDestroyedCrates = 0;

        }

        void OnCrateDestroyed(bool explode, bool beams, bool hurtPlayer)
        {
            // A crate counts only if it did not explode, emit beams or hurt the player; one true
            // flag means it is ignored.
            if (!explode && !beams && !hurtPlayer)
            {
                validDestroyedCrates++;
            }
        }

        void OnDoorActivate()
        {
            // The count is checked before the room id, so it is compared for every door, even in
            // rooms this challenge does not track.
            if (validDestroyedCrates >= requiredDestroyedCrates)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Example: with 152 counted crates the room fails and the count is reset, so the next
            // attempt starts again from 0.
            validDestroyedCrates = 0;
        }

        void Save()
        {
            // Evaluates to 1 once the single valid room is stored.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
