using UnityEngine;

/// <summary>
///  Designed for the load a game effect.
/// Interpolates the scale between 2 values over time, going back and forth.
/// </summary>

public class SimpleScaleAnimation : MonoBehaviour
{
    public Vector3 startScale = new Vector3(0,0,0);
    public Vector3 endScale = new Vector3(1,1,1);
    public float speed = 1.0f;
    public float upperLimit = 1f;
    public float lowerLimit = -1f;

    void Update()
    {
        transform.localScale = Vector3.LerpUnclamped(startScale, endScale, Mathf.Clamp(Mathf.Sin(Time.time * speed), lowerLimit, upperLimit));
    }
}
