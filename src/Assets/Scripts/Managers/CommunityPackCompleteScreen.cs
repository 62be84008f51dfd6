/*
 * Shows a completion screen through the static ShowScreen. The coroutine opens the panel, plays
 * audio, fires completeAction and waits 1.5 real seconds. It then shows the text and continue
 * prompt and waits for any button, key or touch. When that comes, it closes everything and either
 * exits through the pause screen or returns the room editor to editing mode. The instance is set
 * in Start, so ShowScreen must not be called earlier.
 */
using System.Collections;
using System.Collections.Generic;
using Language;
using Rewired;
using UITransitions;
using UnityEngine;

public class CommunityPackCompleteScreen : MonoBehaviour
{
    static CommunityPackCompleteScreen instance;

    Player player;

    public static System.Action completeAction;

    bool showingScreen;

    [SerializeField] UIMovement uiMovement;
    [SerializeField] UIMovement textEffectUIMovement;
    [SerializeField] UILanguageSetter continueInstruction;

    [SerializeField] AudioSource audioSource;

    private void Start()
    {
        instance = this;
        player = ReInput.players.GetPlayer(0);

        continueInstruction.key = "COMMUNITYPACKCOMPLETESCREEN_CONTINUE_PC";
        continueInstruction.UpdateText();
    }

    public static void ShowScreen()
    {
        // A second call while the screen is up is ignored, so the coroutine never runs twice at
        // once.
        if (instance.showingScreen)
        {
            return;
        }

        instance.showingScreen = true;

        instance.StartCoroutine(instance.ShowScreenCoroutine());
    }

    IEnumerator ShowScreenCoroutine()
    {
        uiMovement.Open(false);
        audioSource.Play();

        // The static callback fires as soon as the screen opens, before the wait for input.
        completeAction?.Invoke();

        // Real time is used so the delay still ends when the game is paused.
        yield return new WaitForSecondsRealtime(1.5f);

        textEffectUIMovement.Open(false);
        continueInstruction.GetComponent<UIMovement>().Open(false);

        bool waiting = true;
        while (waiting)
        {
            if (player.GetAnyButton() || Input.anyKey)
            {
                waiting = false;
            }
            if (Input.touchCount > 0)
            {
                waiting = false;
            }

            yield return new WaitForEndOfFrame();
        }

        // The flag is reset here so the screen can be shown again after it closes.
        showingScreen = false;

        uiMovement.Close(false);
        textEffectUIMovement.Close(true);
        continueInstruction.GetComponent<UIMovement>().Close(true);

        // If a room editor canvas exists, the screen returns to editing mode instead of leaving
        // through the pause screen.
        if (!GameObject.Find("Room Editor Canvas(Clone)"))
        {
            PauseScreen.StaticExitButton();
        }
        else
        {
            GameObject.Find("Room Editor Canvas(Clone)").GetComponent<RoomEditor>().ToggleEditingModeButton();
        }

        // Hides the cursor when a joystick is connected and shows it otherwise, matching
        // CanvasManager's handling.
        if (ReInput.controllers.joystickCount > 0)
        {
            Cursor.visible = false;
        }
        else
        {
            Cursor.visible = true;
        }
    }
}
