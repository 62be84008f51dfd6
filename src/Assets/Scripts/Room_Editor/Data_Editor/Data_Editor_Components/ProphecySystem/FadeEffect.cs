/*
 * Fades the first SpriteRenderer found on this object or its children toward a target color over
 * fadeDuration seconds. A new FadeTo stops any fade still running, so the latest call wins and
 * starts from the color currently shown. If no renderer is found, the call does nothing.
 */
using UnityEngine;
using System.Collections;

namespace ProphecySystem {
    public class FadeEffect : MonoBehaviour {
        [SerializeField] private float fadeDuration = 1f;

        private SpriteRenderer spriteRenderer;
        private Coroutine fadeCoroutine;

        public void FadeTo(Color color) {
            if (!spriteRenderer) {
                spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                if (!spriteRenderer) {
                    return;
                }
            }
            if (fadeCoroutine != null) {
                StopCoroutine(fadeCoroutine);
            }
            fadeCoroutine = StartCoroutine(FadeToCoroutine(color));
        }

        IEnumerator FadeToCoroutine(Color color) {
            Color startColor = spriteRenderer.color;
            for (float t = 0; t < fadeDuration; t += Time.deltaTime) {
                spriteRenderer.color = Color.Lerp(startColor, color, t / fadeDuration);
                yield return null;
            }
            // Sets the exact target color, because the loop ends before t / fadeDuration reaches
            // 1.
            spriteRenderer.color = color;
            fadeCoroutine = null;
        }
    }
}
