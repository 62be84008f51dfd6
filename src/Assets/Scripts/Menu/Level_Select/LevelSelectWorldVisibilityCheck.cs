/*
 * Turns the child objects of a level-select world entry on and off to match whether a child
 * graphic is culled. A ForceVisibility(true) call overrides this matching.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectWorldVisibilityCheck : MonoBehaviour
{
    bool state = false;
    bool forcedState = false;

    void Awake()
    {
        // The cull callback passes true when culled, so it is inverted to mean visible.
        GetComponentInChildren<MaskableGraphic>().onCullStateChanged.AddListener(v => SetVisibility(!v));

        // Also unhooks when either select screen is about to be destroyed.
        LevelSelect.AboutToBeDestroyed += OnDisable;
        CommunityLevelSelect.AboutToBeDestroyed += OnDisable;
    }

    private void OnDisable()
    {
        GetComponentInChildren<MaskableGraphic>().onCullStateChanged.RemoveAllListeners();

        LevelSelect.AboutToBeDestroyed -= OnDisable;
        CommunityLevelSelect.AboutToBeDestroyed -= OnDisable;
    }

    void SetVisibility(bool setTo)
    {
        // Cull changes are ignored while visibility is forced on, so they are not recorded in
        // state either.
        if (forcedState)
        {
            return;
        }

        StartCoroutine(SetVisibilityAtEndOfFrame(setTo));
        // State is recorded at once, although the change only applies at the end of the frame.
        state = setTo;
    }

    public void ForceVisibility(bool setTo)
    {
        // Child 0 is never toggled; only children from index 1 are.
        for (var i = 1; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(setTo);
        }
        forcedState = setTo;
    }

    public void RestoreState()
    {
        // Reapplies the last cull-derived visibility, for example after a ForceVisibility(false)
        // call.
        SetVisibility(state);
    }

    System.Collections.IEnumerator SetVisibilityAtEndOfFrame(bool setTo)
    {
        // Defers the activation changes until the end of the frame instead of making them inside
        // the cull callback.
        yield return new WaitForEndOfFrame();
        
        for (int i = 1; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(setTo);
        }
    }
}
