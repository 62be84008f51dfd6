/*
 * Animates a UI element repeatedly from its position toward a 220-unit offset in a chosen
 * direction, with the motion shaped by a curve. Setting a direction recomputes both endpoints.
 * Each frame advances progress by elapsed seconds and restarts it at 0 once it passes 1.
 */
using UnityEngine;

using Rewired;

public class TutorialCanvasVisual : MonoBehaviour
{
    public enum TutorialVisualMovement
    {
        None, Up, Down, Left, Right
    }
    private TutorialVisualMovement tutorialVisualMovement = TutorialVisualMovement.None;

    [SerializeField] private RectTransform visual;
    [SerializeField] AnimationCurve animationCurve;

    private Vector3 startPosition;
    private Vector3 endPosition;

    float progress;
    float movementAmount = 220;

    public void SetTutorialVisualMovement(TutorialVisualMovement newTutorialVisualMovement)
    {
        tutorialVisualMovement = newTutorialVisualMovement;
        // Re-runs Start so the endpoints follow the new direction; the start point is taken from
        // wherever the visual currently sits.
        Start();
    }

    private void Start()
    {
        switch (tutorialVisualMovement)
        {
            case TutorialVisualMovement.Up:
                endPosition = Vector3.up * movementAmount;
                break;
            case TutorialVisualMovement.Down:
                endPosition = Vector3.down * movementAmount;
                break;
            case TutorialVisualMovement.Left:
                endPosition = Vector3.left * movementAmount;
                break;
            case TutorialVisualMovement.Right:
                endPosition = Vector3.right * movementAmount;
                break;
        }
        startPosition = visual.anchoredPosition;
        endPosition += startPosition;
    }

    private void Update()
    {
        if (tutorialVisualMovement == TutorialVisualMovement.None)
            return;

        progress += Time.deltaTime;
        while (progress > 1)
        {
            // Resets to 0 rather than subtracting 1, so each cycle lasts just over a second and
            // the visual snaps back to the start.
            progress = 0;
        }
        MoveVisual();
    }

    private void MoveVisual()
    {
        // LerpUnclamped lets curve values outside 0 to 1 overshoot past either endpoint; a value
        // of 1.2 on an Up movement places the visual 264 units above the start.
        visual.anchoredPosition = Vector3.LerpUnclamped(startPosition, endPosition, animationCurve.Evaluate(progress));
    }
}
