/*
 * Drives an NPC cat through the same CatControls and CatPartManager calls a player would use, one
 * CatAction at a time. PerformAction starts a coroutine for each action; the coroutine optionally
 * waits, then applies the action once. Climbing works differently: it turns on a flag that Update
 * turns into a Climb call every frame until StopClimb. Other components read npcColor to route
 * actions to this NPC and to pick its visuals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cat
{
    public class NPCPathfinder : MonoBehaviour
    {
        private CatControls catControls;
        private CatPartManager catPartManager;
        /// <summary>
        /// Set by the Climb action and cleared by StopClimb; Update reads it every frame.
        /// </summary>
        private bool keepClimbing = false;

        public NPCColor npcColor;

        public enum NPCColor
        {
            Red,
            Green,
            Blue,
            Purple
        }


        private void Awake()
        {
            catControls = GetComponent<CatControls>();
            catPartManager = GetComponent<CatPartManager>();
        }

        private void Update()
        {
            if (keepClimbing)
            {
                catControls.Climb();
            }
        }


        public void PerformAction(CatAction action, float delay = 0)
        {
            // Each call runs its own coroutine, so several delayed actions can be pending at once,
            // and the last to finish decides the movement direction.
            StartCoroutine(PerformActionCoroutine(action, delay));
        }

        internal IEnumerator PerformActionCoroutine(CatAction action, float delay)
        {
            // Initial delay
            if (delay > 0)
            {
                // WaitForSeconds counts scaled time; with no delay, the action is applied before
                // StartCoroutine returns.
                yield return new WaitForSeconds(delay);
            }
            switch (action)
            {
                case CatAction.StopMoving:
                    catControls.targetMovementDirection = 0;
                    break;
                case CatAction.MoveLeft:
                    catControls.targetMovementDirection = -1;
                    break;
                case CatAction.MoveRight:
                    catControls.targetMovementDirection = 1;
                    break;
                case CatAction.Jump:
                    catControls.Jump(false);
                    break;
                case CatAction.Climb:
                    keepClimbing = true;
                    break;
                case CatAction.StopClimb:
                    keepClimbing = false;
                    break;
                case CatAction.SwitchToDefaultState:
                    catControls.TurnInto(global::Cat.State.Normal);
                    break;
                case CatAction.SwitchToLiquidState:
                    catControls.TurnInto(global::Cat.State.Liquid);
                    break;
                case CatAction.Show:
                    catPartManager.ShowCat();
                    break;
                case CatAction.Hide:
                    catPartManager.HideCat();
                    break;
                case CatAction.Unfreeze:
                    catPartManager.SetPartFreeze(false);
                    break;
                case CatAction.Freeze:
                    catPartManager.SetPartFreeze(true);
                    break;
                default:
                    break;
            }
        }
    }
}
