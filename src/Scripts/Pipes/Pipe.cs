/*
 * Moves the player cat, pipe enemies and fire objects along an axis-aligned path built from the
 * points of a sibling Shape. EnterPipe registers a PipeObject and animates it onto a cap, and
 * EnterPipeFinal places it at the start or end of the path. From then on Update calls MoveInPipe
 * every frame, and when an object passes either end it is queued and handed to ExitPipe on the
 * next frame. ExitPipe raycasts for a junction or another pipe, animates the object out, and
 * ExitPipeFinal either passes it on or respawns the cat. Shape and Item events rebuild Positions
 * and all visuals, and static flags tell other code when the cat is inside any pipe. With flash
 * on, a cooldown counts down, and each time it runs out the Flash coroutine damages every object
 * inside that has a CatHealth.
 */
using Cat;
using UnityEngine;
using PolyMap;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using System;
using UndoSystem;
using DOOFUS;
using PipeSystem;
using ProphecySystem;

namespace PipeSystem
{
    /// <summary>
    /// Needs a Shape and an Item on the same GameObject, because Awake fetches both and subscribes
    /// to them without checking for null.
    /// </summary>
    [DataEditorComponent("EDITOR_DATAEDITOR_PIPE_TITLE")]
    public class Pipe : MonoBehaviour
    {
        /// <summary>
        /// The path in use, in world space; segment k runs from Positions[k] to Positions[k+1], so
        /// a path of N points has N-1 segments, and the movement and exit code index pipeIndex + 1,
        /// which needs at least two entries.
        /// </summary>
        public List<Vector3> Positions { get; private set; } = new List<Vector3>();
        [SerializeField] [IgnoreWhenSaving]
        private List<GameObject> cornerObjects = new List<GameObject>();
        /// <summary>
        /// Objects inside the pipe, from EnterPipe until ExitPipeFinal or the fire-object removal
        /// in ExitPipe takes them out.
        /// </summary>
        private List<PipeObject> pipeObjects = new List<PipeObject>();
        /// <summary>
        /// Filled while Update walks pipeObjects and drained at the start of the next Update, so
        /// that ExitPipe, which can remove entries from pipeObjects, never runs inside that
        /// foreach.
        /// </summary>
        private List<PipeObject> pipeObjectsToExit = new List<PipeObject>();

        /// <summary>
        /// Found by the GameObject name "Cat" in Awake; used only to place the pipe's audio source
        /// near the cat.
        /// </summary>
        private Cat.CatPartManager playerCat;
        /// <summary>
        /// Set by ExitPipe when a oneTime pipe is left at the end opposite its entry; once true,
        /// EnterPipe refuses everything.
        /// </summary>
        public bool Used { get; private set; }
        /// <summary>
        /// Shared by all pipes: set when the cat's entry animation starts, and cleared when it
        /// exits or when any pipe is disabled.
        /// </summary>
        public static bool catInPipe;
        public static bool catInAutoPipe;

        /// <summary>
        /// After a controllable cat enters, ExitPipe refuses it for this many seconds unless the
        /// pipe is autoPipe.
        /// </summary>
        private float catExitBlockTimerMax = 0.5f;
        /// <summary>
        /// After the cat leaves, EnterPipe refuses it for this many seconds, so it cannot drop
        /// straight back into the cap it came out of.
        /// </summary>
        private float catEnterBlockTimerMax = 0.5f;

        [SerializeField] [IgnoreWhenSaving]
        private GameObject catRepresentationPrefab;
        [SerializeField] [IgnoreWhenSaving]
        private GameObject cornerObjectPrefab;
        [SerializeField] [IgnoreWhenSaving]
        private LineRenderer lineRenderer;
        [SerializeField] [IgnoreWhenSaving]
        private LineRenderer editorLineRenderer;
        [SerializeField] [IgnoreWhenSaving]
        private EdgeCollider2D edgeCollider;
        [SerializeField] [IgnoreWhenSaving]
        private GameObject capObjectPrefab;
        /// <summary>
        /// Cap instances created lazily by UpdateCaps; each cap's Collider2D is switched off while
        /// something animates into it.
        /// </summary>
        private GameObject startPointObject;
        private GameObject endPointObject;
        [SerializeField] [IgnoreWhenSaving]
        private List<LineRenderer> autoPipeLineRenderers;
        [SerializeField] [IgnoreWhenSaving]
        private LineRenderer pipeFlashLineRenderer;
        [SerializeField] [IgnoreWhenSaving]
        private LineRenderer pipeFlashWarningLineRenderer;
        /// <summary>
        /// Taken from the flash renderer's material in Awake; the safe color is the same color at
        /// alpha 0.3, and the warning line fades between the two.
        /// </summary>
        private Color pipeFlashDamageColor;
        private Color pipeFlashSafeColor;
        [SerializeField] [IgnoreWhenSaving]
        private AudioSource audioSource;
        [SerializeField] [IgnoreWhenSaving]
        private AudioSource loopAudioSource;
        [SerializeField] [IgnoreWhenSaving]
        private AudioClip activationClip;
        [SerializeField] [IgnoreWhenSaving]
        private AudioClip buildupClip;
        [SerializeField] [IgnoreWhenSaving]
        private AudioClip flashClip;

        /// <summary>
        /// Layers hit by the 2-unit ray ExitPipe uses to look for a PipeJunction in the exit
        /// direction.
        /// </summary>
        [SerializeField] [IgnoreWhenSaving]
        private LayerMask pipeJunctionCheckLayerMask;
        /// <summary>
        /// Layers hit by ExitPipe's search for another pipe's end point, and by ExitPipeFinal's
        /// four short probes for walls around the exit spot.
        /// </summary>
        [SerializeField] [IgnoreWhenSaving]
        private LayerMask pipeCheckLayerMask;

        private Item item;
        private Shape shape;

        private float catExitBlockTimer;
        private float catEnterBlockTimer;

        /// <summary>
        /// World units per second along the path in MoveInPipe, and also the entry and exit lerps,
        /// which advance by speed/2 per second; at 28 and 60 fps an entry lerp takes about 5
        /// frames.
        /// </summary>
        [DataEditorSlider("GENERIC_UILABEL_SPEED", 10f, 60f, true, false, true, false, new float[] { })]
        public float speed = 28f;
        [DataEditorToggle("EDITOR_DATAEDITOR_PIPE_ONETIME_TOGGLE_LABEL")]
        public bool oneTime;
        [DataEditorToggle("EDITOR_DATAEDITOR_PIPE_AUTOPIPE_TOGGLE_LABEL")]
        public bool autoPipe;

