/*
 * Applies scripted CatActions to the player cat, either at once or after a delay, using the same
 * CatControls and CatPartManager calls as the NPC pathfinder. The move actions also take the cat
 * out of player control. Climb keeps calling Climb each frame until StopClimb. ResetActions stops
 * movement and climbing and returns the cat to Normal, and it runs whenever the room editor enters
 * edit mode or exits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cat
{
    /// <summary>
    /// Performs scripted actions on the player cat.
    /// </summary>
    public class PlayerActor : MonoBehaviour
    {
        private CatControls catControls;
        private CatPartManager catPartManager;
        private bool keepClimbing = false;

        private void Awake()
        {
            catControls = GetComponent<CatControls>();
            catPartManager = GetComponent<CatPartManager>();
            // These editor events are static, so OnDestroy removes both handlers and a destroyed
            // actor is not called.
            RoomEditor.EditModeActivatedAction += ResetActions;
            RoomEditor.EditorExitAction += ResetActions;
        }

        private void OnDestroy()
        {
            RoomEditor.EditModeActivatedAction -= ResetActions;
            RoomEditor.EditorExitAction -= ResetActions;
        }

        public void ResetActions()
        {
            // With delay 0, each coroutine applies its action before PerformAction returns, so all
            // three are done when ResetActions ends; delayed actions still pending from earlier
            // can fire afterward.
            PerformAction(CatAction.StopMoving, 0);
            PerformAction(CatAction.StopClimb, 0);
            PerformAction(CatAction.SwitchToDefaultState, 0);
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
            StartCoroutine(PerformActionCoroutine(action, delay));
        }

        internal IEnumerator PerformActionCoroutine(CatAction action, float delay)
        {
            // Initial delay
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            switch (action)
            {
                case CatAction.StopMoving:
                    catControls.targetMovementDirection = 0;
                    break;
                case CatAction.MoveLeft:
                    // Only the two move actions clear PlayerControlled; StopMoving and
                    // ResetActions leave it as it is.
                    catControls.PlayerControlled = false;
                    catControls.targetMovementDirection = -1;
                    break;
                case CatAction.MoveRight:
                    catControls.PlayerControlled = false;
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
                    catControls.TurnInto(State.Normal);
                    break;
                case CatAction.SwitchToLiquidState:
                    catControls.TurnInto(State.Liquid);
                    break;
                case CatAction.Show:
                    catPartManager.ShowCat();

                    // Hack to fix the head just being a blob
                    if (!catPartManager.npcPathfinder)
                    {
                        catControls.TurnInto(State.Liquid);
                        catControls.TurnInto(State.Normal);
                    }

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
