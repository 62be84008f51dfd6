using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UITransitions;

/// <summary>
/// Controls the Game Settings UI Panel.
/// </summary>
public class GameSettingsUI : MonoBehaviour
{
	/// <summary>
	/// A view enum for what type of settings layout to use.
	/// </summary>
	public enum View
	{
		PC,
		Mobile
	}

	/// <summary>
	/// An instance of this class
	/// </summary>
	public static GameSettingsUI instance;

	/// <summary>
	/// Action called when the settings are applied, used to reload viewports correctly.
	/// </summary>
	public static System.Action settingsAppliedAction;

	// PREFABS
	[SerializeField] private GameObject titleScreenPrefab;
	[SerializeField] private GameObject touchControlCanvasPrefab;
	[SerializeField] private GameObject controlRemappingScreenPrefab;

	// REWIRED REFERENCE
	Rewired.Player player;

	// WHETHER OR NOT THE SETTINGS UI HAS FOCUS
	bool hasFocus;

	// REFERENCE TO THE CLOSE BUTTON
	[SerializeField] Button closeButton;
	
	// OTHER CONTROLS
	[SerializeField] private Dropdown resolutionDropdown;
	[SerializeField] private Dropdown aspectRatioDropdown;
	[SerializeField] private Toggle fullScreenToggle;
	[SerializeField] private Dropdown fullScreenModeDropdown;
	[SerializeField] private Slider volumeSlider;
	[SerializeField] private Slider musicVolumeSlider;
	[SerializeField] private Toggle removeFlashes;
	[SerializeField] private Toggle useMetaballs;
	[SerializeField] private Toggle disablePostProcessing;
	[SerializeField] private Toggle useTouchJoystick;
	[SerializeField] private Button remapControls;
	[SerializeField] private Button adjustControls;

	// LOADING GUI ELEMENTS FLAG
	static bool loading = false;
	static bool mobileLayoutSet = false;

	/// <summary>
	/// Fetches the Rewired player object
	/// </summary>
	void Start()
	{
		instance = this;
		player = Rewired.ReInput.players.GetPlayer(0);

		Destroy(adjustControls.gameObject);
		Destroy(useTouchJoystick.gameObject);

		GetComponent<UITransitions.UIMovement>().Open(false, false);
		CanvasManager.SetRecoveryButton(resolutionDropdown);
		LoadSettingsIntoUI();
	}

	private void OnDestroy()
	{
		mobileLayoutSet = false;
	}

	/// <summary>
	/// Polls for cancel.
	/// </summary>
	void Update()
	{
		if (hasFocus && player.GetButtonDown("UICancel"))
		{
			closeButton.onClick.Invoke();
		}
	}

	/// <summary>
	/// Sets the focus of this panel.
	/// </summary>
	/// <param name="focus">Whether or not the panel has focus</param>
	public void SetFocus(bool focus)
	{
		StartCoroutine(SetFocusCoroutine(focus));
	}

	// WAITS FOR END OF FRAME FOR THE ADD BUTTON SOUND BEFORE SETTING FOCUS FALSE
	private IEnumerator SetFocusCoroutine(bool focus)
	{
		yield return new WaitForEndOfFrame();

		hasFocus = focus;

		if (focus)
		{
			CanvasManager.SetRecoveryButton(resolutionDropdown);
		}
	}

	/// <summary>
	/// Loads the data from the applied settings.
	/// </summary>
	private void LoadSettingsIntoUI()
	{
		UpdateResolutionDropdown();
		resolutionDropdown.value = GameSettings.CurrentSettings.resolution;
		aspectRatioDropdown.value = GameSettings.CurrentSettings.aspectRatio;
		fullScreenToggle.isOn = GameSettings.CurrentSettings.fullscreen;
		fullScreenModeDropdown.value = GameSettings.CurrentSettings.fullscreenMode;
		volumeSlider.value = GameSettings.CurrentSettings.volume;
		musicVolumeSlider.value = GameSettings.CurrentSettings.musicVolume;
		removeFlashes.isOn = GameSettings.CurrentSettings.removeFlashes;
		useMetaballs.isOn = GameSettings.CurrentSettings.useMetaballs;
		disablePostProcessing.isOn = GameSettings.CurrentSettings.disablePostProcessing;
		useTouchJoystick.isOn = GameSettings.CurrentSettings.useTouchJoystick;
	}

