/*
 * Shows a list of texts in a story box, can freeze the cat's controls meanwhile, and closes the
 * box once the writer has worked through its queue. WriteTexts opens the UI, queues the texts on
 * the connected writer and restarts a single close coroutine. That coroutine waits for the queue
 * to empty, pauses one real-time second, restores control if needed and closes. Switching to edit
 * or play mode stops the writer, stops this component's coroutines and closes the UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UITransitions;

namespace StoryBox {
    public class StoryBoxParent : MonoBehaviour {

        [SerializeField] StoryBoxWriter connectedStoryBoxWriter;

        [SerializeField] UIMovement uiMovement;

        void Start() {
            if (!connectedStoryBoxWriter) {
                Debug.LogError("[StoryBoxParent] Writer has not been set!");
            }

            // Both mode switches halt writing, cancel any pending close and hide the box.
            RoomEditor.EditModeActivatedAction += connectedStoryBoxWriter.StopWriting;
            RoomEditor.PlayModeActivatedAction += connectedStoryBoxWriter.StopWriting;

            RoomEditor.EditModeActivatedAction += StopAllCoroutines; 
            RoomEditor.PlayModeActivatedAction += StopAllCoroutines;

            RoomEditor.EditModeActivatedAction += CloseUI; 
            RoomEditor.PlayModeActivatedAction += CloseUI;
        }

        void OnDestroy() {
            if (connectedStoryBoxWriter) {
                RoomEditor.EditModeActivatedAction -= connectedStoryBoxWriter.StopWriting;
                RoomEditor.PlayModeActivatedAction -= connectedStoryBoxWriter.StopWriting;
            }

            RoomEditor.EditModeActivatedAction -= StopAllCoroutines;
            RoomEditor.PlayModeActivatedAction -= StopAllCoroutines;

            RoomEditor.EditModeActivatedAction -= CloseUI;
            RoomEditor.PlayModeActivatedAction -= CloseUI;
        }

        Coroutine closeCoroutine;
        /// <summary>
        /// True while the pending close coroutine is due to give control back to the cat.
        /// </summary>
        bool closeRestoresControl;
        public void WriteTexts(List<string> texts, bool disablePlayerControl) {
            if (disablePlayerControl) {
                GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowControl = false;
            }

            uiMovement.Open(false);

            connectedStoryBoxWriter.AddTextsToQueue(texts);

            // A replaced close must keep its duty to restore control: a call with true followed by
            // one with false before the queue empties still yields true here, so the cat is not
            // left frozen.
            if(closeCoroutine != null) {
                StopCoroutine(closeCoroutine);
                closeCoroutine = null;
                disablePlayerControl |= closeRestoresControl;
            }

            closeRestoresControl = disablePlayerControl;
            closeCoroutine = StartCoroutine(CloseWhenQueueReachesZero(disablePlayerControl));
        }

        void CloseUI() {
            uiMovement.Close(false);
        }

        IEnumerator CloseWhenQueueReachesZero(bool playerControlDisabled) {
            yield return new WaitUntil(() => connectedStoryBoxWriter.QueueCount == 0);
            // A real-time wait, so the delay still elapses when timeScale is zero.
            yield return new WaitForSecondsRealtime(1f);

            if (playerControlDisabled) {
                GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowControl = true;
            }
            // Cleared so a later WriteTexts does not inherit a restore that has already happened.
            closeRestoresControl = false;
            CloseUI();
        }
    }
}
