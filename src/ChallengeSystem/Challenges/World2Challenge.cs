/*
 * Credits a room when the player reaches its door without any single Boiler exit reporting a
 * duration above 1.5. Boiler.PlayerLeftAction passes that duration and can set a failure flag. The
 * door event then either stores the room and saves, or does nothing, and clears the flag either
 * way. Saved rooms are loaded in Initialize and written again in Cleanup.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World2Challenge : IChallenge
    {
        /// <summary>
        /// Public and therefore serialized by JsonUtility; this is the whole saved state of the
        /// challenge.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Private, so JsonUtility does not save it; it starts false and is cleared by OnRestart
        /// and by each door activation.
        /// </summary>
        bool playerCannonDurationExceeded;

        /// <summary>
        /// Two rooms count here, so completing both sets the completed value to 1.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //planetCourier
        "c5ab594e-87ab-42a4-a189-f0cc3fceb431",
        //MarbleHats
        "518a9ea8-a467-4d7d-8928-b8e2b1672ca4"
    };

        public string Id => "official_world2";

        public string World => "f1282f0e-4939-4698-b18f-5879c158d8cb";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            Door.DoorActivatedAction += OnDoorActivate;
            // Cleanup must remove this same handler, or the static event would keep calling into
            // this object.
            Boiler.PlayerLeftAction += OnPlayerLeftCannon;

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
            Boiler.PlayerLeftAction -= OnPlayerLeftCannon;
            Save();
        }

        public void OnRestart()
        {
            playerCannonDurationExceeded = false;

        }

        void OnDoorActivate()
        {
            if (!playerCannonDurationExceeded)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Cleared after every door, so one long exit only spoils the room in which it
            // happened.
            playerCannonDurationExceeded = false;
        }


        /// <summary>
        /// Only the largest single exit matters, and exits are not summed. A duration of 1.6 sets
        /// the flag, while exactly 1.5 does not, because the comparison is strict.
        /// </summary>
        void OnPlayerLeftCannon(float duration)
        {
            if (duration > 1.5f)
            {
                playerCannonDurationExceeded = true;
            }
        }




        void Save()
        {
            // Evaluates to 0 while fewer than both rooms are stored, and 1 after both.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
