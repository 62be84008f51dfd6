/*
 * Puts a Rewired InputManager on its own object, adds the Default and UI map categories, and
 * declares their actions. It then binds keyboard keys, joystick elements and a custom touch
 * controller to those actions. Every action is declared before any element map names it. Axis
 * actions get bindings on both poles, and button actions only on the positive pole.
 */
using Rewired;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	/// <summary>The scene's Rewired Input Manager: the game's map categories, actions and each controller's default maps.</summary>
	public static class InputSetup
	{
		public static void Build()
		{
			InputManager manager = Obj("Rewired Input Manager").Add<InputManager>();
			manager.AddMapCategory("Default", true);
			manager.AddMapCategory("UI", false);
			// Axis actions carry two extra names, and the first goes with the positive pole bound
			// below: D and RightArrow are positive for Move Horizontal, matching "Move Right".
			manager.AddAction("Default", "Move Horizontal", InputActionType.Axis, "Move Right", "Move Left");
			manager.AddAction("Default", "Move Vertical", InputActionType.Axis, "Move Up", "Move Down");
			foreach (string action in new[] { "Jump", "Action", "Liquid", "Pause", "Switch To Default", "Switch To Red", "Switch To Green", "Switch To Blue" })
				manager.AddAction("Default", action, InputActionType.Button);
			manager.AddAction("UI", "UIHorizontal", InputActionType.Axis, "UI Right", "UI Left");
			manager.AddAction("UI", "UIVertical", InputActionType.Axis, "UI Up", "UI Down");
			manager.AddAction("UI", "UISubmit", InputActionType.Button);
			manager.AddAction("UI", "UICancel", InputActionType.Button);

			// Local helper that adds one keyboard element map per key listed, using the KeyCode's
			// numeric value as the element id.
			void Keys(string category, string action, Pole pole, params KeyCode[] keys) { foreach (KeyCode key in keys) manager.AddElementMap(ControllerType.Keyboard, category, action, (int)key, pole); }
			Keys("Default", "Move Horizontal", Pole.Positive, KeyCode.D, KeyCode.RightArrow);
			Keys("Default", "Move Horizontal", Pole.Negative, KeyCode.A, KeyCode.LeftArrow);
			Keys("Default", "Move Vertical", Pole.Positive, KeyCode.W, KeyCode.UpArrow);
			Keys("Default", "Move Vertical", Pole.Negative, KeyCode.S, KeyCode.DownArrow);
			Keys("Default", "Jump", Pole.Positive, KeyCode.Space);
			Keys("Default", "Action", Pole.Positive, KeyCode.E);
			Keys("Default", "Liquid", Pole.Positive, KeyCode.LeftShift);
			Keys("Default", "Pause", Pole.Positive, KeyCode.Escape);
			Keys("Default", "Switch To Default", Pole.Positive, KeyCode.Alpha1);
			Keys("Default", "Switch To Red", Pole.Positive, KeyCode.Alpha2);
			Keys("Default", "Switch To Green", Pole.Positive, KeyCode.Alpha3);
			Keys("Default", "Switch To Blue", Pole.Positive, KeyCode.Alpha4);
			// UI navigation reuses the arrows and WASD. Escape is bound both to Pause in Default
			// and to UICancel in UI, and Backspace only to UICancel.
			Keys("UI", "UIHorizontal", Pole.Positive, KeyCode.RightArrow, KeyCode.D);
			Keys("UI", "UIHorizontal", Pole.Negative, KeyCode.LeftArrow, KeyCode.A);
			Keys("UI", "UIVertical", Pole.Positive, KeyCode.UpArrow, KeyCode.W);
			Keys("UI", "UIVertical", Pole.Negative, KeyCode.DownArrow, KeyCode.S);
			Keys("UI", "UISubmit", Pole.Positive, KeyCode.Return);
			Keys("UI", "UICancel", Pole.Positive, KeyCode.Escape, KeyCode.Backspace);

			// Local helper like Keys, but for joysticks, taking raw element indices in place of
			// KeyCodes.
			void Pad(string category, string action, Pole pole, params int[] elements) { foreach (int element in elements) manager.AddElementMap(ControllerType.Joystick, category, action, element, pole); }
			Pad("Default", "Move Horizontal", Pole.Positive, 0, 17);
			Pad("Default", "Move Horizontal", Pole.Negative, 19);
			Pad("Default", "Move Vertical", Pole.Positive, 1, 16);
			Pad("Default", "Move Vertical", Pole.Negative, 18);
			Pad("Default", "Jump", Pole.Positive, 6);
			Pad("Default", "Action", Pole.Positive, 8);
			// Liquid gets element 5 restricted to its positive axis range, plus element 11 through
			// the default Pad call.
			manager.AddElementMap(ControllerType.Joystick, "Default", "Liquid", 5, Pole.Positive, AxisRange.Positive);
			Pad("Default", "Liquid", Pole.Positive, 11);
			Pad("Default", "Pause", Pole.Positive, 13);
			// Only Switch To Default gets a joystick binding; the red, green and blue switches are
			// keyboard only.
			Pad("Default", "Switch To Default", Pole.Positive, 9);
			Pad("UI", "UIHorizontal", Pole.Positive, 0, 17);
			Pad("UI", "UIHorizontal", Pole.Negative, 19);
			Pad("UI", "UIVertical", Pole.Positive, 1, 16);
			Pad("UI", "UIVertical", Pole.Negative, 18);
			Pad("UI", "UISubmit", Pole.Positive, 6);
			Pad("UI", "UICancel", Pole.Positive, 7);

			// The custom controller maps its elements 0 and 1 to the move axes. The touch buttons
			// follow from CustomController.AxisCount, so Jump is AxisCount + 0 and Pause is
			// AxisCount + 3.
			manager.AddElementMap(ControllerType.Custom, "Default", "Move Horizontal", 0);
			manager.AddElementMap(ControllerType.Custom, "Default", "Move Vertical", 1);
			string[] touchButtons = { "Jump", "Action", "Liquid", "Pause" };
			for (int i = 0; i < touchButtons.Length; i++) manager.AddElementMap(ControllerType.Custom, "Default", touchButtons[i], CustomController.AxisCount + i);
		}
	}
}
