/*
 * Shows an explanation popup whose title and description are read by field name, through
 * reflection, from the current UI language object. The popup gives its button gamepad focus and
 * closes on UICancel or a call to Close.
 */
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ChallengeExplanationUI : MonoBehaviour
{
    Player player;

    [SerializeField] UIMovement uiMovement;
    [SerializeField] Text title;
    [SerializeField] Text description;

    private void Awake()
    {
        player = ReInput.players.GetPlayer(0);
    }

    public void Setup(string title, string description)
    {
        uiMovement.Open(false);
        // title and description must name public fields of the language object. An unknown name
        // makes GetField return null, and GetValue then throws.
        this.title.text = (string)Language.UILanguage.CurrentLanguage.GetType().GetField(title).GetValue(Language.UILanguage.CurrentLanguage);
        this.description.text = (string)Language.UILanguage.CurrentLanguage.GetType().GetField(description).GetValue(Language.UILanguage.CurrentLanguage);

        CanvasManager.SetRecoveryButton(GetComponentInChildren<Button>());
    }

    private void Update()
    {
        if (player.GetButtonDown("UICancel"))
        {
            Close();
        }
    }

    public void Close()
    {
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        GetComponent<UIMovement>().Close(false);
        // Focus returns to the object named W1R1. Destroying after 1 second leaves time for the
        // close animation.
        CanvasManager.SetRecoveryButton(GameObject.Find("W1R1").GetComponent<Button>());
        Destroy(gameObject, 1f);
    }
}
