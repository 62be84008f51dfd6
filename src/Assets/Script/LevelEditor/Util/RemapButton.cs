/*
 * A remap-list button that scrolls the list to itself when it is selected without a mouse click,
 * and plays a click on request.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RemapButton : MonoBehaviour, ISelectHandler
{
    private RectTransform rectTransform;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // A button anchored at y = 0 becomes the recovery button.
        if(rectTransform.anchoredPosition.y == 0.0f)
        {
            CanvasManager.SetRecoveryButton(GetComponent<Button>());
        }
    }
    public void OnSelect(BaseEventData eventData)
    {
        // Only want to scroll if the button was not pressed with the mouse
        if (!Input.GetMouseButtonDown(0))
        {
            // Mathf.Abs keeps the scroll target non-negative whatever the sign of the anchored y.
            ControlRemapper.ScrollTo(Mathf.Abs(rectTransform.anchoredPosition.y + rectTransform.anchoredPosition.y));
        }
    }

    public void PlaySound()
    {
        UIAudio.PlayAudio(UIAudio.Effect.ShortClick);
    }
}
