/*
 * Shows the hold-to-skip prompt for a prophecy talk: a glyph for the skip input and a bar that
 * fills while skip is held. On enable it finds the last active controller of Rewired player 0,
 * takes the element bound to the "Action" action, and picks a gamepad glyph or a keyboard glyph
 * based on the controller type. Each frame it hides itself by scaling to zero when the current
 * talk cannot be skipped, and sets the bar's width from held time over the maximum.
 */
using System.Collections.Generic;
using ProphecySystem;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class SkipInstructions : MonoBehaviour {
    [SerializeField] private RectTransform loadingBar;
    [SerializeField] private Text guideText;
    [SerializeField] private Image pcGuideImage;

    /// <summary>
    /// OnEnable runs before Start on the first activation, so the sprite chosen there is already
    /// set when the image is enabled here.
    /// </summary>
    private void Start() {
        guideText.text = Language.UILanguage.CurrentLanguage.PROPHECY_SKIP_PC;
        pcGuideImage.enabled = true;
    }

    private void OnEnable() {
        Player player = ReInput.players.GetPlayer(0);
        Controller lastController = player.controllers.GetLastActiveController();

        // If no controller has been used yet, the image keeps its previous sprite.
        if (lastController == null)
            return;

        string guid = string.Empty;

        // Hardware with no glyph set falls back to the first controller entry in the glyph table,
        // so a gamepad glyph can still be drawn.
        if (TutorialSystem.TutorialGlyphs.DoGlyphsForGUIDExist(lastController.hardwareTypeGuid.ToString())) {
            guid = lastController.hardwareTypeGuid.ToString();
        } else {
            guid = TutorialSystem.TutorialGlyphs.instance.controllers[0].guid;
        }

        List<ActionElementMap> glyphMaps = new List<ActionElementMap>();
        List<ActionElementMap> keyboardGlyphMaps = new List<ActionElementMap>();

        int id = 0;

        // Button maps are scanned first and axis maps second, so a positive axis binding overrides
        // a button binding. If neither list has a positive entry, id stays 0.
        player.controllers.maps.GetAxisMapsWithAction(lastController.type, "Action", true, glyphMaps);
        player.controllers.maps.GetButtonMapsWithAction(lastController.type, "Action", true, keyboardGlyphMaps);

        foreach (ActionElementMap map in keyboardGlyphMaps) {
            if (map.axisContribution == Pole.Positive) {
                id = map.elementIdentifierId;
                break;
            }
        }
        
        foreach (ActionElementMap map in glyphMaps) {
            if (map.axisContribution == Pole.Positive) {
                id = map.elementIdentifierId;
                break;
            }
        }


        if (lastController.type == ControllerType.Joystick) {
            pcGuideImage.sprite = TutorialSystem.TutorialGlyphs.GetGlyph(guid, id);
            return;
        }

        pcGuideImage.sprite = TutorialSystem.TutorialGlyphs.GetKeyboardGlyph(id);
    }

    private void Update() {
        transform.localScale = Prophet.CanSkipCurrentTalkProphecy ? Vector3.one : Vector3.zero;

        // Lerp clamps the ratio to 0..1. For example, 0.6 s held of a 1.2 s maximum gives 0.5, and
        // holding past the maximum stays at 1.
        float val = Mathf.Lerp(0, 1, Prophet.SkipHeldDownDuration / Prophet.SkipHeldDownMax);
        loadingBar.localScale = new Vector2(val, loadingBar.localScale.y);
    }
}
