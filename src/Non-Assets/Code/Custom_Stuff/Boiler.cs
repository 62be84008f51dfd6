/*
 * Lets the cat enter a boiler by touching it, hides the cat inside while the boiler shakes and
 * plays a rising sound, and then spawns it back out along the boiler's up direction. Pressing
 * Action launches the cat at the editable force; pressing Jump drops it with zero force. Entry and
 * release run as coroutines. They swap between this boiler's virtual camera and the scene's main
 * one, switch the solid collider between trigger and solid, and control re-entry through
 * allowPlayerInside. Rotation is reapplied whenever the item, the editor mode or the map changes.
 * A static counter tracks entries minus releases, and a static event reports how long the cat
 * stayed inside.
 */
using System.Collections.Generic;
using UnityEngine;
using PolyMap;

[DataEditorComponent("EDITOR_DATAEDITOR_CANNON_TITLE")]
public class Boiler : MonoBehaviour
{
	/// <summary>
	/// Z rotation in degrees, applied by UpdateRotation; the slider spans 0 to 360 with marks at
	/// each quarter turn.
	/// </summary>
	[DataEditorSlider("GENERIC_UILABEL_ROTATION", 0f, 360f, true, false, true, false, 0, 90, 180, 270)]
	public float rotation;
	/// <summary>
	/// Launch speed given to every cat rigidbody along transform.up on an Action release. It also
	/// sets the build-up pitch, and the slider keeps it between 15 and 85.
	/// </summary>
	[DataEditorSlider("EDITOR_DATAEDITOR_CANNON_LAUNCHFORCE_SLIDER_LABEL", 15f, 85f)]
	public float force = 35f;

	[SerializeField][IgnoreWhenSaving]
	private Cinemachine.CinemachineVirtualCamera virtualCamera;
	[SerializeField][IgnoreWhenSaving]
	private BoxCollider2D boxCollider;
	[SerializeField][IgnoreWhenSaving]
	private BoxCollider2D trigger;
	[SerializeField][IgnoreWhenSaving]
	private GameObject spriteParent;
	[SerializeField][IgnoreWhenSaving]
	private SpriteRenderer mainSpriteRenderer;
	[SerializeField][IgnoreWhenSaving]
	private GameObject catCover;
	[SerializeField][IgnoreWhenSaving]
	private ParticleSystem airInParticles;
	[SerializeField][IgnoreWhenSaving]
	private List<ParticleSystem> airOutParticles;
	[SerializeField][IgnoreWhenSaving]
	private AudioSource audioSource;
	[SerializeField][IgnoreWhenSaving]
	private AudioClip launchClip;
	[SerializeField][IgnoreWhenSaving]
	private AudioClip buildUpClip;
	[SerializeField]
	private LayerMask catLaunchLayerMask;

	private Rewired.Player player = null;
	private Cat.CatCollision catCollision = null;
	/// <summary>
	/// Cleared as soon as entry starts and set again after a release delay or on cat death, so one
	/// touch cannot start a second entry.
	/// </summary>
	private bool allowPlayerInside = true;

	private bool isPlayerInside;
	public bool IsPlayerInside
	{
		get
		{
			return isPlayerInside;
		}
	}

	/// <summary>
	/// Seconds of unscaled time since entry finished, passed to PlayerLeftAction on release.
	/// </summary>
	private float playerInsideDuration;
	/// <summary>
	/// Incremented on each entry and decremented on each release across all boilers; disabling any
	/// boiler resets it to zero.
	/// </summary>
	public static int PlayerBoilerCounter;
	public static System.Action<float> PlayerLeftAction;

	private void Awake()
	{
		UpdateRotation();
	}

	private void Start()
	{
		player = Rewired.ReInput.players.GetPlayer(0);
		UpdateRotation();
	}

	private void OnEnable()
	{
		// Keeps the transform in line with the rotation field after item state or data changes,
		// editor mode switches and map loads.
		GetComponent<PolyMap.Item>().StateChangedAction += _ => UpdateRotation();
		GetComponent<PolyMap.Item>().ItemDataChangedAction += UpdateRotation;
		RoomEditor.EditModeActivatedAction += UpdateRotation;
		RoomEditor.PlayModeActivatedAction += UpdateRotation;
		PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
		PolyMap.MapManager.PolyMapLoadedToEditorAction += OnMapLoaded;

		GameObject.Find("Cat").GetComponent<Cat.CatHealth>().DeathAction += OnPlayerDeath;

		catCover.SetActive(false);
		airInParticles.Play();
		foreach(var p in airOutParticles)
		{
			p.Stop();
		}

		// Each enable starts with the cat outside and entry allowed, with inflow particles playing
		// and outflow particles stopped.
		allowPlayerInside = true;
		isPlayerInside = false;
	}

