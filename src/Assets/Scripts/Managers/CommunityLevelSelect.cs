/*
 * Builds and runs the screen that lists community world packs and, for a chosen pack folder, lays
 * out one panel per world with a grid of room buttons read from the pack's settings.data files.
 * Start stores the single live instance in a static field and opens the list, and all the static
 * entry points (Open, ShowList, Generate, ScrollTo, LoadCommunityLevel) reach the scene's
 * serialized fields through that field. Generate orders worlds and rooms from the saved
 * progression GUIDs when they exist and falls back to directory order when they don't. It then
 * asks the progression system which rooms are locked, fills in the pack summary and optional
 * speedrun panels, and wires explicit controller navigation between the buttons. Leaving the
 * screen, by loading a level or closing, fires AboutToBeDestroyed first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using Language;
using Rewired;
using static WorldPackSettings;
using static WorldSettings;

public class CommunityLevelSelect : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so every static method here needs Start to have run on a live instance
    /// first.
    /// </summary>
    static CommunityLevelSelect instance;
    /// <summary>
    /// Raised just before this screen goes away, both when a community level is loaded and when the
    /// close button is used.
    /// </summary>
    public static System.Action AboutToBeDestroyed;

    /// <summary>
    /// Overwritten on every Generate call with the pack folder that was laid out.
    /// </summary>
    public static string lastGeneratedPath = string.Empty;

    Rewired.Player player;

    [SerializeField] GameObject gameUIPrefab;

    [SerializeField] GameObject touchControlsPrefab;
    [SerializeField] GameObject levelSelectPrefab;
    [SerializeField] GameObject listUIPrefab;
    [SerializeField] GameObject templateButton;
    [SerializeField] GameObject templateWorldTitle;
    [SerializeField] GameObject packInfoTemplate;
    [SerializeField] Transform worldParent;
    [SerializeField] Button recoveryButton;

    [SerializeField] Transform viewParent;
    [SerializeField] RectTransform contentTransform;
    [SerializeField] GameObject packSpeedrunPrefab;
    [SerializeField] GameObject worldSpeedrunPrefab;

    [SerializeField] AnimationCurve scrollCurve;

    [SerializeField] UIMovement closeCommunityLevelSelectButton;
    [SerializeField] UIMovement loadingWorkshopItems;
    [SerializeField] UIMovement noCommunityMapsNotice;
    [SerializeField] UILanguageSetter noCommunityMapsNoticeText;
    [SerializeField] UIMovement openInboxPC;
    [SerializeField] UIMovement openInboxSteam;
    [SerializeField] UIMovement openInboxAndroid;

    /// <summary>
    /// Set by the first CloseButton call so that repeated cancel presses don't spawn more level
    /// select screens.
    /// </summary>
    bool closing;

    /// <summary>
    /// Copied from the pack settings in Generate and used by ScrollTo to shift the scroll target.
    /// </summary>
    bool hasSpeedruns;

    void Awake()
    {
        player = ReInput.players.GetPlayer(0);
    }

    void Start()
    {
        // Must come before Open, because Open and ShowList read their fields through the static
        // instance.
        instance = this;

        GetComponent<UIMovement>().Open(false);
        openInboxPC.Open(false);
        openInboxSteam.Open(false);
        openInboxPC.gameObject.SetActive(false);
        openInboxSteam.gameObject.SetActive(false);

        RichPresence.SetMenuState("community packs");

        Open();
    }

    private void Update()
    {
        // Cancel ends up in the same path as the close button, so the closing guard also covers a
        // held or repeated press.
        if (player.GetButtonDown("UICancel"))
        {
            CloseButton();
        }
    }

    public static void Open()
    {
        // The import folder is checked before the list is built, so the count that ShowList reads
        // can include newly imported packs.
        WorldPacker.CheckImportFolder();
        ShowList();
        CanvasManager.SetRecoveryButton(instance.recoveryButton);
    }

    static async Task OpenAsync()
    {
    }

    public static void ShowList()
    {
        // With at least one community pack a list window is spawned; otherwise the empty-state
        // notice and close button are shown instead.
        if (ListUI.GetCount(ListUI.ListMode.CommunityWorldPack) > 0)
        {
            Instantiate(instance.listUIPrefab, instance.transform.parent);
            ListUI.Open(ListUI.ListMode.CommunityWorldPack);
        }
        else
        {
            instance.noCommunityMapsNotice.Open(true);
            instance.closeCommunityLevelSelectButton.Open(true);
            // Only the PC inbox button is shown and the notice text is switched to the PC tutorial
            // key, then refreshed so the new key takes effect straight away.
            instance.openInboxPC.gameObject.SetActive(true);
            instance.openInboxSteam.gameObject.SetActive(false);
            instance.openInboxAndroid.gameObject.SetActive(false);
            instance.noCommunityMapsNoticeText.GetComponent<UILanguageSetter>().key = "LEVELSELECTSCREEN_COMMUNITY_TUTORIAL_PC";
            instance.noCommunityMapsNoticeText.GetComponent<UILanguageSetter>().UpdateText();
        }
    }

    public static void ShowCurrentWorldPack()
    {
        instance.GetComponent<UIMovement>().Open(false);
    }

    /// <summary>
    /// Rebuilds the whole pack view from a pack folder that holds settings.data and one subfolder
    /// per world, each of which holds one subfolder per room.
    /// </summary>
    public static void Generate(string pathToWorldPack)
    {
        instance.noCommunityMapsNotice.Close(true);
        instance.transform.GetChild(0).GetComponent<UIMovement>().OpenButton();
        // Unity's Destroy takes effect at the end of the frame, so childCount stays the same while
        // this loop removes the previous pack's panels.
        for (int i = 0; i < instance.worldParent.childCount; i++)
        {
            Destroy(instance.worldParent.GetChild(i).gameObject);
        }

        List<List<Button>> worldButtons = new List<List<Button>>();

        Debug.Log("[CommunityLevelSelect] Generating buttons for: " + pathToWorldPack);
        lastGeneratedPath = pathToWorldPack;
        // World panels stack downward from y = -410, below the pack info panel that is placed at y
        // = -50.
        Vector2 worldPosition = new Vector2(0, -410);

        string[] worldDirectories = Directory.GetDirectories(pathToWorldPack);
        List<string> packWorldList = new List<string>();

        WorldPackSettings.Settings worldPackSettings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(Path.Combine(pathToWorldPack, "settings.data")));

        // When the pack lists world GUIDs, worlds appear in that order. Each GUID takes the first
        // folder whose settings.data has the same worldGUID, and a GUID with no matching folder
        // adds nothing.
        if (worldPackSettings.worldProgression.Count > 0)
        {
            for (int j = 0; j < worldPackSettings.worldProgression.Count; j++)
            {
                string worldProgression = worldPackSettings.worldProgression[j];

                foreach (string path in worldDirectories)
            {
                    if (JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(path, "settings.data"))).worldGUID == worldProgression)
                {
                        packWorldList.Add(path);
                    break;
                    }
                }
            }
        }
        else
        {
            // Without a progression list, directory order is used, except that the pack's starting
            // world is moved to the front; this needs at least one world directory.
            packWorldList = new List<string>(worldDirectories);

            string firstWorld = packWorldList[0];
            // The text after the last separator is cut off and the starting world's name is added,
            // e.g. ".../Pack/WorldA" with startingWorld "Intro" becomes ".../Pack/Intro".
            firstWorld = firstWorld.Remove(firstWorld.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            firstWorld += worldPackSettings.startingWorld;

            if (packWorldList.Contains(firstWorld))
            {
                packWorldList.Remove(firstWorld);
            }

            packWorldList.Insert(0, firstWorld);
        }

        RectTransform worldPackInfo = Instantiate(instance.packInfoTemplate, Vector3.zero, Quaternion.identity, instance.worldParent).GetComponent<RectTransform>();
        worldPackInfo.anchoredPosition = new Vector2(0, -50);

        List<string> worldProgressionCache = new List<string>();

        // The first world gets an empty previous GUID and a room count of -1 for the lock check;
        // after that, each world passes the GUID and placed room count of the world before it.
        int roomCountAll = 0;
        string previousWorldGUID = "";
        int previousWorldRoomCount = -1;

        for (int i = 0; i < packWorldList.Count; i++)
        {
            int roomCount = 0;
            List<Button> buttonCache = new List<Button>();

            // The world's folder name (the last path segment) is the title shown on its panel.
            string worldDirectoryName = packWorldList[i].Split(Path.DirectorySeparatorChar)[packWorldList[i].Split(Path.DirectorySeparatorChar).Length - 1];
            GameObject worldTitle = PlaceWorld(worldDirectoryName, worldPosition);

            worldTitle.GetComponent<RectTransform>().sizeDelta = new Vector2(1040, 250);
            worldTitle.GetComponent<RectTransform>().anchoredPosition = worldPosition;

            // The room grid starts at x = -400 inside the world panel, which starts 250 high and
            // grows as rows are added.
            Vector2 roomPosition = new Vector2(-400, -175);
            WorldSettings.Settings worldSettings = JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(packWorldList[i], "settings.data")));
            string[] roomFolders = Directory.GetDirectories(Path.Combine(pathToWorldPack, worldDirectoryName));

            // Fallsafe for reading room settings from world settings instead of directories
            if (worldSettings.roomProgression.Count > 0)
            {
                // For each room GUID in order, the room folders are scanned and the first folder
                // whose settings.data carries that roomGUID is placed; a GUID that matches no
                // folder is skipped.
                for (int roomProgressionIndex = 0; roomProgressionIndex < worldSettings.roomProgression.Count; roomProgressionIndex++)
                {
                    for (int roomFoldersIndex = 0; roomFoldersIndex < roomFolders.Length; roomFoldersIndex++)
                    {
                        string path = Path.Combine(packWorldList[i], roomFolders[roomFoldersIndex], "settings.data");
                        // Room folders without a settings.data file can't be matched and are
                        // passed over.
                        if (!File.Exists(path))
                        {
                            continue;
                        }

                        string text = File.ReadAllText(path);

                        if (JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(text).roomGUID == worldSettings.roomProgression[roomProgressionIndex])
                        {
                            roomCount++;
                            roomCountAll++;

                            // Rows hold five buttons at x = -400, -200, 0, 200, 400. The sixth,
                            // eleventh and later rooms start a new row 180 lower and make the
                            // panel 210 taller, so seven rooms give a height of 250 + 210 + 80 =
                            // 460.
                            if (roomCount != 1)
                            {
                                if ((roomCount - 1) % 5 == 0)
                                {
                                    roomPosition = new Vector2(-400, roomPosition.y - (180));
                                    worldPosition += new Vector2(0, -200);

                                    Vector2 worldHolderSizeDelta = worldTitle.GetComponent<RectTransform>().sizeDelta;
                                    worldHolderSizeDelta.y += 210;

                                    worldTitle.GetComponent<RectTransform>().sizeDelta = worldHolderSizeDelta;
                                }
                            }

                            string properRoomFolderName = roomFolders[roomFoldersIndex];

                            // Lock state depends on the previous world and its room count, and on
                            // this room's position in the progression list.
                            bool isRoomLocked = ProgressionSystem.CheckIfCommunityRoomLocked(previousWorldGUID, previousWorldRoomCount, worldSettings.worldGUID, roomProgressionIndex + 1);

                            // The label is the room's position in the progression list, so if a
                            // GUID earlier in the list was skipped, a label can be higher than
                            // roomCount.
                            GameObject button = PlaceButton(Path.Combine(pathToWorldPack, worldDirectoryName, properRoomFolderName), roomProgressionIndex + 1, roomPosition, worldTitle, isRoomLocked);
                            buttonCache.Add(button.GetComponent<Button>());
                            // The object name uses the count of rooms actually placed, e.g. "W2R3"
                            // for the third placed room of the second world.
                            button.name = $"W{i + 1}R{roomCount}";

                            roomPosition += new Vector2(200, 0);

                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("[CommunityLevelSelect] No room progression recorded. Falling back to directory order.");
                for (int roomFoldersIndex = 0; roomFoldersIndex < roomFolders.Length; roomFoldersIndex++)
                {
                    // Here rows wrap when the index reaches 7, 15 and so on. The new row starts at
                    // x = 0 and is 190 lower, and the panel height is left unchanged.
                    if (roomFoldersIndex != 0)
            {
                        if ((roomFoldersIndex + 1) % 8 == 0)
                {
                            roomPosition = new Vector2(0, roomPosition.y - (190));
                            worldPosition += new Vector2(0, -190);
                        }
                    }

                    string properRoomFolderName = roomFolders[roomFoldersIndex];

                    roomCount++;
                    roomCountAll++;

                    bool isRoomLocked = ProgressionSystem.CheckIfCommunityRoomLocked(previousWorldGUID, previousWorldRoomCount, worldSettings.worldGUID, roomFoldersIndex + 1);

                    GameObject button = PlaceButton(Path.Combine(pathToWorldPack, worldDirectoryName, properRoomFolderName), roomFoldersIndex + 1, roomPosition, worldTitle, isRoomLocked);
                    buttonCache.Add(button.GetComponent<Button>());

                    roomPosition += new Vector2(190, 0);
                }
            }

            // Every world panel gets another 80 of height as bottom padding after its rows.
            Vector2 worldHolderSizeDelta2 = worldTitle.GetComponent<RectTransform>().sizeDelta;
            worldHolderSizeDelta2.y += 80;

            worldTitle.GetComponent<RectTransform>().sizeDelta = worldHolderSizeDelta2;

            // The next world starts 400 below the current position, which already moved down for
            // each extra row.
            worldPosition = new Vector2(0, worldPosition.y - (400));

            // The scroll content grows by each world's panel size plus a 100 gap in height, so the
            // whole list can be scrolled to.
            instance.viewParent.parent.GetComponent<RectTransform>().sizeDelta += worldHolderSizeDelta2 + new Vector2(0, 100);


            worldProgressionCache.Add(worldSettings.worldGUID);

            previousWorldGUID = worldSettings.worldGUID;
            previousWorldRoomCount = roomCount;
            worldButtons.Add(buttonCache);
        }

        worldPackInfo.GetChild(1).GetChild(0).GetComponent<Text>().text = worldPackSettings.worldPackName;
        // The world count shown comes from the pack's progression list, and the singular or plural
        // word is chosen from it, as is done for rooms below.
        int worldCount = worldPackSettings.worldProgression.Count;
        if (worldCount == 1)
        {
            worldPackInfo.GetChild(2).GetComponent<Text>().text = $"{worldCount} {UILanguage.CurrentLanguage.GENERIC_WORLD.ToLower()}";
        }
        else
        {
            worldPackInfo.GetChild(2).GetComponent<Text>().text = $"{worldCount} {UILanguage.CurrentLanguage.GENERIC_WORLDS.ToLower()}";
        }

        if (roomCountAll == 1)
        {
            worldPackInfo.GetChild(3).GetComponent<Text>().text = $"{roomCountAll} {UILanguage.CurrentLanguage.GENERIC_ROOM.ToLower()}";
        }
        else
        {
            worldPackInfo.GetChild(3).GetComponent<Text>().text = $"{roomCountAll} {UILanguage.CurrentLanguage.GENERIC_ROOMS.ToLower()}";
        }

        // Speedrun panels for the pack and for each world are added only for packs marked
        // speedrunnable, using the world GUIDs in the order they were laid out.
        instance.hasSpeedruns = worldPackSettings.speedrunnable;
        if (worldPackSettings.speedrunnable)
        {
            LevelSelect.AddPackSpeedrunUI(instance.viewParent, worldPackInfo, instance.packSpeedrunPrefab, worldPackSettings.worldPackGUID, worldPackSettings.contentVersion);
            LevelSelect.AddWorldSpeedrunUI(instance.viewParent, instance.contentTransform, instance.worldSpeedrunPrefab, worldProgressionCache.ToArray(), worldPackSettings.contentVersion);
        }

        // Controller Navigation
        for (int i = 0; i < worldButtons.Count; i++)
        {
            for (int j = 0; j < worldButtons[i].Count; j++)
            {
                // Each direction is set inside its own try block, so a failure in one is logged
                // and the others are still applied to the button.
                Navigation nav = new Navigation { mode = Navigation.Mode.Explicit };

                try
                {
                    // The first button in a world, and the one at index 7, move left to the close
                    // button, which is found by its object name.
                    if (j == 0 || j == 7)
                    {
                        nav.selectOnLeft = GameObject.Find("Close Community Level Select Button").GetComponent<Button>();
                    }
                    else if (j > 0)
                    {
                        nav.selectOnLeft = worldButtons[i][j - 1];
                    }
                    else if (i - 1 >= 0 && j == 0)
                    {
                        nav.selectOnLeft = worldButtons[i - 1][worldButtons[i - 1].Count - 1];
                    }
                }
                catch (System.Exception e) { Debug.LogError($"Couldn't generate controller left navigation for: W{i}R{j}.\nError: {e}"); }

                try
                {
                    // Right moves to the next button in the same world; from the last button it
                    // moves to the next world's first button, but only when i + 1 is less than
                    // worldButtons.Count - 1.
                    if (j < worldButtons[i].Count - 1)
                    {
                        nav.selectOnRight = worldButtons[i][j + 1];
                    }
                    else if (i + 1 < worldButtons.Count - 1 && j == worldButtons[i].Count - 1)
                    {
                        nav.selectOnRight = worldButtons[i + 1][0];
                    }
                }
                catch (System.Exception e) { Debug.LogError($"Couldn't generate controller right navigation for: W{i}R{j}.\nError: {e}"); }

                try
                {
                    // Navigation treats each world as rows of seven, so up from index j is index j
                    // - 7 in the same world.
                    if (j - 7 >= 0)
                    {
                        nav.selectOnUp = worldButtons[i][j - 7];
                    }
                    else if (i - 1 >= 0 && j < 7)
                    {
                        // From the first row, up goes to the matching column in the previous
                        // world's last row, e.g. a previous world of 10 buttons has 3 in its last
                        // row, so j = 1 goes to index 8 and j = 4 goes to index 9, its last
                        // button.
                        if (worldButtons[i - 1].Count % 7 - j > 0)
                        {
                            nav.selectOnUp = worldButtons[i - 1][worldButtons[i - 1].Count - (worldButtons[i - 1].Count % 7) + j];
                        }
                        else
                        {
                            nav.selectOnUp = worldButtons[i - 1][worldButtons[i - 1].Count - 1];
                        }
                    }
                    else if (i - 1 >= 0)
                    {
                        nav.selectOnUp = worldButtons[i - 1][worldButtons[i - 1].Count - 1];
                    }
                }
                catch (System.Exception e) { Debug.LogError($"Couldn't generate controller up navigation for: W{i}R{j}.\nError: {e}"); }

                try
                {
                    // Down moves seven places when that button exists; otherwise it moves into the
                    // next world, or does nothing in the last world.
                    if (j + 7 < worldButtons[i].Count)
                    {
                        nav.selectOnDown = worldButtons[i][j + 7];
                    }
                    else
                    {
                        if (i + 1 < worldButtons.Count && worldButtons[i].Count - j <= worldButtons[i].Count % 7)
                        {
                            try
                            {
                                // The index works out to j - 7, e.g. with 10 buttons, j = 8 goes
                                // to the next world's index 1; if that index is negative or too
                                // large, the catch falls back to column j or to the next world's
                                // last button.
                                nav.selectOnDown = worldButtons[i + 1][j - (7 + (worldButtons[i].Count % 7)) + worldButtons[i].Count % 7];
                            }
                            catch
                            {
                                if (j < worldButtons[i + 1].Count)
                                {
                                    nav.selectOnDown = worldButtons[i + 1][j];
                                }
                                else
                                {
                                    nav.selectOnDown = worldButtons[i + 1][worldButtons[i + 1].Count - 1];
                                }
                            }
                        }
                        else if (i + 1 < worldButtons.Count)
                        {
                            nav.selectOnDown = worldButtons[i + 1][0];
                        }
                    }
                }
                catch (System.Exception e) { Debug.LogError($"Couldn't generate controller down navigation for: W{i}R{j}.\nError: {e}"); }

                worldButtons[i][j].navigation = nav;
            }
        }

        // Gives the close button a path to the first room of the first world, pairing with the
        // left moves that point to it.
        if (worldButtons.Count > 0)
        {
            try
            {
                Navigation nav1 = new Navigation { mode = Navigation.Mode.Explicit };
                nav1.selectOnRight = worldButtons[0][0];
                GameObject.Find("Close Community Level Select Button").GetComponent<Button>().navigation = nav1;
            }
            catch (System.Exception e) 
            { Debug.LogError("Could not create close button navigation."); Debug.LogError(e); }
        }
    }

    public static void LoadCommunityLevel(string communityLevelPath)
    {
        // Listeners are told before the screen closes and the level load starts.
        AboutToBeDestroyed?.Invoke();

        instance.GetComponent<UIMovement>().Close(false);
        LevelLoadManager.LoadCommunityLevel(communityLevelPath);
    }

    public void OpenInbox()
    {
        // The new list window is closed straight away and then told to show the inbox.
        ListUI list = Instantiate(listUIPrefab, transform.parent).GetComponent<ListUI>();
        list.GetComponent<UIMovement>().Close(true);
        list.OpenInbox();
    }

    public void OpenWorkshopHomePage()
    {
    }

    /// <summary>
    /// Creates one room button under a world panel, giving it the explicit room path so that it
    /// doesn't work out a path of its own.
    /// </summary>
    static GameObject PlaceButton(string path, int number, Vector2 position, GameObject parent, bool locked)
    {
        GameObject newButton = Instantiate(instance.templateButton, position, Quaternion.identity, parent.transform);
        newButton.GetComponent<LevelSelectButton>().autoPath = false;
        newButton.GetComponent<LevelSelectButton>().path = path;
        newButton.GetComponent<RectTransform>().anchoredPosition = position;
        newButton.GetComponentInChildren<Text>().text = number.ToString();

        // Locked rooms stay visible but can't be pressed.
        newButton.GetComponent<Button>().interactable = !locked;

        return newButton;
    }

    /// <summary>
    /// Creates a world panel under the shared world parent and writes the name into the Text of its
    /// second child's first child.
    /// </summary>
    static GameObject PlaceWorld(string name, Vector2 position)
    {
        GameObject newWorldTitle = Instantiate(instance.templateWorldTitle, position, Quaternion.identity, instance.worldParent);
        newWorldTitle.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = name;

        return newWorldTitle;
    }

    public static void ScrollTo(float yPosition)
    {
        // Does nothing if no instance has been set.
        if (!instance)
        {
            return;
        }

        // Moves the target up by 450, or by 330 when speedrun panels are present, and clamps at 0,
        // e.g. 1000 becomes 550, or 670 with speedruns, and 300 becomes 0.
        yPosition -= 450;

        if (instance.hasSpeedruns)
        {
            yPosition += 120;
        }

        if (yPosition < 0)
        {
            yPosition = 0;
        }

        // Stopping running coroutines first means a new scroll replaces one that hasn't finished
        // instead of fighting it.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.ScrollToCoroutine(yPosition));
    }

    IEnumerator ScrollToCoroutine(float targetPosition)
    {
        float startingPosition = contentTransform.anchoredPosition.y;
        
        // The step is twelve times the frame time, so the eased scroll lasts about a twelfth of a
        // second, e.g. five frames at 60 fps with i = 0, 0.2, 0.4, 0.6 and 0.8.
        for (float i = 0; i < 1; i += Time.deltaTime * 12)
        {
            contentTransform.anchoredPosition = new Vector2(contentTransform.anchoredPosition.x, Mathf.Lerp(startingPosition, targetPosition, scrollCurve.Evaluate(i)));

            yield return new WaitForEndOfFrame();
        }

        // The loop stops before reaching 1, so this last line sets the exact target.
        contentTransform.anchoredPosition = new Vector2(contentTransform.anchoredPosition.x, targetPosition);
    }

    public void CloseButton()
    {
        if (closing)
        {
            return;
        }

        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);

        closing = true;
        AboutToBeDestroyed?.Invoke();

        // A fresh level select screen is created under the same parent before this one starts its
        // close movement.
        Instantiate(levelSelectPrefab, transform.parent);
        GetComponent<UIMovement>().Close(false);
        // The object stays alive for 0.5 seconds after the close starts, and then it is destroyed.
        Destroy(gameObject, 0.5f);
    }
}
