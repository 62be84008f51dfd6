/*
 * Keeps a spike bouncing in place. It is pinned to one x position, and whenever a non-trigger
 * collider stays in its trigger, it is thrown upward at a fixed speed, at most once per 0.25 s.
 * Freeze holds it at its current height as a kinematic body until Unfreeze.
 */
using System.Collections;
using UnityEngine;

public class JumpingSpike : MonoBehaviour
{
    float jumpingForce = 12.5f;

    [SerializeField] Rigidbody2D rb;
    [SerializeField] AudioSource audioSource;

    float forceCooldown;
    float startingXPosition;

    bool frozen;
    float frozenYPosition;

    void OnEnable()
    {
        startingXPosition = transform.position.x;

        // The x is read again at the end of the first frame, so a position set after enabling
        // becomes the pinned one.
        StartCoroutine(SetDelayedStartX());
    }

    private void Update()
    {
        if (frozen)
        {
            transform.position = new Vector3(startingXPosition, frozenYPosition, transform.position.z);
            return;
        }

        transform.position = new Vector3(startingXPosition, transform.position.y, transform.position.z);
        // The cooldown does not run while frozen, because the frozen branch returns first.
        forceCooldown -= Time.deltaTime;

        if(forceCooldown < 0)
        {
            forceCooldown = 0;
        }
    }

    void OnTriggerStay2D(Collider2D t)
    {
        if (t.isTrigger)
        {
            return;
        }

        if (forceCooldown > 0)
        {
            return;
        }

        rb.velocity = new Vector2(0, jumpingForce);
        forceCooldown = 0.25f;

        audioSource.Play();
    }

    public void Freeze()
    {
        frozenYPosition = transform.position.y;
        rb.isKinematic = true;

        frozen = true;
    }

    public void Unfreeze()
    {
        frozen = false;
        rb.isKinematic = false;
    }

    IEnumerator SetDelayedStartX()
    {
        yield return new WaitForEndOfFrame();
        startingXPosition = transform.position.x;
    }
}
