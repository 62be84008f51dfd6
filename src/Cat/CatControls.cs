/*
 * Drives one cat character built from a chain of physics parts. For the player's cat it reads
 * movement and button input each frame; for a cat that isn't player-controlled it only eases
 * toward a movement direction set elsewhere. It switches the body between normal, liquid and float
 * states by rebuilding the parts through the part manager and applying a per-state physics
 * configuration. It also runs the abilities: float fuel, pickup, character switching with
 * red-character dashes and blue-character freeze areas, a companion that can take over input, a
 * light, ice blocks and a hookshot. Update runs timers, input and ability checks, FixedUpdate sets
 * velocities, and LateUpdate pins the cat to an active ice block. The shared fields currentState,
 * currentControlTarget, AllowControl and AllowMovement decide which of these paths run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Cinemachine;

using Random = UnityEngine.Random;

namespace Cat
{
    /// <summary>
    /// Awake fetches sibling components with GetComponent. catHealth is used there without a null
    /// check, and Update uses catPartManager and catCollision the same way, so those components
    /// must be on the same GameObject as this one.
    /// </summary>
    public class CatControls : MonoBehaviour
    {
        #region Variables

        // Abilities
        public enum Ability
        {
            /// <summary>
            /// Member order matters: CheckForAbilities casts the room settings' integer abilityID
            /// straight to Ability, so ID 0 selects Nothing, 1 selects Float, and so on. Inserting
            /// or reordering members changes which ability every stored room ID selects.
            /// </summary>
            Nothing,
            Float,
            PickUp,
            SwitchCharacter,
            Companion,
            Light,
            Ice,
            Hookshot
        }

        /// <summary>
        /// One clip is picked at random each time the cat becomes liquid without the Ice ability.
        /// The list needs at least one entry for that path, because Random.Range(0, 0) returns 0
        /// and indexing an empty list throws.
        /// </summary>
        [SerializeField] private List<AudioClip> liquidOneShots = new List<AudioClip>();
        
        /// <summary>
        /// When false, InputCheck reads no buttons at all. It only eases movementDirection toward
        /// targetMovementDirection, which other code in the assembly assigns, and FixedUpdate still
        /// moves the parts with that value.
        /// </summary>
        [SerializeField] private bool playerControlled = true;
        /// <summary>
        /// Backing fields for the two properties below. Assign through the properties so their side
        /// effects run; Awake does this for AllowMovement too.
        /// </summary>
        private bool allowControl = true;
        private bool allowMovement = true;

        public bool PlayerControlled
        {
            get => playerControlled;
            set => playerControlled = value;
        }

        public bool AllowControl
        {
            get => allowControl;
            // Turning control off forces the cat back to normal state, and turning it on does
            // nothing extra. While it is false, InputCheck zeroes movement every frame and returns
            // before reading any buttons.
            set
            {
                allowControl = value;

                if (!value)
                {
                    TurnInto(State.Normal);
                }
            }
        }

        public bool AllowMovement
        {
            get => allowMovement;
            // Turning movement off is stronger than turning control off. Move returns immediately
            // while the flag is false, so the part velocities are left to physics alone.
            set
            {
                allowMovement = value;

                // First the state is forced to normal. LiquidUp and ActionUp then run their
                // release logic (leaving liquid, ending float, dropping light, releasing held ice)
                // only while the control target is still the player. The companion is removed
                // instantly, skipping its shrink animation, and that also hands control back to
                // the cat.
                if (!value)
                {
                    TurnInto(State.Normal);
                    LiquidUp();
                    ActionUp();
                    DeactivateCompanion(true);
                    ReleaseLight();
                    // DeactivateIce without its flag shows the cat and cycles it through liquid
                    // and normal, so it is called only while an ice block is actually held.
                    if (iceActive)
                    {
                        DeactivateIce();
                    }
                }
            }
        }

        // Control target
        public enum ControlTarget
        {
            Player,
            Companion
        }

        /// <summary>
        /// Set to false while the companion spawns. WaitForCompanionToLeaveReturnRange sets it back
        /// once the spawn spot is clear or 1.5 seconds have passed. Update only reabsorbs a
        /// companion that touches the cat while this is true, so a companion spawned right next to
        /// the cat is not pulled back at once.
        /// </summary>
        internal bool canAcceptCompanionBack = true;

        // Jump SFX
        [SerializeField] private AudioClip jumpSFX;
        /// <summary>
        /// Jump picks a random pitch between these two bounds on every jump, so repeated jumps
        /// don't sound identical.
        /// </summary>
        private float jumpSFXPitchMin = 1f;
        private float jumpSFXPitchMax = 1.35f;
        
        // Movement
        public float MovementSpeed { get; private set; } = 9.5f;

        /// <summary>
        /// The starting value is replaced as soon as any configuration is applied, because
        /// ApplyConfigurationToPart copies the configuration's speed here; for example, normal
        /// state sets 11.5.
        /// </summary>
        private float targetMovementSpeed = 16.5f;
        /// <summary>
        /// This is the per-second factor of the ease in Update. At 60 fps, t = 3 × 0.0167 ≈ 0.05,
        /// so MovementSpeed closes about 5% of the gap to targetMovementSpeed each frame. This lets
        /// speed recover after the light, ice or a wall has lowered it.
        /// </summary>
        private float targetMovementSpeedLerpSpeed = 3f;

        // Jumping
        private float jumpForce = 24f;
        /// <summary>
        /// The grace window after leaving the ground: Update refills the timer to 0.12 s on ground
        /// contact and counts it down in the air, and Jump still works while it is above zero.
        /// </summary>
        private float jumpForgivenessTimerMax = 0.12f;
        /// <summary>
        /// The jumping flag is cleared on ground contact only after 0.1 s. On the frame of the jump
        /// the parts are still touching the floor, and clearing the flag then would allow a second
        /// jump at once.
        /// </summary>
        private float minTimeSinceJump = 0.1f;

        // Climbing
        private float climbForce = 125f;
        /// <summary>
        /// Climb adds its impulse to a part only while that part's upward velocity is below 16 ×
        /// timeScaleModifier, which caps how fast a held climb can rise.
        /// </summary>
        private float climbForceCap = 16f;
        /// <summary>
        /// On static colliders the wall normal's y must exceed -0.3. Surfaces that face too far
        /// downward, such as overhangs, therefore can't be climbed. Non-static colliders skip this
        /// test.
        /// </summary>
        private float climbNormalYLimit = -0.3f;
        
        // State

        // "Normal" state
        internal StateConfiguration normalStateConfiguration = new StateConfiguration
        {
            color = new Color(1f, 1f, 1f, 1f),
            speed = 11.5f,
            distance = 0.15f,
            maxDistanceOnly = false,
            useDistanceJoint = true,
            disableFirstDistanceJoint = false,
            colliderRadius = 0.22f,
            mass = 1.0f,
            gravity = 5f,
            resetVelocity = false,
            collisionDetectionMode = CollisionDetectionMode2D.Discrete,
            rigidbodyInterpolation = RigidbodyInterpolation2D.Interpolate
        };

        // "Liquid" state
        internal StateConfiguration liquidStateConfiguration = new StateConfiguration
        {
            color = Color.white,
            speed = 35f,
            distance = 0.3f,
            maxDistanceOnly = true,
            useDistanceJoint = false,
            disableFirstDistanceJoint = true,
            colliderRadius = 0.1f,
            mass = 0.2f,
            gravity = 16f,
            resetVelocity = false,
            collisionDetectionMode = CollisionDetectionMode2D.Discrete,
            rigidbodyInterpolation = RigidbodyInterpolation2D.Interpolate
        };

        // "Float" state
        internal StateConfiguration floatStateConfiguration = new StateConfiguration
        {
            color = new Color(.6f, .6f, .6f, .95f),
            speed = 0f,
            distance = 0.3f,
            maxDistanceOnly = true,
            useDistanceJoint = true,
            disableFirstDistanceJoint = false,
            colliderRadius = 0.04f,
            mass = 0.2f,
            gravity = 0f,
            resetVelocity = true,
            collisionDetectionMode = CollisionDetectionMode2D.Discrete,
            rigidbodyInterpolation = RigidbodyInterpolation2D.None
        };

        // Float fuel
        private float floatFuelMax = 1f;
        /// <summary>
        /// ActionDown enters float only when fuel is above 0.2, so a nearly empty tank can't start
        /// a float.
        /// </summary>
        private float floatFuelActivationLimit = 0.2f;
        /// <summary>
        /// Refill rate while floating inside a refuel area: an empty tank fills in about 1 / 4.8 ≈
        /// 0.21 s.
        /// </summary>
        private float floatFuelActiveIncreaseRate = 4.8f;
        /// <summary>
        /// Refill rate whenever the cat is not floating: an empty tank fills in 1 / 0.8 = 1.25 s.
        /// </summary>
        private float floatFuelPassiveIncreaseRate = 0.8f;
        /// <summary>
        /// Drain rate while floating outside refuel areas: a full tank empties in about 1 / 2.2 ≈
        /// 0.45 s, and the float velocity shrinks along with it.
        /// </summary>
        private float floatFuelDecreaseRate = 2.2f;
        /// <summary>
        /// Float velocity is this value times the current fuel. With full fuel the speed is 22.2;
        /// at half fuel it is 11.1, plus each part's random offset.
        /// </summary>
        private float floatFuelForce = 22.2f;
        /// <summary>
        /// Move rotates Vector3.left by this angle around z. At -90° that gives (-cos(-90°),
        /// -sin(-90°)) = (0, 1), so the default float push is straight up.
        /// </summary>
        private float floatForceDirection = -90f;
        /// <summary>
        /// Move eases floatForceDirection toward this value with LerpAngle. Other code steers it
        /// through the setter, and ActionUp resets it to the default.
        /// </summary>
        private float floatForceTargetDirection = -90f;
        private float floatForceDefaultDirection = -90;
        private float floatVelocityCap = 10.5f;
        /// <summary>
        /// Holds one random offset per part index. TurnInto(Float) fills an entry for each part,
        /// and Move and DisableMovementUntilFloorOrWallHitCoroutine read them by each part's list
        /// index. The part count must therefore stay at 16 or below.
        /// </summary>
        private Vector2[] floatRandomForces = new Vector2[16];
        /// <summary>
        /// Each component of a part's random float offset is drawn from [-0.85, 0.85]. This is what
        /// makes the parts drift apart slightly instead of moving as one block.
        /// </summary>
        private float floatRandomForceAmount = 0.85f;
        /// <summary>
        /// CheckForProgressionColors sets this to red or clear, depending on the loaded room's
        /// settings.
        /// </summary>
        public Color damageFlashColor = Color.clear;

        public float FloatForceDirection
        {
            set => floatForceDirection = value;
        }

        public float FloatForceTargetDirection
        {
            set => floatForceTargetDirection = value;
        }

        public float FloatForceDefaultDirection => floatForceDefaultDirection;

        internal float FloatVelocityCap => floatVelocityCap;
        
        /// <summary>
        /// Plays the jump sound. Awake replaces it for cats that have an NPCPathfinder, and Update
        /// moves it to the cat's center unless its GameObject is named "Cat".
        /// </summary>
        [SerializeField] private AudioSource audioSource;
        
        [SerializeField] private GameObject audioSourceNPCPrefab;
        
        /// <summary>
        /// Awake starts this source and pauses it at once. From then on TurnInto only pauses and
        /// unpauses it, so the loop resumes instead of restarting on each liquid entry.
        /// </summary>
        [SerializeField] private AudioSource liquidLoopAudioSource;
        [SerializeField] private AudioSource liquidOneShotAudioSource;
        [SerializeField] private AudioSource oneShotAudioSource;

        [SerializeField] private AudioClip floatClip;
        [SerializeField] private AudioClip hookshotClip;

        // Cat components
        private CatPartManager catPartManager;
        private CatCollision catCollision;
        private CatHealth catHealth;
        private PickupItemCarry pickupItemCarry;
        /// <summary>
        /// Other code in the assembly can read it. Many branches below check its currentCharacter
        /// without a null check, so cats that reach those branches need a CharacterSwitcher.
        /// </summary>
        internal CharacterSwitcher characterSwitcher;
        
        // Variables that need to be calculated when needed in normal functions
        private bool climbing;
        /// <summary>
        /// Set by Jump and cleared in Update once the cat is grounded and at least minTimeSinceJump
        /// has passed. While it is set, Jump refuses to fire again.
        /// </summary>
        private bool jumping;
        private float jumpForgivenessTimer;
        private float timeSinceJump;
        /// <summary>
        /// Reset by every completed TurnInto. Update waits until this passes 0.2 s before slowing
        /// the cat against a wall.
        /// </summary>
        private float timeSinceStateChange;
        /// <summary>
        /// Computed at the start of Update. Below normal speed it is the time scale times 10 (0.3
        /// becomes 3); otherwise it equals the time scale. Jump, Climb, Move and IceDestroyed scale
        /// their forces by it.
        /// </summary>
        private float timeScaleModifier = 1f;
        /// <summary>
        /// Remembers the last facing. Only its sign is used (hookshot spawn side and guide arrow
        /// flip), and it defaults to 1, which means facing right.
        /// </summary>
        private float lastNonZeroMovementDirection = 1f;

        /// <summary>
        /// True only on frames where Climb actually applied force, because InputCheck clears it
        /// before reading input each frame.
        /// </summary>
        public bool Climbing => climbing;

        public bool Jumping
        {
            get => jumping;
            internal set => jumping = value;
        }

        // State
        private State currentState;
        public State CurrentState => currentState;
        /// <summary>
        /// The Rewired player 0, fetched in Awake only for cats without an NPCPathfinder. It stays
        /// null for NPC cats, which is why InputCheck returns before any button reads when
        /// playerControlled is false.
        /// </summary>
        public Player Player { get; private set; }

        // Abilities
        public Ability CurrentAbility { get; private set; }
        /// <summary>
        /// CheckForAbilities restores this when the part manager reports a passed checkpoint. Awake
        /// resets it to Nothing.
        /// </summary>
        public Ability AbilityAtCheckpoint { get; set; }

        // Target for people to check for climbing, jumping, and float
        public Action JumpAction, ClimbAction;

        // Movement
        internal float targetMovementDirection;
        /// <summary>
        /// Eased toward targetMovementDirection at a factor of 14 × deltaTime. At 60 fps that is
        /// about 23% of the gap per frame, so releasing the stick decays the value over several
        /// frames instead of stopping instantly.
        /// </summary>
        private float movementDirection;

        public float MovementDirection => movementDirection;

        /// <summary>
        /// SwitchControlTarget changes this together with the camera follow flags and raises
        /// ControlTargetChangedAction. Assigning the field directly skips all of that.
        /// </summary>
        public ControlTarget currentControlTarget = ControlTarget.Player;
        public Action<ControlTarget> ControlTargetChangedAction;
        
        /// <summary>
        /// Used for the grounded check in SpawnLight and for the four enclosure rays around a
        /// hookshot end point.
        /// </summary>
        [SerializeField] private LayerMask bottomRaycastLayerMask;
        
        /// <summary>
        /// Receives the old and new ability. Only SetAbility raises it; CheckForAbilities assigns
        /// CurrentAbility directly and does not.
        /// </summary>
        public Action<Ability, Ability> AbilityUpdatedAction;

        // Dash target
        private DashTarget currentDashTarget;

        /// <summary>
        /// dashLayerMask finds candidates within 8 units. The line-of-sight mask keeps a candidate
        /// only when the line to it crosses fewer than two colliders, so the target's own collider
        /// can be the single hit.
        /// </summary>
        [SerializeField] private LayerMask dashLayerMask, dashLOSCheckLayerMask;
        
        // Dash cooldown
        private float dashForce = 32f;
        private float dashCooldownMax = 0.35f;
        /// <summary>
        /// Decremented every Update without a floor, so it goes negative; only a value above 0
        /// counts as cooling down.
        /// </summary>
        private float dashCooldown;
        
        [SerializeField] private GameObject dashCooldownVisualizerPrefab;
        /// <summary>
        /// Created after a red-character dash. It is destroyed when the cooldown ends, when the
        /// character stops being red, when control is taken away, or when this component is
        /// disabled.
        /// </summary>
        private DashCooldownVisualizer dashCooldownVisualizer;

        // Turbo freeze
        private float turboFreezeCooldownMax = 0.25f;
        /// <summary>
        /// Set to 0.25 s after a freeze area spawns. While it is above 0, the blue character can't
        /// turn liquid or show the indicator again.
        /// </summary>
        private float turboFreezeCooldown;
        
        [SerializeField] private GameObject turboFreezeAreaIndicatorPrefab;
        private GameObject turboFreezeAreaIndicator;
        
        [SerializeField] private GameObject turboFreezeAreaPrefab;
        private GameObject turboFreezeArea;
        
        public Action TurboFreezeAreaSpawnStartAction;
        public Action TurboFreezeAreaSpawnEndAction;
        public Action TurboFreezeAreaDespawnAction;

        /// <summary>
        /// Static, so one subscriber hears switches made by every cat instance. The generic action
        /// covers cycling to the next character, the specific action covers the number-key
        /// switches.
        /// </summary>
        public static Action UsedGenericCharacterSwitch;
        public static Action UsedSpecificCharacterSwitch;
        
        // Companion character
        [SerializeField] private GameObject companionPrefab;
        private Companion companion;
        /// <summary>
        /// Raised with true once the companion's grow-in finishes, and with false after it has been
        /// removed.
        /// </summary>
        public Action<bool> CompanionToggeledAction;

        [SerializeField] private LayerMask companionReturnCheckLayerMask;
        
        // Hookshot
        private float movementSlowdownStartTime;
        [SerializeField] private GameObject catHookshotPrefab;
        /// <summary>
        /// While set, SpawnHookshot refuses a second hookshot and Liquid refuses to turn the cat
        /// liquid. DashTowardsTransform destroys it at the end of the dash.
        /// </summary>
        public GameObject currentHookshot;
        /// <summary>
        /// The hookshot spawns 1.25 units to the facing side of the cat's center, and 0.2 units up.
        /// </summary>
        private float hookshotSpawnDistance = 1.25f;
        /// <summary>
        /// Set when TurnInto refused to leave liquid because something was just above the drop.
        /// FixedUpdate then retries the exit each physics step until there is room.
        /// </summary>
        private bool needsToCheckForLiquidExit;

        private StateConfiguration currentConfiguration;
        
        /// <summary>
        /// Receives the new state cast to int, after the parts have been rebuilt.
        /// </summary>
        public Action<int> StateSwitchAction;
        [SerializeField] private GameObject stateSwitchEffect;
        [SerializeField] private Material liquidParticleMaterial;
        [SerializeField] private Material liquidTrailMaterial;

        // Ignore companion for some functions, especially those that may or may not be called in Update/FixedUpdate
        private bool companionLock;
        /// <summary>
        /// Compared in WaitForCompanionToLeaveReturnRange: 1.5 s after activation the companion can
        /// be reabsorbed even if it never left the spawn area.
        /// </summary>
        private float companionActivationTime;

        // Floating
        internal float FloatFuel { get; set; }
        /// <summary>
        /// Checked when leaving float. If a 0.1-radius circle at the cat center hits this mask, the
        /// rebuilt parts are pushed 0.75 units away from the hit point.
        /// </summary>
        [SerializeField] private LayerMask floatGrateSplitCheckLayerMask;

        // Guide arrow
        [SerializeField] private GameObject directionGuideArrowPrefab;
        private GameObject directionGuideArrow;
        
        // Values used for spawning (such as for Ice)
        [SerializeField] internal LayerMask catPartSpawnYCheckLayerMask;
        
        // Light
        [SerializeField] private GameObject catLightPrefab;
        /// <summary>
        /// Set only when SpawnLight found ground beneath the cat. While set, Jump and Climb do
        /// nothing and ExtendLight pins MovementSpeed to 0.
        /// </summary>
        private bool catLightActive;
        
        // Ice
        [SerializeField] private LayerMask catIcePrefabSpawnCheckLayerMask;
        
        [SerializeField] private GameObject catIcePrefab;
        /// <summary>
        /// The block currently housing the cat. LateUpdate moves the cat onto it each frame, and
        /// LiquidUp and DeactivateIce release it.
        /// </summary>
        private GameObject currentCatIce;
        private bool iceActive;
        /// <summary>
        /// Counts down in Update. ActivateIce refuses while it is above 0, and Jump needs it below
        /// half the maximum, so jumps stay blocked for 0.175 s after leaving a block.
        /// </summary>
        private float iceSpawnCooldown;
        private float iceSpawnCooldownMax = .35f;
        /// <summary>
        /// When two blocks break within 1 s of each other, IceDestroyed triples the spawn cooldown
        /// to 1.05 s.
        /// </summary>
        private float timeOfLastIceBreak;
        
        [SerializeField] private AudioClip iceSpawnFailClip;
        
        /// <summary>
        /// A first-in, first-out list of blocks released by the cat. When it already holds
        /// maxCatIceAmount entries, ActivateIce destroys the oldest before spawning a new one, so
        /// at most two released blocks plus the current one exist.
        /// </summary>
        private List<GameObject> previousCatIce = new List<GameObject>();
        private int maxCatIceAmount = 2;
        
        /// <summary>
        /// False means hold mode: the block lasts while the liquid button is held and LiquidUp
        /// releases it. True means each press toggles the block. Awake sets it to false.
        /// </summary>
        private bool iceToggle;
        #endregion

        #region Runtime functions

        /// <summary>
        /// Runs before OnEnable on the same object, so characterSwitcher is already fetched when
        /// OnEnable subscribes to it.
        /// </summary>
        private void Awake()
        {
            iceToggle = false;
            
            // Assigning true only stores the flag. The false branch, which calls into components
            // not fetched yet, is not reached here.
            AllowMovement = true;
            
            // Get components
            catPartManager = GetComponent<CatPartManager>();
            catCollision = GetComponent<CatCollision>();
            catHealth = GetComponent<CatHealth>();
            pickupItemCarry = GetComponent<PickupItemCarry>();
            
            characterSwitcher = GetComponent<CharacterSwitcher>();
            
            // Having an NPCPathfinder marks the cat as non-player. Such a cat gets its own audio
            // source object and its own copies of the two liquid materials, so the color changes
            // below don't alter the shared material assets used by other cats.
            if (GetComponent<NPCPathfinder>())
            {
                // Set color(s), create "null" audio source, make material unique
                audioSource = Instantiate(audioSourceNPCPrefab).GetComponent<AudioSource>();
                liquidParticleMaterial = Instantiate(liquidParticleMaterial);
                liquidTrailMaterial = Instantiate(liquidTrailMaterial);

                // Normal and liquid colors are set together so the NPC keeps one color in both
                // states. Any color value without a case keeps the white defaults from the
                // configurations.
                switch (GetComponent<NPCPathfinder>().npcColor)
                {
                    case NPCPathfinder.NPCColor.Red:
                        normalStateConfiguration.color = new Color(.922f, .060707822f, 0f);
                        liquidStateConfiguration.color = new Color(.922f, .060707822f, 0f);
                        break;
                    case NPCPathfinder.NPCColor.Green:
                        normalStateConfiguration.color = new Color(.3988441f, .81960785f, .32046664f);
                        liquidStateConfiguration.color = new Color(.3988441f, .81960785f, .32046664f);
                        break;
                    case NPCPathfinder.NPCColor.Blue:
                        normalStateConfiguration.color = new Color(.15511504f, .3268496f, .626f);
                        liquidStateConfiguration.color = new Color(.15511504f, .3268496f, .626f);
                        break;
                    case NPCPathfinder.NPCColor.Purple:
                        normalStateConfiguration.color = new Color(190f / 255f, 86f / 255f, 1f);
                        liquidStateConfiguration.color = new Color(190f / 255f, 86f / 255f, 1f);
                        break;
                }
            }
            else
            {
                // Get player object
                Player = ReInput.players.GetPlayer(0);
                
                // Only the player cat follows the room's progression colors. NPC colors set above
                // are not changed by room loads.
                RSSystem.RoomSettings.RoomSettingsLoadedAction += CheckForProgressionColors;
            }

            // The freeze area and its indicator are separate scene objects, so they are removed on
            // death and on entering edit mode, where the cat would otherwise leave them behind.
            catHealth.PreDeathAction += DestroyTurboFreezeArea;
            catHealth.PreDeathAction += DestroyTurboFreezeAreaIndicator;
            
            RoomEditor.EditModeActivatedAction += DestroyTurboFreezeArea;
            RoomEditor.EditModeActivatedAction += DestroyTurboFreezeAreaIndicator;
            
            // Play then Pause puts the loop in a paused-playing state, so TurnInto's UnPause
            // continues it from where it stopped.
            liquidLoopAudioSource.Play();
            liquidLoopAudioSource.Pause();

            GetComponent<CatControls>().AbilityAtCheckpoint = Ability.Nothing;
        }

        /// <summary>
        /// Order matters here. Timers advance first, even when the cat has no parts. Speed, jump
        /// state and fuel then update, then input, which also calls Move, then platform matching,
        /// the red-character dash check and the guide arrow.
        /// </summary>
        private void Update()
        {
            // Time scale modifier calculation
            if (Time.timeScale < 1f)
            {
                // Raising slowed time by 10 keeps movement responsive during slow motion; for
                // example, a time scale of 0.3 gives a modifier of 3.
                timeScaleModifier = Time.timeScale * 10f;
            }
            else
            {
                timeScaleModifier = Time.timeScale;
            }

            // Set position of audio source on cat, unless this instance of CatControls isn't on the player's cat
            if (audioSource.gameObject.name != "Cat")
            {
                // Only the separately instantiated NPC source needs moving. The player's source is
                // named "Cat" and is left where it is.
                audioSource.transform.position = catPartManager.GetCatCenter();
            }

            // Increment timers
            timeSinceJump += Time.deltaTime;
            timeSinceStateChange += Time.deltaTime;
            // These cooldowns are never clamped, so they go negative; every check below compares
            // them against 0.
            dashCooldown -= Time.deltaTime;
            iceSpawnCooldown -= Time.deltaTime;
            turboFreezeCooldown -= Time.deltaTime;
            
            // Stop here if there are no parts left
            if (catPartManager.Parts.Count == 0) return;
            
            // Update movement speed
            MovementSpeed = Mathf.Lerp(MovementSpeed, targetMovementSpeed, targetMovementSpeedLerpSpeed * Time.deltaTime);
            
            // Slow down movement of parts if hitting a wall
            if (!catCollision.CollidingBottom || catCollision.CollidingBottom && catCollision.CollidingBottomStatic)
            {
                // Applies only when airborne or standing on static ground, touching a wall, not
                // climbing, in normal state, actually moving, and at least 0.2 s after a state
                // change.
                if (catCollision.CollidingSide && !climbing && currentState == State.Normal && Mathf.Abs(movementDirection) > Mathf.Epsilon && timeSinceStateChange > .2f)
                {
                    // The start time is recorded once per wall contact, so the slowdown below
                    // grows with the time spent pressing into the wall.
                    if (movementSlowdownStartTime == 0)
                    {
                        movementSlowdownStartTime = Time.time;
                    }

                    // The ease factor t is elapsed × 400 × deltaTime. At 60 fps that is about
                    // elapsed × 6.67, so t reaches 1 after 0.15 s and speed settles at a quarter
                    // of the target (11.5 becomes 2.875 in normal state). This result overwrites
                    // the ease-in done just above.
                    float lerpSpeed = 400f;
                    // The slowdown applies only when moving toward the side the wall is on.
                    // Walking away from a wall on the left keeps full speed.
                    if (catCollision.CollidingSidePoint.x < catPartManager.GetCatCenter().x && movementDirection < 0)
                    {
                        MovementSpeed = Mathf.Lerp(targetMovementSpeed, targetMovementSpeed / 4f, (Time.time - movementSlowdownStartTime) * lerpSpeed * Time.deltaTime);
                    }
                    
                    if (catCollision.CollidingSidePoint.x > catPartManager.GetCatCenter().x && movementDirection > 0)
                    {
                        MovementSpeed = Mathf.Lerp(targetMovementSpeed, targetMovementSpeed / 4f, (Time.time - movementSlowdownStartTime) * lerpSpeed * Time.deltaTime);
                    }
                }
                else
                {
                    // Clearing the start time means the next wall contact begins a fresh slowdown
                    // from full speed.
                    movementSlowdownStartTime = 0f;
                }
            }
            else
            {
                movementSlowdownStartTime = 0f;                
            }

            // Check if jumping should be stopped
            if (catCollision.CollidingBottom)
            {
                // Every grounded frame refills the grace timer, so the window is measured from the
                // last frame with ground contact.
                jumpForgivenessTimer = jumpForgivenessTimerMax;

                if (jumping && timeSinceJump >= minTimeSinceJump)
                {
                    jumping = false;
                }
            }
            else if (jumpForgivenessTimer - Time.deltaTime >= 0f)
            {
                // The subtraction is pre-checked so the timer stops at 0 instead of going
                // negative; the else branch clamps the last partial frame.
                jumpForgivenessTimer -= Time.deltaTime;
            }
            else
            {
                jumpForgivenessTimer = 0f;
            }

            // Float stuff
            if (currentState == State.Float)
            {
                if (catCollision.InFloatRefuel)
                {
                    // Floating inside a refuel area fills the tank, capped at floatFuelMax.
                    FloatFuel += Time.deltaTime * floatFuelActiveIncreaseRate;

                    if (FloatFuel > floatFuelMax)
                    {
                        FloatFuel = floatFuelMax;
                    }
                }
                else
                {
                    // Floating anywhere else drains the tank, floored at 0. At 0, Move's float
                    // velocity is only the random per-part offset.
                    FloatFuel -= Time.deltaTime * floatFuelDecreaseRate;

                    if (FloatFuel < 0f)
                    {
                        FloatFuel = 0f;
                    }
                }
            }
            else
            {
                // Passive refill runs in every state except float, including liquid.
                FloatFuel += Time.deltaTime * floatFuelPassiveIncreaseRate;

                if (FloatFuel > floatFuelMax)
                {
                    FloatFuel = floatFuelMax;
                }
            }

            if (turboFreezeAreaIndicator)
            {
                // The indicator follows the cat center each frame, from LiquidDown until the area
                // spawns or the indicator is destroyed.
                turboFreezeAreaIndicator.transform.position = catPartManager.GetCatCenter();
            }

            // Companion check
            if (companion && canAcceptCompanionBack && Physics2D.CircleCastAll(catPartManager.Parts[0].transform.position, 1f, Vector2.zero, 1f, companionReturnCheckLayerMask).Length > 0)
            {
                // Fires when anything on the return mask lies within 1 unit of the first part. The
                // non-instant call starts the shrink-and-return animation, and only when no other
                // companion animation holds the lock.
                DeactivateCompanion();
            }

            // Input check
            InputCheck();
            
            // Match movement to platform underneath
            MatchMovementToPlatformUnderneath();

            // Dash targets are only searched and highlighted while playing the red character.
            if (characterSwitcher && characterSwitcher.currentCharacter == Characters.Red)
            {
                DashCheck();
            }
            
            // Also called in LateUpdate and after each state change, so the arrow follows the cat
            // after the ice snap as well.
            UpdateGuideArrow();
        }

        private void LateUpdate()
        {
            if (currentCatIce)
            {
                // Runs after every Update, so the cat sits on the ice block's position from this
                // frame, after the block itself has moved.
                catPartManager.MoveCat(currentCatIce.transform.position);
            }
            
            // Guide arrow
            UpdateGuideArrow();
        }

        private void FixedUpdate()
        {
            // The liquid exit retry runs before Move so a successful exit is moved with the
            // normal-state parts in the same step. Move also runs from InputCheck in Update, so
            // velocities are set both per frame and per physics step.
            CheckForLiquidExit();
            Move();
        }

        private void OnEnable()
        {
            // Zeroing the direction stops a re-enabled cat from continuing a drift that was left
            // over from before it was disabled.
            movementDirection = 0f;
            
            // Paired with the removal in OnDisable, so only enabled cats react to a room load with
            // an ability check.
            RSSystem.RoomSettings.RoomSettingsLoadedAction += CheckForAbilities;

            if (characterSwitcher)
            {
                characterSwitcher.CharacterSwitchedAction += OnCharacterSwitch;
            }
        }
        
        private void OnDisable()
        {
            movementDirection = 0f;
            
            RSSystem.RoomSettings.RoomSettingsLoadedAction -= CheckForAbilities;

            if (characterSwitcher)
            {
                characterSwitcher.CharacterSwitchedAction -= OnCharacterSwitch;
            }
            
            // The visualizer is a separate object, so it is removed here to avoid leaving a
            // cooldown display behind a disabled cat.
            if (dashCooldownVisualizer)
            {
                Destroy(dashCooldownVisualizer.gameObject);
            }
        }

        private void OnDestroy()
        {
            if (GetComponent<NPCPathfinder>() && audioSource)
            {
                // Only NPC cats own a separately created audio source; the player's source is left
                // alone.
                Destroy(audioSource.gameObject);
            }
        }

        private void InputCheck()
        {
            // Stop input check if the game is paused
            if (PauseScreen.Paused) return;

            // Cleared before any input is read. Climb sets it again only if it applies force this
            // frame. The pause return above leaves the last value in place.
            climbing = false;
            
            // Control target switching is below under each individual ability

            if (!playerControlled)
            {
                // Non-player cats ease toward the direction set by other code, using the same
                // factor as player input.
                movementDirection = Mathf.Lerp(movementDirection, targetMovementDirection, 14f * Time.deltaTime);

                if (dashCooldownVisualizer)
                {
                    Destroy(dashCooldownVisualizer.gameObject);
                }
                
                // Returns before any input or Move call. FixedUpdate still moves the parts with
                // the eased direction.
                return;
            }
            
            // Any prophecy value other than Nothing blocks control, just as AllowControl does. The
            // cat stops and is forced back to normal state.
            if (!playerControlled || !AllowControl || ProphecySystem.Prophet.ActiveProphecyProhibitsControl != (int)ProphecyPunishment.ControlProhibitionState.Nothing)
            {
                movementDirection = 0f;
                
                if (currentState != State.Normal)
                {
                    TurnInto(State.Normal);
                }
                
                return;
            }
            
            // The value is captured before this frame's ease. Residual values during the ease-out
            // still carry the right sign, so facing survives releasing the stick.
            if (movementDirection != 0f)
            {
                lastNonZeroMovementDirection = movementDirection;
            }
            
            // The Rewired axis value, usually between -1 and 1, becomes the target. Movement
            // itself uses the eased value.
            targetMovementDirection = Player.GetAxis("Move Horizontal");
            movementDirection = Mathf.Lerp(movementDirection, targetMovementDirection, 14f * Time.deltaTime);

            if (ProphecySystem.Prophet.ActiveProphecyProhibitsControl > (int)ProphecyPunishment.ControlProhibitionState.Nothing)
            {
                return;
            }
            
            // Jumping
            if (Player.GetButtonDown("Jump"))
            {
                // On the frame the button goes down, Jump runs and then Climb below runs too,
                // because GetButton is also true.
                Jump();
            }

            // Climbing
            if (Player.GetButton("Jump"))
            {
                // Holding jump against a wall climbs every frame. Climb checks its own conditions,
                // so holding jump in the open does nothing more.
                Climb();
            }
            
            // Action
            if (Player.GetButtonDown("Action"))
            {
                // Down, held and up are handled in that order, so a tap within one frame runs all
                // three.
                ActionDown();
            }
            
            if (Player.GetButton("Action"))
            {
                Action();
            }
            
            if (Player.GetButtonUp("Action"))
            {
                ActionUp();
            }

            // Liquid
            if (Player.GetButton("Liquid"))
            {
                // The held handler runs before LiquidDown, so on the press frame the cat is
                // already liquid when LiquidDown spawns the indicator or ice.
                Liquid();
            }
            
            if (Player.GetButtonDown("Liquid"))
            {
                LiquidDown();
            }
            
            if (Player.GetButtonUp("Liquid"))
            {
                LiquidUp();
            }
            
            // Switch to character by number
            if (CurrentAbility == Ability.SwitchCharacter && currentControlTarget == ControlTarget.Player)
            {
                // Number-key switching only works while the cat body has input and the ability is
                // character switching. The static event fires before the switch, even if the
                // chosen character is already active.
                if (Player.GetButtonDown("Switch To Default"))
                {
                    UsedSpecificCharacterSwitch?.Invoke();
                    characterSwitcher.SwitchCharacter(Characters.Default);
                }
                
                if (Player.GetButtonDown("Switch To Red"))
                {
                    UsedSpecificCharacterSwitch?.Invoke();
                    characterSwitcher.SwitchCharacter(Characters.Red);
                }
                
                if (Player.GetButtonDown("Switch To Green"))
                {
                    UsedSpecificCharacterSwitch?.Invoke();
                    characterSwitcher.SwitchCharacter(Characters.Green);
                }
                
                if (Player.GetButtonDown("Switch To Blue"))
                {
                    UsedSpecificCharacterSwitch?.Invoke();
                    characterSwitcher.SwitchCharacter(Characters.Blue);
                }
            }

            // Move or turn into state
            Move();
        }

        // Check for exit from liquid state
        private void CheckForLiquidExit()
        {
            // Retries a liquid exit that TurnInto refused because something was within 0.4 units
            // above the drop. The exit happens once nothing is hit or the hit is an ice block
            // clone.
            if (needsToCheckForLiquidExit && currentState == State.Liquid)
            {
                RaycastHit2D hit = Physics2D.Raycast(catPartManager.GetCatCenter(), new Vector2(0f, 1f), .4f, catPartSpawnYCheckLayerMask);
                if (!hit || (hit && hit.transform.gameObject.name == "Cat Ice Block(Clone)"))
                {
                    // The flag is cleared before TurnInto, which repeats the same raycast. If
                    // TurnInto returns early for another reason, such as hidden or boiling, no
                    // further retry is scheduled.
                    needsToCheckForLiquidExit = false;
                    TurnInto(State.Normal);
                }
            }
        }

        public void DisableControlsUntilFloorOrWallHit()
        {
            // Control returns on the first frame the cat touches a floor or a wall.
            StartCoroutine(DisableControlsUntilFloorOrWallHitCoroutine());
        }

        private IEnumerator DisableControlsUntilFloorOrWallHitCoroutine()
        {
            AllowControl = false;
            // WaitUntil checks the condition once per frame, so control returns within a frame of
            // the touch.
            yield return new WaitUntil(() => catCollision.CollidingBottom || catCollision.CollidingSide);
            AllowControl = true;
        }
        
        public void DisableMovementUntilFloorOrWallHit()
        {
            StartCoroutine(DisableMovementUntilFloorOrWallHitCoroutine());
        }
        
        private IEnumerator DisableMovementUntilFloorOrWallHitCoroutine()
        {
            // The setter forces normal state. The Liquid and Float cases below are therefore
            // reached only when that forced switch was refused, for example a drop under a low
            // ceiling.
            AllowMovement = false;
            
            while (!catCollision.CollidingBottom && !catCollision.CollidingSide)
            {
                switch (currentState)
                {
                    case State.Liquid:
                        // A cat still liquid gets movement back at once. The loop keeps waiting
                        // for contact but never turns movement off again.
                        AllowMovement = true;
                        break;
                    case State.Float:
                        // Deactivate controls but add continuous forces so part doesn't fall straight down when released
                        foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                        {
                            if (partRigidbody)
                            {
                                // Each float part is given only its stored random offset as
                                // velocity, so the parts spread a little instead of falling
                                // straight down after the float ends.
                                partRigidbody.velocity = Vector2.zero + floatRandomForces[catPartManager.PartRigidbodies.IndexOf(partRigidbody)];
                            }
                        }
                        
                        yield return new WaitForEndOfFrame();
                        
                        AllowMovement = true;
                        break;
                }

                yield return new WaitForEndOfFrame();
            }
            
            // One extra frame after contact, then movement is restored even if a case above
            // already restored it.
            yield return new WaitForEndOfFrame();
            AllowMovement = true;
        }

        // Checking for and sending signal of ability updates
        private void CheckForAbilities()
        {
            // After a checkpoint the ability saved there wins; otherwise the room's configured
            // ability applies. AbilityUpdatedAction is not raised on this path.
            if (catPartManager && catPartManager.CheckpointPassed)
            {
                CurrentAbility = AbilityAtCheckpoint;
            }
            else
            {
                // The room's integer ID is cast straight to the enum, so it must match the member
                // order of Ability.
                CurrentAbility = (Ability)RSSystem.RoomSettings.CurrentRoomSettings.abilityID;
            }
        }

        public void SetAbility(Ability ability)
        {
            Ability oldAbility = CurrentAbility;
            CurrentAbility = ability;
            
            // Delete companion and its virtual camera
            if (companion && oldAbility == Ability.Companion && CurrentAbility != Ability.Companion)
            {
                // The companion sits on a child of its prefab root, so the parent object is
                // destroyed to remove the whole prefab together with its camera.
                Destroy(companion.transform.parent.gameObject);
            }

            // Raised even when the ability did not change, with the same value as old and new.
            AbilityUpdatedAction?.Invoke(oldAbility, CurrentAbility);
            
            Debug.Log($"[CatControls] Cat now has {CurrentAbility}");
        }

        // State management, including turning into liquid, normal, or a floaty state
        internal void TurnInto(State state)
        {
            // Runs before the early-outs below, so even a refused or same-state call clears the
            // red cooldown display once the character is no longer red.
            if (dashCooldownVisualizer && CurrentAbility == Ability.SwitchCharacter && characterSwitcher.currentCharacter != Characters.Red)
            {
                Destroy(dashCooldownVisualizer.gameObject);
            }
            
            // Exit function if cat head doesn't exist, if state is the same state the cat ix currently in, or if red character
            if (catPartManager.Head == null || state == currentState || characterSwitcher && characterSwitcher.currentCharacter == Characters.Red && state == State.Liquid)
            {
                // Repeated calls with the current state do nothing, which lets Liquid() call this
                // every frame while the button is held. The red character can never become liquid.
                return;
            }

            // Check for incorrect state and if a prophecy is preventing control during a hiding prophecy:
            if (state != State.Normal && ProphecySystem.Prophet.ActiveProphecyProhibitsControl > (int)ProphecyPunishment.ControlProhibitionState.Nothing && catPartManager.Hidden)
            {
                return;
            }
            
            // Big change: you can't switch to anything other than normal state if hidden
            if (catPartManager.Hidden && state != State.Normal)
            {
                // While hidden, only a switch to normal is allowed; every other target state is
                // refused here.
                return;
            }
            
            // If cat is currently boiling, return
            if (Boiler.PlayerBoilerCounter > 0) return;

            // Only allow cat to exit liquid state while standing on the floor or on Cat Ice block (2.00.21)
            if (state == State.Normal && currentState == State.Liquid)
            {
                // Leaving liquid is refused when something on the spawn-check mask is within 0.4
                // units above the drop, unless it is an ice block clone. Setting
                // needsToCheckForLiquidExit makes FixedUpdate retry the exit each step.
                RaycastHit2D hit = Physics2D.Raycast(catPartManager.GetCatCenter(), new Vector2(0f, 1f), .4f, catPartSpawnYCheckLayerMask);
                if (hit)
                {
                    if (hit && hit.transform.gameObject.name != "Cat Ice Block(Clone)")
                    {
                        needsToCheckForLiquidExit = true;
                        return;
                    }
                }
            }

            bool insideSplitWhenFloating = false;

            // Fix for tunneling through walls upon releasing float
            Vector3 fixVector = Vector2.zero;
            // The direction points from the split's hit point to the cat center. For example, a
            // hit 0.05 to the left gives (1, 0), and the parts are later shifted 0.75 units right.
            if (state == State.Normal && currentState == State.Float)
            {
                RaycastHit2D splitRaycast = Physics2D.CircleCast(catPartManager.GetCatCenter(), .1f, Vector2.zero, .1f, floatGrateSplitCheckLayerMask);

                if (splitRaycast)
                {
                    insideSplitWhenFloating = true;
                    fixVector = (catPartManager.GetCatCenter() - (Vector3)splitRaycast.point).normalized;
                }
            }
            
            // Get velocity of first part
            Vector2 veloBuffer = Vector2.zero;
            // Only leaving liquid keeps momentum. The velocity's y is zeroed just below, so a drop
            // reforming in midair keeps its sideways speed but not its fall speed.
            if (currentState == State.Liquid && state == State.Normal)
            {
                if (catPartManager.PartRigidbodies.Count == 0)
                {
                    veloBuffer = Vector2.zero;
                }
                else
                {
                    veloBuffer = catPartManager.PartRigidbodies[0].velocity;
                }
            }
            
            // Reset
            veloBuffer.y = 0f;

            // State switch particles
            if (stateSwitchEffect)
            {
                // The effect appears at the old head position, before the parts are rebuilt.
                Instantiate(stateSwitchEffect, catPartManager.Head.transform.position, Quaternion.identity);
            }

            // Get player position
            Vector2 playerPosition = catPartManager.Head.transform.position;

            // Adjust position to avoid part spawning in floor
            if (currentState != State.Liquid)
            {
                // Boink check to avoid first part being spawned two deep into floor
                RaycastHit2D boinkCheck = Physics2D.Raycast(catPartManager.Head.transform.position, Vector2.up, 0.2f, catPartSpawnYCheckLayerMask);

                // Lifts the spawn point when coming from normal or float. If something is within
                // 0.2 units above the head, the lift is the gap to it (a hit 0.15 above gives
                // +0.15); otherwise it is the full 0.2. Leaving liquid uses the head position as
                // it is.
                if (boinkCheck)
                {
                    playerPosition += new Vector2(0f, Mathf.Abs(boinkCheck.point.y - playerPosition.y));
                }
                else
                {
                    playerPosition += new Vector2(0f, .2f);
                }
            }

            // Set current state
            currentState = state;

            // Set up new cat based on current state
            switch (state)
            {
                // Each case rebuilds the parts first, then applies that state's configuration to
                // the new parts and sets each part's layer index for the new state.
                case State.Normal:
                    // Spawn parts back in
                    catPartManager.GenerateParts(12, playerPosition);
                    
                    ApplyConfiguration(normalStateConfiguration);

                    foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                    {
                        partRigidbody.gameObject.layer = 8;

                        // Fix for weird fling (2.00.21)
                        if (insideSplitWhenFloating)
                        {
                            // Applied to every rebuilt part when the float ended inside a split,
                            // moving the whole body 0.75 units away from it.
                            partRigidbody.transform.position += fixVector * .75f;
                        }

                        // A zero buffer leaves the velocities the rebuilt parts already have; only
                        // a non-zero liquid momentum overrides them.
                        if (veloBuffer != Vector2.zero)
                        {
                            partRigidbody.velocity = veloBuffer;
                        }
                    }
                    
                    catPartManager.PartSpriteTargetScale = new Vector3(.75f, .75f, 1f);

                    // The FloatFuel halving below runs on every switch into normal, from liquid as
                    // well as from float. For example, 0.8 fuel becomes 0.4.
                    liquidLoopAudioSource.Pause();
                    
                    // Halve fuel full every time state is switched (Float -> Normal)
                    FloatFuel /= 2f;
                    break;
                case State.Liquid:
                    // Delete parts and replace them with the head
                    catPartManager.GenerateParts(1, playerPosition);
                    
                    // Liquid uses a single part. Its configuration turns distance joints off,
                    // lowers mass and raises gravity to 16.
                    ApplyConfiguration(liquidStateConfiguration);

                    foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                    {
                        partRigidbody.gameObject.layer = 10;

                        // Give it that extra "oomph" when becoming a liquid
                        partRigidbody.AddForce(new Vector2(0f, -8f), ForceMode2D.Impulse);
                    }

                    // With the Ice ability, DeactivateIce passes through liquid on its way back to
                    // normal, so the splash sound is skipped for that ability.
                    if (CurrentAbility != Ability.Ice)
                    {
                        liquidOneShotAudioSource.pitch = Random.Range(1f, 1.4f);
                        liquidOneShotAudioSource.PlayOneShot(liquidOneShots[Random.Range(0, liquidOneShots.Count)]);
                    }

                    liquidLoopAudioSource.UnPause();
                    break;
                case State.Float:
                    catPartManager.GenerateParts(12, playerPosition);
                    
                    ApplyConfiguration(floatStateConfiguration);

                    foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                    {
                        // Fresh random offsets are drawn per part index on each float entry. Move
                        // and the movement-disable coroutine then reuse them every step.
                        floatRandomForces[catPartManager.PartRigidbodies.IndexOf(partRigidbody)] = new Vector2(Random.Range(-floatRandomForceAmount, floatRandomForceAmount), Random.Range(-floatRandomForceAmount, floatRandomForceAmount));
                        partRigidbody.gameObject.layer = 14;
                        partRigidbody.constraints = RigidbodyConstraints2D.None;
                        // The first push is diagonal: (1, 1) × 22.2 × fuel plus the offset, for
                        // example (22.2, 22.2) with full fuel. Move replaces it on the next step
                        // with the steered direction.
                        partRigidbody.velocity = Vector2.one * floatFuelForce * FloatFuel + floatRandomForces[catPartManager.PartRigidbodies.IndexOf(partRigidbody)];
                    }

                    oneShotAudioSource.pitch = Random.Range(1f, 1.4f);
                    oneShotAudioSource.PlayOneShot(floatClip);
                    
                    liquidLoopAudioSource.Pause();
                    break;
            }
            
            // Update health expression
            catHealth.UpdateHealthExpression(false);
            
            // Guide arrow
            UpdateGuideArrow();

            // Listeners run after the new parts and configuration exist, so they can read the
            // rebuilt body.
            StateSwitchAction?.Invoke((int)state);
            // Resetting this timer starts the 0.2 s grace before any wall slowdown in Update.
            timeSinceStateChange = 0f;
        }

        internal void ApplyConfiguration(StateConfiguration configuration)
        {
            // Set up liquid particle color early
            liquidParticleMaterial.color = configuration.color;
            // The materials are recolored before the parts, so particles and trails spawned during
            // the switch already use the new color.
            liquidTrailMaterial.color = configuration.color;

            foreach (GameObject part in catPartManager.Parts)
            {
                ApplyConfigurationToPart(part, configuration);
            }
            
            // Disable first joint if told to do so
            if (configuration.disableFirstDistanceJoint && configuration.useDistanceJoint)
            {
                // Needed only when joints are in use. With useDistanceJoint off,
                // ApplyConfigurationToPart has already disabled every part's joint.
                catPartManager.Parts[0].GetComponent<DistanceJoint2D>().enabled = false;
            }

            // Save the config applied
            currentConfiguration = configuration;
        }

        internal void ApplyConfigurationToPart(GameObject part, StateConfiguration configuration)
        {
            // Written for every part, always with the same value, so the last part's call leaves
            // the configuration's speed as the target.
            targetMovementSpeed = configuration.speed;
            
            // Each part must carry a DistanceJoint2D, CircleCollider2D, Rigidbody2D and a
            // SpriteRenderer on itself or a child; the lookups below have no null checks.
            part.GetComponent<DistanceJoint2D>().maxDistanceOnly = configuration.maxDistanceOnly;
            part.GetComponent<DistanceJoint2D>().distance = configuration.distance;
            part.GetComponent<DistanceJoint2D>().enabled = configuration.useDistanceJoint;
            
            part.GetComponent<CircleCollider2D>().radius = configuration.colliderRadius;
            
            part.GetComponent<Rigidbody2D>().mass = configuration.mass;
            part.GetComponent<Rigidbody2D>().gravityScale = configuration.gravity;
            part.GetComponent<Rigidbody2D>().collisionDetectionMode = configuration.collisionDetectionMode;
            part.GetComponent<Rigidbody2D>().interpolation = configuration.rigidbodyInterpolation;

            // GetComponentInChildren returns the first SpriteRenderer found, searching the part
            // itself before its children, so that body sprite gets the color.
            part.GetComponentInChildren<SpriteRenderer>().color = configuration.color;

            // Only parts with exactly two children have ears or a tail, looked up by name under
            // the second child. A missing object is skipped.
            if (part.transform.childCount == 2)
            {
                // If these exist on the object, set the color now, they will be cached on the next attempt at accessing them (on color change in RSSystem)
                if (part.transform.GetChild(1).Find("Cat Ears"))
                {
                    part.transform.GetChild(1).Find("Cat Ears").GetComponent<SpriteRenderer>().color = configuration.color;
                }

                if (part.transform.GetChild(1).Find("Cat Tail"))
                {
                    part.transform.GetChild(1).Find("Cat Tail").GetComponent<SpriteRenderer>().color = configuration.color;
                }
            }

            // Only the float configuration resets velocity, so a float entry starts from rest
            // before TurnInto assigns the first push.
            if (configuration.resetVelocity)
            {
                part.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
            }
        }

        // Applying color; call whenever color changes
        internal void ApplyColor(Color color, Color featureColor = default)
        {
            // Main sprites
            foreach (GameObject part in catPartManager.Parts)
            {
                // Unlike ApplyConfiguration, this changes only colors and leaves the physics
                // settings as they are.
                part.GetComponentInChildren<SpriteRenderer>().color = color;
            }
            
            // Liquid particles
            liquidParticleMaterial.color = color;
            liquidTrailMaterial.color = color;
            
            // Feature and secondary sprites
            if (featureColor == default)
            {
                // Omitting the argument, or passing default(Color), which is transparent black,
                // makes the features use the main color.
                featureColor = color;
            }

            if (catPartManager.Features)
            {
                for (int i = 0; i < catPartManager.Features.transform.childCount; i++)
                {
                    Transform feature = catPartManager.Features.transform.GetChild(i);

                    // Features are matched by name: children whose names contain "Ear" or "Fill"
                    // take the feature color, and other children keep theirs.
                    if (feature.gameObject.name.Contains("Ear"))
                    {
                        feature.GetComponent<SpriteRenderer>().color = featureColor;
                    }

                    if (feature.gameObject.name.Contains("Fill"))
                    {
                        feature.GetComponent<SpriteRenderer>().color = featureColor;
                    }
                }
            }

            if (catPartManager.SecondaryFeatures)
            {
                for (int i = 0; i < catPartManager.SecondaryFeatures.transform.childCount; i++)
                {
                    Transform feature = catPartManager.SecondaryFeatures.transform.GetChild(i);

                    // Among the secondary features, only children whose names contain "Tail" are
                    // recolored.
                    if (feature.gameObject.name.Contains("Tail"))
                    {
                        feature.GetComponent<SpriteRenderer>().color = featureColor;
                    }
                }
            }

            // Without metaballs, the active liquid effect is a sprite, found by fixed child paths
            // that differ between the idle and splash effects. Other effect names are left
            // unchanged.
            if (!GameSettings.CurrentSettings.useMetaballs && catPartManager.CurrentEffect)
            {
                if (catPartManager.CurrentEffect.name == "Liquid Idle Effect(Clone)")
                {
                    catPartManager.CurrentEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = color;
                }
                else if (catPartManager.CurrentEffect.name == "Liquid Splash Effect(Clone)")
                {
                    catPartManager.CurrentEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = color;
                }                
            }
        }

        private void Move()
        {
            // Also holds still during the spawn animation. No velocity is written, so physics
            // alone moves the parts.
            if (!AllowMovement || Spawnpoint.SpawnAnimationActive)
            {
                // Don't allow movement if there's no movement to do, basically
                return;
            }
            
            switch (currentControlTarget)
            {
                // Move regular cat
                case ControlTarget.Player:
                    // Actual movement code
                    foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                    {
                        // Destroyed parts can still be listed, so each rigidbody is null-checked
                        // before use.
                        if (partRigidbody)
                        {
                            if ((int)currentState == (int)State.Float)
                            {
                                // At 0.7 × deltaTime the steering is slow: at 60 fps the angle
                                // closes about 1.2% of the gap per frame. LerpAngle takes the
                                // shorter way around.
                                floatForceDirection = Mathf.LerpAngle(floatForceDirection, floatForceTargetDirection, 0.7f * Time.deltaTime);
                                Vector2 forceToAdd = Quaternion.AngleAxis(floatForceDirection, Vector3.forward) * Vector3.left;
                                // The speed is 22.2 × fuel plus the part's offset, so it falls as
                                // fuel drains. For example, 0.5 fuel gives 11.1 along the steered
                                // direction.
                                forceToAdd = forceToAdd.normalized * floatFuelForce * FloatFuel + floatRandomForces[catPartManager.PartRigidbodies.IndexOf(partRigidbody)];
                                // Velocity is set outright, not added, so gravity and collisions
                                // don't build up while floating.
                                partRigidbody.velocity = forceToAdd;
                            }
                            else if (Time.timeScale >= 1f)
                            {
                                // While climbing a non-static wall, horizontal speed drops to 20%:
                                // at speed 11.5 and direction 1 that is 2.3 instead of 11.5.
                                if (climbing && !catCollision.CollidingSideStatic)
                                {
                                    // Dampen movement if climbing by waiting to move until the climb is established
                                    partRigidbody.velocity = new Vector2(MovementSpeed * movementDirection * 0.2f, partRigidbody.velocity.y);
                                }
                                else
                                {
                                    // Only x is driven by input; y keeps whatever gravity, jumps
                                    // and climbs produced.
                                    partRigidbody.velocity = new Vector2(MovementSpeed * movementDirection, partRigidbody.velocity.y);
                                }
                            }
                            else
                            {
                                // In slow motion, horizontal speed is scaled by modifier × 1.25
                                // and an extra downward force of gravity × modifier × 1.5 is
                                // added. At a time scale of 0.3 the modifier is 3, giving a ×3.75
                                // speed factor and 4.5 times gravity.
                                partRigidbody.velocity = new Vector2(MovementSpeed * movementDirection * (timeScaleModifier * 1.25f), partRigidbody.velocity.y);
                                partRigidbody.AddForce(new Vector2(0f, Physics2D.gravity.y * timeScaleModifier * 1.5f));
                            }
                        }
                    }

                    if (companion)
                    {
                        // Lock companion's movement direction if cat is being controlled
                        companion.movementDirection = 0f;
                    }
                    break;
                // Move companion (and lock parts' movement)
                case ControlTarget.Companion:
                    // Without a companion, nothing is moved and the parts keep their velocities.
                    if (!companion) return;

                    // Give companion movement input
                    companion.movementDirection = movementDirection;

                    // Lock parts in place by only setting y velocity
                    foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                    {
                        if (partRigidbody)
                        {
                            // Zeroing only x lets the body still fall or settle while the
                            // companion has the input.
                            partRigidbody.velocity = new Vector2(0f, partRigidbody.velocity.y);                        
                        }
                    }
                    break;
            }
        }

        // Match movement to the box underneath the cat
        private void MatchMovementToPlatformUnderneath()
        {
            // The offset is applied only when the same non-rigidbody object has been underneath
            // for two frames in a row. The object's position change since last frame is then added
            // to this object's local position, so the cat rides moving platforms.
            if (catCollision.CollidingBottomTransformSameAsLastFrame && !catCollision.CollidingBottomHasRigidbody)
            {
                transform.localPosition += catCollision.CollidingBottomTransformPositionDelta;
            }
        }
        #region Movement / state switching
        /// <summary>
        /// The flag skips the ground and grace-window test, but not the checks for jumping, light,
        /// ice cooldown or normal state.
        /// </summary>
        internal void Jump(bool ignoreCollisionAndTimer = false)
        {
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    // Jumping
                    if (!jumping && !catLightActive)
                    {
                        // Grounded, or airborne within the 0.12 s grace window, or forced by the
                        // caller.
                        if ((catCollision.CollidingBottom || !catCollision.CollidingBottom && jumpForgivenessTimer > 0 || ignoreCollisionAndTimer))
                        {
                            // Needs the ice cooldown below 0.175 s and normal state. Right after
                            // leaving a block (cooldown 0.35) a jump is refused for about 0.175 s.
                            if (iceSpawnCooldown < iceSpawnCooldownMax / 2 && currentState == State.Normal)
                            {
                                jumping = true;
                                timeSinceJump = 0f;

                                foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                                {
                                    // The vertical velocity is replaced, not added to, so a jump
                                    // while falling still reaches the full 24 × modifier.
                                    partRigidbody.velocity = new Vector2(partRigidbody.velocity.x, jumpForce * timeScaleModifier);
                                }

                                // The part manager eases the sprites toward this stretched scale;
                                // TurnInto sets it back to 0.75 × 0.75.
                                catPartManager.PartSpriteTargetScale = new Vector3(.75f, 1.5f, 1f);
                                
                                audioSource.clip = jumpSFX;
                                audioSource.pitch = Random.Range(jumpSFXPitchMin, jumpSFXPitchMax);
                                audioSource.Play();

                                JumpAction?.Invoke();
                            }
                        }
                    }

                    // Runs even when the cat's own jump was refused, so the housed ice block gets
                    // its own jump on every press.
                    if (CurrentAbility == Ability.Ice && currentCatIce)
                    {
                        currentCatIce.GetComponent<IceBlock>().Jump();
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }

        internal void Climb()
        {
            // Climbing is disabled for the whole time the cat is inside an ice block.
            if (iceActive) return;
            
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    // Climbing
                    if (currentState == State.Normal && !catLightActive)
                    {
                        // Requires side contact, normal state and no active light; the wall's
                        // normal is tested only for static colliders.
                        if (catCollision.CollidingSide)
                        {
                            // Only climb if the normal of the wall or static collider is above a certain Y threshold
                            if (catCollision.CollidingSideNormal.y > climbNormalYLimit && catCollision.CollidingSideStatic || !catCollision.CollidingSideStatic)
                            {
                                foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                                {
                                    // Parts already at the cap get no force. With a modifier of 1,
                                    // climbing settles at about 16 upward.
                                    if (partRigidbody.velocity.y < climbForceCap * timeScaleModifier)
                                    {
                                        // The impulse per frame is 125 × deltaTime × modifier². At
                                        // 60 fps and normal time that is about 2.08 per frame,
                                        // which adds about 2.08 to the speed of a part with mass
                                        // 1. At a modifier of 3 it is nine times larger.
                                        partRigidbody.AddForce(new Vector2(0f, climbForce * Time.deltaTime * timeScaleModifier * timeScaleModifier), ForceMode2D.Impulse);
                                        // Set only when some part actually received force, so
                                        // Move's climb damping doesn't apply once every part is
                                        // capped.
                                        climbing = true;
                                    }
                                }

                                // Raised whenever the wall test passes, even if every part was
                                // already at the cap.
                                ClimbAction?.Invoke();
                            }
                        }
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }

        private void Liquid()
        {
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    // Called every frame while the button is held. The red character and the Ice
                    // ability never turn liquid here.
                    if (currentState == State.Normal && characterSwitcher.currentCharacter != Characters.Red && CurrentAbility != Ability.Ice)
                    {
                        // The blue character must also wait for its freeze cooldown to end, and no
                        // hookshot may be out.
                        if (characterSwitcher.currentCharacter != Characters.Blue || !(turboFreezeCooldown > 0))
                        {
                            if (!currentHookshot)
                            {
                                TurnInto(State.Liquid);
                            }
                        }
                    }

                    // Turn off movement for blue time slow
                    if (currentState == State.Liquid && characterSwitcher.currentCharacter == Characters.Blue)
                    {
                        // The blue liquid drop is held in place every frame while the button is
                        // held, during the slowed time that LiquidDown started.
                        movementDirection = 0f;
                    }

                    if (iceActive)
                    {
                        // Holding liquid while housed in ice pins the speed to 0. Update's ease
                        // brings it back after release.
                        MovementSpeed = 0f;
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }

        private void LiquidDown()
        {
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    // Destroy zap area every time when switching away from green body
                    if (characterSwitcher.currentCharacter == Characters.Green)
                    {
                        // Pressing liquid as the green character removes any freeze area left from
                        // playing blue.
                        DestroyTurboFreezeArea();
                    }

                    // Show zap area indicator when switching to blue body
                    if (characterSwitcher.currentCharacter == Characters.Blue)
                    {
                        // Any existing area is removed first. The indicator and the 0.3 time
                        // multiplier start only when the cooldown has ended, and LiquidUp later
                        // turns them into a new area.
                        DestroyTurboFreezeArea();

                        if (turboFreezeCooldown <= 0)
                        {
                            SpawnTurboFreezeAreaIndicator();
                            
                            TimeController.MultiplyTimeScale(0.3f);
                        }
                    }
                    if (characterSwitcher.currentCharacter == Characters.Red)
                    {
                        // For the red character, the liquid button triggers the dash. Dash checks
                        // its own cooldown and target.
                        Dash();
                    }
                    
                    // Toggle-based block activation
                    if (CurrentAbility == Ability.Ice)
                    {
                        // In toggle mode a press releases a held block or spawns a new one. In
                        // hold mode every press spawns, and LiquidUp releases.
                        if (iceToggle)
                        {
                            if (currentCatIce)
                            {
                                DeactivateIce();
                            }
                            else
                            {
                                ActivateIce();
                            }
                        }
                        else
                        {
                            ActivateIce();
                        }
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }

        private void LiquidUp()
        {
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    if (currentState == State.Liquid)
                    {
                        // The exit can be refused or deferred, for example under a low ceiling,
                        // leaving the cat liquid for now.
                        TurnInto(State.Normal);

                        // A held jump jumps right after reforming, except as blue. Jump still
                        // needs ground or the grace window and a state that is now normal.
                        if (Player.GetButton("Jump") && characterSwitcher.currentCharacter != Characters.Blue)
                        {
                            Jump();
                        }

                        // prevent spawning when characters are switched with hookshot between LiquidDown and LiquidUp
                        if (characterSwitcher.currentCharacter == Characters.Blue && turboFreezeCooldown <= 0)
                        {
                            // Releasing as blue restores the time scale, spawns the area at the
                            // drop (which also removes the indicator) and starts the 0.25 s
                            // cooldown.
                            TimeController.ResetTimeScale();
                            SpawnTurboFreezeArea();
                            turboFreezeCooldown = turboFreezeCooldownMax;
                        }
                    }

                    // Deactivate block for toggle-based mode
                    if (currentCatIce && CurrentAbility == Ability.Ice && !iceToggle)
                    {
                        // Hold mode only: releasing the button releases the block.
                        DeactivateIce();
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }

        private void ActionDown()
        {
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    switch (CurrentAbility)
                    {
                        case Ability.Ice:
                            break;
                        case Ability.Float:
                            // Float starts only from normal state and with more than 0.2 fuel.
                            if (currentState == State.Normal && FloatFuel > floatFuelActivationLimit)
                            {
                                TurnInto(State.Float);
                            }
                            break;
                        case Ability.PickUp:
                            if (pickupItemCarry.CarryingItem)
                            {
                                // The same button throws a carried item or picks one up.
                                pickupItemCarry.ThrowItem();
                            }
                            else
                            {
                                pickupItemCarry.PickupItem();
                            }
                            break;
                        case Ability.SwitchCharacter:
                            characterSwitcher.CycleToNextCharacter();
                            UsedGenericCharacterSwitch?.Invoke();
                            break;
                        case Ability.Companion:
                            // Pressing action with a companion present hands input back to it;
                            // without one, a new companion is spawned.
                            if (companion)
                            {
                                SwitchControlTarget(ControlTarget.Companion);
                            }
                            else
                            {
                                ActivateCompanion();
                            }
                            break;
                        case Ability.Light:
                            SpawnLight();
                            break;
                        case Ability.Hookshot:
                            SpawnHookshot();
                            break;
                    }
                    break;
                case ControlTarget.Companion:
                    // While the companion has input, action always returns control to the cat,
                    // whatever the ability.
                    SwitchControlTarget(ControlTarget.Player);
                    break;
            }
        }

        private void Action()
        {
            switch (currentControlTarget)
            {
                case ControlTarget.Player:
                    if (CurrentAbility == Ability.Light)
                    {
                        // Holding action with the Light ability keeps the cat in place, but only
                        // while a light was actually spawned.
                        ExtendLight();
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }
        
        private void ActionUp()
        {
            switch (currentControlTarget)
            {
                // Deactivate float state
                case ControlTarget.Player:
                    if (CurrentAbility == Ability.Float && currentState == State.Float)
                    {
                        // Ending float also resets the steering target to straight up, so the next
                        // float doesn't start tilted.
                        TurnInto(State.Normal);

                        floatForceTargetDirection = FloatForceDefaultDirection;
                    }

                    if (CurrentAbility == Ability.Light)
                    {
                        // Clears the light flag, which lets jumping, climbing and movement work
                        // again.
                        ReleaseLight();
                    }
                    break;
                case ControlTarget.Companion:
                    break;
            }
        }
        #endregion
        #region Dash
        private void DashCheck()
        {
            RaycastHit2D[] hits = new RaycastHit2D[0];
            
            // The visualizer shows the remaining cooldown and is destroyed on the first check
            // after the cooldown ends.
            if (dashCooldownVisualizer)
            {
                if (dashCooldown > 0)
                {
                    dashCooldownVisualizer.UpdateVisualization(dashCooldown, dashCooldownMax);
                }
                else
                {
                    Destroy(dashCooldownVisualizer.gameObject);
                }
            }
            
            // Exit if there's no parts
            try
            {
                // A radius-8 circle cast with zero distance finds everything overlapping the area.
                // The try/catch exits when there is no first part to cast from.
                hits = Physics2D.CircleCastAll(catPartManager.Parts[0].transform.position, 8f, Vector2.zero, 0f, dashLayerMask);
            }
            catch
            {
                return;
            }
            
            // Get dash targets
            List<Transform> dashTargets = new List<Transform>();
            
            foreach (RaycastHit2D hit in hits)
            {
                // Only colliders tagged "Dash Target" with a clear line of sight from the first
                // part are kept as candidates.
                if (hit.collider.tag == "Dash Target")
                {
                    if (Physics2D.LinecastAll(catPartManager.Parts[0].transform.position, hit.point, dashLOSCheckLayerMask).Length < 2)
                    {
                        dashTargets.Add(hit.collider.transform);
                    }
                }
            }
            
            // Find proper target
            if (dashTargets.Count == 0)
            {
                // With no visible target, the old target's line is cleared so no stale highlight
                // remains.
                if (currentDashTarget)
                {
                    currentDashTarget.ResetLine();
                    currentDashTarget = null;
                }
                
                return;
            }
            
            // The first candidate seeds the search, then any closer one replaces it; on equal
            // distance the earlier one stays.
            Transform bufferTarget = dashTargets[0];
            float bufferDistance = Vector2.Distance(catPartManager.Parts[0].transform.position, bufferTarget.position);

            // Pick the closest target if there are multiple targets to pick from
            if (dashTargets.Count > 1)
            {
                foreach (Transform target in dashTargets)
                {
                    float dist = Vector2.Distance(catPartManager.Parts[0].transform.position, target.position);

                    if (dist < bufferDistance)
                    {
                        bufferTarget = target;
                        bufferDistance = dist;
                    }
                }
            }
            
            // Set dash target
            if (currentDashTarget != bufferTarget.GetComponent<DashTarget>())
            {
                // The highlight line is redrawn only when the chosen target changes, so an
                // unchanged target keeps its line without redrawing.
                if (currentDashTarget)
                {
                    currentDashTarget.ResetLine();
                }

                currentDashTarget = bufferTarget.GetComponent<DashTarget>();
                currentDashTarget.DrawLineToTarget(catPartManager.Head.transform);
            }
        }

        internal void Dash()
        {
            // Red character
            if (CurrentAbility == Ability.SwitchCharacter)
            {
                // Don't allow if there's a cooldown
                if (dashCooldown > 0)
                {
                    return;
                }
                
                if (currentDashTarget)
                {
                    DashTowardsDashTarget(currentDashTarget);
                }
            }
        }

        private void DashTowardsDashTarget(DashTarget target)
        {
            StartCoroutine(DashTowardsTransform(target.transform, Vector2.zero));
        }
        
        /// <summary>
        /// Shared by the red-character dash and the hookshot. Control is off for the whole travel,
        /// and the parts are moved by setting their transforms directly with gravity off.
        /// </summary>
        private IEnumerator DashTowardsTransform(Transform targetTransform, Vector2 normal, bool doNotAdjust = false)
        {
            AllowControl = false;
            
            // Copy variables so they are set in stone and can't be changed
            Vector3 startCenterPosition = catPartManager.GetCatCenter();
            
            // Lists to use for traveling to parts
            List<Vector3> startingPositions = new List<Vector3>();
            // These copies are taken once, so changes to the part manager's list during travel
            // don't change which transforms are moved.
            List<Transform> partTransforms = new List<Transform>();
            List<Rigidbody2D> partRigidbodies = new List<Rigidbody2D>();
            catPartManager.Parts.ForEach(part => partTransforms.Add(part.transform));
            catPartManager.Parts.ForEach(part => partRigidbodies.Add(part.GetComponent<Rigidbody2D>()));

            // Copy positions of parts at the first frame that traveling started
            foreach (Transform partTransform in partTransforms)
            {
                // Every part gets the same offset from its own start, so the body keeps its shape
                // while it travels.
                startingPositions.Add(partTransform.position);
            }

            // Set gravity scale of all parts to zero
            foreach (Rigidbody2D partRigidbody in partRigidbodies)
            {
                partRigidbody.gravityScale = 0f;
            }

            bool transformLost = false;
            
            // Parts travel to mid-air position to give satisfying look
            Vector3 endPosition = targetTransform.position;

            endPosition = targetTransform.position;

            // A hookshot dash adjusts its end point unless the caller asked it not to.
            if (CurrentAbility == Ability.Hookshot && !doNotAdjust)
            {
                if (normal.magnitude == 0f)
                {
                    // Without a surface normal, the dash stops 1.5 units short along the approach
                    // line. For example, from (0, 0) to a target at (10, 0) it ends at (8.5, 0).
                    endPosition -= (endPosition - startCenterPosition).normalized * 1.5f;
                }
                else
                {
                    Vector3 fixedEndPosition = endPosition + (Vector3)(normal * 1f);
                    
                    RaycastHit2D raycast1 = Physics2D.Raycast(fixedEndPosition, Vector2.up, 1f, bottomRaycastLayerMask);
                    RaycastHit2D raycast2 = Physics2D.Raycast(fixedEndPosition, Vector2.down, 1f, bottomRaycastLayerMask);
                    RaycastHit2D raycast3 = Physics2D.Raycast(fixedEndPosition, Vector2.left, 1f, bottomRaycastLayerMask);
                    RaycastHit2D raycast4 = Physics2D.Raycast(fixedEndPosition, Vector2.right, 1f, bottomRaycastLayerMask);

                    // The end point is moved one unit out along the normal unless all four
                    // one-unit rays from there hit something. If they all hit, the original hook
                    // point is used.
                    if (!(raycast1 && raycast2 && raycast3 && raycast4))
                    {
                        endPosition = fixedEndPosition;
                    }
                }
            }
            
            // Travel parts to target position and set rotation to object rotation while travelling
            for (float i = 0f; i < 1f; i += Time.deltaTime * 80f / Vector2.Distance(startCenterPosition, endPosition))
            {
                // Each frame, progress grows by deltaTime × 80 / distance, so travel runs at about
                // 80 units per second. For 8 units at 60 fps the step is about 0.167, which is six
                // frames. A zero distance gives an infinite step, so the body runs once.
                for (int j = 0; j < partTransforms.Count; j++)
                {
                    try
                    {
                        Vector3 pos = Vector3.Lerp(startingPositions[j], endPosition - startCenterPosition + startingPositions[j], i);
                        
                        partTransforms[j].position = pos;
                    }
                    catch
                    {
                        // A destroyed part throws here, and the break skips the remaining parts
                        // for that frame only.
                        break;
                    }
                }

                yield return new WaitForEndOfFrame();

                // If the target object disappears, for example when the hookshot is destroyed,
                // travel stops where it is and the end boost is skipped.
                if (!targetTransform)
                {
                    transformLost = true;
                    break;
                }
            }
            
            // Move parts to end position
            for (int i = 0; i < partTransforms.Count; i++)
            {
                try
                {
                    // Snaps every part to the exact end offset, covering the last partial step of
                    // the loop.
                    partTransforms[i].position = endPosition - startCenterPosition + startingPositions[i];
                }
                catch
                {
                    break;
                }
            }

            // Give a little boost at the end
            if (!transformLost)
            {
                foreach (Rigidbody2D partRigidbody in partRigidbodies)
                {
                    if (partRigidbody)
                    {
                        // Every part gets the same upward velocity of 32 at arrival, replacing its
                        // existing velocity.
                        partRigidbody.velocity = new Vector2(0f, dashForce);
                    }
                }
            }

            // Reset gravity scale of parts
            for (int i = 0; i < partRigidbodies.Count; i++)
            {
                if (partRigidbodies[i])
                {
                    // Gravity goes back to the normal configuration's value, whatever state the
                    // cat is now in.
                    partRigidbodies[i].gravityScale = normalStateConfiguration.gravity;
                }
            }

            oneShotAudioSource.pitch = 1f;
            oneShotAudioSource.PlayOneShot(hookshotClip);
            
            // Destroy hookshot
            if (currentHookshot)
            {
                // Any hookshot is destroyed here, including after a red-character dash.
                Destroy(currentHookshot);
            }

            // Restore movement
            if (!AbilityRing.AnimationPlaying)
            {
                // Control stays off while the ability ring animation plays, leaving its return to
                // other code.
                AllowControl = true;
            }
            
            // Spawn cooldown visualizer and start cooldown
            if (CurrentAbility == Ability.SwitchCharacter)
            {
                // The cooldown and its display apply only to the character-switching ability, so
                // hookshot dashes have no cooldown.
                dashCooldown = dashCooldownMax;
                     
                dashCooldownVisualizer = Instantiate(dashCooldownVisualizerPrefab).GetComponent<DashCooldownVisualizer>();
                dashCooldownVisualizer.catPartManager = catPartManager;
            }
        }
        #endregion
        #region Turbo Freeze
        private void SpawnTurboFreezeArea()
        {
            // The indicator is replaced by the real area at the cat's current center.
            DestroyTurboFreezeAreaIndicator();
            
            turboFreezeArea = Instantiate(turboFreezeAreaPrefab, catPartManager.GetCatCenter(), Quaternion.identity);
            turboFreezeArea.GetComponent<TurboFreezeArea>().catPartManager = catPartManager;

            TurboFreezeAreaSpawnEndAction?.Invoke();
        }

        private void DestroyTurboFreezeArea()
        {
            if (turboFreezeArea)
            {
                // The area is asked to remove itself through DestroyArea rather than being
                // destroyed directly here.
                turboFreezeArea.GetComponent<TurboFreezeArea>().DestroyArea();
                
                TurboFreezeAreaDespawnAction?.Invoke();
            }
        }

        private void SpawnTurboFreezeAreaIndicator()
        {
            turboFreezeAreaIndicator = Instantiate(turboFreezeAreaIndicatorPrefab, catPartManager.GetCatCenter(), Quaternion.identity);
            TurboFreezeAreaSpawnStartAction?.Invoke();
        }

        private void DestroyTurboFreezeAreaIndicator()
        {
            if (turboFreezeAreaIndicator)
            {
                Destroy(turboFreezeAreaIndicator);
            }
        }
        #endregion
        #region Companion
        private void ToggleCompanion()
        {
            if (!companion)
            {
                ActivateCompanion();
            }
            else
            {
                DeactivateCompanion();
            }
        }
        private void ActivateCompanion()
        {
            // One companion at a time. The lock also rejects activation while a spawn or removal
            // animation is running.
            if (companion || companionLock) return;
            
            companionLock = true;
            // The return check is disabled so the companion isn't reabsorbed at once while it
            // appears next to the cat.
            canAcceptCompanionBack = false;
            companionActivationTime = Time.time;
            
            // Spawned one unit above the first part and parented to this object. Companion sits on
            // a child of the prefab, which is why removal destroys companion.transform.parent.
            companion = Instantiate(companionPrefab, catPartManager.Parts[0].transform.position + Vector3.up, Quaternion.identity, transform).GetComponentInChildren<Companion>();
            // Frozen during the grow-in so physics doesn't move it while it is still scaling up
            // from zero.
            companion.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
            
            // Input switches to the companion at once, which also releases liquid on the cat
            // through LiquidUp.
            SwitchControlTarget(ControlTarget.Companion);

            StartCoroutine(ActivateCompanionCoroutine());
        }

        private IEnumerator ActivateCompanionCoroutine()
        {
            Vector3 endScale = companion.transform.localScale;
            companion.transform.localScale = Vector3.zero;
            // The step is deltaTime × 10, so the grow-in takes about 0.1 s. It stops early if the
            // companion is destroyed.
            for (float i = 0f; i < 1f; i += Time.deltaTime * 10f)
            {
                if (!companion)
                {
                    break;
                }

                companion.transform.localScale = Vector3.Lerp(Vector3.zero, endScale, i);
                // The camera's rotation is reset to upright every frame of the grow-in.
                companion.virtualCamera.transform.rotation = Quaternion.identity;
                yield return new WaitForEndOfFrame();
            }

            // The final scale is set and finalizing runs only if the companion survived the
            // animation.
            if (companion)
            {
                companion.transform.localScale = endScale;
                ActivateCompanionFinalize();   
            }
        }

        private void ActivateCompanionFinalize()
        {
            // Physics resumes only after the grow-in, then the lock is released and the wait for
            // the return range starts.
            companion.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
            CompanionToggeledAction?.Invoke(true);
            companionLock = false;
            
            StartCoroutine(WaitForCompanionToLeaveReturnRange());
        }

        private IEnumerator WaitForCompanionToLeaveReturnRange()
        {
            // The center is captured once, so the check is against the spawn point, not the cat's
            // later position.
            Vector3 checkCenterPosition = catPartManager.Parts[0].transform.position;
            
            while (!canAcceptCompanionBack)
            {
                // Reabsorbing is allowed once nothing on the return mask is within 2 units of the
                // spawn point, or once 1.5 s have passed since activation.
                if (Physics2D.CircleCastAll(checkCenterPosition, 2f, Vector2.zero, 1f, companionReturnCheckLayerMask).Length == 0)
                {
                    canAcceptCompanionBack = true;
                }

                if (Time.time - companionActivationTime > 1.5f)
                {
                    canAcceptCompanionBack = true;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
        
        internal void DeactivateCompanion(bool instant = false)
        {
            if (!companion) return;
            
            // Instant removal skips the animation and ignores the lock. The animated path needs a
            // returnable companion and no running animation.
            if (instant)
            {
                DeactivateCompanionFinalize();
            }
            else
            {
                if (canAcceptCompanionBack && !companionLock)
                {
                    companionLock = true;
                    StartCoroutine(DeactivateCompanionCoroutine());
                }
            }
        }

        internal void DeactivateCompanionWhenStuckInsideGeometry()
        {
            if (!companion) return;
            
            // If an animation already holds the lock, the companion is removed at once. Otherwise
            // the return animation starts even if the return range has not been cleared yet.
            if (companionLock)
            {
                DeactivateCompanionFinalize();
            }
            else
            {
                StartCoroutine(DeactivateCompanionCoroutine());
            }
        }

        private IEnumerator DeactivateCompanionCoroutine()
        {
            // Camera follow goes back to the cat head before the shrink starts.
            FollowPlayer.followPlayerHead = true;
            companion.virtualCamera.enabled = false;
            companion.enabled = false;
            // The companion's physics components are removed so it can't collide or fall while it
            // flies back.
            Destroy(companion.GetComponent<Rigidbody2D>());
            Destroy(companion.GetComponent<BoxCollider2D>());
            companion.virtualCamera.transform.rotation = Quaternion.identity;
            
            Vector3 startingScale = companion.transform.localScale;
            Vector3 startingPosition = companion.transform.position;
            // The end point is captured once; the companion flies to where the first part was when
            // the return started.
            Vector3 endPosition = catPartManager.Parts[0].transform.position;
            
            // Position and scale are eased together over about 0.1 s, with a step of deltaTime ×
            // 10 per frame.
            for (float i = 0f; i < 1f; i += Time.deltaTime * 10f)
            {
                if (!companion)
                {
                    break;
                }
                
                companion.transform.position = Vector3.Lerp(startingPosition, endPosition, i);
                companion.transform.localScale = Vector3.Lerp(startingScale, Vector3.zero, i);
                
                yield return new WaitForEndOfFrame();
            }

            companion.transform.localScale = Vector3.zero;
            // Kill companion so they go away for rest of current life
            companion.Health = 1f;
            
            DeactivateCompanionFinalize();
        }

        private void DeactivateCompanionFinalize()
        {
            // Move to player
            SwitchControlTarget(ControlTarget.Player);

            Destroy(companion.transform.parent.gameObject);
            // Clearing the field lets Update, Move and ActionDown see at once that there is no
            // companion.
            companion = null;
            
            CompanionToggeledAction?.Invoke(false);

            // Released last, so a new activation can't start until this removal is fully done.
            companionLock = false;
        }
        #endregion
        #region Light
        private void SpawnLight()
        {
            // A light is spawned only when ground lies within 1 unit below the cat center.
            RaycastHit2D groundedHit = Physics2D.Raycast(catPartManager.GetCatCenter(), Vector2.down, 1f, bottomRaycastLayerMask);
            if (groundedHit)
            {
                CatLight catLight = Instantiate(catLightPrefab, catPartManager.GetCatCenter(), Quaternion.identity).GetComponent<CatLight>();
                // The light receives the input player and part manager. This component only keeps
                // the active flag.
                catLight.player = Player;
                catLight.catPartManager = catPartManager;
                
                catLightActive = true;
            }
        }

        private void ExtendLight()
        {
            if (catLightActive)
            {
                MovementSpeed = 0f;
            }
        }

        private void ReleaseLight()
        {
            catLightActive = false;
        }
        #endregion
        // Switch which character receives movement input
        private void SwitchControlTarget(ControlTarget newControlTarget)
        {
            switch (newControlTarget)
            {
                case ControlTarget.Player:
                    // Switching back to the cat makes the camera follow its head and turns off the
                    // companion's camera if one exists.
                    FollowPlayer.followPlayerHead = true;

                    if (companion)
                    {
                        companion.virtualCamera.enabled = false;
                    }
                    break;
                case ControlTarget.Companion:
                    // LiquidUp runs while the cat still has input, so it can still end the liquid
                    // state and release held ice.
                    LiquidUp();
                    FollowPlayer.followPlayerHead = false;
                    // Requires an existing companion, since its camera is enabled without a null
                    // check.
                    companion.virtualCamera.enabled = true;
                    break;
            }

            // The field and the event change after the camera, so listeners see the final camera
            // setup.
            currentControlTarget = newControlTarget;
            ControlTargetChangedAction?.Invoke(newControlTarget);
        }
        #region Ice
        public bool IsCatIceActive()
        {
            // Reports whether the cat is housed in a block right now. Released blocks are not
            // counted.
            return currentCatIce != null;
        }

        public GameObject GetActiveCatIce()
        {
            return currentCatIce;
        }

        private void ActivateIce()
        {
            // Exit function right away if cat is dying
            if (catHealth.Dying)
            {
                // A dying cat can't spawn ice, and no fail sound is played.
                return;
            }
            
            // Check if cat can spawn ice - if not, play a "failed" sound effect and exit the function
            if (iceSpawnCooldown > 0)
            {
                // During the cooldown a press plays the fail sound instead of spawning.
                oneShotAudioSource.pitch = 1f;
                oneShotAudioSource.PlayOneShot(iceSpawnFailClip);
                
                return;
            }
            
            // Make sure there's no geometry to the top left and bottom, top, left, and/or right of the spot to spawn ice in
            Vector3 iceSpawnPosition = catPartManager.GetCatCenter();

            // The block size comes from the scale of the prefab's first child, not from a
            // collider.
            Vector2 idealIceBlockSize = new Vector2(catIcePrefab.transform.GetChild(0).localScale.x, catIcePrefab.transform.GetChild(0).localScale.y);

            // A box the size of the block is cast down by half its height plus 0.25. On a hit, the
            // block's bottom sits on the hit point: with a height of 1 and ground at y = 0, the
            // center goes to 0.5.
            RaycastHit2D boxCastHit = Physics2D.BoxCast(iceSpawnPosition, idealIceBlockSize, 0f, Vector2.down, idealIceBlockSize.y / 2f + .25f, catIcePrefabSpawnCheckLayerMask);

            if (boxCastHit)
            {
                iceSpawnPosition.y = boxCastHit.point.y + idealIceBlockSize.y / 2f;

                // Over spikes the block is raised a further 0.5 units.
                if (boxCastHit.transform.name.Contains("Spike"))
                {
                    iceSpawnPosition.y += 0.5f;
                }
            }
            
            // If a ceiling is within half the height plus 0.5 above, the block is pushed down so
            // its top touches the ceiling.
            RaycastHit2D upwardRaycastHit = Physics2D.Raycast(iceSpawnPosition, Vector2.up, idealIceBlockSize.y / 2f + .5f, catIcePrefabSpawnCheckLayerMask);

            if (upwardRaycastHit)
            {
                iceSpawnPosition.y = upwardRaycastHit.point.y - idealIceBlockSize.y / 2f;
            }

            // Rays of half the width plus 0.25 test for walls on each side of the adjusted spot.
            RaycastHit2D leftRaycastHit = Physics2D.Raycast(iceSpawnPosition, Vector2.left, idealIceBlockSize.x / 2f + .25f, catIcePrefabSpawnCheckLayerMask);
            RaycastHit2D rightRaycastHit = Physics2D.Raycast(iceSpawnPosition, Vector2.right, idealIceBlockSize.x / 2f + .25f, catIcePrefabSpawnCheckLayerMask);
            
            // To prevent softlocks, check to make sure there actually is any space left horizontally
            if (boxCastHit && upwardRaycastHit || leftRaycastHit && rightRaycastHit)
            {
                // Spawning fails when the spot is pinched vertically (floor and ceiling hit) or
                // horizontally (both walls hit), so the cat isn't sealed into a gap.
                oneShotAudioSource.pitch = 1f;
                oneShotAudioSource.PlayOneShot(iceSpawnFailClip);
                
                return;
            }

            // Both axes of the side-check box shrink by the same amount, width minus 0.5. A 1.5 ×
            // 1.5 block is tested with a 0.5 × 0.5 box.
            float sizeDifference = idealIceBlockSize.x - 0.5f;
            
            RaycastHit2D horizontalLeftCheck = Physics2D.BoxCast(iceSpawnPosition, idealIceBlockSize - new Vector2(sizeDifference, sizeDifference), 0f, Vector2.left, idealIceBlockSize.x / 2f + .25f, catIcePrefabSpawnCheckLayerMask);
            RaycastHit2D horizontalRightCheck = Physics2D.BoxCast(iceSpawnPosition, idealIceBlockSize - new Vector2(sizeDifference, sizeDifference), 0f, Vector2.right, idealIceBlockSize.x / 2f + .25f, catIcePrefabSpawnCheckLayerMask);
            
            // The block is pushed off a wall on the left. The right check runs after it, so if
            // both walls hit, the right-hand position wins.
            if (horizontalLeftCheck)
            {
                iceSpawnPosition.x = horizontalLeftCheck.point.x + idealIceBlockSize.x / 2f;
            }
            
            if (horizontalRightCheck)
            {
                iceSpawnPosition.x = horizontalRightCheck.point.x - idealIceBlockSize.x / 2f;
            }

            // Destroy previous cat ice to replace with new one if the limit has been reached
            if (previousCatIce.Count >= maxCatIceAmount)
            {
                // The oldest released block is removed from the list even if it was already
                // destroyed elsewhere, so the list never keeps dead entries at the front.
                if (previousCatIce[0])
                {
                    previousCatIce[0].GetComponent<IceBlock>().Destroy();
                }
                
                previousCatIce.RemoveAt(0);
                previousCatIce.TrimExcess();
            }

            currentCatIce = Instantiate(catIcePrefab, iceSpawnPosition, Quaternion.identity);
            // The block is given the cat and a start direction, and the cat subscribes to its
            // destruction.
            currentCatIce.GetComponent<IceBlock>().cat = gameObject;
            // The direction is 0 when the stick target is about 0; otherwise it is the sign of the
            // eased direction. A target of 1 with an eased value of 0.3 gives 1.
            currentCatIce.GetComponent<IceBlock>().movementDirection = Mathf.Approximately(targetMovementDirection, 0f) ? 0 : movementDirection > 0 ? 1 : -1;
            currentCatIce.GetComponent<IceBlock>().iceBlockDestroyedAction += IceDestroyed;
            
            // The cat collapses to one frozen, hidden part at the block. LateUpdate then keeps
            // that part on the block every frame.
            catPartManager.GenerateParts(1, iceSpawnPosition);
            catPartManager.SetPartFreeze(true);
            
            catPartManager.MoveCat(iceSpawnPosition);
            
            catPartManager.HideCat();
            
            iceActive = true;
        }

        internal void DeactivateIce(bool catDestroyed = false)
        {
            // A destroyed cat skips showing, unfreezing and rebuilding, and only releases the
            // block below.
            if (!catDestroyed)
            {
                // Get cat back
                catPartManager.ShowCat();
                
                catPartManager.SetPartFreeze(false);

                // Drop into liquid form
                TurnInto(State.Liquid);
                // Passing through liquid rebuilds a full normal body from the single hidden part.
                TurnInto(State.Normal);
                
                // The small impulse and 0.1-unit nudge move the first part off its frozen
                // position.
                catPartManager.PartRigidbodies[0].AddForce(new Vector2(0f, 0.2f), ForceMode2D.Impulse);
                catPartManager.Parts[0].transform.Translate(new Vector3(0, -0.1f, 0));
            }

            // Destroy at the end (in case it was deleted in the super weird instance where the cat was destroyed while calling DeactivateIce() is called)
            if (currentCatIce)
            {
                IceBlock iceBlock = currentCatIce.GetComponent<IceBlock>();
                
                Vector3 amount = new Vector3(0, iceBlock.Size.y + 0.75f);
                // The cat is placed height + 0.75 above the block, or the same distance below if
                // something is within half the height plus 1.5 above it. A block of height 1 gives
                // +1.75 or -1.75.
                if (Physics2D.Raycast(currentCatIce.transform.position, Vector2.up, iceBlock.Size.y / 2f + 1.5f, catIcePrefabSpawnCheckLayerMask))
                {
                    amount = -amount;
                }
                
                catPartManager.MoveCat(currentCatIce.transform.position + amount);

                iceBlock.SwitchToIdle();
                // Unsubscribing first means that later destruction of the released block doesn't
                // call IceDestroyed.
                iceBlock.iceBlockDestroyedAction -= IceDestroyed;

                // Zeroing the grace timer stops a jump from midair right after leaving the block.
                jumpForgivenessTimer = 0;
                previousCatIce.Add(currentCatIce);
                currentCatIce = null;
                
                // Every release starts the 0.35 s spawn cooldown; IceDestroyed may raise it
                // afterwards.
                iceSpawnCooldown = iceSpawnCooldownMax;
                
                // When the cat itself is gone, the block is destroyed too instead of staying
                // behind idle.
                if (catDestroyed)
                {
                    iceBlock.Destroy();
                }
            }
            
            iceActive = false;
        }

        /// <summary>
        /// Called by the housed block's destruction event. The cat is released first, then bounced
        /// upward.
        /// </summary>
        private void IceDestroyed()
        {
            // Make cat get out of ice block
            DeactivateIce();

            // Increase cast block spawn cooldown if needed
            if (Time.time - timeOfLastIceBreak < 1f)
            {
                // Two breaks within 1 s raise the cooldown to 1.05 s, replacing the 0.35 s that
                // DeactivateIce just set.
                iceSpawnCooldown = iceSpawnCooldownMax * 3f;
            }
            
            // Add vertical boost on all parts
            foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
            {
                // The bounce is 0.75 of a jump: 18 × modifier, replacing the vertical velocity.
                partRigidbody.velocity = new Vector2(partRigidbody.velocity.x, jumpForce * .75f * timeScaleModifier);
            }

            timeOfLastIceBreak = Time.time;
        }
        #endregion
        #region Hookshot
        private void SpawnHookshot()
        {
            // Stop if input isn't allowed
            if (!AllowControl)
            {
                // The same guards apply as elsewhere: input allowed, no hookshot out, normal state
                // and not dying.
                return;
            }
            
            // Don't allow if hookshot already exists or is in liquid state
            if (currentHookshot || CurrentState != State.Normal)
            {
                return;
            }
            
            // Don't allow if cat is in the middle of dying
            if (catHealth.Dying)
            {
                return;
            }

            GameObject hookshotInstance = Instantiate(catHookshotPrefab, catPartManager.GetCatCenter(), Quaternion.identity);
            
            // Set position of hookshot instance
            if (lastNonZeroMovementDirection >= 0f)
            {
                // A last facing of zero counts as right. The hookshot spawns 1.25 units to the
                // facing side and 0.2 units up, rotated -90° for right and 90° for left.
                hookshotInstance.transform.position += new Vector3(hookshotSpawnDistance, 0.2f);
                hookshotInstance.transform.eulerAngles = new Vector3(0f, 0f, -90f);
            }
            else
            {
                hookshotInstance.transform.position += new Vector3(-hookshotSpawnDistance, 0.2f);
                hookshotInstance.transform.eulerAngles = new Vector3(0f, 0f, 90f);
            }
            
            // Set up values in component
            hookshotInstance.GetComponent<Hookshot>().ownerControls = this;
            hookshotInstance.GetComponent<Hookshot>().ownerPartManager = catPartManager;
            hookshotInstance.GetComponent<Hookshot>().ownerCollision = catCollision;

            currentHookshot = hookshotInstance;
        }

        public void HookshotDash(Vector2 normal, bool doNotAdjust = false)
        {
            // Needs an existing hookshot. The normal and flag are passed on to
            // DashTowardsTransform's end-point adjustment.
            StartCoroutine(DashTowardsTransform(currentHookshot.transform, normal, doNotAdjust));
        }
        #endregion
        private void OnCharacterSwitch(Characters lastCharacter, Characters currentCharacter)
        {
            // Any pending freeze indicator is dropped on every switch.
            DestroyTurboFreezeAreaIndicator();

            if (currentCharacter == Characters.Default)
            {
                // Returning to the default character re-applies the room's progression colors.
                CheckForProgressionColors();
            }

            // Turn back into normal state if cat is currently in liquid state
            if (currentCharacter != Characters.Default && currentState == State.Liquid)
            {
                // Switching to a non-default character ends liquid; the exit may be deferred if
                // there is no head room.
                TurnInto(State.Normal);
            }

            // If player switches away from blue while jumping, cut the jump short a bit
            if (lastCharacter == Characters.Blue && jumping)
            {
                // Leaving blue mid-jump cuts upward speed to a third, for example 12 to 4. Falling
                // parts are left unchanged.
                foreach (Rigidbody2D partRigidbody in catPartManager.PartRigidbodies)
                {
                    if (partRigidbody.velocity.y > 0)
                    {
                        partRigidbody.velocity = new Vector2(partRigidbody.velocity.x, partRigidbody.velocity.y / 3f);
                    }
                }
            }
            
            // Cooldown visualizer for red
            if (currentCharacter != Characters.Red && dashCooldownVisualizer)
            {
                Destroy(dashCooldownVisualizer.gameObject);
            }

            if (currentCharacter == Characters.Red)
            {
                // Switching back to red while the cooldown is still running restores its display.
                if (!dashCooldownVisualizer && dashCooldown > 0)
                {
                    dashCooldownVisualizer = Instantiate(dashCooldownVisualizerPrefab).GetComponent<DashCooldownVisualizer>();
                    dashCooldownVisualizer.catPartManager = catPartManager;
                }
            }
            
            // Check for dash targets
            if (lastCharacter == Characters.Red)
            {
                // Leaving red clears the target highlight, because DashCheck only runs for red.
                if (currentDashTarget)
                {
                    currentDashTarget.ResetLine();
                    currentDashTarget = null;
                }
            }
        }

        // Mainly used to release hold on movement buttons when entering pipes
        public void OnPipeEnter()
        {
            // Zeroes both the target and the eased direction so no input carries over, and points
            // float steering back to straight up, matching the default.
            targetMovementDirection = 0f;
            movementDirection = 0f;
            floatForceTargetDirection = -90f;
            floatForceDirection = -90f;
        }

        // Guide arrow
        private void UpdateGuideArrow()
        {
            // Without a head there is nothing to point from, so the arrow is removed.
            if (!catPartManager.Head)
            {
                DestroyGuideArrow();
                return;
            }
            
            // The arrow exists only for PickUp or Hookshot in normal state and is created on
            // demand as a child of this object.
            if ((CurrentAbility == Ability.PickUp || CurrentAbility == Ability.Hookshot) && CurrentState == State.Normal)
            {
                if (!directionGuideArrow)
                {
                    directionGuideArrow = Instantiate(directionGuideArrowPrefab, transform);
                }
            }
            else
            {
                DestroyGuideArrow();
                return;
            }

            if (directionGuideArrow)
            {
                if ((CurrentAbility == Ability.PickUp && !GetComponent<PickupItemCarry>().CarryingItem) || (CurrentAbility == Ability.Hookshot && currentHookshot))
                {
                    // Zero scale hides the arrow without destroying it: while nothing is carried
                    // with PickUp, or while a hookshot is already out.
                    directionGuideArrow.transform.localScale = Vector3.zero;
                    return;
                }
            }

            if (directionGuideArrow)
            {
                directionGuideArrow.transform.position = catPartManager.GetCatCenter();

                switch (CurrentAbility)
                {
                    case Ability.PickUp:
                        // With PickUp, the arrow scales with the eased direction and flips on x. A
                        // direction of -0.5 gives (-0.5, 0.5, 0.5), and the arrow shrinks to
                        // nothing as movement eases to 0.
                        directionGuideArrow.transform.localScale = new Vector3(movementDirection, Mathf.Abs(movementDirection), Mathf.Abs(movementDirection));
                        break;
                    case Ability.Hookshot:
                        // With Hookshot, the arrow is full size. Facing left flips both x and y,
                        // which matches a 180° rotation.
                        directionGuideArrow.transform.localScale = new Vector3((lastNonZeroMovementDirection > 0f) ? 1 : -1, (lastNonZeroMovementDirection > 0f) ? 1 : -1, 1f);
                        break;
                }
            }
        }

        public void DestroyGuideArrow()
        {
            // Public so other code can remove the arrow. It is recreated on the next update if the
            // ability and state still call for it.
            if (directionGuideArrow)
            {
                Destroy(directionGuideArrow);
            }
        }
        
        // Progression color stuff
        private void CheckForProgressionColors()
        {
            // Sets the liquid color in the configuration and in both materials, so the current
            // drop and later liquid entries match. The normal-state color is left to the part
            // manager call at the end.
            if (RSSystem.RoomSettings.CurrentRoomSettings.blueLiquid)
            {
                liquidStateConfiguration.color = new Color(.1551f, .3268f, .7f, 1f);
                liquidParticleMaterial.color = new Color(.1551f, .3268f, .7f, 1f);
                liquidTrailMaterial.color = new Color(.1551f, .3268f, .7f, 1f);
            }
            else
            {
                liquidStateConfiguration.color = Color.white;
                liquidParticleMaterial.color = Color.white;
                liquidTrailMaterial.color = Color.white;
            }

            // The damage flash is red in rooms that enable it and clear otherwise.
            if (RSSystem.RoomSettings.CurrentRoomSettings.redDamageFlash)
            {
                damageFlashColor = Color.red;
            }
            else
            {
                damageFlashColor = Color.clear;
            }
            
            catPartManager.CheckForProgressionColors();
        }
        #endregion
    }
}
