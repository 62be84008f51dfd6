/*
 * Records rooms that the player finishes before any NPC reaches a door, and keeps the list in
 * ChallengeSaveSystem. NPCReachedDoorAction sets a flag. DoorActivatedAction credits the current
 * room only while that flag is clear, and then clears it. Initialize wires both handlers before
 * loading saved rooms, and Cleanup unwires them and saves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World1Challenge : IChallenge
    {

        /// <summary>
        /// The only public field, so it is the only state JsonUtility persists; it is rebuilt from
        /// the save data in Initialize.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Not persisted, so it is reset explicitly in Initialize, in OnRestart and after each door
        /// activation.
        /// </summary>
        bool npcHasReachedDoor;

        /// <summary>
        /// There are five valid ids, so Save reports completion once five distinct valid rooms are
        /// stored.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //collect4Marbles
        "3ce5e4eb-bb2b-48eb-b529-055d8fc8bae3",
        //plantatap
        "9c3cafe7-7df6-48cc-b421-d8086cefa7b7",
        //waterworks
        "c311d8d6-03fe-4f1e-a8e0-a8f820787c65",
        //marbleshaft
        "17231a96-11ed-44cf-a32f-851613f87cf8",
        //maximumMarbles
        "2b50ac27-c9f9-45ff-bf95-8d9cd00ba45b"
    };

        public string Id => "official_world1";

        public string World => "d13309c1-6f5d-4dc5-998c-74eb3e080e94";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            // Clearing the flag before subscribing means a new session starts as a clean attempt.
            npcHasReachedDoor = false;
            Door.DoorActivatedAction += OnDoorActivate;
            Door.NPCReachedDoorAction += OnNPCReachedDoor;

            // Loading after subscribing is harmless because no handler runs until a door or NPC
            // event fires.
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
            Door.NPCReachedDoorAction -= OnNPCReachedDoor;
            Save();
        }

        public void OnRestart()
        {
            npcHasReachedDoor = false;

        }

        void OnDoorActivate()
        {
            // An NPC reaching a door earlier in this attempt disqualifies the room, even though
            // the player's door still activates.
            if (!npcHasReachedDoor)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Reset on every activation, so each room attempt is judged on its own.
            npcHasReachedDoor = false;
        }

        void OnNPCReachedDoor()
        {
            npcHasReachedDoor = true;
        }


        void Save()
        {
            // For example, with 4 of 5 rooms stored the value is 0, and with all 5 it is 1.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
