/*
 * Credits rooms that the player finishes within a per-room limit on character switches, and
 * persists the list through ChallengeSaveSystem. Every switch event increments a counter. The
 * first switch input the player uses, generic or specific, fixes a mode that selects which limit
 * table applies. On a door activation, the counter is compared with the limit for the current
 * room's position in validRooms. The counter is then cleared, while the mode lasts until Cleanup.
 */
using Cat;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World7Challenge : IChallenge
    {
        /// <summary>
        /// Undecided is the default value and is treated like Specific when the limit is chosen.
        /// </summary>
        enum SwitchMode { Undecided, Generic, Specific }

        /// <summary>
        /// The only public field, so it is all that JsonUtility saves; the switch count and mode
        /// are never persisted.
        /// </summary>
        public List<string> successfulRooms = new List<string>();
        /// <summary>
        /// Set once by whichever switch input comes first, then left unchanged by further inputs;
        /// only Cleanup returns it to Undecided.
        /// </summary>
        SwitchMode characterSwitchMode;
        int characterSwitchCount;

        /// <summary>
        /// The order of these ids matters, because a room's index selects its entry in both limit
        /// arrays.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //NewYork
        "34bda00d-1f7c-49ff-85b5-b4b7dff837ab",
        //London
        "7c257bb7-5ee1-4343-88cd-bccfd689e447"
    };

        /// <summary>
        /// The limit for each room in validRooms order under Specific or Undecided mode; it must
        /// stay the same length as validRooms.
        /// </summary>
        static readonly int[] maxSpecificSwitchAmounts = new int[]
        {
        5,10
        };

        /// <summary>
        /// The limit for each room in validRooms order when the player first used the generic
        /// switch, so it must also match validRooms in length.
        /// </summary>
        static readonly int[] maxGenericSwitchAmounts = new int[]
        {
        11,21
        };

        public string Id => "official_world7";

        public string World => "d7915beb-6944-4abd-981c-52033df3f4f8";

        public void Initialize()
        {
            successfulRooms = new List<string>();
            Door.DoorActivatedAction += OnDoorActivate;
            CharacterSwitcher.StaticCharacterSwitchedAction += OnCharacterSwitch;
            CatControls.UsedGenericCharacterSwitch += SetGenericCharacterSwitch;
            CatControls.UsedSpecificCharacterSwitch += SetSpecificCharacterSwitch;
            // Reset here, in OnRestart, after each door and in Cleanup.
            characterSwitchCount = 0;

            var data = ChallengeSaveSystem.GetChallengeData(Id);
            if (!string.IsNullOrEmpty(data.StringData))
            {
                JsonUtility.FromJsonOverwrite(data.StringData, this);
            }
        }

        void SetGenericCharacterSwitch()
        {
            // Only the first input of either kind decides the mode, so switching styles later
            // keeps the original limits.
            if (characterSwitchMode == SwitchMode.Undecided)
            {
                characterSwitchMode = SwitchMode.Generic;
            }
        }

        void SetSpecificCharacterSwitch()
        {
            if (characterSwitchMode == SwitchMode.Undecided)
            {
                characterSwitchMode = SwitchMode.Specific;
            }
        }

        public void Update()
        {

        }

        public void Cleanup()
        {
            Door.DoorActivatedAction -= OnDoorActivate;
            CharacterSwitcher.StaticCharacterSwitchedAction -= OnCharacterSwitch;
            CatControls.UsedGenericCharacterSwitch -= SetGenericCharacterSwitch;
            CatControls.UsedSpecificCharacterSwitch -= SetSpecificCharacterSwitch;
            characterSwitchCount = 0;
            // The mode is cleared here rather than in OnRestart, so a restart keeps the style the
            // player chose first.
            characterSwitchMode = SwitchMode.Undecided;
            Save();
        }

        public void OnRestart()
        {
            characterSwitchCount = 0;

        }

        /// <summary>
        /// Every switch counts, whatever the from and to characters are.
        /// </summary>
        void OnCharacterSwitch(Characters from, Characters to)
        {
            characterSwitchCount++;
        }

        void OnDoorActivate()
        {
            var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
            //is valid room & not yet completed
            if (!string.IsNullOrEmpty(roomGUID) && !successfulRooms.Contains(roomGUID) && validRooms.Contains(roomGUID))
            {
                // Example for the second room: in Undecided or Specific mode the limit is 10, so
                // 10 switches pass and 11 fail; in Generic mode the limit is 21.
                var maxCount = maxSpecificSwitchAmounts[validRooms.IndexOf(roomGUID)];
                if (characterSwitchMode == SwitchMode.Generic)
                {
                    maxCount = maxGenericSwitchAmounts[validRooms.IndexOf(roomGUID)];
                }
                // The limit is inclusive because the comparison is <=.
                if (characterSwitchCount <= maxCount)
                {
                    successfulRooms.Add(roomGUID);
                    Save();
                }
            }
            // Cleared for every door, including rooms outside this challenge.
            characterSwitchCount = 0;
        }

        void Save()
        {
            // Evaluates to 1 only when both rooms are stored.
            var completed = successfulRooms.Count < validRooms.Count ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
