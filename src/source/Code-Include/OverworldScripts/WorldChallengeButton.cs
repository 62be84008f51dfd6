/*
 * Sets a challenge button's look from saved challenge data and, on press, plays a click and spawns
 * an explanation panel for the challenge.
 */
using UnityEngine;
using UnityEngine.UI;
using ChallengeSystem;
using Language;

public class WorldChallengeButton : MonoBehaviour
{
    [SerializeField] private string challengeID;
    [SerializeField] private GameObject challengeExplanationPrefab;
    [SerializeField] private Image foreground;
    [SerializeField] private Image background;
    [SerializeField] private Image icon;
    [SerializeField] private Sprite inactiveSprite;

    private void OnEnable()
    {
        // A saved second item other than 1 swaps in the inactive look; nothing here switches it
        // back.
        if (ChallengeSaveSystem.GetChallengeData(challengeID).Item2 != 1)
        {
            foreground.sprite = inactiveSprite;
            foreground.color = Color.white;
            icon.enabled = false;
            background.enabled = false;
        }
    }

    public void Press()
    {
        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
        GameObject tmp = Instantiate(challengeExplanationPrefab);
        // Keys use the upper-cased ID, e.g. "forest" gives CHALLENGE_FOREST_TITLE and
        // CHALLENGE_FOREST_DESCRIPTION.
        tmp.GetComponent<ChallengeExplanationUI>().Setup("CHALLENGE_" + challengeID.ToUpper() + "_TITLE", "CHALLENGE_" + challengeID.ToUpper() + "_DESCRIPTION");
    }
}
