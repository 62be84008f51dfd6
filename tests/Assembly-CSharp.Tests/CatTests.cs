using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cat;
using Rewired;
using RSSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class CatTests
	{
		internal static Player Input => ReInput.players.GetPlayer(0);
		/// <summary>
		/// Looked up on each access, because every boot or respawn can bring a new Cat object.
		/// </summary>
		internal static CatControls Controls => GameObject.Find("Cat").GetComponent<CatControls>();
		internal static CatPartManager Parts => GameObject.Find("Cat").GetComponent<CatPartManager>();
		internal static CatHealth Health => GameObject.Find("Cat").GetComponent<CatHealth>();

		/// <summary>Boots with official room W1R1 (a spawn point at 0,0 and the given items) on a floor, and plays it as the level select does.</summary>
		internal static void Play(RoomSettings.Settings settings, params string[] items)
		{
			// The floor goes first, and BootWithRoom then puts the spawn point ahead of it.
			BootWithRoom(settings, items.Prepend(Floor).ToArray());
			LevelLoadManager.LoadLevel("Official Maps/World 1/Room 1");
			EngineHost.Step(60);
		}

		/// <summary>The game's main shape (item 2) as a floor from x -30 to 30 whose top is at y -0.25.</summary>
		internal static string Floor => Worlds.Item(2, Vector2.zero, "PolyMap.Shape", PlayItemTests.Shape(-30, -1.25f, 30, -1.25f, 30, -0.25f, -30, -0.25f));

		/// <summary>Boots with official room W1R1 holding a spawn point at 0,0 and the items.</summary>
		internal static void BootWithRoom(RoomSettings.Settings settings, string[] items)
		{
			Boot.Prepare();
			// Must match the GUID the world lists for Room 1 below, or the room is not the one the
			// world expects.
			settings.roomGUID = "10000000-0000-4000-8000-000000000001";
			settings.roomName = "Room 1";
			// With no friends given, all three entries default to 0.
			settings.availableFriends ??= new int[3];
			Worlds.World(1, null, "Room 1", "10000000-0000-4000-8000-000000000001");
			Worlds.WriteRoom(Path.Combine(Worlds.WorldFolder(1), "Room 1"), settings, items.Prepend(Worlds.Spawnpoint(Vector2.zero)).ToArray());
			// fresh: false, so the room just written is the one that boots.
			Boot.Start(300, fresh: false);
		}

		/// <summary>
		/// Holds the button for the given frames, then releases and steps again so that the next
		/// press starts from a released button.
		/// </summary>
		internal static void Press(string button, int frames = 3)
		{
			Input.SetButton(button, true);
			EngineHost.Step(frames);
			Input.SetButton(button, false);
			EngineHost.Step(frames);
		}

		internal static void Hit(string tag)
		{
			GameObject hazard = new GameObject("Hazard") { tag = tag };
			// Placed far from the cat at the origin, so only the direct call below counts as a
			// hit.
			hazard.transform.position = new Vector3(100f, 100f);
			// Calls the part's handler directly with a hand-built collision that sets only the
			// collider.
			Parts.Parts[0].GetComponent<CatPart>().OnCollisionEnter2D(new Collision2D { collider = hazard.AddComponent<BoxCollider2D>() });
			Object.Destroy(hazard);
		}

		internal static void Wait(float seconds) => EngineHost.RunSeconds(seconds);

		[Fact]
		public void CatMovesJumpsTurnsLiquidTakesDamageAndRespawnsAtTheCheckpoint()
		{
			// The item at (6,0) is the checkpoint found later, and the respawn is checked against
			// that spot.
			Play(new RoomSettings.Settings { availableFriends = new[] { 1, 1, 1 } }, Worlds.Item(18, new Vector2(6, 0)));
			List<string> log = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) log.Add(m); };
			Assert.Equal(12, Parts.Parts.Count);
			Assert.True(Vector2.Distance(Parts.GetCatCenter(), Vector2.zero) < 1f);

			Input.SetAxis("Move Horizontal", 1f);
			EngineHost.Step(5);
			Assert.All(Parts.PartRigidbodies, rb => Assert.True(rb.velocity.x > 0f));
			Input.SetAxis("Move Horizontal", 0f);

			int jumps = 0;
			Controls.JumpAction += () => jumps++;
			Press("Jump");
			Assert.Equal(1, jumps);
			// A jump sets every part's vertical velocity to exactly 24.
			Assert.All(Parts.PartRigidbodies, rb => Assert.Equal(24f, rb.velocity.y));

			List<int> states = new List<int>();
			Controls.StateSwitchAction += states.Add;
			Input.SetButton("Liquid", true);
			EngineHost.Step(3);
			Assert.Equal(State.Liquid, Controls.CurrentState);
			Assert.Single(Parts.Parts);
			Input.SetButton("Liquid", false);
			EngineHost.Step(3);
			Assert.Equal(State.Normal, Controls.CurrentState);
			Assert.Equal(12, Parts.Parts.Count);
			// Switches are reported as 1 for liquid, then 0 for normal.
			Assert.Equal(new[] { 1, 0 }, states);

			int damage = 0;
			Health.DamageTakenAction += () => damage++;
			Hit("Damage");
			// Health starts at 2 here. One hit leaves 1, and the checkpoint below restores 2.
			Assert.Equal(1, Health.Health);
			Assert.Equal(1, damage);
			Assert.True(Health.Invulnerable);

			GameObject.Find("Checkpoint(Clone)").SendMessage("OnTriggerEnter2D", Parts.Parts[0].GetComponent<Collider2D>());
			Assert.Equal(2, Health.Health);
			Assert.True(Parts.CheckpointPassed);

			GameObject spawnpoint = GameObject.Find("Spawnpoint(Clone)");
			for (int i = 0; i < 3; i++)
			{
				// The 1.5 s waits let each hit's invulnerability wear off, so all three hits count
				// and the cat dies.
				Wait(1.5f);
				Hit("Damage");
			}
			Assert.True(Health.Dying);
			Wait(2f);
			Assert.False(Health.Dying);
			// A respawn replaces the spawn point object.
			Assert.NotSame(spawnpoint, GameObject.Find("Spawnpoint(Clone)"));
			Assert.Equal(2, Health.Health);
			Assert.Equal(12, Parts.Parts.Count);
			// After the checkpoint, the respawn is at the checkpoint, not at the spawn point at
			// the origin.
			Assert.True(Vector2.Distance(Parts.GetCatCenter(), new Vector2(6, 0)) < 1f, $"cat at {Parts.GetCatCenter()}");
			Assert.Empty(log);
		}

		[Fact]
		public void InstantDeathKillsAtFullHealthInvulnerabilityStopsASecondHitAndTheVoidKills()
		{
			Play(new RoomSettings.Settings { hasVoid = true, voidHeight = -20f });
			// Instant Death kills even at full health.
			Hit("Instant Death");
			Assert.True(Health.Dying);
			Wait(2f);
			Assert.False(Health.Dying);
			Assert.Equal(12, Parts.Parts.Count);

			// The second hit in the same frame and the hit 30 frames later fall inside the
			// invulnerability, so only one hit counts.
			Hit("Damage");
			Hit("Damage");
			EngineHost.Step(30);
			Hit("Damage");
			Assert.Equal(1, Health.Health);
			Assert.False(Health.Dying);

			// -25 is below the void height of -20.
			Parts.MoveCat(new Vector3(0f, -25f));
			EngineHost.Step(2);
			Assert.True(Health.Dying);
			Wait(2f);
			// With no checkpoint, the cat returns to the spawn point at the origin.
			Assert.True(Vector2.Distance(Parts.GetCatCenter(), Vector2.zero) < 1f, $"cat at {Parts.GetCatCenter()}");
		}

		[Fact]
		public void SwitchingCyclesTheAllowedCharactersAndSkipsTheOthers()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.SwitchCharacter, availableFriends = new[] { 1, 1, 1 } });
			List<Characters> switched = new List<Characters>();
			Controls.characterSwitcher.CharacterSwitchedAction += (from, to) => switched.Add(to);
			// Four presses cycle Green, Blue, Red and back to Default.
			for (int i = 0; i < 4; i++) Press("Action");
			Assert.Equal(new[] { Characters.Green, Characters.Blue, Characters.Red, Characters.Default }, switched);

			// With the second entry 0, Green is skipped: the cycle goes straight to Blue, and the
			// direct Green button does nothing.
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.SwitchCharacter, availableFriends = new[] { 1, 0, 1 } });
			Press("Action");
			Assert.Equal(Characters.Blue, Controls.characterSwitcher.currentCharacter);
			Press("Switch To Green");
			Assert.Equal(Characters.Blue, Controls.characterSwitcher.currentCharacter);
		}
	}
}
