/*
 * Spawns a camera-attached screen effect picked in the data editor, and removes it again on mode
 * switches, map loads or destruction. The live effect object sits in a static field, so all
 * EffectProphecy instances share it, and spawning from any instance first retires whatever effect
 * is already showing. SpawnEffect clones a scene template found by name, parents it to the main
 * camera and starts its sound, particles or fade. DespawnEffect either destroys the shared object
 * at once or hands it to a coroutine that fades it to clear first. The control-button methods pass
 * this component's list index to the Prophet on the same GameObject.
 */
using UnityEngine;
using System.Collections;

namespace ProphecySystem {
    [DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_TITLE")]
    [DataEditorComponentControlButtons(
        new string[] { 
            "MoveProphecyUp", 
            "MoveProphecyDown", 
            "DeleteProphecy" }, 
        new string[] { 
            "ARROW_UP", 
            "ARROW_DOWN", 
            "REMOVE" 
        })]
    public class EffectProphecy : MonoBehaviour {

        [PolyMap.IgnoreWhenSaving]
        public bool startNextAutomatically = true;

        [DataEditorDropdown(
            "EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_TITLE", 
            new string[] { 
                "EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_NOTHING",
                "EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_GLITCH", 
                "EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_VIGNETTE",
                "EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_FADETOWHITE"})]
        public EffectType effectType;
        [DataEditorSlider("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_DURATION_SLIDER_LABEL", 0f, 100f, true, true, true, true)]
        public float duration;
        [DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_RUNPARALLEL_TOGGLE_LABEL")]
        public bool runParallel;

        // Static, so there is one live effect across all instances; Unity's bool checks below
        // treat a destroyed object as absent.
        static GameObject effect;

        Transform mainCamera;

        void Awake() {
            mainCamera = Camera.main.transform;

            // Mode switches bind the parameterless overload, which destroys the effect at once
            // with no fade.
            RoomEditor.EditModeActivatedAction += DespawnEffect;
            RoomEditor.PlayModeActivatedAction += DespawnEffect;

            PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
            PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
        }

        void OnDestroy() {
            DespawnEffect(true);

            RoomEditor.EditModeActivatedAction -= DespawnEffect;
            RoomEditor.PlayModeActivatedAction -= DespawnEffect;

            PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
            PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
        }

        void OnMapLoaded(string _) {
            DespawnEffect();
        }

        public void SpawnEffect() {
            // StartCoroutine runs the fade coroutine up to its first yield right away, so it
            // captures the previous effect before the switch below overwrites the static field;
            // the old effect fades out while the new one appears.
            DespawnEffect(false);

            switch (effectType) {
                // Covers the Nothing option: no new effect is spawned, though the previous one is
                // still faded out above.
                default:
                    break;
                case EffectType.Glitch:
                    // The template is looked up by name in the scene on every spawn and cloned as
                    // a child of the camera so it follows the view.
                    effect = Instantiate(GameObject.Find("Glitch Effect"), mainCamera.position, Quaternion.identity, mainCamera);
                    effect.GetComponent<AudioSource>().Play();
                    effect.GetComponent<ParticleSystem>().Play();

                    // With flash removal on, the particles are paused right after starting, so the
                    // glitch sound still plays but the particles stay still.
                    if (GameSettings.CurrentSettings.removeFlashes) {
                        effect.GetComponent<ParticleSystem>().Pause();
                    }
                    break;
                case EffectType.Vignette:
                    effect = Instantiate(GameObject.Find("Vignette Effect"), mainCamera.position, Quaternion.identity, mainCamera);
                    effect.GetComponent<FadeEffect>().FadeTo(Color.black);
                    effect.GetComponent<AudioSource>().Play();
                    break;
                case EffectType.FadeToWhite:
                    effect = Instantiate(GameObject.Find("Fade To White Effect"), mainCamera.position, Quaternion.identity, mainCamera);
                    effect.GetComponent<FadeEffect>().FadeTo(Color.white);
                    effect.GetComponent<AudioSource>().Play();
                    break;
            }
        }

        public void DespawnEffect() {
            DespawnEffect(true);
        }
        public void DespawnEffect(bool instant) {
            if (instant) {
                if (effect) {
                    Destroy(effect);
                }
            }else {
                StartCoroutine(DespawnEffectCoroutine());
            }
        }

        IEnumerator DespawnEffectCoroutine() {
            // Keeps its own reference so a later SpawnEffect replacing the static field cannot
            // make this coroutine destroy the newer effect.
            GameObject savedEffect = effect;

            if (savedEffect && savedEffect.GetComponent<FadeEffect>()) {
                savedEffect.GetComponent<FadeEffect>().FadeTo(Color.clear);

                SpriteRenderer effectSpriteRenderer = savedEffect.GetComponentInChildren<SpriteRenderer>();
                if (effectSpriteRenderer) {
                    // Polls once per frame until the colour is exactly Color.clear; the renderer
                    // check ends the wait if it is destroyed meanwhile, for example by an instant
                    // despawn. Effects without a FadeEffect or SpriteRenderer are destroyed with
                    // no wait.
                    while(effectSpriteRenderer && effectSpriteRenderer.color != Color.clear) {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            if (savedEffect) {
                Destroy(savedEffect);
            }
        }

        public void MoveProphecyUp() {
            // The index comes from the Prophet's prophecies list on this GameObject; -1 moves the
            // entry one place toward the start, +1 toward the end.
            GetComponent<Prophet>().MoveProphecyInList(GetComponent<Prophet>().prophecies.IndexOf(this), -1);
        }

        public void MoveProphecyDown() {
            GetComponent<Prophet>().MoveProphecyInList(GetComponent<Prophet>().prophecies.IndexOf(this), 1);
        }

        public void DeleteProphecy() {
            GetComponent<Prophet>().DeleteProphecyFromList(GetComponent<Prophet>().prophecies.IndexOf(this), true);
        }
    }
}
