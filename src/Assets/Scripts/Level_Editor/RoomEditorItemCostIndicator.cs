/*
 * Shows combined item cost as a fraction of the maximum, with a gradient colour. Example: cost 30
 * of 60 gives 0.5, a half-filled slider.
 */
using UnityEngine;
using UnityEngine.UI;
using PolyMap;

public class RoomEditorItemCostIndicator : MonoBehaviour
{
    [SerializeField]
    private Slider indicatorSlider;
    [SerializeField]
    private Image fillImage;
    [SerializeField]
    private Gradient valueGradient;

    private void Update()
    {
        // The casts make this a floating-point division.
        float v = (float)ItemManager.CombinedItemCost / (float)ItemManager.MaxCombinedItemCost;
        indicatorSlider.value = v;
        fillImage.color = valueGradient.Evaluate(v);
    }
}
