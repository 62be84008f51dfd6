using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PolyMap;

/// <summary>
/// Controls the behavior of hints you see on the edges of your screen in-game.
/// </summary>
[DataEditorComponent("EDITOR_DATAEDITOR_VIEWPORTHINT_TITLE")]
public class ViewportHint : MonoBehaviour
{
    [SerializeField, IgnoreWhenSaving]
    private bool showHint;

    /// <summary>
    /// Every assignment restarts the scale animation from 0, so callers only assign when the value
    /// actually changes; assigning every frame would hold the hint at the start of its animation.
    /// </summary>
    private bool ShowHint
    {
        get => showHint;
        set
        {
            showHint = value;

            hintShowAnimationTime = 0.0f;
        }
    }

    private bool playerInsideCollider = false;

    [DataEditorToggle("EDITOR_DATAEDITOR_VIEWPORTHINT_ALWAYSSHOW_TOGGLE_LABEL")]
    public bool alwaysShow = false;

    private float hintShowAnimationTime = 0f;
    private bool hintOutsideViewport = false;

    #region hintObject

    [SerializeField, IgnoreWhenSaving]
    private GameObject hintPrefab;

    private GameObject hint;

    #endregion

    [DataEditorToggle("EDITOR_DATAEDITOR_VIEWPORTHINT_USESTATICPOINT_TOGGLE_LABEL")]
    public bool useStaticPoint = false;

    #region staticPoint

    [SerializeField, IgnoreWhenSaving]
    private GameObject staticPointPrefab;

    private GameObject staticPoint;

    /// <summary>
    /// The position in the world to hint at 
    /// </summary>
    public Vector2 staticPointPosition = Vector2.zero;

    /// <summary>
    /// Whether the static point position has been loaded (or set) yet.
    /// If not, the static point will spawn at the main camera's position.
    /// </summary>
    public bool staticPointPositionSet = false;

    #endregion

    #region roomToHintAt

    private Item itemToHintAt = null;

    /// <summary>
    /// The GUID of the item to hint at.
    /// </summary>
    public string itemToHintAtGUID = "";

    #endregion

    /// <summary>
    /// The camera used for game rendering.
    /// </summary>
    private Camera mainCamera;

    [SerializeField, IgnoreWhenSaving]
    private Shape shape;

    [SerializeField, IgnoreWhenSaving]
    private LineRenderer connectionIndicationLineRenderer;

    private Item cachedItemForIndicator;
    private Shape cachedShapeForIndicator;

    private void Awake()
    {
        // Only the GUID is saved, so the item reference has to be looked up again after each map
        // load, in play and in the editor.
        MapManager.PolyMapLoadedAction += OnPolyMapLoaded;
        MapManager.PolyMapLoadedToEditorAction += OnPolyMapLoaded;

        mainCamera = Camera.main;
    }

    private void OnDestroy()
    {
        // The events are static, so without unsubscribing they would keep calling this component
        // after it is destroyed.
        MapManager.PolyMapLoadedAction -= OnPolyMapLoaded;
        MapManager.PolyMapLoadedToEditorAction -= OnPolyMapLoaded;
    }

    private void OnPolyMapLoaded(string _)
    {
        GetItemToHintAtFromGUID();
    }

