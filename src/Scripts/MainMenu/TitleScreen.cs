/*
 * Runs the main menu: it loads settings and control mappings, animates the title panel open, and
 * turns each button press into a transition to another screen. Awake snaps the panel shut so Start
 * can animate it open after two frames. Every button handler checks and sets animationActive,
 * which Update clears after half a second, so rapid presses cannot spawn several screens. The
 * start, edit and settings handlers instantiate the next screen beside this one, scale up the
 * floaters, close this panel and destroy this object after one second; exit instead opens the exit
 * screen and starts its delayed quit.
 */
using System.Collections;
using Rewired;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class TitleScreen : MonoBehaviour
{
	private bool animationActive;

	private float animationActiveTimer;

	private CanvasManager canvasManager;

	[SerializeField]
	private GameObject exitButton;

	[SerializeField]
	private GameObject achievementsButton;

	[SerializeField]
	private Image startButtonFillImage;

	[SerializeField]
	private Image editButtonFillImage;

	[SerializeField]
	private Image settingsButtonFillImage;

	[SerializeField]
	private Image exitButtonFillImage;

	[SerializeField]
	private GameObject levelSelectScreenPrefab;

	[SerializeField]
	private GameObject editorMenuScreenPrefab;

	[SerializeField]
	private GameObject settingsScreenPrefab;

	[SerializeField]
	private GameObject exitScreenPrefab;

	[SerializeField]
	private UIMovement titleScreenUIMovement;

	[SerializeField]
	private UIMovement settingsUIMovement;

	private void Awake()
	{
		// Closed instantly here so the opening in Start animates from a closed state.
		titleScreenUIMovement.Close(isInstant: true, fromParent: false);
		GameSettings.Load();
		ControlRemapper.LoadControlMap();
		Debug.Log("Running Mono standalone build.");
	}

	private IEnumerator Start()
	{
		CanvasManager.SetRecoveryButton(startButtonFillImage.GetComponentInParent<Button>());
		achievementsButton.SetActive(false);
		FloaterContainer.ScaleDown();
		RichPresence.SetMenuState("main menu");
		// Two frame waits pass before opening.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		titleScreenUIMovement.Open();
	}

	private void OnEnable()
	{
		// Clears the lock on every enable, so a stale press state never blocks the buttons.
		animationActive = false;
		animationActiveTimer = 0f;
	}

	private void Update()
	{
		if (animationActive)
		{
			// Uses scaled delta time, so the lock releases only while time advances.
			animationActiveTimer += Time.deltaTime;
			if (animationActiveTimer > 0.5f)
			{
				animationActive = false;
				animationActiveTimer = 0f;
			}
		}
	}

	public void StartButton()
	{
		if (!animationActive)
		{
			animationActive = true;
			Object.Instantiate(levelSelectScreenPrefab, Vector3.zero, Quaternion.identity, base.transform.parent);
			FloaterContainer.ScaleUp();
			titleScreenUIMovement.Close();
			UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);
			Object.Destroy(base.gameObject, 1f);
			RichPresence.SetMenuState("room selection");
		}
	}

	public void EditButton()
	{
		if (!animationActive)
		{
			UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
			titleScreenUIMovement.Close();
			FloaterContainer.ScaleUp();
			Object.Instantiate(editorMenuScreenPrefab, Vector3.zero, Quaternion.identity, base.transform.parent);
			// The editor needs a visible cursor, whatever HideCursor set before.
			Cursor.visible = true;
			animationActive = true;
			Object.Destroy(base.gameObject, 1f);
		}
	}

	public void SettingsButton()
	{
		if (!animationActive)
		{
			animationActive = true;
			titleScreenUIMovement.CloseButton();
			GameObject settingsScreen = Object.Instantiate(settingsScreenPrefab, Vector3.zero, Quaternion.identity, base.transform.parent);
			settingsScreen.GetComponent<UIMovement>().OpenButton();
			UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
			// Found by name among active objects, so the new settings screen must already contain
			// an active "Resolution Dropdown", or GetComponent throws.
			CanvasManager.SetRecoveryButton(GameObject.Find("Resolution Dropdown").GetComponent<Dropdown>());
			settingsScreen.GetComponent<GameSettingsUI>().SetFocus(focus: true);
			FloaterContainer.ScaleUp();
			Object.Destroy(base.gameObject, 1f);
			RichPresence.SetGenericState("Tuning settings");
		}
	}

	public void AchievementsButton()
	{
	}

	public void ExitButton()
	{
		if (!animationActive)
		{
			animationActive = true;
			FloaterContainer.ScaleUp();
			titleScreenUIMovement.CloseButton();
			GameObject exitScreen = Object.Instantiate(exitScreenPrefab, Vector3.zero, Quaternion.identity, base.transform.parent);
			exitScreen.GetComponentInChildren<UIMovement>().OpenButton();
			exitScreen.GetComponent<ExitScreen>().InvokeDelayedQuitGame();
			UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
		}
	}

	public void HideCursor()
	{
		// Hides the cursor only while at least one joystick is connected.
		if (ReInput.controllers.joystickCount > 0)
		{
			Cursor.visible = false;
		}
	}
}
