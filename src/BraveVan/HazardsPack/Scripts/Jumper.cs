/*
 * Launches whatever stands on the pad upward by polling an overlap box every frame. Update
 * collects bodies in a thin box just above the pad. It gives the first qualifying cat its jump and
 * stops scanning, and it boosts companions and other rigidbodies found before that. It then arms a
 * short cooldown and starts a squash-and-stretch animation. OnDisable, which Awake and OnEnable
 * also call, stops that animation and resets the scale, so the pad never stays stretched.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cat;

[DataEditorComponent("EDITOR_DATAEDITOR_JUMPPAD_TITLE")]
public class Jumper : MonoBehaviour
{
    float cooldownDuration = 0.5f;
    [DataEditorSlider("EDITOR_DATAEDITOR_JUMPPAD_FORCE_SLIDER_LABEL", 10, 80, true)]
    public float jumpForce = 40f;
    [SerializeField] AudioSource audioSource;

    /// <summary>
    /// Width and height of the overlap box, which is centred half a unit above the pad's position,
    /// so only a thin band is checked.
    /// </summary>
    Vector2 jumpAreaSize = new Vector2
    {
        x = 2.75f,
        y = 0.1f
    };

    [PolyMap.IgnoreWhenSaving]
    [SerializeField] LayerMask objectCheckMask;
    [PolyMap.IgnoreWhenSaving]
    [SerializeField] LayerMask companionLayer;

    float cooldown;

    private void Awake()
    {
        OnDisable();
    }

    private void OnEnable()
    {
        OnDisable();
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        transform.localScale = Vector3.one;
    }

    private void Update()
    {
        // When the cooldown runs out partway through this frame, it is clamped to zero and the pad
        // checks at once; otherwise the whole frame is skipped.
        if(cooldown > 0)
        {
            cooldown -= Time.deltaTime;

            if(cooldown < 0)
            {
                cooldown = 0;
            }
            else
            {
                return;
            }
        }

        bool activated = false;

        var colliders = Physics2D.OverlapBoxAll(transform.position + new Vector3(0, 0.5f, 0), jumpAreaSize, 0, objectCheckMask);

        foreach (var c in colliders)
        {
            // A Player-tagged collider counts as the cat only if its parent has CatPartManager;
            // otherwise it falls through to the layer checks below.
            if (c.gameObject.tag == "Player" && c.transform.parent.GetComponent<CatPartManager>())
            {
                c.transform.parent.GetComponent<CatControls>().Jumping = true;
                c.transform.parent.GetComponent<PickupItemCarry>().OnJumpPad();

                // Every part body gets the same upward speed and keeps its horizontal speed, so
                // the cat's parts launch together.
                foreach (var rb in c.transform.parent.GetComponent<CatPartManager>().PartRigidbodies)
                {
                    rb.velocity = new Vector2(rb.velocity.x, jumpForce);
                }

                activated = true;
                // Breaking ends the scan, so colliders after the cat in the array get no push this
                // frame.
                break;
            }
            else
            {
                // True when the collider's layer bit is already in the mask; for example, layer 9
                // is bit 512. Companions get their vertical speed set directly, at twice the
                // force.
                if (companionLayer == (companionLayer | (1 << c.gameObject.layer)))
                {
                    Rigidbody2D rb = c.transform.GetComponent<Rigidbody2D>();

                    if (rb)
                    {
                        rb.velocity = new Vector2(rb.velocity.x, jumpForce * 2f);
                        activated = true;
                    }
                }
                else
                {
                    Rigidbody2D rb = c.transform.GetComponent<Rigidbody2D>();

                    if (rb)
                    {
                        // Other bodies get an impulse rather than a set velocity, so their mass
                        // changes how high they go.
                        rb.AddForce(new Vector2(0, jumpForce), ForceMode2D.Impulse);
                        activated = true;
                    }                    
                }
            }
        }

        if (activated)
        {
            cooldown = cooldownDuration;
            StartCoroutine(ActivationAnimation());
        }
    }

    IEnumerator ActivationAnimation()
    {
        audioSource.Play();

        Vector3 activatedScale = new Vector3(0.8f, 2f, 1f);

        transform.localScale = activatedScale;

        // t grows by frame time, so the pad eases from 0.8 by 2 back to normal size over about one
        // second.
        for (float t = 0; t < 1f; t += Time.deltaTime)
        {
            transform.localScale = Vector3.Lerp(activatedScale, Vector3.one, t);
            yield return new WaitForEndOfFrame();
        }

        transform.localScale = Vector3.one;
    }
}
