/*
 * Keeps one scene-wide instance that builds the speedrun results panel when SpeedrunMode.results
 * is set, spawns the title screen and fades it in from black, and manages cursor visibility and
 * gamepad focus. Static SetRecoveryButton stores a Selectable. Update reselects it whenever a
 * joystick is connected and nothing is selected. Awake sets the static instance and Start sets
 * player, so the static methods need both to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UITransitions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class CanvasManager : MonoBehaviour
{
    static CanvasManager instance;

    Rewired.Player player;

    [SerializeField] GameObject titleScreen;
    [SerializeField] GameObject speedrunCompleteUIPrefab;
    [SerializeField] GameObject touchControlsPrefab;
    [SerializeField] GameObject touchControlMigrationUIPrefab;

    [SerializeField] RuntimeAnimatorController[] uiAnimatorControllers;

    Selectable recoverySelectable;

    public static CanvasManager Instance => instance;

    private void Awake()
    {
        instance = this;
    }

    IEnumerator Start()
    {
        player = ReInput.players.GetPlayer(0);

        if (ReInput.controllers.joystickCount > 0)
        {
            Cursor.visible = false;
        }

        if (SpeedrunMode.results != null)
        {
            SpeedrunCompleteUI ui = Instantiate(speedrunCompleteUIPrefab, transform.parent).GetComponent<SpeedrunCompleteUI>();

            string worldUIName = Language.UILanguage.CurrentLanguage.SPEEDRUNCOMPLETE_TOTAL;
            string previousWorldName = string.Empty;
            List<long> timeList = new List<long>();
            List<long> lastRecordedTimeList = new List<long>();
            int tmpI = 0;
            int tmpJ = 0;
            float tmpY = 0f;

            // Groups consecutive room times by world and writes each finished group as one world
            // panel, stacking panels downward by adding each panel's offset to tmpY.
            for (int i = 0; i < SpeedrunMode.results.newTimes.Length; i++)
            {
                SpeedrunMode.RoomTime roomTime = SpeedrunMode.results.newTimes[i];

                // tmpI is incremented before the world check. For worlds A, A, B the offset call
                // at the change gets 3, then tmpI resets to 1 to start counting B.
                tmpI++;
                if (string.IsNullOrEmpty(previousWorldName))
                {
                    previousWorldName = roomTime.world;
                    // The first group is labelled "World 1" for a full-game run; otherwise it uses
                    // the single world's name.
                    worldUIName = SpeedrunMode.results.fullGameRun ? $"{Language.UILanguage.CurrentLanguage.GENERIC_WORLD} {tmpJ + 1}" : SpeedrunMode.results.worldName;
                }
                else if (previousWorldName != roomTime.world)
                {
                    ui.GenerateWorldUI(worldUIName, timeList.ToArray(), lastRecordedTimeList.ToArray(), tmpY);

                    timeList = new List<long>();
                    lastRecordedTimeList = new List<long>();
                    previousWorldName = roomTime.world;
                    tmpY += ui.GetSpeedrunWorldUIOffset(tmpI);
                    tmpI = 1;
                    tmpJ++;

                    worldUIName = $"{Language.UILanguage.CurrentLanguage.GENERIC_WORLD} {tmpJ + 1}";
                }

                timeList.Add(roomTime.time);
                // oldTimes may be shorter than newTimes, so missing previous records are padded
                // with 0 to keep both arrays the same length.
                if (i < SpeedrunMode.results.oldTimes.Length)
                {
                    lastRecordedTimeList.Add(SpeedrunMode.results.oldTimes[i]);
                }
                else
                {
                    lastRecordedTimeList.Add(0);
                }
            }
            // Writes the last group. If newTimes is empty, this still makes one panel with the
            // total label and empty arrays.
            ui.GenerateWorldUI(worldUIName, timeList.ToArray(), lastRecordedTimeList.ToArray(), tmpY);

            // Clearing the results stops the panel from being built again the next time this
            // manager starts.
            SpeedrunMode.results = null;
        }

        GameObject splashPage = Instantiate(titleScreen, Vector3.zero, Quaternion.identity, transform);

        // The fade overlay is taken to be the last child of the splash page's first child.
        UIMovement fade = splashPage.transform.GetChild(0).GetChild(splashPage.transform.GetChild(0).childCount - 1).GetComponent<UIMovement>();
        fade.GetComponent<Image>().color = Color.black;
        // Waiting two frames lets the black overlay render before it closes, so the title fades in
        // from black.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        fade.Close(false);
    }

    private void OnEnable()
    {
        ReInput.ControllerConnectedEvent += OnControllerConnect;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnect;
    }

    private void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnect;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnect;
    }

    private void Update()
    {
        // Restores gamepad focus when a click or deselect leaves nothing selected, but only while
        // a joystick is connected.
        if (recoverySelectable && ReInput.controllers.joystickCount > 0)
        {
            if (!EventSystem.current.currentSelectedGameObject)
            {
                recoverySelectable.Select();
            }
        }
    }

    private void OnControllerConnect(ControllerStatusChangedEventArgs args)
    {
        Cursor.visible = false;
    }

    private void OnControllerDisconnect(ControllerStatusChangedEventArgs args)
    {
        Cursor.visible = true;
    }

    public static void SetRecoveryButton(Selectable selectable)
    {
        // The selectable is stored before the controller checks, so Update can still restore it
        // later even when focus is cleared now.
        instance.recoverySelectable = selectable;

        // When there is no last active controller, or it is not a joystick, the selection is
        // cleared so keyboard or mouse users see no highlighted button.
        if (instance.player.controllers.GetLastActiveController() == null)
        {
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }
        if (instance.player.controllers.GetLastActiveController().type != ControllerType.Joystick)
        {
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }

        if (instance.recoverySelectable)
            EventSystem.current.SetSelectedGameObject(instance.recoverySelectable.gameObject);
        else
            EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// The delay uses unscaled time, so it still runs out while Time.timeScale is 0.
    /// </summary>
    public static void SetDelayedRecoveryButton(Selectable selectable, float delay = 0f)
    {
        instance.StartCoroutine(instance.SetRecoveryButtonCoroutine(selectable, delay));
    }

    IEnumerator SetRecoveryButtonCoroutine(Selectable selectable, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        SetRecoveryButton(selectable);
    }
}
