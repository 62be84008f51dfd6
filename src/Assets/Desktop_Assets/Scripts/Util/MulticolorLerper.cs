using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Lerp an object's color or color of a particle system using multiple color values

[ExecuteAlways]
public class MulticolorLerper : MonoBehaviour
{
    [SerializeField] private bool runInEditor = false; // No need to preview it at runtime
    [SerializeField] private Color defaultColor = Color.white; // Default "empty" color
    [SerializeField] private float unifyAlphaLevel = -1; // If the alpha in the color is above 0 and below 1, use this alpha for every color
    [SerializeField] private float lerpTime = 0.5f; // How often the color should change
    [SerializeField] private float lerpSpeed = 1; // The speed of the lerping
    [SerializeField] private SpriteRenderer sprite; // Sprite
    [SerializeField] private Image image; // UI Image
    [SerializeField] private ParticleSystem particles; // Particle system
    [SerializeField] private List<Color> colors; // List of colors
    private int colorIndex = 0;
    private float currentTime = 0;

    /// <summary>
    /// Reruns setup so inspector edits to alpha or default color show at once.
    /// </summary>
    private void OnValidate()
    {
        OnEnable();
    }

    private void OnEnable()
    {
        if (!sprite && !image && !particles)
        {
            Debug.LogWarning("Either a sprite, an image or a particle system must be set.");
            return;
        }

        if (colors.Count < 2)
        {
            Debug.LogWarning("The color list must have at least 2 colors!");
            return;
        }

        UnifyAlpha();
        SwitchToDefaultColor();
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void Update()
    {
        // colorIndex stays within 0 to colors.Count - 1 because it wraps back to 0 below.
        Color setTo = colors[colorIndex];

        if (!CanChangeColor()) return;

        currentTime += Time.deltaTime;

        if (sprite)
        {
            // Each frame moves a fraction of the remaining gap toward the target, so the color
            // eases in rather than snapping; e.g. speed 1 at 60 fps covers about 1/60 of the gap
            // per frame.
            sprite.color = Color.Lerp(sprite.color, setTo, lerpSpeed * Time.deltaTime);
        }

        if (image)
        {
            image.color = Color.Lerp(image.color, setTo, lerpSpeed * Time.deltaTime);
        }

        if (particles)
        {
            var main = particles.main;
            main.startColor = Color.Lerp(main.startColor.color, setTo, lerpSpeed * Time.deltaTime);
        }

        // The target switches every lerpTime seconds whether or not the color has reached it.
        if (currentTime >= lerpTime)
        {
            currentTime = 0;
            colorIndex++;
            if (colorIndex >= colors.Count)
            {
                colorIndex = 0;
            }
        }
    }

    // Use the same alpha in every color
    private void UnifyAlpha()
    {
        // Values outside 0 to 1, like the default -1, leave every color's own alpha as it is.
        if (unifyAlphaLevel >= 0 && unifyAlphaLevel <= 1)
        {
            for (int i = 0; i < colors.Count; i++)
            {
                Color changeAlpha = colors[i];
                changeAlpha.a = unifyAlphaLevel;
                colors[i] = changeAlpha;
            }
        }
    }

    // Resets object to default color
    private void SwitchToDefaultColor()
    {
        if (!CanChangeColor()) return;

        if (sprite)
        {
            sprite.color = defaultColor;
        }

        if (image)
        {
            image.color = defaultColor;
        }

        if (particles)
        {
            var main = particles.main;
            main.startColor = defaultColor;
            // Drops particles already emitted so ones in the old color don't linger.
            particles.Clear();
        }
    }

    // Check if we can actually change the color of the object
    private bool CanChangeColor()
    {
        if (enabled == false)
        {
            return false;
        }

        if (gameObject.activeInHierarchy)
        {
            // True in builds and in Play mode, and in Edit mode only when runInEditor is set.
            if (Application.isEditor && !Application.isPlaying && runInEditor == true || Application.isEditor && Application.isPlaying || !Application.isEditor)
            {
                return true;
            }
            return false;
        }
        return false;
    }
}
