using System.Collections.Generic;
using System.IO;
using System.Linq;
using PolyMap;
using RSSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class RoomTests
	{
		internal static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

		internal static void TwoRoomWorld()
		{
			// World 1 with two rooms. The first door leads to "Room 2", the second to "!World 2".
			Worlds.World(1, null, "Room 1", "10000000-0000-4000-8000-000000000001", "10000000-0000-4000-8000-000000000002");
			Worlds.Room(1, 1, "10000000-0000-4000-8000-000000000001", CatTests.Floor, Worlds.Spawnpoint(new Vector2(2, 3)), Worlds.Door(new Vector2(12, 3), "Room 2"));
			Worlds.Room(1, 2, "10000000-0000-4000-8000-000000000002", CatTests.Floor, Worlds.Spawnpoint(new Vector2(-4, 1)), Worlds.Door(new Vector2(20, 1), "!World 2"));
		}

		/// <summary>A fresh data root with the game out of the editor, as a new process starts it (statics outlive a boot).</summary>
		internal static void Prepare()
		{
			Boot.Prepare();
		}

		internal static Item Find(string guid) => ItemManager.Items.Single(i => i.data.guid == guid);

		[Fact]
		public void ClickingW1R1InTheLevelSelectPlaysTheRoom()
		{
			Prepare();
			TwoRoomWorld();
			Boot.Start(300, fresh: false);
			Click("Start Button");
			EngineHost.Step(60);
			Assert.False(GameObject.Find("W1R2").GetComponent<Button>().interactable);
			SaveSystem.SetProgress(Worlds.OfficialGuids[0], 1);
			Click("Close Level Select Button");
			// The level select only reflects the new progress after it is closed and reopened.
			EngineHost.Step(60);
			Click("Start Button");
			EngineHost.Step(60);
			Assert.True(GameObject.Find("W1R2").GetComponent<Button>().interactable);

			List<string> log = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) log.Add(m); };
			Click("W1R1");
			EngineHost.Step(60);

			// Items load in file order.
			Assert.Equal(new[] { 2, 3, 4 }, ItemManager.Items.Select(i => i.data.id));
			// An item without a set guid is named "item-<id>-<x>-<y>" with one decimal place. The
			// spawnpoint, id 3 at (2, 3), becomes "item-3-2.0-3.0".
			Assert.Equal(new Vector2(2, 3), Find("item-3-2.0-3.0").data.position);
			Item door = Find("item-4-12.0-3.0");
			Assert.Equal(new Vector2(12, 3), door.data.position);
			Assert.Equal("Room 2", door.GetComponent<Door>().roomToLoad);
			Assert.Equal("10000000-0000-4000-8000-000000000001", RoomSettings.CurrentRoomSettings.roomGUID);
			Assert.Equal("Room 1", RoomSettings.CurrentRoomSettings.roomName);
			Assert.Equal(Worlds.OfficialGuids[0], WorldSettings.CurrentWorldSettings.worldGUID);
			Assert.Equal(new[] { "10000000-0000-4000-8000-000000000001", "10000000-0000-4000-8000-000000000002" }, WorldSettings.CurrentWorldSettings.roomProgression);
			Vector3 cat = GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().Head.transform.position;
			Assert.True(Vector2.Distance(cat, new Vector2(2, 3)) < 1f, $"cat at {cat}");
			Assert.Equal(Vector3.one, GameObject.Find("Game Canvas(Clone)").transform.localScale);
			Assert.True(GameObject.Find("Main Camera").GetComponent<FollowPlayer>().enabled);
			Assert.Null(GameObject.Find("Level Select Screen Canvas(Clone)"));
			Assert.Empty(log);
		}

		static string Room(string name, params string[] lines) =>
			Worlds.WriteRoom(Path.Combine(Boot.Root, "Rooms", name), new RoomSettings.Settings { roomGUID = name, roomName = name }, lines);

		static bool Load(string folder)
		{
			// The project folder must be the room folder's parent before loading.
			MapManager.PolyMapProjectFolder = Path.GetDirectoryName(folder);
			bool loaded = MapManager.LoadPolyMap(folder, State.Play, true);
			EngineHost.Step(2);
			return loaded;
		}

		[Fact]
		public void LoadingSkipsBrokenEntriesUnknownIdsSecondSpawnpointsAndMissingRooms()
		{
			Prepare();
			Boot.Start(300, fresh: false);
			List<string> errors = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
			// A missing folder returns false, logs "Path not found", and leaves no items.
			Assert.False(Load(Path.Combine(Boot.Root, "Rooms", "Nowhere")));
			Assert.Contains(errors, e => e.Contains("Path not found"));
			Assert.Empty(ItemManager.Items);
			Assert.Empty(Object.FindObjectsOfType<Item>());

			Assert.True(Load(Room("Broken",
				"not an item\n" + Worlds.Item("after-broken", 4, new Vector2(1, 1), "Door", "{\"roomToLoad\":\"x\"}"),
				Worlds.Item("unknown", 60, Vector2.zero),
				Worlds.Item("first", 3, new Vector2(1, 2)),
				Worlds.Item("second", 3, new Vector2(5, 5)),
				Worlds.Door(new Vector2(3, 3), "Room 2"))));
			// "after-broken" shares its entry with the unreadable text and is dropped with it. Id
			// 60 and the second spawnpoint are skipped, and the rest load.
			Assert.Equal(new[] { "first", "item-4-3.0-3.0" }, ItemManager.Items.Select(i => i.data.guid));
			Assert.Single(GameObject.FindObjectsOfType<Spawnpoint>());
			Assert.Equal("Broken", RoomSettings.CurrentRoomSettings.roomGUID);
		}

		[Fact]
		public void ASavedRoomLoadsBackWithItsPositionsRotationsAndComponents()
		{
			Prepare();
			Boot.Start(300, fresh: false);
			Assert.True(Load(Room("Original",
				Worlds.Spawnpoint(new Vector2(1.5f, -2)),
				Worlds.Item("turned", 4, new Vector2(-3, 7.25f), new Vector3(0, 0, 90), "Door", new { roomToLoad = "Room 9", endPack = false }))));
			// The item string has the same format as polymap.data, so writing it into a new room
			// reproduces the room.
			string saved = ItemManager.GetStringFromAllItems();
			MapManager.UnloadAllPolymaps();
			EngineHost.Step(1);
			Assert.Empty(Object.FindObjectsOfType<Item>());

			string copy = Room("Copy");
			File.WriteAllText(Path.Combine(copy, "polymap.data"), saved);
			Assert.True(Load(copy));
			// A negative y keeps its sign in the name: (1.5, -2) gives "item-3-1.5--2.0".
			Assert.Equal(new Vector2(1.5f, -2), (Vector2)Find("item-3-1.5--2.0").transform.position);
			Item turned = Find("turned");
			Assert.Equal(new Vector2(-3, 7.25f), (Vector2)turned.transform.position);
			Assert.Equal(90f, turned.transform.eulerAngles.z, 3);
			Assert.Equal("Room 9", turned.GetComponent<Door>().roomToLoad);
		}
	}
}
