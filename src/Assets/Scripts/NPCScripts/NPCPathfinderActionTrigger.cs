/*
 * A trigger area that acts while a cat's collider stays inside it: it sends one configured
 * CatAction, with a delay, to the NPCPathfinder matching that cat's colour. Pathfinders are looked
 * up by colour each time the static NPCSpawnpoint.NPCspawned event fires, and the last one found
 * per colour is kept. The layer of the colliding object's first child picks the colour. Per-colour
 * flags limit each pathfinder to one action per frame, or to one action for the trigger's whole
 * lifetime when oneShot is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

namespace Cat
{
    /// <summary>
    /// On its own this script does nothing, use to let it do its thing. Needs a BoxCollider2D with isTrigger enabled.
    /// </summary>
    [DataEditorComponent("EDITOR_DATAEDITOR_NPCACTION_TITLE")]
    public class NPCPathfinderActionTrigger : MonoBehaviour
    {
        /// <summary>
        /// The dropdown labels follow the same order as the cases in PerformActionCoroutine.
        /// </summary>
        [DataEditorDropdown("EDITOR_DATAEDITOR_NPCACTION_TYPE_TITLE", new string[] { "GENERIC_PLAYERACTION_STOPMOVING", "GENERIC_PLAYERACTION_MOVELEFT", "GENERIC_PLAYERACTION_MOVERIGHT", "GENERIC_PLAYERACTION_JUMP", "GENERIC_PLAYERACTION_CLIMB", "GENERIC_PLAYERACTION_STOPCLIMBING", "GENERIC_PLAYERACTION_TURNINTOSOLID", "GENERIC_PLAYERACTION_TURNINTOLIQUID", "GENERIC_PLAYERACTION_SHOW", "GENERIC_PLAYERACTION_HIDE", "GENERIC_PLAYERACTION_UNFREEZE", "GENERIC_PLAYERACTION_FREEZE" })]
        public CatAction action;

        /// <summary>
        /// Delay in seconds, from 0 to 30, passed straight to PerformAction.
        /// </summary>
        [DataEditorSlider("GENERIC_UILABEL_DELAY", 0f, 30f, true, false, true, false, new float[] { })]
        public float delay;

        [SerializeField]
        private bool oneShot;

        /// <summary>
        /// Filled by GetPathfinders; OnTriggerStay2D skips any colour whose pathfinder is missing.
        /// </summary>
        NPCPathfinder redPathfinder;
        bool redHasActed;
        NPCPathfinder greenPathfinder;
        bool greenHasActed;
        NPCPathfinder bluePathfinder;
        bool blueHasActed;
        NPCPathfinder purplePathfinder;
        bool purpleHasActed;

        private void Awake()
        {
            // The event is static, so OnDestroy removes the handler to stop it calling a destroyed
            // trigger.
            NPCSpawnpoint.NPCspawned += GetPathfinders;
        }

        private void OnDestroy()
        {
            redHasActed = false;
            greenHasActed = false;
            blueHasActed = false;
            purpleHasActed = false;
            NPCSpawnpoint.NPCspawned -= GetPathfinders;
        }

        private void LateUpdate()
        {
            // Without oneShot, the flags clear every frame, so a cat that stays inside starts a
            // new action coroutine once per frame it remains there.
            if (oneShot)
                return;
            redHasActed = false;
            greenHasActed = false;
            blueHasActed = false;
            purpleHasActed = false;
        }

        void GetPathfinders()
        {
            // Scans the whole scene on each spawn; if two pathfinders share a colour, the later
            // one in the result wins.
            List<NPCPathfinder> pathfinders = new List<NPCPathfinder>(FindObjectsOfType<NPCPathfinder>());
            foreach (NPCPathfinder p in pathfinders)
            {
                switch (p.npcColor)
                {
                    case NPCPathfinder.NPCColor.Red:
                        redPathfinder = p;
                        break;
                    case NPCPathfinder.NPCColor.Green:
                        greenPathfinder = p;
                        break;
                    case NPCPathfinder.NPCColor.Blue:
                        bluePathfinder = p;
                        break;
                    case NPCPathfinder.NPCColor.Purple:
                        purplePathfinder = p;
                        break;
                    default:
                        break;
                }
            }
        }

        private void OnTriggerStay2D(Collider2D t)
        {
            if (t.gameObject.name.Contains("Cat"))
            {
                int colorTest = t.transform.GetChild(0).gameObject.layer;

                // Each layer number here is paired with one colour's pathfinder as written; any
                // other layer triggers nothing.
                if (!redHasActed && colorTest == 26 && redPathfinder)
                {
                    redPathfinder.PerformAction(action, delay);
                    redHasActed = true;
                }

                if (!greenHasActed && colorTest == 24 && greenPathfinder)
                {
                    greenPathfinder.PerformAction(action, delay);
                    greenHasActed = true;
                }

                if (!blueHasActed && colorTest == 27 && bluePathfinder)
                {
                    bluePathfinder.PerformAction(action, delay);
                    blueHasActed = true;
                }

                if (!purpleHasActed && colorTest == 22 && purplePathfinder)
                {
                    purplePathfinder.PerformAction(action, delay);
                    purpleHasActed = true;
                }
            }
        }
    }
}
