using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ChallengeSystem;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class ChallengeTests
	{
		/// <summary>
		/// World 3's room GUIDs in order; index r is Room r+1.
		/// </summary>
		static readonly string[] W3Rooms = { "08f8993d-73ea-4f6d-adf3-0a69699abdbe", "21fb881a-83d5-44e5-a5f2-8958edbd54e5",
			"5e99262b-f7d3-488a-b0b3-c5e4328b2d08", "14af480d-9487-459c-ac18-88ebb545759a", "0c53f266-ba03-4dbd-a3dc-2d8a8934ab97" };

		/// <summary>Official world 3 of World3Challenge's five rooms, each with a spawn point, a laser and a door onward, the last to world 4.</summary>
		static void WriteWorld3()
		{
			RoomTests.Prepare();
			Worlds.World(3, null, "Room 1", W3Rooms);
			// Item 30 at (0,12) is the laser that HitByLaser finds. Each door leads to the next
			// room, and the last one leads to world 4.
			for (int r = 0; r < W3Rooms.Length; r++)
				Worlds.Room(3, r + 1, W3Rooms[r], Worlds.Spawnpoint(Vector2.zero), Worlds.Item(30, new Vector2(0, 12)),
					Worlds.Door(new Vector2(6, 0), r < W3Rooms.Length - 1 ? $"Room {r + 2}" : "!World 4"));
			Worlds.World(4, null, "Room 1", "10000000-0000-4000-8000-000000000041");
			Worlds.Room(4, 1, "10000000-0000-4000-8000-000000000041", Worlds.Spawnpoint(Vector2.zero));
		}

		/// <summary>Boots on the prepared root as a new process would: no challenge active, the save systems on this root's playerdata.db.</summary>
		internal static void StartGame()
		{
			// Invoked through reflection because the method is not public. The static active
			// challenge would otherwise carry over from the previous boot.
			typeof(ChallengeManager).GetMethod("ResetActiveChallenge", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Boot.Start(300, fresh: false);
			// Set after the boot, so both save systems use the playerdata.db under this root's
			// persistentDataPath.
			ChallengeSaveSystem.dbPath = SpeedrunSaveSystem.dbPath = "URI=file:" + Application.persistentDataPath + "/playerdata.db";
		}

		static void Play(int room)
		{
			LevelLoadManager.LoadLevel($"Official Maps/World 3/Room {room}");
			EngineHost.Step(60);
		}

		static void TakeDoor()
		{
			// Item id 4 is the door. Single throws unless the room holds exactly one.
			Door door = ItemManager.Items.Single(i => i.data.id == 4).GetComponent<Door>();
			typeof(Door).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(door, new object[] { HazardTests.CatCollider });
			// 1.5 s lets the move to the next room finish.
			EngineHost.RunSeconds(1.5f);
		}

		static void HitByLaser()
		{
			EdgeCollider2D beam = HazardTests.Placed<Laser>(30).GetComponentInChildren<EdgeCollider2D>(true);
			// Waits up to 600 frames for the beam to switch on before touching it.
			for (int i = 0; i < 600 && !beam.enabled; i++) EngineHost.Step();
			HazardTests.Touch(beam, HazardTests.CatCollider, true);
		}

		/// <summary>
		/// Row for "official_world3": data is World3Challenge JSON, and complete is 0 or 1.
		/// </summary>
		static (string data, int complete) Row => ChallengeSaveSystem.GetChallengeData("official_world3");

		[Fact]
		public void World3ChallengeRecordsEachRoomReachedAndCompletesOnceWhenAllAreDone()
		{
			WriteWorld3();
			StartGame();
			List<int> completed = new List<int>();
			ChallengeManager.challengeCompletedAction += completed.Add;
			try
			{
				Play(1);
				// Nothing is stored until a room has been passed.
				Assert.Equal("", Row.data);
				TakeDoor();
				Assert.Equal(W3Rooms[1], RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
				Assert.Equal(new[] { W3Rooms[0] }, JsonUtility.FromJson<World3Challenge>(Row.data).successfulRooms);
				Assert.Equal(0, Row.complete);
				for (int r = 1; r < W3Rooms.Length; r++) TakeDoor();
				Assert.Equal(W3Rooms, JsonUtility.FromJson<World3Challenge>(Row.data).successfulRooms);
				Assert.Equal(1, Row.complete);
				// Completion fires once, with the world number 3.
				Assert.Equal(new[] { 3 }, completed);
				Assert.Equal("10000000-0000-4000-8000-000000000041", RSSystem.RoomSettings.CurrentRoomSettings.roomGUID);
				Assert.Equal(Vector3.one, GameObject.Find("Challenge Toast").transform.localScale);
			}
			finally
			{
				ChallengeManager.challengeCompletedAction -= completed.Add;
			}

			// A second boot on the same root, so the completion shown below must come from the
			// saved row.
			StartGame();
			RoomTests.Click("Start Button");
			EngineHost.Step(60);
			Image Icon(int world) => GameObject.Find($"World {world} Challenge Button").transform.Find("Icon").GetComponent<Image>();
			Assert.True(Icon(3).enabled);
			Assert.False(Icon(1).enabled);
			RoomTests.Click("World 3 Challenge Button");
			EngineHost.Step(2);
			Assert.Equal("Official World3 Title", GameObject.Find("Challenge Explanation Canvas(Clone)").transform.Find("Title").GetComponent<Text>().text);
		}

		[Fact]
		public void ALaserHitKeepsTheRoomOutUnlessTheCatDiedBeforeACheckpointAndSavedRoomsAreReadBack()
		{
			WriteWorld3();
			StartGame();
			Play(1);
			// A laser hit before the door keeps room 1 out, so the data stays empty.
			HitByLaser();
			TakeDoor();
			Assert.Equal("", Row.data);
			HitByLaser();
			// Dying before any checkpoint clears the laser hit, so room 2 counts.
			CatTests.Hit("Instant Death");
			// 2.5 s covers the 2 s death and the respawn.
			EngineHost.RunSeconds(2.5f);
			TakeDoor();
			Assert.Equal(new List<string> { W3Rooms[1] }, JsonUtility.FromJson<World3Challenge>(Row.data).successfulRooms);

			// After a restart, the saved rooms are read back and rooms 3 to 5 are added. Room 1 is
			// still missing, so the challenge stays incomplete.
			StartGame();
			Play(3);
			for (int r = 2; r < W3Rooms.Length; r++) TakeDoor();
			Assert.Equal(W3Rooms.Skip(1), JsonUtility.FromJson<World3Challenge>(Row.data).successfulRooms);
			Assert.Equal(0, Row.complete);
		}

		[Fact]
		public void CratesThatTheCatsLightTouchesBreakAndCountForWorld9sChallenge()
		{
			RoomTests.Prepare();
			const string crateGame = "89795b0a-b3b4-4890-8c1b-440c356e2463";
			Worlds.World(9, null, "Room 1", crateGame);
			object plain = new { explode = false, beams = false, hurtPlayer = false };
			Worlds.WriteRoom(Path.Combine(Worlds.WorldFolder(9), "Room 1"), new RSSystem.RoomSettings.Settings { roomGUID = crateGame, roomName = "Room 1", availableFriends = new int[3],
				abilityID = (int)Cat.CatControls.Ability.Light }, CatTests.Floor, Worlds.Spawnpoint(Vector2.zero), Worlds.Item(6, new Vector2(2, 0.5f), "LightCrate", plain),
				Worlds.Item(6, new Vector2(-2.5f, 0.5f), "LightCrate", plain));
			StartGame();
			LevelLoadManager.LoadLevel("Official Maps/World 9/Room 1");
			EngineHost.Step(60);
			int broken = 0;
			// Counts every destroyed crate, whatever its flags.
			System.Action<bool, bool, bool> count = (explode, beams, hurt) => broken++;
			LightCrate.CrateDestroyedAction += count;
			try
			{
				CatTests.Input.SetButton("Action", true);
				EngineHost.Step(2);
				Collider2D light = Object.FindObjectOfType<Cat.CatLight>().GetComponent<Collider2D>();
				List<LightCrate> crates = Object.FindObjectsOfType<LightCrate>().ToList();
				// Up to 60 frames. A crate whose collider the light overlaps (distance at most 0)
				// gets one trigger message and leaves the list, so it is never sent twice.
				for (int frame = 0; frame < 60 && crates.Count > 0; frame++)
				{
					EngineHost.Step(1);
					foreach (LightCrate crate in crates.Where(c => light.Distance(c.GetComponent<Collider2D>()).distance <= 0f).ToList())
					{
						crate.SendMessage("OnTriggerEnter2D", light);
						crates.Remove(crate);
					}
				}
				CatTests.Input.SetButton("Action", false);
			}
			finally { LightCrate.CrateDestroyedAction -= count; }
			Assert.Equal(2, broken);
			Assert.Empty(Object.FindObjectsOfType<LightCrate>());
			object challenge = typeof(ChallengeManager).GetField("currentActiveChallenge", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Both crates count toward the active challenge, whose field is private.
			Assert.Equal(2, Host.Wire.Get(challenge, "validDestroyedCrates"));
		}

		[Fact]
		public void AnEmptyIdOrDataIsRefusedWithAnError()
		{
			RoomTests.Prepare();
			StartGame();
			List<string> errors = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
			// An empty id and empty data are each refused with one error, and nothing is stored.
			ChallengeSaveSystem.SetChallengeData("", "{}", 1);
			ChallengeSaveSystem.SetChallengeData("official_world3", "", 1);
			Assert.Equal(new[] { "[ChallengeSaveSystem] Given id is empty. Cannot set data.", "[ChallengeSaveSystem] Given data is empty. Cannot set data." }, errors);
			Assert.Empty(ChallengeSaveSystem.GetAllChallengeData());
		}
	}
}
