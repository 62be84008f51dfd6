/*
 * Moves one other editor item back and forth along this line's path during play mode, and shows a
 * spinning, sounding indicator on the moving item. The link to the moved item is kept as a GUID
 * and resolved again through ItemManager on load, selection, mode changes and duplication. Editor
 * and play events are subscribed in OnEnable and removed in OnDisable. On entering play state,
 * CheckState starts the MoveItem coroutine. MoveItem runs one pass along the play line's points
 * and then starts itself again, reversing the points when pingPong is set. The movingItem flag
 * stops two passes from overlapping and tells Update whether to pin the item to the line's first
 * point.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using PolyMap;

[DataEditorComponent("EDITOR_DATAEDITOR_MOVINGLINE_TITLE")]
public class MovingItemLine : MonoBehaviour
{

    /// <summary>
    /// Saved link to the moved item; an empty string means no item is linked.
    /// </summary>
    [SerializeField] string moveableItemGUID;
    /// <summary>
    /// True while a MoveItem pass is running; while false, Update keeps the item at the line's
    /// first point.
    /// </summary>
    bool movingItem;

    [SerializeField] [PolyMap.IgnoreWhenSaving] GameObject movementIndicatorPrefab;
    GameObject movementIndicator;
    Spinner movementIndicatorSpinner;
    SimpleScaleAnimation movementIndicatorScaleAnimation;
    AudioSource movementIndicatorAudioSource;

    [DataEditorSlider("GENERIC_UILABEL_SPEED", 1, 20, true, false, true)] public float movementSpeed = 5.5f;
    [DataEditorToggle("EDITOR_DATAEDITOR_MOVINGLINE_PINGPONG_TOGGLE_LABEL")] public bool pingPong = true;

    [PolyMap.IgnoreWhenSaving] public GameObject currentMoveableItem;
    Collider2D currentMoveableItemCollider;

    [DataEditorToggle("GENERIC_UILABEL_TURBO")] public bool turbo = false;
    [DataEditorToggle("EDITOR_DATAEDITOR_MOVINGLINE_STARTONPLAYERCOLLISION_TOGGLE_LABEL")] public bool startOnPlayerCollision;
    /// <summary>
    /// Set by Update once the moved item's collider touches the player layer; MoveItem waits on
    /// this flag when startOnPlayerCollision is set.
    /// </summary>
    bool playerCollided;
    [SerializeField] [PolyMap.IgnoreWhenSaving] LayerMask playerLayerMask;

    /// <summary>
    /// While true, MoveItem's step size is multiplied by zero, so the item stops where it is, and
    /// the indicator sound is muted in play.
    /// </summary>
    public bool freezeItem;

    [SerializeField] [PolyMap.IgnoreWhenSaving] LineRenderer playModeLineRenderer;
    [SerializeField] [PolyMap.IgnoreWhenSaving] LineRenderer editorGuideLineRenderer;
    [SerializeField] [PolyMap.IgnoreWhenSaving] GameObject editorGuideParticleSystem;
    [PolyMap.IgnoreWhenSaving] List<GameObject> editorGuideParticleSystems = new List<GameObject>();

    void Start()
    {
        UpdateMoveableItem();
        CheckState(ItemManager.cachedState);
    }

    void OnEnable()
    {
        playerCollided = false;

        MapManager.PolyMapLoadedAction += OnMapOrLevelLoaded;
        MapManager.PolyMapLoadedToEditorAction += OnMapOrLevelLoaded;
        LevelSelect.LoadLevelAction += OnMapOrLevelLoaded;
        ItemManager.ItemsMoveStartAction += ShowDragGuide;
        ItemManager.ItemsMoveEndAction += HideDragGuide;
        RoomEditor.PlayModeActivatedAction += HideDragGuide;

        GetComponent<Item>().ItemDuplicatedAction += OnItemDuplicate;
        GetComponent<Item>().ItemSelectedAction += UpdateMoveableItem;
        GetComponent<Item>().StateChangedAction += CheckState;
        GetComponent<Item>().ItemDraggedOnTopAction += OnItemOverlap;
        GetComponent<Item>().ItemAboutToBeDestroyedAction += DestroyMoveableItem;

        RoomEditor.PlayModeActivatedAction += UpdateMoveableItem;
        RoomEditor.EditModeActivatedAction += UpdateMoveableItem;
        // When the cat dies, the movement restarts from the start of the path.
        GameObject.Find("Cat").GetComponent<Cat.CatHealth>().DeathAction += RestartItemMovement;
    }

    void OnDisable()
    {
        playerCollided = false;

        MapManager.PolyMapLoadedAction -= OnMapOrLevelLoaded;
        MapManager.PolyMapLoadedToEditorAction -= OnMapOrLevelLoaded;
        LevelSelect.LoadLevelAction -= OnMapOrLevelLoaded;
        ItemManager.ItemsMoveStartAction -= ShowDragGuide;
        ItemManager.ItemsMoveEndAction -= HideDragGuide;
        RoomEditor.PlayModeActivatedAction -= HideDragGuide;

        GetComponent<Item>().ItemDuplicatedAction -= OnItemDuplicate;
        GetComponent<Item>().ItemSelectedAction -= UpdateMoveableItem;
        GetComponent<Item>().StateChangedAction -= CheckState;
        GetComponent<Item>().ItemDraggedOnTopAction -= OnItemOverlap;
        GetComponent<Item>().ItemAboutToBeDestroyedAction -= DestroyMoveableItem;

        RoomEditor.PlayModeActivatedAction -= UpdateMoveableItem;
        RoomEditor.EditModeActivatedAction -= UpdateMoveableItem;
        // The death event is unsubscribed only if an object named Cat is found, and any exception
        // here is swallowed.
        try
        {
            GameObject catGO = GameObject.Find("Cat");
            if(catGO)
            {
                catGO.GetComponent<Cat.CatHealth>().DeathAction -= RestartItemMovement;
            }
        }
        catch
        {
        }

        StopAllCoroutines();
    }

    /// <summary>
    /// Makes an item dragged onto this line its moved item and deletes any item it moved before;
    /// ids on the "Line/Orbit" ban list are ignored.
    /// </summary>
    void OnItemOverlap(Item item)
    {
        if(PolyHelper.IsItemInBanList("Line/Orbit", item.data.id))
        {
            return;
        }
        if(currentMoveableItem)
        {
            DestroyMoveableItem();
        }
        currentMoveableItem = item.gameObject;
        moveableItemGUID = item.data.guid;
        Shape shapeScript = currentMoveableItem.GetComponent<Shape>();
        // Shape items are reset to a vertical two-point shape from (0,4) to (0,-4) before they are
        // linked.
        if (shapeScript)
        {
            shapeScript.LoadDefaultPoints();
            shapeScript.Points[0].transform.position = new Vector3(0f, 4f, 0f);
            shapeScript.Points[1].transform.position = new Vector3(0f, -4f, 0f);
            shapeScript.UpdateShape(true);
        }
        UpdateMoveableItem();
    }

    /// <summary>
    /// When this line is duplicated, the moved item is duplicated too, and the new line is pointed
    /// at the copy's GUID.
    /// </summary>
    void OnItemDuplicate(Item newItem)
    {
        if (!currentMoveableItem)
        {
            return;
        }
        Item duplicate_item = ItemManager.DuplicateItem(currentMoveableItem.GetComponent<Item>());

        newItem.GetComponent<MovingItemLine>().moveableItemGUID = duplicate_item.data.guid;
        newItem.GetComponent<MovingItemLine>().UpdateMoveableItem();
    }

    void Update()
    {
        // While no pass is running, the item is pinned to the first point of this line's Shape;
        // exceptions, such as a Shape with no points yet, are swallowed.
        if(currentMoveableItem && !movingItem)
        {
            try
            {
                currentMoveableItem.transform.position = transform.TransformPoint((Vector3)GetComponent<Shape>().pointData[0].position);
                if (currentMoveableItem.GetComponent<Shape>())
                {
                    currentMoveableItem.transform.position = (Vector3)GetComponent<Shape>().pointData[0].position;
                }
            }
            catch
            {
            }
        }

        if(movementIndicator && currentMoveableItem)
        {
            movementIndicator.transform.localPosition = currentMoveableItem.transform.position;
            // Maps speed 1..20 linearly onto pitch 0.5..3.0; the default 5.5 gives 0.5 +
            // 4.5*2.5/19 ≈ 1.09.
            movementIndicatorAudioSource.pitch = 0.5f + (movementSpeed - 1f) * 2.5f / 19f;
            if(RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit)
            {
                movementIndicatorSpinner.zRotationSpeed = -movementSpeed * 20f;
                movementIndicatorAudioSource.mute = true;
            }
            else if((startOnPlayerCollision && playerCollided) || !startOnPlayerCollision)
            {
                movementIndicatorAudioSource.mute = freezeItem;
            }
            else
            {
                movementIndicatorAudioSource.mute = true;
            }
        }

        // Grows the indicator back from zero at 4 units per second, so it reaches full size in
        // about 0.25 s.
        if(startOnPlayerCollision && playerCollided)
        {
            if(movementIndicator.transform.localScale.x < 1f)
            {
                movementIndicator.transform.localScale += new Vector3(4f, 4f, 0f) * Time.deltaTime;
            }
            else
            {
                movementIndicator.transform.localScale = Vector3.one;
            }
            
        }

        // Detects the player's first touch; the flag stays set until OnEnable, OnDisable or
        // RestartItemMovement clears it.
        if(!playerCollided && startOnPlayerCollision && currentMoveableItem && currentMoveableItemCollider.IsTouchingLayers((int)playerLayerMask))
        {
            playerCollided = true;
            return;
        }
    }

    void UpdateMoveableItem()
    {
        UpdateMoveableItem(false);
    }

    void OnMapOrLevelLoaded(string _)
    {
        UpdateMoveableItem();
    }

    /// <summary>
    /// Resolves moveableItemGUID to currentMoveableItem, finds its collider and creates the
    /// indicator once; removeCurrent deletes the current item first and clears the link. Any
    /// exception is swallowed.
    /// </summary>
    void UpdateMoveableItem(bool removeCurrent)
    {
        try
        {
            if(removeCurrent)
            {
                DestroyMoveableItem();
                moveableItemGUID = "";
            }

            if(moveableItemGUID != "")
            {
                Item itemWithGuid = ItemManager.GetItemWithGUID(moveableItemGUID);
                if(itemWithGuid)
                {
                    currentMoveableItem = itemWithGuid.gameObject;
                }
                else
                {
                    // If no item has the GUID, the link is cleared and the method runs again
                    // without a GUID lookup.
                    moveableItemGUID = "";
                    UpdateMoveableItem(false);
                    return;
                }
            }
            
            if (currentMoveableItem)
            {
                // Subscribes so this line runs its lookup again when the moved item is about to be
                // destroyed.
                currentMoveableItem.GetComponent<Item>().ItemAboutToBeDestroyedAction += UpdateMoveableItem;
                // Items whose name contains "Parent" have their collider on a child, so the first
                // child with a Collider2D is used.
                if(currentMoveableItem.name.IndexOf("Parent") == -1)
                {
                    currentMoveableItemCollider = currentMoveableItem.GetComponent<Collider2D>();
                }
                else
                {
                    for(int i = 0; i < currentMoveableItem.transform.childCount; i++)
                    {
                        currentMoveableItemCollider = currentMoveableItem.transform.GetChild(i).GetComponent<Collider2D>();
                        if(currentMoveableItemCollider != null)
                        {
                            break;
                        }
                    }
                }
                if(currentMoveableItem.GetComponent<Item>().data.id == 53)
                {
                    currentMoveableItem.GetComponent<Shape>().MirrorTwoPointLine = true;
                }

                // The indicator is made once and parented to this line; the check on this skips it
                // if this component has already been destroyed.
                if(movementIndicator == null && this != null)
                {
                    movementIndicator = Instantiate(movementIndicatorPrefab, currentMoveableItem.transform.position, Quaternion.identity, transform);
                    movementIndicatorSpinner = movementIndicator.GetComponentInChildren<Spinner>();
                    movementIndicatorScaleAnimation = movementIndicator.GetComponentInChildren<SimpleScaleAnimation>();
                    movementIndicatorAudioSource = movementIndicator.GetComponent<AudioSource>();
                    movementIndicatorSpinner.zRotationSpeed = -movementSpeed * 20f;
                    if(startOnPlayerCollision && !playerCollided)
                    {
                        // The indicator is hidden at zero scale until the player touches the item,
                        // and Update then grows it.
                        movementIndicator.transform.localScale = Vector3.zero;
                    }
                }
            }
        }
        catch
        {
        }
    }

    void DestroyMoveableItem()
    {
        if (currentMoveableItem)
        {
            ItemManager.DeleteItem(currentMoveableItem.GetComponent<Item>(), false);
        }
    }

    /// <summary>
    /// On play, takes a snapshot of the play line renderer's positions and starts a pass; any other
    /// state stops all passes and clears movingItem so Update pins the item again.
    /// </summary>
    void CheckState(State state)
    {
        if (state == State.Play)
        {
            Vector3[] points = new Vector3[playModeLineRenderer.positionCount];
            playModeLineRenderer.GetPositions(points);
            StartCoroutine(MoveItem(points));
        }
        else
        {
            this.StopAllCoroutines();
            movingItem = false;
        }
    }

    /// <summary>
    /// Flags are cleared before the new pass because MoveItem exits at once if movingItem is still
    /// true; clearing playerCollided makes a collision-started line wait for the player again.
    /// </summary>
    void RestartItemMovement()
    {
        movingItem = false;
        playerCollided = false;
        StopAllCoroutines();
        Vector3[] points = new Vector3[playModeLineRenderer.positionCount];
        playModeLineRenderer.GetPositions(points);
        StartCoroutine(MoveItem(points));
    }

    /// <summary>
    /// Lerps the item from its current position through each point in turn, then starts the next
    /// pass.
    /// </summary>
    IEnumerator MoveItem(Vector3[] points)
    {
        if(movingItem || currentMoveableItem == null)
        {
            yield break;
        }
        movingItem = true;

        // If the Shape has no points yet, waits for them and reads the line renderer again,
        // because the first snapshot was taken too early.
        if(GetComponent<Shape>().Points.Count == 0)
        {
            yield return new WaitUntil(() => GetComponent<Shape>().Points.Count != 0);
            points = new Vector3[playModeLineRenderer.positionCount];
            playModeLineRenderer.GetPositions(points);
        }

        if (currentMoveableItem == null)
        {
            yield break;
        }

        if(!currentMoveableItem.GetComponent<Shape>())
        {
            currentMoveableItem.transform.position = points[0];
        }

        // The pass waits here until Update sees the player touch the item.
        if (startOnPlayerCollision)
        {
            yield return new WaitUntil(() => playerCollided == true);
        }

        if (currentMoveableItem == null)
        {
            yield break;
        }

        Vector3 moveableItemPreviousPosition = currentMoveableItem.transform.position;

        for (int i = 0; i < points.Length; i++)
        {
            if (!currentMoveableItem)
            {
                yield break;
            }

            Vector2 point = points[i];

            float distance = Vector3.Distance(moveableItemPreviousPosition, point);

            // Each frame adds deltaTime * speed / distance to j; for example, a 4-unit segment at
            // speed 5.5 and 60 fps adds about 0.023, so it takes about 44 frames. Turbo uses 60 in
            // place of the speed, and freezeItem makes the step zero.
            if(distance != 0)
            {
                for (float j = 0; j < 1; j += (Time.deltaTime / distance) * (turbo ? 60 : movementSpeed) * (freezeItem ? 0 : 1))
                {
                    currentMoveableItem.transform.position = Vector3.Lerp(
                    moveableItemPreviousPosition,
                    point,
                    j
                    );

                    yield return new WaitForEndOfFrame();
                }
            }

            // Items without a Shape are snapped onto the exact point, because the lerp stops just
            // short of j = 1.
            if(!currentMoveableItem.GetComponent<Shape>())
            {
                currentMoveableItem.transform.position = point;
            }
            moveableItemPreviousPosition = point;
        }

        // movingItem is cleared before the next pass starts itself, or that pass's guard would end
        // it at once.
        movingItem = false;
        if(currentMoveableItem)
        {
            if (pingPong)
            {
                // pingPong sends the next pass back along the reversed path and flips the
                // spinner's direction; without it, the next pass starts again from the first
                // point.
                Array.Reverse(points);
                if(movementIndicator)
                {
                    movementIndicatorSpinner.zRotationSpeed = -movementIndicatorSpinner.zRotationSpeed;
                }
            }
            StartCoroutine(MoveItem(points));
        }
    }

    /// <summary>
    /// Shows the guide only when exactly one item is dragged and its id is not banned, with one
    /// particle effect at the midpoint of each segment, so n points give n-1 effects.
    /// </summary>
    void ShowDragGuide(Item[] items)
    {
        if(items.Length != 1 || PolyHelper.IsItemInBanList("Line/Orbit", items[0].data.id))
        {
            return;
        }
        editorGuideLineRenderer.enabled = true;
        Shape shapeScript = GetComponent<Shape>();
        for (int i = 0; i < shapeScript.Points.Count - 1; i++)
        {
            
            editorGuideParticleSystems.Add(Instantiate(editorGuideParticleSystem,
            Vector3.Lerp(shapeScript.Points[i].storableData.position, shapeScript.Points[i + 1].storableData.position, 0.5f)
            , Quaternion.identity));
            editorGuideParticleSystems[editorGuideParticleSystems.Count - 1].GetComponent<ParticleSystem>().Play();
        }
    }

    void HideDragGuide()
    {
        HideDragGuide(null);
    }

    /// <summary>
    /// The argument is not used; the method hides the guide line and destroys every spawned guide
    /// effect.
    /// </summary>
    void HideDragGuide(Item[] items)
    {
        editorGuideLineRenderer.enabled = false;
        for (int i = 0; i < editorGuideParticleSystems.Count; i++)
        {
            Destroy(editorGuideParticleSystems[i]);
        }
        editorGuideParticleSystems.Clear();
        editorGuideParticleSystems.Capacity = 0;
    }

}
