/*
 * Animates a UI element between open and closed states by scaling it, fading an Image or Text
 * colour, or moving its anchored position, each shaped by a curve. Open and Close pick the
 * configured type, and StartAnimation either applies the end value at once or builds a timed
 * enumerator into currentPlayingAnimation. A running animation is stopped before a new one is
 * started. Both calls can cascade to direct child UIMovement components: Open animates this
 * element and the children together, while Close finishes calling the children before animating
 * itself. Every timed animation ends with an instant call that snaps to the exact end value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

namespace UITransitions {
    public class UIMovement : MonoBehaviour {

        /// <summary>
        /// Explicit numbers keep the inspector's serialized choices stable if members are
        /// reordered.
        /// </summary>
        public enum AnimationTypes {

            None = 0,

            ScaleUp = 1,
            ScaleDown = 2,

            FadeIn = 3,
            FadeOut = 4,

            MoveToOpenPosition = 5,
            MoveToClosedPosition = 6

        }

        /// <summary>
        /// Holds the enumerator of the latest timed animation; it is what StopCoroutine targets.
        /// </summary>
        IEnumerator currentPlayingAnimation;

        [SerializeField] AnimationTypes openAnimation = AnimationTypes.ScaleUp;
        [SerializeField] AnimationTypes closeAnimation = AnimationTypes.ScaleDown;
        [SerializeField] AnimationCurve openAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] AnimationCurve closeAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField] Color fadeInColor = new Color(1, 1, 1, 1);
        [SerializeField] Color fadeOutColor = new Color(1, 1, 1, 0);

        [SerializeField] Vector3 openScale = new Vector3(1, 1, 1);
        [SerializeField] Vector3 closedScale = new Vector3(0, 0, 0);

        public Vector3 openPosition;
        public Vector3 closedPosition;

        [SerializeField] RectTransform rectTransform;

        /// <summary>
        /// A child with ignoreParentCalls skips calls forwarded this way. The delay between
        /// children is realtime and is skipped for instant calls.
        /// </summary>
        [SerializeField] bool passToChildComponent = true;
        [SerializeField] bool ignoreParentCalls;
        [SerializeField] float childComponentCallDelay;

        /// <summary>
        /// Applies the closed state instantly in Awake, with no animation.
        /// </summary>
        [SerializeField] bool closeOnStartup;

        public void Awake() {
            // Falls back to this object's own RectTransform, which the move animations use.
            if (!rectTransform) {
                rectTransform = GetComponent<RectTransform>();
            }

            if (closeOnStartup) {
                StartAnimation(closeAnimation, closeAnimationCurve, true);
            }
        }

        [ContextMenu("Open")]
        public void OpenButton() {
            Open(false);
        }

        [ContextMenu("Close")]
        public void CloseButton() {
            Close(false);
        }

        public void Open(bool isInstant = false, bool fromParent = false) {
            // The this == null test is true once the component has been destroyed. Coroutines
            // cannot start on an inactive object, so the call returns early.
            if (this == null || !gameObject.activeSelf) {
                return;
            }

            if (currentPlayingAnimation != null) {
                StopCoroutine(currentPlayingAnimation);
            }

            // This runs after the current animation was stopped, so a parent call that a child
            // ignores still halts that child's animation.
            if (fromParent && ignoreParentCalls) {
                return;
            }

            StartAnimation(openAnimation, openAnimationCurve, isInstant);
            if (currentPlayingAnimation != null) {
                StartCoroutine(currentPlayingAnimation);
            }

            // Children are called from a separate coroutine, so delays between them do not hold up
            // this element's own animation.
            if (passToChildComponent) {
                StartCoroutine(PassToChildComponent("Open", isInstant));
            }

        }

        public void Close(bool isInstant = false, bool fromParent = false) {
            if (this == null || !gameObject.activeSelf) {
                return;
            }

            if (fromParent && ignoreParentCalls) {
                return;
            }

            // An instant close applies the closed state right away, before the children are
            // handled.
            if (isInstant) {
                StartAnimation(closeAnimation, closeAnimationCurve, isInstant);
            }

            // Unlike Open, the animation starts only after every child has been called, including
            // the delays, so children close before their parent.
            StartCoroutine(CloseCoroutine(isInstant));
        }

        IEnumerator CloseCoroutine(bool isInstant = false) {

            if (currentPlayingAnimation != null) {
                StopCoroutine(currentPlayingAnimation);
            }

            if (passToChildComponent) {
                // Yielding on the nested coroutine waits until every direct child has been told to
                // close.
                yield return StartCoroutine(PassToChildComponent("Close", isInstant));
            }

            StartAnimation(closeAnimation, closeAnimationCurve, isInstant);

            if (currentPlayingAnimation != null) {
                StartCoroutine(currentPlayingAnimation);
            }
        }

        /// <summary>
        /// Instant calls write the end value directly and leave currentPlayingAnimation unchanged.
        /// Timed calls only create the enumerator, which the caller must start. None falls through
        /// to the default branch and does nothing.
        /// </summary>
        void StartAnimation(AnimationTypes animationType, AnimationCurve animationCurve, bool isInstant) {
            switch (animationType) {
                default:
                    break;
                case AnimationTypes.ScaleUp:
                    if (isInstant) {
                        transform.localScale = openScale;
                    } else {
                        currentPlayingAnimation = Scale(animationType, openScale, animationCurve);
                    }

                    break;
                case AnimationTypes.ScaleDown:
                    if (isInstant) {
                        transform.localScale = closedScale;
                    } else {
                        currentPlayingAnimation = Scale(animationType, closedScale, animationCurve);
                    }

                    break;

                case AnimationTypes.FadeIn:
                    if (isInstant) {
                        if (gameObject.GetComponent<Image>()) {
                            gameObject.GetComponent<Image>().color = fadeInColor;

                            // A fully transparent colour also stops raycasts, so a hidden element
                            // does not catch clicks; any other alpha turns raycasting back on.
                            if(fadeInColor.a == 0) {
                                gameObject.GetComponent<Image>().raycastTarget = false;
                            }else {
                                gameObject.GetComponent<Image>().raycastTarget = true;
                            }
                        }

                        // Image and Text are handled independently, so an object with both gets
                        // the same colour on each.
                        if (gameObject.GetComponent<Text>()) {
                            gameObject.GetComponent<Text>().color = fadeInColor;

                            if (fadeInColor.a == 0) {
                                gameObject.GetComponent<Text>().raycastTarget = false;
                            } else {
                                gameObject.GetComponent<Text>().raycastTarget = true;
                            }
                        }
                    } else {
                        currentPlayingAnimation = Fade(animationType, fadeInColor, animationCurve);
                    }

                    break;

                case AnimationTypes.FadeOut:
                    if (isInstant) {
                        if (gameObject.GetComponent<Image>()) {
                            gameObject.GetComponent<Image>().color = fadeOutColor;

                            if (fadeOutColor.a == 0) {
                                gameObject.GetComponent<Image>().raycastTarget = false;
                            } else {
                                gameObject.GetComponent<Image>().raycastTarget = true;
                            }
                        }

                        if (gameObject.GetComponent<Text>()) {
                            gameObject.GetComponent<Text>().color = fadeOutColor;

                            if (fadeOutColor.a == 0) {
                                gameObject.GetComponent<Text>().raycastTarget = false;
                            } else {
                                gameObject.GetComponent<Text>().raycastTarget = true;
                            }
                        }
                    } else {
                        currentPlayingAnimation = Fade(animationType, fadeOutColor, animationCurve);
                    }

                    break;

                case AnimationTypes.MoveToOpenPosition:

                    if (isInstant) {
                        // anchoredPosition is two-dimensional, so the z value of the target is
                        // dropped.
                        rectTransform.anchoredPosition = openPosition;
                    } else {
                        currentPlayingAnimation = MoveToPosition(animationType, openPosition, animationCurve);
                    }

                    break;

                case AnimationTypes.MoveToClosedPosition:

                    if (isInstant) {
                        rectTransform.anchoredPosition = closedPosition;
                    } else {
                        currentPlayingAnimation = MoveToPosition(animationType, closedPosition, animationCurve);
                    }

                    break;
            }
        }

        IEnumerator PassToChildComponent(string functionToCall, bool isInstant) {
            // GetComponentsInChildren also returns this component and all deeper descendants. The
            // checks keep only other components whose parent is this transform, so deeper levels
            // are reached only if their own parent forwards the call.
            foreach (UIMovement childComponent in gameObject.GetComponentsInChildren<UIMovement>()) {
                if(childComponent && childComponent != this) {
                    if(childComponent.gameObject.transform.parent == transform) {
                        if(functionToCall == "Open") {
                            // Open waits before each child: with 0.1 s and three children, they
                            // start at 0.1, 0.2 and 0.3 s. Close waits after each child, so the
                            // first child closes at once.
                            if (childComponentCallDelay != 0f && !isInstant) {
                                yield return new WaitForSecondsRealtime(childComponentCallDelay);
                            }

                            childComponent.Open(isInstant, true);
                        }else if(functionToCall == "Close") {
                            childComponent.Close(isInstant, true);

                            if (childComponentCallDelay != 0f && !isInstant) {
                                yield return new WaitForSecondsRealtime(childComponentCallDelay);
                            }
                        }
                    }
                }
            }
        }

        IEnumerator Scale(AnimationTypes type, Vector3 scaleTo, AnimationCurve curve) {
            Vector3 startScale = transform.localScale;
            // Progress grows by speed times unscaled frame time. At 2.4 a scale takes about 0.42
            // s, whatever Time.timeScale is.
            for (float i = 0f; i < 1f; i += UIPreferences.uiScaleAnimationSpeed * Time.unscaledDeltaTime) {
                transform.localScale = Vector3.Lerp(startScale, scaleTo, curve.Evaluate(i));
                yield return new WaitForEndOfFrame();
            }

            // The loop leaves with progress still below 1 on its last frame, so this instant call
            // snaps to the exact target.
            StartAnimation(type, curve, true);
        }

        IEnumerator Fade(AnimationTypes type, Color fadeTo, AnimationCurve curve) {
            if (!gameObject.GetComponent<Image>() && !gameObject.GetComponent<Text>()) yield break;

            Color originalColor = new Color();
            if (gameObject.GetComponent<Image>()) {
                originalColor = gameObject.GetComponent<Image>().color;
            }

            // When both components exist, the Text colour is the starting colour used for both.
            if (gameObject.GetComponent<Text>()) {
                originalColor = gameObject.GetComponent<Text>().color;
            }
            Color newColor = fadeTo;

            for (float i = 0f; i < 1f; i += UIPreferences.uiFadeAnimationSpeed * Time.unscaledDeltaTime) {
                Color colorFade = Color.Lerp(originalColor, newColor, curve.Evaluate(i));
                if (gameObject.GetComponent<Image>()) {
                    gameObject.GetComponent<Image>().color = colorFade;
                }

                if (gameObject.GetComponent<Text>()) {
                    gameObject.GetComponent<Text>().color = colorFade;
                }

                yield return new WaitForEndOfFrame();
            }

            StartAnimation(type, curve, true);

        }

        IEnumerator MoveToPosition(AnimationTypes type, Vector3 moveTo, AnimationCurve curve) {
            Vector3 startingPosition = Vector3.zero;

            startingPosition = rectTransform.anchoredPosition;

            for (float i = 0f; i < 1f; i += UIPreferences.uiMoveAnimationSpeed * Time.unscaledDeltaTime) {
                rectTransform.anchoredPosition = Vector3.Lerp(startingPosition, moveTo, curve.Evaluate(i));
                yield return new WaitForEndOfFrame();
            }

            StartAnimation(type, curve, true);
        }
    }
}
