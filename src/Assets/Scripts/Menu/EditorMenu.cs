using UnityEngine;
using UITransitions;

/// <summary>
/// Directly controls the Editor Menu.
/// </summary>
public class EditorMenu : MonoBehaviour
{
	// A REWIRED PLAYER OBJECT
	Rewired.Player player = null;

	/// <summary>
	/// Whether the menu is closing or not
	/// </summary>
	bool closing = false;
	
	// MENU PREFABS
	[SerializeField] private GameObject titleScreenPrefab;
	[SerializeField] private GameObject createUIPrefab;
	[SerializeField] private GameObject listUIPrefab;
	[SerializeField] private GameObject shareUIPrefab;

	// WARNING PANEL THAT ONLY OPENS IF CONTROLLERS ARE PLUGGED IN
	[SerializeField] private UIMovement controllerWarningUIMovement;
	
	// ON AWAKE GET THE REWIRED PLAYER OBJECT
	void Awake()
	{
		player = Rewired.ReInput.players.GetPlayer(0);
	}

	/// <summary>
	/// Checks if there are controllers plugged in and opens the warning panel if so.
	/// </summary>
	void Start()
	{
		GetComponent<UIMovement>().Open(false, false);
		
		if (Rewired.ReInput.controllers.joystickCount > 0)
		{
			controllerWarningUIMovement.Open(false, false);
			CanvasManager.SetRecoveryButton(GameObject.Find("Editor Menu Controller Warning Continue Button").GetComponent<UnityEngine.UI.Button>());
		}
	}

	/// <summary>
	/// Checks for the cancel button.
	/// </summary>
	void Update()
	{
		if (player.GetButtonDown("UICancel"))
		{
			CloseButton();
		}
	}

	/// <summary>
	/// Button function that makes the Create UI appear and deletes the main panel.
	/// </summary>
	public void CreateNewWorldPackButton()
	{
		// PLAYS AUDIO
		UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);

		// OPENS THE CREATE UI PROMPTING THE USER TO CHOOSE A DIMENSION FOR THE WORLDPACK CANVAS
		Instantiate(createUIPrefab, transform.parent);
		CreateUI.Open(CreateUI.CreateMode.WorldPack);

		// CLOSES MAIN PANEL
		GetComponent<UIMovement>().Close(false, false);
		
		Destroy(gameObject, 1);
	}

	/// <summary>
	/// Button function that opens the List UI so the user can select an existing worldpack to open. Deletes the main panel. 
	/// </summary>
	public void LoadWorldPackButton()
	{
		// PLAYS AUDIO
		UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);

		// OPENS THE LIST UI FOR WORLDPACKS
		Instantiate(listUIPrefab, transform.parent);
		ListUI.Open(ListUI.ListMode.WorldPack);

		// CLOSES THE MAIN PANEL
		GetComponent<UIMovement>().Close(false, false);
		
		Destroy(gameObject, 1);
	}

	/// <summary>
	/// Button function that closes the controller warning panel
	/// </summary>
	public void CloseEditorControllerWarning()
	{
		controllerWarningUIMovement.Close(false, false);
	}

	/// <summary>
	/// Button function that closes the editor menu and opens the title screen
	/// </summary>
	public void CloseButton()
	{
		// RETURNS ON ATTEMPTED MULTIPLE CLOSES
		if (closing)
		{
			return;
		}

		// SETS THIS OBJECT TO CLOSING
		closing = true;

		// PLAYS AUDIO
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);

		// CLOSES PANELS
		GetComponent<UIMovement>().Close(false, false);
		controllerWarningUIMovement.Close(false, false);

		// OPENS THE TITLE SCREEN
		Instantiate(titleScreenPrefab, Vector3.zero, Quaternion.identity, transform.parent);
		
		Destroy(gameObject, 1);
	}

	/// <summary>
	/// Button function that closes the controller warning panel
	/// </summary>
	public void ControllerWarningCloseButton()
	{
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
		controllerWarningUIMovement.Close(false, false);
	}
}
