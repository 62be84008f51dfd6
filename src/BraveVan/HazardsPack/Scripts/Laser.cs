/*
 * Drives a turret that wakes when the cat is near and in view, tracks it briefly, then fires a
 * beam and either repeats or shuts down. Update starts Shoot only while shootingCoroutine is null.
 * If the turret is asleep, Shoot wakes it through WakeUp; it then follows the target, locks on,
 * and enables the edge collider along the beam. Afterward it either chains a new Shoot or calls
 * GoToSleep, which stops the running shot and clears shootingCoroutine so Update can search again.
 * The visible flag from the camera callbacks gates every target search.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cat;

public class Laser : MonoBehaviour
{
    [SerializeField] GameObject ringParent;
    [SerializeField] GameObject eyeParent;

    [SerializeField] GameObject laserHitParticles;

    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip wakeUpClip;
    [SerializeField] AudioClip targetLostClip;
    [SerializeField] AudioClip shutDownClip;

    [SerializeField] LineRenderer lineRenderer;
    [SerializeField] LineRenderer lockOnLineRenderer;
    [SerializeField] LineRenderer glowLineRenderer;
    [SerializeField] LineRenderer damageLineRenderer;
    [SerializeField] EdgeCollider2D edgeCollider2D;

    [SerializeField] ScrollTexture textureScroller;

    [SerializeField] AnimationCurve laserFollowWidth;
    [SerializeField] AnimationCurve laserLockOnWidth;
    [SerializeField] AnimationCurve laserHurtWidth;

    [SerializeField] Material laserBaseMaterial;
    [SerializeField] Material laserFollowMaterial;
    [SerializeField] Material laserFollowLostSightMaterial;

    [SerializeField] LayerMask lineOfSightLayerMask;

    float wakeUpRange = 20f;
    float wakeUpDelay = 0.2f;
    float followTime = 0.5f;
    float laseringTime = 0.4f;
    float cooldownTime = 0.6f;

    /// <summary>
    /// Set only when WakeUp finishes and cleared by GoToSleep; Shoot waits on it before firing.
    /// </summary>
    bool awake;
    bool visible;

    /// <summary>
    /// Non-null while a shot sequence runs; it is the only thing that keeps Update from starting a
    /// second Shoot.
    /// </summary>
    Coroutine shootingCoroutine;

    CatPartManager player;

    void Awake()
    {
        lineRenderer.enabled = false;
        edgeCollider2D.enabled = false;

        ringParent.transform.localScale = Vector2.zero;
        eyeParent.transform.localScale = Vector2.zero;

        // Looks up the cat once by object name; every later target search measures from this
        // CatPartManager.
        player = GameObject.Find("Cat").GetComponent<CatPartManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if(shootingCoroutine == null)
        {
            var possibleTarget = GetTarget();

            if (possibleTarget)
            {
                shootingCoroutine = StartCoroutine(Shoot(possibleTarget));
            }
        }
    }

    void OnEnable()
    {
        var screenPos = Camera.main.WorldToViewportPoint(transform.position);

        // Apart from this check, visible changes only in the visibility callbacks below, so an
        // enable inside the viewport sets it here; this check never sets it back to false.
        if (screenPos.x > 0 && screenPos.x < 1 && screenPos.y > 0 && screenPos.y < 1)
        {
            visible = true;
        }
    }

    void OnBecameVisible()
    {
        visible = true;
    }

    void OnBecameInvisible()
    {
        visible = false;
    }

    Transform GetTarget()
    {
        if (!visible)
        {
            return null;
        }

        // A target needs three things. The cat centre must be within 20 units, with exactly 20
        // still counting. The line to it may meet at most one collider on lineOfSightLayerMask.
        // And the cat must have a head to aim at.
        if (Vector3.Distance(transform.position, player.GetCatCenter()) <= wakeUpRange)
        {
            if (Physics2D.LinecastAll(transform.position, player.GetCatCenter(), lineOfSightLayerMask).Length <= 1)
            {
                if (player.Head)
                {
                    return player.Head.transform;
                }
            }
        }

        return null;
    }

    IEnumerator WakeUp()
    {
        float t = 0f;

        while(t < wakeUpDelay)
        {
            t += Time.deltaTime;

            // The ring grows at 5.2 times elapsed time and is full at about 0.19 s. The eye grows
            // four times faster, full at about 0.05 s, and keeps x at 1, so it opens only
            // vertically.
            ringParent.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t * 5.2f);

            Vector3 eyeScale = Vector3.Lerp(Vector3.zero, Vector3.one, t * 5.2f * 4);

            eyeScale.x = 1;

            eyeParent.transform.localScale = eyeScale;

            yield return new WaitForEndOfFrame();
        }

        ringParent.transform.localScale = Vector2.one;
        eyeParent.transform.localScale = Vector2.one;
        // Setting awake here releases the wait in Shoot.
        awake = true;
    }

    IEnumerator GoToSleep()
    {
        audioSource.clip = shutDownClip;
        audioSource.Play();

        awake = false;
        edgeCollider2D.enabled = false;
        lineRenderer.enabled = false;
        glowLineRenderer.enabled = false;
        lockOnLineRenderer.enabled = false;

        // Stopping and clearing shootingCoroutine ends the current shot sequence and lets Update
        // start a new one once a target reappears.
        StopCoroutine(shootingCoroutine);
        shootingCoroutine = null;

        // t advances at 5.2 per second, so the ring shrinks over about 0.19 s, while the eye, at
        // four times the rate, closes in about 0.05 s.
        for (float t = 0f; t < 1f; t += Time.deltaTime * 5.2f)
        {
            ringParent.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);

            Vector3 eyeScale = Vector3.Lerp(Vector3.one, Vector3.zero, t * 4);

            eyeScale.x = 1;

            eyeParent.transform.localScale = eyeScale;

            yield return new WaitForEndOfFrame();
        }

        ringParent.transform.localScale = Vector2.zero;
        eyeParent.transform.localScale = Vector2.zero;
    }

    IEnumerator Shoot(Transform target)
    {
        // Beam parts from an earlier shot are hidden first; only the main line shows while
        // following.
        glowLineRenderer.enabled = false;
        damageLineRenderer.enabled = false;
        lockOnLineRenderer.enabled = false;

        // A sleeping turret runs its wake-up animation first, and the shot waits until that
        // animation sets awake.
        if (!awake)
        {
            StartCoroutine(WakeUp());

            yield return new WaitUntil(() => awake);
        }

        audioSource.clip = wakeUpClip;
        audioSource.Play();

        lineRenderer.enabled = true;
        lineRenderer.material = laserFollowMaterial;
        lineRenderer.widthCurve = laserFollowWidth;

        float followTimer = 0;

        float lostSightOfPlayerTimer = 0;

        // followTimer advances only on frames with a clear view of the target, so time without
        // sight does not count toward the 0.5 s follow.
        while (followTimer < followTime)
        {
            // The view counts as clear only when the line to the target meets exactly one collider
            // on the mask. A destroyed target or any other count sends it to search again with
            // GetTarget.
            if (!target || Physics2D.LinecastAll(transform.position, target.transform.position, lineOfSightLayerMask).Length != 1)
            {
                var possibleTarget = GetTarget();

                if (possibleTarget)
                {
                    // A non-zero lost timer means sight had been lost, so finding a target again
                    // replays the wake sound.
                    if (lostSightOfPlayerTimer != 0)
                    {
                        audioSource.clip = wakeUpClip;
                        audioSource.Play();
                    }

                    lostSightOfPlayerTimer = 0;
                    target = possibleTarget;
                }
                else
                {
                    if (lostSightOfPlayerTimer == 0)
                    {
                        audioSource.clip = targetLostClip;
                        audioSource.Play();
                    }

                    lostSightOfPlayerTimer += Time.deltaTime;

                    textureScroller.enabled = false;

                    lineRenderer.material = laserFollowLostSightMaterial;

                    // Blinks while searching: the timer in tenths, rounded, hides the line when
                    // divisible by 3. For example, 0.3 s gives 3 and hides it, while 0.1 s and 0.2
                    // s show it.
                    if (Mathf.Round(lostSightOfPlayerTimer * 10) % 3 == 0)
                    {
                        lineRenderer.enabled = false;
                    }
                    else
                    {
                        lineRenderer.enabled = true;
                    }

                    // After more than 2 s without a target, the line is collapsed to zero length
                    // and the turret goes to sleep, which stops this sequence.
                    if (lostSightOfPlayerTimer > 2f)
                    {
                        lineRenderer.enabled = true;

                        lineRenderer.SetPositions(new Vector3[]
                        {
                            Vector2.zero,
                            Vector2.zero
                        });

                        StartCoroutine(GoToSleep());
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        // Skips the follow step, so the follow timer and the aim stay where they
                        // were.
                        yield return new WaitForEndOfFrame();
                        continue;
                    }
                }
            }

            textureScroller.enabled = true;

            followTimer += Time.deltaTime;

            // The follow line runs from the turret's origin along the vector to the target
            // multiplied by 100, so it reaches well past the target.
            lineRenderer.SetPositions(new Vector3[]
            {
                Vector2.zero,
                (target.position - transform.position) * 100f
            });

            lineRenderer.widthCurve = laserFollowWidth;

            yield return new WaitForEndOfFrame();
        }

        // A target destroyed during the last follow frame also sends the turret to sleep instead
        // of firing.
        if (!target)
        {
            StartCoroutine(GoToSleep());
            yield return new WaitForEndOfFrame();
        }

        // dir is the unscaled vector to the target at lock-on. The collider and every beam
        // renderer end exactly there, and the hit particles spawn at the turret position plus dir.
        Vector2 dir = target.position - transform.position;

        edgeCollider2D.points = new Vector2[]
        {
            Vector2.zero,
            dir
        };

        lineRenderer.SetPositions(new Vector3[]
        {
            Vector2.zero,
            dir
        });

        glowLineRenderer.SetPositions(new Vector3[]
        {
            Vector2.zero,
            dir
        });

        damageLineRenderer.SetPositions(new Vector3[]
        {
            Vector2.zero,
            dir
        });

        lockOnLineRenderer.SetPositions(new Vector3[]
        {
            Vector2.zero,
            dir
        });

        lockOnLineRenderer.enabled = true;

        edgeCollider2D.enabled = true;

        // From here the main line uses the hurt width and base material, with the glow and damage
        // lines shown alongside it.
        lineRenderer.widthCurve = laserHurtWidth;
        lineRenderer.material = laserBaseMaterial;
        glowLineRenderer.enabled = true;
        damageLineRenderer.enabled = true;
        lockOnLineRenderer.enabled = false;

        Instantiate(laserHitParticles, (Vector2)transform.position + dir, Quaternion.identity);

        // Widths are captured before the shrink so they can be restored after cooldown; the damage
        // line's width is also used for the main line.
        float lineRendererWidthBeforeLasering = damageLineRenderer.startWidth;
        float glowLineRendererWidth = glowLineRenderer.startWidth;

        float laseringTimer = 0;

        float timeAsWhite = 0.02f;
        float timePassed = 0;

        Color baseLaserStartColor = lineRenderer.material.color;
        Color damageLaserStartColor = damageLineRenderer.material.color;

        // savedTargetPosition holds the target's world position at lock-on, so the beam stays
        // aimed at that spot even if the target moves.
        Vector3 savedPosition = transform.position;
        Vector3 savedTargetPosition = dir;

        if (target)
        {
            savedTargetPosition = target.position;
        }

        while (laseringTimer < laseringTime)
        {
            laseringTimer += Time.deltaTime;

            // This branch has no yield, so once the target is gone the loop uses up the remaining
            // lasering time within the current frame.
            if (!target)
            {
                lineRenderer.material.color = baseLaserStartColor;
                damageLineRenderer.material.color = damageLaserStartColor;
            }
            else
            {
                // The beam is rebuilt only if the turret itself has moved, running from its new
                // position to the locked spot.
                if (savedPosition != transform.position)
                {
                    dir = savedTargetPosition - transform.position;

                    edgeCollider2D.points = new Vector2[]
                    {
                    Vector2.zero,
                    dir
                    };

                    lineRenderer.SetPositions(new Vector3[]
                    {
                    Vector2.zero,
                    dir
                    });

                    glowLineRenderer.SetPositions(new Vector3[]
                    {
                    Vector2.zero,
                    dir
                    });

                    damageLineRenderer.SetPositions(new Vector3[]
                    {
                    Vector2.zero,
                    dir
                    });

                    lockOnLineRenderer.SetPositions(new Vector3[]
                    {
                    Vector2.zero,
                    dir
                    });

                    savedPosition = transform.position;
                }

                // Start widths reach zero when timePassed reaches 1/2.6, about 0.38 s. The main
                // and damage end widths get there sooner, at 1/3.2, about 0.31 s. The glow shrinks
                // evenly at both ends.
                lineRenderer.startWidth = Mathf.Lerp(lineRendererWidthBeforeLasering, 0, timePassed * 2.6f);
                lineRenderer.endWidth = Mathf.Lerp(lineRendererWidthBeforeLasering, 0, timePassed * 3.2f);

                damageLineRenderer.startWidth = Mathf.Lerp(lineRendererWidthBeforeLasering, 0, timePassed * 2.6f);
                damageLineRenderer.endWidth = Mathf.Lerp(lineRendererWidthBeforeLasering, 0, timePassed * 3.2f);

                glowLineRenderer.startWidth = Mathf.Lerp(glowLineRendererWidth, 0, timePassed * 2.6f);
                glowLineRenderer.endWidth = Mathf.Lerp(glowLineRendererWidth, 0, timePassed * 2.6f);

                // timePassed starts at zero and grows only after each yield, so the first firing
                // frame, up to 0.02 s, flashes white.
                if (timePassed < timeAsWhite)
                {
                    lineRenderer.material.color = Color.white;
                    damageLineRenderer.material.color = Color.white;
                }
                else
                {
                    lineRenderer.material.color = baseLaserStartColor;
                    damageLineRenderer.material.color = damageLaserStartColor;
                }

                yield return new WaitForEndOfFrame();
                timePassed += Time.deltaTime;
            }
        }

        // The damaging part ends with the collider disabled; the visible lines then fade during
        // the cooldown.
        edgeCollider2D.enabled = false;
        glowLineRenderer.enabled = false;

        float cooldownTimer = 0;

        Color lineRendererStartColor = lineRenderer.material.color;
        Color damageLineRendererStartColor = damageLineRenderer.material.color;

        Color fadeToColor = lineRendererStartColor;
        fadeToColor.a = 0;

        while (cooldownTimer < cooldownTime)
        {
            cooldownTimer += Time.deltaTime;

            // Both lines fade toward the main line's colour with zero alpha. At 26.2 per second
            // the fade completes in about 0.04 s, and the rest of the 0.6 s cooldown passes with
            // them invisible.
            lineRenderer.material.color = Color.Lerp(lineRendererStartColor, fadeToColor, cooldownTimer * 26.2f);
            damageLineRenderer.material.color = Color.Lerp(damageLineRendererStartColor, fadeToColor, cooldownTimer * 26.2f);
            yield return new WaitForEndOfFrame();
        }


        lineRenderer.enabled = false;
        damageLineRenderer.enabled = false;

        // Colours and widths are put back because these changes stay on the renderers' materials
        // and would carry into the next shot.
        lineRenderer.material.color = lineRendererStartColor;
        lineRenderer.startWidth = lineRendererWidthBeforeLasering;
        lineRenderer.endWidth = lineRendererWidthBeforeLasering;

        damageLineRenderer.material.color = damageLineRendererStartColor;
        damageLineRenderer.startWidth = lineRendererWidthBeforeLasering;
        damageLineRenderer.endWidth = lineRendererWidthBeforeLasering;

        glowLineRenderer.startWidth = glowLineRendererWidth;
        glowLineRenderer.endWidth = glowLineRendererWidth;

        // If a target is still valid, Shoot chains straight into a new run stored in
        // shootingCoroutine, without going to sleep or running WakeUp again; otherwise the turret
        // sleeps.
        var newTarget = GetTarget();

        if (newTarget)
        {
            shootingCoroutine = StartCoroutine(Shoot(newTarget));
        }
        else
        {
            StartCoroutine(GoToSleep());
            yield return new WaitForEndOfFrame();
        }
    }
}
