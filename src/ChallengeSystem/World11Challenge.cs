/*
 * Rewards reaching a door in one specific room with at most three seconds of unscaled time spent
 * standing on ground while controllable. Ground time accumulates in Update, which ChallengeManager
 * calls once per main-camera render, and it resets on restarts and at every door. The succeeded
 * room list persists as JSON, and one success marks completion.
 */
using System.Collections.Generic;
using Cat;
using UnityEngine;

namespace ChallengeSystem
{
    public class World11Challenge : IChallenge
    {
        public string Id => "official_world11";
        public string World => "f3d38a42-4924-420d-9731-542320f5fb24";
        
        /// <summary>
        /// Static, so the count is shared by all instances. Initialize, OnRestart and each door
        /// reset it.
        /// </summary>
        private static float timeOnGround = 0f;

        private static readonly string validRoom = "b20df900-cc87-40c6-a809-e9d5bb27821e";
        
        public List<string> successfulRooms = new List<string>();

        private CatCollision catCollision;
        private CatControls catControls;
        
        public void Initialize()
        {
            successfulRooms = new List<string>();
            
            (string data, int _) = ChallengeSaveSystem.GetChallengeData(Id);

            if (!string.IsNullOrEmpty(data))
            {
                JsonUtility.FromJsonOverwrite(data, this);
            }
            
            catCollision = GameObject.Find("Cat").GetComponent<CatCollision>();
            catControls = GameObject.Find("Cat").GetComponent<CatControls>();

            Door.DoorActivatedAction += OnDoorActivate;

            timeOnGround = 0f;
        }

        public void Update()
        {
            // Unity's null check also catches components destroyed since Initialize, and the tick
            // is skipped then.
            if (!catCollision || !catControls)
            {
                return;
            }
            
            if (catCollision.CollidingBottom && catControls.AllowControl)
            {
                timeOnGround += Time.unscaledDeltaTime;
            }
        }

        public void Cleanup()
        {
            Door.DoorActivatedAction -= OnDoorActivate;
            
            Save();
        }

        public void OnRestart()
        {
            timeOnGround = 0f;
        }

        private void OnDoorActivate()
        {
            // Only grounded time with control counts. For example, 2.5 s on the ground plus any
            // time in the air still passes, while 3.1 s on the ground fails.
            if (timeOnGround <= 3f)
            {
                string room = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;

                if (!string.IsNullOrEmpty(room) && !successfulRooms.Contains(room) && room == validRoom)
                {
                    successfulRooms.Add(room);
                    Save();
                }
            }

            timeOnGround = 0f;
        }

        private void Save()
        {
            var complete = successfulRooms.Count < 1 ? 0 : 1;
            
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), complete);
        }
    }
}