	private void OnDisable()
	{
		GetComponent<PolyMap.Item>().StateChangedAction -= _ => UpdateRotation();
		GetComponent<PolyMap.Item>().ItemDataChangedAction -= UpdateRotation;
		RoomEditor.EditModeActivatedAction -= UpdateRotation;
		RoomEditor.PlayModeActivatedAction -= UpdateRotation;
		PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
		PolyMap.MapManager.PolyMapLoadedToEditorAction -= OnMapLoaded;
		// A failed lookup of the Cat object during teardown is ignored.
		try
		{
			GameObject.Find("Cat").GetComponent<Cat.CatHealth>().DeathAction -= OnPlayerDeath;
		}
		catch{}

		StopAllCoroutines();
		PlayerBoilerCounter = 0;
	}

	private void Update()
	{
		if(isPlayerInside)
		{
			// Uses unscaled time so Time.timeScale does not change the recorded stay.
			playerInsideDuration += Time.unscaledDeltaTime;
			FollowPlayer.LookAt.position = transform.position;
			// While occupied, the sprites jitter up to 0.1 units on each axis around the pivot;
			// they snap back once the boiler is empty.
			spriteParent.transform.position = transform.position + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);

			// Restarts the build-up clip whenever it stops. With force 35 the pitch is
			// (35-15)/(85-15)*1.2+0.8, about 1.14.
			if(!audioSource.isPlaying)
			{
				audioSource.pitch = RemapToPitch(force, 15f, 85f);
				audioSource.clip = buildUpClip;
				audioSource.Play();
			}
		}
		else
		{
			spriteParent.transform.position = transform.position;
		}

		// Action releases with the configured force; Jump releases with zero force, which only
		// places the cat at the spawn point.
		if(player.GetButtonDown("Action") && isPlayerInside)
		{
			StartCoroutine(ReleasePlayerCoroutine(force));
		}

		if(player.GetButtonDown("Jump") && isPlayerInside)
		{
			StartCoroutine(ReleasePlayerCoroutine(0));
		}