	private void SetMobileLayout()
	{
		if (mobileLayoutSet)
		{
			return;
		}

		Destroy(resolutionDropdown.gameObject);
		Destroy(aspectRatioDropdown.gameObject);
		Destroy(fullScreenToggle.gameObject);
		Destroy(fullScreenModeDropdown.gameObject);
		Destroy(remapControls.gameObject);

		useMetaballs.GetComponent<RectTransform>().anchoredPosition = new Vector2(-460, 80);
		disablePostProcessing.GetComponent<RectTransform>().anchoredPosition = new Vector2(-460, -50);
		removeFlashes.GetComponent<RectTransform>().anchoredPosition = new Vector2(-460, -180);

		volumeSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 80);
		musicVolumeSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);

		useTouchJoystick.GetComponent<RectTransform>().anchoredPosition = new Vector2(460, 80);
		adjustControls.GetComponent<RectTransform>().anchoredPosition = new Vector2(460, -50);

		mobileLayoutSet = true;
	}

	/// <summary>
	/// Updates the Resolution Dropdown with new available resolutions.
	/// </summary>
	public void UpdateResolutionDropdown()
	{
		// EXIT IF MOBILE
		if (mobileLayoutSet)
		{
			return;
		}

		resolutionDropdown.ClearOptions();
		var resolutions = GameSettings.GetAvailableResolutions();
		var tempData = new System.Collections.Generic.List<Dropdown.OptionData>();

		foreach (GameSettings.Resolution resolution in resolutions)
		{
			tempData.Add(new Dropdown.OptionData(string.Format("{0} x {1}", resolution.width, resolution.height)));
		}

		resolutionDropdown.AddOptions(tempData);
		resolutionDropdown.RefreshShownValue();
		
		GameSettings.SetAspectRatio(instance.aspectRatioDropdown.value);
	}

	/// <summary>
	/// Button function to bring up the Control Remapping screen.
	/// </summary>
	public void RemapControlsButton()
	{
		GameObject screen = Instantiate(controlRemappingScreenPrefab);
		SetFocus(false);
		screen.GetComponent<ControlRemapper>().SetFocus(true);
		UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
	}

	/// <summary>
	/// Button function to be called by the Edit Touch Controls button so that users can edit touch controls while playing the game.
	/// </summary>
	public void EditTouchControlsButton()
	{
		GameObject screen = Instantiate(touchControlCanvasPrefab, transform.parent);
		screen.GetComponent<TouchControlManager>().StartTouchControlsEdit();
		UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
	}

	/// <summary>
	/// Called by the Toggle and Slider OnValueChanged events to play an effect when the value is changed.
	/// Does not play the audio if it is already playing any audio to prevent overlaps.
	/// </summary>
	public void PlayValueChangeSound()
	{
		if (UIAudio.IsPlayingAudio() == false)
		{
			UIAudio.PlayAudio(UIAudio.Effect.ShortClick);
		}
	}

	/// <summary>
	/// Button function to apply the changes in the settings panel.
	/// </summary>
	public void Apply()
	{
		// EXIT IF LOADING
		if (loading)
		{
			return;
		}

		// PLAYS AUDIO
		UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);
		StartCoroutine(ApplyCoroutine());
	}
	
	// APPLIES THE SETTINGS IN A COROUTINE WITH A YIELD TO PREVENT FULLSCREEN ERRORS WHEN THE TARGETFRAMERATE IS CHANGED
	private IEnumerator ApplyCoroutine()
	{
		// SETS THE GAME SETTINGS FROM THE UI
		GameSettings.SetRemoveFlashes(removeFlashes.isOn);
		GameSettings.SetUseMetaballs(useMetaballs.isOn);
		GameSettings.SetTouchJoystick(useTouchJoystick.isOn);
		GameSettings.SetPostProcessingDisabled(disablePostProcessing.isOn);
		GameSettings.SetVolumes(Mathf.RoundToInt(volumeSlider.value), Mathf.RoundToInt(musicVolumeSlider.value));
		GameSettings.SetResolution(resolutionDropdown.value);
		
		// WAITS A FRAME FOR THE RESOLUTION TO APPLY
		yield return new WaitForEndOfFrame();

		GameSettings.SetFullscreen(fullScreenToggle.isOn, fullScreenModeDropdown.value);
		yield return new WaitForEndOfFrame();

		// SAVES GAME SETTINGS
		GameSettings.Save();

		settingsAppliedAction?.Invoke();
	}

	/// <summary>
	/// Button function to close the Game Settings panel.
	/// </summary>
	public void Close()
	{
		// SFX
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);

		if (GameObject.Find("Game Canvas(Clone)"))
		{
			CanvasManager.SetRecoveryButton(GameObject.Find("Resume Button").GetComponent<Button>());
		}
		else
		{
			// REPLACES THE MENU
			Instantiate(titleScreenPrefab);
		}

		// DESTROYS PANEL
		Destroy(gameObject);
	}
}
