/*
 * Finds a nearby "Pickup Item" in line of sight and reels it in with a line and hand animation.
 * Update searches a 10-unit circle every 0.1 s, but only while not grabbing and not holding
 * anything. A hit starts AttemptGrab, which extends the line and checks for an item at the target
 * point. It then either retracts empty or takes ownership (from the cat too), freezes the item's
 * body and pulls it in. Once the held item's position differs from the grabber's, StealCooldown
 * clears itemCollected after 1.8 s, and searching resumes. OnDisable resets all state, and
 * OnEnable reuses it.
 */
using System.Collections;
using Cat;
using UnityEngine;

public class Grabber : MonoBehaviour {
	private float range                 = 10;
	private float grabbingSpeed         = 40;
	private float grabCooldown          = 0.5f;
	private float stealCooldown         = 1.8f;
	private bool  onStealCooldown       = false;
	private bool  grabbing              = false;
	private Transform itemCollected     = null;
	private RaycastHit2D[] itemCheckHits = new RaycastHit2D[16];
	private float itemCheckCooldownMax = 0.1f;
	private float itemCheckCooldown = 0;

	[PolyMap.IgnoreWhenSaving] [SerializeField] private GameObject hand;
	[PolyMap.IgnoreWhenSaving] [SerializeField] private AudioSource audioSource;
	[PolyMap.IgnoreWhenSaving] [SerializeField] private LineRenderer lineRenderer;
	[PolyMap.IgnoreWhenSaving] [SerializeField] private LayerMask itemDetectionMask;
	[PolyMap.IgnoreWhenSaving] [SerializeField] private LayerMask lineOfSightMask;

	private void OnEnable() {
		audioSource.pitch = Random.Range(1f, 1.2f);
		// Reuses the reset in OnDisable so that each enable starts with a collapsed, hidden line
		// and cleared flags.
		OnDisable();
	}

	private void OnDisable() {
		lineRenderer.material.color = GetComponentInChildren<SpriteRenderer>().color;
		lineRenderer.SetPosition(0, transform.position);
		lineRenderer.SetPosition(1, transform.position);

		lineRenderer.enabled = false;
		grabbing       = false;
		onStealCooldown = false;
		itemCollected  = null;
	}

	private void Update() {
		// The onStealCooldown flag keeps a second cooldown coroutine from starting while the item
		// stays away.
		if (!onStealCooldown && itemCollected && itemCollected.transform.position != transform.position) {
			StartCoroutine(StealCooldown());
		}

		if (grabbing || itemCollected)
			return;

		// The clamp keeps the countdown within 0 to 0.1 s.
		itemCheckCooldown = Mathf.Clamp(itemCheckCooldown - Time.deltaTime, 0, itemCheckCooldownMax);

		if (itemCheckCooldown <= 0) {
			// Zero distance makes this an overlap query; hits beyond the 16 slots are dropped.
			int hitCount = Physics2D.CircleCastNonAlloc(transform.position, range, Vector2.zero, itemCheckHits, 0, itemDetectionMask);
			for (int h = 0; h < hitCount; h++) {
				var hit = itemCheckHits[h];
				if (!hit)
					break;

				if (hit.transform.gameObject.CompareTag("Pickup Item") &&
				    !Physics2D.Linecast(transform.position, hit.transform.position, lineOfSightMask) &&
				    hit.transform != itemCollected) {

					StartCoroutine(AttemptGrab(hit.transform));
					break;
				}
			}

			itemCheckCooldown = itemCheckCooldownMax;
		}
	}

