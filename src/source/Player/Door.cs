using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Door that loads another room or world when the player walks in.
/// </summary>
[DataEditorComponent("EDITOR_DATAEDITOR_DOOR_TITLE")]
public class Door : MonoBehaviour
{
	public struct Destination
	{
		public string guid;
		public string name;
		public string path;

		public bool isWorld;
	}

	public static Action GameEndReachedAction;

	public static Action CommunityPackCompletedAction;

	public static Action DoorActivatedAction;

	public static Action NPCReachedDoorAction;
	
    /// <summary>
    /// Counts the custom worlds completed by the player in this session.
    /// </summary>
    public static int completedCustomWorldCounter = 0;
	
	// --- Instance ---

	[PolyMap.IgnoreWhenSaving]
	public static string[] roomToLoad_Options;

	[PolyMap.IgnoreWhenSaving]
	public static string[] roomToLoad_DisplayValues;
	
	[DataEditorStringDropdown("EDITOR_DATAEDITOR_DOOR_DROPDOWN_CONNECTEDTO"), DataEditorConditional("endPack", false)]
	public string roomToLoad = "";

	[DataEditorToggle("EDITOR_DATAEDITOR_DOOR_ENDPACK_TOGGLE_LABEL")]
	public bool endPack = false;
	
	public Action<string> LoadNextRoomAction;
	public static Action LoadNextWorldAction;
	
	private bool loaded = false;

	void OnEnable()
	{
		StartCoroutine(SetupCoroutine());
	}

	void OnDisable()
	{
		if (GameObject.Find("Cat"))
		{
			GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowMovement = true;
		}
	}

	private void OnTriggerEnter2D(Collider2D c)
	{
		if (loaded)
			return;

		if (c.gameObject.CompareTag("Untagged"))
		{
			if (c.gameObject.GetComponentInParent<Cat.NPCPathfinder>())
			{
				NPCReachedDoorAction?.Invoke();
			}
		}

		if (c.gameObject.tag == "Player" || (c.gameObject.name == "Cat Ice Block(Clone)" && c.GetComponent<IceBlock>().playerControlling))
		{
			if (c.gameObject.tag == "Player" && c.gameObject.GetComponentInParent<Cat.NPCPathfinder>())
			{
				return;
			}

			if (roomToLoad != string.Empty)
			{
				DoorActivatedAction?.Invoke();

				// Initiating switching process
				StartCoroutine(UseDoor());
			}
			else
			{
				// Cat has completed the level
				GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().DestroyCat();

				DoorActivatedAction?.Invoke();

                if (!GameObject.Find("Room Editor Canvas(Clone)"))
                {
                    completedCustomWorldCounter++;
                }
				
                if (!RoomEditorSharePlaytest.PlaytestActive)
                {
                    // Show the community pack completed screen.
                    CommunityPackCompleteScreen.ShowScreen();
                }
				
				CommunityPackCompletedAction?.Invoke();

				// Destroy self
				Destroy(this);
			}
			
			loaded = true;
		}
	}

