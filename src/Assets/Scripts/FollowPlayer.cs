/*
 * Drives the game camera through Cinemachine by moving a lookAt transform onto the cat's head, or
 * onto customFollowTarget when head following is off. It switches between the default and
 * slow-motion virtual cameras. Its room-transition and death coroutines turn those cameras off
 * until MapManager reports a loaded map. Play-mode activation and applied settings call back into
 * it to reset the camera size and to pick a culling mask from the metaball setting. The static
 * LookAt accessor reads the instance assigned in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using Cat;
using PolyMap;

public class FollowPlayer : MonoBehaviour
{
	private static FollowPlayer instance;

	public static Transform LookAt => instance.lookAt;

	private float cameraSize = 12f;
	public static bool followPlayerHead = true;

	public static bool RoomSwitchAnimationActive { get; private set; } = false;
	
	[SerializeField] private new Camera camera;
	private CatPartManager catPartManager;
	private Coroutine roomSwitchAnimationCoroutine;
	[SerializeField] private CinemachineBrain cameraBrain;
	[SerializeField] private CinemachineVirtualCamera virtualCamera;
	[SerializeField] private CinemachineVirtualCamera slowMoVirtualCamera;
	[SerializeField] private Transform lookAt;
	[SerializeField] private GameObject roomTransitionCover;

	public static Transform customFollowTarget;

	[SerializeField] private LayerMask normalVision;
	[SerializeField] private LayerMask everythingVision;

	private void Start()
    {
		// LookAt reads this instance, so it is only valid after Start has run.
		instance = this;
		
        if (roomTransitionCover)
			roomTransitionCover.SetActive(false);
		
		SwitchToDefaultCamera();
    }

    private void OnEnable()
    {
        RoomEditor.PlayModeActivatedAction += ResetCameraSize;
        RoomEditor.PlayModeActivatedAction += SwitchToDefaultCamera;

        GameSettingsUI.settingsAppliedAction += CheckCullingMask;

		// A GameObject named "Cat" with CatPartManager and CatHealth must exist, or these lookups
		// throw.
		catPartManager = GameObject.Find("Cat").GetComponent<CatPartManager>();
		GameObject.Find("Cat").GetComponent<CatHealth>().DeathAction += StartDeathAnimation;
		
		ResetCameraSize();
		followPlayerHead = true;
		GoToSpawnpoint();
    }

    private void OnDisable()
    {
        RoomEditor.PlayModeActivatedAction -= ResetCameraSize;
        RoomEditor.PlayModeActivatedAction -= SwitchToDefaultCamera;

        GameSettingsUI.settingsAppliedAction -= CheckCullingMask;

		RoomSwitchAnimationActive = false;
    }

    void Update()
	{
		// Head following takes priority; the custom target is used only when following is off or
		// the head is missing.
		if (followPlayerHead && catPartManager.Head)
		{
			lookAt.position = catPartManager.Head.transform.position;
			return;
		}

		if (customFollowTarget)
			lookAt.position = customFollowTarget.position;
	}

	public void SwitchToDefaultCamera()
	{
		virtualCamera.enabled = true;
		slowMoVirtualCamera.enabled = false;

		CheckCullingMask();
    }

	public void SwitchToSlowmoCamera()
	{
		virtualCamera.enabled = false;
		slowMoVirtualCamera.enabled = true;
	}

	public void StartRoomSwitchAnimation(GameObject door)
	{
        roomSwitchAnimationCoroutine = StartCoroutine(RoomSwitchAnimation(door));
    }

	private System.Collections.IEnumerator RoomSwitchAnimation(GameObject door)
	{
		RoomSwitchAnimationActive = true;
		// With both game virtual cameras off, the door's virtual camera enabled below is the one
		// the brain follows.
		virtualCamera.enabled = false;
		slowMoVirtualCamera.enabled = false;

		// play switch sound
		GetComponent<AudioSource>().Play();

		// enable it changing rooms
		door.GetComponentInChildren<CinemachineVirtualCamera>().enabled = true;

		// Either load event, for play or for the editor, ends the wait.
		bool mapLoadDone = false;
        MapManager.PolyMapLoadedAction += (a) => { mapLoadDone = true; };
		MapManager.PolyMapLoadedToEditorAction += (a) => { mapLoadDone = true; };

		yield return new WaitForSeconds(0.3f);
		// The cover appears 0.3 seconds in and stays up until the new map is loaded and the camera
		// has been placed.
		roomTransitionCover.SetActive(true);

		yield return new WaitUntil(() => mapLoadDone);
		
		// teleport to Player
		if (GameObject.Find("Cat").GetComponent<CatPartManager>().Head)
			transform.position = GameObject.Find("Cat").GetComponent<CatPartManager>().Head.transform.position;

        yield return new WaitForEndOfFrame();

        // check spawnpoint
        if (GameObject.Find("Spawnpoint(Clone)"))
		{
			// This camera is live for one frame only, then turned off again before the default
			// camera returns.
			GameObject.Find("Spawnpoint Cinemachine Virtual Camera").GetComponent<CinemachineVirtualCamera>().enabled = true;
			yield return new WaitForEndOfFrame();
			GameObject.Find("Spawnpoint Cinemachine Virtual Camera").GetComponent<CinemachineVirtualCamera>().enabled = false;
		}
		else
			yield return new WaitForEndOfFrame();

		// done
		roomTransitionCover.SetActive(false);
		SwitchToDefaultCamera();

		RoomSwitchAnimationActive = false;
	}

	public void StartDeathAnimation()
	{
		StartCoroutine(DeathAnimation());
	}

	System.Collections.IEnumerator DeathAnimation()
	{
		virtualCamera.enabled = false;

		bool mapLoadDone = false;

		MapManager.PolyMapLoadedAction += (a) => { mapLoadDone = true; };
		MapManager.PolyMapLoadedToEditorAction += (a) => { mapLoadDone = true; };

		// The default virtual camera stays off from the death until the next map load finishes.
		yield return new WaitUntil(() => mapLoadDone);

		virtualCamera.enabled = true;
    }

	private void ResetCameraSize()
	{
		// Stops a room transition that is still running; the field holds the most recently started
		// one.
		if (roomSwitchAnimationCoroutine != null)
			StopCoroutine(roomSwitchAnimationCoroutine);
		
		Camera.main.orthographicSize = cameraSize;
		CheckCullingMask();
	}

	private void CheckCullingMask()
	{
		// With metaball rendering on, the camera uses the narrower normalVision mask; otherwise it
		// renders everythingVision.
		if (GameSettings.CurrentSettings.useMetaballs)
		{
            camera.cullingMask = normalVision;
			return;
        }

		camera.cullingMask = everythingVision;
	}

    public void GoToSpawnpoint()
	{
		// The brain is off while the camera jumps, so it does not blend from the old position; it
		// is turned back on after the end of the frame.
		cameraBrain.enabled = false;

		GameObject spawnPrefab = GameObject.Find("Spawnpoint(Clone)");
		
		if (spawnPrefab)
        {
			// Only x and y come from the spawnpoint; the camera keeps its own z depth.
			transform.position = new Vector3(spawnPrefab.transform.position.x, spawnPrefab.transform.position.y, transform.position.z);

			if (lookAt)
				lookAt.position = transform.position;
		}

		StartCoroutine(EnableCameraBrainAfterOneFrame());
    }

    private IEnumerator EnableCameraBrainAfterOneFrame()
	{
		yield return new WaitForEndOfFrame();
		cameraBrain.enabled = true;
    }

	public void ReEnableVirtualCamera()
	{
		virtualCamera.enabled = true;
	}
}
