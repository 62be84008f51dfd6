/*
 * Runs the level-editor picker, which offers a room or a world either to create or to list.
 * SetMode stores the chosen mode in a static field and restyles both buttons. In Create mode it
 * counts the subfolders next to and above the last loaded map, and locks a button once its limit
 * is reached. PickRoom and PickWorld later read that mode, spawn the matching create or list
 * screen, tell it which kind to handle and close the picker, so SetMode must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using Language;
using System.IO;

public class PickerUI : MonoBehaviour
{
    /// <summary>
    /// Subfolder limits: at 25 or more, the matching Create button is locked.
    /// </summary>
    readonly int maxRoomCount = 25;
    readonly int maxWorldCount = 25;

    public enum Mode
    {
        Create,
        List
    }

    /// <summary>
    /// Static, so the pick methods see the mode last set. It stays Create until SetMode is called.
    /// </summary>
    public static Mode currentMode;

    [SerializeField] private Text title;
    [SerializeField] private GameObject createUIPrefab;
    [SerializeField] private GameObject listUIPrefab;

    [SerializeField] private Button roomButton;
    [SerializeField] private Text roomText;
    [SerializeField] private Image roomInnerImage;

    [SerializeField] private Button worldButton;
    [SerializeField] private Text worldText;
    [SerializeField] private Image worldInnerImage;

    [SerializeField] private Sprite lockSprite;
    [SerializeField] private Sprite roomSprite;
    [SerializeField] private Sprite worldSprite;

    /// <summary>
    /// Lets a UI event pass the mode as a number: 0 is Create and 1 is List, following the enum
    /// order.
    /// </summary>
    public void SetMode(int mode)
    {
        SetMode((Mode)mode);
    }

    public void SetMode(Mode mode)
    {
        currentMode = mode;

        switch (mode)
        {
            case Mode.Create:

                title.text = UILanguage.CurrentLanguage.EDITOR_CREATE_TITLE;

                // The folder holding the loaded map counts as the room folder, and its parent as
                // the world folder. Counts are of direct subfolders only. Example: 25 subfolders
                // in the room folder make isRoomFull true.
                DirectoryInfo room = new DirectoryInfo(PolyMap.MapManager.LastLoadedPolyMapPath).Parent;
                DirectoryInfo world = room.Parent;
                int roomCount = Directory.GetDirectories(room.FullName).Length;
                int worldCount = Directory.GetDirectories(world.FullName).Length;

                bool isRoomFull = roomCount >= maxRoomCount;

                roomButton.enabled = !isRoomFull;
                roomInnerImage.sprite = isRoomFull ? lockSprite : roomSprite;
                // A locked icon shrinks to 80% scale. The List branch resets the scale to 1, so
                // switching modes undoes it.
                roomInnerImage.transform.localScale = Vector3.one * (isRoomFull ? 0.8f : 1f);
                roomText.text = isRoomFull ? UILanguage.CurrentLanguage.EDITOR_PICKER_MAXIMUMREACHED : UILanguage.CurrentLanguage.GENERIC_ROOM;

                bool isWorldFull = worldCount >= maxWorldCount;

                worldButton.enabled = !isWorldFull;
                worldInnerImage.sprite = isWorldFull ? lockSprite : worldSprite;
                worldInnerImage.transform.localScale = Vector3.one * (isWorldFull ? 0.8f : 1f);
                worldText.text = isWorldFull ? UILanguage.CurrentLanguage.EDITOR_PICKER_MAXIMUMREACHED : UILanguage.CurrentLanguage.GENERIC_WORLD;

                break;
            case Mode.List:

                title.text = UILanguage.CurrentLanguage.EDITOR_LOAD_TITLE;

                // List mode ignores the limits, so it re-enables both buttons and clears any lock
                // styling left by Create mode.
                roomButton.enabled = true;
                roomInnerImage.sprite = roomSprite;
                roomInnerImage.transform.localScale = Vector3.one;
                roomText.text = UILanguage.CurrentLanguage.GENERIC_ROOM;

                worldButton.enabled = true;
                worldInnerImage.sprite = worldSprite;
                worldInnerImage.transform.localScale = Vector3.one;
                worldText.text = UILanguage.CurrentLanguage.GENERIC_WORLD;

                break;
        }
    }

    public void PickRoom()
    {
        switch (currentMode)
        {
            case Mode.Create:
                Instantiate(createUIPrefab, transform.parent.parent.parent);				
				CreateUI.Open( CreateUI.CreateMode.Room );
                break;
            case Mode.List:
                Instantiate(listUIPrefab, transform.parent.parent.parent);
                ListUI.Open(ListUI.ListMode.Room);
                break;
        }

        GetComponent<UITransitions.UIMovement>().Close(false, false);
    }

    public void PickWorld()
    {
        switch (currentMode)
        {
            case Mode.Create:
                Instantiate(createUIPrefab, transform.parent.parent.parent);
				CreateUI.Open( CreateUI.CreateMode.World );
                break;
            case Mode.List:
                Instantiate(listUIPrefab, transform.parent.parent.parent);
                ListUI.Open(ListUI.ListMode.World);
                break;
        }

        GetComponent<UITransitions.UIMovement>().Close(false, false);
    }
}
