/*
 * Drives the official level select screen. On start it opens its UI, loads progression, enables or
 * disables each of the 12×10 room buttons (found by the names W{world}R{room}) and wires explicit
 * controller navigation between them. If the last room of world 12 is unlocked, it adds a speedrun
 * panel to each world and rewires navigation around those panels. Otherwise it hides the
 * all-worlds speedrun header and shifts the select buttons up. Static members let other scripts
 * reach the current screen, and AboutToBeDestroyed is raised before the screen closes or loads a
 * level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UITransitions;
using Rewired;
using UnityEngine;


public class LevelSelect : MonoBehaviour
{
    /// <summary>
    /// Rewired player 0, polled every frame in Update for the UICancel action.
    /// </summary>
    private Player player;
    /// <summary>
    /// Holds the most recently enabled screen. The static LoadLevel and ScrollTo dereference it, so
    /// they need a live instance.
    /// </summary>
    public static LevelSelect instance = null;
    /// <summary>
    /// Set by CloseButton and checked by both close paths, so repeated presses during the destroy
    /// delay do nothing.
    /// </summary>
    public bool closing = false;

    [SerializeField]
    private GameObject titleScreenPrefab;
    [SerializeField]
    private GameObject communityPacksScreenPrefab;
    [SerializeField]
    private GameObject gameUIPrefab;
    [SerializeField]
    private GameObject touchControlsPrefab;

    [SerializeField]
    private GameObject viewTemplate;

    [SerializeField]
    private Transform viewParent;

    [SerializeField]
    private RectTransform contentTransform;

    [SerializeField]
    private AnimationCurve scrollCurve;
    
    public static System.Action<string> LoadLevelAction;

    /// <summary>
    /// GenerateView indexes this with world - 1 for worlds 2 to 12, so it needs at least 12
    /// entries.
    /// </summary>
    [SerializeField]
    public List<Color> worldColors;

    /// <summary>
    /// Raised by LoadLevel, CommunityPacksButton and CloseButton before this screen goes away.
    /// </summary>
    public static System.Action AboutToBeDestroyed;

    [SerializeField]
    private UIMovement mobileCloudDataLoadNotice;

    /// <summary>
    /// Instantiated once per world panel by AddWorldSpeedrunUI. Its children are read by index: 0
    /// for the background, 2 for the time display and 3 for the start button.
    /// </summary>
    [SerializeField]
    private GameObject worldSpeedrunPrefab;

    private void Awake()
    {
        // Fetched in Awake so Update can use it from the first frame.
        player = ReInput.players.GetPlayer(0);
    }

    private void OnEnable()
    {
        // Whichever LevelSelect was enabled last becomes the target of the static methods.
        instance = this;
    }

    private void Start()
    {
        GetComponent<UIMovement>().Open();
        mobileCloudDataLoadNotice.gameObject.SetActive(false);
        // W1R1 is used as the recovery button because CheckForLockedRooms always leaves it
        // interactable.
        CanvasManager.SetRecoveryButton(GameObject.Find("W1R1").GetComponent<Button>());
        // Progression must be loaded before CheckForLockedRooms, because every unlock check below
        // reads it.
        ProgressionSystem.Load();
        CheckForLockedRooms();

        // Unlocking world 12 room 10 decides whether the speedrun UI is built.
        if (ProgressionSystem.CheckIfOfficialRoomUnlocked(12, 10))
        {
            // All worlds speedrun functionality
            string[] guids = new string[]
            {
                "d13309c1-6f5d-4dc5-998c-74eb3e080e94",
                "f1282f0e-4939-4698-b18f-5879c158d8cb",
                "071ca262-30b0-41ad-9b8c-8985e3e3213f",
                "f8294612-fe4b-4875-9249-121759b4c065",
                "17cc16ee-792a-45f7-8768-0de5ff0b71c4",
                "78c43bcd-216c-4007-b534-4136c609345b",
                "d7915beb-6944-4abd-981c-52033df3f4f8",
                "cc2ea206-1777-4e62-ae76-f456bddb1dba",
                "137af624-71fb-4a1f-9ee5-701caa2b0ec3",
                "f43e9f4f-4b99-4aa6-bfac-b8176302a455",
                "f3d38a42-4924-420d-9731-542320f5fb24",
                "45063969-725b-45ec-a53c-52c1f7c48a88"
            };

            // There is one GUID per world, in world order. AddWorldSpeedrunUI indexes this array
            // by the count of world panels processed, so it needs at least as many entries as
            // there are non-community children under viewParent.
            AddWorldSpeedrunUI(viewParent, contentTransform, worldSpeedrunPrefab, guids, 0);
            
            // The all-worlds time uses its own GUID, with version 0 like the per-world panels.
            GameObject.Find("Speedrun All Worlds Time").GetComponent<SpeedrunTimeLevelSelectDisplay>().Load("8651f68f-f757-4108-a6f9-28afd861a110", 0);
        }
        else // Didn't finish the game
        {
            // Without the speedrun header, its space is reclaimed below.
            GameObject.Find("Speedrun All Worlds Parent").SetActive(false);

            for (int i = 0; i < GameObject.Find("Select Buttons Parent").transform.childCount; i++)
            {
                // Each child of the select buttons parent moves up by 150 units.
                GameObject.Find("Select Buttons Parent").transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 150);
            }
        }
    }

    private void Update()
    {
        if (player.GetButtonDown("UICancel"))
        {
            // Cancel does not close the screen while a challenge explanation canvas clone exists.
            if (!GameObject.Find("Challenge Explanation Canvas(Clone)"))
            {
                CloseButton();
            }
        }
    }

    /// <summary>
    /// Sets each room button's interactable state from progression, grants world achievements and
    /// then rebuilds navigation. GameObject.Find only returns active objects. For that reason the
    /// mask is turned off and every visibility checker is forced visible before the name lookups,
    /// and the mask is turned back on afterwards.
    /// </summary>
    public void CheckForLockedRooms()
    {
        transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<RectMask2D>().enabled = false;

        // Disable level visibility checkers
        LevelSelectWorldVisibilityCheck[] visibilityCheckers = FindObjectsOfType<LevelSelectWorldVisibilityCheck>();

        foreach (var visibilityChecker in visibilityCheckers)
        {
            visibilityChecker.ForceVisibility(true);
        }

        // Get achievements for unlocked world challenges
        try
        {
            // A failure here is only logged, so room unlocking still runs.
            ChallengeSystem.ChallengeManager.UnlockAllCompletedChallengeAchievements();
        }
        catch (Exception exception)
        {
            UnityEngine.Debug.Log($"Unable to unlock world challenge achievements: {exception}");
        }

        // Holds the previous room in scan order (W1R1 … W1R10, W2R1 …). When a room is unlocked,
        // the room before it is made interactable too. Example: if W3R4 is unlocked, W3R3 is
        // enabled even if its own check had disabled it.
        Button lastButton = null;

        for (int world = 1; world <= 12; world++)
        {
            for (int room = 1; room <= 10; room++)
            {
                GameObject levelSelectButton = GameObject.Find($"W{world}R{room}");

                // World 1 room 1 is always playable, whatever the progression data says.
                if (world == 1 && room == 1)
                {
                    levelSelectButton.GetComponent<Button>().interactable = true;
                }
                else if (ProgressionSystem.CheckIfOfficialRoomUnlocked(world, room))
                {
                    try
                    {
                        levelSelectButton.GetComponent<Button>().interactable = true;

                        // Set a past button as interactable if it is disabled
                        if (lastButton)
                        {
                            lastButton.interactable = true;
                        }

                        // Reaching room 1 of a world counts as finishing the world before it.
                        // Example: W4R1 unlocked grants achievement 3.
                        if (world != 1 && room == 1)
                        {
                            ProgressionSystem.UnlockProgressionAchievement(world - 1);
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        // Rooms that are not unlocked are disabled. Exceptions while setting the
                        // flag are swallowed.
                        levelSelectButton.GetComponent<Button>().interactable = false;
                    }
                    catch { }
                }

                lastButton = levelSelectButton.GetComponent<Button>();
            }
        }

        // World 12 has no following world, so its achievement is granted when its own room 10 is
        // unlocked.
        if (ProgressionSystem.CheckIfOfficialRoomUnlocked(12, 10))
        {
            ProgressionSystem.UnlockProgressionAchievement(12);
        }
        
        transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<RectMask2D>().enabled = true;

        foreach (var visibilityChecker in visibilityCheckers)
        {
            visibilityChecker.ForceVisibility(true);
        }

        // Navigation is built last because it reads the interactable flags set above.
        SetLevelSelectButtonNavigation();
    }

    /// <summary>
    /// Clones viewTemplate for worlds 2 to 12 under viewParent. World i is placed at y = -50 +
    /// (-600 × (i - 1)): world 2 sits at -650 and world 12 at -6650. Children are renamed to the
    /// names the other methods search for, tinted with worldColors[i - 1] and given a localized
    /// title key.
    /// </summary>
    private void GenerateView()
    {
        instance = this;

        int topWorld = 12;
        int topLevel = 10;

        float offset = -50;
        float worldHeight = -600;

        for (int i = 2; i <= topWorld; i++)
        {
            Debug.Log($"[LevelSelect] Generating World {i} view.");

            GameObject worldParent = Instantiate(viewTemplate, viewParent);
            worldParent.name = $"World {i} Parent";

            worldParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, offset + (worldHeight * (i - 1)));

            worldParent.transform.GetChild(0).gameObject.name = $"World {i} Background Mask";
            worldParent.transform.GetChild(0).GetChild(0).gameObject.name = $"World {i} Background";
            worldParent.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = worldColors[i - 1];
            worldParent.transform.GetChild(1).gameObject.name = $"World {i} Symbol";
            worldParent.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<Image>().color = worldColors[i - 1];
            // The setter is bound to the text first, then given its key, then refreshed.
            // UpdateText must come after the key is assigned.
            worldParent.transform.GetChild(1).GetComponentInChildren<Language.UILanguageSetter>().SetText(worldParent.transform.GetChild(1).GetComponentInChildren<Text>());
            worldParent.transform.GetChild(1).GetComponentInChildren<Language.UILanguageSetter>().key = $"LEVELSELECT_WORLD{i}_TITLE";
            worldParent.transform.GetChild(1).GetComponentInChildren<Language.UILanguageSetter>().UpdateText();

            for (int j = 1; j <= topLevel; j++)
            {
                // Room buttons are template children 2 to 11 (j + 1 for rooms 1 to 10).
                GameObject levelSelectButton = worldParent.transform.GetChild(j + 1).gameObject;

                levelSelectButton.name = $"W{i}R{j}";
                // Navigation is reset to the default here; SetLevelSelectButtonNavigation later
                // replaces it with explicit links.
                levelSelectButton.GetComponent<Button>().navigation = new Navigation();
                levelSelectButton.GetComponent<LevelSelectButton>().UpdateWorldAndRoom();
            }
        }
    }

    /// <summary>
    /// Each world is laid out as two rows of five rooms: rooms 1–5 on top and 6–10 below. The
    /// world's challenge button sits above the rows. Its down link goes to R5, and from world 2 on
    /// its up link goes to the previous world's R10.
    /// </summary>
    private void SetLevelSelectButtonNavigation()
    {
        for (int world = 1; world <= 12; world++)
        {
            Button worldChallengeButton = GameObject.Find($"World {world} Challenge Button").GetComponent<Button>();

            Navigation worldChallengeButtonNavigation = worldChallengeButton.navigation;
            worldChallengeButtonNavigation.selectOnDown = GameObject.Find($"W{world}R5").GetComponent<Button>();

            if (world > 1)
            {
                worldChallengeButtonNavigation.selectOnUp = GameObject.Find($"W{world - 1}R10").GetComponent<Button>();
            }
            worldChallengeButton.navigation = worldChallengeButtonNavigation;

            for (int room = 1; room <= 10; room++)
            {
                GameObject levelButton = GameObject.Find($"W{world}R{room}");

                // Only interactable rooms get new explicit navigation; locked rooms keep whatever
                // they had.
                if (levelButton.GetComponent<Button>().interactable)
                {
                    Navigation levelButtonNavigation = new Navigation();
                    levelButtonNavigation.mode = Navigation.Mode.Explicit;

                    // Rooms 1 and 6 start a row, so left goes to the close button if that button
                    // is interactable. Other rooms go left to the previous room.
                    if (room == 1 || room == 6)
                    {
                        var closeLevelSelectButton = GameObject.Find("Close Level Select Button").GetComponent<Button>();
                        if (closeLevelSelectButton.interactable)
                        {
                            levelButtonNavigation.selectOnLeft = closeLevelSelectButton;
                        }
                    }
                    else if (room != 1)
                    {
                        levelButtonNavigation.selectOnLeft = GameObject.Find($"W{world}R{room - 1}").GetComponent<Button>();
                    }
                    else if (room == 1 && world != 1)
                    {
                        levelButtonNavigation.selectOnLeft = GameObject.Find($"W{world - 1}R{10}").GetComponent<Button>();
                    }

                    // Rooms 5 and 10 end a row, so right goes to the community packs button. Other
                    // rooms link right only if the next room is interactable, so navigation stops
                    // at the first locked room.
                    if (room == 5 || room == 10)
                    {
                        var communityLevelSelectButton = GameObject.Find("Community Packs Button").GetComponent<Button>();
                        if (communityLevelSelectButton.interactable)
                        {
                            levelButtonNavigation.selectOnRight = communityLevelSelectButton;
                        }
                    }
                    else
                    {
                        var levelButtonButton = GameObject.Find($"W{world}R{room + 1}").GetComponent<Button>();
                        if (levelButtonButton.interactable)
                        {
                            levelButtonNavigation.selectOnRight = levelButtonButton;
                        }
                    }

                    // Bottom-row rooms go up to the room five before them. Top-row rooms in worlds
                    // 2 and later go up to their world's challenge button. World 1's top row gets
                    // no up link here.
                    if (room >= 6 && room <= 10)
                    {
                        levelButtonNavigation.selectOnUp = GameObject.Find($"W{world}R{room - 5}").GetComponent<Button>();
                    }
                    else if (room >= 1 && room <= 5 && world != 1)
                    {
                        if (worldChallengeButton)
                        {
                            levelButtonNavigation.selectOnUp = worldChallengeButton;
                        }
                        else
                        {
                            levelButtonNavigation.selectOnUp = GameObject.Find($"W{world - 1}R{room + 5}").GetComponent<Button>();
                        }
                    }

                    // Top-row rooms go down to room + 5 when it is interactable. Bottom-row rooms
                    // go down to the next world's room - 5: W3R7 goes to W4R2. World 12's bottom
                    // row has no down link.
                    if (room >= 1 && room <= 5)
                    {
                        var levelButtonButton = GameObject.Find($"W{world}R{room + 5}").GetComponent<Button>();
                        if (levelButtonButton.interactable)
                        {
                            levelButtonNavigation.selectOnDown = levelButtonButton;
                        }
                    }
                    else if (room >= 6 && room <= 10 && world != 12)
                    {
                        var levelButtonButton = GameObject.Find($"W{world + 1}R{room - 5}").GetComponent<Button>();
                        if (levelButtonButton.interactable)
                        {
                            levelButtonNavigation.selectOnDown = levelButtonButton;
                        }
                    }

                    levelButton.GetComponent<Button>().navigation = levelButtonNavigation;
                }
            }
        }

        // Fresh Navigation structs replace the side buttons' links entirely: close goes right to
        // W1R1, and community packs goes left to W1R5.
        Navigation closeLevelSelectNavigation = new Navigation();
        closeLevelSelectNavigation.mode = Navigation.Mode.Explicit;
        closeLevelSelectNavigation.selectOnRight = GameObject.Find("W1R1").GetComponent<Button>();
        GameObject.Find("Close Level Select Button").GetComponent<Button>().navigation = closeLevelSelectNavigation;

        Navigation communityLevelSelectNavigation = new Navigation();
        communityLevelSelectNavigation.mode = Navigation.Mode.Explicit;
        communityLevelSelectNavigation.selectOnLeft = GameObject.Find("W1R5").GetComponent<Button>();
        GameObject.Find("Community Packs Button").GetComponent<Button>().navigation = communityLevelSelectNavigation;
    }

    /// <summary>
    /// Notifies listeners, plays the current instance's close animation, loads the level and then
    /// applies the official pack settings. This needs instance to be set.
    /// </summary>
    public static void LoadLevel(string levelPath)
    {
        AboutToBeDestroyed?.Invoke();

        LevelSelect.instance.GetComponent<UIMovement>().Close();
        LevelLoadManager.LoadLevel(levelPath);
        WorldPackSettings.LoadOfficialPackSettings();
    }

    /// <summary>
    /// The target is the room's y minus 450, plus 120 when the speedrun header is present, clamped
    /// at 0. Example: y = 1000 with the header gives 670. Example: y = 300 without it gives -150,
    /// which clamps to 0.
    /// </summary>
    public static void ScrollTo(float yPosition)
    {
        yPosition -= 450f;
        if (ProgressionSystem.CheckIfOfficialRoomUnlocked(12, 10))
        {
            yPosition += 120f;
        }

        if (yPosition < 0f)
        {
            yPosition = 0f;
        }

        // Any running scroll is stopped first so two tweens never fight over the content position.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.ScrollToCoroutine(yPosition));
    }

    private IEnumerator ScrollToCoroutine(float targetPosition)
    {
        float startingPosition = contentTransform.anchoredPosition.y;

        // i advances by deltaTime × 12, so the eased lerp lasts about 1/12 of a second whatever
        // the frame rate.
        for (float i = 0; i < 1; i += Time.deltaTime * 12)
        {
            contentTransform.anchoredPosition = new Vector2(contentTransform.anchoredPosition.x, Mathf.Lerp(startingPosition, targetPosition, scrollCurve.Evaluate(i)));
            yield return new WaitForEndOfFrame();
        }

        // The loop exits before reaching exactly 1, so the final position is set directly.
        contentTransform.anchoredPosition = new Vector2(contentTransform.anchoredPosition.x, targetPosition);
    }

    /// <summary>
    /// Puts one speedrun panel near the top of content. The panel is 40 units narrower than the
    /// prefab, content grows by 180, and every child of view after index 0 moves down by 80.
    /// </summary>
    public static void AddPackSpeedrunUI(Transform view, RectTransform content, GameObject prefab, string guid, int version)
    {
        // Instantiate the speedrun time prefab
        RectTransform speedrunTimeTransform = Instantiate(prefab, Vector3.zero, Quaternion.identity, content).GetComponent<RectTransform>();
        speedrunTimeTransform.anchoredPosition = new Vector2(0, 20);
        speedrunTimeTransform.sizeDelta = speedrunTimeTransform.sizeDelta - new Vector2(40, 0);

        // Set guid for leaderboard display
        speedrunTimeTransform.GetChild(2).GetComponent<SpeedrunTimeLevelSelectDisplay>().Load(guid, version);

        // Modify content transform offset accordingly
        content.sizeDelta += new Vector2(0, 180);

        for (int i = 1; i < view.childCount; i++)
        {
            view.GetChild(i).GetComponent<RectTransform>().anchoredPosition += new Vector2(0f, -80f);
        }
    }

    /// <summary>
    /// For each world panel under view, inserts a speedrun panel and threads its start button into
    /// controller navigation. Children named Community Pack Info(Clone) are skipped. worldIndex
    /// counts only processed panels, while i counts all children.
    /// </summary>
    public static void AddWorldSpeedrunUI(Transform view, RectTransform content, GameObject prefab, string[] guids, int version)
    {
        Button allWorldsSpeedrunButton = GameObject.Find("Start All Worlds Speedrun Button").GetComponent<Button>();
        Button lastHeaderButton = null;
        int worldIndex = 0;
        for (int i = 0; i < view.childCount; i++)
        {
            if (view.GetChild(i).gameObject.name == "Community Pack Info(Clone)")
            {
                continue;
            }

            RectTransform world = view.GetChild(i).GetComponent<RectTransform>();

            // Offset all worlds down by 90 so there's room for the start button
            float offset = 90;
            world.sizeDelta += new Vector2(0, offset);
            // Each panel grows by 90 and moves down by 90 × i, which makes room for the growth of
            // the panels above it. Example: the child at i = 3 moves down 270.
            world.anchoredPosition += new Vector2(0, -offset * i);

            Button lastLevelInWorld = null;

            // If child 1 has exactly three children, the third one's Button becomes
            // lastLevelInWorld. Otherwise it stays null and the fallback branches below apply.
            if (world.GetChild(1).childCount == 3)
            {
                lastLevelInWorld = world.GetChild(1).GetChild(2).GetComponent<Button>();
            }

            Color originalColor = world.GetChild(0).GetChild(0).GetComponent<Image>().color;
            // Each colour channel is lightened by 0.1: (0.2, 0.4, 0.6) becomes (0.3, 0.5, 0.7).
            Color newColor = originalColor + new Color(0.1f, 0.1f, 0.1f);

            RectTransform newLevel = Instantiate(prefab, Vector3.zero, Quaternion.identity, world).GetComponent<RectTransform>();
            // The panel goes at sibling index 2, so the level buttons start at child 3. numLevels
            // and the row searches below rely on that.
            newLevel.SetSiblingIndex(2);
            newLevel.anchoredPosition = new Vector2(0f, 20f);

            Button newLevelButton = newLevel.GetChild(3).GetComponent<Button>();

            // Anchor to the top center while keeping the position
            Vector3 startPos = newLevel.position;
            newLevel.anchorMin = new Vector2(0.5f, 1);
            newLevel.anchorMax = new Vector2(0.5f, 1);
            // The world position is saved before the anchors change and restored after, so moving
            // the anchor to top-centre does not shift the panel.
            newLevel.position = startPos;

            // Set colors
            newLevel.GetChild(0).GetChild(0).GetComponent<Image>().color = originalColor;
            newLevel.GetChild(3).GetChild(0).GetComponent<Image>().color = newColor;

            // Set speedrun start and times
            newLevel.GetChild(3).GetComponent<SpeedrunStartButton>().world = worldIndex + 1;
            newLevel.GetChild(2).GetComponent<SpeedrunTimeLevelSelectDisplay>().worldIndex = worldIndex;
            newLevel.GetChild(2).GetComponent<SpeedrunTimeLevelSelectDisplay>().Load(guids[worldIndex], version);

            // World navigation
            List<Button> levelButtonArray = new List<Button>();

            int numLevels = world.childCount - 3;

            // This finds the first child of the last row. With 10 levels the offset is 5, so
            // children 8 to 12 (rooms 6–10) are searched. With 7 levels the offset is 2, so
            // children 8 and 9 are searched. Children without a LevelSelectButton are skipped.
            int lastRowStartingOffset = numLevels % 5 == 0 ? 5 : numLevels % 5;

            for (int childIndex = numLevels - lastRowStartingOffset + 3; childIndex < world.childCount; childIndex++)
            {
                if (world.GetChild(childIndex).GetComponent<LevelSelectButton>())
                {
                    levelButtonArray.Add(world.GetChild(childIndex).GetComponent<Button>());
                }
            }

            Navigation IEdgeNavigation = levelButtonArray[0].navigation;
            // The first bottom-row button's down target is captured before it is overwritten. The
            // start button then goes down to it, so the start button sits between this world's
            // bottom row and whatever used to follow it.
            Selectable firstWorldLevelButtonNavigation = IEdgeNavigation.selectOnDown;

            foreach (Button button in levelButtonArray)
            {
                Navigation popNavigation = button.navigation;
                popNavigation.selectOnDown = newLevelButton;
                button.navigation = popNavigation;
            }

            Navigation speedrunStartNavigation = newLevelButton.navigation;
            speedrunStartNavigation.selectOnUp = levelButtonArray[levelButtonArray.Count - 1];
            speedrunStartNavigation.selectOnDown = firstWorldLevelButtonNavigation;
            newLevelButton.navigation = speedrunStartNavigation;

            // For the header
            if (lastLevelInWorld && worldIndex == 0)
            {
                Navigation headerNavigation = lastLevelInWorld.navigation;
                headerNavigation.selectOnUp = allWorldsSpeedrunButton;
                lastLevelInWorld.navigation = headerNavigation;

                Navigation allWorldSelectNavigation = allWorldsSpeedrunButton.navigation;
                allWorldSelectNavigation.selectOnDown = lastLevelInWorld;
                allWorldsSpeedrunButton.navigation = allWorldSelectNavigation;
            }

            // All other worlds
            if (lastHeaderButton || i == 0)
            {
                List<Button> topLevelButtonArray = new List<Button>();
                int layerCount = numLevels >= 5 ? 5 : numLevels;

                for (int childIndex = 3; childIndex < layerCount + 3; childIndex++)
                {
                    if (world.GetChild(childIndex).GetComponent<LevelSelectButton>())
                    {
                        topLevelButtonArray.Add(world.GetChild(childIndex).GetComponent<Button>());
                    }
                }

                foreach (Button button in topLevelButtonArray)
                {
                    Navigation topNavigation = button.navigation;

                    if (lastLevelInWorld)
                    {
                        topNavigation.selectOnUp = lastLevelInWorld;
                    }
                    else // If no last level, use all worlds overall instead
                    {
                        topNavigation.selectOnUp = lastHeaderButton != null ? lastHeaderButton : allWorldsSpeedrunButton;
                    }
                    button.navigation = topNavigation;
                }

                // All levels completed
                if (!lastLevelInWorld && !lastHeaderButton)
                {
                    Navigation allWorldIEdgeNavigation = allWorldsSpeedrunButton.navigation;
                    allWorldIEdgeNavigation.selectOnDown = topLevelButtonArray[topLevelButtonArray.Count - 1];
                    allWorldsSpeedrunButton.navigation = allWorldIEdgeNavigation;
                }
            }

            // Previous header
            if (lastLevelInWorld && lastHeaderButton)
            {
                Navigation lastHeaderNavigation = lastHeaderButton.navigation;
                lastHeaderNavigation.selectOnDown = lastLevelInWorld;
                lastHeaderButton.navigation = lastHeaderNavigation;
            }

            lastHeaderButton = newLevelButton;
            worldIndex++;
        }

        // Content grows by 90 per child of view, skipped community children included.
        content.sizeDelta += new Vector2(0, view.childCount * 90f);
    }

    /// <summary>
    /// Opens the community packs screen as a sibling, plays the close animation and destroys this
    /// screen after 1 second. It does not set closing itself.
    /// </summary>
    public void CommunityPacksButton()
    {
        if (closing)
        {
            return;
        }

        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
        AboutToBeDestroyed?.Invoke();
        Instantiate(communityPacksScreenPrefab, Vector3.zero, Quaternion.identity, transform.parent);
        GetComponent<UIMovement>().Close();
        Destroy(gameObject, 1f);
    }

    public void CloseButton()
    {
        if (closing)
        {
            return;
        }

        // While the community screen spawned by CommunityPacksButton exists, closing is refused,
        // so the title screen is not opened on top of it during the 1-second destroy delay.
        if (GameObject.Find("Community Level Select Screen Canvas(Clone)"))
        {
            return;
        }

        // closing is set before anything is spawned, so any later call returns at the first guard.
        closing = true;

        AboutToBeDestroyed?.Invoke();
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        Instantiate(titleScreenPrefab, Vector3.zero, Quaternion.identity, transform.parent);

        GetComponent<UIMovement>().Close();
        // The half-second delay lets the UIMovement close animation play before the object is
        // removed.
        Destroy(gameObject, 0.5f);
    }
}
