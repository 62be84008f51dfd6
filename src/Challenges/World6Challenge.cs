/*
 * Credits rooms that the player finishes without taking damage while in a pipe, and persists the
 * credited list with ChallengeSaveSystem. Two separate events,
 * PipeCatRepresentation.damageTakenAction and Pipe.flashHurtCatAction, both route to one handler
 * that sets a shared flag. The door handler records the current room only while that flag is
 * clear, and then resets it. Initialize subscribes all three handlers before loading saved rooms,
 * and Cleanup removes all three and saves.
 */
using PipeSystem;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World6Challenge : IChallenge
    {
        /// <summary>
        /// Public so JsonUtility persists it; private fields here are not saved.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Shared by both damage sources; either one alone is enough to fail the current room.
        /// </summary>
        private bool playerHasTakenDamageInPipe;

        /// <summary>
        /// Four valid rooms, so Save reports completion only after four distinct valid ids are
        /// stored.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //ThumbsUp
        "4c44178b-c195-4462-9468-ce2543bed6be",
        //YourWakeUp
        "54673163-1468-4707-bb54-7ecbc063f7a1",
        //KeepMoving!!!
        "eb4c65ba-9178-4844-9657-280598cf90bf",
        //UpALittleFurther
        "e552c8c4-667e-4c78-8da9-c616ee978495"
    };

        public string Id => "official_world6";

        public string World => "78c43bcd-216c-4007-b534-4136c609345b";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            playerHasTakenDamageInPipe = false;
            Door.DoorActivatedAction += OnDoorActivate;
            // Both damage events use the same handler, so Cleanup must remove it from each event
            // separately.
            PipeCatRepresentation.damageTakenAction += OnTakenDamageInPipe;
            Pipe.flashHurtCatAction += OnTakenDamageInPipe;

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
            PipeCatRepresentation.damageTakenAction -= OnTakenDamageInPipe;
            Pipe.flashHurtCatAction -= OnTakenDamageInPipe;
            Save();
        }

        public void OnRestart()
        {
            playerHasTakenDamageInPipe = false;

        }

        void OnDoorActivate()
        {
            // The room is credited only if neither damage source has fired since the last door or
            // restart.
            if (!playerHasTakenDamageInPipe)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Reset after every door so that damage is judged per room.
            playerHasTakenDamageInPipe = false;
        }

        void OnTakenDamageInPipe()
        {
            playerHasTakenDamageInPipe = true;
        }



        void Save()
        {
            // For example, 3 of 4 rooms stored gives 0; the fourth room gives 1.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
