/*
 * Drives the in-game HUD: the cat's health icons, a companion health bar, a death fade and the
 * mobile pause button. Start subscribes handlers to the cat's health and ability events and to
 * static editor, level and map-load events, and OnDisable removes them again. Every load funnels
 * through OnMapLoad, which waits a frame, then decides whether the companion bar is visible and
 * clears the death fade. Companion health changes only record a start value, a target and a
 * timestamp, and Update animates the bar's fill between them.
 */
using Cinemachine;
using Cat;
using System.Collections;
using System.Collections.Generic;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
{
    float previousCompanionHealthIndicatorTargetValue = 1;
    float companionHealthIndicatorTargetValue = 1;

    [SerializeField] GameObject mobilePauseButton;
    [SerializeField] GameObject catHealthIndicatorsParent;
    [SerializeField] GameObject companionHealthIndicatorParent;
    UIMovement companionHealthIndicatorParentUIMovement;
    [SerializeField] Image companionHealthIndicator;
    float lastTimeCompanionHealthWasUpdated;

    /// <summary>
    /// One icon per health point. ReduceHealth indexes this list by the cat's current health, so
    /// the list must have more entries than that value.
    /// </summary>
    [SerializeField] List<Image> healthIndicators;
    [SerializeField] UIMovement deathFade;

    [SerializeField] GameObject speedrunStartCountdown;

    private void Start()
    {
        mobilePauseButton.SetActive(false);
        if (SpeedrunMode.Active)
        {
            SpawnSpeedrunStartCountdown();
        }

        companionHealthIndicatorParentUIMovement = companionHealthIndicatorParent.GetComponent<UIMovement>();

        GameObject.Find("Cat").GetComponent<CatHealth>().DamageTakenAction += ReduceHealth;
        GameObject.Find("Cat").GetComponent<CatHealth>().PreDeathAction += DeathFade;
        GameObject.Find("Cat").GetComponent<CatHealth>().HealthResetAction += ResetHealth;

        GameObject.Find("Cat").GetComponent<CatControls>().AbilityUpdatedAction += CheckIfShouldShowCompanionHealth;

        Companion.HealthUpdatedAction += UpdateCompanionHealth;

        RoomEditor.EditModeActivatedAction += OnMapLoad;
        RoomEditor.PlayModeActivatedAction += OnMapLoad;
        RoomEditor.PlayModeActivatedAction += HidePauseButton;
        PauseScreen.pauseScreenExitAction += RoomExit;
        RoomEditor.EditorExitAction += EditorExit;

        LevelSelect.LoadLevelAction += OnMapLoad;
        PolyMap.MapManager.PolyMapLoadedAction += OnMapLoad;
        PolyMap.MapManager.PolyMapLoadedToEditorAction += OnMapLoad;
        RSSystem.RoomSettings.RoomSettingsLoadedAction += OnMapLoad;

        // FindObjectOfType returns null when the scene has no brain, and the empty catch swallows
        // the resulting exception so the HUD still starts.
        try
        {
            FindObjectOfType<CinemachineBrain>().enabled = true;
        }
        catch {}

        // Applies the load logic once at startup, without waiting for a load event.
        OnMapLoad();
    }

    private void OnDisable()
    {
        Companion.HealthUpdatedAction -= UpdateCompanionHealth;

        RoomEditor.EditModeActivatedAction -= OnMapLoad;
        RoomEditor.PlayModeActivatedAction -= OnMapLoad;
        RoomEditor.PlayModeActivatedAction -= HidePauseButton;
        PauseScreen.pauseScreenExitAction -= RoomExit;
        RoomEditor.EditorExitAction -= EditorExit;

        LevelSelect.LoadLevelAction -= OnMapLoad;
        PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoad;
        PolyMap.MapManager.PolyMapLoadedToEditorAction -= OnMapLoad;
        RSSystem.RoomSettings.RoomSettingsLoadedAction -= OnMapLoad;

        // Checked first because the cat may already be gone when this component is disabled, and
        // Find then returns null.
        if (GameObject.Find("Cat"))
        {
            GameObject.Find("Cat").GetComponent<CatHealth>().DamageTakenAction -= ReduceHealth;
            GameObject.Find("Cat").GetComponent<CatHealth>().PreDeathAction -= DeathFade;
            GameObject.Find("Cat").GetComponent<CatHealth>().HealthResetAction -= ResetHealth;

            GameObject.Find("Cat").GetComponent<CatControls>().AbilityUpdatedAction -= CheckIfShouldShowCompanionHealth;
        }

        try
        {
            FindObjectOfType<CinemachineBrain>().enabled = false;
        }
        catch {}
    }

    private void Update()
    {
        // Mathf.Lerp clamps its factor to 0..1, so the bar finishes a quarter second after an
        // update. For example, going from 1 to 0.5, after 0.125 s the factor is 0.5 and the fill
        // shows 0.75.
        companionHealthIndicator.fillAmount = Mathf.Lerp(previousCompanionHealthIndicatorTargetValue, companionHealthIndicatorTargetValue, (Time.time - lastTimeCompanionHealthWasUpdated) * 4);
    }

    private void HidePauseButton()
    {
        mobilePauseButton.GetComponent<UIMovement>().Close(true, false);
        mobilePauseButton.SetActive(false);
    }

    private void OnMapLoad()
    {
        StartCoroutine(OnMapLoadCoroutine());
    }
    /// <summary>
    /// Adapter for load events that pass a name; the name is ignored.
    /// </summary>
    private void OnMapLoad(string name)
    {
        OnMapLoad();
    }
    private IEnumerator OnMapLoadCoroutine()
    {
        // Defers the check to the end of the frame, so it reads the cat's ability and the editor
        // mode after the other work of that frame.
        yield return new WaitForEndOfFrame();

        CheckIfShouldShowCompanionHealth(CatControls.Ability.Nothing, GameObject.Find("Cat").GetComponent<CatControls>().CurrentAbility);

        deathFade.Close(false, false);
    }

    private void RoomExit()
    {
        companionHealthIndicatorParentUIMovement.Close(true, false);
    }
    private void EditorExit()
    {
        companionHealthIndicatorParentUIMovement.Close(true, false);
    }

    public void SpawnSpeedrunStartCountdown()
    {
        Instantiate(speedrunStartCountdown, transform.parent);
    }

    private void CheckIfShouldShowCompanionHealth(CatControls.Ability previousAbility, CatControls.Ability ability)
    {
        if (ability == CatControls.Ability.Companion)
        {
            // An object with this name marks an editor session, where the bar is shown only
            // outside edit mode. In a plain level a companion always shows it. Each time the bar
            // is shown, it is reset to full.
            if (GameObject.Find("Room Editor UI"))
            {
                if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit)
                {
                    companionHealthIndicatorParentUIMovement.Open(true, false);
                    UpdateCompanionHealth(1);
                }
                else
                {
                    companionHealthIndicatorParentUIMovement.Close(true, false);
                }
            }
            else
            {
                companionHealthIndicatorParentUIMovement.Open(true, false);
                UpdateCompanionHealth(1);
            }
        }
        else
        {
            companionHealthIndicatorParentUIMovement.Close(true, false);
        }
    }
    private void UpdateCompanionHealth(float newHealth)
    {
        // A new animation starts from the old target, not from the fill currently on screen.
        previousCompanionHealthIndicatorTargetValue = companionHealthIndicatorTargetValue;
        companionHealthIndicatorTargetValue = newHealth;
        lastTimeCompanionHealthWasUpdated = Time.time;

        // Only positive health reopens the bar; zero leaves its visibility unchanged.
        if (newHealth > 0)
        {
            companionHealthIndicatorParentUIMovement.Open(true, false);
        }
    }

    private void ReduceHealth()
    {
        if (healthIndicators.Count == 0)
        {
            Debug.LogWarning("[GameUI] Health indicators not set!");
            return;
        }

        // The cat's Health at event time is the index. If it is 2, the third icon becomes fully
        // transparent, because a default Color is all zeros.
        healthIndicators[GameObject.Find("Cat").GetComponent<CatHealth>().Health].color = new Color();
    }
    private void ResetHealth()
    {
        // A health reset also clears the death fade and re-checks the companion bar through the
        // load logic.
        OnMapLoad();

        if (healthIndicators.Count == 0)
        {
            Debug.LogWarning("[GameUI] Health indicators not set!");
            return;
        }

        foreach (Image image in healthIndicators)
        {
            image.color = Color.white;
        }
    }

    public void DeathFade()
    {
        deathFade.Open(false, false);
    }
}
