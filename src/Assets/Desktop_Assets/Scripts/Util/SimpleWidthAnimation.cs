using UnityEngine;

/// <summary>
///  Designed for the load a game effect.
/// Interpolates the width between 2 values over time, going back and forth. Same as Scale animation.
/// Used on the road in level/profile select.
/// </summary>

public class SimpleWidthAnimation : MonoBehaviour
{
    [SerializeField] private LineRenderer lineRenderer;
    public float startWidth;
    public float endWidth = 1f;
    public float speed = 1.0f;
    public float upperLimit = 1f;
    public float lowerLimit = -1f;

    void Update()
    {
        lineRenderer.widthMultiplier = Mathf.LerpUnclamped(startWidth, endWidth, Mathf.Clamp(Mathf.Sin(Time.time * speed), lowerLimit, upperLimit));
    }
}
