using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Tests
{
	/// <summary>SpeedrunMode times rooms with System.Diagnostics.Stopwatch, the wall clock: a room's time is the real time between the
	/// cat's control starting and the door, so these tests make a room slower by sleeping in it.</summary>
	public class SpeedrunTests
	{
		static readonly string[] Rooms = { "3b0c7a52-2f57-4a59-9d6e-8f1b3c6e0a11", "9d2e4f60-71a8-4c3b-b5d9-2e6f8a0c1b22" };
		const string Pack = "8651f68f-f757-4108-a6f9-28afd861a110";

		/// <summary>Official world 1 of two rooms with a spawn point and a door onward, the last to world 2; booted with the game finished, so the level select offers world speedruns.</summary>
		static void StartGame()
		{
			RoomTests.Prepare();
			Worlds.World(1, null, "Room 1", Rooms);
			for (int r = 0; r < Rooms.Length; r++)
				Worlds.Room(1, r + 1, Rooms[r], Worlds.Spawnpoint(Vector2.zero), Worlds.Door(new Vector2(6, 0), r < Rooms.Length - 1 ? $"Room {r + 2}" : "!World 2"));
			Worlds.World(2, null, "Room 1", "10000000-0000-4000-8000-000000000021");
			Worlds.Room(2, 1, "10000000-0000-4000-8000-000000000021", Worlds.Spawnpoint(Vector2.zero));
			SpeedrunMode.Cleanup();
			ChallengeTests.StartGame();
			// Progress 10 on this world counts as the game finished, which unlocks the speedrun
			// buttons.
			SaveSystem.SetProgress(Worlds.OfficialGuids[11], 10);
		}

		static void StartWorld1Run()
		{
			RoomTests.Click("Start Button");
			EngineHost.Step(60);
			GameObject.Find("World 1 Parent").GetComponentInChildren<SpeedrunStartButton>().GetComponent<Button>().onClick.Invoke();
			EngineHost.Step(2);
			Text count = GameObject.Find("Speedrun Start Countdown(Clone)").transform.Find("Main Text").GetComponent<Text>();
			Assert.Equal(("3", true), (count.text, SpeedrunMode.IsInCountdown));
			// The countdown runs from "3" to "GO!" over 3 s. The extra 0.2 s is margin.
			EngineHost.RunSeconds(3.2f);
			Assert.Equal(("GO!", false), (count.text, SpeedrunMode.IsInCountdown));
		}

		static void TakeDoor()
		{
			Door door = ItemManager.Items.Single(i => i.data.id == 4).GetComponent<Door>();
			// The door's trigger handler is non-public, so it is called by reflection.
			typeof(Door).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(door, new object[] { HazardTests.CatCollider });
			// Time for the next room to load before its timing starts.
			EngineHost.RunSeconds(1.5f);
		}

		/// <summary>A world run sleeping the given time in each room; returns the wall time spent in each room and the room's
		/// speedrun time indicator (elapsed time, comparison or null where hidden, its colour) just before its door.</summary>
		static long[] Run(int sleepMs, out (string time, string comparison, Color color)[] shown)
		{
			StartWorld1Run();
			long[] spent = new long[Rooms.Length];
			shown = new (string, string, Color)[Rooms.Length];
			for (int r = 0; r < Rooms.Length; r++)
			{
				Stopwatch watch = Stopwatch.StartNew();
				// Lets control start before the sleep, so the sleep falls inside the room's timed
				// span.
				EngineHost.RunSeconds(0.6f);
				Thread.Sleep(sleepMs);
				EngineHost.Step(1);
				Transform timer = GameObject.Find("Speedrun Time Indicator").transform;
				Text comparison = timer.Find("Comparison To Previous").GetComponent<Text>();
				shown[r] = (timer.Find("Current Time").GetComponent<Text>().text, comparison.enabled ? comparison.text : null, comparison.color);
				TakeDoor();
				spent[r] = watch.ElapsedMilliseconds;
			}
			EngineHost.Step(10);
			Assert.False(SpeedrunMode.Active);
			return spent;
		}

		static long[] Saved() => Rooms.Select(r => SpeedrunSaveSystem.GetTimes("speedruns_world").Single(t => t.room == r).time).ToArray();

		static string[] Listed(int child) =>
			GameObject.Find("Speedrun Complete Canvas(Clone)").transform.GetChild(0).Cast<Transform>().Select(t => t.GetChild(child).GetComponent<Text>().text).ToArray();

		[Fact]
		public void AWorldRunSavesItsRoomTimesKeepsThemAfterASlowerRunAndTakesAFasterOnes()
		{
			StartGame();
			long[] spent = Run(600, out var shown);
			// Each shown time is at least the sleep and at most the wall time spent in the room.
			Assert.All(shown.Zip(spent), s => Assert.InRange(System.TimeSpan.Parse(s.First.time).TotalMilliseconds, 600, s.Second));
			Assert.All(shown, s => Assert.Null(s.comparison));
			List<SpeedrunMode.RoomTime> rows = SpeedrunSaveSystem.GetTimes("speedruns_world");
			Assert.Equal(Rooms, rows.Select(t => t.room));
			Assert.All(rows, t => Assert.Equal((Worlds.OfficialGuids[0], Pack, 0), (t.world, t.pack, t.version)));
			long[] first = Saved();
			for (int r = 0; r < Rooms.Length; r++) Assert.InRange(first[r], 600, spent[r]);
			Assert.Equal(new[] { "World 1", "Room 1", "Room 2" }, Listed(0));
			Assert.Empty(SpeedrunSaveSystem.GetTimes("speedruns_full"));

			Run(1200, out shown);
			// A slower run shows a red "+" comparison and keeps the saved times.
			Assert.All(shown, s => Assert.Equal(('+', Color.red), (s.comparison[0], s.color)));
			Assert.Equal(first, Saved());
			// Skip(1) passes over the world header row, which precedes the room rows.
			Assert.All(Listed(2).Skip(1), d => Assert.StartsWith("[+", d));

			Run(0, out shown);
			// A faster run shows a green "-" comparison and replaces every saved time.
			Assert.All(shown, s => Assert.Equal(('-', Color.green), (s.comparison[0], s.color)));
			Assert.All(Saved().Zip(first), t => Assert.True(t.First < t.Second, $"{t.First} ms not under {t.Second} ms"));
			Assert.All(Listed(2).Skip(1), d => Assert.StartsWith("[-", d));
		}

		[Fact]
		public void PausingStopsTheLapClock()
		{
			StartGame();
			StartWorld1Run();
			Stopwatch watch = Stopwatch.StartNew();
			EngineHost.RunSeconds(2f);
			CatTests.Press("Pause", 2);
			EngineHost.RunSeconds(0.5f);
			Assert.True(PauseScreen.Paused);
			Thread.Sleep(1000);
			CatTests.Press("Pause", 2);
			EngineHost.RunSeconds(0.5f);
			Assert.False(PauseScreen.Paused);
			TakeDoor();
			long spent = watch.ElapsedMilliseconds;
			EngineHost.RunSeconds(0.6f);
			Thread.Sleep(1000);
			TakeDoor();
			EngineHost.Step(10);
			long[] times = Saved();
			// The second slept while paused is not counted, so room 1 stays at most spent - 1000.
			Assert.InRange(times[0], 0, spent - 1000);
			Assert.InRange(times[1], 1000, long.MaxValue);
		}

		[Fact]
		public void SetTimeRefusesANegativeTimeOrABadGuidAndAWorldTimeNeedsAllTenRooms()
		{
			StartGame();
			List<string> errors = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
			string world = Worlds.OfficialGuids[0];
			SpeedrunSaveSystem.SetTime(Pack, world, Rooms[0], 0, -5, false);
			SpeedrunSaveSystem.SetTime(Pack, world, "", 0, 100, false);
			// A negative time or an empty room guid logs an error and stores nothing.
			Assert.Equal(new[] { "[SaveSystem] Invalid time (-5). Cannot set speedrun time.", "[SaveSystem] Invalid room GUID (). Cannot set speedrun time." }, errors);
			Assert.Empty(SpeedrunSaveSystem.GetTimes("speedruns_world"));

			for (int r = 0; r < 9; r++) SpeedrunSaveSystem.SetTime(Pack, world, System.Guid.NewGuid().ToString(), 0, 1000, false);
			// The world time is -1 until ten rooms have times.
			Assert.Equal(-1, SpeedrunSaveSystem.GetWorldTime(world, false, 0).Item1);
			SpeedrunSaveSystem.SetTime(Pack, world, System.Guid.NewGuid().ToString(), 0, 1500, false);
			// 9 × 1000 + 1500 = 10500 ms.
			Assert.Equal(10500, SpeedrunSaveSystem.GetWorldTime(world, false, 0).Item1);
			RoomTests.Click("Start Button");
			EngineHost.Step(60);
			Assert.Equal("00:00:10.501", GameObject.Find("World 1 Parent").GetComponentInChildren<SpeedrunTimeLevelSelectDisplay>().transform.Find("Time").GetComponent<Text>().text);
		}
	}
}
