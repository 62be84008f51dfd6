using UnityEngine;

// Lerps the color of a sprite renderer, Used in lightning sprites and wall objects.

public class ColorLerper : MonoBehaviour
{
    [SerializeField] private float duration = 1f; // How long it takes to lerp the color.
    [SerializeField] private bool automaticStartColor = true; // Get the color from the sprite instead of the inspecter
    private float progress;
    [SerializeField] private SpriteRenderer spriteRenderer; // Sprite renderer to change the color of
    [SerializeField] private Color startColor; // Color on start
    [SerializeField] private Color endColor; // Color at end

    private void Awake()
    {
        if (automaticStartColor)
        {
            startColor = spriteRenderer.color;
        }
    }

    private void Update()
    {
        spriteRenderer.color = Color.Lerp(startColor, endColor, progress / duration);
        progress += Time.deltaTime;
    }
}