		// Eases any squash from a release back to unit scale at a rate of 4.5 per second.
		transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 4.5f);
	}

	private void LateUpdate()
	{
		// Runs after Update so the boiler camera's world rotation stays level whatever the
		// boiler's own rotation.
		virtualCamera.transform.rotation = Quaternion.identity;
	}

	private void OnPlayerDeath()
	{
		// Undoes the camera swap and re-opens the boiler, so a cat that dies inside is not left
		// hidden with entry blocked.
		GameObject.Find("Main Cinemachine Virtual Camera").GetComponent<Cinemachine.CinemachineVirtualCamera>().enabled = true;
		virtualCamera.enabled = false;
		catCover.SetActive(false);

		allowPlayerInside = true;
		isPlayerInside = false;

		trigger.enabled = true;
	}

	private void OnCollisionEnter2D(Collision2D c)
	{
		// Entry needs a Player-tagged contact, an empty boiler, entry allowed, and the cat not in
		// a pipe.
		if(!isPlayerInside & c.gameObject.tag == "Player" && allowPlayerInside && !PipeSystem.Pipe.catInPipe)
		{
			PutPlayerInside(c.gameObject.GetComponentInParent<Cat.CatPartManager>());
		}
		else
		{
			// While the cat is hidden inside, Damage and Instant Death contacts on the boiler are
			// passed to the cat's own collision handler so hazards still reach it.
			if(isPlayerInside && catCollision)
			{
				if(c.gameObject.tag == "Damage" || c.gameObject.tag == "Instant Death")
				{
					catCollision.OnCollisionEnter2D(c);
				}
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D c)
	{
		// Trigger contacts are forwarded the same way, and only while the cat is inside.
		if(!isPlayerInside) return;

		if(catCollision)
		{
			if(c.gameObject.tag == "Damage" || c.gameObject.tag == "Instant Death")
			{
				catCollision.OnTriggerEnter2D(c);
			}
		}
	}

	private void PutPlayerInside(Cat.CatPartManager catPartManager)
	{
		StartCoroutine(PutPlayerInsideCoroutine(catPartManager));
	}
	
	private System.Collections.IEnumerator PutPlayerInsideCoroutine(Cat.CatPartManager catPartManager)
	{
		// Counted at the start of entry, before the cat is actually inside.
		PlayerBoilerCounter += 1;
		
		GameObject.Find("Main Cinemachine Virtual Camera").GetComponent<Cinemachine.CinemachineVirtualCamera>().enabled = false;
		virtualCamera.enabled = true;

		allowPlayerInside = false;
		airInParticles.Stop();

		catPartManager.gameObject.GetComponent<Cat.CatControls>().AllowControl = false;
		// The solid collider acts as a trigger during the pull-in so cat parts can pass into the
		// boiler; it turns solid again once the cat is removed.
		boxCollider.isTrigger = true;

		var startColor = mainSpriteRenderer.color;
		var v = default(Vector3);
		// The target tint is the current color with saturation raised by 0.3, reached over the
		// pull-in.
		Color.RGBToHSV(startColor, out v.x, out v.y, out v.z);
		v.y += 0.3f;
		var endColor = Color.HSVToRGB(v.x, v.y, v.z, false);

		// Parts are frozen for one frame and then released before the pull-in starts.
		catPartManager.SetPartFreeze(true);

		yield return new WaitForEndOfFrame();

		catPartManager.SetPartFreeze(false);

		var startPosition = catPartManager.GetCatCenter();
		// At 60 frames per second, i grows by about 0.27 per frame, so the pull-in lasts about
		// four frames and stops just short of i = 1.
		for(float i = 0; i < 1f; i += Time.deltaTime * 16.4f)
		{
			catPartManager.MoveCat(Vector3.Lerp(startPosition, transform.position, i));
			mainSpriteRenderer.color = Color.Lerp(startColor, endColor, i);
			yield return new WaitForEndOfFrame();
		}
		
		catCover.SetActive(true);
		// The cat's parts are destroyed while it is inside. catCollision is kept so hazards can
		// still be forwarded, and SpawnCat recreates the cat on release.
		catPartManager.DestroyCat();

		catPartManager.gameObject.GetComponent<Cat.CatControls>().AllowControl = true;
		catCollision = catPartManager.gameObject.GetComponent<Cat.CatCollision>();
		boxCollider.isTrigger = false;
		// The entry trigger stays off until the end of the release coroutine.
		trigger.enabled = false;

		isPlayerInside = true;
		playerInsideDuration = 0f;
	}

	private System.Collections.IEnumerator ReleasePlayerCoroutine(float force)
	{
		PlayerBoilerCounter -= 1;
		virtualCamera.enabled = false;
		GameObject.Find("Main Cinemachine Virtual Camera").GetComponent<Cinemachine.CinemachineVirtualCamera>().enabled = true;

		// Resets the tint to the current theme's tertiary color rather than the color held before
		// entry.
		mainSpriteRenderer.color = ThemeSystem.CurrentTheme.tertiaryColor;
		boxCollider.isTrigger = true;
		airInParticles.Play();
		audioSource.Stop();

		var catPartManager = GameObject.Find("Cat").GetComponent<Cat.CatPartManager>();
		catCover.SetActive(false);

		// The spawn point is 2.5 units along the boiler's up direction. A hit on the launch layers
		// along that line, other than the boiler itself, moves it to 0.5 units above the hit; the
		// last such hit in the returned array decides.
		var finalCatPosition = transform.position + transform.up * 2.5f;
		var raycastHit2Ds = Physics2D.LinecastAll(transform.position, finalCatPosition, catLaunchLayerMask);
		foreach(var raycastHit2D in raycastHit2Ds)
		{
			if(raycastHit2D.transform != transform)
			{
				if(raycastHit2D.collider)
				{
					finalCatPosition = raycastHit2D.point + new Vector2(0, 0.5f);
				}
			}
		}
		catPartManager.SpawnCat(finalCatPosition);

		// Squash and stretch: tall and narrow on release, then wide and short 0.1 s later, each
		// eased back to one by Update.
		transform.localScale = new Vector3(0.75f, 1.2f, 1f);

		// Velocity is applied only after two end-of-frame waits following SpawnCat.
		yield return new WaitForEndOfFrame();

		if(force > 0f)
		{
			// Only a real launch suspends the cat's movement until it hits a floor or wall, and
			// only a launch plays the outflow effects and launch clip.
			GameObject.Find("Cat").GetComponent<Cat.CatControls>().DisableMovementUntilFloorOrWallHit();
			catPartManager.Features.GetComponent<DOOFUS.ExpressionManager>().StartTransformScale();
			foreach(var p in airOutParticles)
			{
				p.Play();
			}
			audioSource.clip = launchClip;
			audioSource.pitch = 1f;
			audioSource.Play();
		}

		yield return new WaitForEndOfFrame();

		foreach(var rb in catPartManager.PartRigidbodies)
		{
			rb.velocity = transform.up * force;
		}
		boxCollider.isTrigger = false;

		catCollision = null;
		isPlayerInside = false;
		// Subscribers receive the stay time measured in Update.
		PlayerLeftAction?.Invoke(playerInsideDuration);

		if(force <= 0f)
		{
			audioSource.Stop();
		}

		yield return new WaitForSeconds(0.1f);
		transform.localScale = new Vector3(1.1f, 0.85f, 1f);

		// After a launch, the cat can re-enter 0.1 s later. A zero-force drop keeps entry closed
		// until about 1.3 s after release began, when the trigger also returns.
		if(force > 0f)
		{
			allowPlayerInside = true;
		}

		yield return new WaitForSeconds(1.2f);
		trigger.enabled = true;
		allowPlayerInside = true;
	}

	private void OnMapLoaded(string _)
	{
		UpdateRotation();
	}

	public void UpdateRotation()
	{
		// Returns early if this object has been destroyed, since the static events may still call
		// it.
		if(!this) return;
		transform.eulerAngles = new Vector3(0, 0, rotation);
	}

	public float RemapToPitch(float value, float start, float end)
	{
		// Maps start to 0.8 and end to 2.0 linearly; values outside that range go past those ends.
		return ((value - start) / (end - start)) * (2 - 0.8f) + 0.8f;
	}
}
