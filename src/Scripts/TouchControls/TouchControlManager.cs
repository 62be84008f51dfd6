/*
 * Shows, hides, positions and sizes the on-screen touch controls. Awake hooks static map, editor,
 * pause and completion events, records each control's default spot adjusted for the screen safe
 * area, and loads saved layouts. LateUpdate hides or shows the action button from the cat's
 * ability and its boiler or pipe state. An edit session (StartTouchControlsEdit, then
 * StopTouchControlsEdit) enables the movers and adjustment UI, saves the layout and destroys this
 * object. Layouts are stored as viewport coordinates, pivot and size in a JSON prefs file; an
 * older prefs file is converted to the current one once.
 */
using System.IO;
using PolyMap;
using ProphecySystem;
using PipeSystem;
using Cat;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class TouchControlManager : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by all instances; set by StartTouchControlsEdit and cleared by
	/// StopTouchControlsEdit, and while true LateUpdate does not change the action button.
	/// </summary>
	private static bool adjustingPosition;

	[SerializeField]
	private GameObject touchControlsParent;

	[SerializeField]
	private GameObject upButton;

	[SerializeField]
	private GameObject downButton;

	[SerializeField]
	private GameObject leftButton;

	[SerializeField]
	private GameObject rightButton;

	[SerializeField]
	private GameObject joystick;

	[SerializeField]
	private GameObject liquidButton;

	[SerializeField]
	private GameObject jumpButton;

	[SerializeField]
	private GameObject actionButton;

	[SerializeField]
	private Slider sizeSlider;

	[SerializeField]
	private TouchControlMover[] touchControlMovers;

	[SerializeField]
	private UIMovement adjustmentBackground;

	[SerializeField]
	private UIMovement adjustmentEndButton;

	[SerializeField]
	private UIMovement adjustmentResetButton;

	/// <summary>
	/// Awake and ResetTouchControlPositions index touchControlMovers by this array's length, so at
	/// least eight movers must be assigned.
	/// </summary>
	private Vector2[] defaultPositions = new Vector2[8];

	private static CatControls catControls;

	public static bool UseTouchControls { get; private set; }

	private void Awake()
	{
		// The setter is private, so until this class sets it to true, EnableTouchControls does
		// nothing and Update returns at once.
		UseTouchControls = false;
		MapManager.PolyMapLoadedAction += PolyMapLoaded;
		RoomEditor.EditModeActivatedAction += DisableTouchControls;
		RoomEditor.PlayModeActivatedAction += EnableTouchControls;
		PauseScreen.pauseScreenExitAction += DisableTouchControls;
		PauseScreen.pauseScreenPauseAction += GamePaused;
		PauseScreen.pauseScreenUnPauseAction += GameUnpaused;
		PauseScreen.pauseScreenRestartAction += GameUnpaused;
		CommunityPackCompleteScreen.completeAction += DisableTouchControls;
		// Throws if no object named "Cat" exists, because Find then returns null.
		catControls = GameObject.Find("Cat").GetComponent<CatControls>();
		for (int i = 0; i < defaultPositions.Length; i++)
		{
			RectTransform rectTransform = touchControlMovers[i].GetComponent<RectTransform>();
			Vector2 anchoredPosition = rectTransform.anchoredPosition;
			// Left-pivoted controls move right by the safe-area inset and right-pivoted ones move
			// left by it; for example, with safeArea.x 44, pivot.x 0 and x 100, the default
			// becomes 144. Other pivots are kept as they are.
			if (rectTransform.pivot.x == 0f)
			{
				anchoredPosition.x += Screen.safeArea.x;
			}
			else if (rectTransform.pivot.x == 1f)
			{
				anchoredPosition.x -= Screen.safeArea.x;
			}
			defaultPositions[i] = anchoredPosition;
		}
		// The legacy file takes precedence, and LoadLegacyTouchControlPositions deletes it after
		// migrating, so later runs read the current file.
		if (File.Exists(Path.Combine(Application.persistentDataPath, "touchcontrols.prefs")))
		{
			LoadLegacyTouchControlPositions();
		}
		else
		{
			LoadTouchControlPositions();
		}
		EnableTouchControls();
		adjustmentBackground.gameObject.SetActive(value: false);
		adjustmentEndButton.gameObject.SetActive(value: false);
		adjustmentResetButton.gameObject.SetActive(value: false);
		sizeSlider.gameObject.SetActive(value: false);
	}

	private void OnDestroy()
	{
		// These events are static, so without this step they would keep calling handlers on a
		// destroyed object.
		MapManager.PolyMapLoadedAction -= PolyMapLoaded;
		RoomEditor.EditModeActivatedAction -= DisableTouchControls;
		RoomEditor.PlayModeActivatedAction -= EnableTouchControls;
		PauseScreen.pauseScreenExitAction -= DisableTouchControls;
		PauseScreen.pauseScreenPauseAction -= GamePaused;
		PauseScreen.pauseScreenUnPauseAction -= GameUnpaused;
		PauseScreen.pauseScreenRestartAction -= GameUnpaused;
		CommunityPackCompleteScreen.completeAction -= DisableTouchControls;
	}

	private void PolyMapLoaded(string mapName)
	{
		EnableTouchControls();
	}

	private void Update()
	{
		if (!UseTouchControls)
		{
			return;
		}
		// True only when visibility is out of step with the prophecy state: control is prohibited
		// while the controls are shown, or allowed while they are hidden. It is skipped while a
		// GameSettingsUI instance exists.
		if (Prophet.ActiveProphecyProhibitsControl > 0 == touchControlsParent.activeSelf && !GameSettingsUI.instance)
		{
			touchControlsParent.SetActive(Prophet.ActiveProphecyProhibitsControl == 0);
		}
	}

	private void LateUpdate()
	{
		// Every exception here is swallowed, so a missing or destroyed reference fails without a
		// sound each frame.
		try
		{
			// Runs every frame, so up and down stay hidden after this point even when
			// EnableTouchControls shows them for button mode.
			upButton.SetActive(value: false);
			downButton.SetActive(value: false);
			if (!adjustingPosition)
			{
				// The action button is hidden only when the ability is Nothing or Ice,
				// PlayerBoilerCounter is 0 and the cat is not in an auto pipe. Any other case
				// shows it.
				if (catControls.CurrentAbility == CatControls.Ability.Nothing || catControls.CurrentAbility == CatControls.Ability.Ice)
				{
					if (Boiler.PlayerBoilerCounter == 0 && !Pipe.catInAutoPipe)
					{
						actionButton.SetActive(value: false);
						return;
					}
				}
				actionButton.SetActive(value: true);
			}
		}
		catch
		{
		}
	}

	private void GamePaused()
	{
		// Scaling to zero hides the controls from view while leaving their GameObjects active.
		SetAllControlsScale(setTo: false);
	}

	/// <summary>
	/// Also used for restart. Reloading from file restores the last saved layout.
	/// </summary>
	private void GameUnpaused()
	{
		EnableTouchControls();
		SetAllControlsScale(setTo: true);
		LoadTouchControlPositions();
	}

	private void SetAllControlsScale(bool setTo)
	{
		Vector3 localScale = (setTo ? Vector3.one : Vector3.zero);
		upButton.transform.localScale = localScale;
		downButton.transform.localScale = localScale;
		leftButton.transform.localScale = localScale;
		rightButton.transform.localScale = localScale;
		joystick.transform.localScale = localScale;
		liquidButton.transform.localScale = localScale;
		jumpButton.transform.localScale = localScale;
		actionButton.transform.localScale = localScale;
	}

	private void EnableTouchControls()
	{
		// The Unity object check is false after destruction, which matters because this method is
		// an event handler.
		if (this && UseTouchControls)
		{
			touchControlsParent.SetActive(value: true);
			upButton.SetActive(!GameSettings.CurrentSettings.useTouchJoystick);
			downButton.SetActive(!GameSettings.CurrentSettings.useTouchJoystick);
			leftButton.SetActive(!GameSettings.CurrentSettings.useTouchJoystick);
			rightButton.SetActive(!GameSettings.CurrentSettings.useTouchJoystick);
			joystick.SetActive(GameSettings.CurrentSettings.useTouchJoystick);
			actionButton.SetActive(value: true);
			// Rebuilds canvas layout now, so the newly activated controls are laid out before the
			// next frame.
			Canvas.ForceUpdateCanvases();
		}
	}

	private void DisableTouchControls()
	{
		touchControlsParent.SetActive(value: false);
	}

	public void StartTouchControlsEdit()
	{
		adjustingPosition = true;
		// All movers share one size, so the slider is seeded from the first mover.
		sizeSlider.value = touchControlMovers[0].data.size;
		foreach (TouchControlMover mover in touchControlMovers)
		{
			mover.enabled = true;
		}
		EnableTouchControls();
		adjustmentBackground.gameObject.SetActive(value: true);
		adjustmentEndButton.gameObject.SetActive(value: true);
		adjustmentResetButton.gameObject.SetActive(value: true);
		sizeSlider.gameObject.SetActive(value: true);
		adjustmentBackground.Open();
		adjustmentEndButton.Open();
		adjustmentResetButton.Open();
		sizeSlider.GetComponent<UIMovement>().Open();
	}

	public void StopTouchControlsEdit()
	{
		foreach (TouchControlMover mover in touchControlMovers)
		{
			mover.enabled = false;
		}
		// Saves before the object is destroyed at the end, so the edited layout persists.
		SaveTouchControlPositions();
		DisableTouchControls();
		adjustmentBackground.Close();
		adjustmentEndButton.Close();
		adjustmentResetButton.Close();
		sizeSlider.GetComponent<UIMovement>().Close();
		adjustmentBackground.gameObject.SetActive(value: false);
		adjustmentEndButton.gameObject.SetActive(value: false);
		adjustmentResetButton.gameObject.SetActive(value: false);
		sizeSlider.gameObject.SetActive(value: false);
		adjustingPosition = false;
		UIAudio.PlayAudio(UIAudio.Effect.TertiaryClick);
		// The manager itself is destroyed, so each edit session needs a new instance.
		Object.Destroy(base.gameObject);
	}

	public void UpdateSizeFromSlider()
	{
		for (int i = 0; i < touchControlMovers.Length; i++)
		{
			// The size is copied before UpdateSize rounds the slider, so data.size keeps the
			// unrounded value.
			touchControlMovers[i].data.size = sizeSlider.value;
		}
		UpdateSize();
		UIAudio.PlayAudio(UIAudio.Effect.ShortClick);
	}

	private void UpdateSize()
	{
		// Rounds to two decimals, for example 1.037 to 1.04.
		sizeSlider.value = Mathf.Round(sizeSlider.value * 100f) / 100f;
		// Only the first mover's size is read, clamped to 0.9 to 1.1; for example, 1.2 becomes
		// 1.1, giving 297 by 297 for every control.
		float size = Mathf.Clamp(touchControlMovers[0].data.size, 0.9f, 1.1f);
		for (int i = 0; i < touchControlMovers.Length; i++)
		{
			touchControlMovers[i].GetComponent<RectTransform>().sizeDelta = new Vector2(270f * size, 270f * size);
		}
	}

	public void ResetTouchControlPositions()
	{
		// Size is reset to 1 here, but sizeDelta is not changed until the next load or UpdateSize
		// call.
		for (int i = 0; i < defaultPositions.Length; i++)
		{
			touchControlMovers[i].GetComponent<RectTransform>().anchoredPosition = defaultPositions[i];
			touchControlMovers[i].data.size = 1f;
		}
		sizeSlider.value = 1f;
		SaveTouchControlPositions();
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
	}

	private void LoadTouchControlPositions()
	{
		string path = Path.Combine(Application.persistentDataPath, "onscreencontrols.prefs");
		// With no saved file, the defaults are applied and written out.
		if (!File.Exists(path))
		{
			ResetTouchControlPositions();
			SaveTouchControlPositions();
			return;
		}
		TouchControlControlsHolder touchControlControlsHolder = new TouchControlControlsHolder();
		try
		{
			// A parse failure is logged and the method returns, leaving the current positions
			// untouched.
			JsonUtility.FromJsonOverwrite(File.ReadAllText(path), touchControlControlsHolder);
		}
		catch (System.Exception ex)
		{
			Debug.LogError($"Failed to load touch control positions: {ex}");
			return;
		}
		// Indexes controls by mover count, so the file must hold at least that many entries.
		for (int i = 0; i < touchControlMovers.Length; i++)
		{
			// Stored positions are viewport fractions turned into pixels; for example, 0.5 on a
			// 1920-wide screen gives 960. SaveTouchControlPositions does the inverse.
			touchControlMovers[i].GetComponent<RectTransform>().anchoredPosition = Camera.main.ViewportToScreenPoint(touchControlControlsHolder.controls[i].position);
			touchControlMovers[i].GetComponent<RectTransform>().pivot = touchControlControlsHolder.controls[i].pivot;
			// A negative stored size leaves the current sizeDelta and data.size as they are.
			if (touchControlControlsHolder.controls[i].size >= 0f)
			{
				touchControlMovers[i].GetComponent<RectTransform>().sizeDelta = new Vector2(270f * touchControlControlsHolder.controls[i].size, 270f * touchControlControlsHolder.controls[i].size);
				touchControlMovers[i].data.size = touchControlControlsHolder.controls[i].size;
			}
		}
	}

	public void LoadLegacyTouchControlPositions()
	{
		string path = Path.Combine(Application.persistentDataPath, "touchcontrols.prefs");
		if (!File.Exists(path))
		{
			SaveTouchControlPositions();
			return;
		}
		string json = File.ReadAllText(path);
		OldPositionHolder oldPositionHolder = JsonUtility.FromJson<OldPositionHolder>(json);
		for (int i = 0; i < oldPositionHolder.positions.Length; i++)
		{
			// Legacy entries are world positions, applied to the transform rather than to the
			// anchored position.
			touchControlMovers[i].transform.position = oldPositionHolder.positions[i];
		}
		SaveTouchControlPositions();
		// The legacy file is deleted only after the new format has been written.
		File.Delete(path);
	}

	public void SaveTouchControlPositions()
	{
		string path = Path.Combine(Application.persistentDataPath, "onscreencontrols.prefs");
		if (!File.Exists(path))
		{
			// Close releases the handle that File.Create opens, so the write below can open the
			// file.
			File.Create(path).Close();
		}
		TouchControlControlsHolder touchControlControlsHolder = new TouchControlControlsHolder
		{
			controls = new TouchControlMover.Data[touchControlMovers.Length]
		};
		for (int i = 0; i < touchControlControlsHolder.controls.Length; i++)
		{
			touchControlControlsHolder.controls[i] = new TouchControlMover.Data
			{
				position = Camera.main.ScreenToViewportPoint(touchControlMovers[i].GetComponent<RectTransform>().anchoredPosition),
				pivot = touchControlMovers[i].GetComponent<RectTransform>().pivot,
				size = touchControlMovers[i].data.size
			};
		}
		// Overwrites the whole file with every mover's viewport position, pivot and size.
		File.WriteAllText(path, JsonUtility.ToJson(touchControlControlsHolder));
	}
}
