/*
 * Editor item that keeps one NPC at its position. It spawns the NPC when a map finishes loading or
 * play mode starts, and destroys it when edit mode starts or the spawn point is disabled.
 * Subscriptions are made in OnEnable and removed in OnDisable, so a disabled point stops reacting.
 * Each spawn raises the static NPCspawned event.
 */
using System;
using UnityEngine;

namespace Cat
{
    [DataEditorComponent("EDITOR_DATAEDITOR_NPCSPAWNPOINT_TITLE")]
    public class NPCSpawnpoint : MonoBehaviour
    {
        /// <summary>
        /// The stored index is cast directly to NPCPathfinder.NPCColor when spawning.
        /// </summary>
        [DataEditorDropdown("EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_TITLE", new string[] { "EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_RED", "EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_GREEN", "EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_BLUE", "EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_PURPLE" })]
        public int selectedColor;

        [PolyMap.IgnoreWhenSaving] [SerializeField]
        private GameObject npcPrefab;

        public static Action NPCspawned;

        private GameObject npc;

        private void OnEnable()
        {
            PolyMap.MapManager.PolyMapLoadedAction += OnPolyMapLoaded;
            RoomEditor.PlayModeActivatedAction += SpawnNPC;
            RoomEditor.EditModeActivatedAction += DespawnNPC;
        }

        private void OnDisable()
        {
            PolyMap.MapManager.PolyMapLoadedAction -= OnPolyMapLoaded;
            RoomEditor.PlayModeActivatedAction -= SpawnNPC;
            RoomEditor.EditModeActivatedAction -= DespawnNPC;

            DespawnNPC();
        }

        private void OnPolyMapLoaded(string mapName)
        {
            SpawnNPC();
        }

        private void SpawnNPC()
        {
            // Only a spawn with no NPC present instantiates one. Later spawns reuse the existing
            // NPC and only call SpawnCat at this position, so a changed color takes effect only
            // after a despawn.
            if (!npc)
            {
                // The color is written on the prefab before Instantiate so the new copy starts
                // with it.
                npcPrefab.GetComponent<NPCPathfinder>().npcColor = (NPCPathfinder.NPCColor)selectedColor;
                npc = Instantiate(npcPrefab, transform.position, Quaternion.identity);
            }

            npc.GetComponent<CatPartManager>().SpawnCat(transform.position);
            Debug.Log($"[NPCSpawnpoint] Spawned {(NPCPathfinder.NPCColor)selectedColor} NPC at {transform.position}");

            NPCspawned?.Invoke();
        }

        private void DespawnNPC()
        {
            if (npc)
            {
                Destroy(npc);
                // Cleared so the next spawn creates a fresh instance.
                npc = null;
            }
        }
    }
}
