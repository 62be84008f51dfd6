/*
 * Collects a name and creates a world pack, a world or a room as folders under the app's
 * persistent data "Custom" directory. Open records the mode in static state, sets the input
 * placeholder key and slides the panel in. Create runs from the Enter key or a button: it cleans
 * the name, drops blank or duplicate names, then runs a per-mode chain of file, editor and
 * settings calls. A pack is created in two steps: its folder is made now, and after the frame ends
 * a room editor is spawned and a "World 1" world is created inside the pack. Open and the finalize
 * coroutine reach the panel through the static instance, which OnEnable sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Language;
using PolyMap;
using Rewired;
using RSSystem;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class CreateUI : MonoBehaviour
{
	/// <summary>
	/// Rewired player 0 is the source of the UICancel button read in Update.
	/// </summary>
	private void Awake()
	{
		this.player = ReInput.players.GetPlayer(0);
	}

	private void OnEnable()
	{
		CreateUI.instance = this;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			this.Create();
		}
		if (this.player.GetButtonDown("UICancel"))
		{
			this.CloseButton();
		}
	}

	public void CleanUpNameInput()
	{
		this.newName.text = NameCleaner.Clean(this.newName.text);
	}

	/// <summary>
	/// Needs an enabled CreateUI, because the panel is reached through the static instance that
	/// OnEnable sets.
	/// </summary>
	public static void Open(CreateUI.CreateMode mode)
	{
		CreateUI.instance.newName.text = "";
		CreateUI.savedCreateMode = mode;
		// This child is shown on every open and hidden only in the World case just below.
		CreateUI.instance.transform.GetChild(1).GetChild(2).gameObject.SetActive(true);
		CreateUI.instance.GetComponent<UIMovement>().Open(false, false);
		switch (mode)
		{
			case CreateUI.CreateMode.WorldPack:
				CreateUI.instance.newName.GetComponentInChildren<UILanguageSetter>().key = "EDITOR_CREATE_INPUTFIELD_PLACEHOLDER_PACK";
				break;
			case CreateUI.CreateMode.World:
				CreateUI.instance.newName.GetComponentInChildren<UILanguageSetter>().key = "EDITOR_CREATE_INPUTFIELD_PLACEHOLDER_WORLD";
				// The flag is set when a pack is created and cleared on this open, so the child is
				// hidden on the first World open after a pack and shown again on later ones.
				if (CreateUI.lastCreatedItemWasPack)
				{
					CreateUI.instance.transform.GetChild(1).GetChild(2).gameObject.SetActive(false);
					CreateUI.lastCreatedItemWasPack = false;
				}
				break;
			case CreateUI.CreateMode.Room:
				CreateUI.instance.newName.GetComponentInChildren<UILanguageSetter>().key = "EDITOR_CREATE_INPUTFIELD_PLACEHOLDER_ROOM";
				break;
		}
		CreateUI.instance.newName.GetComponentInChildren<UILanguageSetter>().UpdateText();
	}

	public void Create()
	{
		this.CleanUpNameInput();
		this.Create(this.newName.text);
	}

	/// <summary>
	/// Every branch returns before creating anything if a folder of the same name already exists,
	/// and CreatedAction runs only when no early return happens.
	/// </summary>
	public void Create(string creationName = "")
	{
		// Empty or whitespace-only names return here before any sound is played.
		if (string.IsNullOrEmpty(creationName) || string.IsNullOrWhiteSpace(creationName))
		{
			return;
		}
		UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);
		if (CreateUI.savedCreateMode == CreateUI.CreateMode.Room)
		{
			// Room names are checked against the folders in the current project folder.
			foreach (string text in Directory.GetDirectories(MapManager.PolyMapProjectFolder))
			{
				if (new DirectoryInfo(text).Name == creationName)
				{
					Debug.Log("[CreateUI] Room with the name of '" + creationName + "' already exists. Not creating new room.");
					return;
				}
			}
			// The open room is saved and all polymaps are unloaded before the new room's map is
			// saved under the new name and loaded.
			RoomEditor.instance.SaveRoomButton();
			MapManager.UnloadAllPolymaps();
			MapManager.SavePolyMap(creationName);
			RoomEditor.RoomNameDisplay.text = creationName;
			RoomEditor.LoadRoom(creationName);
			RoomSettings.LoadSettingsFromFile(creationName, true);
			if (string.IsNullOrEmpty(WorldPackSettings.CurrentWorldPackSettings.startingWorld))
			{
				WorldPackSettings.SetStartingWorld(creationName, null);
			}
			// Both saves wait until the end of the frame, after the load calls above have run.
			base.StartCoroutine(this.CallRoomSettingsSaveDelayed());
			this.Close(false);
			base.StartCoroutine(this.CallRoomEditorSaveDelayed());
		}
		else if (CreateUI.savedCreateMode == CreateUI.CreateMode.World)
		{
			foreach (string text2 in Directory.GetDirectories(Path.Combine(Application.persistentDataPath, "Custom", ListUI.currentWorldPack)))
			{
				if (new DirectoryInfo(text2).Name == creationName)
				{
					Debug.Log("[CreateUI] World with the name of '" + creationName + "' already exists. Not creating new world.");
					return;
				}
			}
			string text3 = Path.Combine(Application.persistentDataPath, "Custom", ListUI.currentWorldPack, creationName);
			Directory.CreateDirectory(text3);
			string text4 = "Room 1";
			RoomEditor.RoomSetNameDisplay.text = creationName;
			RoomEditor.RoomNameDisplay.text = text4;
			RoomEditor.RoomPlaytestStartedIn = text4;
			// The project folder points at the new world folder before SavePolyMap, so "Room 1" is
			// saved inside it.
			MapManager.PolyMapProjectFolder = text3;
			MapManager.SavePolyMap(text4);
			RoomEditor.LoadRoom(text4);
			RoomEditor.instance.SetEditingMode(RoomEditor.EditorMode.Edit);
			RoomSettings.Reset();
			RoomSettings.LoadSettingsFromFile("Room 1", true);
			// Settings are saved before and after UpdateGUID(true), so the file ends up holding
			// the state after the GUID update.
			RoomSettings.SaveSettingsToFile();
			RoomSettings.UpdateGUID(true);
			RoomSettings.SaveSettingsToFile();
			WorldSettings.Reset();
			WorldSettings.SetStartingRoom(text4);
			WorldSettings.SaveSettingsToFile();
			base.StartCoroutine(this.CallRoomEditorSaveDelayed());
			this.Close(false);
		}
		else if (CreateUI.savedCreateMode == CreateUI.CreateMode.WorldPack)
		{
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Custom"));
			foreach (string text5 in Directory.GetDirectories(Path.Combine(Application.persistentDataPath, "Custom")))
			{
				if (new DirectoryInfo(text5).Name == creationName)
				{
					Debug.Log("[CreateUI] Pack with the name of '" + creationName + "' already exists. Not creating new pack.");
					return;
				}
			}
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Custom", creationName));
			WorldPackSettings.Reset();
			ListUI.currentWorldPack = creationName;
			CreateUI.lastCreatedItemWasPack = true;
			this.Create();
			base.StartCoroutine(this.WorldPackCreationFinalize());
		}
		// For a pack this runs twice: once here, before the coroutine has made "World 1", and
		// again when "World 1" is created.
		Action createdAction = CreateUI.CreatedAction;
		if (createdAction != null)
		{
			createdAction();
		}
		this.newName.text = string.Empty;
	}

	private IEnumerator WorldPackCreationFinalize()
	{
		// Waiting until the end of the frame gives the pack's folder and settings reset a frame to
		// settle before the room editor is spawned.
		yield return new WaitForEndOfFrame();
		UnityEngine.Object.Instantiate<GameObject>(this.roomEditorPrefab, CreateUI.instance.transform.parent);
		// The mode is switched to World so that the Create call below takes the world branch
		// inside the pack just set in ListUI.currentWorldPack.
		CreateUI.savedCreateMode = CreateUI.CreateMode.World;
		this.Create("World 1");
		yield break;
	}

	public void CloseButton()
	{
		// The flag is set here and not cleared in this class, so later calls on the same instance
		// do nothing.
		if (this.closing)
		{
			return;
		}
		this.closing = true;
		this.Close(RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit);
	}

	private void Close(bool returnToMenu = true)
	{
		base.GetComponent<UIMovement>().Close(false, false);
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
		// The menu comes back only for World and WorldPack modes when returnToMenu is true; Room
		// closes, and Create's own calls pass false, so no menu is spawned.
		if ((CreateUI.savedCreateMode == CreateUI.CreateMode.World || CreateUI.savedCreateMode == CreateUI.CreateMode.WorldPack) && returnToMenu)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.editorMenuPrefab, base.transform.parent);
			// The one-second delay lets the UIMovement close play before the panel is destroyed.
			UnityEngine.Object.Destroy(base.gameObject, 1f);
		}
	}

	private IEnumerator CallRoomEditorSaveDelayed()
	{
		yield return new WaitForEndOfFrame();
		RoomEditor.instance.SaveRoomButton();
		yield break;
	}

	private IEnumerator CallRoomSettingsSaveDelayed()
	{
		yield return new WaitForEndOfFrame();
		RoomSettings.SaveSettingsToFile();
		yield break;
	}

	private static CreateUI instance;

	private Player player;

	private bool closing;

	[SerializeField]
	private GameObject roomEditorPrefab;

	[SerializeField]
	private GameObject editorMenuPrefab;

	/// <summary>
	/// A static enum field starts at 0, which is World, until Open sets it.
	/// </summary>
	private static CreateUI.CreateMode savedCreateMode;

	[SerializeField]
	private InputField newName;

	private static bool lastCreatedItemWasPack;

	public static Action CreatedAction;

	public enum CreateMode
	{
		/// <summary>
		/// With WorldPack at -1, World is 0 and Room is 1.
		/// </summary>
		WorldPack = -1,
		World,
		Room
	}
}
