/*
 * Builds the room editor's UI in code as prefabs and binds each button to methods on the
 * components made alongside it. MenuPrefab is the entry point: it creates an empty Room Editor
 * canvas first so the create and list prefabs can reference it, then RoomEditorPrefab fills that
 * canvas using those two. Relay lets buttons, toggles and sliders call methods that take a fixed
 * int or no argument. Small factories such as Input, Toggle, Dropdown and Control supply the
 * labelled controls that the settings panel and data editor use.
 */
using System;
using System.Collections.Generic;
using DialogBoxUtility;
using Language;
using RSSystem;
using UITransitions;
using UndoSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>A persistent listener with an argument, as the editor's serialized button calls hold it.</summary>
	public class Relay : MonoBehaviour
	{
		/// <summary>
		/// Runs first on Invoke, with no argument.
		/// </summary>
		public UnityEvent call = new UnityEvent();
		/// <summary>
		/// Runs second, always with the stored value.
		/// </summary>
		public UnityEvent<int> intCall = new UnityEvent<int>();
		/// <summary>
		/// Fixed argument for intCall: -1 and 1 for the data editor's page buttons, and item, group
		/// or mode indices for the Relayed buttons.
		/// </summary>
		public int value;
		/// <summary>
		/// Fires both events in this order, so a Relayed button can open a panel before it sets the
		/// panel's mode.
		/// </summary>
		public void Invoke() { call.Invoke(); intCall.Invoke(value); }
		/// <summary>
		/// Bool and Float drop their argument so that Toggle.onValueChanged and
		/// Slider.onValueChanged can trigger Invoke.
		/// </summary>
		public void Bool(bool _) => Invoke();
		public void Float(float _) => Invoke();
	}

	/// <summary>The room editor's prefabs: editor menu, create, picker, list, rename and dialog boxes, the room editor canvas and the data editor.</summary>
	public static class Editor
	{
		/// <summary>
		/// Makes a button wired through a Relay that stores value; a click runs call, then
		/// intCall(value). For example, the Load Room Button opens the picker and then calls
		/// SetMode with Mode.List.
		/// </summary>
		static Button Relayed(string name, Transform parent, UnityAction call, UnityAction<int> intCall = null, int value = 0)
		{
			Button b = Button(name, parent);
			Relay r = b.gameObject.Add<Relay>("value", value);
			if (call != null) r.call.AddListener(call);
			if (intCall != null) r.intCall.AddListener(intCall);
			b.onClick.AddListener(r.Invoke);
			return b;
		}

		/// <summary>
		/// The placeholder label gets a UILanguageSetter with key. Only RenamePrefab passes a key;
		/// the other callers keep the empty default.
		/// </summary>
		static InputField Input(string name, Transform parent, string key = "")
		{
			GameObject g = Obj(name, parent, true);
			InputField field = g.AddComponent<InputField>();
			Label("Placeholder", g.transform).gameObject.Add<UILanguageSetter>("key", key);
			return field;
		}

		static Toggle Toggle(string name, Transform parent)
		{
			GameObject g = Obj(name, parent, true);
			Toggle t = g.AddComponent<Toggle>();
			Label("Label", g.transform).gameObject.Add<UILanguageSetter>();
			return t;
		}

		/// <summary>
		/// Adds options labelled 0 to options - 1. For example, 12 gives 0 to 11 for theme and
		/// music, and 4 gives 0 to 3 for ability.
		/// </summary>
		static Dropdown Dropdown(string name, Transform parent, int options)
		{
			Dropdown d = Obj(name, parent, true).AddComponent<Dropdown>();
			for (int i = 0; i < options; i++) d.options.Add(new Dropdown.OptionData(i.ToString()));
			return d;
		}

		public static GameObject MenuPrefab(GameObject titleScreenPrefab)
		{
			GameObject menu = Prefab("Editor Menu Canvas", true);
			Movement(menu);
			GameObject warning = Obj("Editor Menu Controller Warning", menu.transform, true);
			UIMovement warningMovement = Movement(warning, true);
			// The room editor canvas is created empty so CreatePrefab and ListPrefab can take it
			// as a reference. RoomEditorPrefab then fills it using those same two prefabs, which
			// closes the cycle.
			GameObject roomEditor = Prefab("Room Editor Canvas", true);
			GameObject create = CreatePrefab(menu, roomEditor), list = ListPrefab(menu, roomEditor);
			RoomEditorPrefab(roomEditor, create, list);
			// The buttons below call EditorMenu methods, so they are bound only after the
			// component exists.
			EditorMenu editorMenu = menu.Add<EditorMenu>("titleScreenPrefab", titleScreenPrefab, "createUIPrefab", create,
				"listUIPrefab", list, "shareUIPrefab", Packs.ShareUI(), "controllerWarningUIMovement", warningMovement);
			Button("Create Pack Button", menu.transform).onClick.AddListener(editorMenu.CreateNewWorldPackButton);
			Button("Load Pack Button", menu.transform).onClick.AddListener(editorMenu.LoadWorldPackButton);
			Button("Close Button", menu.transform).onClick.AddListener(editorMenu.CloseButton);
			Button("Editor Menu Controller Warning Continue Button", warning.transform).onClick.AddListener(editorMenu.ControllerWarningCloseButton);
			return menu;
		}

		static GameObject CreatePrefab(GameObject menu, GameObject roomEditor)
		{
			GameObject prefab = Prefab("Create UI Canvas", true);
			Movement(prefab, true);
			Obj("Background", prefab.transform, true).AddComponent<Image>();
			GameObject panel = Obj("Create Panel", prefab.transform, true);
			Label("Title", panel.transform).gameObject.Add<UILanguageSetter>("key", "EDITOR_CREATE_TITLE");
			InputField name = Input("Name Input Field", panel.transform);
			Button close = Button("Close Button", panel.transform);
			Button create = Button("Create Button", panel.transform);
			CreateUI createUI = prefab.Add<CreateUI>("roomEditorPrefab", roomEditor, "editorMenuPrefab", menu, "newName", name);
			close.onClick.AddListener(createUI.CloseButton);
			create.onClick.AddListener(createUI.Create);
			return prefab;
		}

		public static GameObject ListPrefab(GameObject menu, GameObject roomEditor)
		{
			GameObject prefab = Prefab("List UI Canvas", true);
			Movement(prefab, true);
			GameObject panel = Obj("List UI", prefab.transform, true);
			Label("Title", panel.transform);
			Button close = Button("Close Button", panel.transform);
			GameObject scroll = Obj("Scroll View", panel.transform, true);
			ScrollRect scrollRect = scroll.AddComponent<ScrollRect>();
			GameObject buttons = Obj("Buttons", Obj("Viewport", scroll.transform, true).transform, true);
			GameObject loading = Obj("Loading Indicator", panel.transform, true);
			Button("Open File Browser Button", panel.transform);
			GameObject rename = RenamePrefab();
			// buttons supplies both the parent and its RectTransform. The same rename prefab goes
			// to the pack and list buttons, and horizontalButtonPositions holds three x offsets:
			// -480, 0 and 480.
			ListUI listUI = prefab.Add<ListUI>("decorations", new[] { Obj("Decoration", panel.transform, true) }, "loadingIndicator", loading,
				"packButtonPrefab", PackButton(roomEditor, rename), "buttonPrefab", ListButton(roomEditor, rename), "buttonsParent", buttons,
				"buttonsParentRectTransform", buttons.GetComponent<RectTransform>(), "buttonScrollRect", scrollRect, "scrollCurve", AnimationCurve.Linear(0, 0, 1, 1),
				"inboxOpenButton", Obj("Inbox Button", panel.transform, true), "inboxOpenButtonAndroid", Obj("Inbox Button Android", panel.transform, true),
				"workshopOpenButton", Obj("Workshop Button", panel.transform, true), "horizontalButtonPositions", new List<float> { -480, 0, 480 },
				"editorMenuPrefab", menu, "levelSelectPrefab", Prefab("Community Level Select Screen Canvas", true));
			close.onClick.AddListener(listUI.CloseButton);
			return prefab;
		}

		/// <summary>
		/// Shared root for both button kinds: an Image, and a Button whose click calls Activate on
		/// a LoadRoomButton that holds the editor and rename prefabs.
		/// </summary>
		static LoadRoomButton ListButtonBase(GameObject prefab, GameObject roomEditor, GameObject rename)
		{
			prefab.AddComponent<Image>();
			Button root = prefab.AddComponent<Button>();
			LoadRoomButton load = prefab.Add<LoadRoomButton>("roomEditorPrefab", roomEditor, "renameUIPrefab", rename);
			root.onClick.AddListener(load.Activate);
			return load;
		}

		/// <summary>
		/// List row: both the root and the Load Button child call Activate, while the star, rename
		/// and delete buttons go to MakeStart, Rename and Delete.
		/// </summary>
		static GameObject ListButton(GameObject roomEditor, GameObject rename)
		{
			GameObject prefab = Prefab("List Button", true);
			Label("Name", prefab.transform);
			LoadRoomButton load = ListButtonBase(prefab, roomEditor, rename);
			GameObject open = Obj("Load Button", prefab.transform, true);
			open.AddComponent<Image>();
			open.AddComponent<Button>().onClick.AddListener(load.Activate);
			Obj("Star Button", prefab.transform, true).AddComponent<Button>().onClick.AddListener(load.MakeStart);
			Obj("Rename Button", prefab.transform, true).AddComponent<Button>().onClick.AddListener(load.Rename);
			Obj("Delete Button", prefab.transform, true).AddComponent<Button>().onClick.AddListener(load.Delete);
			return prefab;
		}

		/// <summary>
		/// Card layout for packs with the same root behaviour from ListButtonBase. Delete and
		/// rename sit under Top/Controls, with name, creator and timestamp labels, and there is no
		/// star button.
		/// </summary>
		static GameObject PackButton(GameObject roomEditor, GameObject rename)
		{
			GameObject prefab = Prefab("Pack Button", true);
			Obj("Shadow", prefab.transform, true);
			LoadRoomButton load = ListButtonBase(prefab, roomEditor, rename);
			GameObject content = Obj("Content", prefab.transform, true);
			Obj("Background", content.transform, true).AddComponent<Image>();
			GameObject top = Obj("Top", content.transform, true);
			GameObject controls = Obj("Controls", top.transform, true);
			Obj("Delete Button", controls.transform, true).AddComponent<Button>().onClick.AddListener(load.Delete);
			Obj("Rename Button", controls.transform, true).AddComponent<Button>().onClick.AddListener(load.Rename);
			GameObject feature = Obj("Feature", top.transform, true);
			Obj("Feature Image", feature.transform, true).AddComponent<Image>();
			Obj("Edit Icon", Obj("Edit", feature.transform, true).transform, true).AddComponent<Image>();
			Label("Name", top.transform);
			GameObject info = Obj("Info", content.transform, true);
			Label("Creator", info.transform);
			Label("Timestamp", info.transform);
			Obj("Speedrunnable", info.transform, true);
			return prefab;
		}

		static GameObject RenamePrefab()
		{
			GameObject prefab = Prefab("Rename UI Canvas", true);
			Movement(prefab);
			RenameUI rename = prefab.Add<RenameUI>("newName", Input("Name Input Field", prefab.transform, "EDITOR_RENAME_INPUTFIELD_PLACEHOLDER"), "finalNewName", "");
			Button("Rename Button", prefab.transform).onClick.AddListener(rename.Rename);
			Button("Close Button", prefab.transform).onClick.AddListener(rename.CloseButton);
			return prefab;
		}

		/// <summary>
		/// Builds one DialogBox prefab with three button layouts and places a DialogBoxCreator
		/// under parent that holds it.
		/// </summary>
		public static void DialogBoxCreator(Transform parent)
		{
			GameObject box = Prefab("Dialog Box", true);
			Movement(box, true);
			Obj("Background", box.transform, true).AddComponent<Image>();
			Text title = Label("Title", box.transform), message = Label("Message", box.transform);
			Obj("Icon", box.transform, true);
			Obj("Divider", box.transform, true);
			box.Add<DialogBox>("titleText", title, "messageText", message, "confirmButton", DialogButtons("Confirm Button", "Confirm"),
				"confirmOrDenyButtons", DialogButtons("Confirm Or Deny Buttons", "Yes", "No"), "neutralButton", DialogButtons("Neutral Button", "Continue"));
			Obj("Dialog Box Creator", parent, true).Add<DialogBoxCreator>("dialogBox", box);
		}

		static GameObject DialogButtons(string name, params string[] labels)
		{
			GameObject prefab = Prefab(name, true);
			// ButtonAction is a private nested enum of DialogBoxButton, so it is reached by
			// reflection. Each button gets the enum value equal to its index: Confirm and Continue
			// get 0, Yes gets 0 and No gets 1.
			Type action = typeof(DialogBoxButton).GetNestedType("ButtonAction", System.Reflection.BindingFlags.NonPublic);
			for (int i = 0; i < labels.Length; i++)
				Button(labels[i] + " Button", prefab.transform).gameObject.Add<DialogBoxButton>("action", Enum.ToObject(action, i));
			return prefab;
		}

		/// <summary>
		/// Fills the canvas made in MenuPrefab. Each component is added before the buttons that
		/// call it, and the Create and Load Room buttons depend on the picker and movement that
		/// PickerUI returns.
		/// </summary>
		static void RoomEditorPrefab(GameObject prefab, GameObject create, GameObject list)
		{
			prefab.AddComponent<Canvas>();
			Transform root = prefab.transform;
			GameObject ui = Obj("Room Editor UI", root, true);
			GameObject info = Obj("Room Info", ui.transform, true);
			Text setName = Label("Room Set Name Text", info.transform), roomName = Label("Room Name Text", info.transform), combined = Label("Combined Name Text", info.transform);
			GameObject editorButtons = Obj("Editor Buttons", ui.transform, true);
			GameObject toggleParent = Obj("Editor Toggle Parent", root, true);
			Image toggleImage = Button("Toggle Editing Mode Button", toggleParent.transform).GetComponent<Image>();
			Toggle lockToGrid = Toggle("Lock-To-Grid Toggle", toggleParent.transform);
			GameObject share = Button("Share Button", ui.transform).gameObject;
			share.Add<ShareRoomButton>("playtestExplanationUIPrefab", Packs.PlaytestExplanation());
			// The share button's scale animation starts disabled.
			SimpleScaleAnimation shareAnimation = share.Add<SimpleScaleAnimation>();
			shareAnimation.enabled = false;
			GameObject guideButton = Obj("Guide Button", ui.transform, true);
			GameObject mobileMode = Obj("Mobile Mode UI", ui.transform, true);
			MobileModeSelect(mobileMode.transform);
			GameObject closeButton = Obj("Close Button", ui.transform, true);
			GameObject itemCost = Obj("Item Cost", ui.transform, true);
			Slider costSlider = Obj("Item Cost Slider", itemCost.transform, true).AddComponent<Slider>();
			itemCost.Add<RoomEditorItemCostIndicator>("indicatorSlider", costSlider, "fillImage", Obj("Fill", costSlider.transform, true).AddComponent<Image>(), "valueGradient", new Gradient());
			GameObject selectorsMask = Obj("Selectors Mask", ui.transform, true);
			GameObject selectors = Obj("Selectors", selectorsMask.transform, true);
			GameObject groupList = Obj("Selector Group List", ui.transform, true);
			// This method named PickerUI hides the type of the same name, which is why the mode
			// enum below is written global::PickerUI.Mode.
			PickerUI pickerUI = PickerUI(ui.transform, create, list, out UIMovement pickerMovement);

			GameObject settingsUI = RoomSettingsUIPanel(root);
			DataEditor(root);
			GameObject unable = Obj("Unable To Share", root, true);
			UIMovement unableMovement = Movement(unable, true);
			Obj("Background", unable.transform, true);
			Label("Title", unable.transform);
			Label("Message", unable.transform);
			Button("Fix Button", unable.transform);
			Button("Close Button", unable.transform).onClick.AddListener(unableMovement.CloseButton);
			GameObject cursorCanvas = Obj("Room Editor Cursor Canvas", root, true);
			Obj("Room Editor Cursor", cursorCanvas.transform, true).Add<RoomEditorCursor>();
			GameObject voidCanvas = Obj("Void Canvas", root, true);
			GameObject toastCanvas = Obj("Room Editor Toast Canvas", root, true);
			GameObject toast = Obj("Room Editor Toast", toastCanvas.transform, true);
			toastCanvas.Add<RoomEditorToast>("toastMovement", Movement(toast), "toastText", Label("Toast Text", toast.transform));

			// One guide prefab serves as both guideUIPrefab and mobileGuideUIPrefab.
			GameObject guide = GuidePrefab();
			RoomEditor editor = prefab.Add<RoomEditor>("cursorCanvas", cursorCanvas, "voidCanvas", voidCanvas, "toastCanvas", toastCanvas,
				"roomEditorUI", ui, "roomSettingsUI", settingsUI, "gameUIPrefab", GameCanvas.Build(), "touchControlUIPrefab", Prefab("Touch Controls Canvas", true),
				"toggleEditingButtonImage", toggleImage, "playSprite", new Sprite(), "stopSprite", new Sprite(), "shareButtonImage", share.GetComponent<Image>(),
				"shareButtonScaleAnimation", shareAnimation, "shareSprite", new Sprite(), "warningSprite", new Sprite(), "lockToGridToggle", lockToGrid,
				"roomSetNameDisplay", setName, "roomNameDisplay", roomName, "combinedNameDisplay", combined, "guideUIPrefab", guide,
				"mobileGuideUIPrefab", guide, "packImageMenuUIPrefab", Packs.ScreenshotMenu("Pack Image Menu Canvas"), "unableToShareUIMovement", unableMovement,
				"closeButton", closeButton.GetComponent<RectTransform>(), "roomInfoUI", info.transform, "guideButtonUI", guideButton.transform, "shareButton", share.transform,
				"editorButtonsUI", editorButtons.transform, "editorToggleParentUI", toggleParent.transform, "selectorsUI", selectors.transform,
				"selectorsMaskUI", selectorsMask.transform, "mobileModeUI", mobileMode.transform, "itemCostUI", itemCost.transform);
			prefab.Add<RoomEditorSharePlaytest>("playtestingNotification", Obj("Playtesting Notification", root, true), "shareUIPrefab", Packs.ShareUI());
			UndoManager undo = prefab.Add<UndoManager>();
			toggleImage.GetComponent<Button>().onClick.AddListener(editor.ToggleEditingModeButton);
			// Toggle changes reach LockToGridToggle through a Relay: onValueChanged calls Bool,
			// which drops the bool and calls Invoke. The Relay must be added before the next line
			// looks it up.
			lockToGrid.gameObject.Add<Relay>().call.AddListener(editor.LockToGridToggle);
			lockToGrid.onValueChanged.AddListener(lockToGrid.GetComponent<Relay>().Bool);
			share.GetComponent<Button>().onClick.AddListener(editor.SharePackButton);
			guideButton.AddComponent<Button>().onClick.AddListener(editor.OpenGuide);
			closeButton.AddComponent<Button>().onClick.AddListener(editor.ExitEditor);
			Button("Save Room Button", editorButtons.transform).onClick.AddListener(editor.SaveRoomButton);
			Button("Undo Button", editorButtons.transform).onClick.AddListener(undo.UndoLastAction);
			Button("Room Settings Button", editorButtons.transform).onClick.AddListener(editor.OpenRoomSettings);
			// Each click opens the picker first and then sets its mode, following the order in
			// Relay.Invoke.
			Relayed("Create Room Button", editorButtons.transform, pickerMovement.OpenButton, pickerUI.SetMode, (int)global::PickerUI.Mode.Create);
			Relayed("Load Room Button", editorButtons.transform, pickerMovement.OpenButton, pickerUI.SetMode, (int)global::PickerUI.Mode.List);

			List<GameObject> groups = new List<GameObject>();
			Selectors selector = selectors.Add<Selectors>("selectorGroupList", Movement(groupList, true), "selectorGroups", groups);
			// Seven groups of nine slots: g runs 0 to 6 because 6 * 9 = 54 is under 60 and 7 * 9 =
			// 63 is not. Ids run 0 to 62, and the last group's 60 to 62 become Empty placeholders.
			for (int g = 0; g * 9 < 60; g++)
			{
				GameObject group = Prefab($"Selector Group {g}", true);
				Label("Title", group.transform);
				for (int i = 0; i < 9; i++)
				{
					int id = g * 9 + i;
					// The lambda reads RoomEditor.instance at click time, not when the prefab is
					// built, and receives id from the Relay.
					if (id < 60) Relayed($"Item {id} Button", group.transform, null, n => RoomEditor.instance.CreateNewItemButton(n), id);
					else Obj("Empty", group.transform, true);
				}
				Obj("End", group.transform, true);
				groups.Add(group);
				// Each group button passes its index g to SetSelectorGroup.
				Relayed($"Selector Group {g} Button", groupList.transform, null, selector.SetSelectorGroup, g);
			}
			Button("Toggle Selector List Button", selectors.transform).onClick.AddListener(selector.ToggleSelectorGroupList);
		}

		static void MobileModeSelect(Transform parent)
		{
			Button toggle = Button("Mode Select Button", parent);
			GameObject list = Obj("Mode Select List", parent, true);
			MobileModeSelect select = parent.gameObject.Add<MobileModeSelect>("list", Movement(list, true), "modeSelectIcon", toggle.GetComponent<Image>(),
				"icons", new[] { new Sprite(), new Sprite(), new Sprite() });
			toggle.onClick.AddListener(select.ToggleModeSelectMenu);
			string[] modes = { "Default", "Delete", "Duplicate" };
			// The three mode buttons pass 0, 1 and 2 to SetTouchControlMode, in step with the
			// three icons given to MobileModeSelect.
			for (int i = 0; i < modes.Length; i++) Relayed($"{modes[i]} Mode Button", list.transform, null, select.SetTouchControlMode, i);
		}

		static PickerUI PickerUI(Transform parent, GameObject create, GameObject list, out UIMovement movement)
		{
			GameObject g = Obj("Picker UI", parent, true);
			// Passed out so RoomEditorPrefab's Create and Load Room buttons can open this panel.
			movement = Movement(g, true);
			Button room = Button("Room Button", g.transform), world = Button("World Button", g.transform);
			PickerUI picker = g.Add<PickerUI>("title", Label("Title", g.transform), "createUIPrefab", create, "listUIPrefab", list, "roomButton", room,
				"roomText", room.GetComponentInChildren<Text>(), "roomInnerImage", Obj("Room Image", room.transform, true).AddComponent<Image>(), "worldButton", world,
				"worldText", world.GetComponentInChildren<Text>(), "worldInnerImage", Obj("World Image", world.transform, true).AddComponent<Image>(),
				"lockSprite", new Sprite(), "roomSprite", new Sprite(), "worldSprite", new Sprite());
			room.onClick.AddListener(picker.PickRoom);
			world.onClick.AddListener(picker.PickWorld);
			Button("Close Button", g.transform).onClick.AddListener(movement.CloseButton);
			return picker;
		}

		static GameObject RoomSettingsUIPanel(Transform root)
		{
			GameObject g = Obj("Room Settings UI", root, true);
			UIMovement movement = Movement(g, true);
			Slider slider = Obj("Companion Health Degradation Slider", g.transform, true).AddComponent<Slider>();
			// Whole numbers from the slider's default minimum of 0 up to 20.
			slider.maxValue = 20;
			slider.wholeNumbers = true;
			RoomSettingsUI settings = g.Add<RoomSettingsUI>("themeDropdown", Dropdown("Theme Dropdown", g.transform, 12), "musicDropdown", Dropdown("Music Dropdown", g.transform, 12),
				"abilityDropdown", Dropdown("Ability Dropdown", g.transform, 4), "redToggle", Toggle("Red Toggle", g.transform), "greenToggle", Toggle("Green Toggle", g.transform),
				"blueToggle", Toggle("Blue Toggle", g.transform), "companionHealthDegradationMultiplierSlider", slider, "blueLiquidToggle", Toggle("Blue Liquid Toggle", g.transform),
				"redDamageToggle", Toggle("Red Damage Toggle", g.transform), "creatorNameInputField", Input("Creator Name Input Field", g.transform),
				"speedrunnableToggle", Toggle("Speedrunnable Toggle", g.transform), "speedrunnablePackExplanationPrefab", Prefab("Speedrunnable Pack Explanation Canvas", true),
				"packImageUI", Packs.ScreenshotMenu("Pack Image UI Canvas"));
			Button("Pack Image Button", g.transform).onClick.AddListener(settings.SpawnPackImageSelectionUI);
			Button close = Button("Room Settings Close Button", g.transform);
			// CloseSettingsUI runs before the movement closes, in the order the listeners are
			// registered.
			close.onClick.AddListener(settings.CloseSettingsUI);
			close.onClick.AddListener(movement.CloseButton);
			return g;
		}

		static GameObject GuidePrefab()
		{
			GameObject prefab = Prefab("Guide Canvas", true);
			Movement(prefab, true);
			// The guide gets six pages, named Page 0 to Page 5.
			GameObject[] pages = new GameObject[6];
			for (int i = 0; i < pages.Length; i++) pages[i] = Obj($"Page {i}", prefab.transform, true);
			Guide guide = prefab.Add<Guide>("pages", pages);
			Button("Close Button", prefab.transform).onClick.AddListener(guide.Close);
			return prefab;
		}

		static void DataEditor(Transform root)
		{
			GameObject g = Obj("Data Editor", root, true);
			Movement(g, true);
			g.Add<DataEditorIcons>("icons", new object[0]);
			Obj("Background", g.transform, true).AddComponent<Image>();
			Button previous = Button("Previous Component Button", g.transform), next = Button("Next Component Button", g.transform);
			GameObject scroll = Obj("Scroll View", g.transform, true);
			scroll.AddComponent<ScrollRect>();
			Obj("Content", Obj("Viewport", scroll.transform, true).transform, true);
			GameObject scrollbar = Obj("Scrollbar", g.transform, true);
			// global:: selects the DataEditor component type, which this method's own name would
			// otherwise hide.
			global::DataEditor editor = g.Add<global::DataEditor>("scrollbar", scrollbar, "adjustComponentIndexButtons", new List<GameObject> { previous.gameObject, next.gameObject },
				"dataHolderPrefab", DataHolder(), "togglePrefab", Control<Toggle>("Data Editor Toggle"), "iconTogglePrefab", IconToggle(), "sliderPrefab", SliderControl(),
				"dropdownPrefab", DropdownControl(), "inputFieldPrefab", Control<InputField>("Data Editor Input Field"), "buttonPrefab", Control<Button>("Data Editor Button"),
				"presetButtonPrefab", Control<Button>("Data Editor Preset Button"), "controlButtonPrefab", Control<Button>("Data Editor Control Button"), "stringDisplayPrefab", StringDisplay());
			// Previous and Next use Relays holding -1 and 1, so AdjustComponentIndex steps back or
			// forward by one; their call events stay empty.
			previous.gameObject.Add<Relay>("value", -1).intCall.AddListener(editor.AdjustComponentIndex);
			previous.onClick.AddListener(previous.GetComponent<Relay>().Invoke);
			next.gameObject.Add<Relay>("value", 1).intCall.AddListener(editor.AdjustComponentIndex);
			next.onClick.AddListener(next.GetComponent<Relay>().Invoke);
		}

		static GameObject DataHolder()
		{
			GameObject prefab = Prefab("Data Holder", true);
			Label("Title", prefab.transform).gameObject.Add<UILanguageSetter>();
			Obj("Divider", prefab.transform, true);
			GameObject scroll = Obj("Scroll View", prefab.transform, true);
			scroll.AddComponent<ScrollRect>();
			Obj("Content", Obj("Viewport", scroll.transform, true).transform, true);
			return prefab;
		}

		/// <summary>
		/// Generic control made of an Image, one T component and a language-set label. It is used
		/// for the toggle, the input field and the three button kinds.
		/// </summary>
		static GameObject Control<T>(string name) where T : Component
		{
			GameObject prefab = Prefab(name, true);
			prefab.AddComponent<Image>();
			prefab.AddComponent<T>();
			Label("Label", prefab.transform).gameObject.Add<UILanguageSetter>();
			return prefab;
		}

		static GameObject IconToggle()
		{
			GameObject prefab = Prefab("Data Editor Icon Toggle", true);
			prefab.AddComponent<Toggle>();
			Obj("Icon Off", prefab.transform, true).AddComponent<Image>();
			Obj("Icon On", prefab.transform, true).AddComponent<Image>();
			return prefab;
		}

		static GameObject SliderControl()
		{
			GameObject prefab = Prefab("Data Editor Slider", true);
			Slider slider = prefab.AddComponent<Slider>();
			Label("Label", prefab.transform).gameObject.Add<UILanguageSetter>();
			// The value label is given the slider as takeStuffFromThis. The Relay drops the float,
			// so UpdateDisplay is called with no argument on each change.
			SliderDisplay display = Label("Value", prefab.transform).gameObject.Add<SliderDisplay>("takeStuffFromThis", slider);
			Relay relay = display.gameObject.Add<Relay>();
			relay.call.AddListener(display.UpdateDisplay);
			slider.onValueChanged.AddListener(relay.Float);
			return prefab;
		}

		static GameObject DropdownControl()
		{
			GameObject prefab = Prefab("Data Editor Dropdown", true);
			Label("Label", prefab.transform).gameObject.Add<UILanguageSetter>();
			Dropdown dropdown = prefab.AddComponent<Dropdown>();
			// The Caption label becomes captionText, and the dropdown root also gets its own
			// UILanguageSetter.
			dropdown.captionText = Label("Caption", prefab.transform);
			prefab.Add<UILanguageSetter>();
			return prefab;
		}

		static GameObject StringDisplay()
		{
			GameObject prefab = Prefab("Data Editor String Display", true);
			Label("Value", prefab.transform);
			Label("Title", prefab.transform).gameObject.Add<UILanguageSetter>();
			return prefab;
		}
	}
}
