/*
 * Tests for importing and playing community packs. ImportAndBoot writes a two-world pack source
 * folder, packs it into the inbox file and boots the game, which is expected to import it under
 * Packs/Imported. The tests then drive the community pack screens by clicking buttons by name.
 * They check the order and locking of room buttons, which door leads where, and the pack-complete
 * screen. They also check the progression array read from the pack's folders, skipping of folders
 * that lack settings, and that deleting the last pack brings back the no-packs notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EditorUI;

namespace Tests
{
	public class CommunityPackTests
	{
		/// <summary>
		/// Fixed pack GUID, so the imported folder path is known in advance and every test in the
		/// class uses the same one.
		/// </summary>
		static readonly string Guid = "5d0c6a3e-4f1b-4c52-9a57-2f8d0e6b7c11";

		/// <summary>Pack "Pack": World 1 (Room 1 -> Room 2 -> World 2), World 2 (Room 1 -> Room 2 -> end), packed into the inbox; then boots, which imports it.</summary>
		static string ImportAndBoot(bool roomProgression = true)
		{
			// Prepare comes before any files are written under Boot.Root, and Start only comes
			// after the inbox file exists, so startup finds the pack to import.
			Boot.Prepare();
			string source = Path.Combine(Boot.Root, "Source");
			Directory.CreateDirectory(source);
			// The pack's world order is given here as the GUIDs "world-1" then "world-2", not as
			// folder names.
			File.WriteAllText(Path.Combine(source, "settings.data"), JsonUtility.ToJson(new WorldPackSettings.Settings
				{ worldPackGUID = Guid, worldPackName = "Pack", startingWorld = "World 1", creator = "Ada", timestamp = 1700000000, worldProgression = new List<string> { "world-1", "world-2" } }));
			for (int w = 1; w <= 2; w++)
			{
				// Room GUIDs are built from the world number. For w = 2 the rooms get
				// "...000000000021" and "...000000000022". With roomProgression off, an empty
				// array is passed, and the rooms are counted in folder order instead.
				string world = Worlds.WriteWorld(Path.Combine(source, $"World {w}"), $"world-{w}", $"World {w}", "Room 1",
					roomProgression ? new[] { $"10000000-0000-4000-8000-0000000000{w}1", $"10000000-0000-4000-8000-0000000000{w}2" } : new string[0]);
				Worlds.WriteRoom(Path.Combine(world, "Room 1"), new RSSystem.RoomSettings.Settings { roomGUID = $"10000000-0000-4000-8000-0000000000{w}1", availableFriends = new int[3] }, Worlds.Spawnpoint(Vector2.zero), Worlds.Door(new Vector2(6, 0), "Room 2"));
				// World 1's last door goes to "!World 2", which the first test follows into World
				// 2's first room. World 2's last door ends the pack.
				Worlds.WriteRoom(Path.Combine(world, "Room 2"), new RSSystem.RoomSettings.Settings { roomGUID = $"10000000-0000-4000-8000-0000000000{w}2", availableFriends = new int[3] }, Worlds.Spawnpoint(Vector2.zero),
					w == 1 ? Worlds.Door(new Vector2(6, 0), "!World 2") : Worlds.Door(new Vector2(6, 0), "", endPack: true));
			}
			string inbox = Path.Combine(Boot.Root, "persistent", "Inbox");
			Directory.CreateDirectory(inbox);
			// Only the packed file goes into the inbox. The Source folder itself is never opened
			// by the game.
			WorldPacker.PackToFile(source, Path.Combine(inbox, "Pack.worldpack"));
			Boot.Start(300, fresh: false);
			// This is where the imported copy is read from afterwards. Its parent is the GUID
			// folder that a later test expects deletion to remove.
			return Path.Combine(Application.persistentDataPath, "Packs", "Imported", Guid, "Pack");
		}

		/// <summary>
		/// Each click is followed by 60 frames, so the screen it opens has finished appearing
		/// before the next lookup by name.
		/// </summary>
		static void OpenCommunityPacks()
		{
			Click("Start Button");
			EngineHost.Step(60);
			Click("Community Packs Button");
			EngineHost.Step(60);
		}

		/// <summary>
		/// Finds a pack's list entry by its name under the list canvas's fixed hierarchy path. It
		/// throws if the canvas or the entry is absent.
		/// </summary>
		static LoadRoomButton PackButton(string name) =>
			GameObject.Find("List UI Canvas(Clone)").transform.Find("List UI/Scroll View/Viewport/Buttons/" + name).GetComponent<LoadRoomButton>();

		/// <summary>
		/// Buttons come back in hierarchy order, which the tests compare against W1R1..W2R2 in that
		/// order.
		/// </summary>
		static Button[] RoomButtons() => GameObject.Find("Community Level Select Screen Canvas(Clone)").GetComponentsInChildren<LevelSelectButton>().Select(b => b.GetComponent<Button>()).ToArray();

		static void OpenPack()
		{
			OpenCommunityPacks();
			PackButton("Pack").Activate();
			EngineHost.Step(30);
		}

		[Fact]
		public void AnImportedPackIsListedPlayedInOrderAndCompleted()
		{
			ImportAndBoot();
			EngineHost.Step(5);
			// A scale of one is taken to mean the "list updated" screen is being shown after the
			// import.
			Assert.Equal(Vector3.one, GameObject.Find("Community Pack List Updated Screen").transform.localScale);
			OpenPack();
			Button[] rooms = RoomButtons();
			Assert.Equal(new[] { "W1R1", "W1R2", "W2R1", "W2R2" }, rooms.Select(b => b.name));
			// In a freshly imported pack only the first room can be chosen.
			Assert.Equal(new[] { true, false, false, false }, rooms.Select(b => b.interactable));
			Assert.Equal("Pack", GameObject.Find("Community Pack Info(Clone)").GetComponentInChildren<Text>().text);

			List<string> log = new List<string>();
			// Errors and exceptions logged while the pack is played are collected and must stay
			// empty at the end.
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) log.Add(m); };
			Click("W1R1");
			EngineHost.Step(60);
			Assert.Null(GameObject.Find("Community Level Select Screen Canvas(Clone)"));
			Assert.Equal("10000000-0000-4000-8000-000000000011", RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
			// The door is a local function so it is looked up again after each room load. A stored
			// Item would refer to the previous room's door.
			Item door() => ItemManager.Items.Single(i => i.data.id == 4);
			PackTests.Touch(door());
			Assert.Equal("10000000-0000-4000-8000-000000000012", RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
			// Reaching W1R2 through its door is enough for room 2 of "world-1" to count as
			// unlocked.
			Assert.False(ProgressionSystem.CheckIfCommunityRoomLocked("", -1, "world-1", 2));
			// Three more doors run W1R2 -> World 2 Room 1 -> Room 2 -> the end-pack door, which
			// opens the complete screen.
			for (int i = 0; i < 3; i++) PackTests.Touch(door());
			EngineHost.RunSeconds(1f);
			Assert.Equal(Vector3.one, GameObject.Find("Community Pack Complete Screen").transform.localScale);
			Assert.Empty(log);

			// Jump on the complete screen returns to the title. Reopening the pack then shows
			// every room unlocked.
			CatTests.Press("Jump");
			EngineHost.Step(120);
			Assert.NotNull(GameObject.Find("Title Screen Canvas(Clone)"));
			OpenPack();
			Assert.All(RoomButtons(), b => Assert.True(b.interactable));
		}

		[Fact]
		public void APackWithoutRoomProgressionCountsItsRoomsInFolderOrderAndUnlocksTheNextWorld()
		{
			ImportAndBoot(roomProgression: false);
			// Marks room 2 of world-1 as done. Since world-1 has two rooms in folder order, this
			// finishes it and unlocks world-2's first room, giving true, true, true, false.
			ProgressionSystem.ReportRoomDone("world-1", 2);
			OpenPack();
			// The fourth child of the info panel shows the room count: 2 worlds × 2 rooms gives "4
			// ".
			Assert.StartsWith("4 ", GameObject.Find("Community Pack Info(Clone)").transform.GetChild(3).GetComponent<Text>().text);
			Assert.Equal(new[] { true, true, true, false }, RoomButtons().Select(b => b.interactable));
		}

		[Fact]
		public void ThePackProgressionSkipsDoorsBackToAVisitedWorld()
		{
			Boot.Start();
			string pack = Path.Combine(Boot.Root, "Scan Pack");
			Directory.CreateDirectory(pack);
			// The pack is written straight to a folder and scanned, without packing or import. No
			// worldProgression is given, so the order must come from the doors.
			File.WriteAllText(Path.Combine(pack, "settings.data"), JsonUtility.ToJson(new WorldPackSettings.Settings { worldPackGUID = Guid, worldPackName = "Scan Pack", startingWorld = "World 1" }));
			// World 2 has doors back to world 1, one by "world-1" and one by "!World 1", plus a
			// door forward to "!World 3". The expected array lists each world once, in the order
			// first reached.
			string[][] doors = { new[] { Worlds.Door(new Vector2(6, 0), "!World 2") },
				new[] { Worlds.Door(new Vector2(-6, 0), "world-1"), Worlds.Door(new Vector2(-3, 0), "!World 1"), Worlds.Door(new Vector2(6, 0), "!World 3") },
				new[] { Worlds.Door(new Vector2(6, 0), "", endPack: true) } };
			for (int w = 1; w <= 3; w++)
			{
				string room = $"10000000-0000-4000-8000-0000000000{w}1";
				string world = Worlds.WriteWorld(Path.Combine(pack, $"World {w}"), $"world-{w}", $"World {w}", "Room 1", room);
				Worlds.WriteRoom(Path.Combine(world, "Room 1"), new RSSystem.RoomSettings.Settings { roomGUID = room, roomName = "Room 1", availableFriends = new int[3] },
					doors[w - 1].Prepend(Worlds.Spawnpoint(Vector2.zero)).ToArray());
			}
			Assert.Equal(new[] { "world-1", "world-2", "world-3" }, ProgressionArrayGenerator.GetPackProgressionArray(pack));
		}

		[Fact]
		public void ARoomFolderWithoutSettingsIsSkippedADeletedPackLeavesAndNoPacksShowTheNotice()
		{
			string pack = ImportAndBoot();
			// Folders with no room settings are added to both worlds. The room list must still
			// show only the four real rooms.
			Directory.CreateDirectory(Path.Combine(pack, "World 1", "Backup"));
			Directory.CreateDirectory(Path.Combine(pack, "World 2", "A"));
			OpenPack();
			Assert.Equal(new[] { "W1R1", "W1R2", "W2R1", "W2R2" }, RoomButtons().Select(b => b.name));

			Click("Close Community Level Select Button");
			EngineHost.Step(60);
			Click("Community Packs Button");
			EngineHost.Step(60);
			PackButton("Pack").Delete();
			EngineHost.Step(2);
			Transform creator = GameObject.Find("Dialog Box Creator").transform;
			// The newest dialog box is the last child of the creator. Its Yes button is pressed
			// through OnPointerDown, as a pointer would.
			creator.GetChild(creator.childCount - 1).GetComponentsInChildren<DialogBoxUtility.DialogBoxButton>().First(b => b.name == "Yes Button").OnPointerDown(null);
			EngineHost.Step(30);
			// Deleting removes the pack's GUID folder but keeps the Imported folder itself.
			Assert.False(Directory.Exists(Path.GetDirectoryName(pack)));
			Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "Packs", "Imported")));

			// After rebooting with no packs, the community screen shows the tutorial notice and
			// creates no list canvas.
			Boot.Start(300, fresh: false);
			OpenCommunityPacks();
			Transform notice = GameObject.Find("Community Level Select Screen Canvas(Clone)").transform.Find("No Community Maps Notice");
			Assert.Equal(Vector3.one, notice.localScale);
			Assert.Equal("LEVELSELECTSCREEN_COMMUNITY_TUTORIAL_PC", notice.GetComponentInChildren<Language.UILanguageSetter>().key);
			Assert.Null(GameObject.Find("List UI Canvas(Clone)"));
		}
	}
}
