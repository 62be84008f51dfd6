/*
 * Builds a rebinding screen for Rewired player 0, with one label and one button row for each
 * action in the "Default" category, each showing the element currently bound to it. Enabling the
 * component hooks controller connect/disconnect and InputMapper events, builds the rows, selects a
 * controller and loads saved maps; disabling stops the mapper and unhooks those handlers. Clicking
 * a row waits briefly, starts the mapper listening and turns off the "UI" map category until the
 * mapper stops. Each successful mapping redraws the rows and writes every controller map as one
 * XML line to a file that LoadControlMap reads back. A static instance lets the static scrolling
 * and gamepad-navigation helpers reach the live screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Language;
using Rewired;
using UITransitions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#nullable disable
public class ControlRemapper : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static members read the most recently awakened screen through it;
    /// LoadControlMap checks it before use, the others do not.
    /// </summary>
    private static ControlRemapper instance;
    /// <summary>
    /// Changed only through SetFocus; while false, Update ignores UICancel presses.
    /// </summary>
    private bool hasFocus;
    [SerializeField]
    private Button closeButton;
    private const string category = "Default";
    private const string layout = "Default";
    private const string uiCategory = "UI";
    public GameObject buttonPrefab;
    public GameObject textPrefab;
    public RectTransform buttonParent;
    public RectTransform labelParent;
    public RectTransform contentTransform;
    public AnimationCurve scrollCurve;
    public GameObject listeningUI;
    public Button mapControllerButton;
    public Button mapKeyboardButton;
    /// <summary>
    /// Together with selectedControllerId this picks the controller the rows show: id 0 for the
    /// keyboard, the player's first joystick id, or -1 when Joystick is chosen but the player has
    /// none.
    /// </summary>
    private ControllerType selectedControllerType;
    private int selectedControllerId;
    private Player player;
    /// <summary>
    /// Its options are set in OnEnable: a 5 second timeout, with mouse X and Y axes ignored so that
    /// moving the mouse is not captured as a binding.
    /// </summary>
    private InputMapper inputMapper = new InputMapper();
    /// <summary>
    /// One entry per label/button pair, in creation order; the index into this list is what each
    /// row button passes to OnInputFieldClicked.
    /// </summary>
    private List<ControlRemapper.Row> rows = new List<ControlRemapper.Row>();
    /// <summary>
    /// Stored in a field so OnDisable can unsubscribe the same delegate instance; a new lambda
    /// written there would not match the one added.
    /// </summary>
    private System.Action<ControllerStatusChangedEventArgs> reinitializeHandler;

    public static RectTransform GetButtonParent
    {
        get => ControlRemapper.instance.buttonParent;
    }

    /// <summary>
    /// Re-fetched on every access: the map in the "Default" category and "Default" layout for the
    /// selected controller, or null when there is no controller.
    /// </summary>
    private ControllerMap controllerMap
    {
        get => this.controller == null ? (ControllerMap) null : this.player.controllers.maps.GetMap(this.controller.type, this.controller.id, "Default", "Default");
    }

    /// <summary>
    /// Looked up from the selected type and id on every access; callers such as RedrawUI and
    /// OnInputFieldClicked check it for null.
    /// </summary>
    private Controller controller
    {
        get => this.player.controllers.GetController(this.selectedControllerType, this.selectedControllerId);
    }

    /// <summary>
    /// Registers this screen as the static instance and caches player 0, which the rebinding code
    /// uses.
    /// </summary>
    private void Awake()
    {
        ControlRemapper.instance = this;
        this.player = ReInput.players.GetPlayer(0);
    }

    private void Start() => this.GetComponent<UIMovement>().Open(false, false);

    /// <summary>
    /// While focused, a UICancel press acts like a click on the close button and runs all of its
    /// listeners.
    /// </summary>
    private void Update()
    {
        if (!this.hasFocus || !this.player.GetButtonDown("UICancel"))
            return;
        this.closeButton.onClick.Invoke();
    }

    /// <summary>
    /// Does nothing until Rewired is ready. Handlers are attached before InitializeUI, so later
    /// connect or disconnect events rebuild the rows. Loading the saved maps last rebuilds the rows
    /// again through LoadControlMap, so they show the loaded bindings.
    /// </summary>
    private void OnEnable()
    {
        if (!ReInput.isReady)
            return;
        this.listeningUI.SetActive(false);
        this.inputMapper.options.timeout = 5f;
        this.inputMapper.options.ignoreMouseXAxis = true;
        this.inputMapper.options.ignoreMouseYAxis = true;
        // Each connect or disconnect runs both OnControllerChanged and the reinitialize lambda, so
        // the selection is re-resolved and the rows are rebuilt.
        ReInput.ControllerConnectedEvent += new System.Action<ControllerStatusChangedEventArgs>(this.OnControllerChanged);
        ReInput.ControllerDisconnectedEvent += new System.Action<ControllerStatusChangedEventArgs>(this.OnControllerChanged);
        this.reinitializeHandler = (System.Action<ControllerStatusChangedEventArgs>) (_ => this.InitializeUI(true));
        ReInput.ControllerConnectedEvent += this.reinitializeHandler;
        ReInput.ControllerDisconnectedEvent += this.reinitializeHandler;
        this.inputMapper.InputMappedEvent += new System.Action<InputMapper.InputMappedEventData>(this.OnInputMapped);
        this.inputMapper.StoppedEvent += new System.Action<InputMapper.StoppedEventData>(this.OnStopped);
        this.InitializeUI(true);
        // Requests the keyboard. If that changes the selection, SetSelectedController rebuilds
        // through InitializeUI(true), which again prefers a joystick whenever one is connected.
        this.SetSelectedController(ControllerType.Keyboard);
        ControlRemapper.LoadControlMap();
    }

    private void OnDisable()
    {
        // Ends any listening session and removes the mapper listeners before the Rewired events
        // are unhooked.
        this.inputMapper.Stop();
        this.inputMapper.RemoveAllEventListeners();
        ReInput.ControllerConnectedEvent -= new System.Action<ControllerStatusChangedEventArgs>(this.OnControllerChanged);
        ReInput.ControllerDisconnectedEvent -= new System.Action<ControllerStatusChangedEventArgs>(this.OnControllerChanged);
        ReInput.ControllerConnectedEvent -= this.reinitializeHandler;
        ReInput.ControllerDisconnectedEvent -= this.reinitializeHandler;
    }

    /// <summary>
    /// Destroys the old rows, then creates new ones in the order ReInput lists the Default-category
    /// actions, with offset counting rows. Axis actions get a Full row (skipped for the keyboard)
    /// plus positive and negative rows, buttons get one positive row, and other types are skipped.
    /// Example: on a joystick, one axis followed by one button gives offsets 0, 1 and 2 (full, +,
    /// -) and then 3.
    /// </summary>
    private void InitializeUI(bool setSelectedController = true)
    {
        this.DestroyUI();
        int offset = 0;
        foreach (InputAction inputAction in ReInput.mapping.ActionsInCategory("Default"))
        {
            switch (inputAction.type)
            {
                case InputActionType.Axis:
                    if (this.selectedControllerType != ControllerType.Keyboard)
                    {
                        this.CreateUIRow(inputAction, AxisRange.Full, inputAction.descriptiveName, offset);
                        ++offset;
                    }
                    // Falls back to the descriptive name with " +" appended when no positive name
                    // is set, so "Move" becomes "Move +"; the negative row does the same with "
                    // -".
                    this.CreateUIRow(inputAction, AxisRange.Positive, !string.IsNullOrEmpty(inputAction.positiveDescriptiveName) ? inputAction.positiveDescriptiveName : inputAction.descriptiveName + " +", offset);
                    ++offset;
                    this.CreateUIRow(inputAction, AxisRange.Negative, !string.IsNullOrEmpty(inputAction.negativeDescriptiveName) ? inputAction.negativeDescriptiveName : inputAction.descriptiveName + " -", offset);
                    ++offset;
                    break;
                case InputActionType.Button:
                    this.CreateUIRow(inputAction, AxisRange.Positive, inputAction.descriptiveName, offset);
                    ++offset;
                    break;
                default:
                    continue;
            }
        }
        // With the flag set, the joystick type is chosen whenever any joystick is connected,
        // otherwise the keyboard. OnControllerSelected reaches this method with false, so the
        // user's manual choice is kept.
        if (setSelectedController)
        {
            if (ReInput.controllers.joystickCount == 0)
                this.SetSelectedController(ControllerType.Keyboard);
            else
                this.SetSelectedController(ControllerType.Joystick);
        }
        this.RedrawUI();
        ControlRemapper.SetFirstButtonNavigation();
    }

    /// <summary>
    /// Refreshes each row's button text and click handler from the current controller map; with no
    /// controller it only blanks labels and the controller button text.
    /// </summary>
    private void RedrawUI()
    {
        if (this.controller == null)
        {
            this.ClearUI();
            this.mapControllerButton.GetComponentInChildren<Text>().text = "";
        }
        else
        {
            // With no joystick connected, hides the controller button, switches to the keyboard
            // and moves the keyboard button to x 0. Otherwise it shows the first joystick's name
            // and places the keyboard button at the negated x of the controller button.
            if (ReInput.controllers.joystickCount == 0)
            {
                this.mapControllerButton.gameObject.SetActive(false);
                // If this changes the selection, it rebuilds the rows through InitializeUI, which
                // itself calls RedrawUI before the loop below runs on the rows list as it then
                // stands.
                this.SetSelectedController(ControllerType.Keyboard);
                this.mapKeyboardButton.transform.localPosition = new Vector3(0.0f, this.mapKeyboardButton.transform.localPosition.y, 0.0f);
            }
            else
            {
                this.mapControllerButton.gameObject.SetActive(true);
                this.mapControllerButton.GetComponentInChildren<Text>().text = ReInput.controllers.Joysticks[0].name;
                this.mapKeyboardButton.transform.localPosition = new Vector3(-this.mapControllerButton.transform.localPosition.x, this.mapKeyboardButton.transform.localPosition.y, 0.0f);
            }
            // Each row shows the first element mapped to its action that ShowInField accepts for
            // the row's axis range, or empty text if none does. That map's id, or -1 when none
            // matched, is captured for the click handler as the binding to replace.
            for (int index = 0; index < this.rows.Count; ++index)
            {
                ControlRemapper.Row row = this.rows[index];
                InputAction action = this.rows[index].action;
                string text = string.Empty;
                int actionElementMapId = -1;
                foreach (ActionElementMap actionElementMap in this.controllerMap.ElementMapsWithAction(action.id))
                {
                    if (actionElementMap.ShowInField(row.actionRange))
                    {
                        text = actionElementMap.elementIdentifierName;
                        actionElementMapId = actionElementMap.id;
                        break;
                    }
                }
                row.button.GetComponentInChildren<Text>().text = text;
                // Listeners are cleared first, because RedrawUI runs after every mapping and
                // handlers would otherwise pile up.
                row.button.onClick.RemoveAllListeners();
                // Copies the loop variable so each lambda keeps its own row index instead of the
                // shared index's final value.
                int rowIndex = index;
                row.button.onClick.AddListener((UnityEngine.Events.UnityAction) (() => this.OnInputFieldClicked(rowIndex, actionElementMapId)));
            }
        }
    }

    /// <summary>
    /// Blanks the controller button text only when a joystick is selected, and empties every row
    /// label; the row objects stay.
    /// </summary>
    private void ClearUI()
    {
        if (this.selectedControllerType == ControllerType.Joystick)
            this.mapControllerButton.GetComponentInChildren<Text>().text = "";
        for (int index = 0; index < this.rows.Count; ++index)
            this.rows[index].label.text = string.Empty;
    }

    /// <summary>
    /// Destroys both GameObjects of every row and empties the list.
    /// </summary>
    private void DestroyUI()
    {
        foreach (ControlRemapper.Row row in this.rows)
        {
            Object.Destroy((Object) row.button.gameObject);
            Object.Destroy((Object) row.label.gameObject);
        }
        this.rows.Clear();
    }

    /// <summary>
    /// Instantiates a label under labelParent and a button under buttonParent, both at y = -120 ×
    /// offset (offset 3 gives -360), then adds the pair to rows. Unless it is the parent's only
    /// child, the new button is linked up/down with the previous child of buttonParent.
    /// </summary>
    private void CreateUIRow(InputAction action, AxisRange actionRange, string text, int offset)
    {
        GameObject labelObject = Object.Instantiate<GameObject>(this.textPrefab);
        labelObject.transform.SetParent((Transform) this.labelParent);
        labelObject.transform.SetAsLastSibling();
        labelObject.transform.localPosition = new Vector3(0.0f, -120f * (float) offset, 0.0f);
        labelObject.GetComponent<Text>().text = text;
        labelObject.transform.localScale = Vector3.one;
        GameObject buttonObject = Object.Instantiate<GameObject>(this.buttonPrefab);
        buttonObject.transform.SetParent((Transform) this.buttonParent);
        buttonObject.transform.SetAsLastSibling();
        buttonObject.transform.localPosition = new Vector3(0.0f, -120f * (float) offset, 0.0f);
        buttonObject.transform.localScale = Vector3.one;
        if (this.buttonParent.childCount != 1)
        {
            Button previousButton = this.buttonParent.GetChild(this.buttonParent.childCount - 2).GetComponent<Button>();
            // Replaces the new button's navigation outright, so only Up is set; its Down link is
            // filled in when the next row is created.
            buttonObject.GetComponent<Button>().navigation = new UnityEngine.UI.Navigation() { mode = UnityEngine.UI.Navigation.Mode.Explicit, selectOnUp = (Selectable) previousButton };
            // Navigation is a struct, so it is copied, edited and assigned back for the change to
            // take effect.
            UnityEngine.UI.Navigation navigation = previousButton.navigation;
            navigation.selectOnDown = (Selectable) buttonObject.GetComponent<Button>();
            previousButton.navigation = navigation;
        }
        this.rows.Add(new ControlRemapper.Row()
        {
            action = action,
            actionRange = actionRange,
            button = buttonObject.GetComponent<Button>(),
            label = labelObject.GetComponent<Text>()
        });
    }

    /// <summary>
    /// Stores the type and resolves the id: the player's first joystick, -1 when it has none, or 0
    /// for the keyboard. Only when the type or id changed does it stop listening and rebuild
    /// through InitializeUI, passing setSelectedController on. Navigation is re-linked in every
    /// case.
    /// </summary>
    private void SetSelectedController(ControllerType controllerType, bool setSelectedController = true)
    {
        bool flag = false;
        if (controllerType != this.selectedControllerType)
        {
            this.selectedControllerType = controllerType;
            flag = true;
        }
        int selectedControllerId = this.selectedControllerId;
        if (this.selectedControllerType == ControllerType.Joystick)
        {
            if (this.player.controllers.joystickCount > 0)
                this.selectedControllerId = this.player.controllers.Joysticks[0].id;
            else
                this.selectedControllerId = -1;
        }
        else
            this.selectedControllerId = 0;
        if (this.selectedControllerId != selectedControllerId)
            flag = true;
        if (flag)
        {
            this.inputMapper.Stop();
            this.InitializeUI(setSelectedController);
        }
        ControlRemapper.SetFirstButtonNavigation();
    }

    /// <summary>
    /// UI hook that receives the ControllerType as an int and passes false, so the rebuild does not
    /// override the choice with the joystick preference.
    /// </summary>
    public void OnControllerSelected(int controllerType)
    {
        UIAudio.PlayAudio(UIAudio.Effect.ShortClick);
        this.SetSelectedController((ControllerType) controllerType, false);
    }

    /// <summary>
    /// Ignores indexes outside rows and the case where there is no controller; otherwise starts
    /// listening after a delay.
    /// </summary>
    private void OnInputFieldClicked(int index, int actionElementMapToReplaceId)
    {
        if (index < 0 || index >= this.rows.Count || this.controller == null)
            return;
        this.StartCoroutine(this.StartListeningDelayed(index, actionElementMapToReplaceId));
    }

    /// <summary>
    /// Waits 0.1 s of scaled time, then starts the mapper for the row's action and range on the
    /// current map, replacing the element map with the given id. It also disables the "UI" map
    /// category and shows the listening overlay; OnStopped reverses both.
    /// </summary>
    private IEnumerator StartListeningDelayed(int index, int actionElementMapToReplaceId)
    {
        ControlRemapper controlRemapper = this;
        yield return (object) new WaitForSeconds(0.1f);
        controlRemapper.inputMapper.Start(new InputMapper.Context()
        {
            actionId = controlRemapper.rows[index].action.id,
            controllerMap = controlRemapper.controllerMap,
            actionRange = controlRemapper.rows[index].actionRange,
            actionElementMapToReplace = controlRemapper.controllerMap.GetElementMap(actionElementMapToReplaceId)
        });
        controlRemapper.player.controllers.maps.SetMapsEnabled(false, "UI");
        controlRemapper.listeningUI.SetActive(true);
    }

    /// <summary>
    /// Re-resolves the id for the current type, rebuilding when the first joystick changed.
    /// </summary>
    private void OnControllerChanged(ControllerStatusChangedEventArgs args)
    {
        this.SetSelectedController(this.selectedControllerType);
    }

    /// <summary>
    /// After each successful binding, redraws the rows and writes all of player 0's maps to disk.
    /// </summary>
    private void OnInputMapped(InputMapper.InputMappedEventData data)
    {
        this.RedrawUI();
        this.SaveControlMap();
    }

    /// <summary>
    /// Runs whenever the mapper raises StoppedEvent: hides the overlay and re-enables the "UI"
    /// category turned off when listening began.
    /// </summary>
    private void OnStopped(InputMapper.StoppedEventData data)
    {
        this.listeningUI.SetActive(false);
        this.player.controllers.maps.SetMapsEnabled(true, "UI");
    }

    /// <summary>
    /// Serialises each controller map of player 0 to XML and writes them joined by newlines to
    /// controls.prefs in persistentDataPath, replacing the old content. LoadControlMap reads the
    /// file back as one map per line; the attribute also exposes this method in the Inspector
    /// context menu.
    /// </summary>
    [ContextMenu("Save")]
    private void SaveControlMap()
    {
        List<string> values = new List<string>();
        foreach (ControllerMapSaveData allControllerMapSaveDatum in ReInput.players.GetPlayer(0).GetSaveData(true).AllControllerMapSaveData)
            values.Add(allControllerMapSaveDatum.map.ToXmlString());
        string path1 = Path.Combine(Application.persistentDataPath, "controls.prefs");
        if (!File.Exists(path1))
            File.Create(path1).Close();
        string contents = "";
        for (int index = 0; index < values.Count; ++index)
        {
            contents += values[index];
            if (index != values.Count - 1)
                contents += "\n";
        }
        File.WriteAllText(path1, contents);
    }

    /// <summary>
    /// Returns with no change if the file is absent. A line containing "JoystickMap" is added as a
    /// joystick map, otherwise one containing "KeyboardMap" as a keyboard map, both for controller
    /// id 0; any other line is skipped. Afterwards the live screen, if any, rebuilds its rows, and
    /// one Tab binding of "Pause" is disabled.
    /// </summary>
    [ContextMenu("Load")]
    public static void LoadControlMap()
    {
        Rewired.Player player = ReInput.players.GetPlayer(0);
        string path = Path.Combine(Application.persistentDataPath, "controls.prefs");
        if (!File.Exists(path))
            return;
        foreach (string xml in File.ReadAllLines(path))
        {
            ControllerType controllerType;
            if (xml.IndexOf("JoystickMap") != -1)
                controllerType = ControllerType.Joystick;
            else if (xml.IndexOf("KeyboardMap") != -1)
                controllerType = ControllerType.Keyboard;
            else
                continue;
            player.controllers.maps.AddMapsFromXml(controllerType, 0, new List<string>() { xml });
        }
        if ((bool) (Object) ControlRemapper.instance)
            ControlRemapper.instance.InitializeUI();
        // Becomes true once the first "Pause" button binding on Tab is disabled; the outer loop
        // then stops, so any later maps are not checked.
        bool flag = false;
        foreach (ControllerMap allMap in player.controllers.maps.GetAllMaps())
        {
            if (!flag)
            {
                foreach (ActionElementMap actionElementMap in allMap.ButtonMapsWithAction("Pause"))
                {
                    if (actionElementMap.keyboardKeyCode.ToString() == "Tab")
                    {
                        actionElementMap.enabled = false;
                        flag = true;
                        break;
                    }
                }
            }
            else
                break;
        }
    }

    /// <summary>
    /// Halves the requested position and clamps it to the range 0 to content height minus 425. For
    /// example, 1000 with a content height of 900 becomes 500 and is then clamped to 475. Stops
    /// every coroutine on the screen, including a pending StartListeningDelayed, before starting
    /// the new scroll.
    /// </summary>
    public static void ScrollTo(float yPosition)
    {
        ControlRemapper.SetFirstButtonNavigation();
        yPosition /= 2f;
        if ((double) yPosition < 0.0)
            yPosition = 0.0f;
        if ((double) yPosition > (double) ControlRemapper.instance.contentTransform.sizeDelta.y - 425.0)
            yPosition = ControlRemapper.instance.contentTransform.sizeDelta.y - 425f;
        ControlRemapper.instance.StopAllCoroutines();
        ControlRemapper.instance.StartCoroutine(ControlRemapper.instance.ScrollToCoroutine(yPosition));
    }

    /// <summary>
    /// Eases anchoredPosition.y from its current value to the target over about 1/12 s of unscaled
    /// time, shaped by scrollCurve sampled from 0 toward 1. It then snaps exactly to the target.
    /// </summary>
    private IEnumerator ScrollToCoroutine(float targetPosition)
    {
        float startingPosition = this.contentTransform.anchoredPosition.y;
        for (float i = 0.0f; (double) i < 1.0; i += Time.unscaledDeltaTime * 12f)
        {
            this.contentTransform.anchoredPosition = new Vector2(this.contentTransform.anchoredPosition.x, Mathf.Lerp(startingPosition, targetPosition, this.scrollCurve.Evaluate(i)));
            yield return (object) new WaitForEndOfFrame();
        }
        this.contentTransform.anchoredPosition = new Vector2(this.contentTransform.anchoredPosition.x, targetPosition);
    }

    /// <summary>
    /// Defers the navigation re-link to the end of the current frame.
    /// </summary>
    public void SetFirstButtonNavigationButton()
    {
        this.StartCoroutine(this.SetFirstButtonNavigationButtonCoroutine());
    }

    private IEnumerator SetFirstButtonNavigationButtonCoroutine()
    {
        yield return (object) new WaitForEndOfFrame();
        ControlRemapper.SetFirstButtonNavigation();
    }

    /// <summary>
    /// Links both selector buttons down to the first row, the first row up to the keyboard button,
    /// the last row down to the object named "Control Remapping Close Button", and that button back
    /// up to the last row. Any exception, such as no rows yet or no close button found, is
    /// swallowed and can leave navigation partly set.
    /// </summary>
    public static void SetFirstButtonNavigation()
    {
        try
        {
            Button firstButton = ControlRemapper.instance.buttonParent.GetChild(0).GetComponent<Button>();
            UnityEngine.UI.Navigation firstNavigation = firstButton.navigation;
            firstNavigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            firstNavigation.selectOnUp = (Selectable) ControlRemapper.instance.mapKeyboardButton;
            firstButton.GetComponent<Button>().navigation = firstNavigation;
            UnityEngine.UI.Navigation keyboardNavigation = ControlRemapper.instance.mapKeyboardButton.navigation;
            keyboardNavigation.selectOnDown = (Selectable) firstButton;
            ControlRemapper.instance.mapKeyboardButton.navigation = keyboardNavigation;
            UnityEngine.UI.Navigation controllerNavigation = ControlRemapper.instance.mapControllerButton.navigation;
            controllerNavigation.selectOnDown = (Selectable) firstButton;
            ControlRemapper.instance.mapControllerButton.navigation = controllerNavigation;
            Button lastButton = ControlRemapper.instance.buttonParent.GetChild(ControlRemapper.instance.buttonParent.childCount - 1).GetComponent<Button>();
            UnityEngine.UI.Navigation lastNavigation = lastButton.navigation;
            lastNavigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            lastNavigation.selectOnDown = (Selectable) GameObject.Find("Control Remapping Close Button").GetComponent<Button>();
            lastButton.GetComponent<Button>().navigation = lastNavigation;
            Selectable closeSelectable = GameObject.Find("Control Remapping Close Button").GetComponent<Button>();
            // The close button gets a fresh Navigation, so only Up is kept and its other
            // directions are cleared.
            UnityEngine.UI.Navigation closeNavigation = new UnityEngine.UI.Navigation();
            closeNavigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            closeNavigation.selectOnUp = (Selectable) lastButton;
            closeSelectable.navigation = closeNavigation;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Called from outside to turn UICancel handling in Update on or off.
    /// </summary>
    public void SetFocus(bool focus) => this.hasFocus = focus;

    /// <summary>
    /// Plays the close sound, returns focus to a GameSettingsUI if one is found (errors ignored),
    /// then destroys the whole screen, which also runs OnDisable.
    /// </summary>
    public void CloseButton()
    {
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
        try
        {
            Object.FindObjectOfType<GameSettingsUI>().SetFocus(true);
        }
        catch
        {
        }
        Object.Destroy((Object) this.gameObject);
    }

    /// <summary>
    /// Pairs an action and the axis range it binds with the button and label for that row; button
    /// actions always use Positive.
    /// </summary>
    private class Row
    {
        public InputAction action;
        public AxisRange actionRange;
        public Button button;
        public Text label;
    }
}
