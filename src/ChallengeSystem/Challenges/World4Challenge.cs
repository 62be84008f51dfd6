/*
 * Tracks which kinds of projectile hit the player and rewards taking exactly four different kinds
 * with no repeats. Initialize subscribes to door and projectile events and overwrites this
 * instance from saved JSON when there is any. Projectile hits build a list of distinct names and
 * flag any repeat. Passing a door in a listed room while the record qualifies saves progress.
 * Cleanup detaches the handlers and saves once more.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChallengeSystem
{
    public class World4Challenge : IChallenge
    {
        bool playerHitByProjectileTypeMultipleTimes;
        List<string> hitProjectiles = new List<string>();
        bool initialized;

        /// <summary>
        /// Room GUIDs where a door activation can save a qualifying record.
        /// </summary>
        static readonly List<string> validRooms = new List<string>
    {
        //StupidFruits
        "a7890b66-43ff-4a07-97ce-4fa50be794ea"
    };

        public string Id => "official_world4";

        public string World => "f8294612-fe4b-4875-9249-121759b4c065";

        public void Initialize()
        {
            playerHitByProjectileTypeMultipleTimes = false;
            hitProjectiles = new List<string>();
            Door.DoorActivatedAction += OnDoorActivate;
            Projectile.HitPlayerAction += OnProjectileHit;

            var data = ChallengeSaveSystem.GetChallengeData(Id);
            if (!string.IsNullOrEmpty(data.StringData))
            {
                JsonUtility.FromJsonOverwrite(data.StringData, this);
            }
            initialized = true;
        }

        public void Update()
        {

        }

        public void Cleanup()
        {
            // Makes Cleanup do nothing before Initialize or on a second call, so handlers are not
            // removed twice and no extra save happens.
            if (!initialized) return;
            initialized = false;

            Door.DoorActivatedAction -= OnDoorActivate;
            Projectile.HitPlayerAction -= OnProjectileHit;
            Save();
        }

        public void OnRestart()
        {
            playerHitByProjectileTypeMultipleTimes = false;
            hitProjectiles.Clear();
        }

        void OnDoorActivate()
        {
            if (!playerHitByProjectileTypeMultipleTimes)
            {
                var roomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
                //is valid room
                if (!string.IsNullOrEmpty(roomGUID) && validRooms.Contains(roomGUID)
                    && !playerHitByProjectileTypeMultipleTimes && hitProjectiles.Count == 4)
                {
                    Save();
                }
            }
            // Reset on every door activation, so a repeat only blocks the save at this door, while
            // the hit list carries over.
            playerHitByProjectileTypeMultipleTimes = false;
        }

        void OnProjectileHit(string projectileName)
        {
            // A repeated name sets the flag instead of growing the list, so the count stays the
            // number of distinct names.
            if (hitProjectiles.Contains(projectileName))
            {
                playerHitByProjectileTypeMultipleTimes = true;
                return;
            }
            hitProjectiles.Add(projectileName);
        }


        void Save()
        {

            // Example: hits "A","B","C","D" give 4 distinct names with no repeat, so completed is
            // 1; a fifth hit by "A" sets the flag and gives 0.
            var completed = playerHitByProjectileTypeMultipleTimes || hitProjectiles.Count != 4 ? 0 : 1;
            ChallengeSaveSystem.SetChallengeData(Id, JsonUtility.ToJson(this), completed);
        }


    }

}
