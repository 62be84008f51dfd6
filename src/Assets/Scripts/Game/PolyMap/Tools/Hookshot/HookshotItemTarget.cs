/*
 * Pulls a hooked item toward the cat's center through its HookshotItemLine, running the pull as a
 * coroutine guarded by a flag that stays set until the pull finishes; disabling the object stops
 * any running pull.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Animations;
using PolyMap;
using Cat;
using Rewired;

public class HookshotItemTarget : MonoBehaviour {

    bool hookshotAttached;
    public HookshotItemLine hookshotItemLine;

    [SerializeField] Collider2D collider;
    [SerializeField] LayerMask hookshotLayers;
    [SerializeField] LayerMask playerLayers;

    void OnDisable () {
        StopAllCoroutines();
    }

    public void MoveToNearCat (Hookshot hookshot) {
        // A second call while a pull is still running is ignored instead of starting a parallel
        // pull.
        if (hookshotAttached) return;

        StartCoroutine(MoveToNearCatCoroutine(hookshot));
    }
    IEnumerator MoveToNearCatCoroutine (Hookshot hookshot) {

        hookshotAttached = true;

        yield return hookshotItemLine.MoveItemAsNearAsPossibleToPosition(hookshot.ownerPartManager.GetCatCenter());

        hookshotAttached = false;
    }
}
