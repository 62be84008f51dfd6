using UnityEngine;

public class MovingItemLineMovementIndicator : MonoBehaviour
{
    [SerializeField] SpriteRenderer main;
    [SerializeField] SpriteRenderer mini;

    void Start()
    {
        RSSystem.RoomSettings.RoomSettingsLoadedAction += UpdateColor;
        PolyMap.MapManager.PolyMapLoadedAction += (_) => 
        {
            UpdateColor();
        };
        PolyMap.MapManager.PolyMapLoadedToEditorAction += (_) => 
        {
            UpdateColor();
        };
        UpdateColor();
    }

    void OnDestroy()
    {
        RSSystem.RoomSettings.RoomSettingsLoadedAction -= UpdateColor;
        PolyMap.MapManager.PolyMapLoadedAction -= (_) => 
        {
            UpdateColor();
        };
        PolyMap.MapManager.PolyMapLoadedToEditorAction -= (_) => 
        {
            UpdateColor();
        };
    }

    private void UpdateColor()
    {
        Color mainColor = Color.Lerp(ThemeSystem.CurrentTheme.backgroundColor, Color.white, 0.2f);
        mainColor.a = 0.5f;
        Color miniColor = ThemeSystem.CurrentTheme.primaryColor;
        miniColor.a = 0.25f;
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
