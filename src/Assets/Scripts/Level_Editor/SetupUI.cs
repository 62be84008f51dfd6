/*
 * Runs the opening warning screen. It picks a continue hint for controller or keyboard from the
 * number of joysticks connected, waits half a second, and then opens the cover. From then on, any
 * button release by Rewired player 0, or any touch, loads the Intro scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using UITransitions;
using Language;

/// <summary>
/// For the warning at the beginning of the game.
/// </summary>
public class SetupUI : MonoBehaviour
{
    private Player player;

    [SerializeField]
    private UIMovement warningCoverUIMovement;

    [SerializeField]
    private UILanguageSetter warningContinueLanguageSetter;

    IEnumerator Start()
    {
        player = ReInput.players.GetPlayer(0);

        // Runs before the first yield, so player is set before Update first reads it.
        SetWarningContinueInstruction();

        yield return new WaitForSeconds(0.5f);

        warningCoverUIMovement.Open(false, false);
    }

    private void Update()
    {
        // Input is checked even during the half-second wait, so the screen can be skipped before
        // the cover opens.
        if (player.GetAnyButtonUp() ||
            Input.touchCount > 0)
        {
            LoadIntro();
        }
    }

    private void SetWarningContinueInstruction()
    {
        if(ReInput.controllers.joystickCount > 0)
        {
            warningContinueLanguageSetter.key = "INTRO_WARNING_INSTRUCTION_CONTROLLER";
        }
        else
        {
            warningContinueLanguageSetter.key = "INTRO_WARNING_INSTRUCTION_KEYBOARD";
        }

        warningContinueLanguageSetter.UpdateText();
    }

    private void LoadIntro()
    {
        SceneManager.LoadScene("Intro");
    }
}
