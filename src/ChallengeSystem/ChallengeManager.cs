/*
 * Keeps at most one challenge active at a time. At startup it creates one instance of each
 * IChallenge type by reflection. On each world load it cleans up the old challenge and initializes
 * the first instance whose World matches the loaded world GUID. The active challenge gets Update
 * once per main-camera render, and OnRestart on pause-menu restarts and early player deaths. It
 * gets Cleanup when the pause menu exits, when a world loads in speedrun mode, or when a different
 * world loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cat;

namespace ChallengeSystem
{
    public static class ChallengeManager
    {
        private static List<IChallenge> challenges = new List<IChallenge>();
        private static IChallenge currentActiveChallenge = null;

        internal static Action<int> challengeCompletedAction;

        /// <summary>
        /// Runs before the first scene loads, so the challenges and subscriptions exist before any
        /// world-loaded event can fire.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            GetAllChallenges();

            WorldSettings.WorldSettingsLoadedAction += CheckForChallenge;
            PauseScreen.pauseScreenExitAction += ResetActiveChallenge;
            PauseScreen.pauseScreenRestartAction += CallOnRestart;

            CatHealth.StaticDeathAction += HandleCatDeath;

            challengeCompletedAction += UnlockAchievement;

            Camera.onPostRender += Update;
        }

        private static void Update(Camera camera)
        {
            // onPostRender fires once for each rendering camera, so only the MainCamera-tagged one
            // advances the challenge, and nothing ticks while paused.
            if (!PauseScreen.Paused && currentActiveChallenge != null && camera.CompareTag("MainCamera"))
            {
                currentActiveChallenge.Update();
            }
        }

        private static void HandleCatDeath(CatHealth catHealth)
        {
            // NPC cats are ignored, and a death after a checkpoint keeps progress, so only an
            // early player death calls OnRestart.
            if (catHealth.GetComponent<NPCPathfinder>())
            {
                return;
            }

            if (catHealth.GetComponent<CatPartManager>().CheckpointPassed)
            {
                return;
            }
            
            CallOnRestart();
        }

        private static void GetAllChallenges()
        {
            // Each type in this assembly that implements IChallenge gets one instance through
            // Activator.CreateInstance, so each needs a public parameterless constructor. GetTypes
            // order decides which instance wins when two share a World.
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types)
            {
                if (new List<Type>(type.GetInterfaces()).Contains(typeof(IChallenge)))
                {
                    challenges.Add(Activator.CreateInstance(type) as IChallenge);
                }
            }
        }

        private static void CheckForChallenge(string a)
        {
            CheckForChallenge();
        }

        private static void CheckForChallenge()
        {
            string world = WorldSettings.CurrentWorldSettings.worldGUID;

            if (string.IsNullOrEmpty(world))
            {
                return;
            }

            if (SpeedrunMode.Active)
            {
                ResetActiveChallenge();
                return;
            }
            
            Debug.Log($"[ChallengeManager] Checking for challenges that match {world}!");

            // Reloading the same world keeps the running instance, so Initialize is not repeated,
            // handlers are not added twice and progress held in memory survives.
            if (currentActiveChallenge != null && currentActiveChallenge.World == world)
            {
                Debug.Log($"[ChallengeManager] Current challenge matches ({currentActiveChallenge.Id}). Not updating challenge.");
                return;
            }
            
            ResetActiveChallenge();

            foreach (IChallenge c in challenges)
            {
                if (c.World == world)
                {
                    currentActiveChallenge = c;
                    currentActiveChallenge.Initialize();
                    Debug.Log($"[ChallengeManager] Activating challenge: {currentActiveChallenge.Id}");
                    return;
                }
            }
            
            Debug.Log("[ChallengeManager] No challenge found.");
        }

        private static void CallOnRestart()
        {
            if (currentActiveChallenge != null)
            {
                currentActiveChallenge.OnRestart();
            }
        }

        private static void ResetActiveChallenge()
        {
            if (currentActiveChallenge != null)
            {
                currentActiveChallenge.Cleanup();
            }
            
            Debug.Log("[ChallengeManager] Resetting active challenge!");

            currentActiveChallenge = null;
        }

        private static void UnlockAchievement(int world)
        {
        }

        public static void UnlockAllCompletedChallengeAchievements()
        {
            foreach (ChallengeSaveSystem.Challenge c in ChallengeSaveSystem.GetAllChallengeData())
            {
                if (c.complete)
                {
                    // The id minus its first 14 characters is parsed as the world number, so
                    // official_world10 leaves 10.
                    UnlockAchievement(int.Parse(c.id.Substring(14)));
                }
            }
        }
    }
}
