/*
 * Forwards 2D collision-enter events from this object to an assigned TogglePlatform, and ignores
 * them when none is set.
 */
using UnityEngine;

public class PassCollisionToTogglePlatform : MonoBehaviour
{
    public TogglePlatform togglePlatform;

    void OnCollisionEnter2D(Collision2D c)
    {
        if (!togglePlatform)
            return;

        togglePlatform.OnCollisionEnter2D(c);
    }
}