    // Update is called once per frame
    private void Update()
    {
        // This runs first so the hint exists and follows its target before the static point or the
        // connection line is handled.
        UpdateHintVisualization();

        //If using the static point...
        if (useStaticPoint == true)
        {
            //Spawn it if it doesn't exist.
            if (!staticPoint)
            {
                Vector2 posToSpawn = staticPointPosition;
                //If the position hasn't been set yet, just spawn it at the camera's position.
                if (staticPointPositionSet == false)
                {
                    // The Vector2 assignment drops the camera's z, so the point spawns on the z =
                    // 0 plane.
                    posToSpawn = mainCamera.transform.position;
                }

                //DataEditor really doesn't like controlling new items. We're going to have to manually set up the new point hint so that it is interactible in-editor.

                //Spawn the new point hint.
                staticPoint = Instantiate(staticPointPrefab, posToSpawn, Quaternion.identity, transform);
                //Refresh the data editor container for this room.
                if (DataEditor.EditingItem == GetComponent<Item>())
                {
                    // Stopping and restarting the edit makes the data editor rebuild its
                    // container, so the newly spawned point shows up and can be edited.
                    DataEditor.StopEditingItem();
                    DataEditor.EditItem(GetComponent<Item>());
                }
            }

            //Update the static point position based on the currently spawned point hint.
            staticPointPosition = staticPoint.transform.position;
            // The spawned point's transform is treated as the real position every frame, so
            // dragging it in the editor changes what gets saved. A later respawn then reuses this
            // position instead of the camera's.
            staticPointPositionSet = true;

            //Draw the line renderer between the current position and the static point.
            connectionIndicationLineRenderer.SetPosition(0, shape.GetShapeCenter());
            connectionIndicationLineRenderer.SetPosition(1, staticPointPosition);
        }
        else //If not using the static point, get rid of it!
        {
            if (staticPoint)
            {
                Destroy(staticPoint);

                //Refresh the data editor container for this room.
                if (DataEditor.EditingItem == GetComponent<Item>())
                {
                    // This is the same refresh as on spawn, so the removed point disappears from
                    // the data editor.
                    DataEditor.StopEditingItem();
                    DataEditor.EditItem(GetComponent<Item>());
                }
            }

            //Cleanup, this way we don't accidentally place the point hint at 0,0,0 again if it respawns.
            if (staticPointPositionSet)
            {
                staticPointPositionSet = false;
            }

            // The connection line is only drawn in the editor, and only while a target GUID is
            // set.
            connectionIndicationLineRenderer.enabled = !string.IsNullOrEmpty(itemToHintAtGUID) && ItemManager.cachedState == State.Editor;

            if (connectionIndicationLineRenderer.enabled)
            {
                // The item is looked up again only when nothing is cached or the target GUID has
                // changed, which avoids a GUID search every frame.
                if (!cachedItemForIndicator || cachedItemForIndicator.data.guid != itemToHintAtGUID)
                {
                    //Cache the Item and Shape to visualize
                    cachedItemForIndicator = ItemManager.GetItemWithGUID(itemToHintAtGUID);
                    if (!cachedItemForIndicator)
                    {
                        connectionIndicationLineRenderer.enabled = false;
                        // If the target is not found, the line stays hidden this frame. The cache
                        // stays empty, so the lookup is retried next frame.
                        return;
                    }
                    cachedShapeForIndicator = cachedItemForIndicator.GetComponent<Shape>();
                }

                //If the item has no shape, take it's root transform position
                Vector3 line2 = cachedItemForIndicator.transform.position;

                //If the item has a valid shape, adjust the line's destination to the center of the shape.
                if (cachedShapeForIndicator)
                {
                    line2 = cachedShapeForIndicator.GetShapeCenter();
                }

                //Visualize a line from the ViewportHint to its target item.
                connectionIndicationLineRenderer.SetPosition(0, shape.GetShapeCenter());
                connectionIndicationLineRenderer.SetPosition(1, line2);
            }
            else
            {
                // Clearing the cache forces a fresh lookup once the line is enabled again.
                if (cachedItemForIndicator != null)
                {
                    //Don't allow a cached item if we're disabled
                    cachedItemForIndicator = null;
                    cachedShapeForIndicator = null;
                }
            }
        }
    }

