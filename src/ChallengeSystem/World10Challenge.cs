/*
 * Counts ice blocks spawned since the last restart or door, and reaching a door after exactly one
 * block counts that room if it is in validRooms. Succeeded rooms persist as JSON through
 * ChallengeSaveSystem, and the challenge is complete once every valid room has succeeded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World10Challenge : IChallenge
    {
        public string Id => "official_world10";
        public string World => "f43e9f4f-4b99-4aa6-bfac-b8176302a455";
        
        public List<string> successfulRooms = new List<string>();
        
        private int iceBlocksCreated = 0;

        private static readonly List<string> validRooms = new List<string>()
            { "d294d658-d5ff-4a7c-8fa4-3d4153c3c596" };

        public void Initialize()
        {
            // Cleared before FromJsonOverwrite so an empty save starts from nothing. JsonUtility
            // restores only this public field, not the private counter.
            successfulRooms = new List<string>();

            Door.DoorActivatedAction += OnDoorActivate;
            IceBlock.IceBlockSpawnedAction += OnIceBlockSpawned;
            
            (string data, int _) = ChallengeSaveSystem.GetChallengeData(Id);

            if (!string.IsNullOrEmpty(data))
            {
                JsonUtility.FromJsonOverwrite(data, this);
            }
        }

        public void Update()
        {
            
        }

        public void Cleanup()
        {
            Door.DoorActivatedAction -= OnDoorActivate;
            IceBlock.IceBlockSpawnedAction -= OnIceBlockSpawned;
            
            Save();
        }

        public void OnRestart()
        {
            iceBlocksCreated = 0;
        }

        private void OnIceBlockSpawned()
        {
            iceBlocksCreated++;
        }

        private void OnDoorActivate()
        {
            // Two blocks followed by a door fail, and the counter is cleared below either way, so
            // each door is judged only on the blocks spawned before it.
            if (iceBlocksCreated == 1)
            {
                string room = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;

                if (!string.IsNullOrEmpty(room) && !successfulRooms.Contains(room) && validRooms.Contains(room))
                {
                    successfulRooms.Add(room);
                    Save();
                }
            }

            iceBlocksCreated = 0;
        }

        private void Save()
        {
            // With one valid room, one success gives 1 < 1 as false, so complete is 1.
            var complete = successfulRooms.Count < validRooms.Count ? 0 : 1;
            
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), complete);
        }
    }
}
