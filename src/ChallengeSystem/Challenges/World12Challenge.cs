/*
 * Tracks which of a fixed set of rooms the player has finished without taking damage, and stores
 * that progress through ChallengeSaveSystem. Initialize subscribes to the door and cat-damage
 * events, then restores the saved room list. Damage raises a flag. Each door activation records
 * the current room only while that flag is clear, and then clears the flag. Cleanup removes both
 * handlers and saves once more, so it must run before the object is dropped.
 */
using Cat;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World12Challenge : IChallenge
    {

        /// <summary>
        /// Public so that JsonUtility.ToJson writes it and FromJsonOverwrite restores it;
        /// OnDoorActivate adds a room id only when it is not already present.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        private CatHealth catHealth;
        /// <summary>
        /// Private and not serialized, so it always starts false after loading; it is reset by
        /// OnRestart and by every door activation.
        /// </summary>
        bool damageTaken;

        /// <summary>
        /// The rooms that count for this challenge; Save compares its count of nine against
        /// successfulRooms.Count to decide completion.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //CollectSatellites
        "25a1f0a1-4267-40ef-9198-dbd04ccc7818",
        //SatelliteParade
        "ad2d6457-9a8a-4691-b095-5e45d732b8d9",
        //StarGazers
        "2949178e-ef2c-4d98-87a1-ff74842aabb2",
        //AstroGuardian
        "59b5eb8b-f54e-43fe-aa12-2df7710c1851",
        //Conjuction
        "9c5ac037-89a7-4ffc-94f9-095053b9c6c1",
        //MonochromeMistake
        "608a5ddc-6b83-447a-95dc-824d7f278a04",
        //BubbleBlitz
        "c8be9009-559a-4321-bc03-6a806de09638",
        //MindTheMeteors
        "6acec61f-485b-4388-9365-d4c33d4e2639",
        //CrateGameCopy
        "bd0947b1-14db-455b-bd6b-af8d078c456f"
    };

        public string Id => "official_world12";

        public string World => "45063969-725b-45ec-a53c-52c1f7c48a88";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            // The same CatHealth instance is kept so that Cleanup can unsubscribe from the exact
            // event it subscribed to here.
            catHealth = GameObject.Find("Cat").GetComponent<CatHealth>();
            Door.DoorActivatedAction += OnDoorActivate;
            catHealth.DamageTakenAction += OnDamageTaken;
            // Runs after the list has been reset. With no saved string the list stays empty;
            // otherwise the saved ids overwrite it.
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
            catHealth.DamageTakenAction -= OnDamageTaken;
            Save();
        }

        public void OnRestart()
        {
            damageTaken = false;

        }

        void OnDamageTaken()
        {
            damageTaken = true;
        }

        void OnDoorActivate()
        {
            if (!damageTaken)
            {
                // Read at activation time, so the room being left is the one that is credited.
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room & not yet completed
                if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Cleared whether or not the room was credited, so damage in one room never carries
            // into the next attempt.
            damageTaken = false;
        }

        void Save()
        {
            // Completion is 0 while fewer rooms are stored than are valid, and 1 once they match;
            // for example, 8 of 9 gives 0 and the ninth room gives 1.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
