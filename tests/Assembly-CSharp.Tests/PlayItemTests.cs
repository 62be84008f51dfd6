/*
 * Loads a one-room level built from serialized items and checks how platforms, buttons, tracks,
 * orbits, falling blocks, jump pads, spores and breakable crates behave in play. Play writes the
 * room, loads it and returns a list that keeps collecting logged errors, which each test expects
 * to stay empty. Shape turns flat coordinate lists into PolyMap shape JSON. CatHit fakes a
 * collision from a cat part on a chosen layer, and each test delivers it with SendMessage. Timings
 * are checked as ranges after RunSeconds, which keeps them tolerant of frame rounding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PolyMap;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class PlayItemTests
	{
		/// <summary>
		/// The spawnpoint at (-20, 0) is always the first item in the room and the given items
		/// follow in order. Room settings are reset before loading. The log handler stays
		/// subscribed, so the returned list keeps filling while the test runs, and each entry is
		/// the message followed by its stack trace.
		/// </summary>
		internal static List<string> Play(params string[] items)
		{
			Boot.Prepare();
			Worlds.World(1, null, "Room 1", "10000000-0000-4000-8000-000000000001");
			Worlds.Room(1, 1, "10000000-0000-4000-8000-000000000001", new[] { Worlds.Spawnpoint(new Vector2(-20, 0)) }.Concat(items).ToArray());
			Boot.Start(300, fresh: false);
			RSSystem.RoomSettings.CurrentRoomSettings = new RSSystem.RoomSettings.Settings();
			List<string> log = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) log.Add(m + s); };
			LevelLoadManager.LoadLevel("Official Maps/World 1/Room 1");
			EngineHost.Step(2);
			return log;
		}

		/// <summary>
		/// Reads the floats as x, y pairs: Shape(0, -6, 8, -6) gives the points (0, -6) and (8,
		/// -6). An odd trailing value is dropped by the integer division. Invariant formatting
		/// keeps '.' as the decimal separator on any culture.
		/// </summary>
		internal static string Shape(params float[] xy) =>
			"{\"pointData\":[" + string.Join(",", Enumerable.Range(0, xy.Length / 2).Select(i => FormattableString.Invariant($"{{\"position\":{{\"x\":{xy[2 * i]},\"y\":{xy[2 * i + 1]}}},\"curved\":false}}"))) + "]}";

		internal static Item Find(string guid) => ItemManager.GetItemWithGUID(guid);

		/// <summary>
		/// The part is tagged Player and placed far off at (-500, -500) so that it touches nothing
		/// by itself. Only the layer changes which collisions count: layers 8, 10 and 14 act as the
		/// cat in these tests, while layer 0 does not.
		/// </summary>
		internal static Collision2D CatHit(int layer = 8)
		{
			GameObject part = new GameObject("Cat Part 0") { tag = "Player", layer = layer };
			part.transform.position = new Vector3(-500, -500, 0);
			return new Collision2D { collider = part.AddComponent<CircleCollider2D>() };
		}

		[Fact]
		public void PlatformsToggleButtonsSwapAndTractsCarryItemsInPlay()
		{
			// The serialized alternative item, preceded by a newline, is what the button shows
			// while pressed. Its own position (10, 3) is not where it ends up.
			string alternative = "\n" + Worlds.Item("platform-b-pressed", 24, new Vector2(10, 3));
			List<string> log = Play(
				Worlds.Item("toggle", 1, Vector2.zero, "PolyMap.Shape", Shape(0, 0, 0, 4, 4, 4, 4, 0), "TogglePlatform", new { active = true, frequency = 1f }),
				Worlds.Item("platform-b", 20, new Vector2(10, 0), "TogglePlatform", new { active = false }),
				Worlds.Item("button", 23, new Vector2(6, 0), "InteractableButton", new { catActivated = true, connectedItemGUID = "platform-b", activeItemAsString = alternative }),
				Worlds.Item("tract", 25, Vector2.zero, "PolyMap.Shape", Shape(0, -6, 8, -6), "MovingItemLine", new { moveableItemGUID = "rider", movementSpeed = 4f, pingPong = true }),
				Worlds.Item("rider", 24, new Vector2(0, -6)));
			Shape toggle = Find("toggle").GetComponent<Shape>();
			Assert.NotEmpty(toggle.RepeatingObjects);
			Assert.All(toggle.RepeatingObjects, o => Assert.Equal(Vector3.one, o.transform.localScale));

			Item button = Find("button");
			button.SendMessage("OnCollisionEnter2D", CatHit());
			// With frequency 1, the toggle platform's blocks are hidden after 1.1 s. The button's
			// target platform-b is switched off and replaced by the pressed item at its position
			// (10, 0), and the button has sunk one unit.
			EngineHost.RunSeconds(1.1f);

			Assert.All(toggle.RepeatingObjects, o => Assert.Equal(Vector3.zero, o.transform.localScale));
			Assert.False(Find("platform-b").gameObject.activeSelf);
			Item pressed = button.GetComponent<InteractableButton>().activeItem;
			Assert.True(pressed.gameObject.activeSelf);
			Assert.Equal(24, pressed.data.id);
			Assert.Equal(new Vector3(10, 0, 0), pressed.transform.position);
			Assert.Equal(new Vector3(6, -1, 0), button.transform.position);
			float x = Find("rider").transform.position.x;
			// At speed 4 the rider has gone about 4.4 of the 8 units after 1.1 s, so it has not
			// yet reached the end where ping-pong would turn it.
			Assert.InRange(x, 3.5f, 5f);
			Assert.Equal(-6f, Find("rider").transform.position.y);
			Assert.Empty(log);
		}
	

		[Fact]
		public void TurboTogglesEightTimesFasterInvertedStartsHiddenAndHitPlatformsReturnAfterTheirTime()
		{
			List<string> log = Play(
				Worlds.Item("plain", 20, new Vector2(0, 0), "TogglePlatform", new { active = true, frequency = 2f }),
				Worlds.Item("turbo", 20, new Vector2(5, 0), "TogglePlatform", new { active = true, frequency = 2f, turbo = true }),
				Worlds.Item("inverted", 20, new Vector2(10, 0), "TogglePlatform", new { active = true, frequency = 2f, inverted = true }),
				Worlds.Item("hit", 20, new Vector2(15, 0), "TogglePlatform", new { active = true, onCollision = true, onCollisionHiddenTime = 5 }));
			Transform plain = Find("plain").transform, turbo = Find("turbo").transform, inverted = Find("inverted").transform;
			// With frequency 2, turbo toggles eight times as fast, every 0.25 s. At 0.4 s it is in
			// its second phase (hidden) and at 0.6 s in its third (visible). The plain platform
			// turns hidden by 2.1 s, and the inverted one runs the opposite way.
			EngineHost.RunSeconds(0.4f);
			Assert.Equal(Vector3.zero, inverted.localScale);
			Assert.Equal(Vector3.one, plain.localScale);
			Assert.Equal(Vector3.zero, turbo.localScale);
			EngineHost.RunSeconds(0.2f);
			Assert.Equal(Vector3.one, turbo.localScale);
			EngineHost.RunSeconds(1.5f);
			Assert.Equal(Vector3.zero, plain.localScale);
			Assert.Equal(Vector3.one, inverted.localScale);

			Transform hit = Find("hit").transform;
			// A layer 0 hit leaves the platform in place, while a layer 14 hit hides it. It comes
			// back between 0.4 and 0.9 s after that hit.
			hit.SendMessage("OnCollisionEnter2D", CatHit(0));
			EngineHost.RunSeconds(0.4f);
			Assert.Equal(Vector3.one, hit.localScale);
			hit.SendMessage("OnCollisionEnter2D", CatHit(14));
			EngineHost.RunSeconds(0.4f);
			Assert.Equal(Vector3.zero, hit.localScale);
			EngineHost.RunSeconds(0.5f);
			Assert.Equal(Vector3.one, hit.localScale);
			Assert.Empty(log);
		}

		[Fact]
		public void TimedButtonsResetAndOnlyTheCatPressesCatButtons()
		{
			List<string> log = Play(
				Worlds.Item("platform", 1, Vector2.zero, "PolyMap.Shape", Shape(8, 0, 8, 4, 12, 4, 12, 0), "TogglePlatform", new { active = true, onCollision = true }),
				Worlds.Item("button", 23, new Vector2(6, 0), "InteractableButton", new { catActivated = true, hasTimer = true, timeUntilUnpress = 10,
					connectedItemGUID = "platform", activeItemAsString = "\n" + Worlds.Item("alt", 24, Vector2.zero) }));
			InteractableButton button = Find("button").GetComponent<InteractableButton>();
			// A layer 0 collision does not press the cat button, but a layer 10 collision does.
			// The timer then releases it between 0.5 and 1.3 s later, bringing the platform back,
			// hiding the alternative item and raising the button from y = -1 to 0.
			button.SendMessage("OnCollisionEnter2D", CatHit(0));
			EngineHost.Step(20);
			Assert.True(Find("platform").gameObject.activeSelf);
			button.SendMessage("OnCollisionEnter2D", CatHit(10));
			EngineHost.RunSeconds(0.5f);
			Assert.False(Find("platform").gameObject.activeSelf);
			Assert.Equal(new Vector3(6, -1, 0), button.transform.position);
			EngineHost.RunSeconds(0.8f);
			Assert.True(Find("platform").gameObject.activeSelf);
			Assert.False(button.activeItem.gameObject.activeSelf);
			Assert.Equal(new Vector3(6, 0, 0), button.transform.position);

			List<GameObject> blocks = Find("platform").GetComponent<Shape>().RepeatingObjects;
			// A hit on child 1 of the first block hides every block of the onCollision platform,
			// not only the block that was hit.
			blocks[0].transform.GetChild(1).SendMessage("OnCollisionEnter2D", CatHit());
			EngineHost.RunSeconds(0.5f);
			Assert.All(blocks, b => Assert.Equal(Vector3.zero, b.transform.localScale));
			Assert.Empty(log);
		}

		[Fact]
		public void PingPongTractsTurnBackAtTheEndOthersStartOver()
		{
			List<string> log = Play(
				Worlds.Item("pingpong", 25, Vector2.zero, "PolyMap.Shape", Shape(0, 0, 8, 0), "MovingItemLine", new { moveableItemGUID = "a", movementSpeed = 8f, pingPong = true }),
				Worlds.Item("a", 24, Vector2.zero),
				Worlds.Item("loop", 25, Vector2.zero, "PolyMap.Shape", Shape(0, 5, 8, 5), "MovingItemLine", new { moveableItemGUID = "b", movementSpeed = 8f, pingPong = false }),
				Worlds.Item("b", 24, new Vector2(0, 5)));
			Transform a = Find("a").transform, b = Find("b").transform;
			// At speed 8 on an 8-unit line both riders are near x = 4 after 0.5 s. By 1.25 s they
			// have covered 10 units: the ping-pong rider reached x = 8 and turned back to about 6,
			// while the looping one started over and is near 2.
			EngineHost.RunSeconds(0.5f);
			Assert.InRange(a.position.x, 3f, 5f);
			Assert.InRange(b.position.x, 3f, 5f);
			EngineHost.RunSeconds(0.75f);
			Assert.InRange(a.position.x, 5f, 7f);
			Assert.InRange(b.position.x, 1f, 3f);
			Assert.Equal(5f, b.position.y);
			Assert.Empty(log);
		}
	

		[Fact]
		public void OrbitsCircleBlocksFallTheirWayHiddenPlatformsDropTheirCollidersAndPadsLaunchTheCatThenCoolDown()
		{
			List<string> log = Play(
				Worlds.Item("orbit", 26, Vector2.zero, "ItemOrbit", new { orbitingItemGUIDs = new[] { "moon" }, speed = 40f }),
				Worlds.Item("moon", 24, new Vector2(5, 0)),
				Worlds.Item("down", 21, new Vector2(100, 100), "FallingBlock", new { fallingDirection = 0 }),
				Worlds.Item("up", 21, new Vector2(120, 100), "FallingBlock", new { fallingDirection = 1, turbo = true }),
				Worlds.Item("hidden", 22, Vector2.zero, "PolyMap.Shape", Shape(0, 20, 0, 24, 4, 24, 4, 20), "HiddenPlatform", new { hidden = true }),
				Worlds.Item("pad", 24, new Vector2(-50, 0), "Jumper", new { jumpForce = 30f }));
			EngineHost.RunSeconds(1f);
			Cat.CatPartManager cat = GameObject.Find("Cat").GetComponent<Cat.CatPartManager>();
			// The pad is put half a unit under the cat's head, and one frame later every part
			// moves up at the jumpForce of 30. With the velocities zeroed, the pad does nothing
			// for 10 frames as it cools down, then launches again within 0.4 s.
			Find("pad").transform.position = cat.Head.transform.position - new Vector3(0, 0.5f, 0);
			EngineHost.Step(1);
			Assert.All(cat.PartRigidbodies, rb => Assert.Equal(30f, rb.velocity.y));
			cat.PartRigidbodies.ForEach(rb => rb.velocity = Vector2.zero);
			EngineHost.Step(10);
			Assert.All(cat.PartRigidbodies, rb => Assert.Equal(0f, rb.velocity.y));
			EngineHost.RunSeconds(0.4f);
			Assert.All(cat.PartRigidbodies, rb => Assert.Equal(30f, rb.velocity.y));
			Vector3 moon = Find("moon").transform.position;
			// The moon keeps its 5-unit distance from the orbit centre at the origin while it
			// moves.
			Assert.Equal(5f, moon.magnitude, 3);
			Assert.InRange(moon.y, 3.5f, 5f);
			// The turbo block falls upward five times as fast as the plain one: 5 × 28.5 = 142.5.
			Assert.Equal(new Vector2(0, -28.5f), Find("down").GetComponent<Rigidbody2D>().velocity);
			Assert.Equal(new Vector2(0, 142.5f), Find("up").GetComponent<Rigidbody2D>().velocity);
			Assert.False(Find("hidden").GetComponent<PolygonCollider2D>().enabled);
			Assert.False(Find("hidden").GetComponent<MeshRenderer>().enabled);
			Assert.Empty(log);
		}

		[Fact]
		public void AnOrbitCirclesTheItemsItFindsAndAgainAfterBeingSwitchedOffAndOn()
		{
			// One orbiting guid has no matching item. The log must still stay empty, and the
			// existing moon keeps circling, even after the orbit is switched off and on again.
			List<string> log = Play(
				Worlds.Item("orbit", 26, Vector2.zero, "ItemOrbit", new { orbitingItemGUIDs = new[] { "moon", "gone" }, speed = 40f }),
				Worlds.Item("moon", 24, new Vector2(5, 0)));
			EngineHost.RunSeconds(1f);
			Assert.InRange(Find("moon").transform.position.y, 3.5f, 5f);
			Find("orbit").gameObject.SetActive(false);
			EngineHost.Step(1);
			Find("orbit").gameObject.SetActive(true);
			Vector3 before = Find("moon").transform.position;
			EngineHost.RunSeconds(0.5f);
			Assert.InRange(Vector3.Distance(before, Find("moon").transform.position), 0.5f, 10f);
			Assert.Empty(log);
		}

		[Fact]
		public void SporesWakeBesideTheCatAndHurtItBreakableItemsBreakOnlyUnderAHardCatHit()
		{
			HazardTests.Play(new RSSystem.RoomSettings.Settings(), Worlds.Item("spore", 17, new Vector2(3, 2)), Worlds.Item("far", 17, new Vector2(60, 2)),
				Worlds.Item("crate", 16, new Vector2(-4, 0)));
			Rigidbody2D spore = Find("spore").GetComponent<Rigidbody2D>();
			EngineHost.RunSeconds(0.5f);
			// The spore beside the cat starts moving toward it, since the dot product with the
			// direction to the cat is positive. The spore at x = 60 stays still.
			Assert.True(Vector2.Dot(spore.velocity, CatTests.Parts.GetCatCenter() - spore.transform.position) > 0);
			Assert.Equal(Vector2.zero, Find("far").GetComponent<Rigidbody2D>().velocity);
			// Touching the spore's second circle collider costs the cat one point of health,
			// destroys the spore and spawns an explosion.
			HazardTests.Touch(spore.GetComponents<CircleCollider2D>()[1], HazardTests.CatCollider, true);
			EngineHost.Step(1);
			Assert.Equal(1, CatTests.Health.Health);
			Assert.False(spore);
			Assert.NotNull(GameObject.Find("Spore Explosion(Clone)"));
			Assert.Equal("", string.Join("\n", HazardTests.Errors));

			Transform crate = Find("crate").transform;
			// A cat hit at 5 units/s and a non-cat hit at 20 both leave the crate whole, while a
			// cat hit at 6 breaks it. It then shrinks to about half size by 2.5 s and is destroyed
			// between 4.8 and 5.1 s.
			crate.SendMessage("OnCollisionEnter2D", new Collision2D { collider = HazardTests.CatCollider, relativeVelocity = new Vector2(0, -5) });
			crate.SendMessage("OnCollisionEnter2D", new Collision2D { collider = Find("far").GetComponent<Collider2D>(), relativeVelocity = new Vector2(0, -20) });
			EngineHost.Step(1);
			Assert.Equal(Vector3.one, crate.localScale);
			crate.SendMessage("OnCollisionEnter2D", new Collision2D { collider = HazardTests.CatCollider, relativeVelocity = new Vector2(0, -6) });
			EngineHost.Step(1);
			EngineHost.RunSeconds(2.5f);
			Assert.InRange(crate.localScale.x, 0.4f, 0.6f);
			EngineHost.RunSeconds(2.3f);
			Assert.True(crate);
			EngineHost.RunSeconds(0.3f);
			Assert.False(crate);
			// Here the only errors allowed are those that start with "Can't remove".
			Assert.All(HazardTests.Errors, e => Assert.StartsWith("Can't remove", e));
		}
	}
}
