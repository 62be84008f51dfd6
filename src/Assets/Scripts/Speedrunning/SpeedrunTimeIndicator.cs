/*
 * Shows the live speedrun timer and its difference from the stored time for the current room. It
 * subscribes to lap-start and pause-menu restart events, and on each one reloads the stored time
 * at the end of the frame. Update formats the elapsed time and the signed difference every frame.
 * The stored time starts at -1 ms until the first load.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SpeedrunTimeIndicator : MonoBehaviour {
    [SerializeField] private RectTransform parent;
    [SerializeField] private Text currentTimeText;
    [SerializeField] private Text comparisonToPreviousText;
    private TimeSpan previousTime = TimeSpan.FromMilliseconds(-1);

    [SerializeField] private Color green;
    [SerializeField] private Color red;
    
    private IEnumerator Start() {
        // Outside speedrun mode the panel is hidden by zero scale, but the object stays alive and
        // subscribed.
        parent.localScale = SpeedrunMode.Active ? Vector3.one : Vector3.zero;
        
        SpeedrunMode.lapStartAction += UpdateComparison;
        PauseScreen.pauseScreenSpeedrunRunRestartAction += UpdateComparison;

        yield return new WaitForEndOfFrame();

        UpdateComparison();
    }

    /// <summary>
    /// Unsubscribing keeps the static events from calling into a destroyed object.
    /// </summary>
    private void OnDestroy() {
        SpeedrunMode.lapStartAction -= UpdateComparison;
        PauseScreen.pauseScreenSpeedrunRunRestartAction -= UpdateComparison;
    }

    private void Update() {
        if (!SpeedrunMode.Active)
            return;
        
        currentTimeText.text = SpeedrunMode.GetElapsedTime().ToString(@"hh\:mm\:ss\.fff");
        // The format drops the minus sign, so the sign is chosen separately. With a stored time of
        // 10 s and an elapsed time of 8 s, this shows "-00:00:02.000" in green; being slower shows
        // "+" in red.
        string sign = previousTime >= SpeedrunMode.GetElapsedTime() ? "-" : "+";
        comparisonToPreviousText.text = sign + (SpeedrunMode.GetElapsedTime() - previousTime).ToString(@"hh\:mm\:ss\.fff");
        comparisonToPreviousText.color = previousTime >= SpeedrunMode.GetElapsedTime() ? green : red;
    }

    private void UpdateComparison() {
        // A coroutine cannot be started on an inactive object, so the reload is skipped there.
        if (!this.gameObject.activeSelf) {
            return;
        }

        StartCoroutine(UpdateComparisonCoroutine());
    }

    private IEnumerator UpdateComparisonCoroutine() {
        yield return new WaitForEndOfFrame();

        // Reads the current room's stored time for this run type at version 0. Item1 is in
        // milliseconds.
        var tuple = SpeedrunSaveSystem.GetRoomTime(RSSystem.RoomSettings.CurrentRoomSettings.roomGUID, SpeedrunMode.FullPackRun, 0);
        var previousTimeMs = tuple.Item1;
        
        previousTime = TimeSpan.FromMilliseconds(previousTimeMs);

        // The difference text appears only for a positive stored time. The panel is 80 tall when
        // the stored time is negative and 125 otherwise.
        comparisonToPreviousText.enabled = previousTimeMs > 0;

        parent.sizeDelta = new Vector2(parent.sizeDelta.x, previousTimeMs < 0 ? 80 : 125);
    }

}