	private IEnumerator SetupCoroutine()
	{
		yield return new WaitForEndOfFrame();

		// Update dropdown options and auto-select field
		if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Play)
		{
			UpdateDestinationGUIDToName();
		}
		else
		{
			UpdateAvailableDropdownOptions();

			if (roomToLoad == string.Empty)
			{
				yield return new WaitForEndOfFrame();

				string[] progression = ProgressionArrayGenerator.GetWorldProgressionArray(PolyMap.MapManager.PolyMapProjectFolder);
				if (progression[progression.Length - 1] == RSSystem.RoomSettings.CurrentRoomSettings.roomGUID)
				{
					endPack = true;
				}
				else
				{
					SetDefaultDestination();
				}
			}
			else
			{
				// Update dropdown display values with new room name (if any)
				bool roomToLoadIsGUID = Guid.TryParse(roomToLoad, out _);
				if (!roomToLoadIsGUID)
				{
					UpdateDestinationNameToGUID();
				}
			}
		}
	}

	private static Destination[] GetPossibleDestinations()
	{
		List<Destination> destinations = new List<Destination>();

		// Search for rooms within the current world
		string parentFolder = Path.Combine(Application.persistentDataPath, PolyMap.MapManager.PolyMapProjectFolder);
		foreach (string subdir in Directory.GetDirectories(parentFolder))
		{
			string settingsPath = Path.Combine(subdir, "settings.data");
			if (File.Exists(settingsPath))
			{
				// Load room name from file
				RSSystem.RoomSettings.Settings settings = JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(File.ReadAllText(settingsPath));

				destinations.Add(new Destination() { guid = settings.roomGUID, name = settings.roomName, path = subdir, isWorld = false });
			}
		}

		// Search for worlds within the current room set
		parentFolder = new DirectoryInfo(parentFolder).Parent.FullName;
		foreach (string subdir in Directory.GetDirectories(parentFolder))
		{
			string settingsPath = Path.Combine(subdir, "settings.data");
			if (File.Exists(settingsPath))
			{
				// Load world name from file
				WorldSettings.Settings settings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(settingsPath));

				destinations.Add(new Destination() { guid = settings.worldGUID, name = settings.worldName, path = subdir, isWorld = true });
			}
		}

		return destinations.ToArray();
	}

	private void SetDefaultDestination()
	{
		// Select the first room in the current world
		Destination firstDestination = GetPossibleDestinations()[0];
		roomToLoad = firstDestination.guid;
	}

	public static void UpdateAvailableDropdownOptions()
	{
		// Add the guid of the room and rooms display name to the room select dropdown options.
		List<string> guids = new List<string>();
		List<string> displayValues = new List<string>();
		foreach (var d in GetPossibleDestinations())
		{
			guids.Add(d.guid);
			displayValues.Add(d.name);
		}

		roomToLoad_Options = guids.ToArray();
		roomToLoad_DisplayValues = displayValues.ToArray();
	}

	/// <summary>
	/// Convert the roomToLoad value (saved as a room name) to the GUID of that room.
	/// </summary>
	private void UpdateDestinationNameToGUID()
	{
		string originalValue = roomToLoad;

		// Search for the room within this world.
		foreach (var d in GetPossibleDestinations())
		{
			if (d.isWorld)
			{
				if (d.name == "!" + originalValue)
				{
					roomToLoad = d.guid;
				}
			}
			else
			{
				if (d.name == originalValue)
				{
					roomToLoad = d.guid;
				}
			}
		}
	}

	/// <summary>
	/// Convert the roomToLoad value (saved as a room guid) to the name of that room.
	/// </summary>
	private void UpdateDestinationGUIDToName()
	{
		bool roomToLoadIsGUID = Guid.TryParse(roomToLoad, out _);
		if (!roomToLoadIsGUID)
		{
			return;
		}

		if (endPack)
		{
			roomToLoad = "";
		}

		string originalValue = roomToLoad;

		// Search for the room within this world.
		foreach (var d in GetPossibleDestinations())
		{
			if (d.guid == originalValue)
			{
				if (d.isWorld)
				{
					roomToLoad = "!" + d.name;
				}
				else
				{
					roomToLoad = d.name;
				}
			}
		}
	}
	
	private IEnumerator UseDoor()
	{
		// Convert inspector value to the room name if needed
		bool roomToLoadIsGUID = Guid.TryParse(roomToLoad, out _);
		if (roomToLoadIsGUID)
		{
			UpdateDestinationGUIDToName();
		}
		
		// Rebuild path and check if room exists
		if (!PolyMap.MapManager.PolyMapProjectFolder.Contains("Official Maps"))
		{
			if (roomToLoad.Length > 0)
			{
				if (roomToLoad[0] != '!')
				{
					string path = Path.Combine(Application.persistentDataPath, PolyMap.MapManager.PolyMapProjectFolder, roomToLoad);
					if (!Directory.Exists(path))
					{
						Debug.LogError("[Door] Couldn't find a room with the name of: '" + roomToLoad + "' in this room set. Not loading room.");

						// Cat has completed the level
						if (!GameObject.Find("Room Editor Canvas(Clone)"))
						{
							Debug.LogWarning("[Door] Activating failsafe.");
							GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().DestroyCat();

							completedCustomWorldCounter++;

							if (!RoomEditorSharePlaytest.PlaytestActive)
							{
								// Show the community pack completed screen.
								CommunityPackCompleteScreen.ShowScreen();
							}

							CommunityPackCompletedAction?.Invoke();
						}

						// Destroy self
						Destroy(this);

						yield break;
					}
				}
			}
		}

		string currentWorldGUID = WorldSettings.CurrentWorldSettings.worldGUID;
		string currentRoomGUID = RSSystem.RoomSettings.CurrentRoomSettings.roomGUID;
		int indexOfThisRoom = WorldSettings.CurrentWorldSettings.roomProgression.IndexOf(currentRoomGUID);
		if (indexOfThisRoom <= -1)
		{
			Debug.LogError("[Door] Couldn't find index of room '" + currentRoomGUID + "' in world '" + currentWorldGUID + "'. Not updating progress.");
		}

		Camera.main.GetComponent<FollowPlayer>().StartRoomSwitchAnimation(gameObject);

		GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().CheckpointPassed = false;
		GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowMovement = false;
		yield return new WaitForSeconds(0.5f);

		// Do room switch when the door is closed
		RoomEditor.MoveCameraToSpawnpoint = true;

		// Custom method cause it needs to happen before the room unloads
		LoadNextRoomAction?.Invoke(roomToLoad);

		// Unload room
		PolyMap.MapManager.UnloadPolyMap(transform.root.gameObject);

		// Unload all unused assets
		Resources.UnloadUnusedAssets();
		
		if (roomToLoad == "!CREDITS")
		{
			// Unlock the correct achievement
			string officialMapsPath = Path.Combine(Application.temporaryCachePath, "Official Maps");
			if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 12") && PolyMap.MapManager.PolyMapProjectFolder.Contains(officialMapsPath))
			{
				ProgressionSystem.ReportRoomDone(currentWorldGUID, indexOfThisRoom + 1);
				ProgressionSystem.UnlockProgressionAchievement(12);
			}

			// Load the credits
			if (SpeedrunMode.Active)
				AdManager.ShowAd();
			else
				SceneManager.LoadScene("Credits");

			GameEndReachedAction?.Invoke();
		}
		else if (roomToLoad[0] == '!')
		{
			// Get the world name by ignoring the first character
			string worldGuid = roomToLoad.Remove(0, 1);

			// Load as new world
			// Rebuild path
			string path = Path.Combine(Application.temporaryCachePath, "Official Maps", worldGuid);
			string projectFolder = PolyMap.MapManager.PolyMapProjectFolder;
			string[] projectFolderParts = projectFolder.Split(Path.DirectorySeparatorChar);
			string pathCustomWorld = Path.Combine(projectFolder.Remove(projectFolder.Length - projectFolderParts[projectFolderParts.Length - 1].Length), worldGuid);
			string firstRoomPath = "";

			WorldSettings.Settings settings;
			if (PolyMap.MapManager.PolyMapProjectFolder.Contains(Path.Combine(Application.temporaryCachePath, "Official Maps")) && Directory.Exists(path) && File.Exists(Path.Combine(path, "settings.data")))
			{
				LoadNextWorldAction?.Invoke();

				// Unlock the correct achievement
				if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 10"))
					ProgressionSystem.UnlockProgressionAchievement(10);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 11"))
					ProgressionSystem.UnlockProgressionAchievement(11);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 12"))
					ProgressionSystem.UnlockProgressionAchievement(12);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 1"))
					ProgressionSystem.UnlockProgressionAchievement(1);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 2"))
					ProgressionSystem.UnlockProgressionAchievement(2);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 3"))
					ProgressionSystem.UnlockProgressionAchievement(3);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 4"))
					ProgressionSystem.UnlockProgressionAchievement(4);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 5"))
					ProgressionSystem.UnlockProgressionAchievement(5);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 6"))
					ProgressionSystem.UnlockProgressionAchievement(6);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 7"))
					ProgressionSystem.UnlockProgressionAchievement(7);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 8"))
					ProgressionSystem.UnlockProgressionAchievement(8);
				else if (PolyMap.MapManager.PolyMapProjectFolder.Contains("World 9"))
					ProgressionSystem.UnlockProgressionAchievement(9);

				PolyMap.MapManager.PolyMapProjectFolder = path;
				settings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(path, "settings.data")));
				firstRoomPath = Path.Combine(path, settings.startingRoom);
			}
			else if (Directory.Exists(pathCustomWorld) && File.Exists(Path.Combine(pathCustomWorld, "settings.data")))
			{
				PolyMap.MapManager.PolyMapProjectFolder = pathCustomWorld;
				settings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(pathCustomWorld, "settings.data")));
				firstRoomPath = Path.Combine(pathCustomWorld, settings.startingRoom);
			}
			else
			{
				Debug.LogError("[Door] Couldn't find a world with the name of: '" + worldGuid + "'. Not loading world.");
				Destroy(this);
				yield break; // Failsafe for if the world wasn't found
			}

			if (SpeedrunMode.Active == false || (SpeedrunMode.Active && SpeedrunMode.FullPackRun))
            {
                ProgressionSystem.ReportRoomDone(currentWorldGUID, indexOfThisRoom + 1);
                PolyMap.MapManager.LoadPolyMap(firstRoomPath, PolyMap.State.Play, true);
            }
		}
		else
		{
			// Load as new room
			bool loadedCorrectly = PolyMap.MapManager.LoadPolyMap(roomToLoad, PolyMap.State.Play, false);

			if (!loadedCorrectly)
			{
				Debug.LogError("[Door] Couldn't find a room with the name of: '" + roomToLoad + "' in this room set. Not loading room.");

				// Destroy self
				Destroy(this);

				yield break; // Failsafe for if the room wasn't found
			}

			// Report progression
			ProgressionSystem.ReportRoomDone(currentWorldGUID, indexOfThisRoom + 1);
		}
	}
}
