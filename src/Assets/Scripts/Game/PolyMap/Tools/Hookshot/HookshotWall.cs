/*
 * Runs a hookshot wall drawn along a Shape, with a dash target placed on the line between the
 * shape's first and last points. Deactivate disables the target's collider and shrinks the target,
 * then turns the wall off. Update then counts respawnTimeout down from 4.5 seconds, widening the
 * lines and collider radius and blending the color toward almostActiveColor. At zero, Activate
 * re-enables everything, flashes a white line and grows the target back. Activate and Deactivate
 * each stop the other's coroutine first, so the latest call decides the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cinemachine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using PolyMap;
using Cat;
using Rewired;

[DataEditorComponent("EDITOR_DATAEDITOR_HOOKSHOTWALL_TITLE", false)]
public class HookshotWall : MonoBehaviour {

    /// <summary>
    /// True means the wall is solid and the target pulses; false means Update runs the respawn
    /// countdown.
    /// </summary>
    bool active = true;
    /// <summary>
    /// Seconds left before reactivation; stays 0 while active, which gives full line width and
    /// collider radius.
    /// </summary>
    float respawnTimeout;
    float respawnTimeoutMax = 4.5f;

    [DataEditorSlider("GENERIC_UILABEL_POSITION", 0, 1, false)]
    public float targetLerpPosition = 0.5f;

    [IgnoreWhenSaving]
    [SerializeField] Color activeColor;
    [IgnoreWhenSaving]
    [SerializeField] Color almostActiveColor;
    [IgnoreWhenSaving]
    [SerializeField] Color inactiveColor;
    [IgnoreWhenSaving]
    [SerializeField] Shape shape;
    [IgnoreWhenSaving]
    [SerializeField] GameObject dashTarget;
    [IgnoreWhenSaving]
    [SerializeField] Transform[] dashTargetSpriteTransforms;
    [IgnoreWhenSaving]
    [SerializeField] EdgeCollider2D wallCollider;
    [IgnoreWhenSaving]
    [SerializeField] LineRenderer[] wallLines;
    [IgnoreWhenSaving]
    [SerializeField] LineRenderer flashLine;
    [IgnoreWhenSaving]
    [SerializeField] LayerMask hookshotLayers;
    [IgnoreWhenSaving]
    [SerializeField] LayerMask playerLayers;

    void OnEnable () {
        shape.ShapeUpdatedAction += UpdateDashTargetPosition;
        GetComponent<Item>().ItemDataChangedAction += UpdateDashTargetPosition;
        // Positions the target at once instead of waiting for the next shape or data change.
        UpdateDashTargetPosition();
    }
    void OnDisable () {
        shape.ShapeUpdatedAction -= UpdateDashTargetPosition;
        GetComponent<Item>().ItemDataChangedAction -= UpdateDashTargetPosition;
        StopAllCoroutines();
    }

    void Update () {
        UpdateDashTargetPosition();
        UpdateWallWidth();
        UpdateWallColor();

        // The flash loses 8 alpha per second, so starting from opaque white it becomes invisible
        // after about 0.125 s.
        if (flashLine.startColor != Color.clear) {
            Color c = flashLine.startColor;
            c.a -= 8 * Time.deltaTime;
            flashLine.startColor = c;
            flashLine.endColor = c;
        }

        if (active) {
            UpdateDashTargetScale();
        }
        else {
            // The countdown is kept in the range 0 to 4.5, so at 60 fps it drops about 0.017 per
            // frame until it reaches zero.
            respawnTimeout = Mathf.Clamp(respawnTimeout -= Time.deltaTime, 0, respawnTimeoutMax);

            if (respawnTimeout <= 0) Activate();
        }
    }

    void UpdateDashTargetPosition () {
        // A shape with fewer than two points gives no line, so the target stays where it was.
        if (shape.Points.Count <= 1) return;
        Vector3 wallTargetPosition = Vector3.Lerp(shape.Points[0].transform.position, shape.Points[shape.Points.Count-1].transform.position, targetLerpPosition);
        dashTarget.transform.position = wallTargetPosition;
    }
    void UpdateDashTargetScale () {
        for (int i = 0; i < dashTargetSpriteTransforms.Length; i++) {
            // Odd-indexed sprites are offset by 1 radian, and the scale pulses between 0.72 and
            // 1.2.
            float scale = Mathf.Clamp(Mathf.Abs(Mathf.Sin(Time.time * 6 + (i % 2))), 0.6f, 1) * 1.2f;
            dashTargetSpriteTransforms[i].localScale = new Vector3(scale, scale, 1);
        }
    }
    void UpdateWallWidth () {
        for (int i = 0; i < wallLines.Length; i++) {
            // Maps the remaining time from 4.5 to 0 onto a 0-to-1 fraction; with 2.25 s left, the
            // width is 0.5 and the collider radius is 0.35.
            wallLines[i].startWidth = Mathf.Lerp(0, 1, Mathf.InverseLerp(respawnTimeoutMax, 0, respawnTimeout));
        }
        wallCollider.edgeRadius = Mathf.Lerp(0, 0.7f, Mathf.InverseLerp(respawnTimeoutMax, 0, respawnTimeout));
    }
    void UpdateWallColor () {
        if (active) {
            for (int i = 0; i < wallLines.Length; i++) {
                wallLines[i].startColor = activeColor;
                wallLines[i].endColor = activeColor;
            }
            return;
        }

        // Uses the same fraction: the color is inactiveColor just after deactivation and nears
        // almostActiveColor at zero; activeColor returns only once active is set.
        Color color = Color.Lerp(inactiveColor, almostActiveColor, Mathf.Lerp(0, 1, Mathf.InverseLerp(respawnTimeoutMax, 0, respawnTimeout)));
        for (int i = 0; i < wallLines.Length; i++) {
            wallLines[i].startColor = color;
            wallLines[i].endColor = color;
        }
    }

    void Activate () {
        StopAllCoroutines();
        StartCoroutine(ActivateCoroutine());
    }
    IEnumerator ActivateCoroutine () {

        active = true;
        wallCollider.enabled = true;

        for (int i = 0; i < wallLines.Length; i++)
            wallLines[i].enabled = true;
        dashTarget.GetComponentInChildren<SpriteRenderer>().enabled = true;
        for (int i = 0; i < dashTargetSpriteTransforms.Length; i++)
            dashTargetSpriteTransforms[i].gameObject.SetActive(true);

        flashLine.startColor = Color.white;
        flashLine.endColor = Color.white;

        float t = 0;
        while (t < 1) {
            dashTarget.transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f), t);
            t += 12 * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The target becomes hittable only after it has grown back, about 1/12 s later.
        dashTarget.GetComponent<Collider2D>().enabled = true;
    }
    public void Deactivate () {
        StopAllCoroutines();
        StartCoroutine(DeactivateCoroutine());
    }
    IEnumerator DeactivateCoroutine () {

        // Disabled first, so the target can't be hit while it shrinks.
        dashTarget.GetComponent<Collider2D>().enabled = false;

        float t = 0;
        while (t < 1) {
            // Because active is still true here, this ramp shrinks the width and collider radius
            // to zero during the shrink while the color stays activeColor.
            respawnTimeout = Mathf.Lerp(0, respawnTimeoutMax, t);
            dashTarget.transform.localScale = Vector3.Lerp(new Vector3(0.2f, 0.2f, 0.2f), Vector3.zero, t);
            t += 12 * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        respawnTimeout = respawnTimeoutMax;

        active = false;
        wallCollider.enabled = false;

        // The lines stay enabled, so their regrowing width and color show the respawn progress.
        for (int i = 0; i < wallLines.Length; i++)
            wallLines[i].enabled = true;
        dashTarget.GetComponentInChildren<SpriteRenderer>().enabled = false;
        for (int i = 0; i < dashTargetSpriteTransforms.Length; i++)
            dashTargetSpriteTransforms[i].gameObject.SetActive(false);

        for (int i = 0; i < 3; i++)
            yield return new WaitForEndOfFrame();
    }
}
