/*
 * Runs a pooled projectile. Each time it is enabled, it grows in from zero scale with physics
 * frozen and its collider off, then is released. It then either gets one impulse or is pushed each
 * physics step up to a speed limit. It goes back out when it hits a layer in collisionFilter,
 * moves more than 80 units from where it was released, or when edit mode, leaving the pause screen
 * or a map load calls Remove. Despawning shrinks it or spawns death effects, then returns it to
 * the pool under its object name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cat;

public class Projectile : MonoBehaviour
{
    Rigidbody2D rigidbody2D;
    Collider2D collider2D;
    TrailRenderer trailRenderer;

    CatPartManager catPartManager;

    /// <summary>
    /// Raised with the projectile's object name when it hits a collider tagged Player, and also
    /// when it is destroyed.
    /// </summary>
    public static System.Action<string> HitPlayerAction;

    [SerializeField] bool impulseMode;
    [SerializeField] Vector2 acceleration = new Vector2(0f, 20f);
    [SerializeField] float velocityMagnitudeLimit = 8f;
    Vector2 spawnPosition;
    /// <summary>
    /// Distance in world units from the release point beyond which FixedUpdate starts a despawn.
    /// </summary>
    float despawnDistance = 80f;

    [SerializeField] bool rotateTowardsPlayer;

    [SerializeField] float trailWidthMultiplier = 1.71f;

    [SerializeField] LayerMask collisionFilter;

    /// <summary>
    /// runningSpawnCoroutine is true during the grow-in, which holds off the distance check and the
    /// force; markedForDestruction stops a second despawn from starting.
    /// </summary>
    bool runningSpawnCoroutine;
    bool markedForDestruction;

    [SerializeField] List<GameObject> spawnOnSpawn;
    [SerializeField] List<GameObject> spawnOnDeath;

    void Awake()
    {
        rigidbody2D = GetComponent<Rigidbody2D>();
        collider2D = GetComponent<Collider2D>();
        if(GetComponent<TrailRenderer>())
        {
            trailRenderer = GetComponent<TrailRenderer>();
        }

        // The Cat is looked up once, and rotateTowardsPlayer uses it to aim.
        catPartManager = GameObject.Find("Cat").GetComponent<CatPartManager>();

        // These subscriptions are made in Awake and removed in OnDestroy, so they stay while the
        // object waits disabled in the pool; Remove ignores inactive objects.
        PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
        RoomEditor.EditModeActivatedAction += Remove;
        PauseScreen.pauseScreenExitAction += Remove;
    }

    void OnEnable()
    {
        if(trailRenderer)
        {
            trailRenderer.emitting = false;
        }

        markedForDestruction = false;

        spawnPosition = (Vector2)transform.position;
        StartCoroutine(Spawn());
    }

    void OnDestroy()
    {
        PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
        RoomEditor.EditModeActivatedAction -= Remove;
        PauseScreen.pauseScreenExitAction -= Remove;

        HitPlayerAction?.Invoke(gameObject.name);
    }

    void FixedUpdate()
    {
        if(!rigidbody2D)
        {
            return;
        }

        // Distance is not checked while spawning, because spawnPosition is only final once the
        // grow-in ends.
        if(!runningSpawnCoroutine)
        {
            if(Vector2.Distance((Vector2)transform.position, spawnPosition) > despawnDistance)
            {
                StartCoroutine(DespawnProjectile());
            }
        }

        if(!impulseMode && !runningSpawnCoroutine && !markedForDestruction)
        {
            // Force is only added while the speed is at or below the limit, so the speed stays
            // close to velocityMagnitudeLimit, 8 by default.
            if(rigidbody2D.velocity.magnitude <= velocityMagnitudeLimit)
            {
                rigidbody2D.AddRelativeForce(acceleration);
            }
        }

        if(rotateTowardsPlayer && catPartManager)
        {
            // Subtracting 90° makes the local up axis face the cat; with the cat straight to the
            // right, angle is 0 and rotation is -90°, turning up toward +x.
            Vector2 direction = (Vector2)(catPartManager.GetCatCenter() - transform.position).normalized;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
        }

    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Shifts 1 by the other object's layer to test that layer's bit in the mask; an already
        // marked projectile ignores further hits.
        if(((1 << collision.gameObject.layer) & collisionFilter) != 0 && !markedForDestruction)
        {
            StartCoroutine(DespawnProjectile());
            if(collision.collider.CompareTag("Player"))
            {
                HitPlayerAction?.Invoke(gameObject.name);
            }
        }
    }

    IEnumerator Spawn()
    {
        // The reset runs before the guard, so the projectile starts hidden, frozen and without a
        // collider even if a spawn is already running.
        collider2D.enabled = false;

        transform.localScale = Vector3.zero;

        rigidbody2D.velocity = Vector2.zero;
        rigidbody2D.constraints = RigidbodyConstraints2D.FreezeAll;

        if(trailRenderer)
        {
            trailRenderer.Clear();
        }
        
        if(runningSpawnCoroutine)
        {
            yield break;
        }
        spawnPosition = transform.position;

        runningSpawnCoroutine = true;

        markedForDestruction = false;

        if(spawnOnSpawn.Count > 0)
        {
            foreach (GameObject go in spawnOnSpawn)
            {
                Instantiate(go, transform.position, Quaternion.identity);
            }
        }

        transform.localScale = Vector3.zero;
        // Grows at 5.5 per second, so it reaches full scale in about 0.18 s; the trail width grows
        // with it.
        for (float i = 0; i < 1; i += Time.deltaTime * 5.5f)
        {
            transform.localScale = new Vector3(i, i, i);
            if(trailRenderer)
            {
                trailRenderer.widthMultiplier = i * trailWidthMultiplier;
            }
            yield return new WaitForEndOfFrame();
        }

        transform.localScale = Vector3.one;
        if(trailRenderer)
        {
            trailRenderer.widthMultiplier = trailWidthMultiplier;
        }
        transform.localScale = Vector3.one;

        spawnPosition = transform.position;

        // The release point is recorded again here, and from then on the despawn distance is
        // measured from it.
        rigidbody2D.constraints = RigidbodyConstraints2D.None;
        rigidbody2D.velocity = Vector2.zero;

        if(trailRenderer)
        {
            trailRenderer.Clear();
            trailRenderer.emitting = true;
        }

        if(impulseMode)
        {
            rigidbody2D.AddRelativeForce(acceleration, ForceMode2D.Impulse);
        }
        runningSpawnCoroutine = false;
        // The collider is enabled one frame after release.
        yield return new WaitForEndOfFrame();
        collider2D.enabled = true;
        runningSpawnCoroutine = false;
    }

    IEnumerator DespawnProjectile()
    {
        if(markedForDestruction)
        {
            yield break;
        }
        markedForDestruction = true;

        // Turning off simulation stops movement and collisions during the despawn;
        // PlaceBackIntoPool turns it on again.
        if(rigidbody2D)
        {
            rigidbody2D.simulated = false;
        }

        // With death effects, the projectile vanishes at once; otherwise it shrinks over about
        // 0.18 s, and the trail width is then reset for the next use.
        if(spawnOnDeath.Count > 0)
        {
            foreach (GameObject go in spawnOnDeath)
            {
                Instantiate(go, transform.position, Quaternion.identity);
            }
            if(trailRenderer)
            {
                trailRenderer.widthMultiplier = 0f;
            }
            transform.localScale = Vector3.zero;
        }
        else
        {
            for (float i = 1; i > 0; i -= Time.deltaTime * 5.5f)
            {
                transform.localScale = new Vector3(i, i, i);
                if(trailRenderer)
                {
                    trailRenderer.widthMultiplier = i * trailWidthMultiplier;
                }
                yield return new WaitForEndOfFrame();
            }

            transform.localScale = Vector3.zero;
            if(trailRenderer)
            {
                trailRenderer.widthMultiplier = trailWidthMultiplier;
            }
        }
        if(trailRenderer)
        {
            trailRenderer.emitting = false;
        }
        PlaceBackIntoPool();
    }

    void PlaceBackIntoPool()
    {
        // Returns if the object has already been destroyed.
        if(!this) return;

        StopAllCoroutines();
        runningSpawnCoroutine = false;
        transform.localScale = Vector3.zero;
        if(rigidbody2D)
        {
            rigidbody2D.simulated = true;
        }
        // The pool key is the object's name.
        ObjectPools.PlaceGameObjectIntoPool(gameObject, gameObject.name);
    }

    void OnMapLoaded(string _)
    {
        Remove();
    }

    /// <summary>
    /// Starts a despawn only for an active projectile that still exists.
    /// </summary>
    void Remove()
    {
        if(!this || !gameObject.activeSelf)
        {
            return;
        }
        StartCoroutine(DespawnProjectile());
    }
}
