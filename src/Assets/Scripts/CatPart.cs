/*
 * Each body part of a cat passes its collision and trigger callbacks to the shared CatCollision on
 * a parent, and applies state rules every frame. In liquid state, parts other than the head shrink
 * as they move away from the head, and in float state the part's speed is capped. While its
 * Rigidbody2D is not simulated, the part is held at its last simulated position.
 */
using UnityEngine;

namespace Cat
{
  public class CatPart : MonoBehaviour
  {
    private CatPartManager catPartManager;
    private CatControls catControls;
    private CatCollision catCollision;
    private Rigidbody2D rb;
    private Vector3 previousPosition;

    private void Awake()
    {
      catPartManager = GetComponentInParent<CatPartManager>();
      catControls = GetComponentInParent<CatControls>();
      catCollision = GetComponentInParent<CatCollision>();
      rb = GetComponent<Rigidbody2D>();
      previousPosition = transform.position;
    }

    private void Update()
    {
      // previousPosition is only updated while the body is simulated, so each frame puts the part
      // back where it was when simulation stopped.
      if (!rb.simulated)
      {
        transform.position = previousPosition;
        return;
      }

      previousPosition = transform.position;
      if (catControls.CurrentState == State.Liquid)
      {
        if (gameObject != catPartManager.Head)
        {
          // Scale falls linearly with distance from the head: full size at 0, half size at 1.1
          // units, and zero at 2.2 units or more because Lerp clamps its factor.
          transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, Vector2.Distance(transform.position, catPartManager.Head.transform.position) / 2.2f);
          if (transform.localScale.magnitude < 0.1f)
          {
            // Once the part is nearly invisible, it is moved onto the head's position.
            transform.localPosition = catPartManager.Head.transform.position;
          }
        }
        else
        {
          transform.localScale = Vector3.one;
        }
      }
      else if (catControls.CurrentState == State.Float)
      {
        if (rb.velocity.magnitude >= catControls.FloatVelocityCap)
        {
          // Keeps the direction of travel and clamps the speed to the cap.
          rb.velocity = rb.velocity.normalized * catControls.FloatVelocityCap;
        }
      }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
      // The trigger handlers below forward in the same way, so a single CatCollision handles
      // contacts for every part.
      catCollision.OnCollisionEnter2D(collision);
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
      catCollision.OnTriggerEnter2D(collision);
    }

    public void OnTriggerStay2D(Collider2D collision)
    {
      catCollision.OnTriggerStay2D(collision);
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
      catCollision.OnTriggerExit2D(collision);
    }

    internal void DestroyPart()
    {
      Destroy(gameObject);
    }
  }
}
