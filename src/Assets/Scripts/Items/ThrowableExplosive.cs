/*
 * Runs an endless fuse loop on a throwable item. A map load or play-mode start waits for the
 * item's respawn to finish, then counts down while flashing faster, explodes, hides the item for a
 * moment, respawns it and counts down again. The respawning flag on ThrowableItem gates every
 * restart.
 */
using System.Collections;
using UnityEngine;
using PolyMap;
using Cat;

public class ThrowableExplosive : MonoBehaviour {
	private ThrowableItem throwableItem;
	private SpriteRenderer spriteRenderer;
	private Collider2D collider2D;
	[SerializeField] private AudioSource audioSource;
	
	[IgnoreWhenSaving] [SerializeField] private GameObject explosionPrefab;
	private float timeToExplosion = 2.5f;
	private Color normalColor;
	[IgnoreWhenSaving] [SerializeField] private Color ignitedColor;
	[IgnoreWhenSaving] [SerializeField] private Color flashColor;

	private void Awake () {
		throwableItem = GetComponent<ThrowableItem>();
		spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		collider2D = GetComponent<Collider2D>();
		normalColor = spriteRenderer.material.color;
	}

	/// <summary>
	/// Clears any countdown left from an earlier activation.
	/// </summary>
	private void OnEnable () {
		StopAllCoroutines();

		MapManager.PolyMapLoadedAction += OnPolyMapLoaded;

		RoomEditor.PlayModeActivatedAction += OnRoomStart;
	}

	private void OnDisable () {
		MapManager.PolyMapLoadedAction -= OnPolyMapLoaded;

		RoomEditor.PlayModeActivatedAction -= OnRoomStart;
		StopAllCoroutines();
	}

	private void OnPolyMapLoaded (string s) {
		OnRoomStart();
	}

	private void OnRoomStart () {
		try {
			StartCoroutine(OnPolyMapLoadCoroutine());
		}
		catch { }
	}

	private IEnumerator OnPolyMapLoadCoroutine () {
		yield return new WaitUntil(() => !throwableItem.respawning);
		// Rereads the base color, which the flashing toggles back to.
		normalColor = spriteRenderer.material.color;
		StartCoroutine(Explode());
	}
	
	private IEnumerator Explode () {
		spriteRenderer.material.color = normalColor;
		var flashed = true;
		var count = 0f;
		// Example: 2.5 / 4.5 ≈ 0.556 s to the first toggle, then 0.427, 0.329 and 0.253 s, because
		// each toggle divides the interval by 1.3. Toggles alternate, starting with the normal
		// color and then the flash color with the sound.
		var idle = timeToExplosion / 4.5f;


		for (float i = 0; i < timeToExplosion; i += Time.deltaTime) {
			if (count >= idle) {
				if (flashed) {
					spriteRenderer.material.color = normalColor;
				}
				else {
					spriteRenderer.material.color = flashColor;
					audioSource.Play();
				}
				
				count = 0;
				idle /= 1.3f;
				flashed = !flashed;
			}

			yield return new WaitForEndOfFrame();

			// A respawn in the middle of a countdown abandons this run and starts a full countdown
			// once the item is back.
			if (throwableItem.respawning) {
				yield return new WaitUntil(() => !throwableItem.respawning);
				StartCoroutine(Explode());
				yield break;
			}
			
			count += Time.deltaTime;
		}
		
		collider2D.enabled = false;
		spriteRenderer.enabled = false;

		// A player carrying the item drops it first.
		if (throwableItem.owner && throwableItem.owner.gameObject.tag == "Player") {
			throwableItem.owner.GetComponent<PickupItemCarry>().SeparateItem();
		}

		audioSource.Stop();
		Instantiate(explosionPrefab, transform.position, Quaternion.identity);

		// The item stays hidden for 1.5 s before it respawns.
		for (float i = 0; i < 1.5f; i += Time.deltaTime) {
			yield return new WaitForEndOfFrame();
		}
		
		collider2D.enabled = true;
		throwableItem.Respawn();
		yield return new WaitUntil(() => !throwableItem.respawning);
		StartCoroutine(Explode());
	}
}
