using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    [SerializeField] private float timeBeforeDestruction = 1f; // How much time before destruction
    [SerializeField] private List<ParticleSystem> particles = new List<ParticleSystem>(); // List of particles to destroy as well (Usually a child object)
    [SerializeField] private int maxCollisionAmount = 0; // Maximum colliternon "chain" events
    private int collisionCount = 0; // Collision chain
    [SerializeField] private LayerMask collisionLayers; // LayerMask for things to collide with
    [SerializeField] private bool deparentChildObjects = false; // Let child objects continue existing after self destructing
    
    void Start()
    {
        if (timeBeforeDestruction != 0)
        {
            StartCoroutine(DestroyGameObject());
        }
    }

    void OnDisable()
    {
        Destroy(this.gameObject); // Destroy it
    }

    private void OnCollisionEnter2D(Collision2D c) // Collide with stuff
    {
        CollisionEvent(c.gameObject.layer);
    }

    private void OnTriggerEnter2D(Collider2D t) // Other type of colliders
    {
        CollisionEvent(t.gameObject.layer);
    }

    private void CollisionEvent(int layer)
    {
        if (collisionLayers == (collisionLayers | (1 << layer)))
        {
            collisionCount++;
            if (collisionCount >= maxCollisionAmount)
            {
                StartCoroutine(DestroyGameObject());
            }
        }
    }


    private IEnumerator DestroyGameObject()
    {
        yield return new WaitForSeconds(timeBeforeDestruction); // Wait
        if (particles.Count > 0) // Handle particles
        {
            foreach (ParticleSystem p in particles)
            {
                if (p)
                {
                    p.Stop();
                    Destroy(p, p.main.duration); // Forcibly destroy after the duration of the particle system
                }
            }
        }
        if (deparentChildObjects)
        {
            this.transform.DetachChildren(); // Leave classmates behind
        }
        Destroy(this.gameObject);
    }
}
