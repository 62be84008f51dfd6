/*
 * Keeps a paired hookshot block on the straight line between this item's first and last shape
 * points, and slides that block toward targets along the line on request. GetHookshotItem finds
 * the block by its saved GUID, or creates a new one, then colours it and links its targets back to
 * this line. Item, map, editor and cat-death events either call GetHookshotItem or snap the block
 * back with ResetItemPosition. Update drives the spinning movement indicator and the optional
 * return indicator. The movingItem flag is shared by Update and the movement coroutine, blocks
 * overlapping moves, and is cleared on pause.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cinemachine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Animations;
using PolyMap;
using Cat;
using Rewired;

[DataEditorComponent("EDITOR_DATAEDITOR_HOOKSHOTLINE_TITLE", false)]
public class HookshotItemLine : MonoBehaviour {

    /// <summary>
    /// Indexed by (int)movingItemType to pick the item id passed to ItemManager.CreateNewItem, so
    /// its entries must follow the enum order.
    /// </summary>
    private int[] itemMap = { 55, 56 };
    public enum HookshotItemType {
        HookshotBlock,
        LargeHookshotBlock,
    }


    Shape shape;
    [DataEditorDropdown("EDITOR_DATAEDITOR_HOOKSHOTLINE_TYPE_TITLE", "EDITOR_DATAEDITOR_HOOKSHOTLINE_TYPE_DROPDOWN_HOOKSHOTBLOCK", "EDITOR_DATAEDITOR_HOOKSHOTLINE_TYPE_DROPDOWN_LARGEHOOKSHOTBLOCK")]
    [SerializeField] public HookshotItemType movingItemType;
    /// <summary>
    /// Compared in OnItemUpdate to detect a type change; Start seeds it so the first data change
    /// does not count as one.
    /// </summary>
    HookshotItemType previousHookshotItemType;
    /// <summary>
    /// An empty value means no paired block is known, and GetHookshotItem then creates one.
    /// </summary>
    [SerializeField] string hookshotItemGUID;

    /// <summary>
    /// True while a move is in progress; a second move request is ignored until it is cleared.
    /// </summary>
    bool movingItem;
    [IgnoreWhenSaving]
    [SerializeField] GameObject movementIndicatorPrefab;
    GameObject movementIndicator;
    AudioSource movementIndicatorAudioSource;
    [IgnoreWhenSaving]
    [SerializeField] GameObject returnIndicatorPrefab;
    GameObject returnIndicator;
    SimpleScaleAnimation returnIndicatorScaleAnimation;
    [IgnoreWhenSaving]
    public GameObject currentHookshotItem;
    Collider2D currentHookshotItemCollider;

    [IgnoreWhenSaving]
    [SerializeField] string savedRoomName = "";
    /// <summary>
    /// Serves as the slide speed in units per second and as the indicator spin in degrees per
    /// second; return moves are told apart by running at a different speed.
    /// </summary>
    float movementSpeed = 100;
    float returnWaitTime = 1.1f;

    [DataEditorSlider("GENERIC_UILABEL_POSITION", 0, 1, false)]
    public float positionFloat = 0;
    [DataEditorToggle("EDITOR_DATAEDITOR_HOOKSHOTLINE_RETURN_TOGGLE_LABEL")]
    public bool returnToStartPosition = false;

    void Awake () {
        // Subscribed here rather than in OnEnable, so a block is fetched as soon as the item is
        // created from a button.
        GetComponent<Item>().ItemCreatedFromButtonAction += GetHookshotItem;
    }

    void OnEnable () {
        shape = GetComponent<Shape>();
        MapManager.PolyMapLoadedAction += OnMapLoaded;
        MapManager.PolyMapLoadedAction += RoomLoaded;
        MapManager.PolyMapLoadedToEditorAction += OnMapLoaded;
        MapManager.PolyMapLoadedToEditorAction += RoomLoaded;
        GetComponent<Item>().ItemDuplicatedAction += OnItemDuplicate;
        GetComponent<Item>().ItemDataChangedAction += OnItemUpdate;
        GetComponent<Item>().ItemSelectedAction += GetHookshotItem;
        GetComponent<Item>().StateChangedAction += CheckState;
        GetComponent<Item>().ItemAboutToBeDestroyedAction += DestroyHookshotItem;
        shape.ShapeUpdatedAction += ResetItemPosition;
        RoomEditor.PlayModeActivatedAction += GetHookshotItem;
        RoomEditor.EditModeActivatedAction += GetHookshotItem;
        // Assumes a scene object named "Cat" with a CatHealth component, so a death snaps the
        // block back.
        GameObject.Find("Cat").GetComponent<CatHealth>().DeathAction += ResetItemPosition;
        ResetItemPosition();
    }
    void OnDisable () {
        MapManager.PolyMapLoadedAction -= OnMapLoaded;
        MapManager.PolyMapLoadedAction -= RoomLoaded;
        MapManager.PolyMapLoadedToEditorAction -= OnMapLoaded;
        MapManager.PolyMapLoadedToEditorAction -= RoomLoaded;
        GetComponent<Item>().ItemDuplicatedAction -= OnItemDuplicate;
        GetComponent<Item>().ItemDataChangedAction -= OnItemUpdate;
        GetComponent<Item>().ItemSelectedAction -= GetHookshotItem;
        GetComponent<Item>().StateChangedAction -= CheckState;
        GetComponent<Item>().ItemAboutToBeDestroyedAction -= DestroyHookshotItem;
        GetComponent<Item>().ItemCreatedFromButtonAction -= GetHookshotItem;
        shape.ShapeUpdatedAction -= ResetItemPosition;
        RoomEditor.PlayModeActivatedAction -= GetHookshotItem;
        RoomEditor.EditModeActivatedAction -= GetHookshotItem;
        // Guarded because the cat may already be gone at teardown.
        try {
            GameObject cat = GameObject.Find("Cat");
            if (cat) cat.GetComponent<CatHealth>().DeathAction -= ResetItemPosition;
        }
        catch {}
        // Ends any running slide and any pending return wait.
        StopAllCoroutines();
    }

    void OnMapLoaded (string _) { GetHookshotItem(); }

    void Update () {

        if (movementIndicator) {
            if (movingItem && currentHookshotItem) {
                // Keeps the indicator on the block while it slides.
                movementIndicator.transform.localPosition = currentHookshotItem.transform.position;

                if (returnIndicator) returnIndicator.transform.position = currentHookshotItem.transform.position;

                if (movingItem) {
                    Vector3 rot = movementIndicator.transform.eulerAngles;
                    // Turns the indicator clockwise at movementSpeed degrees per second, e.g. 100
                    // per second.
                    rot.z -= movementSpeed * Time.deltaTime;
                    movementIndicator.transform.eulerAngles = rot;
                }

                // The slide sound plays only in play mode and only during a move.
                if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit) {
                    movementIndicator.GetComponent<AudioSource>().mute = true;
                }
                else {
                    movementIndicator.GetComponent<AudioSource>().mute = false;
                }
            }
            else {
                movementIndicator.GetComponent<AudioSource>().mute = true;
            }
        }

        // Creates the return indicator lazily once the option is on and a block exists, then
        // returns so the rest runs next frame.
        if (!returnIndicator && returnToStartPosition && currentHookshotItem) {
            returnIndicator = Instantiate(returnIndicatorPrefab, currentHookshotItem.transform.position, Quaternion.identity, transform);
            returnIndicator.GetComponentInChildren<SpriteRenderer>().color = ThemeSystem.CurrentTheme.primaryColor;
            returnIndicatorScaleAnimation = returnIndicator.GetComponentInChildren<SimpleScaleAnimation>();
            return;
        }

        if (returnIndicator) {
            // Turning the option off removes the indicator; its scale animation runs only while
            // moving.
            if (!returnToStartPosition) Destroy(returnIndicator);

            if (movingItem) returnIndicatorScaleAnimation.enabled = true;
            else returnIndicatorScaleAnimation.enabled = false;
        }
    }

    void OnItemUpdate () {

        if (previousHookshotItemType != movingItemType) {
            previousHookshotItemType = movingItemType;
            // Replace the current item with the appropriate type if the item type has changed.
            GetHookshotItem(true);
        }
        ResetItemPosition();
    }

    void OnItemDuplicate (Item newItem) {
        // Duplicates the paired block as well, so the copy gets its own block instead of sharing
        // this GUID.
        Item itemDuplicate = ItemManager.DuplicateItem(currentHookshotItem.GetComponent<Item>());
        newItem.GetComponent<HookshotItemLine>().hookshotItemGUID = itemDuplicate.data.guid;
        newItem.GetComponent<HookshotItemLine>().GetHookshotItem();
    }

    void Start () {
        previousHookshotItemType = movingItemType;
    }

    void GetHookshotItem () { GetHookshotItem(false); }
    /// <summary>
    /// Exceptions are swallowed, so a failure leaves the previous state untouched.
    /// </summary>
    void GetHookshotItem (bool removeCurrent) {

        try {
            if (removeCurrent) {
                DestroyHookshotItem();
                hookshotItemGUID = "";
            }

            if (hookshotItemGUID == "") {
                currentHookshotItem = ItemManager.CreateNewItem("", itemMap[(int)movingItemType], transform.position, Quaternion.identity, Vector3.one, null, false).gameObject;
                hookshotItemGUID = currentHookshotItem.GetComponent<Item>().data.guid;
            }
            else {
                Item existingItem = ItemManager.GetItemWithGUID(hookshotItemGUID);

                if (existingItem) currentHookshotItem = existingItem.gameObject;
                else {
                    hookshotItemGUID = "";
                    GetHookshotItem();
                    return;
                }
            }

            // Keeps the block from being deleted by clicking it on its own.
            currentHookshotItem.GetComponent<Item>().canDestroyWithMouseClick = false;
            currentHookshotItemCollider = currentHookshotItem.GetComponent<Collider2D>();
            // Relies on the block's child hierarchy, where children 1 and 2 each hold the sprite
            // to recolour.
            currentHookshotItem.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>().material.color = ThemeSystem.CurrentTheme.secondaryColor;
            currentHookshotItem.transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().material.color = ThemeSystem.CurrentTheme.secondaryColor;

            foreach(HookshotItemTarget hookshotItemTarget in currentHookshotItem.GetComponentsInChildren<HookshotItemTarget>())
                hookshotItemTarget.hookshotItemLine = this;

            ResetItemPosition();

            // Only one movement indicator is made per line; later calls reuse it.
            if (!movementIndicator) {
                movementIndicator = Instantiate(movementIndicatorPrefab, currentHookshotItem.transform.position, Quaternion.identity, transform);
                movementIndicatorAudioSource = movementIndicator.GetComponent<AudioSource>();
                movementIndicatorAudioSource.pitch = 2;
                movementIndicator.GetComponentInChildren<Spinner>().zRotationSpeed = 0;
                movementIndicator.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 50;
                movementIndicator.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 50;
            }
        }
        catch {}
    }

    void RoomLoaded (string name) {
        // The first room seen is remembered; the block survives reloads of that same room.
        if (savedRoomName == "") savedRoomName = name;
        else if (name != savedRoomName) DestroyHookshotItem();
    }

    void DestroyHookshotItem () {
        ItemManager.DeleteItem(currentHookshotItem.GetComponent<Item>(), false);
    }

    void CheckState (PolyMap.State state) {
        // Pausing snaps the block back, cancels any slide or pending return, and allows new moves.
        if (state == PolyMap.State.Paused) {
            ResetItemPosition();
            StopAllCoroutines();
            movingItem = false;
        }
    }

    void ResetItemPosition () {
        if (currentHookshotItem && shape.Points.Count > 0) {
            // Example: ends at (0,0) and (10,0) with positionFloat 0.3 give (3,0).
            Vector3 newPosition = Vector3.Lerp(shape.Points[0].transform.position, shape.Points[shape.Points.Count-1].transform.position, positionFloat);
            currentHookshotItem.transform.position = newPosition;
            if (returnIndicator) returnIndicator.transform.position = newPosition;
        }
    }

    public IEnumerator MoveItemAsNearAsPossibleToPosition (Vector3 targetPosition) {
        // The public entry always runs at movementSpeed and not instantly, so it can schedule a
        // return.
        yield return StartCoroutine(MoveItemAsNearAsPossibleToPosition(targetPosition, movementSpeed, false));
    }
    IEnumerator MoveItemAsNearAsPossibleToPosition (Vector3 targetPosition, float speed, bool instant = false) {

        if (movingItem || !currentHookshotItem) yield break;

        movingItem = true;

        // Waits for the shape to have points, because both ends are read below.
        if (shape.Points.Count == 0) yield return new WaitUntil(() => shape.Points.Count != 0);

        Vector3 point1 = shape.Points[0].transform.position;
        Vector3 point2 = shape.Points[shape.Points.Count-1].transform.position;
        Vector3 startPosition = currentHookshotItem.transform.position;
        // Projects the target onto the line through both ends, e.g. ends (0,0) and (10,0) with
        // target (4,5) give (4,0).
        Vector3 endPosition = point1 + Vector3.Project(targetPosition - point1, point1 - point2);
        // Measured before the clamp below, so it sets the step size from the unclamped end.
        float distance = Vector3.Distance(startPosition, endPosition);

        // Clamping each axis to the ends' bounding box keeps the result on the segment, since it
        // already lies on the line.
        endPosition.x = Mathf.Clamp(endPosition.x, Mathf.Min(point1.x, point2.x), Mathf.Max(point1.x, point2.x));
        endPosition.y = Mathf.Clamp(endPosition.y, Mathf.Min(point1.y, point2.y), Mathf.Max(point1.y, point2.y));

        movementIndicatorAudioSource.pitch = 5;

        if (returnIndicator) returnIndicatorScaleAnimation.speed = 30;

        if (instant) currentHookshotItem.transform.position = endPosition;
        else {
            // t advances by speed/distance per second, e.g. 100/4 = 25 for a 4-unit slide. A zero
            // distance makes the step infinite, so the loop runs once.
            for (float t = 0; t < 1; t += speed / distance * Time.deltaTime) {
                currentHookshotItem.transform.position = Vector3.Lerp(startPosition, endPosition, t);
                yield return new WaitForEndOfFrame();
            }
        }

        // Cleared before the return wait, so the block can be hooked again during it.
        movingItem = false;

        // Only full-speed moves schedule a return, to the start position at movementSpeed/15
        // (about 6.7 per second). That return runs at a different speed, so it never schedules
        // another.
        if (returnToStartPosition && speed == movementSpeed) {
            yield return new WaitForSeconds(returnWaitTime);
            StartCoroutine(MoveItemAsNearAsPossibleToPosition(startPosition, movementSpeed / 15));
        }

        // For a move with a return, the pitch and animation speed are restored only after the
        // wait.
        movementIndicatorAudioSource.pitch = 2;

        if (returnIndicator) returnIndicatorScaleAnimation.speed = 15;
    }
}
