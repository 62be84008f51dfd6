/*
 * Emits pooled fire objects either as a steady stream or in timed bursts, each turned to the
 * dispenser's own z angle. Update does nothing while the main camera is more than 80 units away.
 * Otherwise it fades the audio volume toward a target and counts down currentSpawnCooldown. In
 * burst mode, a spent cooldown starts a SpawnBurst coroutine and resets the cooldown to
 * spawnCooldown. The coroutine unmutes the audio, raises the target volume, spawns its fire, then
 * sets the target back to zero. Rotation is applied on enable and again whenever the item's data
 * changes.
 */
using System.Collections;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;

[DataEditorComponent("EDITOR_DATAEDITOR_FIRE_TITLE")]
public class FireDispenser : MonoBehaviour {
	private Vector3 spawnOffset = new Vector3(0, -0.5f, 0);

	[DataEditorConditional("continuous", false)]
	[DataEditorSlider("EDITOR_DATAEDITOR_FIRE_COOLDOWN_SLIDER_LABEL", 1, 10, step: true)]
	public float spawnCooldown = 4;

	[DataEditorConditional("continuous", false)]
	[DataEditorSlider("EDITOR_DATAEDITOR_FIRE_AMOUNT_SLIDER_LABEL", 5, 50, step: true)]
	public float spawnAmount = 20;

	private float timeBetweenSpawns = 0.05f;
	private Transform cameraTransform;

	[PolyMap.IgnoreWhenSaving] [SerializeField]
	private AudioSource audioSource;

	/// <summary>
	/// Setting this stores the current volume and time so Update can lerp from there. The factor is
	/// elapsed time × 2, so the target is reached after 0.5 s, while Update keeps writing it for 2
	/// s. Output is scaled by 0.85, so a target of 0.8 plays at 0.68.
	/// </summary>
	private float TargetVolume {
		get => targetVolume;
		set {
			volumeAtChange = audioSource.volume;
			targetVolume = value;
			targetVolumeChangeTime = Time.time;
		}
	}

	private float targetVolume;
	private float volumeAtChange;
	private float targetVolumeChangeTime;

	[DataEditorSlider("GENERIC_UILABEL_ROTATION", 0, 360, true, step: true, snapValues: new [] { 0f, 90, 180, 270 })]
	public float rotation;

	[DataEditorToggle("EDITOR_DATAEDITOR_FIRE_CONTINUOUS_TOGGLE_LABEL")]
	public bool continuous;

	private void Awake() {
		cameraTransform = Camera.main!.transform;
	}

	private void OnEnable() {
		GetComponent<Item>().ItemDataChangedAction += UpdateRotation;
		// Playback starts muted and looping is left to the clip, so SpawnBurst only has to unmute
		// it.
		audioSource.mute = true;
		audioSource.Play();
		UpdateRotation();
	}

	private void OnDestroy() {
		GetComponent<Item>().ItemDataChangedAction -= UpdateRotation;
	}

	/// <summary>
	/// Starts at 0, so the first burst fires on the first Update that is within range.
	/// </summary>
	float currentSpawnCooldown;

	private void Update() {
		//We don't want the flames to spawn and play sounds far from the cat.
		if (Vector3.Distance(transform.position, cameraTransform.position) > 80) {
			return;
		}

		//Tween our volume
		if (targetVolumeChangeTime + 2 >= Time.time) {
			audioSource.volume = Mathf.Lerp(volumeAtChange, targetVolume, (Time.time - targetVolumeChangeTime) * 2) * 0.85f;
		}

		//Handle continuous output
		if (continuous) {
			currentSpawnCooldown -= Time.deltaTime;
			if (currentSpawnCooldown <= 0) {
				var fireBall = ObjectPools.GetGameObjectFromPool("Fire Object", transform.position + spawnOffset);
				fireBall.transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);
				// A continuous stream spawns one fire every timeBetweenSpawns × 2 = 0.1 s.
				currentSpawnCooldown = timeBetweenSpawns * 2;
			}
		}
		else {
			//Handle burst output
			if (currentSpawnCooldown <= 0) {
				StartCoroutine(SpawnBurst());
				currentSpawnCooldown = spawnCooldown;
			}
			else {
				currentSpawnCooldown -= Time.deltaTime;
			}
		}
	}

	IEnumerator SpawnBurst() {
		audioSource.mute = false;
		if (!continuous) {
			TargetVolume = 0.8f;
			for (int i = 0; i < spawnAmount; i++) {
				// Only odd indices spawn, so spawnAmount 20 gives 10 fire objects over about 20 ×
				// 0.05 = 1 s. Unlike the continuous stream, these spawns get no spawnOffset.
				if (i % 2 != 0) {
					var fireBall = ObjectPools.GetGameObjectFromPool("Fire Object", transform.position);
					fireBall.transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);
				}

				// Frame deltas are summed until at least timeBetweenSpawns has passed, with a
				// minimum of one frame per step.
				for (float wait = 0; wait < timeBetweenSpawns; wait += Time.deltaTime) {
					yield return new WaitForEndOfFrame();
				}
			}

			TargetVolume = 0;
		}
	}

	private void UpdateRotation() {
		transform.eulerAngles = new Vector3(0, 0, rotation);
	}
}
