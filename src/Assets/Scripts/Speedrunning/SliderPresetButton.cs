/*
 * Sets a linked slider to a fixed preset value when SetSliderValue is called, and logs an error if
 * no slider is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderPresetButton : MonoBehaviour {
    [SerializeField] private Slider slider;
    [SerializeField] private float preset;

    public void SetSliderValue() {
        if (!slider) {
            Debug.LogError("Can't set slider value to preset due to slider not being assigned.");
            return;
        }

        slider.value = preset;
    }
}
