/*
 * Runs the in-game pause menu. Pressing Pause, or UICancel while paused, toggles pause through the
 * TogglePause coroutine unless another overlay canvas is open. Pausing shows the menu graphics,
 * waits 0.2 real seconds, then freezes time, audio and any speedrun timer. Unpausing reverses
 * these steps and hides the graphics after the same wait. The static pauseStatusChanging flag
 * blocks a second toggle while one is running, and a 0.1-second uiCooldown stops buttons from
 * firing back to back. Each restart and exit is announced through static Action hooks.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Cinemachine;

using Rewired;

public class PauseScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Start so that StaticExitButton can reach the menu.
    /// </summary>
    private static PauseScreen instance;

    private Rewired.Player player;
    private Cat.CatHealth catHealth;

    public static bool Paused { get; private set; }
    /// <summary>
    /// Static, so it is shared by every instance. It is cleared at the end of TogglePause, and also
    /// on its early exit.
    /// </summary>
    private static bool pauseStatusChanging = false;

    [SerializeField] private Text roomInfo;

    [SerializeField] private RectTransform restartButton, continueButton, exitButton, speedrunRestartButton;

    public static Action pauseScreenPauseAction;
    public static Action pauseScreenUnPauseAction;
    public static Action pauseScreenRestartAction;
    public static Action pauseScreenSpeedrunRunRestartAction;
    public static Action pauseScreenExitAction;

    [SerializeField] private Image[] pauseScreenImages;
    [SerializeField] private Text[] pauseScreenTexts;

    [SerializeField] private GameObject settingsScreenPrefab, historyScreenPrefab;

    /// <summary>
    /// Seconds left before the buttons respond again. It counts down in unscaled time, so it keeps
    /// running while time is frozen.
    /// </summary>
    private float uiCooldown = 0.0f;

    private void Start()
    {
        instance = this;

        player = ReInput.players.GetPlayer(0);

        catHealth = GameObject.Find("Cat").GetComponent<Cat.CatHealth>();

        // Both events refresh the world and room label. OnDestroy removes the same handlers so
        // that a destroyed menu is not called.
        LevelSelect.LoadLevelAction += UpdateRoomInfo;
        PolyMap.MapManager.PolyMapLoadedAction += UpdateRoomInfo;

        ReInput.ControllerDisconnectedEvent += ControllerDisconnected;

        for (int i = 0; i < pauseScreenImages.Length; i++)
        {
            pauseScreenImages[i].enabled = false;
        }
        for (int i = 0; i < pauseScreenTexts.Length; i++)
        {
            pauseScreenTexts[i].enabled = false;
        }

        if (SpeedrunMode.Active)
        {
            // In speedrun mode the three standard buttons shift 150 units right, and the speedrun
            // restart button is placed at the mirror of the exit button's x. Example: an exit
            // button at 100 moves to 250, so speedrun restart sits at -250.
            restartButton.anchoredPosition += new Vector2(150f, 0f);
            continueButton.anchoredPosition += new Vector2(150f, 0f);
            exitButton.anchoredPosition += new Vector2(150f, 0f);
            speedrunRestartButton.anchoredPosition = new Vector2(-exitButton.anchoredPosition.x, 0f);
        }
        else
        {
            speedrunRestartButton.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        LevelSelect.LoadLevelAction -= UpdateRoomInfo;
        PolyMap.MapManager.PolyMapLoadedAction -= UpdateRoomInfo;

        ReInput.ControllerDisconnectedEvent -= ControllerDisconnected;
    }

    private void Update()
    {
        if (uiCooldown > 0.0f)
        {
            // Subtracts first and then clamps to 0..1, so a cooldown of 0.1 reaches 0 once 0.1
            // unscaled seconds have passed.
            uiCooldown = Mathf.Clamp01(uiCooldown -= Time.unscaledDeltaTime);
        }

        if (!pauseStatusChanging)
        {
            // UICancel counts only while already paused, so it can unpause but never pause.
            if(player.GetButtonDown("Pause") || (Paused && player.GetButtonDown("UICancel")))
            {
                // These checks look objects up by their spawned names, so renaming those prefabs
                // would turn the check off.
                if(!GameObject.Find("Settings Canvas(Clone)") 
                    && !GameObject.Find("Text History Canvas(Clone)") 
                    && !GameObject.Find("Room Editor Canvas(Clone)")
                    && !GameObject.Find("Speedrun Start Countdown(Clone)"))
                {
                    StartCoroutine(TogglePause());
                }
            }
        }
    }

    private void UpdateRoomInfo(string path)
    {
        // A string with no directory separator is replaced by the last loaded map path, so the
        // label can still be built.
        if (path.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1)
        {
            path = PolyMap.MapManager.LastLoadedPolyMapPath;
        }

        try
        {
            // The last two path parts give the world and the room. Example: a path ending in
            // Forest and then Cave shows "Forest – Cave". A path with only one part throws, and
            // the label is cleared.
            string[] pathSplit = path.Split(System.IO.Path.DirectorySeparatorChar);
            string roomName = pathSplit[pathSplit.Length - 1];
            string worldName = pathSplit[pathSplit.Length - 2];

            roomInfo.text = worldName + " – " + roomName;
        }
        catch
        {
            roomInfo.text = "";
        }
    }

    private void ControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("Controller '" + args.name + "' has been disconnected.");

        // Returns early when the cat has no head. Otherwise an unpaused game is paused through the
        // button path, which still honours uiCooldown and the dying check.
        if (!GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().Head) //If cats exists
        {
            return;
        }

        if (!Paused)
        {
            TogglePauseButton();
        }
    }

    private void SteamOverlayStatusChanged()
    {
    }

    public void SettingsButton()
    {
        if (uiCooldown > 0.0f)
        {
            return;
        }

        SetUICooldown();

        if (GameObject.Find("Settings Canvas(Clone)"))
        {
            return;
        }

        GameObject settingsScreen = Instantiate(settingsScreenPrefab, Vector3.zero, Quaternion.identity, transform.parent.parent);
        settingsScreen.GetComponent<UITransitions.UIMovement>().OpenButton();
        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);

        // The dropdown is looked up after the settings screen is instantiated, since
        // GameObject.Find can only find it once it is in the scene.
        CanvasManager.SetRecoveryButton(GameObject.Find("Resolution Dropdown").GetComponent<Dropdown>());

        settingsScreen.GetComponent<GameSettingsUI>().SetFocus(true);
    }

    public void TogglePauseButton()
    {
        if (uiCooldown > 0.0f)
        {
            return;
        }

        SetUICooldown();

        UIAudio.PlayAudio(UIAudio.Effect.ShortClick);

        // The click plays even when the toggle is refused because a toggle is in progress or the
        // cat is dying.
        if (!pauseStatusChanging && !catHealth.Dying)
        {
            StartCoroutine(TogglePause());
        }
    }

    public void RestartButton()
    {
        if (uiCooldown > 0.0f)
        {
            return;
        }

        SetUICooldown();

        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);

        // Load last loaded level
        if (PolyMap.MapManager.LastLoadedPolyMapPath.Contains("Official Maps"))
        {
            // Official maps are reloaded using the part of the path after the temporary cache
            // path. Any other path is loaded as a community level.
            LevelLoadManager.LoadLevel(PolyMap.MapManager.LastLoadedPolyMapPath.Remove(0, PolyMap.MapManager.LastLoadedPolyMapPath.IndexOf(Application.temporaryCachePath) + Application.temporaryCachePath.Length));
        }
        else
        {
            LevelLoadManager.LoadCommunityLevel(PolyMap.MapManager.LastLoadedPolyMapPath);
        }

        // The checkpoint, health and controls are reset so that the reload starts with a living
        // cat that can be controlled.
        GameObject.Find("Cat").GetComponentInParent<Cat.CatPartManager>().CheckpointPassed = false;
        GameObject.Find("Cat").GetComponent<Cat.CatHealth>().RefillHealth(); // fix for bug where character spawns dead because restarted off the spike

        GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowControl = true;
        GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowMovement = true;

        try
        {
            // Any exception from the camera reset, such as a missing FollowPlayer, is swallowed.
            Camera.main.GetComponent<FollowPlayer>().GoToSpawnpoint();
        }
        catch
        {

        }

        // TogglePause flips the current state, so from the open menu this resumes play.
        StartCoroutine(TogglePause());

        pauseScreenRestartAction?.Invoke();

        CanvasManager.SetRecoveryButton(null);

        // Had some jank where the pause menu was reenabled before reenabling camera bounds, so just to be safe do this as well
        GameObject.Find("Main Cinemachine Virtual Camera").GetComponent<CinemachineVirtualCamera>().enabled = true;
    }

    public void RestartSpeedrunButton()
    {
        if (uiCooldown > 0.0f)
        {
            return;
        }

        SetUICooldown();

        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);

        // Load last loaded level

        string tempSpeedrunStartMap = SpeedrunMode.SpeedrunStartMapPath;

        SpeedrunMode.Cleanup();

        GameObject.Find("Cat").GetComponentInParent<Cat.CatPartManager>().CheckpointPassed = false;
        GameObject.Find("Cat").GetComponent<Cat.CatHealth>().RefillHealth(); // fix for bug where character spawns dead because restarted off the spike

        GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowControl = true;
        GameObject.Find("Cat").GetComponent<Cat.CatControls>().AllowMovement = true;

        StartCoroutine(TogglePause());

        pauseScreenRestartAction?.Invoke();

        CanvasManager.SetRecoveryButton(null);

        // Had some jank where the pause menu was reenabled before reenabling camera bounds, so just to be safe do this as well
        GameObject.Find("Main Cinemachine Virtual Camera").GetComponent<CinemachineVirtualCamera>().enabled = true;

        // The speedrun is reactivated and its countdown spawned before the start map loads. The
        // speedrun restart hook fires last.
        SpeedrunMode.Activate();

        GameObject.Find("Game Canvas(Clone)").GetComponent<GameUI>().SpawnSpeedrunStartCountdown();

        if (tempSpeedrunStartMap.Contains("Official Maps"))
        {
            LevelLoadManager.LoadLevel(tempSpeedrunStartMap.Remove(0, PolyMap.MapManager.LastLoadedPolyMapPath.IndexOf(Application.temporaryCachePath) + Application.temporaryCachePath.Length));
        }
        else
        {
            LevelLoadManager.LoadCommunityLevel(tempSpeedrunStartMap);
        }

        pauseScreenSpeedrunRunRestartAction?.Invoke();
    }

    public void ExitButton()
    {
        if (uiCooldown > 0.0f)
        {
            return;
        }

        SetUICooldown();

        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);

        pauseScreenExitAction?.Invoke();

        // Reset some controls in case player is pausing to exit before the cat is dead
        TimeController.UnFreezeTime();
        Paused = false;
        AudioListener.pause = false;

        if (ReInput.controllers.joystickCount == 0)
        {
            Cursor.visible = true;
        }

        SceneManager.LoadScene("Game");
    }

    public static void StaticExitButton()
    {
        // Uses the instance stored in Start, so a PauseScreen must have started first.
        instance.ExitButton();
    }

    public void ShowTextHistoryButton()
    {
        if (uiCooldown > 0.0f)
        {
            return;
        }

        SetUICooldown();

        if (GameObject.Find("Text History Canvas(Clone)"))
        {
            return;
        }

        GameObject historyScreen = Instantiate(historyScreenPrefab, Vector3.zero, Quaternion.identity, transform.parent.parent);
        // Closing and then opening the new screen makes its open transition start from the closed
        // state.
        historyScreen.GetComponent<UITransitions.UIMovement>().Close(true, false);
        historyScreen.GetComponent<UITransitions.UIMovement>().OpenButton();

        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
    }

    /// <summary>
    /// Every call here uses the default, so the cursor is always hidden on unpause.
    /// </summary>
    private IEnumerator TogglePause(bool allowCursorDisable = true)
    {
        pauseStatusChanging = true;

        if (!Paused)
        {
            // Pausing is refused during a room-switch animation. The flag is cleared before
            // leaving so that later toggles still work.
            if (FollowPlayer.RoomSwitchAnimationActive)
            {
                pauseStatusChanging = false;
                yield break;
            }

            if (ReInput.controllers.joystickCount == 0)
            {
                Cursor.visible = true;
            }

            for (int i = 0; i < pauseScreenImages.Length; i++)
            {
                pauseScreenImages[i].enabled = true;
            }
            for (int i = 0; i < pauseScreenTexts.Length; i++)
            {
                pauseScreenTexts[i].enabled = true;
            }

            GetComponent<UITransitions.UIMovement>().Open(false, false);

            CanvasManager.SetRecoveryButton(GameObject.Find("Resume Button").GetComponent<Button>());

            // The wait is in real seconds, so it lasts 0.2 s at any time scale. Time, audio and
            // the speedrun timer are frozen only after it.
            yield return new WaitForSecondsRealtime(0.2f);

            pauseScreenPauseAction?.Invoke();

            AudioListener.pause = true;

            if (SpeedrunMode.Active)
            {
                SpeedrunMode.Pause();
            }

            TimeController.FreezeTime();
        }
        else
        {
            // Time, the speedrun timer and audio are restored before the close transition. The
            // graphics are hidden only after the 0.2 s wait.
            CanvasManager.SetRecoveryButton(null);

            TimeController.UnFreezeTime();

            if (SpeedrunMode.Active)
            {
                SpeedrunMode.Unpause();
            }

            AudioListener.pause = false;

            GetComponent<UITransitions.UIMovement>().Close(false, false);

            pauseScreenUnPauseAction?.Invoke();

            yield return new WaitForSecondsRealtime(0.2f);

            for (int i = 0; i < pauseScreenImages.Length; i++)
            {
                pauseScreenImages[i].enabled = false;
            }
            for (int i = 0; i < pauseScreenTexts.Length; i++)
            {
                pauseScreenTexts[i].enabled = false;
            }

            if (allowCursorDisable)
            {
                Cursor.visible = false;
            }
        }

        pauseStatusChanging = false;
        // Paused flips only at the very end, so during the wait it still holds the old state.
        Paused = !Paused;
    }

    private void SetUICooldown()
    {
        uiCooldown = 0.1f;
    }
}