        [DataEditorConditional("flash", true)]
        [DataEditorSlider("EDITOR_DATAEDITOR_PIPE_FLASHCOOLDOWN_SLIDER_LABEL", 1f, 8f, true, false, true, false, new float[] { })]
        public float flashCooldown = 0.01f;
        [DataEditorToggle("EDITOR_DATAEDITOR_PIPE_FLASH_TOGGLE_LABEL")]
        public bool flash;
        /// <summary>
        /// Seconds the flash line takes to fade in before the damage hits; the fade out afterwards
        /// uses an eighth of it as its time limit.
        /// </summary>
        private float flashBuildUpTime = 0.5f;
        private float currentFlashCooldown;
        /// <summary>
        /// Non-null while Flash runs; Update checks it so that only one Flash runs at a time, and
        /// Flash clears it when done.
        /// </summary>
        private Coroutine flashCoroutine;
        /// <summary>
        /// Static hook invoked once for each object that takes damage in a flash, from any pipe.
        /// </summary>
        public static Action flashHurtCatAction;
        /// <summary>
        /// Side of the last entry, shared by the whole pipe rather than kept per object; only
        /// ExitPipe's oneTime check reads it.
        /// </summary>
        private bool enteredFromPipeEnd;

        /// <summary>
        /// Each subscription made here has a matching unsubscribe in OnDestroy; a new handler must
        /// be added in both places.
        /// </summary>
        private void Awake()
        {
            // Throws if no object named "Cat" exists or it has no CatPartManager.
            playerCat = GameObject.Find("Cat").GetComponent<Cat.CatPartManager>();
            RoomEditor.PrePlayModeActivatedAction += MakeShapePointsMatch;
            shape = GetComponent<Shape>();
            shape.ShapeUpdatedAction += UpdateEndPoints;
            shape.ShapeUpdatedAction += UpdateCorners;
            shape.ShapeUpdatedAction += UpdateAutoPipeVisualization;
            shape.ShapeUpdatedAction += UpdatePipeFlashVisualization;
            shape.ShapeUpdatedAction += UpdatePositions;
            shape.ShapeUpdateEndAction += UpdatePositions;
            item = GetComponent<Item>();
            item.ItemDataChangedAction += UpdateEndPoints;
            item.ItemDataChangedAction += UpdateCorners;
            item.ItemDataChangedAction += UpdateAutoPipeVisualization;
            item.ItemDataChangedAction += UpdatePipeFlashVisualization;
            item.ItemDeselectedAction += MakeShapePointsMatch;
            item.ItemSelectedAction += MakeShapePointsMatch;

            // Reading .material gives this renderer its own material instance, so clearing it
            // affects this pipe only; the original color is saved first as the damage color.
            pipeFlashDamageColor = pipeFlashLineRenderer.material.color;
            pipeFlashLineRenderer.material.color = Color.clear;
            pipeFlashSafeColor = pipeFlashDamageColor;
            pipeFlashSafeColor.a = 0.3f;

            catEnterBlockTimer = 0f;
        }

        /// <summary>
        /// Seeds Positions straight from the shape points, because UpdatePositions and
        /// MakeShapePointsMatch return early outside the editor, and in play mode this raw copy is
        /// the path that gets used.
        /// </summary>
        void Start()
        {
            Positions.Clear();
            // Setting Capacity to 0 after Clear drops the old backing storage before the list is
            // refilled.
            Positions.Capacity = 0;
            foreach (Point p in shape.Points)
            {
                Positions.Add(p.transform.position);
            }

            MakeShapePointsMatch();
            UpdateCollider();
            UpdateLineRenderers();
            UpdateCorners();
            UpdateEndPoints();
            UpdateCaps();
            UpdatePositions();

            
        }

        /// <summary>
        /// Resets the cooldown, so a re-enabled flash pipe always waits a full cooldown before its
        /// first flash.
        /// </summary>
        private void OnEnable()
        {
            currentFlashCooldown = flashCooldown;
            pipeFlashLineRenderer.material.color = Color.clear;
            UpdateEndPoints();
            UpdateCorners();
            UpdateAutoPipeVisualization();
        }

        /// <summary>
        /// Forces everything out of the pipe; while the component is being disabled it is not
        /// active and enabled, so ExitPipe skips its coroutine and finishes each exit at once.
        /// </summary>
        private void OnDisable()
        {
            // Iterates over a copy, because each synchronous exit removes its object from
            // pipeObjects.
            foreach (PipeObject pipeObject in pipeObjects.ToArray())
            {
                ExitPipe(pipeObject, true);
            }

            pipeObjectsToExit.Clear();

            // The caps may not exist yet, for example when UpdateCaps never ran, so a failure here
            // is swallowed.
            try
            {
                startPointObject.GetComponent<Collider2D>().enabled = true;
                endPointObject.GetComponent<Collider2D>().enabled = true;
            } catch {  }

            // Stops a flash partway through; OnEnable then restarts the cooldown from its full
            // value.
            if (flashCoroutine != null)
            {
                StopCoroutine(flashCoroutine);
                flashCoroutine = null;
            }
            

            // Resets the shared cat flags and the camera target to follow the cat head, whether or
            // not the cat was in this pipe.
            catInPipe = false;
            catInAutoPipe = false;
            FollowPlayer.followPlayerHead = true;
            FollowPlayer.customFollowTarget = null;

            
        }

