/*
 * Builds the control remapping screen, the on-screen touch controls and a migration prompt that
 * carries its own touch-control prefab, all as prefabs. The touch controls come from four parallel
 * static tables with one entry per control in a fixed order. The build loop reads them by index,
 * and the same indices select the manager's named fields. Where a value must travel with an event,
 * button and slider events reach their controllers through Relay components.
 */
using Rewired;
using Rewired.ComponentControls;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The control remapping screen and the on-screen touch controls, as the settings screen and the canvas manager instantiate them.</summary>
	public static class Remap
	{
		public static GameObject ControlRemappingScreen()
		{
			GameObject prefab = Prefab("Control Remapping Canvas", true);
			RectTransform content = Obj("Content", prefab.transform, true).GetComponent<RectTransform>();
			// The scrollable content is fixed at 1200 by 1600 units.
			content.sizeDelta = new Vector2(1200f, 1600f);
			RectTransform labels = Obj("Labels", content, true).GetComponent<RectTransform>();
			RectTransform buttons = Obj("Buttons", content, true).GetComponent<RectTransform>();
			GameObject listening = Obj("Listening", prefab.transform, true);
			Label("Text", listening.transform, "...");
			Button close = Button("Control Remapping Close Button", prefab.transform);
			Button controller = Button("Map Controller Button", prefab.transform);
			Button keyboard = Button("Map Keyboard Button", prefab.transform);
			// Template for one remap button: a text label, an Image, a Button and a RemapButton.
			// Every click plays the button's sound.
			GameObject buttonPrefab = Prefab("Remap Button", true);
			Label("Text", buttonPrefab.transform);
			buttonPrefab.Add<Image>();
			buttonPrefab.Add<Button>();
			RemapButton remapButton = buttonPrefab.Add<RemapButton>();
			buttonPrefab.GetComponent<Button>().onClick.AddListener(remapButton.PlaySound);
			GameObject textPrefab = Prefab("Remap Label", true);
			textPrefab.Add<Text>();
			prefab.Add<UIMovement>();
			ControlRemapper remapper = prefab.Add<ControlRemapper>("closeButton", close, "buttonPrefab", buttonPrefab, "textPrefab", textPrefab,
				"buttonParent", buttons, "labelParent", labels, "contentTransform", content, "scrollCurve", AnimationCurve.Linear(0, 0, 1, 1),
				"listeningUI", listening, "mapControllerButton", controller, "mapKeyboardButton", keyboard);
			close.onClick.AddListener(remapper.CloseButton);
			// Each device button gets a Relay holding its ControllerType as an int. The click is
			// bound to the Relay's Invoke, and its intCall to OnControllerSelected, so the
			// controller button passes Joystick and the keyboard button passes Keyboard.
			foreach ((Button button, ControllerType type) in new[] { (controller, ControllerType.Joystick), (keyboard, ControllerType.Keyboard) })
			{
				button.gameObject.Add<Relay>("value", (int)type).intCall.AddListener(remapper.OnControllerSelected);
				button.onClick.AddListener(button.GetComponent<Relay>().Invoke);
			}
			return prefab;
		}

		/// <summary>
		/// The parallel tables are indexed 0 Up, 1 Down, 2 Left, 3 Right, 4 Joystick, 5 Liquid, 6
		/// Jump, 7 Action. All four must keep eight entries in this order.
		/// </summary>
		static readonly string[] controls = { "Up Button", "Down Button", "Left Button", "Right Button", "Joystick", "Liquid Button", "Jump Button", "Action Button" };
		/// <summary>
		/// Button index per control: -1 for the four directions and the joystick, then 2 for
		/// liquid, 0 for jump and 1 for action.
		/// </summary>
		static readonly int[] touchButtons = { -1, -1, -1, -1, -1, 2, 0, 1 };
		/// <summary>
		/// Unit vectors for the four directions, and zero for the rest.
		/// </summary>
		static readonly Vector2[] touchAxes = { Vector2.up, Vector2.down, Vector2.left, Vector2.right, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };
		/// <summary>
		/// The first five positions have positive offsets for a (0,0) pivot; the last three have
		/// negative x for a (1,0) pivot. For example, Jump's pivot sits 20 units left of and 20
		/// above its anchor.
		/// </summary>
		static readonly Vector2[] touchPositions = { new Vector2(180, 300), new Vector2(180, 20), new Vector2(20, 20), new Vector2(340, 20), new Vector2(60, 60),
			new Vector2(-620, 20), new Vector2(-20, 20), new Vector2(-320, 20) };

		public static GameObject TouchControls()
		{
			GameObject prefab = Prefab("Touch Controls Canvas", true);
			Canvas canvas = prefab.Add<Canvas>();
			GameObject parent = Obj("Touch Controls", prefab.transform, true);
			GameObject[] objects = new GameObject[controls.Length];
			TouchControlMover[] movers = new TouchControlMover[controls.Length];
			for (int i = 0; i < controls.Length; i++)
			{
				objects[i] = Obj(controls[i], parent.transform, true);
				RectTransform rect = objects[i].GetComponent<RectTransform>();
				// Indices below 5 pivot at (0,0) and the last three at (1,0), which matches the
				// signs in touchPositions.
				rect.pivot = i < 5 ? Vector2.zero : new Vector2(1f, 0f);
				rect.sizeDelta = new Vector2(270f, 270f);
				rect.anchoredPosition = touchPositions[i];
				objects[i].Add<Image>();
				// The joystick, index 4, gets no TouchButton or state manager.
				if (i != 4)
				{
					objects[i].Add<TouchButton>();
					objects[i].Add<TouchControlStateManager>("button", touchButtons[i], "axis", touchAxes[i]);
				}
				movers[i] = objects[i].Add<TouchControlMover>("parentCanvas", canvas, "rectTransform", rect);
				// Every mover starts at size 1 and disabled.
				movers[i].data.size = 1f;
				movers[i].enabled = false;
			}
			GameObject slider = Obj("Size Slider", prefab.transform, true);
			Slider sizeSlider = slider.Add<Slider>();
			// Control size can be adjusted between 0.9 and 1.1.
			sizeSlider.minValue = 0.9f;
			sizeSlider.maxValue = 1.1f;
			slider.Add<UIMovement>();
			GameObject background = Obj("Adjustment Background", prefab.transform, true);
			background.Add<Image>();
			Button end = Button("Adjustment End Button", prefab.transform);
			Button reset = Button("Adjustment Reset Button", prefab.transform);
			// objects[0] to objects[7] fill the fields in table order.
			TouchControlManager manager = prefab.Add<TouchControlManager>("touchControlsParent", parent, "upButton", objects[0], "downButton", objects[1],
				"leftButton", objects[2], "rightButton", objects[3], "joystick", objects[4], "liquidButton", objects[5], "jumpButton", objects[6],
				"actionButton", objects[7], "sizeSlider", sizeSlider, "touchControlMovers", movers, "adjustmentBackground", background.Add<UIMovement>(),
				"adjustmentEndButton", end.gameObject.Add<UIMovement>(), "adjustmentResetButton", reset.gameObject.Add<UIMovement>());
			end.onClick.AddListener(manager.StopTouchControlsEdit);
			reset.onClick.AddListener(manager.ResetTouchControlPositions);
			// Size slider changes go through the Relay's Float entry to UpdateSizeFromSlider. The
			// Relay is added before it is fetched on the next line.
			slider.Add<Relay>().call.AddListener(manager.UpdateSizeFromSlider);
			sizeSlider.onValueChanged.AddListener(slider.GetComponent<Relay>().Float);
			return prefab;
		}

		public static GameObject TouchControlMigration()
		{
			GameObject prefab = Prefab("Touch Control Migration Canvas", true);
			Label("Text", prefab.transform, "");
			Button confirm = Button("Confirm Button", prefab.transform);
			Button deny = Button("Deny Button", prefab.transform);
			prefab.Add<UIMovement>();
			// Builds a separate touch-control prefab for the migration prompt.
			TouchControlMigrateUI migrate = prefab.Add<TouchControlMigrateUI>("touchControlsPrefab", TouchControls());
			confirm.onClick.AddListener(migrate.ConfirmButton);
			deny.onClick.AddListener(migrate.DenyButton);
			return prefab;
		}
	}
}
