using UnityEngine;
using System.Collections;

/**
 *  Raycasts to find a surface and attaches to it. The player is then able to
 *  dash towards the surface.
 *  
 *  Script Execution Order
 *      1 Hookshot Script
 *      Any Rigidbodies for the wall target must have interpolate on.
 */
public class Hookshot : MonoBehaviour
{
    private float returnSpeed = 15.5f;
    private float movementSpeed = 140;
    private float maxDistanceBeforeReturn = 20;

    private float aliveTime;
    private bool returning;

    [SerializeField]
    private LineRenderer lineRenderer;

    [SerializeField]
    private Transform tailSpriteParent;

    public Cat.CatControls ownerControls;
    public Cat.CatPartManager ownerPartManager;
    public Cat.CatCollision ownerCollision;

    private Vector3 startPosition;
    private Vector3 endPosition;

    private float previousCurrent;

    [SerializeField]
    private LayerMask surfaceLayers;

    private bool attachedToSurface;
    private Transform surface;

    /*
     *  Start:
     *      Setting start position, hiding tail
     */
    private void Start()
    {
        startPosition = transform.position;
        ownerPartManager.SetCatFeatureVisibility(Cat.CatPartManager.CatFeature.Tail, false);
        UpdateLineRenderer();
        UpdateEndPosition();
    }

    /*
     *  OnDestroy:
     *      Showing tail
     */
    private void OnDestroy()
    {
        ownerPartManager.SetCatFeatureVisibility(Cat.CatPartManager.CatFeature.Tail, true);

        if (surface && surface.gameObject.name == "Hookshot Wall Dash Target")
        {
            surface.gameObject.GetComponentInParent<HookshotWall>().Deactivate();
        }
    }

    /*
     *  Update:
     *      Updates the hookshot behaviour
     */
    private void Update()
    {
        aliveTime += Time.deltaTime;
        UpdateLineRenderer();

        // Destroyed if surface moved
        if (attachedToSurface)
        {
            if (!surface)
            {
                Destroy(gameObject);
            }

            return;
        }

        // Can't move if returning
        if (returning)
        {
            return;
        }

        // Can't move if already attached
        if (attachedToSurface)
        {
            return;
        }

        // Updates end position if changed
        Vector3 previousEnd = endPosition;
        UpdateEndPosition();

        if (endPosition != previousEnd)
        {
            previousCurrent = 0;
        }

        // Calculates position and steps
        float distance = Vector2.Distance(startPosition, endPosition);
        float current = previousCurrent;
        float step = 0.2f / distance;

        // Moa forward until step is bigger than needed or the hookshot is attached
        while (current <= Mathf.Clamp(movementSpeed * aliveTime / distance, 0, 1))
        {
            Movement(Vector2.Lerp(startPosition, endPosition, current), Vector2.LerpUnclamped(startPosition, endPosition, current + 0.05f));

            if (attachedToSurface)
            {
                return;
            }

            current += step;
        }

        // Stores lerp position for reuse next frame if Update is called multiple times
        previousCurrent = current;

        // Checks if the hookshot must now return
        if (!attachedToSurface)
        {
            if (Vector2.Distance(startPosition, transform.position) >= maxDistanceBeforeReturn || current >= 1)
            {
                StartCoroutine(ReturnHookshot());
            }
        }
    }

    /*
     *  Movement:
     *      Moves the hookshot to a position and checks for surfaces on the way
     *      Takes the grid rotation into account
     */
    private void Movement(Vector3 position, Vector3 circleCastPosition)
    {
        transform.position = position;

        // Raycast surface bellow
        RaycastHit2D[] hits = Physics2D.CircleCastAll(circleCastPosition, 0.2f, Vector2.zero, 1.0f, surfaceLayers);

        // Return if deadly hook surface
        bool deadly = false;
        foreach (RaycastHit2D hit in hits)
        {
            Collider2D collider = hit.collider;
            if (collider.gameObject.tag == "Damage" || collider.gameObject.tag == "Instant Death")
            {
                deadly = true;
                break;
            }
        }
        if (deadly)
        {
            StartCoroutine(ReturnHookshot());
            return;
        }

        // Attach to good surface
        foreach (RaycastHit2D hit in hits)
        {
            if (IsSurfaceValid(hit))
            {
                AttachToSurface(hit.collider, hit.point, hit.normal);
                break;
            }
        }

        return;
    }

    /*
     *  UpdateEndPosition:
     *      Checks for the surface for the hookshot to attach to.
     */
    private void UpdateEndPosition()
    {
        float distance = maxDistanceBeforeReturn - Vector3.Distance(startPosition, transform.position);

        // Set to default max distance
        RaycastHit2D checkHit = Physics2D.CapsuleCast(transform.position, Vector2.one, CapsuleDirection2D.Vertical, 0f, transform.up, distance, surfaceLayers);

        if (IsSurfaceValid(checkHit))
        {
            endPosition = checkHit.point;
        }
        else
        {
            endPosition = transform.position + transform.up * distance;
        }
    }

