/*
 * A 2D trigger that sends its texts to the scene's StoryBoxParent when a collider on a chosen
 * layer enters it. When disablePlayerControl is set, it also re-enables control on the object
 * named Cat when destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace StoryBox {
    public class StoryBoxTrigger : MonoBehaviour {

        [PolyMap.IgnoreWhenSaving]
        [SerializeField] StoryBoxParent connectedBox;
        [PolyMap.IgnoreWhenSaving]
        [SerializeField] bool autoConnectBox;
        [PolyMap.IgnoreWhenSaving]
        [SerializeField] LayerMask triggerLayers;

        public List<string> texts = new List<string>();
        public bool disablePlayerControl;
        [PolyMap.IgnoreWhenSaving]
        [SerializeField] bool oneTime = true;
        bool ran;

        void Start() {
            // The box is always looked up in the scene, replacing any inspector value;
            // autoConnectBox only changes which error is logged.
            connectedBox = FindObjectOfType<StoryBoxParent>();

            if (!connectedBox) {
                if (autoConnectBox) {
                    Debug.LogError("[StoryBoxTrigger] Connected box could not be found!");
                }else {
                    Debug.LogError("[StoryBoxTrigger] Connected box has not been set!");
                }
            }
        }

        void OnDestroy() {
            if (disablePlayerControl) {
                GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowControl = true;
            }
        }

        void OnTriggerEnter2D(Collider2D c) {
            if (oneTime && ran) return;

            // For a collider on layer 8, 1 << 8 is 256, and the test passes only when bit 256 is
            // set in triggerLayers.
            if (1 << c.gameObject.layer != (triggerLayers.value & 1 << c.gameObject.layer)) {
                return;
            }

            connectedBox.WriteTexts(texts, disablePlayerControl);

            ran = true;
        }
    }
}
