/*
 * Writes the slider's value into the Text component on this object whenever UpdateDisplay runs,
 * starting once in Start.
 */
using Language;
using UnityEngine;
using UnityEngine.UI;

// Synchronizes slider values with text because lazy

public class SliderDisplay : MonoBehaviour
{
    [SerializeField] private Slider takeStuffFromThis;
    public bool divideByTen;
    public bool zeroIsInfinite;
    public bool showTwoDecimals;

    void Start()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        // Flags are tested in this order and the first match wins; the infinite label is read from
        // a language field looked up by name.
        if (zeroIsInfinite && takeStuffFromThis.value == 0)
        {
            GetComponent<Text>().text = (string)UILanguage.CurrentLanguage.GetType().GetField("GENERIC_DURATION_INFINITE").GetValue(UILanguage.CurrentLanguage);
            return;
        }

        if (divideByTen)
        {
            // A value of 25 shows as 2.5.
            GetComponent<Text>().text = (takeStuffFromThis.value / 10).ToString();
            return;
        }

        if (showTwoDecimals)
        {
            // Up to two decimals, so 3.456 shows 3.46 and 3 shows 3.
            GetComponent<Text>().text = (takeStuffFromThis.value).ToString("0.##");
            return;
        }

        GetComponent<Text>().text = (takeStuffFromThis.value).ToString();
    }
}
