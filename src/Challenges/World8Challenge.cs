/*
 * Credits a room when the player reaches its door having activated the companion no more times
 * than that room allows, and persists the list via ChallengeSaveSystem. The handler is attached to
 * a CatControls instance found on the object named "Cat", rather than to a static event. Each
 * toggle that reports a companion increments a counter, and the door handler compares that counter
 * with the room's limit and then resets it. Cleanup tolerates failure while unsubscribing and
 * still saves.
 */
using Cat;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World8Challenge : IChallenge
    {
        /// <summary>
        /// Public and serialized by JsonUtility; the activation count is private and not saved.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Starts at 0 as the default int and is not reset in Initialize; it is cleared by
        /// OnRestart and by each door activation.
        /// </summary>
        int companionActivations;

        static readonly List<string> validRooms = new List<string>
    {
        //MysteryDoor
        "03729aa6-55fe-48ac-9b23-7501f25eb9f5"
    };

        /// <summary>
        /// Limits are indexed like validRooms, so both lists must stay the same length and order.
        /// </summary>
        static readonly List<int> maxSwitchCounts = new List<int>{
        2
    };

        public string Id => "official_world8";

        public string World => "cc2ea206-1777-4e62-ae76-f456bddb1dba";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            Door.DoorActivatedAction += OnDoorActivate;
            // Subscribes to the instance event of whatever CatControls is on the object named
            // "Cat" at this moment.
            GameObject.Find("Cat").GetComponent<CatControls>().CompanionToggeledAction += OnCharacterSwitch;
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
            // Any exception from finding the object or removing the handler is discarded, so Save
            // below still runs.
            try
            {
                GameObject.Find("Cat").GetComponent<CatControls>().CompanionToggeledAction -= OnCharacterSwitch;
            }
            catch (System.Exception)
            {

            }
            Save();
        }

        public void OnRestart()
        {
            companionActivations = 0;
        }

        void OnCharacterSwitch(bool companion)
        {
            // Only toggles that report true are counted; turning the companion off adds nothing.
            if (companion)
            {
                companionActivations++;
            }
        }

        void OnDoorActivate()
        {
            var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
            //is valid room & not yet completed
            if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
            {
                var index = validRooms.IndexOf(roomGUID);
                if (index == -1)
                {
                    companionActivations = 0;
                    return;
                }
                // With one room the index is 0 and the limit is 2, so 2 activations pass and 3
                // fail.
                var maxCount = maxSwitchCounts[index];
                if (companionActivations <= maxCount)
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Cleared after every door, so activations are counted per room.
            companionActivations = 0;
        }

        void Save()
        {
            // Evaluates to 1 as soon as the single valid room is stored.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
