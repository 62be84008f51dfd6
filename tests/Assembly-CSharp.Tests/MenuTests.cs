/*
 * Boots the game and checks the front-end systems: dialog boxes, themes, object pools, the
 * credits, the pack list, controller focus, the exit delay, name cleaning, queued music and
 * UIMovement animation. Click finds a button by object name and invokes its onClick directly,
 * which skips pointer input and the button's interactable state. GameObject.Find only sees active
 * objects. Timing is driven through Boot.Start and EngineHost stepping, so the frame and second
 * counts in the tests set when each effect is expected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DialogBoxUtility;
using UITransitions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class MenuTests
	{
		static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

		[Fact]
		public void DialogCreditsThemesAndPoolsServeTheirCallers()
		{
			Boot.Start(300);
			DialogBox box = DialogBoxCreator.Create(DialogBox.Type.ConfirmOrDeny, "Delete?", "Really?");
			EngineHost.Step(2);
			// The dialog reports None until a button is pressed. The "No" button sets No on
			// pointer-down, without waiting for a release.
			Assert.Equal(DialogBox.Result.None, box.Output);
			box.transform.Find("Confirm Or Deny Buttons(Clone)/No Button").GetComponent<DialogBoxButton>().OnPointerDown(new PointerEventData(EventSystem.current));
			Assert.Equal(DialogBox.Result.No, box.Output);
			EngineHost.RunSeconds(2f);
			// The box destroys itself within 2 s; Unity's overloaded equality makes a destroyed
			// object equal null.
			Assert.True(box == null);

			bool applied = false;
			ThemeSystem.themeAppliedAction += () => applied = true;
			ThemeSystem.ApplyTheme(3);
			// Cleared right after applying, so later theme changes do not call this test's lambda.
			ThemeSystem.themeAppliedAction = null;
			Assert.True(applied);
			Assert.Equal("Theme 3", ThemeSystem.CurrentTheme.name);
			Assert.Same(ThemeSystem.CurrentTheme.profile, Camera.main.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile);
			Assert.Equal(ThemeSystem.CurrentTheme.backgroundColor, Camera.main.backgroundColor);
			EngineHost.Step(1);
			// After one frame the background particles are parented to the camera.
			Assert.Equal(Camera.main.transform, GameObject.Find("Background Particles").transform.parent);

			GameObject spark = new GameObject("Spark");
			GameObject pools = new GameObject("Test Pools");
			// The pools object is inactive while ObjectPools is added, so startingPoolObjects is
			// filled in before the component wakes when the object is activated.
			pools.SetActive(false);
			Host.Wire.Add<ObjectPools>(pools, "startingPoolObjects", new[] { spark });
			pools.SetActive(true);
			// The pool key is the prefab's object name, and the position is applied to the object
			// taken out.
			GameObject taken = ObjectPools.GetGameObjectFromPool("Spark", new Vector2(3f, 4f));
			Assert.True(taken.activeSelf);
			Assert.Equal(new Vector3(3f, 4f, 0f), taken.transform.position);
			ObjectPools.PlaceGameObjectIntoPool(taken, "Spark");
			Assert.False(taken.activeSelf);
			Assert.Same(pools.transform, taken.transform.parent);
			// A returned object is deactivated, placed back under the pools object, and handed out
			// again on the next request.
			Assert.Same(taken, ObjectPools.GetGameObjectFromPool("Spark"));

			SceneManager.LoadScene("Credits");
			EngineHost.Step(1);
			Assert.Equal("Credits", SceneManager.GetActiveScene().name);
			EngineHost.RunSeconds(12f);
			// The credits return to the Game scene within 12 s, and the title screen is shown 5
			// frames later.
			Assert.Equal("Game", SceneManager.GetActiveScene().name);
			EngineHost.Step(5);
			Assert.NotNull(GameObject.Find("Title Screen Canvas(Clone)"));
		}

		[Fact]
		public void ListUIShowsPacksNewestFirstAndWorldsThreeToARow()
		{
			// Prepare runs before Start with fresh: false, so the packs written here are present
			// when the game boots.
			Boot.Prepare();
			string custom = Path.Combine(Boot.Root, "persistent", "Custom");
			string[] packs = { "Old Pack", "New Pack", "Middle Pack" };
			for (int p = 0; p < packs.Length; p++)
			{
				string pack = Path.Combine(custom, packs[p]);
				for (int w = 1; w <= 4; w++) Worlds.WriteWorld(Path.Combine(pack, $"World {w}"), $"{packs[p]}-{w}", $"World {w}", "Room 1");
				File.WriteAllText(Path.Combine(pack, "settings.data"), JsonUtility.ToJson(new WorldPackSettings.Settings { worldPackName = packs[p], startingWorld = "World 1",
					worldProgression = new List<string> { $"{packs[p]}-1" }, timestamp = 1700000000, creator = "Mia" }));
				// Only the last-write times of settings.data differ, and they make "New Pack"
				// newest, then "Middle Pack", then "Old Pack"; every pack's timestamp field is the
				// same.
				File.SetLastWriteTimeUtc(Path.Combine(pack, "settings.data"), new System.DateTime(2024, 1, new[] { 1, 9, 5 }[p]));
			}
			Boot.Start(300, fresh: false);
			Click("Edit Button");
			EngineHost.Step(70);
			Click("Load Pack Button");
			EngineHost.Step(30);
			Transform buttons = ListUI.instance.transform.Find("List UI/Scroll View/Viewport/Buttons");
			Assert.Equal(new[] { "New Pack", "Middle Pack", "Old Pack" }, buttons.Cast<Transform>().Select(t => t.name));
			// The pack buttons are ordered newest first and step 580 units to the right each.
			Assert.Equal(new[] { 0f, 580f, 1160f }, buttons.Cast<Transform>().Select(t => t.GetComponent<RectTransform>().anchoredPosition.x));

			buttons.Find("Middle Pack").GetComponent<LoadRoomButton>().Activate();
			EngineHost.Step(5);
			// Four worlds fill a row of three at x −480, 0 and 480, and the fourth starts a second
			// row 160 units lower. Sorting by height and then x makes the check ignore child
			// order.
			Assert.Equal(new[] { new Vector3(-480f, -15f), new Vector3(0f, -15f), new Vector3(480f, -15f), new Vector3(-480f, -175f) },
				buttons.Cast<Transform>().Select(t => t.localPosition).OrderBy(v => -v.y).ThenBy(v => v.x));
		}

		[Fact]
		public void AConnectedControllerGetsFocusBackOnTheRecoveryButton()
		{
			Boot.Start(300);
			Assert.Null(EventSystem.current.currentSelectedGameObject);
			// Adding a joystick hides the cursor and selects the Start Button within two frames.
			// Clearing the selection is undone on the next frame.
			Rewired.ReInput.controllers.AddJoystick();
			EngineHost.Step(2);
			Assert.False(Cursor.visible);
			Assert.Equal("Start Button", EventSystem.current.currentSelectedGameObject.name);
			EventSystem.current.SetSelectedGameObject(null);
			EngineHost.Step(1);
			Assert.Equal("Start Button", EventSystem.current.currentSelectedGameObject.name);
		}

		[Fact]
		public void TheExitButtonQuitsAfterItsDelay()
		{
			Boot.Start(300);
			Click("Exit Button");
			EngineHost.Step(30);
			Assert.NotNull(GameObject.Find("Exit Screen Canvas(Clone)"));
			Assert.False(EngineHost.QuitRequested);
			// The exit screen appears within 30 frames, but the quit request comes only after a
			// further 1.2 s.
			EngineHost.RunSeconds(1.2f);
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void NameCleanerRemovesForbiddenCharactersAndTrims()
		{
			// Trace: < > : " / | ? * % $ ! . are removed, leaving "  My Room 2\t ", and trimming
			// gives "My Room 2". Input that is only spaces becomes empty.
			Assert.Equal("My Room 2", NameCleaner.Clean("  <My> :Room\"/|?* 2%$!.\t "));
			Assert.Equal("", NameCleaner.Clean("   "));
		}

		[Fact]
		public void MusicPlaysQueuedTracksInOrder()
		{
			Boot.Start(300);
			AudioSource source = GameObject.Find("Music").GetComponent<AudioSource>();
			AudioClip[] tracks = (AudioClip[])Host.Wire.Get(GameObject.Find("Music").GetComponent<Music>(), "tracks");
			Assert.Same(tracks[7], source.clip);
			Music.QueueTrack(3);
			// Queuing 99 adds nothing to the sequence played; only tracks 3 and 5 follow the boot
			// track.
			Music.QueueTrack(99);
			Music.QueueTrack(5);
			List<AudioClip> played = new List<AudioClip>();
			for (int i = 0; i < 300; i++)
			{
				EngineHost.Step(1);
				// A clip is recorded only when it differs from the last one recorded, so the list
				// holds the order of changes rather than every frame.
				if (played.Count == 0 || played[played.Count - 1] != source.clip) played.Add(source.clip);
			}
			Assert.Equal(new[] { tracks[7], tracks[3], tracks[5] }, played);
			Assert.Equal(0.5f * Music.volumeMultiplier, source.volume, 3);
		}

		[Fact]
		public void UIMovementMovesBetweenItsOpenAndClosedPositions()
		{
			Boot.Start(10);
			GameObject panel = new GameObject("Panel", typeof(RectTransform));
			// Host.Wire.Add takes field-name and value pairs for the component's fields.
			UIMovement movement = Host.Wire.Add<UIMovement>(panel, "openAnimation", UIMovement.AnimationTypes.MoveToOpenPosition,
				"closeAnimation", UIMovement.AnimationTypes.MoveToClosedPosition);
			movement.openPosition = new Vector3(0f, 0f);
			movement.closedPosition = new Vector3(0f, -1000f);
			// Close(true) jumps straight to the closed position, while Open and Close without it
			// animate: the panel is part way after 10 frames and arrives within 1 s.
			movement.Close(true);
			RectTransform rect = panel.GetComponent<RectTransform>();
			Assert.Equal(new Vector2(0f, -1000f), rect.anchoredPosition);
			movement.Open();
			EngineHost.Step(10);
			Assert.InRange(rect.anchoredPosition.y, -999f, -1f);
			EngineHost.RunSeconds(1f);
			Assert.Equal(Vector2.zero, rect.anchoredPosition);
			movement.Close();
			EngineHost.RunSeconds(1f);
			Assert.Equal(new Vector2(0f, -1000f), rect.anchoredPosition);
		}
	}
}
