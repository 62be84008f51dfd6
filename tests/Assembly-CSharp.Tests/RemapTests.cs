using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class RemapTests
	{
		static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

		static ControlRemapper OpenRemapper()
		{
			Click("Settings Button");
			// Frames for the settings screen to open before its remap button can be found.
			EngineHost.Step(60);
			Click("Remap Controls Button");
			EngineHost.Step(10);
			return Object.FindObjectOfType<ControlRemapper>();
		}

		/// <summary>
		/// Labels and buttons are matched by child index, so both parents must list the actions in
		/// the same order. Returns null when no label has that text.
		/// </summary>
		static Button Row(ControlRemapper remapper, string action)
		{
			for (int i = 0; i < remapper.labelParent.childCount; i++)
				if (remapper.labelParent.GetChild(i).GetComponent<Text>().text == action) return remapper.buttonParent.GetChild(i).GetComponent<Button>();
			return null;
		}

		/// <summary>
		/// Holds the key for the given frames, then steps one more frame so the release is seen.
		/// </summary>
		static void Press(KeyCode key, int frames = 2)
		{
			Input.SetKey(key, true);
			EngineHost.Step(frames);
			Input.SetKey(key, false);
			EngineHost.Step(1);
		}

		[Fact]
		public void RemappedJumpKeyRaisesJumpAfterANewBootAndTheOldOneNoLonger()
		{
			Boot.Start(300);
			ControlRemapper remapper = OpenRemapper();
			Button jump = Row(remapper, "Jump");
			Assert.Equal("Space", jump.GetComponentInChildren<Text>().text);
			jump.onClick.Invoke();
			EngineHost.Step(10);
			Assert.True(remapper.listeningUI.activeSelf);
			Press(KeyCode.J);
			Assert.False(remapper.listeningUI.activeSelf);
			Assert.Equal("J", Row(remapper, "Jump").GetComponentInChildren<Text>().text);
			// Finishing a remap writes controls.prefs at once, without any apply step.
			Assert.Contains("KeyboardMap", File.ReadAllText(Path.Combine(Application.persistentDataPath, "controls.prefs")));

			// fresh: false keeps the persistent data, so the new boot reads the saved keyboard
			// map.
			Boot.Start(300, fresh: false);
			Player player = ReInput.players.GetPlayer(0);
			Input.SetKey(KeyCode.J, true);
			EngineHost.Step(1);
			Assert.True(player.GetButton("Jump"));
			Input.SetKey(KeyCode.J, false);
			Input.SetKey(KeyCode.Space, true);
			EngineHost.Step(1);
			// The remap replaces Space rather than adding J beside it.
			Assert.False(player.GetButton("Jump"));
		}

		[Fact]
		public void RemapTimesOutAfterFiveSecondsAndKeepsTheOldBinding()
		{
			Boot.Start(300);
			ControlRemapper remapper = OpenRemapper();
			Row(remapper, "Jump").onClick.Invoke();
			// Listening stops on its own after about 5 s. The extra 0.2 s is margin.
			EngineHost.RunSeconds(5.2f);
			Assert.False(remapper.listeningUI.activeSelf);
			Press(KeyCode.J);
			Assert.Equal("Space", Row(remapper, "Jump").GetComponentInChildren<Text>().text);
			// Nothing is saved when the remap times out.
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "controls.prefs")));
		}

		[Fact]
		public void TouchControlsKeepWhereTheyWereLeftAndTheJumpButtonRaisesJump()
		{
			Boot.Start(300);
			string prefs = Path.Combine(Application.persistentDataPath, "onscreencontrols.prefs");
			Click("Settings Button");
			EngineHost.Step(60);
			// The defaults file is only written when the touch editor first opens.
			Assert.False(File.Exists(prefs));
			GameSettingsUI.instance.EditTouchControlsButton();
			EngineHost.Step(2);
			TouchControlControlsHolder defaults = JsonUtility.FromJson<TouchControlControlsHolder>(File.ReadAllText(prefs));
			Assert.Equal(8, defaults.controls.Length);
			RectTransform jump = GameObject.Find("Jump Button").GetComponent<RectTransform>();
			// Stored positions are fractions of the screen width. Index 6 is the jump button.
			Assert.Equal(jump.anchoredPosition.x / Screen.width, defaults.controls[6].position.x, 4);

			jump.GetComponent<TouchControlMover>().OnPointerDown(new PointerEventData(EventSystem.current));
			Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(900f, 300f), phase = TouchPhase.Moved });
			EngineHost.Step(2);
			Input.SetTouches();
			EngineHost.Step(1);
			Vector2 moved = jump.anchoredPosition;
			// The button lands at the touch, offset by 135 and measured from the right edge. At a
			// width of 1920 that is (-885, 165).
			Assert.Equal(new Vector2(900f + 135f - Screen.width, 300f - 135f), moved);
			Click("Adjustment End Button");
			EngineHost.Step(2);
			Assert.Null(GameObject.Find("Touch Controls Canvas(Clone)"));

			GameSettingsUI.instance.EditTouchControlsButton();
			EngineHost.Step(2);
			jump = GameObject.Find("Jump Button").GetComponent<RectTransform>();
			// Two decimals, since the position goes through a screen-width fraction and back.
			Assert.Equal(moved.x, jump.anchoredPosition.x, 2);
			Assert.Equal(moved.y, jump.anchoredPosition.y, 2);

			Player player = ReInput.players.GetPlayer(0);
			Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(900f, 300f), phase = TouchPhase.Began });
			// A press needs both a Began touch and a pointer enter with the same id, 0.
			jump.GetComponent<TouchControlStateManager>().OnPointerEnter(new PointerEventData(EventSystem.current) { pointerId = 0 });
			EngineHost.Step(1);
			Assert.True(player.GetButton("Jump"));
			Input.SetTouches();
			EngineHost.Step(1);
			Assert.False(player.GetButton("Jump"));
			Click("Adjustment End Button");
		}

		[Fact]
		public void LegacyTouchControlsAreMigratedAndTheOldFileDeleted()
		{
			Boot.Start(300);
			string legacy = Path.Combine(Application.persistentDataPath, "touchcontrols.prefs");
			// Eight old positions with x from 100 to 107. Index 6 has x = 106.
			Vector3[] old = new Vector3[8];
			for (int i = 0; i < old.Length; i++) old[i] = new Vector3(100f + i, 50f, 0f);
			File.WriteAllText(legacy, JsonUtility.ToJson(new OldPositionHolder { positions = old }));
			// The migration prefab is read from a non-public field of the CanvasManager.
			GameObject prefab = (GameObject)Host.Wire.Get(Object.FindObjectOfType<CanvasManager>(), "touchControlMigrationUIPrefab");
			GameObject migration = Object.Instantiate(prefab, GameObject.Find("Canvas Manager").transform);
			EngineHost.Step(2);
			// Even on Deny the old positions are carried over and the legacy file is deleted.
			migration.transform.Find("Deny Button").GetComponent<Button>().onClick.Invoke();
			EngineHost.Step(2);
			Assert.False(File.Exists(legacy));
			TouchControlControlsHolder saved = JsonUtility.FromJson<TouchControlControlsHolder>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "onscreencontrols.prefs")));
			Assert.Equal(106f / Screen.width, saved.controls[6].position.x, 4);
		}
	}
}
