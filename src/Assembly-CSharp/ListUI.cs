/*
 * Builds and runs a menu that lists rooms, worlds, local world packs or imported community packs,
 * read from folders under the persistent data path. Open picks a root folder for the ListMode,
 * then filters its subfolders into the static listItems and sorts packs by write time. CreateList
 * then sizes the scroll content, and a coroutine spawns a button for each item: rooms and worlds
 * go in a grid, packs go in a horizontal row. Open sets savedListMode, and CreateList,
 * CreateButton and Close all read it to choose layout, navigation and where the menu returns. Pack
 * buttons decode feature images into textures and sprites, and Close destroys them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Rewired;

/// <summary>
/// The static members all route through instance, so Open, Close and the scroll helpers need a live
/// instance whose Awake has already run.
/// </summary>
public class ListUI : MonoBehaviour {
    /// <summary>
    /// Set in Awake, and every static method dereferences it.
    /// </summary>
    public static ListUI instance;
    /// <summary>
    /// Rewired player 0, polled in Update for the UICancel action.
    /// </summary>
    private Player player;
    /// <summary>
    /// These objects are shown in the room and world grid layouts and hidden by CreateList for pack
    /// rows.
    /// </summary>
    [SerializeField]
    private List<GameObject> decorations = new List<GameObject>();
    /// 
    /// The y position the button parent needs to be at so that the first button is in the right place. 
    /// In reality, this is just the y position of the first button; the parent is placed relative to that.
    /// 
    private float verticalButtonStartPosition = 145;
    /// <summary>
    /// How much vertical displacement there is between each button.
    /// </summary>
    private float verticalButtonDisplacement = 160;
    /// <summary>
    /// How much horizontal displacement there is between each pack button.
    /// </summary>
    private float packHorizontalButtonDisplacement = 580;
    /// <summary>
    /// CloseButton sets this latch so repeated cancel presses call Close only once; it is never
    /// reset, because Close always schedules this object's destruction.
    /// </summary>
    private bool closing = false;

    /// <summary>
    /// Save the mode the list is in so that the creator doesn't need to be told when to close the list.
    /// </summary>
    public static ListMode savedListMode;
    public static string currentWorldPack = "";

    /// <summary>
    /// The explicit values give WorldPack -1, World 0, Room 1 and CommunityWorldPack 2, and
    /// OpenButton casts raw ints using this mapping.
    /// </summary>
    public enum ListMode { WorldPack = -1, World, Room, CommunityWorldPack }

    /// <summary>
    /// SetPackButtonData makes textures and sprites from pack feature images and stores them here
    /// so Close can destroy them, because destroying a button does not free them.
    /// </summary>
    private static List<Texture> packTextures = new List<Texture>();
    private static List<Sprite> packSprites = new List<Sprite>();

    /// <summary>
    /// Open fills this list and CreateButtonsCoroutine reads it; CreateButton also checks its Count
    /// to decide star removal. It is static, so every Open clears it first.
    /// </summary>
    private static List<ListItem> listItems = new List<ListItem>();
    [SerializeField]
    private GameObject loadingIndicator;

    /// <summary>
    /// Both pack modes use this prefab, and CreateButton and SetPackButtonData reach its texts,
    /// image, controls and badge by fixed child indices, so reordering the prefab breaks them.
    /// </summary>
    [SerializeField]
    private GameObject packButtonPrefab;
    [SerializeField]
    private GameObject buttonPrefab;
    [SerializeField]
    private GameObject buttonsParent;
    [SerializeField]
    private RectTransform buttonsParentRectTransform;
    [SerializeField]
    private ScrollRect buttonScrollRect;

    [SerializeField]
    private AnimationCurve scrollCurve;

    [SerializeField]
    private GameObject inboxOpenButton;
    [SerializeField]
    private GameObject inboxOpenButtonAndroid;
    [SerializeField]
    private GameObject workshopOpenButton;

    /// <summary>
    /// X positions of the grid columns; its Count is how many buttons fill a row before
    /// CreateButton wraps to the next row.
    /// </summary>
    [SerializeField]
    private List<float> horizontalButtonPositions;

    [SerializeField]
    private GameObject editorMenuPrefab;
    [SerializeField]
    private GameObject levelSelectPrefab;

    /// <summary>
    /// Registers the shared instance, hides the loading indicator and creates the Custom folder if
    /// needed. World and WorldPack modes list from that folder, and Open shows nothing when it is
    /// missing.
    /// </summary>
    void Awake() {
        instance = this;
        player = ReInput.players.GetPlayer(0);
        loadingIndicator.SetActive(false);

        string path = Path.Combine(Application.persistentDataPath, "Custom");

        if (!Directory.Exists(path)) {
            Debug.Log("'Custom' directory doesn't exist. Creating it now.");
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Cancel input closes the list, but is ignored while an object named "Room Editor
    /// Canvas(Clone)" exists in the scene.
    /// </summary>
    void Update() {
        if (player.GetButtonDown("UICancel")) {
            if (!GameObject.Find("Room Editor Canvas(Clone)")) {
                CloseButton();
            }
        }
    }

    /// <summary>
    /// Button wrapper for the static Open function
    /// </summary>
    /// <param name="listMode"></param>
    public void OpenButton(int listMode) {
        // UI events pass the enum's underlying int, e.g. 2 opens the community pack list.
        Open((ListMode)listMode);
    }
    /// <summary>
    /// Open the list UI.
    /// </summary>
    /// <param name="listMode">The type of list to show - 0 = Save (worlds), 1 = Load (rooms)</param>
    public static void Open(ListMode listMode) {
        // This is saved first because CreateList, the button coroutine and Close all decide layout
        // and return behaviour from it.
        savedListMode = listMode;

        instance.GetComponent<UITransitions.UIMovement>().Open();
        EditorCamera.allowMovement = false;

        // Old items and buttons are dropped so that reopening in another mode starts empty;
        // Destroy takes effect at the end of the frame.
        listItems.Clear();

        for (int i = 0; i < instance.buttonsParent.transform.childCount; i++) {
            Destroy(instance.buttonsParent.transform.GetChild(i).gameObject);
        }

        // Each mode has its own root: rooms live under the map project folder, worlds inside the
        // current pack under Custom, local packs directly under Custom, and community packs under
        // the pack import folder.
        string directory = "";

        // Get the correct directory
        if (listMode == ListMode.Room)
            directory = Path.Combine(Application.persistentDataPath, PolyMap.MapManager.PolyMapProjectFolder);
        else if (listMode == ListMode.World)
            directory = Path.Combine(Application.persistentDataPath, "Custom", currentWorldPack);
        else if (listMode == ListMode.WorldPack)
            directory = Path.Combine(Application.persistentDataPath, "Custom");
        else if (listMode == ListMode.CommunityWorldPack)
            directory = Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.importDirectory);

        // Check it exists
        if (!Directory.Exists(directory)) {
            // The method returns here before CreateList, so no buttons, layout or inbox button
            // state are rebuilt.
            Debug.LogError("Path: '" + directory + "' does not exist.");
            return;
        }

        // Get all sub-directories (basically all rooms)
        foreach (var dir in Directory.GetDirectories(directory)) {
            // Each folder is handled on its own, so one unreadable folder is logged and skipped
            // instead of aborting the whole list.
            try {
                // Editor Only
                if (listMode == ListMode.World) {
                    if (File.Exists(Path.Combine(dir, "donotlist"))) {
                        // Editor ONLY
                        // Rooms can have the ability to be on the random room list, but also not need to be clearable.
                        // If a room wants to be random, but not listed, then it will have a "donotlist" text file.
                        continue;
                    }
                }

                if (listMode == ListMode.Room) {
                    if (!File.Exists(Path.Combine(dir, "polymap.data"))) {
                        // If this isn't a room, don't add it to the list
                        continue;
                    }
                }

                if (listMode == ListMode.WorldPack || listMode == ListMode.CommunityWorldPack) {
                    // A pack with no subfolders holds no worlds and is not listed; this check also
                    // keeps the [0] index below in range.
                    if (Directory.GetDirectories(dir).Length == 0) { // No worlds
                        continue;
                    }

                    if (listMode == ListMode.WorldPack) {
                        // A local pack needs its own settings.data at the pack root.
                        if (!File.Exists(Path.Combine(dir, "settings.data"))) {
                            continue;
                        }
                    }
                    else if (listMode == ListMode.CommunityWorldPack) {
                        // World folders are stored within the pack folder.
                        // This folder is randomised, to avoid two worlds in two packs with the same name causing the game to crash on loading
                        // since Unity can't load two asset bundles with the same name.
                        if (!File.Exists(Path.Combine(Directory.GetDirectories(dir)[0], "settings.data"))) {
                            continue;
                        }
                    }
                }

                // Get the last write time - this is the time we want to sort the items by
                if (listMode == ListMode.CommunityWorldPack) {
                    // A community item takes its displayed name and GUID from the settings.data in
                    // whichever subfolder Directory.GetDirectories returns first. It sorts by the
                    // pack folder's own write time in whole seconds since 1970, e.g. 1970-01-02
                    // 00:00:10 UTC gives 86410.
                    WorldPackSettings.Settings settings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(Path.Combine(dir, Directory.GetDirectories(dir)[0], "settings.data")));
                    long sort = (long)(Directory.GetLastWriteTimeUtc(Path.Combine(dir)) - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                    listItems.Add(new ListItem(settings.worldPackName, settings.worldPackGUID, sort));
                    continue;
                }

                // Data to sort by
                string name = dir.Split(Path.DirectorySeparatorChar)[dir.Split(Path.DirectorySeparatorChar).Length - 1];
                // The name is the folder's last path segment, e.g. .../Custom/MyPack gives MyPack.
                // sortIndex is the write time of that folder's settings.data in seconds since
                // 1970, and guid stays empty in these modes.
                long sortIndex = (long)(Directory.GetLastWriteTimeUtc(Path.Combine(dir, "settings.data")) - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;

                // Add to the list
                listItems.Add(new ListItem(name, string.Empty, sortIndex));
            }
            catch (Exception e) {
                // Missing files, bad JSON and access errors all end here, and the folder is left
                // out of listItems.
                Debug.LogError("Error reading directory '" + dir + "'. Content will not be listed. Full error message below.");
                Debug.LogError(e);
            }
        }

        // Only sort worlds and packs. Rooms need a set order, since they have different buttons for starting and not starting.
        if (listMode == ListMode.CommunityWorldPack || listMode == ListMode.WorldPack) {
            // ListItem.CompareTo orders by sort descending, so the most recently written packs
            // come first; rooms and worlds keep the order Directory.GetDirectories returned.
            listItems.Sort();
        }

        // Only community mode shows the inbox button; the Android inbox and workshop buttons are
        // hidden in every mode.
        if (listMode == ListMode.CommunityWorldPack) {
            instance.inboxOpenButton.SetActive(true);
            instance.inboxOpenButtonAndroid.SetActive(false);
            instance.workshopOpenButton.SetActive(false);
        } else {
            instance.inboxOpenButton.SetActive(false);
            instance.inboxOpenButtonAndroid.SetActive(false);
            instance.workshopOpenButton.SetActive(false);
        }

        // Layout and buttons are built from listItems only after filtering and sorting have
        // finished.
        instance.CreateList();
    }

    /// <summary>
    /// Passes the Inbox folder under the persistent data path to Process.Start, which asks the
    /// operating system to open it.
    /// </summary>
    public void OpenInbox() {
        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
        System.Diagnostics.Process.Start(Path.Combine(Application.persistentDataPath, "Inbox"));
    }
    public void OpenWorkshop() {
        // Opens the workshop page in the system browser through Application.OpenURL.
        Application.OpenURL("https://steamcommunity.com/app/YOUR_STEAM_APP_ID/workshop");
    }

    /// <summary>
    /// Get the count of rooms and worlds (depending on the list type) in the folder <see cref="Application.persistentDataPath"/> + /Custom.
    /// This bypasses having to create a new ListUI for the sole purpose of getting the count
    /// </summary>
    /// <param name="listMode">The type of list to get - 0 = Worlds, 1 = Rooms</param>
    public static int GetCount(ListMode listMode) {
        // Uses Open's root choice and most of its folder filters, but reads no item data and
        // touches no UI; it returns 0 when the root folder is missing.
        string directory = "";

        // Get the correct directory
        if (listMode == ListMode.Room)
            directory = Path.Combine(Application.persistentDataPath, PolyMap.MapManager.PolyMapProjectFolder);
        else if (listMode == ListMode.World)
            directory = Path.Combine(Application.persistentDataPath, "Custom", currentWorldPack);
        else if (listMode == ListMode.WorldPack)
            directory = Path.Combine(Application.persistentDataPath, "Custom");
        else if (listMode == ListMode.CommunityWorldPack)
            directory = Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.importDirectory);

        // Check it exists
        if (!Directory.Exists(directory)) {
            Debug.LogError("Path: '" + directory + "' does not exist.");
            return 0;
        }

        int count = 0;

        // Get all sub-directories (basically all rooms)
        foreach (var dir in Directory.GetDirectories(directory)) {
            try {
                // Editor Only
                if (listMode == ListMode.World) {
                    if (File.Exists(Path.Combine(dir, "donotlist"))) {
                        // Editor ONLY
                        // Rooms can have the ability to be on the random room list, but also not need to be clearable.
                        // If a room wants to be random, but not listed, then it will have a "donotlist" text file.
                        continue;
                    }
                }

                if (listMode == ListMode.Room) {
                    if (!File.Exists(Path.Combine(dir, "polymap.data"))) {
                        // If this isn't a room, don't count it
                        continue;
                    }
                }

                if (listMode == ListMode.WorldPack || listMode == ListMode.CommunityWorldPack) {
                    // Both pack modes here require settings.data in the first subfolder. A pack
                    // with no subfolders makes the [0] index throw, and the catch below turns that
                    // into an uncounted folder.
                    if (!File.Exists(Path.Combine(dir, Directory.GetDirectories(dir)[0], "settings.data"))) {
                        continue;
                    }
                }
            }
            catch (Exception e) {
                // Any exception skips the increment, so a folder that cannot be read is never
                // counted.
                Debug.LogError("Error reading directory '" + dir + "'. Content will not be listed. Full error message below.");
                Debug.LogError(e);

                // If reading the file failed, don't count the directory
                continue;
            }

            // Only folders that passed every filter for the mode reach this increment.
            count++;
        }

        return count;
    }

    /// <summary>
    /// Set up the list layout and start creating the buttons
    /// </summary>
    void CreateList() {
        // Resets the content to its origin and picks the scroll axis and starting size by mode.
        // Rooms and worlds scroll vertically from a 1464 by 220 area that grows by one row height
        // per filled row; packs scroll horizontally from zero width that grows by one pack width
        // per button.
        instance.buttonsParent.transform.localPosition = Vector3.zero;

        Vector2 currentSizeDelta = buttonsParent.transform.GetComponent<RectTransform>().sizeDelta;
        // Both branches below replace this 450 height before it is used.
        buttonsParent.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(currentSizeDelta.x, 450);
        if (savedListMode == ListMode.Room || savedListMode == ListMode.World) {
            buttonScrollRect.horizontal = false;
            buttonScrollRect.vertical = true;

            buttonsParent.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(1464, 220);

            decorations.ForEach(
                delegate (GameObject d) {
                    d.SetActive(true);
                }
            );
        }
        else {
            buttonScrollRect.horizontal = true;
            buttonScrollRect.vertical = false;

            buttonsParent.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 380);

            decorations.ForEach(
                delegate (GameObject d) {
                    d.SetActive(false);
                }
            );
        }
        // Zeroed now, and again at the end of the next two frames by
        // ResetButtonParentPositionDelayed, which overrides any offset given to the content during
        // those frames.
        buttonsParent.transform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

        StartCoroutine(ResetButtonParentPositionDelayed());

        // Found by going three parents up from the content and taking that object's fifth child,
        // so this depends on the screen's hierarchy keeping that shape.
        Button openFileBrowserButton = buttonsParent.transform.parent.parent.parent.GetChild(4).GetComponent<Button>();

        CreateButtons(openFileBrowserButton);
    }
    void CreateButtons(Button openFileBrowserButton) {
        StartCoroutine(CreateButtonsCoroutine(openFileBrowserButton));
    }
    IEnumerator CreateButtonsCoroutine(Button openFileBrowserButton) {
        // The loading indicator stays visible for the whole build; the layout slot and the
        // navigation neighbours are passed through each CreateButton call by ref.
        loadingIndicator.SetActive(true);

        // WaitForSecondsRealtime still elapses when Time.timeScale is zero. Room and world modes
        // skip this wait and build their buttons in the same frame that Open ran.
        if (savedListMode == ListMode.WorldPack || savedListMode == ListMode.CommunityWorldPack) {
            // Row out of sync with column past 1
            // https://answers.unity.com/questions/1671972/gridlayoutgroup-problem-with-animatorsetbool.html
            // Including this wait fixes the issue.
            yield return new WaitForSecondsRealtime(0.25f);
        }

        // previousButton and previousDeleteButton hold the last community pack built without
        // error, for left and right links; the slot starts at the first column of the first row.
        Button previousButton = null;
        Button previousDeleteButton = null;
        int horizontalPositionIndex = 0;
        int verticalDisplacementMultiplier = 1;

        foreach (ListItem item in listItems) {
            CreateButton(item, ref horizontalPositionIndex, ref verticalDisplacementMultiplier, ref previousButton, ref previousDeleteButton, openFileBrowserButton);
        }

        loadingIndicator.SetActive(false);

        if (savedListMode == ListMode.CommunityWorldPack) {
            // After the build, community mode sets the delayed recovery button to a button found
            // by a fixed child path under "List UI". It also links up from the file browser button
            // to the first child of the content.
            CanvasManager.SetDelayedRecoveryButton(GameObject.Find("List UI").transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>());
            Navigation openFileBrowserButtonNavigation = new Navigation {
                mode = Navigation.Mode.Explicit,
                selectOnUp = buttonsParent.transform.GetChild(0).GetComponent<Button>(),
            };
            openFileBrowserButton.navigation = openFileBrowserButtonNavigation;
        }
    }
    /// <summary>
    /// Builds one button for the item at the current layout slot and fills it according to
    /// savedListMode. It then advances the slot and, for rooms and worlds, rebuilds grid
    /// navigation. A pack button whose data fails to load is destroyed and returns before the slot
    /// advances, so it leaves no gap.
    /// </summary>
    void CreateButton(ListItem item, ref int horizontalPositionIndex, ref int verticalDisplacementMultiplier, ref Button previousButton, ref Button previousDeleteButton, Button openFileBrowserButton) {
        Vector3 position = new Vector3();
        if (savedListMode == ListMode.Room || savedListMode == ListMode.World) {
            // A grid slot takes x from the column table and y = 145 - 160 * row multiplier, so the
            // first row sits at -15 and the second at -175. A pack slot uses x = 580 * index on a
            // single row, e.g. the third pack sits at 1160.
            position = new Vector3(horizontalButtonPositions[horizontalPositionIndex], verticalButtonStartPosition - (verticalButtonDisplacement * verticalDisplacementMultiplier), 0f);
            // The grid uses a top-centre pivot and the pack row a top-left pivot, so growing the
            // content size extends it downward or to the right.
            buttonsParent.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
        }
        else {
            position = new Vector3(packHorizontalButtonDisplacement * horizontalPositionIndex, 0f, 0f);
            buttonsParent.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
        }

        if (savedListMode == ListMode.Room) {
            GameObject listButton = Instantiate(buttonPrefab, position, Quaternion.identity, buttonsParent.transform);
            listButton.name = item.name;
            listButton.transform.localPosition = position;
            listButton.GetComponentInChildren<Text>().text = item.name;
            listButton.GetComponent<LoadRoomButton>().loadMode = LoadRoomButton.LoadMode.Room;
            // A room loads from its own folder inside the map project folder.
            listButton.GetComponent<LoadRoomButton>().path = Path.Combine(Application.persistentDataPath, PolyMap.MapManager.PolyMapProjectFolder, item.name);

            // Recolour it to darker if it is the starting room
            WorldSettings.Settings settings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(Application.persistentDataPath, PolyMap.MapManager.PolyMapProjectFolder, "settings.data")));

            // The project folder's settings.data is read again for every room button, and its
            // startingRoom is matched against the folder name to darken child 1 of the starting
            // room.
            if (settings.startingRoom == item.name) {
                var colour = listButton.transform.GetChild(1).GetComponent<Button>().colors;
                colour.normalColor = Color.black;
                colour.highlightedColor = Color.black;
                colour.pressedColor = Color.black;
                listButton.transform.GetChild(1).GetComponent<Button>().colors = colour;
            }

            // We want to remove the star button if this is the starting room or if this is the only room
            if (listItems.Count == 1 || item.name == settings.startingRoom) {
                // Child 2 is removed for the starting room and whenever there is only one room,
                // e.g. a lone room that is not the starting room still loses it.
                Destroy(listButton.transform.GetChild(2).gameObject);
            }
        }
        else if (savedListMode == ListMode.World) {
            GameObject listButton = Instantiate(buttonPrefab, position, Quaternion.identity, buttonsParent.transform);
            listButton.name = item.name;
            listButton.transform.localPosition = position;
            listButton.GetComponentInChildren<Text>().text = item.name;
            listButton.GetComponent<LoadRoomButton>().loadMode = LoadRoomButton.LoadMode.World;
            // A world button points into the current pack folder under Custom.
            listButton.GetComponent<LoadRoomButton>().path = Path.Combine(Application.persistentDataPath, "Custom", currentWorldPack, item.name);

            // Recolour it to darker if it is the starting room
            WorldPackSettings.Settings settings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Custom", currentWorldPack, "settings.data")));

            // The pack's settings.data is read for every world, and its startingWorld is compared
            // with the folder name the same way rooms are.
            if (settings.startingWorld == item.name) {
                var colour = listButton.transform.GetChild(1).GetComponent<Button>().colors;
                colour.normalColor = Color.black;
                colour.highlightedColor = Color.black;
                colour.pressedColor = Color.black;
                listButton.transform.GetChild(1).GetComponent<Button>().colors = colour;
            }

            // We want to remove the star button if this is the starting room or if this is the only room
            if (listItems.Count == 1 || item.name == settings.startingWorld) {
                // Same removal rule as rooms, keyed on startingWorld.
                Destroy(listButton.transform.GetChild(2).gameObject);
            }
        }
        else if (savedListMode == ListMode.WorldPack) {
            GameObject listButton = Instantiate(packButtonPrefab, position, Quaternion.identity, buttonsParent.transform);
            listButton.name = item.name;
            // The instantiate is being weird, tell it to be at the correct position
            listButton.GetComponent<RectTransform>().anchoredPosition = position;
            // The name text sits at a fixed child path inside the pack prefab.
            listButton.transform.GetChild(1).GetChild(1).GetChild(2).GetComponent<Text>().text = item.name;

            try {
                // Passing true makes SetPackButtonData count rooms by scanning folders instead of
                // reading roomProgression.
                SetPackButtonData(listButton, Path.Combine(Application.persistentDataPath, "Custom", item.name), true);
            }
            catch (Exception e) {
                Debug.LogError("Editor SetPackButtonData error for '" + Path.Combine(Application.persistentDataPath, "Custom", item.name) + "': " + e);

                // Stop creating this button
                Destroy(listButton);
                // Returning here skips the slot advance, so the next pack takes this slot.
                return;
            }

            // Button Data
            listButton.GetComponent<LoadRoomButton>().loadMode = LoadRoomButton.LoadMode.WorldPack;
            // The full path under Custom is stored for loading.
            listButton.GetComponent<LoadRoomButton>().path = Path.Combine(Application.persistentDataPath, "Custom", item.name);
        }
        else if (savedListMode == ListMode.CommunityWorldPack) {
            GameObject worldPackButton = Instantiate(packButtonPrefab, position, Quaternion.identity, buttonsParent.transform);
            Button worldPackButtonComponent = worldPackButton.GetComponent<Button>();
            worldPackButton.name = item.name;
            // The instantiate is being weird, tell it to be at the correct position
            worldPackButton.GetComponent<RectTransform>().anchoredPosition = position;
            // This nested control and the pack button link up and down to each other, and pressing
            // down on the pack button leads to the file browser button.
            Button deleteButton = worldPackButton.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetComponent<Button>();
            Navigation worldPackButtonNavigation = new Navigation {
                mode = Navigation.Mode.Explicit,
                selectOnUp = deleteButton,
                selectOnDown = openFileBrowserButton,
            };
            Navigation deleteButtonNavigation = new Navigation {
                mode = Navigation.Mode.Explicit,
                selectOnDown = worldPackButtonComponent,
            };

            // When an earlier pack exists, both new controls link left to it. The earlier pack
            // button and its paired control then link right to the new pack button, so the chain
            // grows as packs are added.
            if (previousButton) {
                worldPackButtonNavigation.selectOnLeft = previousButton;

                deleteButtonNavigation.selectOnLeft = previousButton;
                var previousWorldPackButtonNavigation = previousButton.navigation;
                previousWorldPackButtonNavigation.selectOnRight = worldPackButtonComponent;
                previousButton.navigation = previousWorldPackButtonNavigation;
                var previousDeleteButtonNavigation = previousDeleteButton.navigation;
                previousDeleteButtonNavigation.selectOnRight = worldPackButtonComponent;
                previousDeleteButton.navigation = previousDeleteButtonNavigation;
            }

            // Navigation is a struct, so each copy is edited and then assigned back for the change
            // to take effect, as with the earlier pack's links above.
            worldPackButtonComponent.navigation = worldPackButtonNavigation;
            deleteButton.navigation = deleteButtonNavigation;

            worldPackButton.transform.GetChild(1).GetChild(1).GetChild(2).GetComponent<Text>().text = item.name;

            try {
                // Community packs are read from the import folder under guid/name; passing false
                // makes the room count come from each world's roomProgression.
                SetPackButtonData(worldPackButton, Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.importDirectory, item.guid, item.name), false);
            }
            catch (Exception e) {
                // When either guid or name is empty, the warning names them directly; otherwise it
                // gives the full path and the exception.
                if (string.IsNullOrEmpty(item.guid) || string.IsNullOrEmpty(item.name))
                    Debug.LogWarning("Community SetPackButtonData error for '" + item.guid + "/" + item.name + "'. Name or GUID is null or empty.");
                else
                    Debug.LogWarning("Community SetPackButtonData error for '" + Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.importDirectory, item.guid, item.name) + "': " + e);

                // Stop creating this button
                Destroy(worldPackButton);
                return;
            }

            // Delete World Pack button
            Destroy(worldPackButton.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).gameObject);

            // Button data
            worldPackButton.GetComponent<LoadRoomButton>().loadMode = LoadRoomButton.LoadMode.CommunityWorldPack;
            // This path is stored without the persistent data path prefix, unlike in the other
            // modes.
            worldPackButton.GetComponent<LoadRoomButton>().path = Path.Combine(WorldPacker.packDirectory, WorldPacker.importDirectory, item.guid, item.name);

            // Only packs that load without error become the left neighbour of the next one.
            previousButton = worldPackButtonComponent;
            previousDeleteButton = deleteButton;
        }

        // Grid modes wrap to column 0 and add one row height of 160 to the content when a row
        // fills. With three columns, the fourth room starts row two and the height goes from 220
        // to 380. Pack mode widens the content by 580 per button, so three packs give 1740.
        horizontalPositionIndex++;
        if (savedListMode == ListMode.Room || savedListMode == ListMode.World) {
            if (horizontalPositionIndex >= horizontalButtonPositions.Count) {
                horizontalPositionIndex = 0;
                verticalDisplacementMultiplier++;
                Vector2 currentBPSizeDelta = buttonsParent.transform.GetComponent<RectTransform>().sizeDelta;
                buttonsParent.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(currentBPSizeDelta.x, currentBPSizeDelta.y + verticalButtonDisplacement);
            }
        }
        else {
            Vector2 currentBPSizeDelta = buttonsParent.transform.GetComponent<RectTransform>().sizeDelta;
            buttonsParent.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(currentBPSizeDelta.x + packHorizontalButtonDisplacement, currentBPSizeDelta.y);
        }

        // Rebuilt over every child after each new button, so the last pass links all grid buttons:
        // left and right to neighbouring siblings, up and down to siblings three away. This
        // matches the rows only when there are three columns.
        if (savedListMode != ListMode.CommunityWorldPack && savedListMode != ListMode.WorldPack) {
            for (int i = 0; i < buttonsParent.transform.childCount; i++) {
                int c = buttonsParent.transform.childCount;
                Navigation navigation = new Navigation { mode = Navigation.Mode.Explicit };
                if (i > 0) {
                    navigation.selectOnLeft = buttonsParent.transform.GetChild(i - 1).GetComponent<Button>();
                }
                if (i < c - 1) {
                    navigation.selectOnRight = buttonsParent.transform.GetChild(i + 1).GetComponent<Button>();
                }
                if (i + 3 < c) {
                    navigation.selectOnDown = buttonsParent.transform.GetChild(i + 3).GetComponent<Button>();
                }
                if (i - 3 >= 0) {
                    navigation.selectOnUp = buttonsParent.transform.GetChild(i - 3).GetComponent<Button>();
                }
                buttonsParent.transform.GetChild(i).GetComponent<Button>().navigation = navigation;
            }
        }
    }

    /// <summary>
    /// Yields to the end of two frames and zeroes the content position after each.
    /// </summary>
    IEnumerator ResetButtonParentPositionDelayed() {
        yield return new WaitForEndOfFrame();
        buttonsParent.transform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        yield return new WaitForEndOfFrame();
        buttonsParent.transform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
    }

    /// <summary>
    /// Fills a pack button from the pack's settings.data with the timestamp, a world and room count
    /// line with the creator, the feature image and the speedrun badge. Missing settings or
    /// progression data is generated and written to disk, so listing packs can create or rewrite
    /// settings files. Exceptions reach CreateButton, which destroys the button.
    /// </summary>
    void SetPackButtonData(GameObject packButton, string path, bool getAllRooms) {
        WorldPackSettings.Settings settings = new WorldPackSettings.Settings();
        string settingsPath = Path.Combine(path, "settings.data");
        if (File.Exists(settingsPath)) {
            settings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(settingsPath));
        }
        else { // If users are adding a new pack, create settings manually.
            // A pack without settings.data gets the default settings written out, and those
            // defaults drive the text below.
            File.WriteAllText(settingsPath, JsonUtility.ToJson(settings));
        }

        Text timestampText = packButton.transform.GetChild(1).GetChild(2).GetChild(1).GetComponent<Text>();
        // 0 means there is no timestamp; any other value is seconds since 1970, e.g. 86400 shows
        // as 02/01/1970 00:00:00.
        if (settings.timestamp == 0) {
            timestampText.text = Language.UILanguage.CurrentLanguage.LISTSCREEN_NOTIMESTAMP;
        }
        else {
            DateTime timestampDate = (new DateTime(1970, 1, 1)).AddSeconds(settings.timestamp);
            timestampText.text = timestampDate.ToString("dd/MM/yyyy HH:mm:ss");
        }

        string creatorString = "";

        // If it's null, create a new list.
        if (settings.worldProgression == null || settings.worldProgression.Count == 0 || settings.timestamp == 0) {
            // A null or empty progression, or a zero timestamp, rebuilds the world order from the
            // pack folder and saves it. Nothing here changes the timestamp, so a pack with
            // timestamp 0 is rewritten on every listing.
            settings.worldProgression = new List<string>(ProgressionArrayGenerator.GetPackProgressionArray(path));
            File.WriteAllText(Path.Combine(path, "settings.data"), JsonUtility.ToJson(settings));
        }

        // Builds text such as "3 worlds, ", using the singular word only for exactly 1; zero takes
        // the plural.
        int worlds = settings.worldProgression.Count;
        if (worlds == 1) {
            creatorString += $"{worlds} {Language.UILanguage.CurrentLanguage.GENERIC_WORLD.ToLower()}, ";
        }
        else {
            creatorString += $"{worlds} {Language.UILanguage.CurrentLanguage.GENERIC_WORLDS.ToLower()}, ";
        }

        // For each world GUID in the progression, every subfolder of the pack is scanned for a
        // settings.data whose worldGUID matches. Local packs count room subfolders that hold
        // settings.data, while community packs add the world's roomProgression count. A GUID that
        // matches two folders counts both.
        int rooms = 0;
        foreach (string world in settings.worldProgression) {
            foreach (string dir in Directory.GetDirectories(path)) {
                string worldSettingsPath = Path.Combine(dir, "settings.data");
                if (File.Exists(worldSettingsPath)) {
                    WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(worldSettingsPath));
                    if (worldSettings.worldGUID == world) {
                        if (getAllRooms) {
                            foreach (string roomDir in Directory.GetDirectories(Path.Combine(dir))) {
                                if (File.Exists(Path.Combine(roomDir, "settings.data"))) {
                                    rooms++;
                                }
                            }
                        }
                        else {
                            rooms += worldSettings.roomProgression.Count;
                        }
                    }
                }
            }
        }
        // Rooms use the same singular rule, and this line ends before the creator text.
        if (rooms == 1) {
            creatorString += $"{rooms} {Language.UILanguage.CurrentLanguage.GENERIC_ROOM.ToLower()}\n";
        }
        else {
            creatorString += $"{rooms} {Language.UILanguage.CurrentLanguage.GENERIC_ROOMS.ToLower()}\n";
        }

        // A null or empty creator shows the no-creator text instead of the created-by prefix.
        if (settings.creator == string.Empty || settings.creator == null) {
            creatorString += Language.UILanguage.CurrentLanguage.LISTSCREEN_NOCREATOR;
        }
        else {
            creatorString += Language.UILanguage.CurrentLanguage.LISTSCREEN_CREATEDBY + " " + settings.creator;
        }

        packButton.transform.GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text = creatorString;

        if (settings.featureImage != string.Empty && settings.featureImage != null) {
            try {
                // LoadImage replaces the 2 by 2 size with the decoded image's size. The texture is
                // registered before decoding, so Close still destroys it if decoding throws.
                Texture2D featureImageTexture = new Texture2D(2, 2);
                packTextures.Add(featureImageTexture);
                bool result = featureImageTexture.LoadImage(Convert.FromBase64String(settings.featureImage));
                // The sprite covers the whole texture, with a bottom-left pivot and 100 pixels per
                // unit.
                Sprite featureImageSprite = Sprite.Create(featureImageTexture, new UnityEngine.Rect(0, 0, featureImageTexture.width, featureImageTexture.height), Vector2.zero, 100);
                packSprites.Add(featureImageSprite);

                packButton.transform.GetChild(1).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().sprite = featureImageSprite;
            }
            catch (Exception e) {
                // A bad image only logs, and the image component keeps whatever sprite it already
                // had.
                Debug.Log("Could not get feature image for " + settings.worldPackName + " (" + settings.worldPackGUID + "). Error below.");
                Debug.LogError(e);
            }
        }

        // The badge at this child path is shown only for speedrunnable packs.
        packButton.transform.GetChild(1).GetChild(2).GetChild(2).gameObject.SetActive(settings.speedrunnable);
    }

    /// <summary>
    /// Scroll to a certain y position of the buttons list.
    /// </summary>
    /// <param name="yPosition">Y position to scroll to</param>
    public static void ScrollTo(float yPosition) {
        // Targets 30 units above the given position, clamped at 0, so 20 becomes 0 and 200 becomes
        // 170.
        yPosition -= 30f;
        if (yPosition < 0)
            yPosition = 0;
        // StopAllCoroutines ends every coroutine on this component, not only an earlier scroll,
        // before the new one starts.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.ScrollToCoroutine(yPosition));
    }
    IEnumerator ScrollToCoroutine(float targetPosition) {
        float startingPosition = buttonsParentRectTransform.anchoredPosition.y;
        // i grows by 12 times the frame time, so the eased move lasts about 1/12 of a second
        // whatever the frame rate. The assignment after the loop snaps exactly to the target.
        for (float i = 0; i < 1f; i += Time.deltaTime * 12) {
            buttonsParentRectTransform.anchoredPosition = new Vector2(buttonsParentRectTransform.anchoredPosition.x, Mathf.Lerp(startingPosition, targetPosition, scrollCurve.Evaluate(i)));
            yield return new WaitForEndOfFrame();
        }
        buttonsParentRectTransform.anchoredPosition = new Vector2(buttonsParentRectTransform.anchoredPosition.x, targetPosition);
    }

    /// <summary>
    /// Scroll to a certain x position (NOT LOCALPOSITION) of the buttons list.
    /// </summary>
    /// <param name="xPosition">X position to scroll to</param>
    public static void ScrollToHorizontal(float xPosition) {
        // Moving the row left means a negative anchored x, so positive inputs are negated and then
        // shifted 270 further, e.g. 580 becomes -850.
        if (xPosition > 0) {
            xPosition = -xPosition;
        }
        xPosition -= 270;
        if (xPosition > 0)
            xPosition = 0;
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.ScrollToHorizontalCoroutine(xPosition));
    }
    IEnumerator ScrollToHorizontalCoroutine(float targetPosition) {
        float startingPosition = buttonsParentRectTransform.anchoredPosition.x;
        // Same timing and final snap as the vertical scroll, applied to x.
        for (float i = 0; i < 1f; i += Time.deltaTime * 12) {
            buttonsParentRectTransform.anchoredPosition = new Vector2(Mathf.Lerp(startingPosition, targetPosition, scrollCurve.Evaluate(i)), buttonsParentRectTransform.anchoredPosition.y);
            yield return new WaitForEndOfFrame();
        }
        buttonsParentRectTransform.anchoredPosition = new Vector2(targetPosition, buttonsParentRectTransform.anchoredPosition.y);
    }

    /// <summary>
    /// Button wrapper for the static close function
    /// </summary>
    public void CloseButton() {
        if (closing)
            return;
        closing = true;
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        // Close gets false, which keeps the current screen, when an object named "Room Set Name
        // Text" exists with non-empty text; otherwise it gets true.
        Close(
            !( // If in the editor, don't return to the main menu if there is something in the level set name
                GameObject.Find("Room Set Name Text") &&
                GameObject.Find("Room Set Name Text").GetComponent<Text>().text != ""
            )
        );
    }
    public static void Close(bool returnToMenu = true) {
        // Always starts the delayed teardown and re-enables editor camera movement. Which menu
        // replaces the list depends on savedListMode and returnToMenu, and Room mode creates none.
        instance.StartCoroutine(instance.CloseCoroutine(0.5f));
        EditorCamera.allowMovement = true;
        instance.GetComponent<UITransitions.UIMovement>().Close();

        // Worlds and local packs return to a new editor menu under the same parent, and this
        // screen is destroyed after 1 second.
        if ((savedListMode == ListMode.World || savedListMode == ListMode.WorldPack) && returnToMenu) {
            // Kill UI
            Destroy(instance.gameObject, 1);
            // Create new Editor UI
            Instantiate(instance.editorMenuPrefab, instance.transform.parent);
        }

        // Community mode replaces any existing community level select with a newly opened one and
        // points the recovery button at the object named "W1R1".
        if (savedListMode == ListMode.CommunityWorldPack && returnToMenu) {
            // Kill UI
            Destroy(instance.gameObject, 1);
            // Kill old level select
            if (GameObject.Find("Community Level Select Screen Canvas(Clone)"))
                Destroy(GameObject.Find("Community Level Select Screen Canvas(Clone)"));
            // Spawn in new level select
            GameObject newLevelSelect = Instantiate(instance.levelSelectPrefab, instance.transform.parent);
            newLevelSelect.GetComponent<UITransitions.UIMovement>().Open();
            // Set recovery button
            CanvasManager.SetRecoveryButton(GameObject.Find("W1R1").GetComponent<Button>());
        }

        // Frees every texture and sprite made for feature images; setting Capacity to 0 after
        // Clear also releases the lists' backing arrays.
        foreach (var v in packSprites)
            Destroy(v);
        foreach (var v in packTextures)
            Destroy(v);

        packSprites.Clear();
        packSprites.Capacity = 0;

        packTextures.Clear();
        packTextures.Capacity = 0;
    }

    /// <summary>
    /// After the delay in real time, removes the buttons, plays the close movement again and
    /// destroys the screen 0.5 seconds later.
    /// </summary>
    IEnumerator CloseCoroutine(float delay) {
        yield return new WaitForSecondsRealtime(delay);

        // Destroy prefabs
        for (int i = 0; i < instance.buttonsParent.transform.childCount; i++) {
            Destroy(instance.buttonsParent.transform.GetChild(i).gameObject);
        }

        instance.GetComponent<UITransitions.UIMovement>().Close();
        Destroy(instance.gameObject, 0.5f);
    }

    /// <summary>
    /// Represents one listed folder: its display name, a GUID filled only for community packs, and
    /// a sort key in seconds since 1970.
    /// </summary>
    public class ListItem : IComparable {
        public string name;
        public string guid = "";
        public long sort;

        public ListItem(string name, string guid, long sort) {
            this.name = name;
            this.guid = guid;
            this.sort = sort;
        }

        /// <summary>
        /// Orders by sort descending: an item with sort 200 comes before one with 100, because
        /// other.sort - this.sort is positive when this is older. A null argument compares as
        /// smaller than any item.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj == null) return 1;

            ListItem otherList = obj as ListItem;
            return (int)(otherList.sort - this.sort);
        }
    }
}
