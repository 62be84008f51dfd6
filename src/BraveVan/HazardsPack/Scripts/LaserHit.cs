/*
 * Raises the shared static PlayerHitAction whenever a Cat-layer collider enters this trigger; the
 * mask is computed once for all instances.
 */
using UnityEngine;

public class LaserHit : MonoBehaviour
{
    public static System.Action PlayerHitAction;

    static LayerMask playerLayer;

    void Awake()
    {
        if((int)playerLayer == 0)
        {
            playerLayer = 1 << LayerMask.NameToLayer("Cat");
        }
    }

    void OnTriggerEnter2D(Collider2D c)
    {
        if (playerLayer == (playerLayer | (1 << c.gameObject.layer)))
        {
            PlayerHitAction?.Invoke();
        }
    }
}
