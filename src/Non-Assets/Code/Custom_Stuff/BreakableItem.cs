/*
 * Breaks the object when something on the chosen layers hits it with a relative speed above 5.5.
 * Its collider and rigidbody are removed, then it shrinks and fades over about five seconds before
 * the GameObject is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class BreakableItem : MonoBehaviour
{
	[SerializeField]
	private LayerMask collisionCheckLayers;

	private float breakingForce = 5.5f;
	private Color deathSpriteColor = new Color(1f, 1f, 1f, 0f);

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// Tests the colliding object's layer bit in the mask; for example, layer 8 is bit value
		// 256.
		if((collisionCheckLayers & (1 << collision.gameObject.layer)) != 0)
		{
			if(collision.relativeVelocity.magnitude > breakingForce)
			{
				Destroy();
			}
		}
	}
	private void Destroy()
	{
		StartCoroutine(DestroyCoroutine());
	}

	private System.Collections.IEnumerator DestroyCoroutine()
	{
		// Physics is removed first so the breaking object cannot collide and start the coroutine
		// again.
		Destroy(GetComponent<Collider2D>());
		Destroy(GetComponent<Rigidbody2D>());

		SpriteRenderer sr = null;
		var originalColor = default(Color);

		if(GetComponentInChildren<SpriteRenderer>())
		{
			sr = GetComponentInChildren<SpriteRenderer>();
			originalColor = sr.color;
		}
		else
		{
			Debug.LogWarning("No SpriteRenderer found in child component. Not fading color.");
		}
		
		var originalScale = transform.localScale;
		// i rises by 0.2 per second, so the shrink and the fade to transparent white take about
		// five seconds; z scale is held at 1.
		for(float i = 0; i < 1; i += 0.2f * Time.deltaTime)
		{
			var localScale = new Vector3(originalScale.x * (1f - i), originalScale.y * (1f - i), 1f);
			transform.localScale = localScale;
			if(sr)
			{
				sr.color = Color.Lerp(originalColor, deathSpriteColor, i);
			}
			yield return new WaitForEndOfFrame();
		}
		transform.localScale = Vector3.zero;
		Destroy(gameObject);
	}
}
