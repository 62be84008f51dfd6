/*
 * Starts a speedrun from level select. Activating the button, or finishing an ad, turns speedrun
 * mode on, records whether the run spans every world, and clicks the first room button of world 1
 * or of the chosen world, found by its name "W{n}R1". When the button is selected by means other
 * than a mouse press, both level-select lists scroll to its position.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpeedrunStartButton : MonoBehaviour, ISelectHandler {

    private RectTransform rectTransform;
    private RectTransform parentRectTransform;
    public bool allWorlds;
    public int world;
    private SpeedrunStartButtonAdHandler adHandler;

    private void Awake() {
        // Despite the names, these are the parent's and grandparent's rects; their y offsets add
        // up to the button's depth in the list.
        rectTransform = transform.parent.GetComponent<RectTransform>();
        parentRectTransform = transform.parent.parent.GetComponent<RectTransform>();
    }

    public void Activate() {
        FinishActivation();
    }
    
    public void OnUnityAdsDidFinish(string placementId, ShowResult showResult) {
        FinishActivation();
    }

    private void FinishActivation() {
        SpeedrunMode.Activate();

        if (allWorlds) {
            SpeedrunMode.FullPackRun = true;
            GameObject.Find("W1R1").GetComponent<Button>().onClick?.Invoke();
        } else {
            SpeedrunMode.FullPackRun = false;
            GameObject.Find($"W{world}R1").GetComponent<Button>().onClick?.Invoke();
        }

        // Any error from removing the listener is swallowed, and the run has already started by
        // this point.
        if (adHandler != null) {
            try {
                Advertisement.RemoveListener(adHandler);
            } catch {
                // ignored
            }
        }
        
    }

    public void OnSelect(BaseEventData eventData) {
        if (!parentRectTransform) {
            return;
        }
        
        // A selection made by a mouse press this frame does not scroll. Otherwise the list scrolls
        // to the absolute summed y: a parent at -200 and an item at -50 scroll to 250.
        if (!Input.GetMouseButtonDown(0)) {
            LevelSelect.ScrollTo(Mathf.Abs(parentRectTransform.anchoredPosition.y + rectTransform.anchoredPosition.y));
            CommunityLevelSelect.ScrollTo(Mathf.Abs(parentRectTransform.anchoredPosition.y + rectTransform.anchoredPosition.y));
        }
    }
}
