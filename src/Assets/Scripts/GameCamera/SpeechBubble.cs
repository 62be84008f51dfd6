/*
 * Floats a speech bubble 2.5 units above the cat's centre and animates its arrival and removal.
 * SpawnAnimation slides the bubble into place while a separate coroutine scales it.
 * DespawnAnimation stops both, shrinks the bubble to zero and destroys the object. While an
 * animation runs, Update leaves the position to the coroutine. All bubbles share the static
 * soundPlaying flag, so a spawn sound starts only when none is flagged as playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cat;

public class SpeechBubble : MonoBehaviour
{
	public CatPartManager cat;

	[SerializeField] private AudioSource audioSource;

	private static bool soundPlaying = false;

	private float xScaleMultiplier = 1;
	private float yScaleMultiplier = 1;

	[SerializeField] private SpriteRenderer innerSprite;

	private float distanceFromCat = 2.5f;

	private bool runningAnimation = false;

	[SerializeField] private AnimationCurve animationCurve;

	[SerializeField] private Sprite[] innerSprites;

	void OnDestroy()
    {
		soundPlaying = false;
		StopAllCoroutines();
    }

	void Update()
	{
		if (!runningAnimation && cat)
			transform.position = cat.GetCatCenter() + new Vector3(0, distanceFromCat, 0);
    }

	public void SetInnerSprite(int i)
    {
		// i must be a valid index into innerSprites.
		innerSprite.sprite = innerSprites[i];
    }

	public void SpawnAnimation()
    {
		StartCoroutine(SpawnAnimationCoroutine());
	}

	private IEnumerator SpawnAnimationCoroutine()
    {
		runningAnimation = true;

		xScaleMultiplier = 1f;
		yScaleMultiplier = 1f;

		if (!soundPlaying)
        {
			audioSource.pitch = Random.Range(2f, 2.2f);
			audioSource.Play();
			soundPlaying = true;
		}

        // This coroutine is not yielded on, so scaling runs alongside the movement below. The
        // movement ends after about 1/6.5 of a second and the scaling after about 1/4.5.
        StartCoroutine(ScaleAnimation(transform.localScale, Vector3.one));

		Vector3 startingPosition = transform.position;

		for (float i = 0; i < 1; i += Time.deltaTime * 6.5f)
		{
			// LerpUnclamped lets curve values above 1 overshoot the resting position.
			transform.position = Vector3.LerpUnclamped(startingPosition, cat.GetCatCenter() + new Vector3(0, distanceFromCat, 0), animationCurve.Evaluate(i));
			yield return new WaitForEndOfFrame();
		}

		soundPlaying = false;

		runningAnimation = false;
    }

	public void DespawnAnimation()
    {
		// Stops a spawn animation still in progress before the despawn begins.
		StopAllCoroutines();
		StartCoroutine(DespawnAnimationCoroutine());

		soundPlaying = false;
	}

	private IEnumerator DespawnAnimationCoroutine()
    {
		runningAnimation = true;

		xScaleMultiplier = 0.75f;
		// The uneven multipliers squash the bubble: at a curve value of 0.5, x lerps at 0.375 and
		// y at 0.75, so it loses height faster than width.
		yScaleMultiplier = 1.5f;
		yield return ScaleAnimation(transform.localScale, Vector3.zero);

		runningAnimation = false;

		Destroy(gameObject);
    }

	private IEnumerator ScaleAnimation(Vector3 startScale, Vector3 endScale)
    {
		for (float i = 0; i < 1; i += Time.deltaTime * 4.5f)
        {
			Vector3 currentScale = new Vector3();

			// Shrinking uses clamped Lerp, so multiplied values past 1 stop at the end scale;
			// growing is unclamped and can overshoot.
			if (startScale.magnitude > endScale.magnitude)
				currentScale = new Vector3(Mathf.Lerp(startScale.x, endScale.x, animationCurve.Evaluate(i) * xScaleMultiplier), Mathf.Lerp(startScale.y, endScale.y, animationCurve.Evaluate(i) * yScaleMultiplier), 1);
			else
				currentScale = new Vector3(Mathf.LerpUnclamped(startScale.x, endScale.x, animationCurve.Evaluate(i) * xScaleMultiplier), Mathf.LerpUnclamped(startScale.y, endScale.y, animationCurve.Evaluate(i) * yScaleMultiplier), 1);

			transform.localScale = currentScale;
			yield return new WaitForEndOfFrame();
		}

		// Sets the exact end scale, since the loop stops before i reaches 1.
		transform.localScale = endScale;
	}

}
