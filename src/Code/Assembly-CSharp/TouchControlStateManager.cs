using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;
using Rewired.ComponentControls;

/// <summary>
/// Feeds one touch into a Rewired custom controller. While a finger that reached the button stays
/// down, each input source update writes either the two axes (when button is negative) or one
/// button value.
/// </summary>
public class TouchControlStateManager : MonoBehaviour, IPointerEnterHandler {

    Player player;

    CustomController controller;

    private TouchButton touchButton;
    Touch touch;
    bool active;

    [SerializeField] private int button = -1;
    [SerializeField] private Vector2 axis;
    Vector3[] corners = new Vector3[4];

    [SerializeField] private TouchControlStateManager[] deactivateOnActivation;

    // Setup events
    void Awake () {
        player = ReInput.players.GetPlayer(0);
        controller = player.controllers.CustomControllers[0];
        // This stays subscribed until OnDestroy, so updates still arrive while the component is
        // disabled; the active flag is what gates them.
        ReInput.InputSourceUpdateEvent += OnInputUpdate;

        touchButton = GetComponent<TouchButton>();
    }

    void OnEnable () {

        // Check if any of our touches are within the button
        GetComponent<RectTransform>().GetWorldCorners(corners);
        foreach (Touch t in Input.touches) {
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
            // GetWorldCorners puts bottom-left at 0 and top-right at 2; with strict comparisons a
            // touch exactly on an edge counts as outside.
            if (t.position.x > corners[0].x && t.position.x < corners[2].x && t.position.y > corners[0].y && t.position.y < corners[2].y) {
                touch = t;
                // A finger already resting on the button when it is enabled gets no pointer-enter
                // event, so it is picked up here.
                touchButton.SetRawValue(1);
                Activate();
                break;
            }
        }
        
    }

    // Remove events
    void OnDestroy () {
        ReInput.InputSourceUpdateEvent -= OnInputUpdate;
    }

    // Process input
    void OnInputUpdate () {

        // Stop processing input if we aren't active
        if (!active) return;

        // Check if our touch still exists
        try {
            // Touch is a struct, so the stored copy must be re-read each update or its phase would
            // never change.
            touch = GetTouchByFingerId(touch.fingerId);
        }
        catch (System.ArgumentException) {
            Deactivate();
        }

        // Check cancel conditions
        if (Input.touchCount == 0 || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
            Deactivate();
            return;
        }

        // Process button inputs
        if (button < 0) {
            controller.SetAxisValue(0, axis.x);
            controller.SetAxisValue(1, axis.y);
        }
        else {
            controller.SetButtonValue(button, true);
        }

    }

    // Respond to the start of this function's built-in pointer over event
    public void OnPointerEnter (PointerEventData eventData) {

        // Stop processing input if we're already active (could this happen?)
        if (active) return;

        // Check if our pointer still exists
        try {
            // Touch pointer ids match finger ids; a mouse pointer finds no touch and is ignored.
            touch = GetTouchByFingerId(eventData.pointerId);
        }
        catch (System.ArgumentException) {
            return;
        }

        // We're activated!
        Activate();

    }

    // Stuff that happens when this is activated
    void Activate () {
        active = true;

        // Deactivate others, if needed
        if (deactivateOnActivation == null) return;
        foreach (TouchControlStateManager m in deactivateOnActivation) {
            if (m) m.Deactivate();
        }

    }
    public void Deactivate () {
        active = false;
    }

    // Find the current touch for a finger id
    private static Touch GetTouchByFingerId (int fingerId) {
        foreach (Touch t in Input.touches) {
            if (t.fingerId == fingerId) return t;
        }
        // Callers treat this exception as "that finger is no longer down".
        throw new System.ArgumentException("No touch with finger id " + fingerId);
    }

}
