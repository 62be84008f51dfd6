/*
 * Builds and runs a soft-body cat made of a ring of physics parts, plus its face and tail feature
 * objects and one particle effect that follows it. To spawn, SpawnCat picks a position (the
 * checkpoint, a spawnpoint matching an NPC's color, the level spawnpoint, or the current
 * position), and a coroutine tears down the old cat, chains new parts with DistanceJoint2D,
 * switches to the Normal state, unfreezes and shows it. Each frame, Update averages the part
 * positions to place the features, and EffectLoop swaps liquid or climbing effects. Awake
 * subscribes to map, room-settings, editor-mode and settings events, and OnDestroy removes them.
 * GetCatCenter caches its result until LateUpdate clears it, and the frozen flag is carried into
 * newly generated parts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cat
{
    /// <summary>
    /// Needs CatControls, CatCollision and CatHealth on the same GameObject, because Awake fetches
    /// them and later code uses them without null checks.
    /// </summary>
    public class CatPartManager : MonoBehaviour
    {
        /// <summary>
        /// GenerateParts refuses any count below this, so a successful generation always leaves
        /// Parts[0] to become the Head.
        /// </summary>
        private static int minimumPartAmount = 1;

        private CatControls catControls;
        private CatCollision catCollision;
        private CatHealth catHealth;

        /// <summary>
        /// Each instance is expected to have a SpriteRenderer on its first child, plus a
        /// Rigidbody2D, DistanceJoint2D and CatPart on the root, because GeneratePart,
        /// DeleteAllParts and the ring-linking code fetch these without checks.
        /// </summary>
        [SerializeField]
        private GameObject partPrefab;

        /// <summary>
        /// Used for part sprites when metaballs are on. CheckMetaballStatus also copies its texture
        /// into liquidMaterial and climbingEffectMaterial.
        /// </summary>
        [SerializeField]
        private Sprite regularPartTexture;

        [SerializeField]
        private Sprite noMetaballsPartTexture;

        /// <summary>
        /// Features instantiated in the Normal state are read by index: children 0-2 are the face
        /// and 3-5 the ears in SetCatFeatureVisibility, and the root's ExpressionManager is read in
        /// GenerateFeatures.
        /// </summary>
        [SerializeField]
        internal GameObject normalFeaturesPrefab;

        [SerializeField]
        internal GameObject normalSecondaryFeaturesPrefab;

        [SerializeField]
        internal GameObject redNormalFeaturesPrefab;

        [SerializeField]
        internal GameObject greenNormalFeaturesPrefab;

        [SerializeField]
        internal GameObject blueNormalFeaturesPrefab;

        /// <summary>
        /// CheckForProgressionColors recolors children 0-2 of this prefab asset itself, so the tint
        /// reaches liquid faces instantiated afterwards.
        /// </summary>
        [SerializeField]
        internal GameObject liquidFeaturesPrefab;

        [SerializeField]
        internal GameObject liquidSecondaryFeaturesPrefab;

        [SerializeField]
        private GameObject floatFeaturesPrefab;

        /// <summary>
        /// Also used as the secondary features of the Liquid state, not only the Float state.
        /// </summary>
        [SerializeField]
        private GameObject floatSecondaryFeaturesPrefab;

        /// <summary>
        /// The metaball camera and plane are active only while the metaball setting is on.
        /// CheckMetaballStatus toggles both.
        /// </summary>
        [SerializeField]
        private GameObject metaballCamera;

        [SerializeField]
        private GameObject metaballPlane;

        [SerializeField]
        private Material liquidMaterial;

        /// <summary>
        /// These hold the live feature instances. GenerateFeatures destroys and recreates them,
        /// DestroyCat destroys them, and Update moves them every frame.
        /// </summary>
        private GameObject features;
        private GameObject secondaryFeatures;
        /// <summary>
        /// This is the single particle effect following the cat. It is instantiated without a
        /// parent, so OnDestroy and DestroyCurrentEffect must clean it up separately.
        /// </summary>
        private GameObject currentEffect;

        /// <summary>
        /// These prefabs' child SpriteRenderers are enabled only when metaballs are off, and their
        /// tint depends on room progression.
        /// </summary>
        [SerializeField]
        public GameObject liquidIdleEffect;

        [SerializeField]
        public GameObject liquidActiveEffect;

        [SerializeField]
        private GameObject climbingEffect;

        [SerializeField]
        private Material climbingEffectMaterial;

        /// <summary>
        /// This is an angle in radians fed to cos and sin to swing the features around the cat
        /// center. It advances only while the player cat touches ground or a wall, and SpawnCat
        /// randomizes it.
        /// </summary>
        private float featuresMovingAnimationProgress;
        private Vector3 partSpriteNormalScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Update sets this on about one frame in three while climbing. The next EffectLoop call
        /// consumes it and spawns a climbing effect.
        /// </summary>
        private bool spawnClimbingParticles;

        /// <summary>
        /// The lambda is kept in a field so OnDestroy can unsubscribe the same delegate instance. A
        /// new lambda there would not match and would stay subscribed.
        /// </summary>
        private System.Action<string> polyMapLoadedHandler;

        /// <summary>
        /// LerpTowardsNormalPartScale eases this back toward partSpriteNormalScale every frame, so
        /// any change to it fades out.
        /// </summary>
        internal Vector3 PartSpriteTargetScale { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Parts and PartRigidbodies are parallel lists. GeneratePart adds to both at the same
        /// index, DeleteAllParts clears both, and ShowCat and GenerateParts index both with the
        /// same i.
        /// </summary>
        internal List<GameObject> Parts { get; private set; } = new List<GameObject>();
        internal List<Rigidbody2D> PartRigidbodies { get; private set; } = new List<Rigidbody2D>();
        public GameObject Features { get => features; }
        public GameObject SecondaryFeatures { get => secondaryFeatures; }
        internal GameObject CurrentEffect { get => currentEffect; }
        /// <summary>
        /// This is the first generated part. Non-Normal features sit on it, and EffectLoop and
        /// GenerateFeatures do nothing useful without it.
        /// </summary>
        internal GameObject Head { get; private set; }

        public bool CheckpointPassed { get; set; }
        /// <summary>
        /// When true, every part's Rigidbody2D.simulated is false. GeneratePart syncs new parts to
        /// this flag.
        /// </summary>
        public bool PartsFrozen { get; private set; }
        public bool Hidden { get; private set; }

        /// <summary>
        /// A non-null value marks an NPC cat. It changes the spawnpoint search, part layers, liquid
        /// tints, how hiding works, and whether climbing effects appear.
        /// </summary>
        internal NPCPathfinder npcPathfinder;

        /// <summary>
        /// GetCatCenter fills the cache on its first call in a frame and LateUpdate clears it, so
        /// every later call in the same frame returns that first value.
        /// </summary>
        private bool catCenterCached;
        private Vector3 cachedCatCenter;

        /// <summary>
        /// Each value names a group of sprite renderers toggled by SetCatFeatureVisibility.
        /// </summary>
        public enum CatFeature
        {
            Face,
            Ears,
            Tail
        }

        void Awake()
        {
            catControls = GetComponent<CatControls>();
            catCollision = GetComponent<CatCollision>();
            catHealth = GetComponent<CatHealth>();

            PartSpriteTargetScale = partSpriteNormalScale;
            npcPathfinder = GetComponent<NPCPathfinder>();

            // If this is the player's cat
            if (npcPathfinder == null)
            {
                // Do these only for the main cat
                PolyMap.MapManager.PolyMapLoadedImmediateAction += OnPolyMapLoad;
                // Discards the map name argument so SpawnCat's parameterless overload can be
                // subscribed.
                polyMapLoadedHandler = (string _) => SpawnCat();
                PolyMap.MapManager.PolyMapLoadedAction += polyMapLoadedHandler;
                // Only the player cat subscribes, so the progression tint is applied once per
                // room-settings load rather than once per cat.
                RSSystem.RoomSettings.RoomSettingsLoadedAction += CheckForProgressionColors;
            }

            // Do these for all cats
            RoomEditor.PlayModeActivatedAction += SpawnCat;
            // Entering edit mode removes the cat and clears checkpoint progress; entering play
            // mode respawns it through SpawnCat.
            RoomEditor.EditModeActivatedAction += DestroyCat;
            RoomEditor.EditModeActivatedAction += ResetCheckpointPassed;

            GameSettingsUI.settingsAppliedAction += CheckMetaballStatus;

            // Freezes the parts before the death sequence so the body stops where it died.
            GetComponent<CatHealth>().PreDeathAction += DeathFreeze; // freeze parts when dying
        }

        void OnEnable()
        {
            // Re-enabling the object drops checkpoint progress, so the next SpawnCat uses a
            // spawnpoint instead.
            CheckpointPassed = false;

            // Pushes each part in a random direction to make it look less awkward
            foreach (Rigidbody2D rb in PartRigidbodies)
            {
                if (rb)
                {
                    // Each axis gets a random value in [-0.1, 0.1], a nudge small enough only to
                    // break the perfect symmetry of resting parts.
                    rb.AddForce(new Vector2(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f)));
                }
            }
            // Show cat in case it was hidden if this GameObject is active again
            ShowCat();
        }

        void OnDestroy()
        {
            // NPC cats never added these handlers, and removing an absent or null handler from a
            // C# event does nothing, so the same cleanup runs for every cat.
            PolyMap.MapManager.PolyMapLoadedImmediateAction -= OnPolyMapLoad;
            PolyMap.MapManager.PolyMapLoadedAction -= polyMapLoadedHandler;

            RoomEditor.PlayModeActivatedAction -= SpawnCat;
            RoomEditor.EditModeActivatedAction -= DestroyCat;
            RoomEditor.EditModeActivatedAction -= ResetCheckpointPassed;

            GameSettingsUI.settingsAppliedAction -= CheckMetaballStatus;

            // The effect is not parented to the cat, so it would outlive it without this.
            if (currentEffect)
            {
                Destroy(currentEffect);
            }

            GetComponent<CatHealth>().PreDeathAction -= DeathFreeze;

            // Only NPC cats with a child camera release that camera's active render texture here.
            if (GetComponent<NPCPathfinder>() && GetComponentInChildren<Camera>())
            {
                GetComponentInChildren<Camera>().activeTexture.Release();
            }
        }

        void Update()
        {
            // EffectLoop runs before the climbing flag below is set, so a flag raised this frame
            // is acted on next frame.
            EffectLoop();
            LerpTowardsNormalPartScale();

            // Random.Range with ints excludes the upper bound, giving values 0, 1 or 2, so this
            // branch runs on about a third of frames.
            if (Random.Range(0, 3) == 0)
            {
                if (catControls.Climbing)
                {
                    spawnClimbingParticles = true;
                }
            }

            if (catControls.currentControlTarget == CatControls.ControlTarget.Player)
            {
                if (catCollision.CollidingBottom || catCollision.CollidingSide)
                {
                    // Progress changes by 4.4 radians per second against the movement direction.
                    // For example, with MovementDirection 1 it drops by 4.4 each second, swinging
                    // the features around the center as the cat rolls.
                    featuresMovingAnimationProgress += Time.deltaTime * -catControls.MovementDirection * (4.4f);
                }
            }

            // Calculate the center of the cat
            Vector3 catCenter = default(Vector3);
            // The center is recomputed here instead of calling GetCatCenter. An empty Parts list
            // gives a count of zero for the division.
            for (int i = 0; i < Parts.Count; i++)
            {
                catCenter += Parts[i].transform.position;
            }
            catCenter /= Parts.Count;

            if (features && Head)
            {
                if (catControls.CurrentState == State.Normal)
                {
                    // The face rides a circle of radius 0.32 around the center. At progress 0 the
                    // offset is (0.32, 0, 0), and at about 1.571 it is (0, 0.32, 0).
                    features.transform.position = catCenter + new Vector3(Mathf.Cos(featuresMovingAnimationProgress), Mathf.Sin(featuresMovingAnimationProgress), 0f) * 0.32f;
                }
                else
                {
                    features.transform.position = Head.transform.position;
                }
            }

            if (secondaryFeatures && Parts.Count > 0)
            {
                if (catControls.CurrentState == State.Normal)
                {
                    // The vertical term is multiplied by 0f, so only the x swing and a constant
                    // 0.2 lift remain. For example, at progress 0, x is cos(0.5) × 0.8 × 0.32 ≈
                    // 0.225 and y is 0.2.
                    secondaryFeatures.transform.position = catCenter + new Vector3(Mathf.Cos(featuresMovingAnimationProgress * 0.5f + 0.5f) * 0.8f, Mathf.Clamp(Mathf.Sin(featuresMovingAnimationProgress + 0.5f), 0f, 1f) * 0f, 0f) * 0.32f + new Vector3(0f, 0.2f, 0f);
                }
                else
                {
                    // The index uses integer division, so 12 parts give index 6, the part roughly
                    // opposite the head in the ring.
                    secondaryFeatures.transform.position = Parts[Mathf.FloorToInt(Parts.Count / 2)].transform.position;
                }
            }
        }

        void LateUpdate()
        {
            // Cat dies when the void is activated under it
            if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Play)
            {
                // The void check runs only in play mode and compares the averaged center height
                // with the room's void height.
                if (RSSystem.RoomSettings.CurrentRoomSettings.hasVoid && GetCatCenter().y < RSSystem.RoomSettings.CurrentRoomSettings.voidHeight)
                {
                    // Any active ice block is destroyed before death so it does not outlast the
                    // cat.
                    if (catControls.IsCatIceActive())
                    {
                        catControls.GetActiveCatIce().GetComponent<IceBlock>().Destroy();
                    }
                    catHealth.Die();
                }
            }

            // Clearing the cache at the end of the frame makes the next frame's first GetCatCenter
            // call recompute the center.
            catCenterCached = false;
        }

        private void ResetCheckpointPassed()
        {
            CheckpointPassed = false;
            // The ability saved at the checkpoint is reset along with the flag.
            GetComponent<CatControls>().AbilityAtCheckpoint = CatControls.Ability.Nothing;
        }

        /// <summary>
        /// Position priority is: checkpoint (only after it has been passed), then an NPC's color
        /// spawnpoint, then the level spawnpoint, then the current transform position as a logged
        /// fallback.
        /// </summary>
        internal void SpawnCat()
        {
            // Prevent world looking weird when spawning in a new cat
            featuresMovingAnimationProgress = Random.Range(0f, 10f);

            // If the player has found the checkpoint already
            if (CheckpointPassed && GameObject.Find("Checkpoint(Clone)"))
            {
                // Editor objects are found by their instantiated clone name, so renaming the
                // prefab breaks this lookup.
                StartCoroutine(SpawnCatCoroutine(GameObject.Find("Checkpoint(Clone)").transform.position));
            }
            // If this is an NPC
            else if (npcPathfinder)
            {
                // Look for a spawnpoint with the NPC's color
                NPCSpawnpoint[] allNpcSpawnpoints = FindObjectsOfType<NPCSpawnpoint>();

                for (int i = 0; i < allNpcSpawnpoints.Length; i++)
                {
                    // The first spawnpoint whose selectedColor equals the NPC color's integer
                    // value wins, and the method returns at once.
                    if (allNpcSpawnpoints[i].selectedColor == (int)npcPathfinder.npcColor)
                    {
                        StartCoroutine(SpawnCatCoroutine(allNpcSpawnpoints[i].transform.position));
                        return;
                    }
                }

                // There was no appropriate spawnpoint, we'll spawn him where we dropped him then. The npcs should remain stationary anyway.
                Debug.LogError(string.Format("Couldn't find the spawnpoint for this NPC. Spawning cat at {0}.", transform.position));
                StartCoroutine(SpawnCatCoroutine(transform.position));
            }
            // Check if the spawnpoint editor object exists
            else if (GameObject.Find("Spawnpoint(Clone)"))
            {
                StartCoroutine(SpawnCatCoroutine(GameObject.Find("Spawnpoint(Clone)").transform.position));
            }
            // Fall back to the current position
            else
            {
                Debug.LogError(string.Format("Couldn't find the spawnpoint and/or the checkpoint. Spawning cat at {0}.", transform.position));
                StartCoroutine(SpawnCatCoroutine(transform.position));
            }
            // StartCoroutine runs SpawnCatCoroutine synchronously up to its first yield, so the
            // new parts already exist when input actions are reset here.
            if (GetComponent<PlayerActor>())
            {
                GetComponent<PlayerActor>().ResetActions(); // fixes some rewired input weirdness
            }
        }

        /// <summary>
        /// Spawns at an explicit position and skips the checkpoint and spawnpoint search.
        /// </summary>
        internal void SpawnCat(Vector3 position)
        {
            StartCoroutine(SpawnCatCoroutine(position));
        }

        private IEnumerator SpawnCatCoroutine(Vector3 position)
        {
            // Prevents cat from spawning in editor mode when teleporting from different areas
            if (GameObject.Find("Room Editor UI"))
            {
                yield break;
            }

            // The order matters. The old cat is removed, 12 parts are generated with whatever
            // state is current, the state is switched to Normal, the parts are unfrozen, and then
            // they are shown, which also reapplies the metaball sprites.
            DestroyCat();
            GenerateParts(12, position);
            catControls.TurnInto(State.Normal);
            SetPartFreeze(false);
            ShowCat();

            catCenterCached = false;
            // Fix weird cat origin on spawn
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Moves the entire cat to a position.
        /// </summary>
        /// <param name="position"></param>
        internal void MoveCat(Vector3 position)
        {
            // Every part moves by the same offset, keeping the ring shape, so the center lands on
            // the target position.
            Vector3 distanceToMove = position - GetCatCenter();

            // Make sure the parts move on the same z offset
            distanceToMove.z = 0f;
            
            for (int i = 0; i < Parts.Count; i++)
            {
                Parts[i].transform.position += distanceToMove;
            }
        }

        internal void AddToCatVelocity(Vector2 velocityToAdd)
        {
            // Adds the same velocity to every part, shifting the whole body without changing the
            // relative motion of the parts.
            for (int i = 0; i < PartRigidbodies.Count; i++)
            {
                PartRigidbodies[i].velocity += velocityToAdd;
            }
        }

        public Vector3 GetCatCenter()
        {
            // An empty cat returns the origin and leaves the cache untouched.
            if (Parts.Count == 0)
            {
                return Vector3.zero;
            }

            if (catCenterCached)
            {
                return cachedCatCenter;
            }

            // Calculate the center of the cat
            Vector3 catCenter = default(Vector3);
            // This is a plain average of part positions. For example, parts at (0,0,0) and (2,4,0)
            // give (1,2,0).
            for (int i = 0; i < Parts.Count; i++)
            {
                catCenter += Parts[i].transform.position;
            }
            catCenter /= Parts.Count;
            cachedCatCenter = catCenter;
            catCenterCached = true;

            return catCenter;
        }

        internal void HideCat()
        {
            foreach (GameObject g in Parts)
            {
                if (g)
                {
                    // NPC parts stay active and only their sprite child is hidden, whereas the
                    // player cat's part objects are deactivated entirely.
                    if (npcPathfinder)
                    {
                        g.transform.GetChild(0).gameObject.SetActive(false);
                    }
                    else
                    {
                        g.gameObject.SetActive(false);
                    }
                }
            }

            foreach (Rigidbody2D rb in PartRigidbodies)
            {
                if (rb)
                {
                    rb.simulated = false; // making sure cat doesnt fucking pop into existence and kill us on entry in the blank room
                }
            }

            Hidden = true;
            
            // SetCatFeatureVisibility returns early outside the Normal state, so in other states
            // the features are left as they are.
            SetCatFeatureVisibility(CatFeature.Ears, false);
            SetCatFeatureVisibility(CatFeature.Face, false);
            SetCatFeatureVisibility(CatFeature.Tail, false);
        }

        internal void ShowCat()
        {
            foreach (GameObject g in Parts)
            {
                if (g)
                {
                    if (npcPathfinder)
                    {
                        g.transform.GetChild(0).gameObject.SetActive(true);
                    }
                    else
                    {
                        g.gameObject.SetActive(true);
                    }
                }
            }

            foreach (Rigidbody2D rb in PartRigidbodies)
            {
                if (rb)
                {
                    rb.simulated = true; // making sure cat doesnt fucking pop into existence and kill us on entry in the blank room
                }
            }

            // Prevents Cat from bouncing on spawn
            for (int i = 0; i < PartRigidbodies.Count; i++)
            {
                // offsetX and offsetY are equal. For i = 0 both are 0.25, so the transform moves
                // 0.0625 on each axis and the body is steered 0.25 further. For i = 10 they drop
                // to about 0.018.
                float offsetX = Mathf.Cos(i * 0.15f) / 4 ;
                float offsetY = Mathf.Cos(i * 0.15f) / 4;
                Vector3 positionOffset = new Vector3(offsetX, offsetY, 0f);

                Parts[i].transform.Translate(positionOffset / 4);
                PartRigidbodies[i].MovePosition(Parts[i].transform.position + positionOffset);
            }

            if (PartRigidbodies.Count > 0)
            {
                // A small upward impulse on the first part lifts the body after it is
                // repositioned.
                PartRigidbodies[0].AddForce(new Vector2(0f, 0.1f), ForceMode2D.Impulse);
            }

            Hidden = false;
            
            SetCatFeatureVisibility(CatFeature.Ears, true);
            SetCatFeatureVisibility(CatFeature.Face, true);
            SetCatFeatureVisibility(CatFeature.Tail, true);

            // Re-showing reapplies sprites, material textures and metaball objects for the current
            // setting.
            CheckMetaballStatus();
        }

        internal void SetCatFeatureVisibility(CatFeature feature, bool setTo)
        {
            // Only normal state has those features
            if (catControls.CurrentState != State.Normal)
            {
                return;
            }

            switch (feature)
            {
                case CatFeature.Face:
                    // The empty catch swallows missing children, a missing SpriteRenderer or
                    // absent features, so the call never throws.
                    try
                    {
                        Features.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = setTo;
                        Features.transform.GetChild(1).GetComponent<SpriteRenderer>().enabled = setTo;
                        Features.transform.GetChild(2).GetComponent<SpriteRenderer>().enabled = setTo;
                    }
                    catch
                    {
                    }
                    break;
                case CatFeature.Ears:
                    try
                    {
                        Features.transform.GetChild(3).GetComponent<SpriteRenderer>().enabled = setTo;
                        Features.transform.GetChild(4).GetComponent<SpriteRenderer>().enabled = setTo;
                        Features.transform.GetChild(5).GetComponent<SpriteRenderer>().enabled = setTo;
                    }
                    catch
                    {
                    }
                    break;
                case CatFeature.Tail:
                    try
                    {
                        SecondaryFeatures.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = setTo;
                    }
                    catch
                    {
                    }
                    break;
            }
        }

        internal void DestroyCat()
        {
            // Deactivate companion if he's active
            catControls.DeactivateCompanion(true);

            // Deactivate active cat ice
            catControls.DeactivateIce(true);

            // Destroy guide arrow
            catControls.DestroyGuideArrow();

            if (features)
            {
                // Unity's Destroy takes effect at the end of the frame, so these objects still
                // exist for the rest of the current frame.
                Destroy(features);
            }
            if (secondaryFeatures)
            {
                Destroy(secondaryFeatures);
            }

            DeleteAllParts();
        }

        /// <summary>
        /// Schedules DestroyCat after delay seconds through a coroutine on this component.
        /// </summary>
        internal void DestroyCat(float delay)
        {
            StartCoroutine(DestroyCatDelayed(delay));
        }

        private IEnumerator DestroyCatDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            DestroyCat();
        }

        private void DeleteAllParts()
        {
            // Each part tears itself down through its CatPart. Parts that are already destroyed
            // are skipped.
            foreach (GameObject g in Parts)
            {
                if (g)
                {
                    g.GetComponent<CatPart>().DestroyPart();
                }
            }

            // Both lists are cleared together so their indices stay paired.
            Parts.Clear();
            PartRigidbodies.Clear();
        }

        internal void GenerateParts(int partAmount, Vector3 position)
        {
            if (partAmount < minimumPartAmount)
            {
                Debug.LogError(string.Format("Parts will not be generated. Part amount is below the minimum of {0}.", minimumPartAmount));
                return;
            }

            // Regenerating replaces the current body rather than adding to it.
            DeleteAllParts();
            for (int i = 0; i < partAmount; i++)
            {
                GeneratePart(position);
            }

            if (partAmount > 1)
            {
                // This closes the chain into a ring. With 12 parts, part 11's joint connects to
                // part 0. A single part gets no joint link.
                Parts[Parts.Count - 1].GetComponent<DistanceJoint2D>().connectedBody = Parts[0].GetComponent<Rigidbody2D>(); // link the last part with the first part
            }
            // Head is reassigned after the loop, although GeneratePart already set it when the
            // first part was created.
            Head = Parts[0];

            if (catControls.CurrentState == State.Normal)
            {
                // Prevent cat from bouncing when spawning in
                for (int i = 0; i < PartRigidbodies.Count; i++)
                {
                    float offsetX = Mathf.Cos(i * 0.15f) / 4;

                    // half is an integer division stored as a float. With 12 parts it is 3, so
                    // parts 0-2 and 9-11 get y 0 and parts 3-8 get y 0.1.
                    float half = PartRigidbodies.Count / 4;
                    float y = (i < half) || (i >= PartRigidbodies.Count - half) ? 0f : 0.1f;

                    // For example, i = 0 gives offsetX = 0.25 - 0.2 = 0.05. The transform shifts
                    // by the offset divided by 5.5, and the body is then moved by the full offset.
                    float offset = -0.2f; // prevents cat from appearing on the path
                    offsetX += offset;
                    Vector3 positionOffset = new Vector3(offsetX, y, 0f);

                    Parts[i].transform.position += positionOffset / 5.5f;
                    PartRigidbodies[i].MovePosition(Parts[i].transform.position + positionOffset);
                }
            }

            // Features are built last because GenerateFeatures returns early without a Head.
            GenerateFeatures();
        }

        internal void GeneratePart(Vector3 position)
        {
            // Every part is parented to this cat and starts at the same position. The joints and
            // offsets then pull the ring apart.
            GameObject part = Instantiate(partPrefab, position, Quaternion.identity, this.transform);
            // Names are numbered by their position in the list at creation time.
            part.name = "Cat Part " + Parts.Count;

            if (Parts.Count == 0)
            {
                Head = part;
            }

            SpriteRenderer partSpriteRenderer = part.transform.GetChild(0).GetComponent<SpriteRenderer>();
            if (GameSettings.CurrentSettings.useMetaballs)
            {
                partSpriteRenderer.sprite = regularPartTexture;
            }
            else
            {
                partSpriteRenderer.sprite = noMetaballsPartTexture;
            }

            // Colored NPC cats are on separate layers
            if (npcPathfinder)
            {
                switch (npcPathfinder.npcColor)
                {
                    case NPCPathfinder.NPCColor.Red:
                        // Colored NPCs put their sprite child on a per-color layer. Parts of other
                        // colors, and of the player cat, keep the prefab's layer.
                        part.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Red Cat");
                        break;
                    case NPCPathfinder.NPCColor.Green:
                        part.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Green Cat");
                        break;
                    case NPCPathfinder.NPCColor.Blue:
                        part.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Blue Cat");
                        break;
                    case NPCPathfinder.NPCColor.Purple:
                        part.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Purple Cat");
                        break;
                }
            }

            // Apply configuration
            switch (catControls.CurrentState)
            {
                case State.Normal:
                    // The physics configuration comes from CatControls and matches the state at
                    // generation time.
                    catControls.ApplyConfigurationToPart(part, catControls.normalStateConfiguration);
                    break;
                case State.Liquid:
                    catControls.ApplyConfigurationToPart(part, catControls.liquidStateConfiguration);

                    // NPC liquid parts are tinted with their color. The player cat's liquid parts
                    // keep the sprite's own color.
                    if (npcPathfinder)
                    {
                        switch (npcPathfinder.npcColor)
                        {
                            case NPCPathfinder.NPCColor.Red:
                                partSpriteRenderer.color = new Color(0.922f, 0.06070782f, 0f);
                                break;
                            case NPCPathfinder.NPCColor.Green:
                                partSpriteRenderer.color = new Color(0.3988441f, 0.8196079f, 0.3204666f);
                                break;
                            case NPCPathfinder.NPCColor.Blue:
                                partSpriteRenderer.color = new Color(0.15511504f, 0.3268496f, 0.626f);
                                break;
                            case NPCPathfinder.NPCColor.Purple:
                                partSpriteRenderer.color = new Color(0.7450981f, 0.3372549f, 1f);
                                break;
                        }
                    }
                    break;
                case State.Float:
                    catControls.ApplyConfigurationToPart(part, catControls.floatStateConfiguration);
                    break;
            }

            // Sync freeze status
            if (part.GetComponent<Rigidbody2D>().simulated == PartsFrozen)
            {
                part.GetComponent<Rigidbody2D>().simulated = !PartsFrozen;
            }

            Parts.Add(part);
            PartRigidbodies.Add(part.GetComponent<Rigidbody2D>());

            if (Parts.Count > 1)
            {
                // Each new part becomes the joint target of the previous one, forming a chain.
                // GenerateParts later closes it into a ring.
                Parts[Parts.Count - 2].GetComponent<DistanceJoint2D>().connectedBody = part.GetComponent<Rigidbody2D>();
            }
        }

        internal void GenerateFeatures()
        {
            // -1 means no expression was read. A successful read carries the face expression
            // across the rebuild.
            int currentExpressionIndex = -1;
            try
            {
                // When features is null or destroyed, this throws and the catch leaves the index
                // at -1.
                currentExpressionIndex = features.GetComponent<DOOFUS.ExpressionManager>().GetLastExpressionIndex();
            }
            catch
            {
                // features aren't generated yet
            }

            if (features)
            {
                Destroy(features);
            }
            if (secondaryFeatures)
            {
                Destroy(secondaryFeatures);
            }

            // Without a Head, the old features are removed and no new ones are created.
            if (!Head)
            {
                return;
            }

            switch (catControls.CurrentState)
            {
                case State.Normal:
                    // NPC cats use their color's feature prefab. There is no case for Purple.
                    if (npcPathfinder)
                    {
                        switch (npcPathfinder.npcColor)
                        {
                            case NPCPathfinder.NPCColor.Red:
                                if (redNormalFeaturesPrefab)
                                {
                                    features = Instantiate(redNormalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                                }
                                break;
                            case NPCPathfinder.NPCColor.Green:
                                if (redNormalFeaturesPrefab)
                                {
                                    features = Instantiate(greenNormalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                                }
                                break;
                            case NPCPathfinder.NPCColor.Blue:
                                if (redNormalFeaturesPrefab)
                                {
                                    features = Instantiate(blueNormalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                                }
                                break;
                        }
                    }
                    else if (normalFeaturesPrefab)
                    {
                        features = Instantiate(normalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                    }

                    if (normalSecondaryFeaturesPrefab)
                    {
                        secondaryFeatures = Instantiate(normalSecondaryFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                    }
                    break;
                case State.Liquid:
                    if (liquidFeaturesPrefab)
                    {
                        // NPC cats in the Liquid state reuse their colored normal features instead
                        // of the liquid prefab.
                        if (npcPathfinder)
                        {
                            if (npcPathfinder.npcColor == NPCPathfinder.NPCColor.Red)
                            {
                                features = Instantiate(redNormalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                            }
                            else if (npcPathfinder.npcColor == NPCPathfinder.NPCColor.Green)
                            {
                                features = Instantiate(greenNormalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                            }
                            else if (npcPathfinder.npcColor == NPCPathfinder.NPCColor.Blue)
                            {
                                features = Instantiate(blueNormalFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                            }
                        }
                        else
                        {
                            features = Instantiate(liquidFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                        }
                    }

                    if (floatSecondaryFeaturesPrefab)
                    {
                        secondaryFeatures = Instantiate(floatSecondaryFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                    }
                    break;
                case State.Float:
                    if (floatFeaturesPrefab)
                    {
                        features = Instantiate(floatFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                    }

                    if (floatSecondaryFeaturesPrefab)
                    {
                        secondaryFeatures = Instantiate(floatSecondaryFeaturesPrefab, Head.transform.position, Quaternion.identity, this.transform);
                    }
                    break;
            }

            // The saved expression becomes the new instance's starting expression. This assumes a
            // features object was just created.
            if (currentExpressionIndex != -1)
            {
                features.GetComponent<DOOFUS.ExpressionManager>().StartExpression = currentExpressionIndex;
            }
        }

        /// <summary>
        /// Recolors the liquid faces based on current progression.
        /// </summary>
        public void CheckForProgressionColors()
        {
            if (RSSystem.RoomSettings.CurrentRoomSettings.blueLiquid)
            {
                // Children 0-2 of the liquid prefab asset are tinted, so the change reaches liquid
                // features instantiated afterwards.
                liquidFeaturesPrefab.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                liquidFeaturesPrefab.transform.GetChild(1).GetComponent<SpriteRenderer>().color = Color.white;
                liquidFeaturesPrefab.transform.GetChild(2).GetComponent<SpriteRenderer>().color = Color.white;
                // The effect sprites are tinted only without metaballs, because otherwise
                // CheckMetaballStatus disables them.
                if (!GameSettings.CurrentSettings.useMetaballs)
                {
                    liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.1551f, 0.3268f, 0.9f);
                    liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.1551f, 0.3268f, 0.7f);
                }
            }
            else
            {
                liquidFeaturesPrefab.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0f, 0.675f, 0.9f);
                liquidFeaturesPrefab.transform.GetChild(1).GetComponent<SpriteRenderer>().color = new Color(0f, 0.675f, 0.9f);
                liquidFeaturesPrefab.transform.GetChild(2).GetComponent<SpriteRenderer>().color = new Color(0f, 0.675f, 0.9f);
                if (!GameSettings.CurrentSettings.useMetaballs)
                {
                    liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                    liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                }
            }
        }

        /// <summary>
        /// Determines the metaball system's status.
        /// </summary>
        private void CheckMetaballStatus()
        {
            // Without metaballs, the effect child sprites are shown. With metaballs, they are
            // hidden, and the metaball camera and plane draw the liquid instead.
            liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = !GameSettings.CurrentSettings.useMetaballs;
            liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().enabled = !GameSettings.CurrentSettings.useMetaballs;
            liquidMaterial.mainTexture = GameSettings.CurrentSettings.useMetaballs ? regularPartTexture.texture : noMetaballsPartTexture.texture;
            climbingEffectMaterial.mainTexture = GameSettings.CurrentSettings.useMetaballs ? regularPartTexture.texture : noMetaballsPartTexture.texture;
            metaballCamera.SetActive(GameSettings.CurrentSettings.useMetaballs);
            metaballPlane.SetActive(GameSettings.CurrentSettings.useMetaballs);

            // Recoloring runs after the toggles so the tint matches the current metaball mode.
            CheckForProgressionColors();

            // Don't update any cat-related things if there aren't any parts
            if (Parts == null)
            {
                return;
            }

            // Swaps the sprite on every live part, which GeneratePart does only for newly created
            // parts.
            foreach (GameObject g in Parts)
            {
                if (g)
                {
                    SpriteRenderer spriteRenderer = g.transform.GetChild(0).GetComponent<SpriteRenderer>();
                    if (GameSettings.CurrentSettings.useMetaballs)
                    {
                        spriteRenderer.sprite = regularPartTexture;
                    }
                    else
                    {
                        spriteRenderer.sprite = noMetaballsPartTexture;
                    }
                }
            }
        }

        private void DeathFreeze()
        {
            SetPartFreeze(true);
        }

        internal void SetPartFreeze(bool setTo)
        {
            // The flag is stored first so GeneratePart can sync parts created later.
            PartsFrozen = setTo;
            foreach (GameObject g in Parts)
            {
                // Every entry is dereferenced, so this expects no destroyed parts in the list.
                g.GetComponent<Rigidbody2D>().simulated = !PartsFrozen;
            }
        }

        internal void TogglePartFreeze()
        {
            SetPartFreeze(!PartsFrozen);
        }

        private void EffectLoop()
        {
            // With no Head there is no cat to follow, so any leftover effect is stopped or
            // destroyed.
            if (!Head)
            {
                DestroyCurrentEffect();
                return;
            }

            if (currentEffect)
            {
                // The existing effect is moved to the center before any replacement decision.
                currentEffect.transform.position = GetCatCenter();
            }

            if (catControls.CurrentState == State.Liquid)
            {
                // Effects are identified only by substrings of their instance names, so renaming
                // the prefabs changes which branch runs.
                if (currentEffect && currentEffect.name.IndexOf("Liquid") == -1)
                {
                    DestroyCurrentEffect();
                }

                GameObject effect = null;
                // Idle particles are only supposed to show when the liquid cat is touching the ground
                if (Head.GetComponent<Rigidbody2D>().velocity.magnitude > 0.6f && (catCollision.CollidingBottomTransformPositionDelta.magnitude == 0f || catControls.MovementDirection != 0f))
                {
                    // The condition reduces to this: an effect exists and its name contains
                    // "Splash". In that case the running splash effect is kept.
                    if ((!currentEffect || currentEffect.name.IndexOf("Splash") != -1) && currentEffect)
                    {
                        // New effect is not needed, currect effect is fine
                    }
                    else
                    {
                        DestroyCurrentEffect();
                        effect = Instantiate(liquidActiveEffect, GetCatCenter(), Quaternion.identity);
                    }
                }
                else if ((currentEffect && currentEffect.name.IndexOf("Idle") == -1) || !currentEffect)
                {
                    DestroyCurrentEffect();
                    effect = Instantiate(liquidIdleEffect, GetCatCenter(), Quaternion.identity);
                }

                // Only a newly created effect is recorded and tinted, so the tinting runs once per
                // effect instance.
                if (effect)
                {
                    currentEffect = effect;

                    // Check for npc
                    if (npcPathfinder)
                    {
                        switch (npcPathfinder.npcColor)
                        {
                            case NPCPathfinder.NPCColor.Red:
                                Color particleRed = new Color(0.922f, 0.06070782f, 0f);
                                effect.layer = 26; // edit mode red cat sprite
                                effect.GetComponent<ParticleSystemRenderer>().material.color = particleRed;

                                // The splash effect's first child has its own particle renderer
                                // and a sprite grandchild, whereas the idle effect's first child
                                // holds the sprite directly.
                                if (effect.name.Contains("Liquid Splash Effect"))
                                {
                                    effect.transform.GetChild(0).gameObject.layer = 26;
                                    effect.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material.color = particleRed;
                                    effect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = particleRed;
                                }
                                else
                                {
                                    effect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = particleRed;
                                }
                                break;
                            case NPCPathfinder.NPCColor.Green:
                                Color particleGreen = new Color(0.3988441f, 0.8196079f, 0.3204666f);
                                effect.layer = 24; // edit mode green cat sprite
                                effect.GetComponent<ParticleSystemRenderer>().material.color = particleGreen;

                                if (effect.name.Contains("Liquid Splash Effect"))
                                {
                                    effect.transform.GetChild(0).gameObject.layer = 24;
                                    effect.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material.color = particleGreen;
                                    effect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = particleGreen;
                                }
                                else
                                {
                                    effect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = particleGreen;
                                }
                                break;
                            case NPCPathfinder.NPCColor.Blue:
                                Color particleBlue = new Color(0.155115f, 0.3268496f, 0.626f);
                                effect.layer = 27; // edit mode blue cat sprite
                                effect.GetComponent<ParticleSystemRenderer>().material.color = particleBlue;

                                if (effect.name.Contains("Liquid Splash Effect"))
                                {
                                    effect.transform.GetChild(0).gameObject.layer = 27;
                                    effect.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material.color = particleBlue;
                                    effect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = particleBlue;
                                }
                                else
                                {
                                    effect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = particleBlue;
                                }
                                break;
                            case NPCPathfinder.NPCColor.Purple:
                                Color particlePurple = new Color(0.7450981f, 0.3372549f, 1f);
                                effect.layer = 22;
                                effect.GetComponent<ParticleSystemRenderer>().material.color = particlePurple;

                                if (effect.name.Contains("Liquid Splash Effect"))
                                {
                                    effect.transform.GetChild(0).gameObject.layer = 22;
                                    effect.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material.color = particlePurple;
                                    effect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = particlePurple;
                                }
                                else
                                {
                                    effect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = particlePurple;
                                }
                                break;
                        }
                    }
                }
            }
            else
            {
                if (spawnClimbingParticles)
                {
                    // An effect of another kind is removed. A running climbing effect stays as
                    // currentEffect until a new one replaces it.
                    if (currentEffect && currentEffect.name.IndexOf("Climbing") == -1)
                    {
                        DestroyCurrentEffect();
                    }

                    // && binds tighter than ||, so this is true when no character switch ability
                    // is held, or when it is held and the current character is Default.
                    bool switchedOrNotSwitching = catControls.CurrentAbility == CatControls.Ability.SwitchCharacter && catControls.characterSwitcher.currentCharacter == Characters.Default || catControls.CurrentAbility != CatControls.Ability.SwitchCharacter;
                    if (!npcPathfinder && switchedOrNotSwitching)
                    {
                        currentEffect = Instantiate(climbingEffect, GetCatCenter(), Quaternion.identity);
                    }
                    // The flag is cleared even when no effect was created, so one spawn decision
                    // is made per flag.
                    spawnClimbingParticles = false;
                }
                else
                {
                    // Outside the Liquid state, any frame without the flag stops the current
                    // effect.
                    DestroyCurrentEffect();
                }
            }
        }

        private void DestroyCurrentEffect()
        {
            if (currentEffect)
            {
                // The idle effect is destroyed at once. Other effects are detached and their
                // emission stopped, so particles already emitted can finish, and their first child
                // is destroyed.
                if (currentEffect.name == "Liquid Idle Effect(Clone)")
                {
                    Destroy(currentEffect);
                }
                else
                {
                    currentEffect.transform.SetParent(null);
                    currentEffect.GetComponent<ParticleSystem>().Stop();
                    if (currentEffect.transform.childCount > 0)
                    {
                        Destroy(currentEffect.transform.GetChild(0).gameObject);
                    }
                    // Clearing the reference hands the stopped effect off, so later calls no
                    // longer track it.
                    currentEffect = null;
                }
            }
        }

        private IEnumerator PutBackIntoPoolCoroutine(GameObject g, float t)
        {
            yield return new WaitForSeconds(t);
            // After t seconds, the object is placed into the pool keyed by its own name.
            ObjectPools.PlaceGameObjectIntoPool(g, g.name);
        }

        private void LerpTowardsNormalPartScale()
        {
            // Each frame closes the remaining gap by deltaTime × 3. At 60 fps that is 0.05, so
            // about 5% of the difference to normal scale disappears per frame.
            PartSpriteTargetScale = Vector3.LerpUnclamped(PartSpriteTargetScale, partSpriteNormalScale, Time.deltaTime * 3f);
        }

        private void OnPolyMapLoad(string a)
        {
            // A map load removes the player cat. The separate PolyMapLoadedAction handler respawns
            // it through SpawnCat.
            DestroyCat();
        }
    }
}
