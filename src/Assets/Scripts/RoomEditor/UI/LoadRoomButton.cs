/*
 * A list entry that holds a path and a mode saying whether it stands for a room, a world, a world
 * pack or a community world pack. Activate opens the entry: rooms and worlds make sure one room
 * editor canvas exists and load into it, world packs store their folder name in ListUI and reopen
 * the list in world mode, and community packs hand off to CommunityLevelSelect. Delete and Rename
 * start coroutines that wait on a dialog box or rename UI before touching the disk. Rename then
 * rewrites settings files and calls Activate again on the new path. The static CancelRename is
 * shared by every instance and is cleared by the rename wait once read.
 */
using System;
using System.Collections;
using System.IO;
using Language;
using PolyMap;
using Rewired;
using RSSystem;
using UITransitions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadRoomButton : MonoBehaviour, UnityEngine.EventSystems.ISelectHandler
{
    public enum LoadMode
    {
        Room,
        World,
        WorldPack,
        CommunityWorldPack
    }

    /// <summary>
    /// Chooses the branch taken in Activate, OnSelect, DeleteCoroutine, RenameCoroutine and
    /// MakeStart; WorldPack and CommunityWorldPack entries scroll the list horizontally, the rest
    /// vertically.
    /// </summary>
    public LoadRoomButton.LoadMode loadMode;

    private RectTransform parentRectTransform;

    private RectTransform rectTransform;

    [SerializeField]
    private GameObject roomEditorPrefab;

    [SerializeField]
    private GameObject renameUIPrefab;

    [SerializeField]
    private Sprite editSprite;

    /// <summary>
    /// Activate refuses an empty value. For CommunityWorldPack it is relative and gets combined
    /// with Application.persistentDataPath, while the other modes use it as given; a successful
    /// rename replaces it with the new location.
    /// </summary>
    public string path = "";

    /// <summary>
    /// Static hook run at the end of every Activate call that passes the empty-path check, whatever
    /// the mode; when nothing is subscribed it is skipped.
    /// </summary>
    public static Action ButtonActivatedAction;

    /// <summary>
    /// Read by every instance's rename wait loop; it ends the wait when set and is reset to false
    /// before the coroutine goes on or returns.
    /// </summary>
    public static bool CancelRename;

    private void Awake()
    {
        // Needs a parent object; OnSelect only checks this for null before the vertical scroll.
        parentRectTransform = transform.parent.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        // Hooks the cull callback of the first MaskableGraphic under this button, so the entry's
        // content can be hidden while it is scrolled out of view; the listener is added once and
        // never removed.
        GetComponentInChildren<MaskableGraphic>().onCullStateChanged.AddListener((bool v) => { CheckVisibility(v); });
    }

    private void Start()
    {
        if (loadMode == LoadRoomButton.LoadMode.WorldPack)
        {
            if(editSprite)
                transform.GetChild(1).GetChild(1).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().sprite = editSprite;
        }
    }

    private void CheckVisibility(bool culled)
    {
        StartCoroutine(CheckVisibilityCoroutine(culled));
    }

    private IEnumerator CheckVisibilityCoroutine(bool culled)
    {
        yield return new WaitForEndOfFrame();
        // Runs at end of frame rather than inside the cull callback; child 1 is shown when not
        // culled and hidden when culled.
        transform.GetChild(1).gameObject.SetActive(!culled);
        yield break;
    }

    public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        // Selections caused by a mouse click or a touch are ignored, so only keyboard or
        // controller navigation scrolls the list to the entry.
        if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.touchCount > 0)
        {
            return;
        }
        if (this.loadMode == LoadRoomButton.LoadMode.WorldPack)
        {
            // Scrolls to the absolute anchored x, e.g. an entry at x = -480 scrolls to 480.
            ListUI.ScrollToHorizontal(Mathf.Abs(this.rectTransform.anchoredPosition.x));
            return;
        }
        if(this.loadMode == LoadRoomButton.LoadMode.CommunityWorldPack)
        {
            ListUI.ScrollToHorizontal(Mathf.Abs(this.rectTransform.anchoredPosition.x));
            return;
        }
        if (this.parentRectTransform)
        {
            // Rooms and worlds sit in a vertical list, so the absolute anchored y is used instead,
            // e.g. y = -300 scrolls to 300.
            ListUI.ScrollTo(Mathf.Abs(this.rectTransform.anchoredPosition.y));
        }
    }

    public void Activate()
    {
        // An empty path logs an error and returns before any audio, mode action, cursor change or
        // ButtonActivatedAction.
        if (this.path == string.Empty)
        {
            global::UnityEngine.Debug.LogError("Given path is empty. Not loading anything.");
            return;
        }
        switch (this.loadMode)
        {
        case LoadRoomButton.LoadMode.Room:
            // The editor canvas is found by its clone name and only created under ListUI's parent
            // when none exists, so repeated loads reuse one editor.
            if(GameObject.Find("Room Editor Canvas(Clone)") == null)
                GameObject.Instantiate(roomEditorPrefab, ListUI.instance.transform.parent);
            UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
            global::RoomEditor.LoadRoom(this.path);
            ListUI.Close(false);
            break;
        case LoadRoomButton.LoadMode.World:
            if(GameObject.Find("Room Editor Canvas(Clone)") == null)
                GameObject.Instantiate(roomEditorPrefab, ListUI.instance.transform.parent);
            UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
            global::RoomEditor.LoadWorld(this.path);
            ListUI.Close(false);
            break;
        case LoadRoomButton.LoadMode.WorldPack:
            // Keeps the last segment after splitting on the platform separator, which is the
            // pack's folder name; with '/' as separator, "Custom/MyPack" gives "MyPack", and a
            // trailing separator gives an empty string.
            ListUI.currentWorldPack = this.path.Split(new char[]
            {
                    Path.DirectorySeparatorChar
            })[this.path.Split(new char[]
            {
                    Path.DirectorySeparatorChar
            }).Length - 1];
            UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
            ListUI.Open(ListUI.ListMode.World);
            break;
        case LoadRoomButton.LoadMode.CommunityWorldPack:
            {
                ListUI.currentWorldPack = this.path.Split(new char[]
                {
                        Path.DirectorySeparatorChar
                })[this.path.Split(new char[]
                {
                        Path.DirectorySeparatorChar
                }).Length - 1];

                UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
                ListUI.Close(false);
                // The community path is relative here and is made absolute under
                // persistentDataPath before generating the level select.
                CommunityLevelSelect.Generate(Path.Combine(Application.persistentDataPath, path));
                CommunityLevelSelect.ShowCurrentWorldPack();
                break;
            }
        }
        // With no Rewired joysticks connected the mouse cursor is made visible again.
        if (ReInput.controllers.joystickCount == 0)
        {
            Cursor.visible = true;
        }
        if (LoadRoomButton.ButtonActivatedAction != null)
        {
            LoadRoomButton.ButtonActivatedAction();
        }
    }

    public void Delete()
    {
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        base.StartCoroutine(this.DeleteCoroutine());
    }

    private IEnumerator DeleteCoroutine()
    {
        string modeName = "";
        // Maps the mode to a name; the name then picks the dialog text, with WorldPack and
        // CommunityWorldPack sharing the same keys and Room as the fallback.
        switch (loadMode)
        {
            case LoadRoomButton.LoadMode.Room:
                modeName = "Room";
                break;
            case LoadRoomButton.LoadMode.World:
                modeName = "World";
                break;
            case LoadRoomButton.LoadMode.WorldPack:
                modeName = "WorldPack";
                break;
            case LoadRoomButton.LoadMode.CommunityWorldPack:
                modeName = "CommunityWorldPack";
                break;
        }

        string titleKey = "";
        string descriptionKey = "";

        if(modeName == "CommunityWorldPack")
        {
            titleKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_WORLDPACK_TITLE;
            descriptionKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_WORLDPACK_DESCRIPTION;
        }
        else if(modeName == "WorldPack")
        {
            titleKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_WORLDPACK_TITLE;
            descriptionKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_WORLDPACK_DESCRIPTION;
        }
        else if (modeName == "World")
        {
            titleKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_WORLD_TITLE;
            descriptionKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_WORLD_DESCRIPTION;
        }
        else
        {
            titleKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_ROOM_TITLE;
            descriptionKey = UILanguage.CurrentLanguage.EDITOR_DELETIONCONFIRMATION_ROOM_DESCRIPTION;
        }
        DialogBoxUtility.DialogBox dialogBox = DialogBoxUtility.DialogBoxCreator.Create(DialogBoxUtility.DialogBox.Type.ConfirmOrDeny, titleKey, descriptionKey, Color.red, Color.white);
        // The dialog's Yes and No labels sit at fixed children 0 and 1 of child 5 and are
        // overwritten with localized text.
        dialogBox.transform.GetChild(5).GetChild(0).GetComponentInChildren<Text>().text = UILanguage.CurrentLanguage.GENERIC_UIACTION_YES;
        dialogBox.transform.GetChild(5).GetChild(1).GetComponentInChildren<Text>().text = UILanguage.CurrentLanguage.GENERIC_UIACTION_NO;
        // Polls every frame until the dialog reports any result other than None; only Yes deletes,
        // so any other answer leaves the disk and the list as they were.
        yield return new WaitUntil(() => dialogBox.Output != DialogBoxUtility.DialogBox.Result.None);
        if (dialogBox.Output == DialogBoxUtility.DialogBox.Result.Yes)
        {
            if (this.loadMode == LoadRoomButton.LoadMode.Room)
            {
                global::UnityEngine.Debug.Log("Deleting PolyMap at: " + this.path);
                // Rooms are removed through MapManager, while worlds and world packs are deleted
                // recursively as folders.
                MapManager.DeletePolyMap(this.path, true);
            }
            else if (this.loadMode == LoadRoomButton.LoadMode.World)
            {
                global::UnityEngine.Debug.Log("Deleting world at: " + this.path);
                global::System.IO.Directory.Delete(this.path,true);
            }
            else if (this.loadMode == LoadRoomButton.LoadMode.WorldPack)
            {
                global::UnityEngine.Debug.Log("Deleting worldpack at: " + this.path);
                global::System.IO.Directory.Delete(this.path, true);
            }
            else if (this.loadMode == LoadRoomButton.LoadMode.CommunityWorldPack)
            {
                string folderName = this.path.Split(new char[]{
                        Path.DirectorySeparatorChar
                })[this.path.Split(new char[]{
                        Path.DirectorySeparatorChar
                }).Length - 1];
                // Strips the folder name from the end of the relative path and deletes the folder
                // above it, e.g. "Community/123/Pack" deletes persistentDataPath/"Community/123/",
                // taking the whole parent folder with it.
                string parentPath = Path.Combine(Application.persistentDataPath, path.Remove(path.Length - folderName.Length, folderName.Length));
                global::UnityEngine.Debug.Log("Deleting community worldpack at: " + parentPath);
                global::System.IO.Directory.Delete(parentPath, true);
            }
            // The list is reopened in its saved mode so it rebuilds without the removed entry.
            ListUI.Open(ListUI.savedListMode);
        }
        yield break;
    }

    public void Rename()
    {
        base.StartCoroutine(this.RenameCoroutine());
    }

    private IEnumerator RenameCoroutine()
    {
        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.renameUIPrefab);
        RenameUI component = gameObject.GetComponent<RenameUI>();
        // Polls every frame until the rename UI gives a non-empty finalNewName or CancelRename is
        // raised.
        while (component.finalNewName == string.Empty && !LoadRoomButton.CancelRename)
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        // Cancel only wins when no name was entered; if both are set, the rename goes ahead with
        // the name.
        if (LoadRoomButton.CancelRename && component.finalNewName == string.Empty)
        {
            LoadRoomButton.CancelRename = false;
            yield break;
        }
        LoadRoomButton.CancelRename = false;
        string obj;
        if(this.loadMode == LoadMode.WorldPack)
        {
            obj = component.finalNewName;
        }
        else
        {
            obj = component.finalNewName;
        }

        string newName = obj;
        string name = Directory.GetParent(this.path).FullName;
        // The target is a sibling of the current path, e.g. ".../Pack/Forest" renamed to "Woods"
        // becomes ".../Pack/Woods".
        string text = Path.Combine(Directory.GetParent(this.path).FullName, newName);
        string oldPath = path;

        // When the target folder exists, a neutral notice with a Try Again button is shown. After
        // any answer, Rename starts a fresh coroutine with a new rename UI and this one ends.
        // CommunityWorldPack hits the default case and gets an empty description.
        if (Directory.Exists(text))
        {
            string description = "";
            switch (loadMode)
            {
                case LoadRoomButton.LoadMode.WorldPack:
                    description = UILanguage.CurrentLanguage.EDITOR_RENAMENOTICE_WORLDPACK_DESCRIPTION;
                    break;
                case LoadRoomButton.LoadMode.World:
                    description = UILanguage.CurrentLanguage.EDITOR_RENAMENOTICE_WORLD_DESCRIPTION;
                    break;
                case LoadRoomButton.LoadMode.Room:
                    description = UILanguage.CurrentLanguage.EDITOR_RENAMENOTICE_ROOM_DESCRIPTION;
                    break;
                default:
                    break;
            }
            DialogBoxUtility.DialogBox dialogBox = DialogBoxUtility.DialogBoxCreator.Create(DialogBoxUtility.DialogBox.Type.Neutral,
                UILanguage.CurrentLanguage.EDITOR_RENAMENOTICE_TITLE,
                description, Color.white, Color.white);
            dialogBox.transform.GetChild(5).GetChild(0).GetComponentInChildren<Text>().text = UILanguage.CurrentLanguage.GENERIC_UIACTION_TRYAGAIN;
            yield return new UnityEngine.WaitUntil(() => dialogBox.Output != DialogBoxUtility.DialogBox.Result.None);
            Rename();
            yield break;
        }

        Directory.Move(Path.GetFullPath(this.path), text);
        Debug.Log($"[LoadRoomButton] Moving '{this.path}' to '{text}'");
        // path is updated before Activate runs below, so the entry opens its new location.
        this.path = text;
        yield return new WaitForEndOfFrame();
        // The first Text under the button shows the new name.
        GetComponentInChildren<Text>().text = newName;
        switch (loadMode)
        {
            case LoadRoomButton.LoadMode.WorldPack:
                {
                    // A pack keeps its display name in settings.data inside its own folder; that
                    // JSON is rewritten with the new name and the pack is then reopened.
                    string settingsPath = Path.Combine(path, "settings.data");
                    var a = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(settingsPath));
                    a.worldPackName = newName;
                    File.WriteAllText(settingsPath,JsonUtility.ToJson(a));
                    Activate();
                    break;
                }
            case LoadRoomButton.LoadMode.World:
                {
                    // A world's settings.data lives in the parent pack folder. startingWorld
                    // changes only if it named the old folder, e.g. renaming "Forest" to "Woods"
                    // while startingWorld is "Forest" makes it "Woods".
                    string settingsPath = Path.Combine(Directory.GetParent(this.path).FullName, "settings.data");

                    var a = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(settingsPath));


                    string oldName = new DirectoryInfo(oldPath).Name;
                    if (a.startingWorld == oldName)
                    {
                        string newWorldName = new DirectoryInfo(path).Name;
                        a.startingWorld = newWorldName;
                    }

                    File.WriteAllText(settingsPath,JsonUtility.ToJson(a));
                    Activate();
                    // One frame passes after Activate loads the world before the editor saves it.
                    yield return new WaitForEndOfFrame();
                    RoomEditor.instance.SaveRoomButton();
                    break;
                }
            case LoadRoomButton.LoadMode.Room:
                // The room is loaded from its new path first. Then the world's starting room
                // follows the rename if it matched the old folder name, and any folder still left
                // at the old path is deleted.
                Activate();
                string backupName = new DirectoryInfo(oldPath).Name;
                if (WorldSettings.CurrentWorldSettings.startingRoom == backupName)
                {
                    WorldSettings.SetStartingRoom(newName);
                }
                if (Directory.Exists(oldPath))
                {
                    Debug.Log($"Old location still exists, even after the directory was moved. Deleting '{oldPath}' as part of the room renaming process.");
                    Directory.Delete(oldPath, true);
                }
                // Room settings are loaded by the new name, renamed, and saved a frame later,
                // followed by a save of the room itself.
                RoomSettings.LoadSettingsFromFile(newName, true);
                RoomSettings.UpdateRoomName(newName);
                yield return new WaitForEndOfFrame();
                RoomSettings.SaveSettingsToFile();
                RoomEditor.instance.SaveRoomButton();
                break;
        }
        yield break;
    }

    public void MakeStart()
    {
        UIAudio.PlayAudio(UIAudio.Effect.TertiaryClick);
        switch (this.loadMode)
        {
            case LoadRoomButton.LoadMode.Room:
                // Uses the button's label text as the name rather than path. A world becomes the
                // starting world of the pack under persistentDataPath/Custom/currentWorldPack, and
                // other modes only play the click and reopen the list.
                WorldSettings.SetStartingRoom(base.GetComponentInChildren<Text>().text);
                break;
            case LoadRoomButton.LoadMode.World:
                WorldPackSettings.SetStartingWorld(base.GetComponentInChildren<Text>().text, Path.Combine(Application.persistentDataPath, "Custom", ListUI.currentWorldPack));
                break;
        }
        ListUI.Open(ListUI.savedListMode);
    }

    static LoadRoomButton()
    {     
    }
}
