/*
 * Drives a dormant hazard that grows agitated while it is on screen and the cat is near, moving or
 * jumping, and calms down otherwise. Once fully agitated it wakes, unfreezes its body and is
 * pushed toward the cat. Agitation drives the wiggle, glow, tint and looping sound each frame.
 * Touching the cat damages it and bursts the spore, and awake spores are also destroyed just
 * before the cat dies.
 */
using Cat;
using UnityEngine;
using PolyMap;

public class Spore : MonoBehaviour {
	[IgnoreWhenSaving] [SerializeField] private Rigidbody2D rigidbody;
	[IgnoreWhenSaving] [SerializeField] private Transform spriteTransform;
	[IgnoreWhenSaving] [SerializeField] private SpriteRenderer mainSprite;
	[IgnoreWhenSaving] [SerializeField] private SpriteRenderer glowSprite;
	private Transform target;
	private float playerCheckRadius = 20f;
	private float speed			= 7.5f;
	private float maxAgitation = 2f;
	private float agitationDecreaseRate = 0.5f;
	
	[IgnoreWhenSaving] [SerializeField] private GameObject sporeExplosion;

	private bool awake;
	private bool monitoring;
	private bool visible;

	private CatControls catControls;
	private CatHealth catHealth;
	private CatPartManager catPartManager;

	[IgnoreWhenSaving] [SerializeField] private LayerMask playerCheckLayerMask;
	/// <summary>
	/// While asleep it stays at or above 0 and wakes on reaching maxAgitation (2). Once awake it is
	/// held at 3.
	/// </summary>
	private float agitation;
	
	[IgnoreWhenSaving] [SerializeField] private Color maxAgitationColor;
	[IgnoreWhenSaving] [SerializeField] private Color minAgitationColor;
	
	private AudioSource audioSource;
	[IgnoreWhenSaving] [SerializeField] private AudioClip wakeUpSound;
	[IgnoreWhenSaving] [SerializeField] private AudioClip hitSound;

	private void OnEnable () {
		catControls = GameObject.Find("Cat").GetComponent<CatControls>();
		catHealth = GameObject.Find("Cat").GetComponent<CatHealth>();
		catPartManager = GameObject.Find("Cat").GetComponent<CatPartManager>();
		audioSource = GetComponent<AudioSource>();

		catControls.JumpAction += MonitorPlayerJump;
		catHealth.PreDeathAction += DestroyIfAwake;
		rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
		var viewPortPosition = Camera.main.WorldToViewportPoint(transform.position);

		// Seeds visibility from the viewport so the flag is set before any visibility callback
		// arrives.
		if (viewPortPosition.x > 0 && viewPortPosition.x < 1 && viewPortPosition.y > 0 && viewPortPosition.y < 1) {
			visible = true;
		}
	}

	private void OnDisable () {
		try {
			catHealth.PreDeathAction -= DestroyIfAwake;
			catControls.JumpAction -= MonitorPlayerJump;
		}
		catch { }
		
		rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
	}

	private void OnBecameVisible () {
		visible = true;
	}
	
	private void OnBecameInvisible () {
		visible = false;
	}
	