        /// <summary>
        /// Fetches the components again as locals, and wraps everything in try because they may
        /// already be gone during teardown.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                RoomEditor.PrePlayModeActivatedAction -= MakeShapePointsMatch;
                Shape shape = GetComponent<Shape>();
                shape.ShapeUpdatedAction -= UpdateEndPoints;
                shape.ShapeUpdatedAction -= UpdateCorners;
                shape.ShapeUpdatedAction -= UpdateAutoPipeVisualization;
                shape.ShapeUpdatedAction -= UpdatePipeFlashVisualization;
                shape.ShapeUpdatedAction -= UpdatePositions;
                shape.ShapeUpdateEndAction -= UpdatePositions;
                Item item = GetComponent<Item>();
                item.ItemDataChangedAction -= UpdateEndPoints;
                item.ItemDataChangedAction -= UpdateCorners;
                item.ItemDataChangedAction -= UpdateAutoPipeVisualization;
                item.ItemDataChangedAction -= UpdatePipeFlashVisualization;
                item.ItemDeselectedAction -= MakeShapePointsMatch;
                item.ItemSelectedAction -= MakeShapePointsMatch;
            } catch {  }
        }

        // Update is called once per frame
        void Update()
        {
            // Both block timers count down to zero and are clamped to their range every frame,
            // even outside play mode.
            if (catEnterBlockTimer > 0f)
            {
                catEnterBlockTimer -= Time.deltaTime;
            }
            catEnterBlockTimer = Mathf.Clamp(catEnterBlockTimer, 0f, catEnterBlockTimerMax);

            if (catExitBlockTimer > 0f)
            {
                catExitBlockTimer -= Time.deltaTime;
            }
            catExitBlockTimer = Mathf.Clamp(catExitBlockTimer, 0f, catExitBlockTimerMax);

            // Outside play mode only the timers run; the loop sound is muted and nothing moves.
            if (item.currentState != PolyMap.State.Play)
            {
                loopAudioSource.mute = true;
                return;
            }

            // With an empty Positions the distance array in UpdatePipeAudioSourcePosition gets
            // size -1, which throws OverflowException, so the rest of the frame is skipped.
            try
            {
                UpdatePipeAudioSourcePosition();
            } catch (OverflowException) { return; }
            
            // Exits objects queued on the previous frame, so an object that reaches an end is
            // exited one frame later.
            for (int i = 0; i < pipeObjectsToExit.Count; i++)
            {
                ExitPipe(pipeObjectsToExit[i]);
            }
            pipeObjectsToExit.Clear();
            
            // An object with exitNextUpdate set but ExitPipe's early return taken (cat still
            // blocked) keeps both flags set, so it is queued again every frame until the block
            // expires.
            foreach (PipeObject pipeObject in pipeObjects)
            {
                if (!pipeObject.exitNextUpdate || !pipeObject.animationFinished)
                {
                    MoveInPipe(pipeObject);
                }
                else
                {
                    pipeObjectsToExit.Add(pipeObject);
                }
            }

            // Once the cooldown hits zero, Flash is started a single time and the warning texture
            // scrolls faster while the flash runs; with flashCooldown 4 the offset grows by 8 ×
            // deltaTime per frame.
            if (flash)
            {
                if (currentFlashCooldown <= 0f)
                {
                    if (flashCoroutine == null)
                    {
                        flashCoroutine = StartCoroutine(Flash());
                    }
                    pipeFlashWarningLineRenderer.material.SetTextureOffset("_MainTex", pipeFlashWarningLineRenderer.material.mainTextureOffset + new Vector2((flashCooldown - currentFlashCooldown) * 2f * Time.deltaTime, 0f));
                }
                else
                {
                    // lerpTimer grows roughly exponentially as the cooldown runs down; with
                    // flashCooldown 4 and 4 s left it is (1 - 8) × dt, which is negative, so the
                    // line shows the safe color; with 1 s left and dt 0.016 it is (e³ - 2) × 0.016
                    // ≈ 0.29, which scrolls the texture by 0.09 and, since Color.Lerp clamps t,
                    // shows the full damage color.
                    currentFlashCooldown -= Time.deltaTime;
                    pipeFlashLineRenderer.material.color = Color.clear;
                    float lerpTimer = (Mathf.Exp(flashCooldown - currentFlashCooldown) - (currentFlashCooldown / 0.5f)) * Time.deltaTime;
                    pipeFlashWarningLineRenderer.material.SetTextureOffset("_MainTex", pipeFlashWarningLineRenderer.material.mainTextureOffset + new Vector2(Mathf.Clamp(lerpTimer - 0.2f, 0f, 10f), 0f));
                    pipeFlashWarningLineRenderer.material.color = Color.Lerp(pipeFlashSafeColor, pipeFlashDamageColor, lerpTimer * 20f);
                    // The activation click plays once, when lerpTimer first turns positive, and is
                    // skipped after the buildup clip has been assigned.
                    if (lerpTimer > 0f && !audioSource.isPlaying && audioSource.clip != buildupClip)
                    {
                        audioSource.volume = 0.5f;
                        audioSource.loop = false;
                        audioSource.clip = activationClip;
                        audioSource.Play();
                    }
                    // Above 0.2 the buildup clip takes over and loops; checking the clip keeps it
                    // from restarting every frame, and Flash swaps in flashClip so the next cycle
                    // can play the activation click again.
                    if (Mathf.Clamp(lerpTimer - 0.2f, 0f, 10f) > 0f)
                    {
                        audioSource.volume = 0.5f;
                        audioSource.loop = true;
                        if (audioSource.clip != buildupClip)
                        {
                            audioSource.clip = buildupClip;
                            audioSource.Play();
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// end means the object entered through the end cap. Entry is refused for a used oneTime
        /// pipe, a cat still within its entry block, or an object already inside.
        /// </summary>
        internal void EnterPipe(GameObject g, bool end, GameObject junction = null)
        {
            if (Used && oneTime)
            {
                return;
            }

            if (g.GetComponent<Cat.CatPartManager>() && catEnterBlockTimer > 0f)
            {
                return;
            }

            foreach (PipeObject p in pipeObjects)
            {
                if (p.actualGameObject == g)
                {
                    return;
                }
            }
            
            // position starts at 0.001 rather than 0, so MoveInPipe's ≤ 0 check does not count the
            // object as having exited at once.
            PipeObject pipeObject = new PipeObject
            {
                actualGameObject = g,
                pipeIndex = 0,
                position = 0.001f,
                enteredFromExit = end
            };
            // Only a cat that currently has control, a PipeEnemy, or an object named "Fire Object"
            // can enter; a cat with control off falls into the else branch and is refused.
            if (pipeObject.actualGameObject.GetComponent<Cat.CatPartManager>() && pipeObject.actualGameObject.GetComponent<Cat.CatControls>().AllowControl)
            {
                if (pipeObject.actualGameObject.GetComponent<Cat.CharacterSwitcher>())
                {
                    pipeObject.actualGameObject.GetComponent<Cat.CharacterSwitcher>().SwitchCharacter(Characters.Default, false);
                }
                pipeObject.actualGameObject.GetComponent<Cat.CatControls>().OnPipeEnter();
                // A stored cameraTransform marks the object as the controllable cat, and ExitPipe
                // checks it to apply the exit block.
                if (pipeObject.actualGameObject.GetComponentInChildren<Camera>())
                {
                    pipeObject.cameraTransform = pipeObject.actualGameObject.GetComponentInChildren<Camera>().transform;
                    pipeObject.metaballPlaneTransform = pipeObject.actualGameObject.GetComponentInChildren<MeshRenderer>().transform;
                }
                // Starts the exit block at entry, so the cat cannot leave a manual pipe within
                // half a second.
                catExitBlockTimer = catExitBlockTimerMax;
            }
            else if (!pipeObject.actualGameObject.GetComponent<PipeEnemy>() && pipeObject.actualGameObject.name != "Fire Object")
            {
                return;
            }
            pipeObjects.Add(pipeObject);
            // Overwritten by every entry, so with several objects inside it holds the side of the
            // latest one.
            enteredFromPipeEnd = end;
            StartCoroutine(EnterPipeCoroutine(pipeObject, end, junction));
        }

        IEnumerator EnterPipeCoroutine(PipeObject pipeObject, bool end, GameObject junction)
        {
            Vector3 startPosition = pipeObject.actualGameObject.transform.position;
            Vector3 endPosition;
            if (end)
            {
                endPosition = endPointObject.transform.position;
                endPointObject.GetComponent<Collider2D>().enabled = false;
            }
            else
            {
                endPosition = startPointObject.transform.position;
                startPointObject.GetComponent<Collider2D>().enabled = false;
            }

            // For the cat, the real body is destroyed and a representation prefab travels the pipe
            // in its place; it starts at the head (one unit further along z) or at the junction
            // that passed it in.
            if (pipeObject.actualGameObject.GetComponent<Cat.CatPartManager>())
            {
                catInPipe = true;
                catInAutoPipe = autoPipe;
                pipeObject.actualGameObject.gameObject.GetComponent<Cat.CatControls>().TurnInto(Cat.State.Normal);
                pipeObject.actualGameObject.gameObject.GetComponent<Cat.CatControls>().AllowControl = false;
                if (!junction)
                {
                    pipeObject.representation = Instantiate(catRepresentationPrefab, pipeObject.actualGameObject.gameObject.GetComponent<Cat.CatPartManager>().Head.transform.position + new Vector3(0f, 0f, 1f), Quaternion.identity, transform);
                }
                else
                {
                    pipeObject.representation = Instantiate(catRepresentationPrefab, junction.transform.position, Quaternion.identity, transform);
                }
                pipeObject.representation.GetComponent<PipeCatRepresentation>().Setup(pipeObject);

                ExpressionManager expressionManager = pipeObject.representation.GetComponentInChildren<ExpressionManager>();
                // Health 0 shows expression 3 and health 1 shows expression 2; any other health
                // keeps the prefab's own expression.
                switch (pipeObject.actualGameObject.GetComponent<Cat.CatHealth>().Health)
                {
                    case 0:
                        expressionManager.StartExpression = 3;
                        expressionManager.TransitionToExpression(3);
                        break;
                    case 1:
                        expressionManager.StartExpression = 2;
                        expressionManager.TransitionToExpression(2);
                        break;
                }

                pipeObject.actualGameObject.GetComponent<CatPartManager>().DestroyCat();

                startPosition = pipeObject.representation.transform.position;
                // The camera follows the representation until ExitPipeFinal gives control back to
                // the cat head.
                FollowPlayer.followPlayerHead = false;
                FollowPlayer.customFollowTarget = pipeObject.representation.transform;
                // The loop stops as soon as j reaches 1 without snapping to endPosition;
                // MoveInPipe sets the exact position once movement begins.
                for (float j = 0f; j < 1f; j += speed / 2f * Time.deltaTime)
                {
                    pipeObject.representation.transform.position = Vector3.Lerp(startPosition, endPosition, j);
                    yield return new WaitForEndOfFrame();
                }

                pipeObject.actualGameObject.gameObject.GetComponent<Cat.CatControls>().AllowControl = true;
            }
            else
            {
                for (float j = 0f; j < 1f; j += speed / 2f * Time.deltaTime)
                {
                    pipeObject.actualGameObject.transform.position = Vector3.Lerp(startPosition, endPosition, j);
                    yield return new WaitForEndOfFrame();
                }

            }

            EnterPipeFinal(pipeObject, end);
        }

        /// <summary>
        /// An end entry starts on the last segment at 0.999, just short of 1, so the first negative
        /// step moves it back along the path rather than out again; a start entry keeps index 0 and
        /// 0.001 from EnterPipe.
        /// </summary>
        void EnterPipeFinal(PipeObject pipeObject, bool end)
        {
            if (end)
            {
                pipeObject.pipeIndex = Positions.Count - 2;
                pipeObject.position = 0.999f;
                endPointObject.GetComponent<Collider2D>().enabled = true;
            }
            else
            {
                startPointObject.GetComponent<Collider2D>().enabled = true;
            }

            if (pipeObject.actualGameObject.GetComponent<Cat.CatPartManager>())
            {
                // Only a cat gets a Rewired controller; objects with a null controller always move
                // on their own in MoveInPipe.
                pipeObject.controller = pipeObject.actualGameObject.GetComponent<Cat.CatControls>().Player;
                ExpressionManager expressionManager = pipeObject.representation.GetComponentInChildren<ExpressionManager>();
                switch (pipeObject.actualGameObject.GetComponent<Cat.CatHealth>().Health)
                {
                    case 0:
                        expressionManager.StartExpression = 3;
                        expressionManager.TransitionToExpression(3);
                        break;
                    case 1:
                        expressionManager.StartExpression = 2;
                        expressionManager.TransitionToExpression(2);
                        break;
                }
            }

            // Marks the entry as done so MoveInPipe and ExitPipe stop ignoring the object, and
            // moves it one step at once.
            pipeObject.animationFinished = true;
            MoveInPipe(pipeObject);
        }

        /// <summary>
        /// Returns at once while an entry or exit animation is running; clearing animationFinished
        /// below also makes a second call a no-op until this exit completes.
        /// </summary>
        internal void ExitPipe(PipeObject pipeObject, bool spawnActualGameObject = true)
        {
            if (!pipeObject.animationFinished)
            {
                return;
            }

            if (pipeObject.cameraTransform != null && !autoPipe && catExitBlockTimer > 0f)
            {
                return;
            }

            loopAudioSource.mute = true;

            pipeObject.animationFinished = false;
            Vector3 direction = new Vector3();
            Vector2 currentPosition = Positions[pipeObject.pipeIndex];
            Vector2 nextPosition = Positions[pipeObject.pipeIndex + 1];
            // The exit direction follows the sign of the last movement along the current segment;
            // for a path (0,0)→(5,0) left at the start with movement -1 it is (-1,0), pointing out
            // of the pipe.
            if (pipeObject.lastMovement > 0f)
            {
                direction = (nextPosition - currentPosition).normalized;
            }
            else
            {
                direction = (currentPosition - nextPosition).normalized;
            }

            pipeObject.exitDirection = direction.normalized;

            // Casts from the representation when there is one, since for the cat the real body no
            // longer exists at the pipe.
            RaycastHit2D junctionCheck;
            if (pipeObject.representation)
            {
                junctionCheck = Physics2D.Raycast(pipeObject.representation.transform.position, direction, 2f, pipeJunctionCheckLayerMask.value);
            }
            else
            {
                junctionCheck = Physics2D.Raycast(pipeObject.actualGameObject.transform.position, direction, 2f, pipeJunctionCheckLayerMask.value);
            }
            bool exitingToJunction = false;
            if (junctionCheck && junctionCheck.transform.GetComponent<PipeJunction>())
            {
                exitingToJunction = true;
            }
            RaycastHit2D pipeCheck = new RaycastHit2D();
            // Takes the first hit whose parent is not this pipe, so this pipe's own caps and end
            // points are ignored, as is any hit with no parent at all.
            RaycastHit2D[] pipeChecks;
            if (pipeObject.representation)
            {
                pipeChecks = Physics2D.RaycastAll(pipeObject.representation.transform.position, direction, 2f, pipeCheckLayerMask.value);
            }
            else
            {
                pipeChecks = Physics2D.RaycastAll(pipeObject.actualGameObject.transform.position, direction, 2f, pipeCheckLayerMask.value);
            }

            foreach (RaycastHit2D raycastHit in pipeChecks)
            {
                if (raycastHit.transform.parent && raycastHit.transform.parent != transform)
                {
                    pipeCheck = raycastHit;
                    break;
                }
            }

            bool exitingToPipe = false;
            if (pipeCheck && pipeCheck.transform.GetComponent<PipeEndPoint>())
            {
                exitingToPipe = true;
            }

            // A fire object with neither a junction nor a pipe ahead is destroyed instead of
            // exiting.
            if (!exitingToJunction && !exitingToPipe && pipeObject.actualGameObject.GetComponent<FireObject>())
            {
                pipeObjects.Remove(pipeObject);
                pipeObject.actualGameObject.GetComponent<FireObject>().Die();
                return;
            }

            // Marks the pipe used only when the object leaves from the end opposite its entry: an
            // end entry must exit moving negative, and a start entry must exit moving positive.
            if (oneTime)
            {
                if ((enteredFromPipeEnd && pipeObject.lastMovement < 0f) || (!enteredFromPipeEnd && pipeObject.lastMovement > 0f))
                {
                    Used = true;
                }
            }

            // Coroutines cannot be started on an inactive object, so the exit is finished straight
            // away at the current position.
            if (!isActiveAndEnabled)
            {
                pipeObject.animationFinished = true;
                ExitPipeFinal(pipeObject, spawnActualGameObject, (direction * 1000f).normalized, junctionCheck, exitingToJunction, pipeCheck, exitingToPipe, pipeObject.representation ? pipeObject.representation.transform.position : pipeObject.actualGameObject.transform.position);
                return;
            }

            StartCoroutine(ExitPipeCoroutine(pipeObject, spawnActualGameObject, (direction * 1000f).normalized, junctionCheck, exitingToJunction, pipeCheck, exitingToPipe));
        }

        /// <summary>
        /// The exit target is 2 units along the direction for ordinary objects and 3 for the cat's
        /// representation; a junction ahead replaces it, and another pipe's end point replaces
        /// both.
        /// </summary>
        IEnumerator ExitPipeCoroutine(PipeObject pipeObject, bool spawnActualGameObject, Vector3 direction, RaycastHit2D junctionCheck, bool exitingToJunction, RaycastHit2D pipeCheck, bool exitingToPipe)
        {
            Vector3 startPosition = pipeObject.actualGameObject.transform.position;
            Vector3 endPosition = pipeObject.actualGameObject.transform.position + (direction * 2f);

            if (pipeObject.actualGameObject.GetComponent<CatPartManager>())
            {
                startPosition = pipeObject.representation.transform.position;
                endPosition = pipeObject.representation.transform.position + (direction * 3f);
            }

            if (exitingToJunction)
            {
                endPosition = junctionCheck.transform.position;
            }

            if (exitingToPipe)
            {
                endPosition = pipeCheck.transform.position;
            }

            if (pipeObject.actualGameObject.GetComponent<CatPartManager>())
            {
                for (float i = 0f; i < 1f; i += speed / 2f * Time.deltaTime)
                {
                    pipeObject.representation.transform.position = Vector3.Lerp(startPosition, endPosition, i);
                    yield return new WaitForEndOfFrame();
                }

                // Snaps to the target, because the loop can stop short of it.
                pipeObject.representation.transform.position = endPosition;
            }
            else
            {
                for (float i = 0f; i < 1f; i += speed / 2f * Time.deltaTime)
                {
                    pipeObject.actualGameObject.transform.position = Vector3.Lerp(startPosition, endPosition, i);
                    yield return new WaitForEndOfFrame();
                }

                pipeObject.actualGameObject.transform.position = endPosition;
            }
            pipeObject.animationFinished = true;
            ExitPipeFinal(pipeObject, spawnActualGameObject, direction, junctionCheck, exitingToJunction, pipeCheck, exitingToPipe, startPosition);
        }

        /// <summary>
        /// A junction takes the object only if no pipe end was found too; in that case the
        /// representation is handed over intact rather than destroyed.
        /// </summary>
        void ExitPipeFinal(PipeObject pipeObject, bool spawnActualGameObject, Vector3 direction, RaycastHit2D junctionCheck, bool exitingToJunction, RaycastHit2D pipeCheck, bool exitingToPipe, Vector3 lerpStartPosition)
        {
            if (exitingToJunction && !exitingToPipe)
            {
                junctionCheck.transform.GetComponent<PipeJunction>().EnterJunction(pipeObject);
            }
            else
            {
                CatPartManager catPartManager = pipeObject.actualGameObject.GetComponent<CatPartManager>();
                CatHealth catHealth = pipeObject.actualGameObject.GetComponent<CatHealth>();
                if (catPartManager && pipeObject.representation)
                {
                    if (spawnActualGameObject)
                    {
                        if (exitingToPipe)
                        {
                            catPartManager.SpawnCat(pipeCheck.transform.position);
                        }
                        else
                        {
                            Vector3 pos = pipeObject.representation.transform.position - (direction.normalized * 0.5f);
                            // Probes 0.25 units in the four directions from the spawn spot; any
                            // hit whose name does not contain "Pipe" counts as a wall, and with
                            // three or more walls the cat dies instead of spawning.
                            Vector3[] dirs = new Vector3[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right };

                            int blockedSides = 0;
                            for (int i = 0; i < 4; i++)
                            {
                                RaycastHit2D hit = Physics2D.Raycast(pos, dirs[i], 0.25f, pipeCheckLayerMask.value);
                                if (hit && !hit.transform.name.Contains("Pipe"))
                                {
                                    blockedSides++;
                                }
                            }

                            if (blockedSides >= 3)
                            {
                                catHealth.Die();
                            }
                            else
                            {
                                catPartManager.SpawnCat(pos);
                            }                                
                        }

                        if (catPartManager.Features)
                        {
                            ExpressionManager expressionManager = catPartManager.Features.GetComponent<ExpressionManager>();
                            switch (catHealth.Health)
                            {
                                case 0:
                                    expressionManager.StartExpression = 3;
                                    expressionManager.TransitionToExpression(3);
                                    break;
                                case 1:
                                    expressionManager.StartExpression = 2;
                                    expressionManager.TransitionToExpression(2);
                                    break;
                            }
                        }
                    }
                    
                    FollowPlayer.followPlayerHead = true;
                    FollowPlayer.customFollowTarget = null;

                    catInPipe = false;
                    catInAutoPipe = false;

                    // Starts the entry block, so the freshly spawned cat cannot re-enter at once.
                    catEnterBlockTimer = catEnterBlockTimerMax;
                }
                
            }

            pipeObjects.Remove(pipeObject);

            // The representation is destroyed, animating from where the exit lerp began, in every
            // case except a hand-off to a junction.
            if (!exitingToJunction || exitingToPipe)
            {
                if (pipeObject.representation)
                {
                    pipeObject.representation.GetComponent<PipeCatRepresentation>().Destroy(lerpStartPosition);
                }
            }

            // One-shot callback: it is cleared after firing so a later exit does not run it again.
            pipeObject.ExitedPipeAction?.Invoke();
            pipeObject.ExitedPipeAction = null;
        }

        /// <summary>
        /// Moves one object along its current segment by one frame, then sets exitNextUpdate when
        /// it passes either end of the path.
        /// </summary>
        void MoveInPipe(PipeObject pipeObject)
        {
            if (!pipeObject.animationFinished)
            {
                return;
            }

            // In an auto pipe a cat holding Action, Liquid or Jump stays still, muting the loop
            // sound; while ActiveProphecyProhibitsControl is above zero those buttons are ignored.
            if (autoPipe && pipeObject.controller != null && Prophet.ActiveProphecyProhibitsControl <= 0)
            {
                if (pipeObject.controller.GetButton("Action") || pipeObject.controller.GetButton("Liquid") || pipeObject.controller.GetButton("Jump"))
                {
                    loopAudioSource.mute = true;
                    return;
                }
            }

            // The loop sound is heard only while a controllable cat rides an auto pipe.
            if (autoPipe && pipeObject.controller != null)
            {
                loopAudioSource.mute = false;
            }
            else
            {
                loopAudioSource.mute = true;
            }

            Vector2 currentPos = Positions[pipeObject.pipeIndex];
            Vector2 nextPos = Positions[pipeObject.pipeIndex + 1];
            float movement = 0f;

            // Automatic movement always heads away from the entry side: -1 toward the start for
            // end entries, +1 toward the end otherwise.
            if ((autoPipe || pipeObject.controller == null))
            {
                if (pipeObject.enteredFromExit)
                {
                    movement = -1f;
                }
                else
                {
                    movement = 1f;
                }
            }
            else
            {
                // Manual movement uses the stick axis that matches the segment's orientation,
                // negated when the segment points left or down, so pushing right always moves
                // right on screen; a segment that is neither horizontal nor vertical gives no
                // movement.
                float horizontal = pipeObject.controller.GetAxis("Move Horizontal");
                float vertical = pipeObject.controller.GetAxis("Move Vertical");

                Vector2 currentPosValue = Positions[pipeObject.pipeIndex];
                Vector2 nextPosValue = Positions[pipeObject.pipeIndex + 1];

                if (Mathf.Approximately(currentPosValue.y, nextPosValue.y))
                {
                    if (nextPosValue.x < currentPosValue.x)
                    {
                        movement = -horizontal;
                    }
                    else
                    {
                        movement = horizontal;
                    }
                }
                else if (Mathf.Approximately(currentPosValue.x, nextPosValue.x))
                {
                    if (nextPosValue.y < currentPosValue.y)
                    {
                        movement = -vertical;
                    }
                    else
                    {
                        movement = vertical;
                    }
                }
            }

            // The sign stored here sets the exit direction and the oneTime check in ExitPipe.
            pipeObject.lastMovement = movement;
            // Dividing by the segment length keeps world speed constant: with speed 28, a 7-unit
            // segment and dt 0.02 the parameter rises 0.08, which is 0.56 units; objects named
            // "Pipe Enemy" move at 80 % of that.
            if (pipeObject.actualGameObject.name == "Pipe Enemy")
            {
                pipeObject.position += movement / Vector2.Distance(currentPos, nextPos) * (speed * 0.8f) * Time.deltaTime;
            }
            else
            {
                pipeObject.position += movement / Vector2.Distance(currentPos, nextPos) * speed * Time.deltaTime;
            }

            if (pipeObject.representation)
            {
                pipeObject.representation.transform.position = Vector3.Lerp(currentPos, nextPos, pipeObject.position);
            }
            else
            {
                pipeObject.actualGameObject.transform.position = Vector3.Lerp(currentPos, nextPos, pipeObject.position);
            }

            // Passing an interior point moves to the neighboring segment and sets position to
            // exactly 1 or 0 there, dropping any overshoot; passing the first or last point flags
            // the object for exit.
            if (pipeObject.position <= 0f)
            {
                if (pipeObject.pipeIndex == 0)
                {
                    pipeObject.exitNextUpdate = true;
                }
                else
                {
                    pipeObject.position = 1f;
                    pipeObject.pipeIndex--;
                }
            }
            else if (pipeObject.position >= 1f)
            {
                if (pipeObject.pipeIndex == Positions.Count - 2)
                {
                    pipeObject.exitNextUpdate = true;
                }
                else
                {
                    pipeObject.position = 0f;
                    pipeObject.pipeIndex++;
                }
            }
        }

        /// <summary>
        /// Linear search; returns null when the object is not inside this pipe.
        /// </summary>
        public PipeObject GetPipeObjectOfGameObject(GameObject g)
        {
            foreach (PipeObject pipeObject in pipeObjects)
            {
                if (pipeObject.actualGameObject == g)
                {
                    return pipeObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the cleaned path back into the shape points so the editor shows what the pipe
        /// will use, and deletes leftover points without recording undo actions; it runs only in
        /// edit mode or while an object named "Editor Toggle Parent" exists.
        /// </summary>
        private void MakeShapePointsMatch()
        {

            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit && !GameObject.Find("Editor Toggle Parent"))
            {
                return;
            }

            UpdatePositions();

            int i = 0;
            for (; i < Positions.Count; i++)
            {
                shape.Points[i].transform.position = Positions[i];
            }

            List<Point> pointsToDelete = new List<Point>();
            for (int j = i; j < shape.Points.Count; j++)
            {
                pointsToDelete.Add(shape.Points[j]);
            }


            foreach (Point point in pointsToDelete)
            {
                UndoManager.IgnoreNextActionRecord = true;
                shape.DeletePoint(point);
            }

            editorLineRenderer.positionCount = Positions.Count;
            editorLineRenderer.SetPositions(Positions.ToArray());

            UpdateCollider();
            UpdateLineRenderers();
            UpdateCorners();
            UpdateEndPoints();
            UpdateCaps();

            // Deleting points changes the shape and can remove more points on the next clean-up,
            // so it repeats until a pass deletes nothing; each repeat needs at least one deletion,
            // so the point count shrinks every time.
            if (pointsToDelete.Count > 0)
            {
                MakeShapePointsMatch();
            }
        }

        /// <summary>
        /// Rebuilds Positions from the shape points, only in the editor and with at least two
        /// points, then refreshes the collider, line, corners, end points and caps.
        /// </summary>
        void UpdatePositions()
        {
            if (shape.Points.Count < 2)
            {
                return;
            }

            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit && !GameObject.Find("Editor Toggle Parent"))
            {
                return;
            }

            if (ItemManager.cachedState != PolyMap.State.Editor)
            {
                return;
            }

            int iterationCount = 1;

            // Each point is snapped so it differs from the previous kept point along one axis
            // only, keeping whichever axis it is farther along; from (0,0), a point at (5,1)
            // becomes (5,0), and a tie such as (3,3) becomes (0,3).
            Vector3 lastPosition = shape.Points[0].transform.position;
            for (int j = 0; j < iterationCount; j++)
            {
                List<Vector3> positions = new List<Vector3>();
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    if (i == 0)
                    {
                        positions.Add(shape.Points[i].transform.position);
                    }
                    else
                    {
                        Vector3 desiredPosition = shape.Points[i].transform.position;
                        float lastPosDistX = Mathf.Abs(desiredPosition.x - lastPosition.x);
                        float lastPosDistY = Mathf.Abs(desiredPosition.y - lastPosition.y);
                        // A point on top of the previous kept point is dropped, so no segment has
                        // zero length.
                        if (lastPosDistX == 0f && lastPosDistY == 0f)
                        {
                            continue;
                        }

                        if (lastPosDistX <= lastPosDistY)
                        {
                            desiredPosition.x = lastPosition.x;
                        }
                        else
                        {
                            desiredPosition.y = lastPosition.y;
                        }

                        positions.Add(desiredPosition);
                        lastPosition = desiredPosition;
                    }
                }
                // Replaces the list object itself instead of filling the old one.
                Positions = positions;
            }

            // Removes interior points that lie in a straight line with both neighbors; for
            // (0,0),(2,0),(5,0) the middle point goes.
            for (int i = 1; i < Positions.Count - 1; i++)
            {
                lastPosition = Positions[i - 1];
                Vector3 currentPosition = Positions[i];
                Vector3 nextPosition = Positions[i + 1];

                bool verticalLine = currentPosition.x == lastPosition.x && currentPosition.x == nextPosition.x;
                bool horizontalLine = currentPosition.y == lastPosition.y && currentPosition.y == nextPosition.y;
                if (verticalLine || horizontalLine)
                {
                    Positions.Remove(Positions[i]);
                }
            }

            UpdateCollider();
            UpdateLineRenderers();
            UpdateCorners();
            UpdateEndPoints();
            UpdateCaps();
        }

        /// <summary>
        /// Copies Positions into the edge collider as 2D points, dropping z.
        /// </summary>
        void UpdateCollider()
        {
            Vector2[] positions = new Vector2[Positions.Count];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = Positions[i];
            }
            edgeCollider.points = positions;
        }

        /// <summary>
        /// Tints the two child sprites of each end point with this object's LineRenderer color and
        /// turns the end point toward its neighboring path point; a start at (0,0) with
        /// Positions[1] at (0,4) gets atan2(4,0) = 90°.
        /// </summary>
        private void UpdateEndPoints()
        {
            if (Positions.Count < 2)
            {
                return;
            }

            foreach (PipeEndPoint endPoint in transform.GetComponentsInChildren<PipeEndPoint>())
            {
                endPoint.transform.GetChild(0).GetComponent<SpriteRenderer>().color = GetComponent<LineRenderer>().material.color;
                endPoint.transform.GetChild(1).GetComponent<SpriteRenderer>().color = GetComponent<LineRenderer>().material.color;
                Vector3 angles = endPoint.transform.eulerAngles;

                Vector2 deltaPos = new Vector2();
                if (endPoint.End)
                {
                    deltaPos = Positions[Positions.Count - 2] - endPoint.transform.position;
                }
                else
                {
                    deltaPos = Positions[1] - endPoint.transform.position;
                }
                angles.z = Mathf.Atan2(deltaPos.y, deltaPos.x) * Mathf.Rad2Deg;
                endPoint.transform.eulerAngles = angles;
            }
        }

        /// <summary>
        /// Keeps existing corners when the count still matches, and spawns a corner only at an
        /// interior point that has none at exactly that position.
        /// </summary>
        private void UpdateCorners()
        {
            if (cornerObjects.Count != Positions.Count - 2)
            {
                foreach (GameObject cornerObject in cornerObjects)
                {
                    Destroy(cornerObject);
                }
                cornerObjects.Clear();
            }

            if (cornerObjectPrefab && Positions.Count > 2)
            {
                for (int i = 1; i < Positions.Count - 1; i++)
                {
                    bool alreadyPlaced = false;
                    foreach (GameObject cornerObject in cornerObjects)
                    {
                        if (cornerObject.transform.position == Positions[i])
                        {
                            alreadyPlaced = true;
                            break;
                        }
                    }
                    if (!alreadyPlaced)
                    {
                        GameObject g = Instantiate(cornerObjectPrefab, Positions[i], Quaternion.identity);
                        g.transform.SetParent(transform);
                        Vector3 lastPosition = Positions[i - 1];
                        Vector3 nextPosition = Positions[i + 1];
                        // Each rotation is set by where the two neighbors lie: with the previous
                        // point at (5,0), the corner at (0,0) and the next at (0,5), only the
                        // first test passes, so that corner turns 180°.
                        if ((g.transform.position.x < lastPosition.x && g.transform.position.y < nextPosition.y) || (g.transform.position.x < nextPosition.x && g.transform.position.y < lastPosition.y))
                        {
                            g.transform.Rotate(new Vector3(0f, 0f, 180f));
                        }
                        if ((g.transform.position.x > lastPosition.x && g.transform.position.y < nextPosition.y) || (g.transform.position.x > nextPosition.x && g.transform.position.y < lastPosition.y))
                        {
                            g.transform.Rotate(new Vector3(0f, 0f, 270f));
                        }
                        if ((g.transform.position.x < lastPosition.x && g.transform.position.y > nextPosition.y) || (g.transform.position.x < nextPosition.x && g.transform.position.y > lastPosition.y))
                        {
                            g.transform.Rotate(new Vector3(0f, 0f, 90f));
                        }

                        cornerObjects.Add(g);
                    }
                }

                for (int i = 0; i < cornerObjects.Count; i++)
                {
                    // Corners take the same color as this object's LineRenderer.
                    cornerObjects[i].GetComponent<SpriteRenderer>().color = GetComponent<LineRenderer>().material.color;
                }
            }
        }

        /// <summary>
        /// Creates the two caps on first use, then keeps them on the first and last path points.
        /// </summary>
        void UpdateCaps()
        {
            if (Positions.Count == 0)
            {
                return;
            }

            if (capObjectPrefab)
            {
                if (!startPointObject)
                {
                    startPointObject = Instantiate(capObjectPrefab, Positions[0], Quaternion.identity, transform);
                }
                startPointObject.transform.position = Positions[0];
                if (!endPointObject)
                {
                    endPointObject = Instantiate(capObjectPrefab, Positions[Positions.Count - 1], Quaternion.identity, transform);
                }
                endPointObject.transform.position = Positions[Positions.Count - 1];
            }
        }

        /// <summary>
        /// Shows or hides the auto-pipe line renderers and the second child sprite of each end
        /// point, to match autoPipe.
        /// </summary>
        void UpdateAutoPipeVisualization()
        {
            if (!autoPipe)
            {
                foreach (LineRenderer autoPipeLineRenderer in autoPipeLineRenderers)
                {
                    autoPipeLineRenderer.enabled = false;
                }

                foreach (PipeEndPoint endPoint in transform.GetComponentsInChildren<PipeEndPoint>())
                {
                    endPoint.transform.GetChild(1).GetComponent<SpriteRenderer>().enabled = false;
                }

                return;
            }
            
            foreach (LineRenderer autoPipeLineRenderer in autoPipeLineRenderers)
            {
                autoPipeLineRenderer.enabled = true;
            }

            foreach (PipeEndPoint endPoint in transform.GetComponentsInChildren<PipeEndPoint>())
            {
                endPoint.transform.GetChild(1).GetComponent<SpriteRenderer>().enabled = true;
            }
        }

        /// <summary>
        /// Gives the main, auto-pipe, flash and warning lines the same points, so all the layers
        /// line up.
        /// </summary>
        void UpdateLineRenderers()
        {
            lineRenderer.positionCount = Positions.Count;
            lineRenderer.SetPositions(Positions.ToArray());

            foreach (LineRenderer autoPipeLineRenderer in autoPipeLineRenderers)
            {
                autoPipeLineRenderer.positionCount = Positions.Count;
                autoPipeLineRenderer.SetPositions(Positions.ToArray());
            }

            pipeFlashLineRenderer.positionCount = Positions.Count;
            pipeFlashLineRenderer.SetPositions(Positions.ToArray());

            pipeFlashWarningLineRenderer.positionCount = Positions.Count;
            pipeFlashWarningLineRenderer.SetPositions(Positions.ToArray());
        }

        /// <summary>
        /// Turning flash on, or any later shape or item change while it is on, stops a running
        /// flash and sets the cooldown to 0, so the next play frame starts a fresh Flash.
        /// </summary>
        void UpdatePipeFlashVisualization()
        {
            if (!flash)
            {
                pipeFlashLineRenderer.enabled = false;
                pipeFlashLineRenderer.material.color = Color.clear;
                pipeFlashWarningLineRenderer.material.color = Color.clear;
                return;
            }

            pipeFlashLineRenderer.enabled = true;
            pipeFlashLineRenderer.material.color = pipeFlashDamageColor;
            pipeFlashWarningLineRenderer.material.color = pipeFlashDamageColor;

            if (flashCoroutine != null)
            {
                StopCoroutine(flashCoroutine);
                flashCoroutine = null;
                currentFlashCooldown = 0f;
            }
        }

        /// <summary>
        /// Moves the audio source to the point on the path nearest the cat, picking the segment
        /// whose midpoint is closest, then projecting onto that segment and clamping to it; for a
        /// segment (0,0)→(10,0) and the cat at (3,4) it lands at (3,0).
        /// </summary>
        void UpdatePipeAudioSourcePosition()
        {
            Vector3 catPos = playerCat.GetCatCenter();

            if (catPos == Vector3.zero)
            {
                foreach (PipeObject pipeObject in pipeObjects)
                {
                    if (pipeObject.actualGameObject.name == "Cat")
                    {
                        catPos = pipeObject.representation.transform.position;
                        break;
                    }
                }
            }

            float[] distances = new float[Positions.Count - 1];

            for (int i = 0; i < distances.Length; i++)
            {
                distances[i] = Vector2.Distance(catPos, Vector2.Lerp(Positions[i], Positions[i + 1], 0.5f));
            }

            int minIndex = 0;

            for (int i = 0; i < distances.Length; i++)
            {
                if (distances[i] < distances[minIndex])
                {
                    minIndex = i;
                }
            }

            Vector3 segment1 = Positions[minIndex];
            Vector3 segment2 = Positions[minIndex + 1];

            Vector3 p = segment1 + (Vector3.Project(catPos - segment1, segment1 - segment2));

            p.x = Mathf.Clamp(p.x, Mathf.Min(segment1.x, segment2.x), Mathf.Max(segment1.x, segment2.x));
            p.y = Mathf.Clamp(p.y, Mathf.Min(segment1.y, segment2.y), Mathf.Max(segment1.y, segment2.y));

            audioSource.transform.position = p;
        }

        /// <summary>
        /// Fades the flash line in over flashBuildUpTime, flashes white with the flash clip, and
        /// damages every object inside that has a CatHealth; it holds for three frames, fades out,
        /// restarts the cooldown and clears its own handle so Update can start the next one.
        /// </summary>
        IEnumerator Flash()
        {
            pipeFlashLineRenderer.material.color = Color.clear;
            for (float i = 0; i < flashBuildUpTime; i += Time.deltaTime)
            {
                pipeFlashLineRenderer.material.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), pipeFlashDamageColor, i / flashBuildUpTime);
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();

            pipeFlashLineRenderer.material.color = Color.white;
            audioSource.volume = 1f;
            audioSource.loop = false;
            audioSource.clip = flashClip;
            audioSource.Play();

            // Only objects with a CatHealth are hurt, and the static hook fires once for each of
            // them.
            foreach (PipeObject pipeObject in pipeObjects)
            {
                CatHealth health = pipeObject.actualGameObject.GetComponent<CatHealth>();
                if (health)
                {
                    health.TakeDamage();
                    flashHurtCatAction?.Invoke();
                }
            }

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            pipeFlashLineRenderer.material.color = pipeFlashDamageColor;
            for (float i = 0; i < flashBuildUpTime / 8f; i += Time.deltaTime)
            {
                pipeFlashLineRenderer.material.color = Color.Lerp(pipeFlashDamageColor, new Color(1f, 1f, 1f, 0f), i / flashBuildUpTime / 8f);
                yield return new WaitForEndOfFrame();
            }

            pipeFlashLineRenderer.material.color = Color.clear;

            // The cooldown restarts only once the whole sequence has finished, so the time between
            // flashes is flashCooldown plus the length of this coroutine.
            currentFlashCooldown = flashCooldown;

            flashCoroutine = null;
        }
    }
}