    /// <summary>
    /// Hint-logic runs in LateUpdate, after the main camera has been moved.
    /// </summary>
    private void LateUpdate()
    {
        // Viewport coordinates run from 0 to 1. The hint is clamped into that range, so an
        // off-screen target puts it at exactly 0 or 1, which passes the 0.02/0.98 margins. For
        // example, a target far to the right gives x = 1.0, which is at least 0.98.
        if (hint)
        {
            //Convert into camera space.
            Vector3 hintViewport = mainCamera.WorldToViewportPoint(hint.transform.position);
            //Handle off-screen results for hint calculation.
            hintOutsideViewport = hintViewport.x <= 0.02f || hintViewport.x >= 0.98f || hintViewport.y <= 0.02f || hintViewport.y >= 0.98f;
        }

        //If showing always...
        if (alwaysShow == true && RoomEditor.CurrentMode == RoomEditor.EditorMode.Play)
        {
            // alwaysShow only forces the hint while the editor is in Play mode. In other modes it
            // falls through to the checks below.
            if (!ShowHint)
            {
                ShowHint = true;
            }
        }
        //Our collider is touching the player.
        else if (playerInsideCollider == true)
        {
            //Hide if we're too close.
            if (hintOutsideViewport == true)
            {
                // While the player is in the trigger, the hint is shown only if its target sits at
                // or beyond the screen edge. A target that is already visible on screen hides the
                // hint.
                if (!ShowHint)
                {
                    ShowHint = true;
                }
                return;
            }
            else if (ShowHint)
            {
                ShowHint = false;
            }
        }
        //Hide if we're not alwaysShow
        else if (ShowHint)
        {
            // Outside the trigger, and without alwaysShow in Play mode, the hint is always hidden.
            ShowHint = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        //If showing always, don't bother with collision.
        if (alwaysShow == true) return;

        if (collider.gameObject.tag == "Player")
        {
            playerInsideCollider = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        //If showing always, don't bother with collision.
        if (alwaysShow == true) return;

        if (collider.gameObject.tag == "Player")
        {
            playerInsideCollider = false;
        }
    }

    [DataEditorConditional("useStaticPoint", false)]
    [DataEditorButton("EDITOR_DATAEDITOR_VIEWPORTHINT_CONNECTITEM_BUTTON_LABEL")]
    private void ConnectToClickedItem()
    {
        StartCoroutine(ConnectToClickedItemCoroutine());
    }

    /// <summary>
    /// The order matters. First it waits for the release of the click that pressed the button, then
    /// for a new press. Without the first wait, that same click would pick the target.
    /// </summary>
    IEnumerator ConnectToClickedItemCoroutine()
    {
        //Remove item reference as early as possible to prevent cyclic dependency issues.
        itemToHintAtGUID = "";

        //Avoid edge case bugs when clicking and resizing/moving.
        ItemManager.AllowSelecting = false;
        // Item selection stays off until a target has been picked, so the picking click does not
        // also select or move an item.
        while(Input.GetMouseButtonUp(0) == false)
        {
            yield return new WaitForEndOfFrame();
        }

        RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMSTART");
        //Wait for the mouse to be pressed to select an item
        while (Input.GetMouseButton(0) == false)
        {
            yield return new WaitForEndOfFrame();
        }

        //Get the clicked item.
        Item clickedItem = ItemManager.GetProminentItemInFrontOfMouse();
        // This re-enables the selection that was turned off at the start of the coroutine.
        ItemManager.AllowSelecting = true;

        //If we actually clicked on an item
        if (clickedItem)
        {
            //Cache this item redundantly for development simplicity
            itemToHintAt = clickedItem;
            //Cache the GUID of the room in the string so we can save it to file.
            itemToHintAtGUID = clickedItem.data.guid;
            //Refresh the data editor container for this room.
            DataEditor.StopEditingItem();
            // The data editor is rebuilt so it shows the new connection.
            DataEditor.EditItem(GetComponent<Item>());

            RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMEND");
        }
        else //If we missed
        {
            RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMFAIL");
        }
    }

    [DataEditorConditional("useStaticPoint", false)]
    [DataEditorButton("EDITOR_DATAEDITOR_VIEWPORTHINT_DISCONNECTITEM_BUTTON_LABEL")]
    private void DisconnectFromConnectedItem()
    {
        //If there's a room cached to hint at...
        if (itemToHintAt)
        {
            //Clear cached values.
            itemToHintAt = null;
            itemToHintAtGUID = null;
            RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_DISCONNECTITEM");
        }
    }

    /// <summary>
    /// Takes a string value and find the gameobject room in the level.
    /// </summary>
    private void GetItemToHintAtFromGUID()
    {
        //If the string isn't null...
        if (itemToHintAtGUID != "")
        {
            //Search for a room with it.
            itemToHintAt = ItemManager.GetItemWithGUID(itemToHintAtGUID);
        }
    }

    /// <summary>
    /// Move the hint object towards its viewport position.
    /// </summary>
    private void UpdateHintVisualization()
    {
        //If hint has already been spawned...
        if (hint)
        {
            //Update hint position towards actual hint position.
            if (useStaticPoint == true && staticPoint)
            {
                // The hint follows its target, but is clamped to the screen bounds so it stays
                // visible at the edge.
                hint.transform.position = CleanHintCoordinates(staticPoint.transform.position);
            }
            else if (itemToHintAt && itemToHintAt)
            {
                hint.transform.position = CleanHintCoordinates(itemToHintAt.transform.position);
            }
        }
        else
        {
            //Uses parent rotation and position to automatically adjust for levels built in directions other than north.
            hint = Instantiate(hintPrefab, transform);
        }

        //If we're showing the hint...
        if (ShowHint == true)
        {
            //Animate hint into view.
            if (hint)
            {
                // The time grows by 10 × deltaTime, so the animation lasts about 0.1 s. At 60 fps
                // t gains about 0.167 per frame and reaches 1 after 6 frames. Lerp clamps t, so
                // larger values keep the full scale. If the hint does not exist yet, it is
                // instantiated above as a child, so it takes this object's rotation.
                hint.transform.localScale = Vector3.Lerp(Vector3.zero, Vector2.one, hintShowAnimationTime);
                hintShowAnimationTime += Time.deltaTime * 10f;
            }
        }
        //We're not showing the hint
        else
        {
            if (hint)
            {
                // Hiding uses the same timing, shrinking from full scale to zero.
                hint.transform.localScale = Vector3.Lerp(Vector3.one, Vector2.zero, hintShowAnimationTime);
                hintShowAnimationTime += Time.deltaTime * 10f;
            }
        }
    }

    /// <summary>
    /// Converts a point in space to one confined to camera bounds.
    /// </summary>
    /// <param name="coordinates">The point in 3D space of the target</param>
    private Vector3 CleanHintCoordinates(Vector2 coordinates)
    {
        //Cast the room into camera space.
        Vector3 roomViewportPoint = mainCamera.WorldToViewportPoint(coordinates);
        //If it's off the camera...
        roomViewportPoint = new Vector3(Mathf.Clamp(roomViewportPoint.x, 0f, 1f), Mathf.Clamp(roomViewportPoint.y, 0f, 1f), roomViewportPoint.z);
        // Only x and y are clamped, and z is kept, so the point comes back at the same depth on
        // the screen edge. For example, viewport (1.4, 0.5) becomes (1.0, 0.5), which is the right
        // edge at the same height.
        return mainCamera.ViewportToWorldPoint(roomViewportPoint);
    }
}
