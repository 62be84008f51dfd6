/*
 * Moves a block back and forth along one axis. It falls until it meets ground, kills whatever the
 * player-check layer finds just ahead of it, rises back to the nearest ceiling, shakes, and falls
 * again. OnEnable records the starting position and picks the direction vector, the rigidbody
 * constraints and the hit-check box for the chosen direction, then starts Fall, which starts
 * itself again when its cycle ends. Update holds the block on its starting line across the fall
 * axis and eases the impact squash back to unit scale. Freeze and Unfreeze stop and resume the
 * cycle, and the frozen flag also halts Update.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Class that implements the falling block behaviour.
/// </summary>
[DataEditorComponent("EDITOR_DATAEDITOR_FALLINGBLOCK_TITLE")]
public class FallingBlock : MonoBehaviour
{
	public enum FallingDirection
	{
		Down,
		Up,
		Left,
		Right
	}

	private Rigidbody2D rigidbody;

	[DataEditorDropdown("EDITOR_DATAEDITOR_FALLINGBLOCK_DIRECTION_TITLE", "GENERIC_DIRECTION_DOWN", "GENERIC_DIRECTION_UP", "GENERIC_DIRECTION_LEFT", "GENERIC_DIRECTION_RIGHT")]
	public FallingDirection fallingDirection = FallingDirection.Down;
	
	/// <summary>
	/// Unit vector of the fall. Fall doubles it to place the check boxes two units ahead of the
	/// block's centre, at its leading edge.
	/// </summary>
	private Vector2 directionVector;
	/// <summary>
	/// A thin box, 3.95 wide and 0.1 deep, laid across the leading edge; OnEnable swaps its axes
	/// for sideways falls.
	/// </summary>
	private Vector2 playerHitCheckSize;
	[DataEditorToggle("GENERIC_UILABEL_TURBO")]
	public bool turbo = false;

	// Stuff for checking if the room editor player has paused the room
	private bool frozen = false;

	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private GameObject groundHitParticleEffect;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private Transform spriteTransform;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private Vector3 endPosition;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private LayerMask playerCheckLayerMask;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private LayerMask groundCheckLayerMask;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private LayerMask ceilingCheckLayerMask;

	private Vector3 startingPosition;

	/// <summary>
	/// Used as a fixed speed, not an acceleration: Fall sets the velocity to 28.5 each frame, or
	/// 142.5 in turbo.
	/// </summary>
	private float gravity = 28.5f;
	private float rayDistance = 1.92f;
	private float riseSpeed = 5;

	private AudioSource audioSource;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private AudioClip shakeSound;
	[PolyMap.IgnoreWhenSaving]
	[SerializeField]
	private AudioClip hitSound;

	void Awake()
	{
		rigidbody = GetComponent<Rigidbody2D>();
		audioSource = GetComponent<AudioSource>();
	}

	void Start()
	{
		// Repeats the setup once Start runs. The StopAllCoroutines inside OnEnable leaves only one
		// Fall cycle alive.
		OnEnable();
	}

	void OnEnable()
	{
		startingPosition = transform.position;

		StopAllCoroutines();
		// Fall runs synchronously only up to its first yield, before it reads directionVector, so
		// assigning directionVector in the switch below is still in time.
		StartCoroutine(Fall());

		switch (fallingDirection)
		{
			case FallingDirection.Down:
				directionVector = Vector2.down;
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
				playerHitCheckSize = new Vector2(3.95f, 0.1f);
				break;

			case FallingDirection.Up:
				directionVector = Vector2.up;
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
				playerHitCheckSize = new Vector2(3.95f, 0.1f);
				break;
			
			case FallingDirection.Left:
				directionVector = Vector2.left;
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
				playerHitCheckSize = new Vector2(0.1f, 3.95f);
				break;

			case FallingDirection.Right:
				directionVector = Vector2.right;
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
				playerHitCheckSize = new Vector2(0.1f, 3.95f);
				break;
		}
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		// Resetting local position and scale means a block disabled mid-cycle comes back at its
		// parent's origin and unsquashed.
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
	}

	void Update()
	{
		if (frozen)
			return;

		// Keep position, because of bug due to latency afer invoking a shockwave or wipe
		if (fallingDirection == FallingDirection.Down || fallingDirection == FallingDirection.Up)
		{
			// Pins the axis across the fall to the starting coordinate, so collisions can't drift
			// the block sideways.
			transform.position = new Vector3(startingPosition.x, transform.position.y);
		}
		else
		{
			transform.position = new Vector3(transform.position.x, startingPosition.y);
		}

		// Scale down to 1
		if (Mathf.Approximately(transform.localScale.x, 1.0f) && Mathf.Approximately(transform.localScale.y, 1.0f) && Mathf.Approximately(transform.localScale.z, 1.0f))
		{
			// Snaps to exactly one once close enough, so the lerp below stops creeping. For
			// example, at scale 1.12 and a deltaTime of 0.016, the next x is about 1.114.
			transform.localScale = Vector3.one;
		}
		transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 3 * Time.deltaTime);
	}

	/// <summary>
	/// Freeze the block and its coroutines
	/// </summary>
	public void Freeze()
	{
		frozen = true;
		StopAllCoroutines();
		// Holds the block in place while frozen; Unfreeze restores the per-axis constraints.
		rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
	}

	/// <summary>
	/// Unfreeze the block and restart coroutine
	/// </summary>
	public void Unfreeze()
	{
		switch (fallingDirection)
		{
			case FallingDirection.Down:
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
				break;
			
			case FallingDirection.Up:
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
				break;
			
			case FallingDirection.Left:
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
				break;

			case FallingDirection.Right:
				rigidbody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
				break;
		}

		// Restarts the cycle from its beginning at the block's current position, not at the phase
		// where it was frozen.
		StartCoroutine(Fall());
		frozen = false;
	}

	private IEnumerator Fall()
	{
		// Fall down primarily
		if (fallingDirection == FallingDirection.Down || fallingDirection == FallingDirection.Up)
		{
			rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
		}
		else
		{
			rigidbody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
		}

		yield return new WaitForEndOfFrame();

		rigidbody.AddForce(directionVector * 22f, ForceMode2D.Impulse); // Initial fall force to jump slightly before falling

		// Falling phase
		// Fall until you hit the floor
		bool hitFloor = false;
		while (!hitFloor)
		{
			// Velocity is overwritten each frame, so the block moves at a constant speed rather
			// than accelerating.
			rigidbody.velocity = directionVector * gravity * (turbo ? 5 : 1);

			// A zero-distance cast acts as an overlap test at the leading edge. Only the root of
			// the first hit gets Die called.
			RaycastHit2D[] hitsPlayer = Physics2D.BoxCastAll(new Vector2(transform.position.x + directionVector.x * 2, transform.position.y + directionVector.y * 2), playerHitCheckSize, 0, Vector2.zero, 0, playerCheckLayerMask);
			if (hitsPlayer.Length != 0)
			{
                hitsPlayer[0].collider.transform.root.GetComponent<Cat.CatHealth>().Die();
			}

			RaycastHit2D[] hitsGround = Physics2D.BoxCastAll(new Vector2(transform.position.x + directionVector.x * 2, transform.position.y + directionVector.y * 2), playerHitCheckSize, 0, Vector2.zero, 0, groundCheckLayerMask);
			foreach (RaycastHit2D hit in hitsGround)
			{
				// Hits on colliders with this name are ignored, so they never count as ground.
				if (hit.collider.gameObject.name != "Falling Block Collider")
				{
					hitFloor = true;

					// Scale so that the falling block can flush in the ground perfectly.
					if (fallingDirection == FallingDirection.Down || fallingDirection == FallingDirection.Up)
					{
						// Widens the block 12% across the fall axis on impact; Update eases it
						// back to unit scale.
						transform.localScale = new Vector3(1.12f, 1f, 1f);
					}
					else
					{
						transform.localScale = new Vector3(1f, 1.12f, 1f);
					}

					// Show hit particles
					Instantiate(groundHitParticleEffect, transform.position + (Vector3)directionVector * 2, Quaternion.identity);

					break;
				}
			}

			yield return new WaitForEndOfFrame();
		}

		// Play hit sound
		audioSource.clip = hitSound;
		audioSource.Play();

		// Wait a bit first
		float t = 0;
		// Pauses 0.5 seconds after impact, or 0.1 seconds in turbo.
		while (t < 0.5f)
		{
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime * (turbo ? 5 : 1);
		}
		
		// Floor touched, rise back up

		// Calculate rise endpoint, first select nearest point on ceiling
		endPosition = transform.position;

		// Check if the room is even checked for its height, by checking if there are any hits at all.
		var roomBoundingSpriteHits = Physics2D.BoxCastAll(transform.position, playerHitCheckSize, 0, -directionVector, Mathf.Infinity, ceilingCheckLayerMask);
		// Casts backwards against the fall with unlimited range. The first usable hit seeds
		// endPosition and later hits replace it only when closer. Each candidate sits 1.8 units
		// back from the hit point along the fall, so a downward block hitting a ceiling at y=10
		// targets y=8.2. With no hits, endPosition stays at the current position.
		bool initialPosSet = false;
		foreach (RaycastHit2D hit in roomBoundingSpriteHits)
		{
			if (hit.collider.gameObject.name != "Falling Block Collider")
			{
				if (initialPosSet)
				{
					Vector3 newPos = new Vector3(hit.point.x + directionVector.x * 1.8f, hit.point.y + directionVector.y * 1.8f, 0);
					if (Vector3.Distance(transform.position, newPos) < Vector3.Distance(transform.position, endPosition))
					{
						endPosition = newPos;
					}
				}
				else
				{
					endPosition = new Vector3(hit.point.x + directionVector.x * 1.8f, hit.point.y + directionVector.y * 1.8f, 0);
					initialPosSet = true;
				}
			}
		}

		// Stops physics from fighting the transform lerp during the rise.
		rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;

		Vector3 startPosition = transform.position;

		// Actual movement
		t = 0;
		while (t < 1)
		{
			transform.position = Vector3.Lerp(startPosition, endPosition, t);

			yield return new WaitForEndOfFrame();
			// The rise takes distance/10 seconds: 8 units takes 0.8 s, or about 0.27 s in turbo. A
			// zero distance makes the step infinite and ends the loop after one frame.
			t += riseSpeed * Time.deltaTime * (turbo ? 3 : 1) / (Vector3.Distance(startPosition, endPosition) / 2f);
		}

		t = 0;
		// Rests 1.2 seconds at the top, or 0.24 seconds in turbo.
		while (t < 1.2f)
		{
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime * (turbo ? 5 : 1);
		}

		// Play shake sound
		audioSource.clip = shakeSound;
		audioSource.Play();

		// Small shake to show that the fall is happening
		float shakeAmount = 0.25f;
		t = 0;
		while (t < 0.6f)
		{
			// Resets the sprite each frame before adding noise, so the offsets don't accumulate.
			// The noise is scaled by t, which makes the shake grow up to about ±0.15 by the end.
			spriteTransform.localPosition = new Vector3(0, 0, 0);
			spriteTransform.localScale = new Vector3(4, 4, 1);

			spriteTransform.localPosition += new Vector3(Random.Range(-shakeAmount, shakeAmount) * t, Random.Range(-shakeAmount, shakeAmount) * t, 0);
			spriteTransform.localScale += new Vector3(Random.Range(-shakeAmount, shakeAmount) * t, Random.Range(-shakeAmount, shakeAmount) * t, 0);
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime * (turbo ? 5 : 1);
		}

		// Restores the sprite's rest pose before the next cycle begins.
		spriteTransform.localPosition = new Vector3(0, 0, 0);
		spriteTransform.localScale = new Vector3(4, 4, 1);

		// End of rise phase, restart coroutine
		StartCoroutine(Fall());
	}
}
