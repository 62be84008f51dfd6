/*
 * Runs the room editor: it switches between an Edit mode (editor camera, editor UI, item
 * selection) and a Play mode (follow camera, Cinemachine brain, game UI), loads worlds and rooms
 * from the player's Custom folder, and saves, shares and screenshots packs. The enabled RoomEditor
 * publishes itself through the static instance, which the static LoadWorld, LoadRoom, CloseGuide
 * and CheckVoidLineActive all depend on. SetEditingMode changes cameras, UI and ItemManager state
 * together, and raises the static Pre/Post mode actions around the change. Entering Play records
 * the current world and room names, and ToggleEditingMode reloads those from disk when returning
 * to Edit. Guide-seen flags are read from PlayerPrefs on enable and written back only in
 * ExitEditor. A pack screenshot taken on entering Play waits in a static buffer until the next
 * SaveRoom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PolyMap;
using RSSystem;
using UITransitions;
using UnityEngine.Advertisements;
using Cinemachine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Rewired;
using Language;
using UnityEngine.SceneManagement;
using UnityEngine;
using UI = UnityEngine.UI;

public class RoomEditor : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so the static accessors and static loaders below
    /// only work while an editor is enabled.
    /// </summary>
    public static RoomEditor instance;

    [SerializeField] private GameObject cursorCanvas, voidCanvas, toastCanvas;

    /// <summary>
    /// Static, so the debounce survives scene reloads. ToggleEditingModeButton sets it to 0.25 and
    /// Update counts it down to zero; toggles are ignored while it is positive.
    /// </summary>
    private static float editingToggleCooldown = 0f;
    private static float editingToggleCooldownMax = 0.25f;

    private Rewired.Player player;

    public static Action PreEditModeActivatedAction;
    public static Action EditModeActivatedAction;
    public static Action PrePlayModeActivatedAction;
    public static Action PlayModeActivatedAction;
    public static Action ModeToggleAction;
    public static Action EditorExitAction;

    private Camera mainCamera;
    private FollowPlayer followPlayer;
    private EditorCamera editingCamera;
    private CinemachineBrain cinemachineBrain;

    [SerializeField] private GameObject roomEditorUI;
    [SerializeField] private GameObject roomSettingsUI;
    [SerializeField] private GameObject gameUIPrefab;
    [SerializeField] private GameObject touchControlUIPrefab;

    private GameObject touchControlUI;

    [SerializeField] private UI.Image toggleEditingButtonImage;
    [SerializeField] private Sprite playSprite, stopSprite;

    [SerializeField] private UI.Image shareButtonImage;
    [SerializeField] private SimpleScaleAnimation shareButtonScaleAnimation;
    [SerializeField] private Sprite shareSprite, warningSprite;

    [SerializeField] private UI.Toggle lockToGridToggle;

    [SerializeField] private UI.Text roomSetNameDisplay, roomNameDisplay, combinedNameDisplay;

    [SerializeField] private GameObject guideUIPrefab;
    [SerializeField] private GameObject mobileGuideUIPrefab;
    /// <summary>
    /// Static and shared by OpenGuide and CloseGuide. It stays non-null for the one second
    /// CloseGuideCoroutine waits, so OpenGuide cannot create a second guide during that time.
    /// </summary>
    private static GameObject guideUI;
    /// <summary>
    /// These flags mirror PlayerPrefs keys of the same names: they are loaded in OnEnable and saved
    /// only in ExitEditor.
    /// </summary>
    private static bool firstGuideViewDone = false;
    private static bool firstShapeGuideViewDone = false;
    private static bool firstEditGuideViewDone = false;
    private static bool firstDragOnTopGuideViewDone = false;
    private static bool firstButtonViewDone = false;
    private static bool firstProphetViewDone = false;

    [SerializeField] private GameObject packImageMenuUIPrefab;
    private GameObject packImageMenuUI;

    [SerializeField] private UITransitions.UIMovement unableToShareUIMovement;

    [SerializeField] private RectTransform closeButton;
    [SerializeField] private Transform roomInfoUI, guideButtonUI, shareButton, editorButtonsUI, editorToggleParentUI, selectorsUI, selectorsMaskUI, mobileModeUI, itemCostUI;

    [SerializeField] private LayerMask packScreenshotLayers;
    /// <summary>
    /// PNG bytes from TakeScreenshotForWorldPackCoroutine. SaveRoom consumes them as the pack
    /// feature image and resets this to null, and ExitEditor discards them.
    /// </summary>
    public static byte[] storedPackScreenshot;

    /// <summary>
    /// Read by ToggleEditingMode when returning to Edit. Cleared by OnEnable, ExitEditor and
    /// MoveCameraToSpawnpointDelayed.
    /// </summary>
    public static bool MoveCameraToSpawnpoint = false;

    /// <summary>
    /// Both names are captured from the title texts when Play starts, and ToggleEditingMode uses
    /// them to reload the same world and room on return to Edit.
    /// </summary>
    private string worldPlaytestStartedIn = "";
    private string roomPlaytestStartedIn = "";
    public enum EditorMode { Play, Edit }
    /// <summary>
    /// Static, so its value outlives the scene. ExitEditor leaves it at Play before loading the
    /// Game scene.
    /// </summary>
    public static EditorMode CurrentMode { get; private set; }

    /// <summary>
    /// These static wrappers dereference instance, so they throw a NullReferenceException while no
    /// RoomEditor is enabled.
    /// </summary>
    public static UI.Text RoomSetNameDisplay
    {
        get
        {
            return instance.roomSetNameDisplay;
        }
    }
    public static UI.Text RoomNameDisplay
    {
        get
        {
            return instance.roomNameDisplay;
        }
    }

    public static string WorldPlaytestStartedIn
    {
        set
        {
            instance.worldPlaytestStartedIn = value;
        }
    }

    public static string RoomPlaytestStartedIn
    {
        set
        {
            instance.roomPlaytestStartedIn = value;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        mobileModeUI.gameObject.SetActive(false);
        RichPresence.SetGenericState("Creating their own pack");
        // The player name is the second-to-last path segment. For example,
        // ".../Custom/PlayerA/WorldB" splits with "PlayerA" at Length - 2.
        string[] customFolderParsing = MapManager.PolyMapProjectFolder.Split(Path.DirectorySeparatorChar);
        string playerName = customFolderParsing[customFolderParsing.Length - 2];
        // Points the share button at the player's whole Custom folder, not at the single world
        // folder.
        shareButton.GetComponent<ShareRoomButton>().path = Path.Combine(Application.persistentDataPath, "Custom", playerName);
    }

    void OnEnable()
    {
        // Assigned before any other setup, so static calls made from subscribed events can reach
        // this editor.
        instance = this;

        // Camera.main must carry EditorCamera, FollowPlayer and CinemachineBrain. All three start
        // disabled until SetEditingMode turns on either the editor camera or the other two.
        mainCamera = Camera.main;
        editingCamera = mainCamera.GetComponent<EditorCamera>();
        followPlayer = mainCamera.GetComponent<FollowPlayer>();
        cinemachineBrain = mainCamera.GetComponent<CinemachineBrain>();

        //No inspector refs
        editingCamera.enabled = false;
        followPlayer.enabled = false;
        cinemachineBrain.enabled = false;

        MoveCameraToSpawnpoint = false;

        player = ReInput.players.GetPlayer(0);

        // These four subscriptions are removed one for one in OnDisable. Keep both lists in step,
        // or a disabled editor would still receive item events.
        ItemManager.ItemCreatedAction += OnItemCreated;
        ItemManager.ItemCreatedByUserAction += CheckForSingleInstanceItems;
        ItemManager.ItemCreatedByUserAction += EditorItemGuideHandle;
        ItemManager.ItemClipStatusUpdatedAction += OnItemClippingUpdated;

        // A missing key reads as 0, so on a first run every guide flag starts false.
        firstGuideViewDone = PlayerPrefs.GetInt("firstGuideViewDone") == 1;
        firstShapeGuideViewDone = PlayerPrefs.GetInt("firstShapeGuideViewDone") == 1;
        firstEditGuideViewDone = PlayerPrefs.GetInt("firstEditGuideViewDone") == 1;
        firstDragOnTopGuideViewDone = PlayerPrefs.GetInt("firstDragOnTopGuideViewDone") == 1;
        firstButtonViewDone = PlayerPrefs.GetInt("firstButtonViewDone") == 1;
        firstProphetViewDone = PlayerPrefs.GetInt("firstProphetViewDone") == 1;
    }

    void OnDisable()
    {
        ItemManager.ItemCreatedByUserAction -= CheckForSingleInstanceItems;
        ItemManager.ItemCreatedByUserAction -= EditorItemGuideHandle;
        ItemManager.ItemCreatedAction -= OnItemCreated;
        ItemManager.ItemClipStatusUpdatedAction -= OnItemClippingUpdated;
        // Cleared last, after unsubscribing, so no handler can run against a null instance.
        instance = null;
    }

    void Update()
    {
        if (roomEditorUI.activeSelf)
        {
            // Editing input is allowed only while the pointer is not over UI; the state argument
            // keeps ItemManager's cached state unchanged.
            ItemManager.SetEditingState(!EventSystem.current.IsPointerOverGameObject(), ItemManager.cachedState);
        }

        // The clamp keeps the cooldown within [0, 0.25]. For example, 0.1 minus a 0.2 frame gives
        // 0, not a negative value.
        if (editingToggleCooldown > 0f)
        {
            editingToggleCooldown = Mathf.Clamp(
                editingToggleCooldown - Time.deltaTime,
                0f,
                editingToggleCooldownMax);
        }

        if (cursorCanvas || !roomEditorUI)
        {
            // The Pause button toggles the mode only when a room is loaded (the room title is not
            // empty) and no text field has focus.
            if (player.GetButtonDown("Pause") && roomNameDisplay.text != "" && !Globals.IsAnyTextFieldSelected())
            {
                ToggleEditingModeButton();
            }
        }

        if (roomEditorUI.activeSelf)
        {
            // Only forces grid locking on here; turning it off happens through LockToGridToggle
            // when the toggle's event fires.
            if (lockToGridToggle.isOn)
            {
                ItemManager.lockingToGrid = true;
            }

            // Rebuilt every frame, so the combined title always follows the two separate name
            // texts.
            combinedNameDisplay.text = roomSetNameDisplay.text + " — " + roomNameDisplay.text;

            // Editing Mode Keyboard Shortcuts
            bool modifierHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);

            // Shortcuts work by invoking the onClick of scene buttons found by name. Renaming
            // those GameObjects breaks the matching shortcut with a null reference.
            if (!Globals.IsAnyTextFieldSelected())
            {
                if (modifierHeld)
                {
                    if (Input.GetKeyDown(KeyCode.N))
                    {
                        GameObject.Find("Create Room Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                    }

                    if (Input.GetKeyDown(KeyCode.L))
                    {
                        GameObject.Find("Load Room Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                    }

                    if (Input.GetKeyDown(KeyCode.S))
                    {
                        GameObject.Find("Save Room Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                    }

                    if (Input.GetKeyDown(KeyCode.Z)) // Undo
                    {
                        GameObject.Find("Undo Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                    }

                    if (Input.GetKeyDown(KeyCode.G)) // Toggles lock to grid
                    {
                        // Ctrl/Cmd+G flips the toggle's current value and then explicitly invokes
                        // its onValueChanged listeners with the new value.
                        bool newValue = !GameObject.Find("Lock-To-Grid Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn;
                        GameObject.Find("Lock-To-Grid Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = newValue;
                        GameObject.Find("Lock-To-Grid Toggle").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.Invoke(newValue);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Space)) //Toggles selector list
                {
                    GameObject.Find("Toggle Selector List Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                }
            }
        }
    }

    private void CheckForSingleInstanceItems(Item createdItem)
    {
        //If Checkpoint on map delete newly created checkpoint
        int tempID = createdItem.data.id;

        // Runs only for user-created items. When the new item has data id 18 and more than one
        // Checkpoint component exists in the scene, the newly created item is the one removed.
        if (tempID == 18 && GameObject.FindObjectsOfType(typeof(Checkpoint)).Length > 1)
        {
            ItemManager.DeleteItem(createdItem, false);
            RoomEditorToast.ShowToast("EDITOR_TOAST_ONLYONECHECKPOINT");
        }
    }

    public void ExitEditor()
    {
        // Teardown order: close the guide, force Edit so Pre-Edit listeners run, stop data
        // editing, reset room settings, then unload maps before the canvases are hidden.
        CloseGuide();
        MoveCameraToSpawnpoint = false;
        try
        {
            // A failure here is logged and then ignored, so the rest of the exit sequence still
            // runs.
            SetEditingMode(EditorMode.Edit);
        }
        catch (Exception e)
        {
            // In the case that editing mode was already 'Play' due to some other bug (Sometimes editing mode is 
            // set to 'Play' before exiting editor), this script will break - We don't want that to happen, so if that
            // happens, just catch the exception, print it and proceed.
            Debug.LogError(string.Format(
                "Failed to set editing mode to 'Edit' while exiting editor. Shouldn't matter. Ignoring and continuing. Reason for error: {0}", e));
        }

        DataEditor.StopEditingItem(true);

        RoomSettings.Reset();

        MapManager.UnloadAllPolymaps();

        ItemManager.AllowSelecting = false;
        editingCamera.enabled = false;
        cursorCanvas.SetActive(false);
        voidCanvas.SetActive(false);
        toastCanvas.SetActive(false);
        // Any exception from refreshing the clip indicator after the maps are unloaded is
        // swallowed, so the exit continues.
        try
        {
            ItemManager.UpdateClipIndicatorMesh();
            ItemManager.DrawClipIndicatorMesh();
        }
        catch { }
        
        ThemeSystem.ApplyTheme(11);

        Music.QueueTrack(7);

        // Raised after theme and music are set but before the title texts are cleared and the
        // scene loads.
        EditorExitAction?.Invoke();

        ListUI.currentWorldPack = "";
        roomSetNameDisplay.text = "";
        roomNameDisplay.text = "";

        CurrentMode = EditorMode.Play;
        // The only place the guide-seen flags are written back to PlayerPrefs; PlayerPrefs.Save
        // follows, before the scene change.
        PlayerPrefs.SetInt("firstGuideViewDone", firstGuideViewDone ? 1 : 0);
        PlayerPrefs.SetInt("firstShapeGuideViewDone", firstShapeGuideViewDone ? 1 : 0);
        PlayerPrefs.SetInt("firstEditGuideViewDone", firstEditGuideViewDone ? 1 : 0);
        PlayerPrefs.SetInt("firstDragOnTopGuideViewDone", firstDragOnTopGuideViewDone ? 1 : 0);
        PlayerPrefs.SetInt("firstButtonViewDone", firstButtonViewDone ? 1 : 0);
        PlayerPrefs.SetInt("firstProphetViewDone", firstProphetViewDone ? 1 : 0);
        // Any pack screenshot not yet saved is dropped, so it cannot leak into the next editor
        // session.
        storedPackScreenshot = null;
        PlayerPrefs.Save();

        // Loading the Game scene disables this object, which runs OnDisable and clears instance.
        SceneManager.LoadScene("Game");
    }

    public void ToggleEditingModeButton()
    {
        // Debounces both the button and the Pause key: one toggle per 0.25 seconds.
        if (editingToggleCooldown > 0f)
        {
            return;
        }

        ToggleEditingMode();

        editingToggleCooldown = editingToggleCooldownMax;
    }

    public void ToggleEditingMode()
    {
        // Going Play is a plain mode switch. Going back to Edit reloads the world and room from
        // disk, so changes made during play are not kept.
        if (CurrentMode == EditorMode.Edit)
        {
            SetEditingMode(EditorMode.Play);
        }
        else
        {
            ItemManager.DeselectAllItems();
            // The spawnpoint camera move is skipped during a share playtest.
            if (MoveCameraToSpawnpoint && !RoomEditorSharePlaytest.PlaytestActive)
            {
                instance.StartCoroutine(instance.MoveCameraToSpawnpointDelayed());
            }

            // Same second-to-last-segment rule as in Start, used to build the world path under
            // Custom.
            string[] customFolderParsing = MapManager.PolyMapProjectFolder.Split(Path.DirectorySeparatorChar);
            string playerName = customFolderParsing[customFolderParsing.Length - 2];

            // Playtest started at this room, not what we're currently in.
            string room = roomPlaytestStartedIn;

            // During a share playtest, failing item checks reload the last loaded room and rerun
            // the share flow, which then shows the blocking notification. Invalid progression
            // opens the fail UI. Otherwise the start world and room reload as normal.
            if (RoomEditorSharePlaytest.PlaytestActive)
            {
                if (ItemManager.AreChecksFailing())
                {
                    // Create temp path for last loaded room PolyMap
                    string lastLoadedRoom = string.Empty;
                    try
                    {
                        // Takes the last path segment as the room name; any parsing failure leaves
                        // it empty, which selects the world-then-room fallback.
                        string[] lastLoadedParsing = MapManager.LastLoadedPolyMapPath.Split(Path.DirectorySeparatorChar);
                        lastLoadedRoom = lastLoadedParsing[lastLoadedParsing.Length - 1];
                    }
                    catch { }

                    // Load the last room if we know which one it was
                    if (!string.IsNullOrEmpty(lastLoadedRoom))
                    {
                        // SharePackButton starts a coroutine, so its checks run a few frames after
                        // this reload.
                        LoadRoom(lastLoadedRoom);
                        SharePackButton();
                    }
                    else // Load world first then room
                    {
                        // LoadWorld first loads the world's starting room; LoadRoom then replaces
                        // it with the room where the playtest started.
                        LoadWorld(Path.Combine(Application.persistentDataPath, "Custom", playerName, worldPlaytestStartedIn));
                        LoadRoom(room);
                    }
                }
                else if (RoomEditorSharePlaytest.IsPackProgressionInvalid())
                {
                    // Show UI
                    RoomEditorSharePlaytest.OpenFailUI();

                    // Opens the fail UI and still restores the starting world and room, the same
                    // way the normal path does.
                    LoadWorld(Path.Combine(Application.persistentDataPath, "Custom", playerName, worldPlaytestStartedIn));
                    LoadRoom(room);
                }
                else
                {
                    // Load world and room as normal
                    LoadWorld(Path.Combine(Application.persistentDataPath, "Custom", playerName, worldPlaytestStartedIn));
                    LoadRoom(room);
                }
            }
            else
            {
                // Load world and room as normal
                LoadWorld(Path.Combine(Application.persistentDataPath, "Custom", playerName, worldPlaytestStartedIn));
                LoadRoom(room);
            }

            // Called after reloading, so assets left unused by the previous maps can be released.
            Resources.UnloadUnusedAssets();
        }
        ModeToggleAction?.Invoke();

        // Both directions end with an unrotated camera at z = -10, keeping x and y.
        Camera.main.transform.rotation = Quaternion.identity;
        Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -10f);

    }

    public void SetEditingMode(EditorMode mode)
    {
        // Pre-mode listeners run before CurrentMode changes. Their exceptions are swallowed so
        // that a failing listener cannot stop the switch.
        switch (mode)
        {
            case EditorMode.Play:
                try
                {
                    PrePlayModeActivatedAction?.Invoke();
                }
                catch { }
                break;
            case EditorMode.Edit:
                try
                {
                    PreEditModeActivatedAction?.Invoke();
                }
                catch { }
                break;
        }

        // Set between the two switches: Pre handlers still see the old mode, while post handlers
        // and everything below see the new one.
        CurrentMode = mode;

        switch (mode)
        {
            // Edit: only the editor camera drives the view, any spawned game canvas is destroyed,
            // and grid locking is reset to on.
            case (EditorMode.Edit):
                {
                    // Return to us, the beloved editor. 
                    editingCamera.enabled = true;
                    followPlayer.enabled = false;
                    cinemachineBrain.enabled = false;

                    //Hack: Delete leftover game ui
                    Destroy(GameObject.Find("Game Canvas(Clone)"));

                    roomEditorUI.SetActive(true);

                    ItemManager.SetEditingState(true, State.Editor);
                    // Assigning isOn here resets grid locking to on every time Edit is entered,
                    // whatever it was before Play.
                    lockToGridToggle.isOn = true;
                    if (toggleEditingButtonImage)
                    {
                        toggleEditingButtonImage.sprite = playSprite;
                        toggleEditingButtonImage.color = Color.white;
                    }

                    ItemManager.AllowSelecting = true;
                    EditModeActivatedAction?.Invoke();
                    Music.QueueTrack(15);
                    break;
                }
            // Play: follow camera and Cinemachine take over, and the current world and room titles
            // are recorded as the playtest start.
            case (EditorMode.Play):
                {
                    DataEditor.CloseEditor(true, true);

                    editingCamera.enabled = false;
                    followPlayer.enabled = true;
                    cinemachineBrain.enabled = true;
                    worldPlaytestStartedIn = roomSetNameDisplay.text;
                    roomPlaytestStartedIn = roomNameDisplay.text;

                    roomEditorUI.SetActive(false);
                    // A screenshot is taken only when the pack has no feature image yet. The 1.2
                    // second real-time delay lets the play view appear before the capture.
                    if (WorldPackSettings.CurrentWorldPackSettings.featureImage == string.Empty )
                    {
                        TakeScreenshotForWorldPack(1.2f);
                    }

                    // The game UI is parented beside this editor. Entering Edit later destroys it
                    // by its "Game Canvas(Clone)" name.
                    Instantiate(gameUIPrefab, transform.parent);

                    // Saves through SaveRoom, which does nothing during a share playtest, so a
                    // playtest never writes the room to disk.
                    SaveRoomButton();
                    ItemManager.SetEditingState(false, State.Play);

                    if (toggleEditingButtonImage)
                    {
                        toggleEditingButtonImage.sprite = stopSprite;
                    }

                    PlayModeActivatedAction?.Invoke();

                    ItemManager.AllowSelecting = false;
                    CanvasManager.SetRecoveryButton(null);
                    // Play uses the room's own music track; Edit queues a fixed track instead.
                    Music.QueueTrack(RoomSettings.CurrentRoomSettings.musicID);
                    break;
                }

        }
    }

    /// <summary>
    /// Clipping updates and item creation both just refresh the share button's warning look.
    /// </summary>
    private void OnItemClippingUpdated(bool itemsClipping)
    {
        UpdateShareButtonSprite();
    }

    private void OnItemCreated(Item item)
    {
        UpdateShareButtonSprite();
    }

    /// <summary>
    /// During a share playtest the toggle button shows the warning sprite in red when asked;
    /// otherwise it shows stop in Play and play in Edit, in white.
    /// </summary>
    public void UpdateToggleButtonSpriteWarning(bool showWarning)
    {
        if (RoomEditorSharePlaytest.PlaytestActive)
        {
            toggleEditingButtonImage.sprite = showWarning ? warningSprite : stopSprite;
            toggleEditingButtonImage.color = showWarning ? Color.red : Color.white;
        }
        else
        {
            toggleEditingButtonImage.sprite = CurrentMode == EditorMode.Play ? stopSprite : playSprite;
            toggleEditingButtonImage.color = Color.white;
        }
    }

    private void UpdateShareButtonSprite()
    {
        // The share button shows the warning state whenever ItemManager.AreChecksFailing reports
        // failing checks.
        bool showWarning = ItemManager.AreChecksFailing();

        shareButtonImage.sprite = showWarning ? warningSprite : shareSprite;
        shareButtonImage.color = showWarning ? Color.red : Color.white;
        shareButtonScaleAnimation.enabled = showWarning;
        // Unit scale is restored when the warning clears, after the scale animation is disabled.
        if (!showWarning)
        {
            shareButton.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// worldName may be a full path. ToggleEditingMode passes one, and the world title shows only
    /// its last segment.
    /// </summary>
    public static void LoadWorld(string worldName)
    {
        // MapManager.PolyMapProjectFolder is set first, because the player name parsed next and
        // the room loads below depend on it.
        MapManager.PolyMapProjectFolder = worldName;

        string[] customFolderParsing = MapManager.PolyMapProjectFolder.Split(Path.DirectorySeparatorChar);
        string playerName = customFolderParsing[customFolderParsing.Length - 2];

        // When worldName is rooted, Path.Combine discards the earlier parts, so this reads
        // worldName/settings.data.
        WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Custom", playerName, worldName, "settings.data")));
        instance.roomSetNameDisplay.text = worldName.Split(Path.DirectorySeparatorChar)[worldName.Split(Path.DirectorySeparatorChar).Length-1];
        // An empty starting room falls through to scanning the room folders.
        if(worldSettings.startingRoom != string.Empty)
        {
            // Try loading it, if that doesn't exist, then start a new starting room.
            try
			{ 
                // Only DirectoryNotFoundException triggers the fallback; any other exception from
                // LoadRoom propagates to the caller.
                LoadRoom(worldSettings.startingRoom);
            }
            catch(DirectoryNotFoundException dnf)
			{
                Debug.LogWarning(
                    $"World starting room '{worldSettings.startingRoom}' could not be found. Loading first room in directory and " +
                    $"setting that as the starting room.\nDirectoryNotFoundException: {dnf}");

                // Load the folder of the first directory we have.
                string newStartingRoom = new DirectoryInfo(Directory.GetDirectories(MapManager.PolyMapProjectFolder)[0]).Name;
                // The fallback takes the first subdirectory of the project folder (so at least one
                // room folder is expected), loads it and records it as the new starting room.
                LoadRoom(newStartingRoom);
                WorldSettings.SetStartingRoom(newStartingRoom);
			}
        }
        else
        {
            // no starting room found, default to first available room
            foreach (var roomPath in Directory.GetDirectories(MapManager.PolyMapProjectFolder))
            {
                // Only folders that contain a settings.data count as rooms. If none do, no room is
                // loaded.
                if (File.Exists(Path.Combine(roomPath, "settings.data")))
                {
                    LoadRoom(roomPath);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// roomName may be a bare folder name or a full path; the title shows only its last segment
    /// either way.
    /// </summary>
    public static void LoadRoom(string roomName)
    {
        string defaultRoomPath = MapManager.LastLoadedPolyMapPath;

        MapManager.UnloadAllPolymaps();
        // All polymaps are unloaded first, so only this room stays in the scene.
        MapManager.LoadPolyMap(roomName, State.Editor, false);
        instance.roomNameDisplay.text = roomName.Split(Path.DirectorySeparatorChar)[roomName.Split(Path.DirectorySeparatorChar).Length-1];

        ItemManager.SetEditingState(false, State.Editor);
        // Edit mode is set now and again two frames later in LoadRoomEditStateSetDelayed, which
        // reapplies the edit state after the load settles.
        instance.SetEditingMode(EditorMode.Edit);

        instance.cursorCanvas.SetActive(true);
        instance.toastCanvas.SetActive(true);

        CheckVoidLineActive();

        // Opens the guide the first time the editor is used
        if(!firstGuideViewDone)
        {
            instance.OpenGuide();
        }

        Door.UpdateAvailableDropdownOptions();
        // Both coroutines run on instance, so a LoadRoom call made from static code still needs an
        // enabled editor.
        instance.StartCoroutine(instance.LoadRoomEditStateSetDelayed());
        instance.StartCoroutine(instance.MoveCameraToSpawnpointDelayed());

        // If there's no Spawnpoint, then add one
        if (GameObject.Find("Spawnpoint(Clone)") == null && ItemManager.cachedState == State.Editor)
        { 
            // Adds item id 3 only when no "Spawnpoint(Clone)" object is found and ItemManager is
            // in the Editor state.
            ItemManager.instance.CreateNewItemButton(3);
        }

        // Center the camera around the spawnpoint if there's one present in the map
        if(GameObject.Find("Spawnpoint(Clone)") != null)
        {
            // The camera is centered on the spawnpoint right away; MoveCameraToSpawnpointDelayed
            // then places it one unit higher two frames later.
            Vector3 newPos = GameObject.Find("Spawnpoint(Clone)").transform.position;
            newPos.z = Camera.main.transform.position.z;
            Camera.main.transform.position = newPos;
        }
    }

    /// <summary>
    /// Two end-of-frame waits before reapplying the Editor state and Edit mode, the same steps
    /// LoadRoom performs immediately.
    /// </summary>
    IEnumerator LoadRoomEditStateSetDelayed()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ItemManager.SetEditingState(false, State.Editor);
        instance.SetEditingMode(EditorMode.Edit);
    }

    IEnumerator MoveCameraToSpawnpointDelayed()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        GameObject spawnpoint = GameObject.Find("Spawnpoint(Clone)");
        if (spawnpoint != null)
        {
            // Keeps the editor camera's z and puts its view one unit above the spawnpoint. For
            // example, a spawnpoint at (4, 2) gives a camera at (4, 3, z).
            instance.editingCamera.transform.position = new Vector3(
                spawnpoint.transform.position.x,
                spawnpoint.transform.position.y + 1f,
                instance.editingCamera.transform.position.z);
        }

        // Clears the request flag even when no spawnpoint exists, then refreshes the void line for
        // the current mode.
        MoveCameraToSpawnpoint = false;
        CheckVoidLineActive();
    }

    public static void CheckVoidLineActive()
    {
        // Static and callable while no editor is enabled; in that case it does nothing.
        if(!instance)
        {
            return;
        }
        // The void canvas is shown only in Edit mode.
        instance.voidCanvas.SetActive(CurrentMode == EditorMode.Edit);
    }

    public void LockToGridToggle()
    {
        // The grid-lock toggle's handler copies isOn into ItemManager and announces the new state
        // with a toast.
        ItemManager.lockingToGrid = lockToGridToggle.isOn;
        ShowLockToGridToggleToast();
    }

    private void ShowLockToGridToggleToast()
    {
        if (lockToGridToggle.isOn)
        {
            RoomEditorToast.ShowToast("EDITOR_TOAST_LOCKTOGRIDTOGGLEON");
        }
        else
        {
            RoomEditorToast.ShowToast("EDITOR_TOAST_LOCKTOGRIDTOGGLEOFF");
        }
    }

    private void ShowItemClippingNotification(int clipCount)
    {
        string message = string.Empty;
        if (clipCount == 1)
        {
            // The item's display name is read by reflection from the language object's ITEM_<id>
            // field. For example, id 23 reads field ITEM_23.
            string brokenItem = (string)ItemLanguage.CurrentLanguage.GetType().GetField(string.Format("ITEM_{0}", ItemManager.GetClippingItems()[0].data.id)).GetValue(ItemLanguage.CurrentLanguage);
            message = UILanguage.CurrentLanguage.EDITOR_UNABLETOSHARE_STUCKINWALL_MESSAGE_SINGULAR + " " + brokenItem;
        }
        else
        {
            // The plural text has its %AMOUNT% placeholder replaced. For example, 3 clipping items
            // puts "3" into the message.
            message = (string)UILanguage.CurrentLanguage.GetType().GetField("EDITOR_UNABLETOSHARE_STUCKINWALL_MESSAGE_MULTIPLE").GetValue(UILanguage.CurrentLanguage);
            message = message.Replace("%AMOUNT%", clipCount.ToString());
        }

        // The panel is laid out by child index: child 2 is the message text and child 3 is the fix
        // button.
        UI.Button fixButton = unableToShareUIMovement.transform.GetChild(3).GetComponent<UI.Button>();
        fixButton.gameObject.SetActive(true);
        // The fix button moves the main camera to the first clipping item, keeping z. Errors, such
        // as having no clipping items, are swallowed, and the panel closes and removes the
        // listener either way.
        fixButton.onClick.AddListener(delegate ()
        {
            try 
            { 
                Vector3 newPos = ItemManager.GetClippingItems()[0].transform.position;
                newPos.z = mainCamera.transform.position.z;
                mainCamera.transform.position = newPos;
            } 
            catch { }
            unableToShareUIMovement.Close(false,false);
            fixButton.onClick.RemoveAllListeners();
        });
        unableToShareUIMovement.transform.GetChild(2).GetComponent<UI.Text>().text = message;

        unableToShareUIMovement.Open(false, false);
    }

    private void ShowMaxItemCostExceededNotification()
    {
        string message = UILanguage.CurrentLanguage.EDITOR_UNABLETOSHARE_ITEMMAXCOSTEXCEEDED;
        // The fix button is hidden because this message has no item to jump to.
        unableToShareUIMovement.transform.GetChild(3).gameObject.SetActive(false);
        
        unableToShareUIMovement.transform.GetChild(2).GetComponent<UI.Text>().text = message;

        unableToShareUIMovement.Open(false, false);
    }

    public void SharePackButton()
    {
        StartCoroutine(SharePackButtonCoroutine());
    }

    IEnumerator SharePackButtonCoroutine()
    {
        // The checks run three end-of-frame waits after the call.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Checks go in order: clipping first, then maximum item cost. ShareRoomButton.Share runs
        // only when both pass.
        if (ItemManager.AreItemsClipping())
        {
            ShowItemClippingNotification(ItemManager.GetClippingItemCount());
        }
        else if (ItemManager.IsMaximumItemCostExceeded())
        {
            //Show Item Max Cost Exceeded Notification
            ShowMaxItemCostExceededNotification();
        }
        else
        {
            shareButton.GetComponent<ShareRoomButton>().Share();
        }
    }

    public void SaveRoomButton()
    {
        // Saves under the room name stored in RoomSettings, not the title text.
        SaveRoom(RSSystem.RoomSettings.CurrentRoomSettings.roomName);
    }

    private void SaveRoom(string roomName)
    {
        // Nothing is saved during a share playtest, including any pending pack screenshot.
        if (RoomEditorSharePlaytest.PlaytestActive)
            return;

        // A pending screenshot is shrunk, stored as a base64 feature image, and cleared, so it is
        // used only once.
        if (storedPackScreenshot != null)
        {
            ResizeStoredPackScreenshot();
            WorldPackSettings.SetFeatureImage(Convert.ToBase64String(storedPackScreenshot));
            storedPackScreenshot = null;
        }

        // Door dropdown options are refreshed after the save, so they can include the room just
        // saved.
        MapManager.SavePolyMap(roomName);
        Door.UpdateAvailableDropdownOptions();
        RoomEditorToast.ShowToast("EDITOR_TOAST_ROOMSAVED");
    }

    public void OpenRoomSettings()
    {
        // UpdateDataToUI runs after Open, filling the settings panel with the current values.
        roomSettingsUI.GetComponent<UITransitions.UIMovement>().Open();
        RSSystem.RoomSettingsUI.UpdateDataToUI();
    }

    public void OpenGuide()
    {
        // Only one guide exists at a time; calling this while one is open does nothing, but still
        // counts as seen.
        if (guideUI == null)
        {
            guideUI = Instantiate(guideUIPrefab);
            guideUI.GetComponent<UITransitions.UIMovement>().OpenButton();
            firstGuideViewDone = true;
        }
    }
    public static void CloseGuide()
    {
        // Static entry point; it starts the coroutine on instance and does nothing when no guide
        // exists.
        if (guideUI != null)
        {
            instance.StartCoroutine(instance.CloseGuideCoroutine());
        }
    }

    public IEnumerator CloseGuideCoroutine()
    {
        guideUI.GetComponent<UITransitions.UIMovement>().CloseButton();
        // The guide is destroyed one second after CloseButton is called; the static reference is
        // not nulled here.
        yield return new WaitForSeconds(1);
        Destroy(guideUI);
    }

    public void CreateNewItemButton(int id)
    {
        ItemManager.instance.CreateNewItemButton(id);
    }

    /// <summary>
    /// Every check is independent, so one new item can fire several of them. The guide then opens
    /// once, and the last page set wins, and every flag that matched is marked seen.
    /// </summary>
    void EditorItemGuideHandle(Item item)
    {
        //If the player hasn't seen the basic editing controls
        if (!firstEditGuideViewDone && item.EditingAllowed)
        {
            OpenGuide();
            Guide.StaticSetPage(2); // Basic Editor Mode Controls
            firstEditGuideViewDone = true;
        }

        //If player hasn't seen shape tutorial and placed on is a shape
        if (!firstShapeGuideViewDone && item.GetComponent<Shape>() != null)
        {
            OpenGuide();
            Guide.StaticSetPage(1); // Shapes
            firstShapeGuideViewDone = true;
        }

        // Any item whose data id is in this list triggers the page 4 guide once.
        List<int> dragOnTopIDs = new List<int>() { 25, 7, 37, 57 };

        //If player hasn't discovered "you can drag things on top of other things" and item is in array above
        if (!firstDragOnTopGuideViewDone && dragOnTopIDs.Contains(item.data.id))
        {
            OpenGuide();
            Guide.StaticSetPage(4); // Items on Items
            firstDragOnTopGuideViewDone = true;
        }

        // Data ids 23 and 12 each open their own guide page once.
        if (!firstButtonViewDone && item.data.id == 23)
        {
            OpenGuide();
            Guide.StaticSetPage(5); // Buttons
            firstButtonViewDone = true;
        }

        if (!firstProphetViewDone && item.data.id == 12)
        {
            OpenGuide();
            Guide.StaticSetPage(3);
            firstProphetViewDone = true;
        }
    }

    public void SpawnPackImageMenu()
    {
        // Each call instantiates a new menu and overwrites the reference to the previous one.
        packImageMenuUI = Instantiate(packImageMenuUIPrefab);
    }

    /// <summary>
    /// Takes a screenshot of the map area and stores as PNG into storedPackScreenshot. storedPackScreenshot is saved later in SaveRoom().
    /// </summary>
    public void TakeScreenshotForWorldPack(float delay)
    {
        StartCoroutine(TakeScreenshotForWorldPackCoroutine(delay));
    }

    IEnumerator TakeScreenshotForWorldPackCoroutine(float delay)
    {
        // WaitForSecondsRealtime is used, so the delay runs even when the game's time scale is
        // paused.
        if (delay > 0f)
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        yield return new WaitForEndOfFrame();

        // The camera is rendered once with only the screenshot layers, read back, and then
        // restored and rendered again with its original mask.
        int cachedCullingMask = mainCamera.cullingMask;
        mainCamera.cullingMask = packScreenshotLayers;
        mainCamera.Render();

        // Crop a little off the sides of the screenshot
        int blackBarWidth = Screen.width / 4;
        // Cuts a quarter of the width and keeps 16:9. For example, 1920x1080 gives a width of 1440
        // and a height of (1440/16)*9 = 810, read from x = 240, y = 135.
        int newWidth = Screen.width - blackBarWidth;
        int newHeight = (newWidth / 16) * 9;

        // RGB24 with no mipmaps and a linear color space; there is no alpha in the result.
        Texture2D tex = new Texture2D(newWidth, newHeight, TextureFormat.RGB24, false, true);
        
        // Read from center of screen, crop
        tex.ReadPixels(new Rect((Screen.width / 2) - (newWidth / 2), (Screen.height / 2) - (newHeight / 2), newWidth, newHeight), 0, 0);
        mainCamera.cullingMask = cachedCullingMask;
        mainCamera.Render();
        tex.Apply();

        // The PNG bytes wait in the static buffer until SaveRoom resizes and stores them.
        storedPackScreenshot = tex.EncodeToPNG();
        Destroy(tex);
    }

    public void ResizeStoredPackScreenshot()
    {
        // The 2x2 size is only a starting point; LoadImage resizes the texture to the PNG's real
        // dimensions.
        Texture2D texScreenshot = new Texture2D(2, 2);
        texScreenshot.LoadImage(storedPackScreenshot);

        // Every stored pack image ends up 854x480, whatever the capture size.
        int newWidth = 854;
        int newHeight = 480;

        RenderTexture rt = new RenderTexture(new RenderTextureDescriptor(newWidth, newHeight));
        // The active render texture is swapped so ReadPixels reads from rt; it is restored before
        // encoding.
        RenderTexture backupRT = RenderTexture.active;
        RenderTexture.active = rt;

        // Blit scales the full screenshot into 854x480 without cropping, so the aspect ratio
        // changes if the source is not 16:9.
        Graphics.Blit(texScreenshot, rt);

        Texture2D texScreenshotLowRes = new Texture2D(newWidth, newHeight);
        texScreenshotLowRes.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        texScreenshotLowRes.Apply();

        // All three temporary objects are destroyed after encoding, leaving only the PNG bytes in
        // storedPackScreenshot.
        RenderTexture.active = backupRT;
        storedPackScreenshot = texScreenshotLowRes.EncodeToPNG();
        Destroy(texScreenshot);
        Destroy(texScreenshotLowRes);
        Destroy(rt);
    }
}
