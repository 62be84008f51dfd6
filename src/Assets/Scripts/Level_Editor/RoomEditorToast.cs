/*
 * Shows short toast messages in the editor that close themselves after two seconds. ShowToast
 * looks the key up in the current UI language or shows it as given, opens the toast and starts the
 * timer. Update counts the timer down and closes the toast once. The timer and the closed flag are
 * static.
 */
using UnityEngine;
using UnityEngine.UI;
using UITransitions;
using Language;
using RSSystem;

public class RoomEditorToast : MonoBehaviour
{
    private static RoomEditorToast instance;

    [SerializeField]
    private UIMovement toastMovement;
    [SerializeField]
    private Text toastText;

    /// <summary>
    /// Seconds left before the toast closes. Each ShowToast resets it to toastCooldownMax, so
    /// repeated toasts restart the two seconds.
    /// </summary>
    private static float toastCooldown = 0;
    private static float toastCooldownMax = 2f;
    private static bool toastClosed = true;

    private void Start()
    {
        instance = this;
    }

    private void OnEnable()
    {
        toastMovement.Close(true, false);
        toastCooldown = 0;
    }

    private void Update()
    {
        if (toastCooldown > 0)
        {
            toastCooldown -= Time.deltaTime;
            toastClosed = false;
        }
        // Clamping turns an overshoot to zero. Example: 0.01 left minus a 0.016 frame gives
        // -0.006, which becomes 0, so the equality test below passes.
        toastCooldown = Mathf.Clamp(toastCooldown, 0, toastCooldownMax);
        if (toastCooldown == 0 && !toastClosed)
        {
            instance.toastMovement.Close(false, false);
            toastClosed = true;
        }

    }

    public static void ShowToast(string translationKey)
    {
        // Does nothing until Start has set the instance.
        if (!instance)
        {
            return;
        }

        // Uses reflection to read a field named by the key from the current UILang object. Keys
        // that do not match a field are shown as written.
        if (typeof(UILanguage.UILang).GetField(translationKey) != null) {
            instance.toastText.text = (string)typeof(UILanguage.UILang).GetField(translationKey).GetValue(UILanguage.CurrentLanguage);
        } else {
            instance.toastText.text = translationKey;
        }

        instance.toastMovement.Open(false, false);
        toastCooldown = toastCooldownMax;
    }
}
