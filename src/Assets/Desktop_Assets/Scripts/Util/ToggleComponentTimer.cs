/*
 * Flips the enabled state of each listed component after timer seconds, or at the end of a frame
 * when timer is zero or less, and repeats when loop is set. Disabling stops the wait, and
 * re-enabling starts it over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggle\disable components on a timer.
/// </summary>

public class ToggleComponentTimer : MonoBehaviour
{
    [SerializeField] private List<Component> componentsToToggle = new List<Component>();
    [SerializeField] private float timer = 1; // Timer to toggle components
    [SerializeField] private bool loop = false; // Should it loop

    private void OnEnable()
    {
        StartCoroutine(ToggleLoop());
    }

    private void OnDisable()
    {

        StopAllCoroutines();
    }


    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    private IEnumerator ToggleLoop()
    {
        if (timer > 0)
        {
            yield return new WaitForSeconds(timer);
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }

        // Every entry must be a Behaviour, since the cast gives null for other components.
        foreach (Component c in componentsToToggle)
        {
            (c as Behaviour).enabled = !(c as Behaviour).enabled;
        }

        if (loop)
        {
            StartCoroutine(ToggleLoop());
        }
    }
}
