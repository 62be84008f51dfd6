/*
 * Runs a hazard block that endlessly shrinks away and grows back, as a chain of coroutines.
 * Activate grows the block, kills an overlapping player, waits, then starts Deactivate, which
 * shrinks it, waits, and starts Activate again. Start puts the block back to its solid, full-size,
 * active-colored look and clears the first-activation flag, so the start delay applies again after
 * each enable. Every wait and animation step is multiplied by 7 under turbo and by 0 under freeze,
 * which stalls the cycle where it is.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PolyMap;
using Cat;

[DataEditorComponent("EDITOR_DATAEDITOR_ZBLOCK_TITLE")]
public class ZBlock : MonoBehaviour
{
    //<summary>The player object's layers.</summary>
    [IgnoreWhenSaving, SerializeField] LayerMask playerLayers;

    //<summary>The boxCollider2D to be disabled and enabled as the ZBlock changes state.</summary>
    [IgnoreWhenSaving, SerializeField] BoxCollider2D boxCollider2D;

    //<summary>The SpriteRenderer whose color shows the ZBlock's state.</summary>
    [IgnoreWhenSaving, SerializeField] SpriteRenderer spriteRenderer;
    
    //<summary>Color for when the ZBlock is active.</summary>
    [IgnoreWhenSaving, SerializeField] Color activeColor;
    //<summary>Color for when the ZBlock is inactive.</summary>
    [IgnoreWhenSaving, SerializeField] Color inactiveColor;


    //<summary>Wheter this ZBlock has activated at least once.</summary>
    bool active = false;


    /// <summary>
    /// Seconds between phases at normal speed, and also the unit for startDelay, so a delay of 2
    /// waits 1.7 seconds.
    /// </summary>
    float cooldown = .85f;
    /// <summary>
    /// Animation progress per second, so a grow or shrink takes about 0.1 seconds, or about 0.014
    /// with turbo.
    /// </summary>
    float scaleSpeed = 10;

    //<summary>Scale in active state.</summary>
    [IgnoreWhenSaving, SerializeField] Vector3 activeScale;

    //<summary>Scale in inactive state.</summary>
    [IgnoreWhenSaving, SerializeField] Vector3 inactiveScale;
    

    [DataEditorSlider("GENERIC_UILABEL_DELAY", 0, 10, true, true, true, false)]
    public int startDelay = 0;

    [DataEditorToggle("GENERIC_UILABEL_TURBO")]
    public bool turbo;

    public bool freeze;

    void Start()
    {
        transform.localScale = activeScale;
        boxCollider2D.enabled = true;
        spriteRenderer.color = activeColor;
        active = false;
    }


    /// <summary>
    /// Resets first, so a block that is enabled again mid-cycle starts the new cycle from its solid
    /// state.
    /// </summary>
    void OnEnable()
    {
        Start();
        StartCoroutine(Activate());
    }

    void OnDisable()
    {
        // Each phase starts the next one, so stopping all coroutines is what ends the cycle.
        StopAllCoroutines();
        Start();
    }

    //<summary>Activate the ZBlock.</summary>
    IEnumerator Activate()
    {
        // Only the first activation after an enable waits out the start delay; later calls from
        // Deactivate skip it.
        if(!active)
        {
            for (float i = 0; i < (cooldown * startDelay); i += (turbo ? 7 : 1) * (freeze ? 0 : 1) * Time.deltaTime)
            {
                yield return new WaitForEndOfFrame();
            }
            active = true;
        }

        boxCollider2D.enabled = false;

        for(float i = 0; i < 1; i += (scaleSpeed * (turbo ? 7 : 1) * (freeze ? 0 : 1) * Time.deltaTime))
        {
            transform.localScale = Vector3.Lerp(inactiveScale, activeScale, i);
            spriteRenderer.color = Color.Lerp(inactiveColor, activeColor, i);
            yield return new WaitForEndOfFrame();
        }

        transform.localScale = activeScale;
        spriteRenderer.color = activeColor;
        // The box is activeScale times 4.5 around the block's position. The check runs while the
        // collider is still off, and only the first collider with a CatHealth in its parents is
        // killed.
        foreach (Collider2D item in Physics2D.OverlapBoxAll(transform.position, activeScale * 4.5f, 0, playerLayers))
        {
            if(item.GetComponentInParent<CatHealth>())
            {
                item.GetComponentInParent<CatHealth>().Die();
                break;
            }
        }
        boxCollider2D.enabled = true;

        for (float i = 0; i < cooldown; i += (turbo ? 7 : 1) * (freeze ? 0 : 1) * Time.deltaTime )
        {
            yield return new WaitForEndOfFrame();
        }

        // Running the next phase as a new coroutine keeps the cycle going until OnDisable stops
        // it.
        StartCoroutine(Deactivate());
    }

    //<summary>Deactivate the ZBlock.</summary>
    IEnumerator Deactivate()
    {
        boxCollider2D.enabled = false;

        for (float i = 0; i < 1; i += (scaleSpeed * (turbo ? 7 : 1)* (freeze ? 0 : 1) * Time.deltaTime))
        {
            transform.localScale = Vector3.Lerp(activeScale, inactiveScale, i);
            spriteRenderer.color = Color.Lerp(activeColor, inactiveColor, i);
            yield return new WaitForEndOfFrame();
        }

        transform.localScale = inactiveScale;
        spriteRenderer.color = inactiveColor;

        for (float i = 0; i < cooldown; i += (turbo ? 7 : 1) * (freeze ? 0 : 1) * Time.deltaTime)
        {
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(Activate());
    }
}
