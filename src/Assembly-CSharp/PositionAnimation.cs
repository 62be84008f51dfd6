/*
 * Moves the object's local position between two points along an animation curve, advancing a timer
 * by frame time multiplied by timeScale. Once the timer passes 1, it either snaps to the end and
 * stops, or, when looping, wraps back by whole units.
 */
using UnityEngine;

public class PositionAnimation : MonoBehaviour
{
    public Vector3 startPosition = new Vector3(0, 0, 0);
    public Vector3 endPosition = new Vector3(1, 1, 1);
    public AnimationCurve animationCurve;
    public float timeScale = 1;
    public bool getStartPositionOnAwake = false;
    public bool loop = false;
    bool finished = false;
    float timer = 0;
    public bool randomTimerOffset = false;

    private void Awake()
    {
        if (getStartPositionOnAwake)
        {
            startPosition = transform.localPosition;
            // endPosition becomes an offset from the starting local position, so start (2,0,0)
            // with end (1,1,1) gives (3,1,1).
            endPosition = endPosition + startPosition;
        }
        transform.localPosition = startPosition;

        if (randomTimerOffset)
            timer = UnityEngine.Random.Range(0, 1f);
    }

    private void Update()
    {
        if (finished)
            return;

        if (timer > 1 && !loop)
        {
            transform.localPosition = endPosition;
            finished = true;
            return;
        }

        while (timer > 1)
        {
            timer -= 1;
        }

        transform.localPosition = Vector3.LerpUnclamped(startPosition, endPosition, animationCurve.Evaluate(timer));
        timer += Time.deltaTime * timeScale;
    }
}
