/*
 * Tests for the editor's item data panel, opened by pressing E with the mouse over a placed toggle
 * platform. Each change to a slider or toggle is checked on the platform's own fields, in the save
 * file, and against Undo. Controls are found by the language key of their label, so a hidden
 * control shows up as null. Dispose leaves the editor after every test.
 */
using System.IO;
using System.Linq;
using Language;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EditorUI;

namespace Tests
{
	public class DataEditorTests : System.IDisposable
	{
		public void Dispose() => Exit();

		/// <summary>
		/// Returns the first T under the Data Editor whose child label has this key, or null.
		/// Components with no language setter compare null and are skipped.
		/// </summary>
		static T Control<T>(string key) where T : Component =>
			GameObject.Find("Data Editor").GetComponentsInChildren<T>().FirstOrDefault(c => c.GetComponentInChildren<UILanguageSetter>()?.key == key);

		static TogglePlatform OpenOnTogglePlatform(bool allowEditing = true)
		{
			// Builds a new pack, switches to selector group 2 and places item 20. The new item is
			// taken as the last one in ItemManager.Items.
			NewPack();
			Click("Selector Group 2 Button");
			EngineHost.Step(1);
			Click("Item 20 Button");
			Item item = ItemManager.Items.Last();
			item.allowEditing = allowEditing;
			Camera camera = Camera.main;
			// World position -> viewport -> screen pixels, so the mouse hovers over the new item
			// when E is pressed.
			Input.mousePosition = camera.ViewportToScreenPoint(camera.WorldToViewportPoint(item.transform.position));
			EngineHost.Step(2);
			PressE();
			return item.GetComponent<TogglePlatform>();
		}

		static void PressE()
		{
			// E is held for one frame and released, then two more frames pass so the panel can
			// open or close.
			Input.SetKey(KeyCode.E, true);
			EngineHost.Step(1);
			Input.SetKey(KeyCode.E, false);
			EngineHost.Step(2);
		}

		[Fact]
		public void EditingATogglePlatformWritesItsFieldsSavesThemAndUndoes()
		{
			TogglePlatform platform = OpenOnTogglePlatform();
			Assert.Equal(platform.GetComponent<Item>(), DataEditor.EditingItem);
			Assert.Equal("EDITOR_DATAEDITOR_TOGGLEPLATFORM_TITLE", GameObject.Find("Data Editor").transform.Find("Scroll View/Viewport/Content").GetComponentInChildren<UILanguageSetter>().key);
			int changes = 0;
			platform.GetComponent<Item>().ItemDataChangedAction += () => changes++;
			Control<Slider>("GENERIC_UILABEL_FREQUENCY").value = 4;
			Control<Toggle>("EDITOR_DATAEDITOR_TOGGLEPLATFORM_INVERTED_TOGGLE_LABEL").isOn = true;
			// One change event fires per control edit: frequency plus inverted gives 2.
			Assert.Equal((4f, true, 2), (platform.frequency, platform.inverted, changes));

			PressE();
			// A second E closes the panel, so EditingItem becomes a destroyed or null reference
			// and reads as false.
			Assert.False(DataEditor.EditingItem);
			Click("Save Room Button");
			string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Custom", "My Pack", "World 1", "Room 1", "polymap.data"));
			// The save file puts the component's JSON on the line after its "TogglePlatform" name
			// line.
			string line = saved.Split('\n').SkipWhile(l => l != "TogglePlatform").Skip(1).First();
			Assert.Contains("\"frequency\":4.0", line);
			Assert.Contains("\"inverted\":true", line);

			// A single undo brings back both the frequency and inverted values from before the
			// panel was used, 1 and false.
			Click("Undo Button");
			EngineHost.Step(1);
			TogglePlatform restored = ItemManager.Items.Last().GetComponent<TogglePlatform>();
			Assert.Equal((1f, false), (restored.frequency, restored.inverted));
		}

		[Fact]
		public void ConditionalFieldsFollowTheirConditionAndTheDurationSliderShowsTenths()
		{
			TogglePlatform platform = OpenOnTogglePlatform();
			// Duration is hidden until on-collision mode is switched on. After that, frequency is
			// hidden instead.
			Assert.Null(Control<Slider>("GENERIC_UILABEL_DURATION"));
			Control<Toggle>("EDITOR_DATAEDITOR_TOGGLEPLATFORM_ONCOLLISION_TOGGLE_LABEL").isOn = true;
			EngineHost.Step(1);
			Assert.Null(Control<Slider>("GENERIC_UILABEL_FREQUENCY"));
			Slider duration = Control<Slider>("GENERIC_UILABEL_DURATION");
			duration.value = 25;
			Assert.Equal(25, platform.onCollisionHiddenTime);
			// The slider stores whole tenths: a value of 25 stays 25 on the platform and is shown
			// as "2.5".
			Assert.Equal("2.5", duration.GetComponentInChildren<SliderDisplay>().GetComponent<Text>().text);
		}

		[Fact]
		public void AnItemWithoutEditingOpensNothing()
		{
			// With allowEditing off, pressing E opens no panel and builds none of its controls.
			OpenOnTogglePlatform(false);
			Assert.False(DataEditor.EditingItem);
			Assert.Null(Control<Toggle>("EDITOR_DATAEDITOR_TOGGLEPLATFORM_ACTIVE_TOGGLE_LABEL"));
		}
	}
}
