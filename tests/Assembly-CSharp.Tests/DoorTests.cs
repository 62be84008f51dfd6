/*
 * Tests for Door behaviour during play. Touch finds a door by GUID, calls Door's non-public
 * OnTriggerEnter2D through reflection with the cat's head collider, then runs one second so the
 * resulting load or transition completes. The tests check the next room or world, the saved
 * per-world progress and the unlocks after a reboot. They also check that the room's ability and
 * theme are applied on entry and after death, that higher progress is kept, and what the credits
 * and end-pack doors do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.RoomTests;

namespace Tests
{
	public class DoorTests
	{
		static void Touch(string doorGuid)
		{
			Door door = Find(doorGuid).GetComponent<Door>();
			Collider2D cat = GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().Head.GetComponent<Collider2D>();
			// The cat's head collider is passed as the collider that entered the trigger.
			typeof(Door).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(door, new object[] { cat });
			EngineHost.RunSeconds(1f);
		}

		static int Saved(int world)
		{
			(string[] worlds, int[] progress) = SaveSystem.GetProgressionArrays();
			// World numbers are 1-based. The saved progress sits at the same index as the world's
			// official GUID in the worlds array, so an absent GUID gives index -1 and throws.
			return progress[Array.IndexOf(worlds, Worlds.OfficialGuids[world - 1])];
		}

		static void Play(string button)
		{
			Click("Start Button");
			EngineHost.Step(60);
			Click(button);
			EngineHost.Step(60);
		}

		static Vector2 CatPosition => GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().Head.transform.position;

		[Fact]
		public void DoorsLeadThroughTheWorldsAndTheProgressUnlocksRoomsAfterARestart()
		{
			Prepare();
			TwoRoomWorld();
			// World 2 has a single room, reached through world 1's second door.
			Worlds.World(2, null, "Room 1", "10000000-0000-4000-8000-000000000021");
			Worlds.Room(2, 1, "10000000-0000-4000-8000-000000000021", Worlds.Spawnpoint(new Vector2(30, -5)));
			Boot.Start(300, fresh: false);
			Play("W1R1");

			Touch("item-4-12.0-3.0");
			Assert.Equal(Path.Combine(Worlds.CacheFolder(1), "Room 2"), MapManager.LastLoadedPolyMapPath);
			Assert.Equal("10000000-0000-4000-8000-000000000002", RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
			Assert.Equal(new[] { 2, 3, 4 }, ItemManager.Items.Select(i => i.data.id));
			Assert.True(Vector2.Distance(CatPosition, new Vector2(-4, 1)) < 1f, $"cat at {CatPosition}");
			// Reaching room 2 saves progress 1 for world 1. Leaving for world 2 raises it to 2.
			Assert.Equal(1, Saved(1));

			Touch("item-4-20.0-1.0");
			Assert.Equal(Worlds.CacheFolder(2), MapManager.PolyMapProjectFolder);
			Assert.Equal("10000000-0000-4000-8000-000000000021", RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
			Assert.Equal(Worlds.OfficialGuids[1], WorldSettings.CurrentWorldSettings.worldGUID);
			// Only the spawnpoint, id 3, is placed in World 2's room.
			Assert.Equal(new[] { 3 }, ItemManager.Items.Select(i => i.data.id));
			Assert.Equal(2, Saved(1));

			// After a reboot the saved progress decides the buttons: W1R2 is open, W1R4 stays
			// locked.
			Boot.Start(300, fresh: false);
			Click("Start Button");
			EngineHost.Step(60);
			Assert.True(GameObject.Find("W1R2").GetComponent<Button>().interactable);
			Assert.False(GameObject.Find("W1R4").GetComponent<Button>().interactable);
		}

		[Fact]
		public void ADoorAndADeathApplyTheRoomsAbilityAndTheme()
		{
			Prepare();
			Worlds.World(1, null, "Room 1", "10000000-0000-4000-8000-000000000001", "10000000-0000-4000-8000-000000000002");
			// Each room sets its own ability and theme, so entering Room 2 has to change both.
			Worlds.WriteRoom(Path.Combine(Worlds.WorldFolder(1), "Room 1"), new RSSystem.RoomSettings.Settings { roomGUID = "10000000-0000-4000-8000-000000000001", roomName = "Room 1", availableFriends = new[] { 1, 1, 1 },
				abilityID = (int)Cat.CatControls.Ability.SwitchCharacter, themeID = 2 }, CatTests.Floor, Worlds.Spawnpoint(new Vector2(2, 3)), Worlds.Door(new Vector2(12, 3), "Room 2"));
			Worlds.WriteRoom(Path.Combine(Worlds.WorldFolder(1), "Room 2"), new RSSystem.RoomSettings.Settings { roomGUID = "10000000-0000-4000-8000-000000000002", roomName = "Room 2", availableFriends = new[] { 1, 1, 1 },
				abilityID = (int)Cat.CatControls.Ability.Float, themeID = 5 }, CatTests.Floor, Worlds.Spawnpoint(new Vector2(-4, 1)));
			Boot.Start(300, fresh: false);
			List<string> log = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) log.Add(m + s); };
			Play("W1R1");
			Assert.Equal(Cat.CatControls.Ability.SwitchCharacter, CatTests.Controls.CurrentAbility);

			Touch("item-4-12.0-3.0");
			Assert.Equal(Cat.CatControls.Ability.Float, CatTests.Controls.CurrentAbility);
			Assert.Equal("Theme 5", ThemeSystem.CurrentTheme.name);

			// Ability and theme are reset by hand before the death, so the respawn must set Float
			// and "Theme 5" again from the room's settings.
			CatTests.Controls.SetAbility(Cat.CatControls.Ability.Nothing);
			ThemeSystem.ApplyTheme(0);
			CatTests.Hit("Instant Death");
			EngineHost.RunSeconds(2f);
			Assert.Equal(Cat.CatControls.Ability.Float, CatTests.Controls.CurrentAbility);
			Assert.Equal("Theme 5", ThemeSystem.CurrentTheme.name);
			Assert.Empty(log);
		}

		[Fact]
		public void AnEarlierRoomKeepsTheHigherProgressAndTheCreditsDoorEndsTheGame()
		{
			Prepare();
			Worlds.World(1, null, "Room 1", "10000000-0000-4000-8000-000000000001", "10000000-0000-4000-8000-000000000002");
			Worlds.Room(1, 1, "10000000-0000-4000-8000-000000000001", Worlds.Spawnpoint(new Vector2(2, 3)), Worlds.Door(new Vector2(12, 3), "Room 2"));
			Worlds.Room(1, 2, "10000000-0000-4000-8000-000000000002", Worlds.Spawnpoint(new Vector2(-4, 1)), Worlds.Door(new Vector2(20, 1), "!CREDITS"));
			Boot.Start(300, fresh: false);
			// Progress 5 is set before play, so reaching room 2, which would save 1, must leave it
			// at 5.
			SaveSystem.SetProgress(Worlds.OfficialGuids[0], 5);
			Play("W1R1");

			Touch("item-4-12.0-3.0");
			Assert.Equal("10000000-0000-4000-8000-000000000002", RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
			Assert.Equal(5, Saved(1));
			// The in-memory ProgressionSystem keeps the higher value too, not only the save.
			Assert.Equal(5, ProgressionSystem.Instance.progress[ProgressionSystem.Instance.worldGUIDs.IndexOf(Worlds.OfficialGuids[0])]);

			int ends = 0;
			Action end = () => ends++;
			// The handler is removed in finally because the event is static and would otherwise
			// count in later tests.
			Door.GameEndReachedAction += end;
			try { Touch("item-4-20.0-1.0"); }
			finally { Door.GameEndReachedAction -= end; }
			// The "!CREDITS" door raises the game-end event exactly once and switches to the
			// Credits scene.
			Assert.Equal(1, ends);
			Assert.Equal("Credits", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void TheLastDoorOfACommunityPackOpensThePackCompleteScreen()
		{
			Prepare();
			Boot.Start(300, fresh: false);
			// The world GUID is new on each run. The room is loaded directly with
			// LoadCommunityLevel instead of through the menus.
			string world = Worlds.WriteWorld(Path.Combine(Application.persistentDataPath, "Packs", "Pack", "World"), Guid.NewGuid().ToString(), "World", "Room", "10000000-0000-4000-8000-0000000000a1");
			string room = Worlds.WriteRoom(Path.Combine(world, "Room"), new RSSystem.RoomSettings.Settings { roomGUID = "10000000-0000-4000-8000-0000000000a1", roomName = "Room" },
				Worlds.Spawnpoint(new Vector2(0, 0)), Worlds.Door(new Vector2(8, 0), "", endPack: true));
			int completed = 0;
			Action complete = () => completed++;
			Door.CommunityPackCompletedAction += complete;
			try
			{
				LevelLoadManager.LoadCommunityLevel(room);
				EngineHost.Step(60);
				Touch("item-4-8.0-0.0");
			}
			finally { Door.CommunityPackCompletedAction -= complete; }
			// The end-pack door raises the pack-completed event once and shows the complete
			// screen.
			Assert.Equal(1, completed);
			Assert.Equal(Vector3.one, GameObject.Find("Community Pack Complete Screen").transform.localScale);
		}
	}
}
