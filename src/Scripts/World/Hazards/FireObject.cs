/*
 * A pooled fire projectile that moves along its up axis at 12 units per second and checks for hits
 * every 0.05 s. It returns itself to the "Fire Object" pool when it hits something, after 5 s,
 * when a map loads, when edit mode starts, or when the pause screen exits or restarts. The event
 * subscriptions are made in Start and removed in OnDestroy, so they survive pool reuse. OnEnable
 * resets the age and the dead flag for each reuse. Setting movementAllowed to false freezes
 * motion, aging and collision checks.
 */
using UnityEngine;

public class FireObject : MonoBehaviour {
	[SerializeField] private Transform[] spriteTransforms;
	[SerializeField] private LayerMask hitLayers;
	[SerializeField] private LayerMask catHitLayers;
	[SerializeField] private LayerMask iceHitLayers;

	private bool dead;
	private float currentTimeAlive;
	private float maxTimeAlive = 5;
	private float collisionCheckTimer;

	public bool movementAllowed = true;

	private void Start() {
		PolyMap.MapManager.PolyMapLoadedAction += OnPolyMapLoaded;
		RoomEditor.EditModeActivatedAction     += PlaceBackIntoPool;
		PauseScreen.pauseScreenExitAction      += PlaceBackIntoPool;
		PauseScreen.pauseScreenRestartAction   += PlaceBackIntoPool;

		float interval = 0.1f;
		// A random first delay keeps many fires from all changing their look on the same frame.
		InvokeRepeating("RandomizeVisual", Random.Range(0, interval), interval);
	}

	private void OnDestroy() {
		PolyMap.MapManager.PolyMapLoadedAction -= OnPolyMapLoaded;
		RoomEditor.EditModeActivatedAction -= PlaceBackIntoPool;
		PauseScreen.pauseScreenExitAction    -= PlaceBackIntoPool;
		PauseScreen.pauseScreenRestartAction -= PlaceBackIntoPool;
	}

	private void OnEnable() {
		dead                = false;
		currentTimeAlive = 0;
	}

	private void Update() {
		if (!movementAllowed) {
			return;
		}

		transform.position += transform.up * 12 * Time.deltaTime;
		currentTimeAlive   += Time.deltaTime;

		if (collisionCheckTimer <= 0) {
			HandleCollisions();
			collisionCheckTimer = 0.05f;
		}
		else {
			// The clamp keeps the timer within 0 to 0.05 s.
			collisionCheckTimer = Mathf.Clamp(collisionCheckTimer - Time.deltaTime, 0, 0.05f);
		}

		if (currentTimeAlive > maxTimeAlive) {
			Die();
		}
	}

	private void RandomizeVisual() {
		for (int i = 0; i < spriteTransforms.Length; i++) {
			spriteTransforms[i].Rotate(0, 0, Random.Range(10f, 90));
			spriteTransforms[i].localScale = new Vector3(Random.Range(0.01f, 0.095f), Random.Range(0.01f, 0.095f), 1);
		}
	}

	//Doing our own detection here is faster and prevents the initial spawn from removing this object again :)
	private void HandleCollisions() {
		if (!gameObject.activeSelf) {
			return;
		}

		RaycastHit2D[] hits = new RaycastHit2D[8];
		// A cast distance of 0 makes this a plain overlap test with radius 0.5. Slots the 8-entry
		// array does not use stay default and fail the hits[i] check.
		Physics2D.CircleCastNonAlloc(transform.position, 0.5f, transform.up, hits, 0, hitLayers);

		for (int i = 0; i < hits.Length; i++) {
			if (hits[i]) {
				var hit = hits[i];
				// Hits on other fire objects are ignored. Hits on anything named with "Pipe" are
				// also ignored, so a pipe end point falls to the branch below and gets HandleFire
				// without the fire dying.
				if (movementAllowed && hit.collider.gameObject.name != "Fire Object" && !hit.collider.gameObject.name.Contains("Pipe")) {
					// This tests mask membership: OR-ing in the layer's bit leaves the mask
					// unchanged only when that bit is already set.
					if (catHitLayers == (catHitLayers | (1 << hit.collider.gameObject.layer))) {
						hit.collider.GetComponentInParent<Cat.CatHealth>().TakeDamage();
					}

					if (iceHitLayers                      == (iceHitLayers | (1 << hit.collider.gameObject.layer)) ||
					    hit.transform.gameObject.name.Equals("Cat Ice Block(Clone)")) {
						hit.collider.GetComponent<IceBlock>().FireDamage();
					}

					Die();
					break;
				}
				else if (movementAllowed && hit.collider.gameObject.name.Equals("Pipe End Point(Clone)")) {
					hit.collider.GetComponent<PipeSystem.PipeEndPoint>().HandleFire(this);
				}
			}
		}
	}

	/// <summary>
	/// The dead flag stops a second pool placement within one life; OnEnable clears it.
	/// </summary>
	public void Die() {
		if (!dead) {
			PlaceBackIntoPool();

			dead = true;
		}
	}

	private void OnPolyMapLoaded(string _) {
		PlaceBackIntoPool();
	}

	private void PlaceBackIntoPool() {
		//If this is being accessed after destruction, escape.
		if (!gameObject) {
			return;
		}

		currentTimeAlive = 0;
		movementAllowed  = true;

		StopAllCoroutines();
		ObjectPools.PlaceGameObjectIntoPool(gameObject, "Fire Object");
	}
}
