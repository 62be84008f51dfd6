using System.Collections;
using UnityEngine;

/// <summary>
/// Class that handles a cat explosion.
/// Fades in, then lingers a bit, and fades away.
/// </summary>
public class Explosion : MonoBehaviour
{
	[SerializeField]
	private float expandSpeed = 5.5f;
	[SerializeField]
	private float lingerTime = 0.5f;
	[SerializeField]
	private float fadeSpeed = 8.8f;

	private IEnumerator Start()
	{
		SpriteRenderer render = GetComponentInChildren<SpriteRenderer>();
		transform.localScale = Vector3.zero;

		// Fade in
		float f = 0;
		while (f < 1)
		{
			transform.localScale = Vector3.one * f;
			render.material.SetFloat("_Cutoff", 1 - f);

			yield return new WaitForEndOfFrame();
			f += Time.deltaTime * expandSpeed;
		}
		render.material.SetFloat("_Cutoff", 0.01f);

		// Wait for a bit
		yield return new WaitForSeconds(lingerTime);

		// Fade away
		f = 0;
		while (f < 1)
		{
			transform.localScale = Vector3.one * (1 - f);
			render.material.SetFloat("_Cutoff", f);

			yield return new WaitForEndOfFrame();
			f += Time.deltaTime * fadeSpeed;
		}
		transform.localScale = Vector3.zero;
		render.material.SetFloat("_Cutoff", 1);

		// Destroy self
		yield return new WaitForEndOfFrame();
		Destroy(render.material);
		Destroy(gameObject);
	}
}
