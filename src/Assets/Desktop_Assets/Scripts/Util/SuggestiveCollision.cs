using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script is designed for wall objects.
/// It uses a rigidbody2d so the object it attaches to doesn't move
/// </summary>

public class SuggestiveCollision : MonoBehaviour
{
    // Variables
    private List<GameObject> collidedObjects; // Objects that stop this one form moving
    private Transform tr;

    // Start is called on the first frame
    void Start()
    {
        collidedObjects = new List<GameObject>();
        tr = GetComponent<Transform>();
    }

    // Update is called on fixed amounts of time
    void FixedUpdate()
    {
        foreach (var o in collidedObjects) // Add force towards the stopper object
        {
            if (o != null)
            {
                Vector2 pos = o.GetComponent<Transform>().position - tr.position;
                pos = -pos.normalized;
                GetComponent<Rigidbody2D>().AddForce(new Vector2(pos.x, pos.y) * 15, ForceMode2D.Impulse);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D t) // Triggers don't collide idiot
    {
        if (!collidedObjects.Contains(t.gameObject) && t.gameObject.layer != 15) collidedObjects.Add(t.gameObject);
    }

    private void OnTriggerExit2D(Collider2D t) // Remove object if left
    {
        if (collidedObjects.Contains(t.gameObject)) collidedObjects.Remove(t.gameObject);
    }
}
