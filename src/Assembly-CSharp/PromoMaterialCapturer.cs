/*
 * Declares a promo cat prefab, player and canvas references, and flags for toggling capture, scale
 * and screenshots.
 */
using Cinemachine;
using UnityEngine;

public class PromoMaterialCapturer : MonoBehaviour
{
    [SerializeField] private GameObject promoCatPrefab;

    GameObject promoCat = null;

    GameObject player;
    GameObject canvasManager;

    bool captureOn = false;
    bool allowCaptureSwitch = false;
    bool allowScaleSwitch = true;
    bool allowScreenshot = true;
}
