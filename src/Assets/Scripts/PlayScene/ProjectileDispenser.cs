/*
 * Editor item that, in play state, fires a projectile of the chosen type every dispenseCooldown
 * seconds. Each projectile spawns spawnDistance along the item's local up, with the item's
 * rotation. The rotation value is applied as a z Euler angle on enable and whenever the item's
 * data changes.
 */
using System.Collections.Generic;
using PolyMap;
using UnityEngine;

namespace RoomEditorLib
{
    [DataEditorComponent("EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TITLE")]
    public class ProjectileDispenser : MonoBehaviour
    {
        /// <summary>
        /// Used as an index into projectilePrefabs; with four options, that list needs at least
        /// four entries.
        /// </summary>
        [DataEditorDropdown("EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_TITLE", new string[] { "EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_BASIC", "EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_CANNONBALL", "EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_EXPLOSIVECANNONBALL", "EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_HOMING" })]
        public int projectileType;

        [DataEditorSlider("GENERIC_UILABEL_ROTATION", 0f, 360f, true, false, true, false, new float[] { 0f, 90f, 180f, 270f })]
        public float rotation;

        [IgnoreWhenSaving] [SerializeField] private List<GameObject> projectilePrefabs = new List<GameObject>();
        [IgnoreWhenSaving] [SerializeField] private float dispenseCooldown = 2f;
        [IgnoreWhenSaving] [SerializeField] private float spawnDistance = 0.75f;

        private float currentDispenseCooldown;

        private void OnEnable()
        {
            GetComponent<Item>().ItemDataChangedAction += UpdateRotation;
            UpdateRotation();
            // The timer is reset on enable, so the first shot comes a full cooldown later.
            currentDispenseCooldown = dispenseCooldown;
        }

        private void OnDisable()
        {
            GetComponent<Item>().ItemDataChangedAction -= UpdateRotation;
        }

        private void Update()
        {
            // Outside play the timer pauses rather than resets.
            if (ItemManager.cachedState != State.Play)
            {
                return;
            }

            currentDispenseCooldown -= Time.deltaTime;
            if (currentDispenseCooldown > 0f)
            {
                return;
            }

            // Reset to the full cooldown, dropping any overshoot. With a 2 s cooldown and 0.5 s
            // frames, the timer reads 1.5, 1.0, 0.5, then 0, so the shot fires on the fourth
            // frame.
            currentDispenseCooldown = dispenseCooldown;
            Instantiate(projectilePrefabs[projectileType], transform.position + transform.up * spawnDistance, transform.rotation);
        }

        private void UpdateRotation()
        {
            transform.eulerAngles = new Vector3(0f, 0f, rotation);
        }
    }
}
