/*
 * Shows a water shape's ice-moving setting by steering a particle system. Particles emit only
 * while the component is enabled, and UpdateParticles points their velocity along moveDirection at
 * moveSpeed. UpdateParticles runs again whenever the item's data or the shape changes, so the
 * particles follow edits.
 */
using UnityEngine;
using Cat;
using PolyMap;


[DataEditorComponent("EDITOR_DATAEDITOR_WATERSHAPE_TITLE")]
public class WaterShape : MonoBehaviour {



    [DataEditorToggle("EDITOR_DATAEDITOR_WATERSHAPE_MOVEICE_TOGGLE_LABEL")]
    public bool moveIce;

    [IgnoreWhenSaving]
    [SerializeField]
    ParticleSystem movementIndicatorParticles;
    [DataEditorConditional("moveIce", true)]
    [DataEditorSlider("EDITOR_DATAEDITOR_WATERSHAPE_MOVEDIRECTION_SLIDER_LABEL", 0, 360, true, false, true, false, new float[] { 0, 90, 180, 270 })]
    public float moveDirection;
    [DataEditorConditional("moveIce", true)]
    [DataEditorSlider("EDITOR_DATAEDITOR_WATERSHAPE_MOVESPEED_SLIDER_LABEL", 1, 20, true, false, true, false, new float[] { })]
    public float moveSpeed;


    private void Awake(){
        ParticleSystem.EmissionModule emission = movementIndicatorParticles.emission;
        emission.enabled = false; // Disable particles on game start.
    }
    private void OnEnable(){
        // The velocity is set before emission starts, so the first particles already move in the
        // current direction.
        UpdateParticles();
        ParticleSystem.EmissionModule emission = movementIndicatorParticles.emission;
        emission.enabled = true;
        // These subscriptions are removed in OnDisable, so only an enabled shape updates its
        // particles.
        GetComponent<Item>().ItemDataChangedAction += UpdateParticles;
        GetComponent<Shape>().ShapeUpdatedAction += UpdateParticles;
    }
    private void OnDisable(){
        ParticleSystem.EmissionModule emission = movementIndicatorParticles.emission;
        emission.enabled = false;
        GetComponent<Item>().ItemDataChangedAction -= UpdateParticles;
        GetComponent<Shape>().ShapeUpdatedAction -= UpdateParticles;
    }

    private void UpdateParticles(){
        ParticleSystem.VelocityOverLifetimeModule velocityModule = movementIndicatorParticles.velocityOverLifetime;
        // Adding 90 degrees makes a direction of 0 point up: 0 gives a velocity of (0, moveSpeed),
        // and 90 gives (-moveSpeed, 0).
        velocityModule.x = Mathf.Cos((moveDirection + 90) * Mathf.Deg2Rad) * moveSpeed;
        velocityModule.y = Mathf.Sin((moveDirection + 90) * Mathf.Deg2Rad) * moveSpeed;
    }
}