	private IEnumerator AttemptGrab(Transform itemTransform) {
		grabbing = true;
		audioSource.Play();

		//Grab the item
		lineRenderer.enabled = true;

		// The target is captured once, so the line reaches where the item was at the start even if
		// it moves.
		Vector3 itemPos = itemTransform.position;
		lineRenderer.SetPosition(0, transform.position);
		lineRenderer.SetPosition(1, transform.position);

		// Each step is grabbingSpeed × deltaTime / distance, so the line travels at 40 units per
		// second. An item 10 units away is reached in 0.25 s.
		for (float j = 0; j < 1;
		     j += (grabbingSpeed * Time.deltaTime) / Vector2.Distance(transform.position, itemPos)) {
			lineRenderer.SetPosition(1, Vector3.Lerp(transform.position, itemPos, j));
			hand.transform.position = Vector3.Lerp(transform.position, itemPos, j);
			yield return new WaitForEndOfFrame();
		}

		lineRenderer.SetPosition(1, itemPos);
		hand.transform.position = itemPos;

		bool hasItem = false;
		// Confirms that a pickup is still within radius 1 of the captured point before claiming
		// it.
		foreach (var hit in Physics2D.CircleCastAll(itemPos, 1, Vector2.zero, 0, itemDetectionMask)) {
			if (hit.transform.gameObject.tag == "Pickup Item") {
				hasItem = true;
				break;
			}
		}

		if (!hasItem) {
			Vector3 lineEndPos = lineRenderer.GetPosition(1);
			//Return to our position without an item
			for (float i = 0; i < 1; i += (grabbingSpeed * Time.deltaTime) / Vector2.Distance(transform.position,
				     lineEndPos)) {
				lineRenderer.SetPosition(1, Vector3.Lerp(lineEndPos, transform.position, i));
				hand.transform.position = Vector3.Lerp(lineEndPos, transform.position, i);
				yield return new WaitForEndOfFrame();
			}

			lineRenderer.SetPosition(1, transform.position);
			hand.transform.position = transform.position;

			audioSource.Pause();

			for (float i = 0; i < grabCooldown; i += Time.deltaTime) {
				yield return new WaitForEndOfFrame();
			}

			grabbing             = false;
			lineRenderer.enabled = false;
		}
		else {
			//we now have an item!

			ThrowableItem throwableItem = itemTransform.GetComponent<ThrowableItem>();
			// An item held by the cat is detached from the cat first, so both do not carry it.
			if (throwableItem.owner && throwableItem.owner.name == "Cat") {
				throwableItem.owner.GetComponent<PickupItemCarry>().SeparateItem();
			}

			throwableItem.owner = gameObject;
			// A kinematic, fully frozen body keeps physics from fighting the lerp below.
			itemTransform.GetComponent<Rigidbody2D>().bodyType    = RigidbodyType2D.Kinematic;
			itemTransform.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
			itemTransform.GetComponent<Rigidbody2D>().velocity    = Vector2.zero;

			Vector3 itemGrabPos       = itemTransform.position;
			float   startingRotation = itemTransform.eulerAngles.z;
			//Return to our position with an item
			for (float i = 0; i < 1; i += (grabbingSpeed * Time.deltaTime) / Vector2.Distance(transform.position,
				     itemGrabPos)) {
				lineRenderer.SetPosition(1, Vector3.Lerp(itemGrabPos, transform.position, i));
				hand.transform.position = Vector3.Lerp(itemGrabPos, transform.position, i);

				//slowly move the item to our position
				if (throwableItem.owner == gameObject) {
					itemTransform.position = Vector3.Lerp(itemGrabPos, transform.position, i);
					itemTransform.eulerAngles =
						new Vector3(0, 0, Mathf.Lerp(startingRotation, 0, i));
				}

				yield return new WaitForEndOfFrame();
			}

			lineRenderer.SetPosition(1, transform.position);
			hand.transform.position = transform.position;

			//The line animation is complete
			lineRenderer.enabled = false;

			//If the item hasn't been stolen, finish it's grab transition
			if (throwableItem.owner == gameObject) {
				itemTransform.position = transform.position;
			}

			audioSource.Pause();

			// itemCollected is only set after this 0.5 s wait, so steal detection starts
			// afterwards. If the item was taken during the pull, it now sits away from the
			// grabber, and StealCooldown starts on the next Update.
			for (float i = 0; i < grabCooldown; i += Time.deltaTime) {
				yield return new WaitForEndOfFrame();
			}

			itemCollected = itemTransform;
			grabbing      = false;
		}
	}

	/// <summary>
	/// Clears itemCollected after 1.8 s whether or not the item came back, which lets Update search
	/// again.
	/// </summary>
	private IEnumerator StealCooldown() {
		onStealCooldown = true;

		for (float i = 0; i < stealCooldown; i += Time.deltaTime) {
			yield return new WaitForEndOfFrame();
		}

		onStealCooldown = false;
		itemCollected   = null;
	}
}
