/*
 * A player-steered ice block in a 2D Unity scene. It grows in when spawned, then walks along
 * surfaces in movementDirection and reverses at walls. It tilts to the ground normal, snaps onto
 * shallow ground and can jump. In water it drifts with the current and it can push sideways into
 * water edges. Lava and damage shrink it, and it plays a grow-and-fade destroy animation. Update
 * runs these checks in a fixed order, and the spawning flag holds most of them back until the
 * spawn animation ends. Destroy leads through DestroyCoroutine to DestroyFinal, while map-load,
 * edit-mode and pause events call DestroyFinal directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
public class IceBlock : MonoBehaviour
{
    /// <summary>
    /// Chooses the CollisionHandling branch: Enter handles damage and spikes, Stay handles lava
    /// shrinking on every frame the contact lasts.
    /// </summary>
    private enum CollisionType
    {
        Enter,
        Stay
    }
    private Rigidbody2D rigidbody2D;
    /// <summary>
    /// True from Awake until SpawnAnimation or SwitchToIdleCoroutine clears it; while true, Update
    /// skips all movement logic, Jump does nothing and unforced Shrink calls return.
    /// </summary>
    private bool spawning = true;
    /// <summary>
    /// Cleared in the first LateUpdate, so DestroyFinal ignores events raised in the frame the
    /// block appears.
    /// </summary>
    private bool immune = true;
    [SerializeField] private SpriteRenderer mainSprite;
    [SerializeField] private GameObject decorationSpriteParent;
    [SerializeField] private ParticleSystem movementParticles;
    [SerializeField] private CinemachineVirtualCamera virtualCamera;
    [SerializeField] private AudioSource loopAudioSource, oneShotAudioSource;
    [SerializeField] private AudioClip spawnClip, destroyClip;
    /// <summary>
    /// Refreshed from localScale at the start of each Update and lowered directly by Shrink; most
    /// ray lengths and offsets scale with it.
    /// </summary>
    public Vector2 Size { get; private set; }
    public GameObject cat;
    public bool playerControlling = true;
    private Coroutine spawnCoroutine;
    public float speed = 32f;
    /// <summary>
    /// Set one frame after the spawn animation completes; spike push-back only happens once it is
    /// true.
    /// </summary>
    private bool directionSwitchAllowed = false;
    /// <summary>
    /// Subtracted once per Shrink call, scaled by deltaTime: a block at scale 1 shrinking once per
    /// frame reaches minimumSize 0.5 after about 1.67 seconds.
    /// </summary>
    private Vector2 shrinkVector = new Vector2(0.3f, 0.3f);
    private Vector2 minimumSize = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// Reset at the start of each Update and set when CheckForDirectionChange flips direction, so
    /// spike handling can undo a flip made in the same frame.
    /// </summary>
    private bool directionChangeAppliedLastFrame = false;
    private bool destroying = false,
                 destroyPositionChangeApplied = false;
    /// <summary>
    /// movementModifier eases toward targetMovementModifier in Update and scales both walking speed
    /// and loop volume.
    /// </summary>
    private float targetMovementModifier = 1;
    private float movementModifier = 1;
    private float movementModifierChangeSpeed = 0.2f;
    // Final values
    private Vector3 finalSize;
    private Color finalColor;
    private RigidbodyConstraints2D finalConstraints;
    public Action iceBlockDestroyedAction;
    /// <summary>
    /// The code sets it to -1, 0 or 1; Move multiplies speed by it along the block's local right
    /// axis.
    /// </summary>
    public int movementDirection;
    /// <summary>
    /// Nonzero (-1 or 1) while the block is pushing horizontally into a water edge; during that
    /// time CheckIfInWater, LockToGround and CheckForDirectionChange return early.
    /// </summary>
    private int waterAbsorptionDirection = 0;
    private bool shrunkThisFrame;
    private bool onGround = false;
    private bool jumping = false;
    /// <summary>
    /// Starts at 0.2 so LockToGround is not held back before the first jump; Jump resets it to 0.
    /// </summary>
    private float timeSinceJumpStart = 0.2f;
    private float jumpForce = 60;
    /// <summary>
    /// inWaterDuringSpawn lets Move keep running after playerControlling is turned off.
    /// </summary>
    private bool inWater = false, inWaterDuringSpawn = false;
    private Vector2 waterMovement;
    [SerializeField] private LayerMask waterLayers;
    [SerializeField] private LayerMask wallCheckLayers;
    [SerializeField] private LayerMask groundLockLayers;
    [SerializeField] private LayerMask alignmentLayers;
    [SerializeField] private LayerMask wallStuckCheckLayers;
    private Vector2 lastSafePosition;
    private float alignmentSpeed = 0.2f;
    public static Action IceBlockSpawnedAction;
    /// <summary>
    /// Kept in a field so OnDestroy can unsubscribe the same delegate instance; a new lambda would
    /// not match the subscription.
    /// </summary>
    private Action<string> polyMapLoadedHandler;
    private void Awake()
    {
        spawning = true;
        IceBlockSpawnedAction?.Invoke();
    }
    void Start()
    {
        rigidbody2D = GetComponent<Rigidbody2D>();
        // Tilts at once to the normal of the ground below, or to upright if there is none.
        Align(true);
        polyMapLoadedHandler = (_) =>
        {
            DestroyFinal();
        };
        PolyMap.MapManager.PolyMapLoadedAction += polyMapLoadedHandler;
        PolyMap.MapManager.PolyMapLoadedToEditorAction += polyMapLoadedHandler;
        RoomEditor.EditModeActivatedAction += DestroyFinal;
        PauseScreen.pauseScreenExitAction += DestroyFinal;
        PauseScreen.pauseScreenRestartAction += DestroyFinal;
        oneShotAudioSource.PlayOneShot(spawnClip);
        spawnCoroutine = StartCoroutine(SpawnAnimation());
        lastSafePosition = transform.position;
        // Runs WallCheck every 0.1 s, starting after 0.1 s; the string must match the method name.
        InvokeRepeating("WallCheck", 0.1f, 0.1f);
    }
    /// <summary>
    /// Unsubscribes from the static events, which would otherwise keep calling DestroyFinal on this
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
        virtualCamera.enabled = false;
        // Set off for sure
        PolyMap.MapManager.PolyMapLoadedAction -= polyMapLoadedHandler;
        PolyMap.MapManager.PolyMapLoadedToEditorAction -= polyMapLoadedHandler;
        RoomEditor.EditModeActivatedAction -= DestroyFinal;
        PauseScreen.pauseScreenExitAction -= DestroyFinal;
        PauseScreen.pauseScreenRestartAction -= DestroyFinal;
    }
    /// <summary>
    /// Order matters: water state is settled before Move, absorption is checked both before and
    /// after moving, and tilt, wall reversal and ground snapping run on the moved position.
    /// </summary>
    private void Update()
    {
        directionChangeAppliedLastFrame = false;
        Size = transform.localScale;
        shrunkThisFrame = false;
        if (jumping)
        {
            timeSinceJumpStart += Time.deltaTime;
        }
        // The Lerp factor is small, about 0.0033 per frame at 60 fps, so the modifier changes
        // slowly.
        movementModifier = Mathf.Lerp(movementModifier, targetMovementModifier, movementModifierChangeSpeed * Time.deltaTime);
        // Audio
        loopAudioSource.volume = onGround && !inWater ? Mathf.Abs(movementDirection) * movementModifier : 0;
        // While walking on dry ground, both sprites jitter randomly by up to 0.03 units each
        // frame; otherwise they are reset to their resting offsets.
        if (movementParticles && onGround && !inWater && !jumping && movementDirection != 0)
        {
            float jitterMagnitude = 0.03f;
            decorationSpriteParent.transform.localPosition = new Vector3(UnityEngine.Random.Range(-jitterMagnitude, jitterMagnitude), UnityEngine.Random.Range(-jitterMagnitude, jitterMagnitude), 0);
            mainSprite.transform.localPosition = new Vector3(UnityEngine.Random.Range(-jitterMagnitude, jitterMagnitude), UnityEngine.Random.Range(-jitterMagnitude, jitterMagnitude), 0);
            movementParticles.Play();
        }
        else if (movementParticles)
        {
            decorationSpriteParent.transform.localPosition = Vector3.zero;
            mainSprite.transform.localPosition = new Vector3(0, -0.1f, 0);
            movementParticles.Stop();
        }
        // The block rotates with Align, so the camera's rotation is reset here and again in
        // LateUpdate to keep the view level.
        virtualCamera.transform.rotation = Quaternion.identity;
        if (!spawning)
        {
            CheckForEndOfWaterAbsorption();
            CheckIfInWater();
            if (!inWater)
            {
                CheckForWaterAbsorption();
                Align();
            }
            Move();
            if (!inWater)
            {
                CheckForWaterAbsorption();
            }
            if (!inWater)
            {
                Align();
                CheckForDirectionChange();
                LockToGround();
            }
        }
    }
    private void LateUpdate()
    {
        virtualCamera.transform.rotation = Quaternion.identity;
        immune = false;
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Only the first contact point is passed on.
        CollisionHandling(collision.collider, CollisionType.Enter, collision.contacts[0].point);
    }
    private void OnCollisionStay2D(Collision2D collision)
    {
        CollisionHandling(collision.collider, CollisionType.Stay, collision.contacts[0].point);
    }
    private void CollisionHandling(Collider2D collider, CollisionType type, Vector3 point)
    {
        // Objects named "Beam" are ignored for collisions and triggers alike.
        if (collider.gameObject.name == "Beam")
        {
            return;
        }
        switch (type)
        {
            case CollisionType.Enter:
                if (collider.gameObject.tag == "Damage" || collider.gameObject.tag == "Instant Death")
                {
                    // Spike push-back happens at most once. Moving right with Size.x 1 and contact
                    // x 10, the block is placed at x 8 before the destroy animation starts.
                    if (collider.gameObject.name == "Spike Collider" && !destroyPositionChangeApplied && !spawning && !immune && directionSwitchAllowed)
                    {
                        Vector3 pos = transform.position;
                        // If a wall reversal happened this frame, it is undone so the push-back
                        // uses the direction the block was travelling when it hit.
                        if (directionChangeAppliedLastFrame)
                        {
                            movementDirection *= -1;
                        }
                        if (movementDirection > 0)
                        {
                            pos.x = point.x - Size.x * 2;
                        }
                        else if (movementDirection < 0)
                        {
                            pos.x = point.x + Size.x * 2;
                        }
                        transform.position = pos;
                        destroyPositionChangeApplied = true;
                    }
                    // Destroy
                    Destroy();
                }
                break;
            case CollisionType.Stay:
                // Lava only shrinks on Stay, and shrunkThisFrame limits this to one step per
                // frame.
                if (collider.gameObject.name == "Lava Shape" || collider.gameObject.name == "Lava Shape Companion Collider")
                {
                    // Shrink ice block
                    Shrink();
                }
                break;
        }
    }
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.name == "Beam")
        {
            return;
        }
        // Doors and ability rings destroy the block even while it is spawning.
        if (collider.gameObject.name == "Door(Clone)")
        {
            Destroy();
            return;
        }
        if (collider.gameObject.name == "Ability Ring(Clone)")
        {
            Destroy();
            return;
        }
        if (!spawning)
        {
            if (collider.gameObject.tag == "Damage")
            {
                // Damage triggers whose names contain "Fire" shrink nothing here; others apply
                // three forced steps at once, since force bypasses the once-per-frame limit.
                int iterations = collider.gameObject.name.Contains("Fire") ? 0 : 3;
                for (int i = 0; i < iterations; i++)
                {
                    // Shrink ice block because the player is an icicle
                    Shrink(true);
                }
            }
        }
    }
    /// <summary>
    /// Six forced shrink steps per call; at 60 fps that is 6 × 0.3 / 60 = 0.03 scale per call.
    /// </summary>
    public void FireDamage()
    {
        if (!spawning)
        {
            int iterations = 6;
            for (int i = 0; i < iterations; i++)
            {
                // Shrink ice block because the player is an icicle
                Shrink(true);
            }
        }
    }
    /// <summary>
    /// Toggles between two physics setups: in water there is heavy drag, no gravity and
    /// current-driven drift; out of water there is gravity scale 20 and mass 0.5.
    /// </summary>
    private void CheckIfInWater()
    {
        // If absorbing water, let the absorption function decide
        if (waterAbsorptionDirection != 0)
        {
            return;
        }
        WaterShape waterShape = null;

        RaycastHit2D rayHit;
        // A box of twice Size, cast with a zero direction, is used to test for water on
        // waterLayers around the block.
        rayHit = Physics2D.BoxCast(transform.position, Size * 2, 0, Vector2.zero, 1, waterLayers);
        inWater = rayHit.transform != null;
        if (inWater)
        {
            rigidbody2D.drag = 500;
            rigidbody2D.gravityScale = 0;
            rigidbody2D.mass = 100;
            gameObject.layer = 12;
            waterShape = rayHit.collider.GetComponent<WaterShape>();
            // Turns the water's moveDirection plus 90 (taken in degrees) into a unit vector scaled
            // by moveSpeed; a moveDirection of 0 gives (0, 1) × moveSpeed.
            waterMovement = new Vector2(Mathf.Cos(0.017453292519943295f * (waterShape.moveDirection + 90)), Mathf.Sin(0.017453292519943295f * (waterShape.moveDirection + 90))) * waterShape.moveSpeed;
            // Walking stops and the tilt is cleared while in water.
            movementDirection = 0;
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            rigidbody2D.drag = 0;
            rigidbody2D.gravityScale = 20;
            rigidbody2D.mass = 0.5f;
            gameObject.layer = 16;
        }
    }
    /// <summary>
    /// During absorption, probes 0.1 units from a point Size.x × 2 behind the travel direction. A
    /// water hit ends absorption and turns physics back on; anything else keeps physics simulation
    /// off, so only Move repositions the block.
    /// </summary>
    private void CheckForEndOfWaterAbsorption()
    {
        if (!playerControlling || movementDirection == 0 || waterAbsorptionDirection == 0)
        {
            return;
        }
        // Check if the edge of the water is next to the player
        RaycastHit2D rayHit;
        Vector2 pos = transform.position + new Vector3(Size.x * 2 * -waterAbsorptionDirection, 0);
        rayHit = Physics2D.Raycast(pos, Vector2.left, 0.1f, wallCheckLayers);
        if (rayHit)
        {
            if (rayHit.transform.gameObject.layer == (int)MapExtras.Layers.Water || rayHit.transform.gameObject.layer == (int)MapExtras.Layers.WaterCompanion)
            {
                rigidbody2D.simulated = true;
                waterAbsorptionDirection = 0;
                return;
            }
            rigidbody2D.simulated = false;
            return;
        }
        rigidbody2D.simulated = false;
        return;
    }
    /// <summary>
    /// Freezes the body and hides the collider and decorations, then grows the block from zero in
    /// about 1/8 s. It then restores size and constraints, checks for water and fades from white to
    /// the final colour in about 1/16 s.
    /// </summary>
    IEnumerator SpawnAnimation()
    {
        spawning = true;
        finalConstraints = rigidbody2D.constraints;
        rigidbody2D.constraints = RigidbodyConstraints2D.FreezeAll;
        decorationSpriteParent.SetActive(false);
        finalSize = transform.localScale;
        finalColor = mainSprite.color;
        GetComponent<BoxCollider2D>().enabled = false;
        transform.localScale = Vector3.zero;
        mainSprite.color = Color.clear;
        for (float i = 0; i < 1; i += Time.deltaTime * 8)
        {
            transform.localScale = Vector3.Lerp(Vector3.zero, finalSize, i);
            mainSprite.color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, i);
            yield return new WaitForEndOfFrame();
        }
        transform.localScale = finalSize;
        decorationSpriteParent.SetActive(true);
        rigidbody2D.constraints = finalConstraints;
        spawning = false;
        CheckIfInWater();
        inWaterDuringSpawn = inWater;
        GetComponent<BoxCollider2D>().enabled = true;
        for (float i = 0; i < 1; i += Time.deltaTime * 16)
        {
            mainSprite.color = Color.Lerp(Color.white, finalColor, i);
            yield return new WaitForEndOfFrame();
        }
        mainSprite.color = finalColor;
        // Spike push-back is enabled one frame later.
        StartCoroutine(EnableDirectionSwitchCoroutine());
        yield break;
    }
    IEnumerator EnableDirectionSwitchCoroutine()
    {
        yield return new WaitForEndOfFrame();
        directionSwitchAllowed = true;
    }
    /// <summary>
    /// While walking and not jumping, the block only re-aligns if a ray along local down, from
    /// Size.x × 2 ahead, finds ground within Size.y × 5; at a ledge it keeps its current tilt.
    /// </summary>
    private void Align(bool instant = false)
    {
        if (movementDirection != 0 && !jumping)
        {
            Vector3 rayDirection = transform.position;
            if (movementDirection == -1)
            {
                rayDirection += new Vector3(-Size.x * 2, 0, 0);
            }
            else if (movementDirection == 1)
            {
                rayDirection += new Vector3(Size.x * 2, 0, 0);
            }
            if (!Physics2D.Raycast(rayDirection, -transform.up, Size.y * 5, alignmentLayers))
            {
                return;
            }
        }
        float speed = instant ? 1 : alignmentSpeed;
        RaycastHit2D rayHit;
        rayHit = Physics2D.Raycast(transform.position, Vector2.down, Size.y * 4f, alignmentLayers);
        // Damage-tagged ground is treated as no ground, so the block tilts back toward world up.
        if (rayHit && rayHit.transform.tag != "Damage" && rayHit.transform.tag != "Instant Damage")
        {
            // Moves up a fraction speed of the way toward the target each call: 20% normally,
            // fully when instant.
            transform.up -= (transform.up - (Vector3)rayHit.normal) * speed;
        }
        else
        {
            transform.up -= (transform.up - Vector3.up) * speed;
        }
    }
    /// <summary>
    /// Snaps the block onto surfaces whose normal x is at most 0.5. For example, a flat hit at y 3
    /// with Size.y 0.5 gives y = 4 − 0.1 = 3.9.
    /// </summary>
    private void LockToGround()
    {
        // Skipped for 0.2 s after a jump so the upward velocity is not cancelled by snapping.
        if (inWater || waterAbsorptionDirection != 0 || !playerControlling || timeSinceJumpStart < 0.2f)
        {
            return;
        }
        RaycastHit2D rayHit;
        rayHit = Physics2D.Raycast(transform.position, -transform.up, Size.y + Size.magnitude, groundLockLayers);
        if (rayHit && Mathf.Abs(rayHit.normal.x) <= 0.5f && rayHit.collider.name != "Beam")
        {
            Vector3 position = transform.localPosition;
            position.y = rayHit.point.y + Size.y * 2;
            // On slopes the block is also shifted against the normal by 0.7 × |normal.x| times the
            // normal.
            position -= (Vector3)rayHit.normal * (0.5f * Mathf.Abs(rayHit.normal.x)) * 1.4f;
            position.y -= 0.1f;
            transform.localPosition = position;
            jumping = false;
            onGround = true;
            if (!rayHit.collider.isTrigger)
            {
                // Solid ground found by the ray is handled as a Stay contact, so lava under the
                // block shrinks it even without a reported physics contact.
                CollisionHandling(rayHit.collider, CollisionType.Stay, rayHit.point);
            }
        }
        else
        {
            onGround = false;
        }
    }
    /// <summary>
    /// Casts rays left and right from Size.y below centre, with length Size.x × 2 + 0.1. A solid,
    /// non-damage hit turns the block away and plays a bump. The right check runs second, so when
    /// both sides hit the direction ends as -1.
    /// </summary>
    private void CheckForDirectionChange()
    {
        if (waterAbsorptionDirection != 0 || destroying || !playerControlling)
        {
            return;
        }
        float radiusForCheck = 0.1f;
        RaycastHit2D rayHit;
        // Left
        rayHit = Physics2D.Raycast(transform.position - new Vector3(0, Size.y), -transform.right, Size.x * 2 + radiusForCheck, wallCheckLayers);
        if (rayHit && rayHit.collider.tag != "Damage" && rayHit.collider.tag != "Instant Damage" && !rayHit.collider.isTrigger)
        {
            // Once DestroyCoroutine has loaded destroyClip, bump sounds stop.
            if (oneShotAudioSource.clip != destroyClip && !oneShotAudioSource.isPlaying)
            {
                oneShotAudioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                oneShotAudioSource.Play();
            }
            if (movementDirection != 1)
            {
                movementDirection = 1;
                directionChangeAppliedLastFrame = true;
            }
        }
        // Right
        rayHit = Physics2D.Raycast(transform.position - new Vector3(0, Size.y), transform.right, Size.x * 2 + radiusForCheck, wallCheckLayers);
        if (rayHit && rayHit.collider.tag != "Damage" && rayHit.collider.tag != "Instant Damage" && !rayHit.collider.isTrigger)
        {
            if (oneShotAudioSource.clip != destroyClip && !oneShotAudioSource.isPlaying)
            {
                oneShotAudioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                oneShotAudioSource.Play();
            }
            if (movementDirection != -1)
            {
                movementDirection = -1;
                directionChangeAppliedLastFrame = true;
            }
        }
    }
    /// <summary>
    /// Casts a world-horizontal ray in the travel direction; a water-layer hit closer than 3 units
    /// starts absorption that way until CheckForEndOfWaterAbsorption clears it.
    /// </summary>
    private void CheckForWaterAbsorption()
    {
        if (waterAbsorptionDirection != 0)
        {
            return;
        }
        RaycastHit2D rayHit;
        if (movementDirection < 0)
        {
            rayHit = Physics2D.Raycast(transform.position, Vector2.left, Mathf.Infinity, wallCheckLayers);
            if (rayHit)
            {
                if (Vector2.Distance(transform.position, rayHit.point) < 3)
                {
                    if (rayHit.collider.gameObject.layer == (int)MapExtras.Layers.Water || rayHit.collider.gameObject.layer == (int)MapExtras.Layers.WaterCompanion)
                    {
                        waterAbsorptionDirection = -1;
                    }
                }
            }
        }
        if (movementDirection > 0)
        {
            rayHit = Physics2D.Raycast(transform.position, Vector2.right, Mathf.Infinity, wallCheckLayers);
            if (rayHit)
            {
                if (Vector2.Distance(transform.position, rayHit.point) < 3)
                {
                    if (rayHit.collider.gameObject.layer == (int)MapExtras.Layers.Water || rayHit.collider.gameObject.layer == (int)MapExtras.Layers.WaterCompanion)
                    {
                        waterAbsorptionDirection = 1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// In water the rigidbody drifts with the current. Otherwise the block walks along its tilted
    /// right axis, or purely horizontally while absorbing. For example, speed 32 at 60 fps moves
    /// about 0.53 units per frame.
    /// </summary>
    private void Move()
    {
        if (inWater)
        {
            rigidbody2D.position += waterMovement * Time.deltaTime;
            return;
        }
        if (playerControlling || inWaterDuringSpawn)
        {
            if (waterAbsorptionDirection == 0)
            {
                transform.localPosition += transform.right * (speed * movementDirection * movementModifier * Time.deltaTime);
            }
            else
            {
                transform.localPosition += new Vector3(speed * waterAbsorptionDirection * movementModifier * Time.deltaTime, 0, 0);
            }
        }
    }
    /// <summary>
    /// Only from the ground and out of water; horizontal velocity is kept and vertical velocity is
    /// set to jumpForce.
    /// </summary>
    public void Jump()
    {
        if (spawning || !onGround || jumping || inWater)
        {
            return;
        }
        jumping = true;
        timeSinceJumpStart = 0; 
        rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, jumpForce);
        oneShotAudioSource.pitch = 1.5f;
        oneShotAudioSource.Play();
        movementParticles.Stop();
    }
    /// <summary>
    /// Unforced calls run at most once per frame and never while spawning; forced calls ignore both
    /// limits. Only the x size is compared with the minimum.
    /// </summary>
    private void Shrink(bool force = false)
    {
        if (spawning || shrunkThisFrame)
        {
            if (!force)
            {
                return;
            }
        }
        Size -= (shrinkVector * Time.deltaTime);
        if (Size.x <= minimumSize.x)
        {
            // Destroy
            Destroy();
            return;
        }
        transform.localScale = new Vector3(Size.x, Size.y, 1);
        shrunkThisFrame = true;

    }
    /// <summary>
    /// When all four axis rays of length Size.x hit, the block counts as embedded, so it returns to
    /// lastSafePosition with its velocity cleared. When any ray misses, the current position is
    /// saved as safe. When all four hit but the player is not controlling, nothing changes.
    /// </summary>
    public void WallCheck()
    {
        if (spawning || inWater)
        {
            return;
        }
        float range = Size.x;
        RaycastHit2D left = Physics2D.Raycast(transform.position, Vector2.left, range, wallStuckCheckLayers);
        RaycastHit2D right = Physics2D.Raycast(transform.position, Vector2.right, range, wallStuckCheckLayers);
        RaycastHit2D up = Physics2D.Raycast(transform.position, Vector2.up, range, wallStuckCheckLayers);
        RaycastHit2D down = Physics2D.Raycast(transform.position, Vector2.down, range, wallStuckCheckLayers);
        if (playerControlling && left && right && up && down)
        {
            transform.position = lastSafePosition;
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }
        else if (!left || !right || !up || !down)
        {
            lastSafePosition = transform.position;
        }
    }
    public void SwitchToIdle()
    {
        // Switch out of play mode
        StartCoroutine(SwitchToIdleCoroutine());
    }
    /// <summary>
    /// Finishes an in-progress spawn at once by restoring the captured final values, then stops the
    /// block and turns off its camera.
    /// </summary>
    IEnumerator SwitchToIdleCoroutine()
    {
        if (spawning)
        {
            // Terminate spawning early
            StopCoroutine(spawnCoroutine);
            GetComponent<BoxCollider2D>().enabled = true;
            yield return new WaitForEndOfFrame();
            CheckIfInWater();
            inWaterDuringSpawn = inWater;
            mainSprite.color = finalColor;
            transform.localScale = finalSize;
            rigidbody2D.constraints = finalConstraints;
            spawning = false;
        }
        movementDirection = 0;
        speed = 0;
        playerControlling = false;
        // Disable camera
        gameObject.GetComponentInChildren<CinemachineVirtualCamera>().enabled = false;
        // Hides the first child in hierarchy order.
        transform.GetChild(0).gameObject.SetActive(false);
        yield break;
    }
    /// <summary>
    /// The destroying flag makes repeat calls no-ops.
    /// </summary>
    public void Destroy()
    {
        if (destroying)
        {
            return;
        }
        StartCoroutine(DestroyCoroutine());
    }
    IEnumerator DestroyCoroutine()
    {
        if (destroying)
        {
            yield break;
        }
        destroying = true;
        // The destroy animation waits for the spawn animation to finish, then one more frame.
        while (spawning)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
        movementDirection = 0;
        iceBlockDestroyedAction?.Invoke();
        // Disable collisions
        rigidbody2D.simulated = false;
        // Disable child of ice block, includes lighting which would cause issues if left
        decorationSpriteParent.SetActive(false);
        // After the particle component is destroyed, Update's movementParticles checks are false,
        // so jitter and particle handling stop.
        Destroy(movementParticles);
        virtualCamera.enabled = false;
        loopAudioSource.Stop();
        oneShotAudioSource.pitch = 1;
        oneShotAudioSource.clip = destroyClip;
        oneShotAudioSource.Play();
        Vector3 startSize = transform.localScale;
        mainSprite.color = new Color(1, 1, 1, 0.5f);
        Color startColor = mainSprite.color;
        // Animation - Grow and disappear
        for (float i = 0; i < 1; i += Time.deltaTime * 8)
        {
            // Grows toward scale 5 while fading out over about 1/8 s; the following one-second
            // wait gives the destroy clip time to play.
            transform.localScale = Vector3.Lerp(startSize, new Vector3(5, 5, 5), i);
            mainSprite.color = Color.Lerp(startColor, new Color(1, 1, 1, 0), i);
            yield return new WaitForEndOfFrame();
        }
        mainSprite.transform.localScale = Vector3.zero;
        decorationSpriteParent.transform.localScale = Vector3.zero;
        // These lookups need children with exactly these names.
        transform.Find("Cat Ice Block Distortion Sprite").transform.localScale = Vector3.zero;
        transform.Find("Cat Ice Block Particles").gameObject.SetActive(false);
        yield return new WaitForSeconds(1);
        // Done!
        DestroyFinal();
    }
    /// <summary>
    /// Does nothing during the first frame; the Unity null check on this skips objects that are
    /// already destroyed.
    /// </summary>
    private void DestroyFinal()
    {
        if (immune)
        {
            return;
        }
        if (this)
        {
            Destroy(gameObject);
        }
    }
}
