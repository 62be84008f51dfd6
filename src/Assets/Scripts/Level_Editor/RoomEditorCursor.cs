/*
 * Draws a custom cursor image that follows the mouse in the room editor and hides the system
 * cursor while this object is enabled. Each frame, Update inspects the editor state and what lies
 * under the pointer, then picks one of four sprites through the static SetCursor overloads. Those
 * overloads act through the single static instance, so they work only after Start has stored it.
 * On mobile the image is made transparent, and the system cursor is shown again on disable only
 * when no joystick is connected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PolyMap;

[RequireComponent(typeof(Image))]
public class RoomEditorCursor : MonoBehaviour
{
    /// <summary>
    /// Set in Start and used by every static SetCursor call, so calling them before Start runs
    /// fails.
    /// </summary>
    private static RoomEditorCursor instance;

    private Image cursorImage;

    [SerializeField]
    private Sprite defaultCursor;
    [SerializeField]
    private Sprite moveCursor;
    [SerializeField]
    private Sprite moveAndEditCursor;
    [SerializeField]
    private Sprite addCursor;

    public enum CursorType { Default, Move, MoveAndEdit, Add };

    /// <summary>
    /// Unity runs OnEnable before Start, so cursorImage is already fetched when SetCursor is called
    /// here.
    /// </summary>
    private void Start()
    {
        instance = this;
        transform.localScale = Vector3.one;
        SetCursor(CursorType.Default);
        OnEnable();
    }

    private void OnEnable()
    {
        cursorImage = GetComponent<Image>();
        if (Application.isMobilePlatform)
        {
            cursorImage.color = Color.clear;
        }
        else
        {
            cursorImage.color = Color.white;
        }
    }

    private void OnDisable()
    {
        // The system cursor comes back only when Rewired reports zero joysticks.
        if (Rewired.ReInput.controllers != null && Rewired.ReInput.controllers.joystickCount == 0)
        {
            Cursor.visible = true;
        }
    }

    private void Update()
    {
        // This runs every frame so the system cursor stays hidden and only the image is drawn.
        Cursor.visible = false;
        transform.position = Input.mousePosition;
        // Checks run in priority order: editing blocked, play mode or pointer over UI wins, then a
        // point adder, then an existing point, then an item.
        if (!ItemManager.AllowEditing || RoomEditor.CurrentMode == RoomEditor.EditorMode.Play || EventSystem.current.IsPointerOverGameObject())
        {
            SetCursor(CursorType.Default);
            return;
        }
        if (PolyHelper.pointAdderInFrontOfPointer)
        {
            SetCursor(CursorType.Add);
            return;
        }
        if (PolyHelper.pointInFrontOfPointer)
        {
            SetCursor(CursorType.Move);
            return;
        }
        Item item = PolyHelper.GetItemInFrontOfPointerAndInList(ItemManager.Items);
        if (item)
        {
            SetCursor(CursorType.Move);
            // An item whose allowEditing is set replaces Move with MoveAndEdit, so the last
            // assignment decides.
            if (item.GetComponent<Item>().allowEditing)
            {
                SetCursor(CursorType.MoveAndEdit);
            }
            return;
        }
        SetCursor(CursorType.Default);
    }

    public static void SetCursor(CursorType type)
    {
        switch (type)
        {
            case CursorType.Default:
                SetCursor(instance.defaultCursor);
                break;
            case CursorType.Move:
                SetCursor(instance.moveCursor);
                break;
            case CursorType.MoveAndEdit:
                SetCursor(instance.moveAndEditCursor);
                break;
            case CursorType.Add:
                SetCursor(instance.addCursor);
                break;
        }
    }

    /// <summary>
    /// Resets the scale to one, undoing any scale set by the overload below.
    /// </summary>
    public static void SetCursor(Sprite s)
    {
        instance.cursorImage.sprite = s;
        instance.transform.localScale = Vector3.one;
    }

    public static void SetCursor(Sprite s, Vector3 scale)
    {
        instance.cursorImage.sprite = s;
        instance.transform.localScale = scale;
    }
}
