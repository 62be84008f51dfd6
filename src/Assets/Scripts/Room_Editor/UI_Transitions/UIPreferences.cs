/*
 * Static progress rates per second for UI animations. UIMovement adds rate times unscaled frame
 * time, so 2 means about half a second.
 */
using UnityEngine;

namespace UITransitions {
    public class UIPreferences : MonoBehaviour {
        public static float uiSlideAnimationSpeed = 1f;
        public static float uiScaleAnimationSpeed = 2.4f;
        public static float uiFadeAnimationSpeed = 2f;
        public static float uiMoveAnimationSpeed = 2f;
    }
}