    /*
     *  UpdateLineRenderer:
     *      Updates the renderer to create an illusion of a chain grabbing to the
     *      surface.
     */
    private void UpdateLineRenderer()
    {
        lineRenderer.positionCount = (Mathf.RoundToInt(2 + Vector2.Distance(ownerPartManager.GetCatCenter(), transform.position)) * 10);

        if (lineRenderer.positionCount <= 0)
        {
            return;
        }

        for (int i = 1; i < lineRenderer.positionCount - 1; i++)
        {
            float multiplier = Mathf.Abs(i / lineRenderer.positionCount - i);
            lineRenderer.SetPosition(i, Vector2.Lerp(ownerPartManager.GetCatCenter(), transform.position, multiplier / lineRenderer.positionCount));

            float wave = Mathf.Sin(multiplier / 20 + aliveTime * 20) * (0.002f * (lineRenderer.positionCount - i));
            lineRenderer.SetPosition(i, lineRenderer.GetPosition(i) + new Vector3(0, wave));
        }

        lineRenderer.SetPosition(0, ownerPartManager.GetCatCenter());
        lineRenderer.SetPosition(lineRenderer.positionCount - 1, transform.position);
    }

    /*
     *  UpdateTailSprite:
     *      Updates the tail sprites rotation to the two positions before
     *      The end position.
     */
    private void UpdateTailSprite()
    {
        Vector2 direction = lineRenderer.GetPosition(lineRenderer.positionCount - 1) - lineRenderer.GetPosition(lineRenderer.positionCount - 2);
        direction.Normalize();

        tailSpriteParent.rotation = Quaternion.LookRotation(direction, Vector3.up);
    }

    /*
     *  AttachToSurface:
     *      Attaches to the collider's surface depending on the normal of the
     *      Raycast hit. Relays to ownerControls to start the dash.
     */
    private void AttachToSurface(Collider2D collider, Vector3 point, Vector2 normal)
    {
        UpdateEndPosition();
        float angle = Mathf.Abs(57.29578f * Mathf.Atan2(normal.x, normal.y));
        float allowance = 20;
        bool validAngle = angle + allowance < 90 || angle - allowance > 90;

        if (!collider.GetComponent<PolyMap.Shape>() && !collider.GetComponentInParent<PolyMap.Shape>())
        {
            validAngle = false;
        }

        if (collider.GetComponentInParent<HookshotWall>())
        {
            validAngle = false;
        }

        // Return if angle wasn't valid for hooking
        if (validAngle)
        {
            StartCoroutine(ReturnHookshot());
            return;
        }

        if (endPosition.x < ownerPartManager.GetCatCenter().x && normal.x < 0 || endPosition.x > ownerPartManager.GetCatCenter().x && normal.x > 0)
        {
            normal *= -1;
        }

        HookshotItemTarget target = collider.GetComponent<HookshotItemTarget>();
        if (target)
        {
            target.MoveToNearCat(this);
            StartCoroutine(ReturnHookshot());
            return;
        }

        if (collider.isTrigger || collider.gameObject.tag == "Damage" || collider.gameObject.tag == "Instant Death")
        {
            StartCoroutine(ReturnHookshot());
            return;
        }

        // If distance is less than 1 it's probably because cat collided with something
        if (Vector2.Distance(startPosition, endPosition) <= 1)
        {
            // Assure camera isn't pointing at wall
            startPosition = ownerPartManager.GetCatCenter();
            endPosition = startPosition;
            transform.position = endPosition;

            ownerControls.HookshotDash(normal, true);

            if (collider.GetComponentInParent<HookshotWall>())
            {
                collider.GetComponentInParent<HookshotWall>().Deactivate();
            }

        }
        else
        {
            surface = collider.transform;
            attachedToSurface = true;

            transform.position = point;

            // PLayer is destroyed if moved relative to parent
            if (collider.gameObject.name != "Hookshot Wall Dash Target")
            {
                transform.SetParent(collider.transform);
            }

            if (!returning)
            {            
                ownerControls.HookshotDash(normal, false);
             }
        }
    }

    IEnumerator ReturnHookshot()
    {
        returning = true;

        // Disables collisions
        GetComponent<Collider2D>().enabled = false;

        // Moves hookshot towards cat
        Vector3 returnStartPosition = transform.position;

        for (float i = 0; i < 1; i += returnSpeed * Time.deltaTime)
        {
            transform.position = Vector2.Lerp(returnStartPosition, ownerPartManager.GetCatCenter(), i);
            UpdateLineRenderer();
            yield return new WaitForEndOfFrame();
        }

        Destroy(gameObject);
    }

    /*
     *  IsSurfaceValid:
     *      Returns true if surface is valid for hooking
     */
    private bool IsSurfaceValid(RaycastHit2D hit)
    {
        if (hit)
        {
            // Checks if surface is an ignored prefab
            if (hit.transform.name == "Hookshot Block(Clone)" || hit.transform.name == "Large Hookshot Block(Clone)")
            {
                return false;
            }

            // Checks if surface is trying to hook onto the touching floor (bug)
            if (hit.transform == ownerCollision.CollidingBottomTransform && !hit.transform.GetComponent<PolyMap.Shape>())
            {
                return false;
            }

            return true;
        }

        return false;
    }
}