	private void Update () {
		spriteTransform.localPosition = Vector3.zero;

		if (agitation > 0) {
			var wiggle = new Vector3(Random.Range(-agitation, agitation) * 0.1f, Random.Range(-agitation, agitation) * 0.1f, 0);
			spriteTransform.localPosition += wiggle;
			spriteTransform.Rotate(0, 0, Random.Range(-agitation, agitation) * 20f);
		}
		
		var glowSpriteColor = glowSprite.color;
		// Example: at agitation 1 the glow alpha is 1 / 2 / 10 = 0.05 and the tint sits halfway
		// between the two colors. Awake at 3, the alpha is 0.15 and Color.Lerp clamps the tint at
		// the max color.
		glowSpriteColor.a = agitation / maxAgitation / 10f;
		glowSprite.color = glowSpriteColor;
		mainSprite.color = Color.Lerp(minAgitationColor, maxAgitationColor, agitation / maxAgitation);
		
		// Awake spores return before the agitation and sound logic below, so the looping clip is
		// stopped here once and the hit sound can play afterward.
		if (awake) {
			agitation = 3;
			
			//Stop singing
			if (audioSource.clip == wakeUpSound) {
				audioSource.Stop();
				audioSource.clip = null;
			}
		
			FollowPlayer();
			return;
		}

		// The decay below runs after this clamp, so agitation can dip under 0 for one frame before
		// it is reset.
		if (agitation < 0) {
			agitation = 0;
		}
		else if (agitation >= maxAgitation) {
			agitation = 3;
			awake = true;
			rigidbody.constraints = RigidbodyConstraints2D.None;
		}

		monitoring = false;
		float playerDistance = 0;
		
		if (visible) {
			playerDistance = Vector3.Distance(transform.position, catPartManager.GetCatCenter());

			if (playerDistance < playerCheckRadius) {
				monitoring = true;
			}
			else {
				playerDistance = 0;
			}
		}

		if (!monitoring) {
			agitation -= Time.deltaTime * agitationDecreaseRate;
		}
		else {
			MonitorPlayerMovement();
			// Example: at 10 units the gain is (20 - 10) / 2 = 5 per second, so a spore at rest
			// wakes in 0.4 s. Near the 20-unit edge it gains almost nothing.
			agitation += Time.deltaTime * Mathf.Clamp(20 - playerDistance, 0, float.PositiveInfinity) / 2;
		}

		// Example: agitation 1 gives a volume of 1 * 1 / 2 = 0.5.
		audioSource.volume = (agitation * agitation) / maxAgitation;
		
		// Keeps the wake-up clip looping while asleep, which also restarts it after a hit sound
		// ends.
		if (!audioSource.isPlaying) {
			audioSource.clip = wakeUpSound;
			audioSource.loop = true;
			audioSource.Play();
		}
	}

	private void OnCollisionEnter2D(Collision2D c) {
		// Impacts at a relative speed of 1 or more get a quiet, randomly pitched hit sound, but
		// only if the source is idle.
		if(audioSource.enabled && !audioSource.isPlaying) {
			if(c.relativeVelocity.magnitude >= 1) {
				audioSource.volume = 0.25f;
				audioSource.pitch = Random.Range(0.8f, 1.2f);
				audioSource.clip = hitSound;
				audioSource.loop = false;
				audioSource.Play();
			}
		}
	}

	private void OnTriggerEnter2D (Collider2D t) {
		if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit) {
			return;
		}
		
		if (t.gameObject.tag == "Player") {
			// Damages the CatHealth on the touching collider's parent, then bursts the spore.
			t.transform.parent.GetComponent<CatHealth>().TakeDamage();
			Instantiate(sporeExplosion, transform.position, Quaternion.identity);
			Destroy(gameObject);
		}
        if(t.gameObject.name == "Safe Shape(Clone)")
        {
			Instantiate(sporeExplosion, transform.position, Quaternion.identity);
			Destroy(gameObject);
		}
	}
	
	private void MonitorPlayerJump () {
		if(!monitoring) {
			return;
        }

		agitation += 0.35f;
	}

	private void MonitorPlayerMovement () {
		if (!monitoring) {
			return;
		}
		if (Mathf.Abs(catControls.MovementDirection) > 0.25) {
			agitation += (0.35f * Time.deltaTime);
		}
		return;
	}

	private void WakeUp() {
		awake = true;
	}

	private void FollowPlayer () {
		// The target is fetched lazily from the cat's first part. If that lookup throws, no force
		// is applied this frame and the lookup is retried next frame.
		if (!target) {
			try {
				target = GameObject.Find("Cat").GetComponent<CatPartManager>().Parts[0].transform;
			} catch { return; }
		}
		
		rigidbody.AddForce((target.position - transform.position) * speed, ForceMode2D.Force);
	}
	
	/// <summary>
	/// Bound to the cat's pre-death event, so sleeping spores survive it.
	/// </summary>
	private void DestroyIfAwake () {
		if (!awake) {
			return;
		}

		Destroy(gameObject);
	}
}
