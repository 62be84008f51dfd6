/*
 * Credits rooms that the player exits without picking up an item, and saves the credited list
 * through ChallengeSaveSystem. PickupItemCarry.ItemPickedUpAction sets a flag. Each door
 * activation checks the flag, records the room if it is clear, and clears it afterwards. Handlers
 * are added in Initialize and removed in Cleanup, which also saves.
 */
using Cat;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World5Challenge : IChallenge
    {

        /// <summary>
        /// Public so JsonUtility includes it; it is the only persisted field.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Private and unsaved; it is reset in Initialize, OnRestart and every door activation.
        /// </summary>
        bool playerHasPickedUpItem;

        /// <summary>
        /// Two rooms count, so the challenge completes once both are credited.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //CrunchyTime
        "88016d65-fb3d-4ef8-a474-33019c7a782a",
        //GetPossessed
        "3de426e0-6331-4bb5-b825-8c7625428b43"
    };

        public string Id => "official_world5";

        public string World => "17cc16ee-792a-45f7-8768-0de5ff0b71c4";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            // Cleared before subscribing, so each session begins as a valid attempt.
            playerHasPickedUpItem = false;
            Door.DoorActivatedAction += OnDoorActivate;
            PickupItemCarry.ItemPickedUpAction += OnItemPickup;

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
            PickupItemCarry.ItemPickedUpAction -= OnItemPickup;
            Save();
        }

        public void OnRestart()
        {
            playerHasPickedUpItem = false;

        }

        void OnDoorActivate()
        {
            // Any pickup since the last door or restart disqualifies this room.
            if (!playerHasPickedUpItem)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Cleared whether or not the room was credited, so a pickup never affects a later
            // room.
            playerHasPickedUpItem = false;
        }

        void OnItemPickup()
        {
            playerHasPickedUpItem = true;
        }



        void Save()
        {
            // Evaluates to 0 with one room stored and to 1 with both.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
