/*
 * Tints the main and mini sprites of the moving-line indicator from the current theme, once at
 * Start and again whenever room settings or a map finish loading.
 */
using UnityEngine;

public class MovingItemLineMovementIndicator : MonoBehaviour
{
    [SerializeField] SpriteRenderer main;
    [SerializeField] SpriteRenderer mini;

    void Start()
    {
        RSSystem.RoomSettings.RoomSettingsLoadedAction += UpdateColor;
        PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
        PolyMap.MapManager.PolyMapLoadedToEditorAction += OnMapLoaded;
        UpdateColor();
    }

    void OnDestroy()
    {
        RSSystem.RoomSettings.RoomSettingsLoadedAction -= UpdateColor;
        PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
        PolyMap.MapManager.PolyMapLoadedToEditorAction -= OnMapLoaded;
    }

    void OnMapLoaded(string _)
    {
        UpdateColor();
    }

    private void UpdateColor()
    {
        // The main colour is the background colour moved 20% toward white at half alpha, and the
        // mini colour is the primary colour at quarter alpha.
        Color mainColor = Color.Lerp(ThemeSystem.CurrentTheme.backgroundColor, Color.white, 0.2f);
        mainColor.a = 0.5f;
        Color miniColor = ThemeSystem.CurrentTheme.primaryColor;
        miniColor.a = 0.25f;
        // Assignment errors, such as a missing sprite reference, are swallowed.
        try
        {
            main.color = mainColor;
            mini.color = miniColor;
        }
        catch
        {
        }
    }
}
