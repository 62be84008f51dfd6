/*
 * Drives hazard items in official World 1 Room 1, booted through CatTests and loaded as the level
 * select does. Touch stands in for the physics engine's contact messages, so a test picks the
 * exact frame at which a hazard meets the cat's head collider. EngineHost.Step and RunSeconds
 * advance frames or simulated seconds between checks. The asserts imply that the cat starts with
 * two health. Play gives each test a fresh Errors list, and most tests end by asserting that it is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using Cat;
using PolyMap;
using RSSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class HazardTests
	{
		/// <summary>
		/// Play replaces this list on every call. Each log listener captures its own local list, so
		/// a listener left over from an earlier Play keeps writing to that earlier list and not to
		/// the current one.
		/// </summary>
		internal static List<string> Errors = new List<string>();

		/// <summary>Official W1R1 with a spawn point at 0,0 and the items, played as the level select does; records the errors logged.</summary>
		internal static void Play(RoomSettings.Settings settings, params string[] items)
		{
			// The listener is attached after booting, so errors logged during BootWithRoom are not
			// recorded.
			CatTests.BootWithRoom(settings, items);
			List<string> errors = Errors = new List<string>();
			// Only errors and exceptions are kept, each with its stack trace appended.
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(m + "\n" + s); };
			RoomSettings.CurrentRoomSettings = settings;
			LevelLoadManager.LoadLevel("Official Maps/World 1/Room 1");
			EngineHost.Step(2);
		}

		/// <summary>
		/// This head collider is the cat side of every Touch.
		/// </summary>
		internal static Collider2D CatCollider => CatTests.Parts.Head.GetComponent<Collider2D>();
		/// <summary>
		/// Single throws when the room holds zero items or more than one item with this id, so each
		/// test places any id at most once.
		/// </summary>
		internal static T Placed<T>(int id) where T : Component => ItemManager.Items.Single(i => i.data.id == id).GetComponentInChildren<T>();

		/// <summary>What the physics engine sends when two colliders meet: the message to each collider's object and its rigidbody's.</summary>
		internal static void Touch(Collider2D a, Collider2D b, bool trigger)
		{
			// Sends the message both ways. Each one goes to the collider's GameObject and to its
			// rigidbody's GameObject. Where(g => g) uses Unity's bool conversion to drop a missing
			// or destroyed rigidbody object, and Distinct stops a double send when collider and
			// rigidbody share one object. A collision passes a Collision2D with only its collider
			// set.
			foreach ((Collider2D self, Collider2D other) in new[] { (a, b), (b, a) })
				foreach (GameObject g in new[] { self.gameObject, self.attachedRigidbody?.gameObject }.Where(g => g).Distinct())
					g.SendMessage(trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger ? other : new Collision2D { collider = other }, SendMessageOptions.DontRequireReceiver);
		}

		[Fact]
		public void FireAndLaserEachTakeOneHealth()
		{
			// The laser (id 30) stands six units to the right, and a one-shot fire dispenser sits
			// four units below the cat.
			Play(new RoomSettings.Settings(), Worlds.Item(30, new Vector2(6, 0)),
				Worlds.Item(33, new Vector2(0, -4), "FireDispenser", new { spawnCooldown = 4f, spawnAmount = 20f, rotation = 0f, continuous = false }));
			int damage = 0, laserHits = 0;
			CatTests.Health.DamageTakenAction += () => damage++;
			LaserHit.PlayerHitAction = () => laserHits++;
			Assert.Empty(Object.FindObjectsOfType<FireObject>());
			EngineHost.Step(4);
			Assert.NotEmpty(Object.FindObjectsOfType<FireObject>());
			EngineHost.RunSeconds(0.5f);
			// Within 0.5 s of the first fire objects, one fire hit has brought health from 2 to 1
			// and raised DamageTakenAction once.
			Assert.Equal((1, 1), (CatTests.Health.Health, damage));

			EdgeCollider2D beam = Placed<Laser>(30).GetComponentInChildren<EdgeCollider2D>();
			// Steps until the fire hit's invulnerability has worn off and the beam collider is on,
			// so the laser hit is not swallowed. The cap of 300 frames ends the loop, and the
			// assert after it catches a beam that never turned on.
			for (int i = 0; i < 300 && (CatTests.Health.Invulnerable || !beam.enabled); i++) EngineHost.Step();
			Assert.True(beam.enabled);
			Touch(beam, CatCollider, true);
			// The laser takes the last point of health and raises PlayerHitAction exactly once.
			Assert.Equal((0, 2, 1), (CatTests.Health.Health, damage, laserHits));
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void BoilerAbsorbsTheCatLaunchesItOnActionAndReleasesItOnJump()
		{
			Play(new RoomSettings.Settings(), Worlds.Item(34, new Vector2(3, 0), "Boiler", new { rotation = 0f, force = 35f }));
			Boiler boiler = Placed<Boiler>(34);
			List<float> left = new List<float>();
			Boiler.PlayerLeftAction = left.Add;
			// Two rounds: Action launches the cat upward at the boiler's force of 35, while Jump
			// releases it with zero velocity.
			foreach ((string button, float force) in new[] { ("Action", 35f), ("Jump", 0f) })
			{
				EngineHost.RunSeconds(1.5f);
				Touch(boiler.GetComponent<BoxCollider2D>(), CatCollider, false);
				EngineHost.Step(10);
				Assert.True(boiler.IsPlayerInside);
				// Unity's bool conversion makes this pass when the head is null or destroyed, so
				// the cat's parts are gone while it is inside.
				Assert.False(CatTests.Parts.Head);
				EngineHost.RunSeconds(0.5f);
				CatTests.Press(button, 1);
				EngineHost.Step(2);
				Assert.False(boiler.IsPlayerInside);
				Vector3 cat = CatTests.Parts.GetCatCenter();
				// On leaving, the cat's centre is within one unit of the boiler's x of 3 and
				// between 2 and 4 units up.
				Assert.True(Mathf.Abs(cat.x - 3) < 1 && cat.y > 2 && cat.y < 4, $"cat at {cat}");
				Assert.All(CatTests.Parts.PartRigidbodies, rb => Assert.Equal(new Vector2(0, force), rb.velocity));
				// Each exit reports one float to PlayerLeftAction, in the range 0.5 to 0.7; the
				// count after the loop checks that both exits did.
				Assert.InRange(left.Last(), 0.5f, 0.7f);
			}
			Assert.Equal(2, left.Count);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void ExplosionLavaDropBeamAndSpikeEachHurtTheCat()
		{
			// The beam emitter's Spinner has speed 0, so the beam keeps its 180° direction. The
			// throwable item's empty data string is set explicitly.
			Play(new RoomSettings.Settings(), Worlds.Item(38, new Vector2(-2, 1), "ThrowableItem", new { transformItemDataString = "" }), Worlds.Item(31, new Vector2(-6, 4)),
				Worlds.Item(35, new Vector2(-3, 3), "BeamEmitter", new { rotation = 180f }, "Spinner", new { zRotationSpeed = 0f }), Worlds.Item(32, new Vector2(-4, -2)));
			int damage = 0;
			float start = Time.time;
			CatTests.Health.DamageTakenAction += () => damage++;
			foreach ((float at, System.Func<Collider2D> hazard) in new (float, System.Func<Collider2D>)[] {
				(2.7f, () => Object.FindObjectsOfType<Explosion>().Single().GetComponent<Collider2D>()),
				(5.2f, () => Object.FindObjectsOfType<LavaFallDrop>().First().GetComponent<Collider2D>()),
				(6.5f, () => Placed<BeamEmitter>(35).GetComponentInChildren<EdgeCollider2D>()),
				(7.8f, () => Placed<JumpingSpike>(32).GetComponent<Collider2D>()) })
			{
				// Each hazard is reached at its offset from the start, whatever time earlier
				// rounds used. For example, if a round ends at start + 2.75 s, the next one waits
				// 5.2 − 2.75 = 2.45 s.
				EngineHost.RunSeconds(start + at - Time.time);
				Collider2D collider = hazard();
				// Trigger colliders get OnTriggerEnter2D, and solid ones get OnCollisionEnter2D.
				Touch(collider, CatCollider, collider.isTrigger);
				// Refilling after each hit keeps an earlier hit from leaving the cat at zero
				// before the next hazard.
				CatTests.Health.RefillHealth();
			}
			Assert.Equal(4, damage);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void DispensedProjectileHittingTheCatRaisesItsActionAndGoesBackToThePool()
		{
			Play(new RoomSettings.Settings(), Worlds.Item(36, new Vector2(3, 0), "RoomEditorLib.ProjectileDispenser", new { projectileType = 0, rotation = 90f }));
			List<string> hits = new List<string>();
			Projectile.HitPlayerAction = hits.Add;
			// No projectile exists at 1.9 s, and exactly one exists by 2.3 s.
			EngineHost.RunSeconds(1.9f);
			Assert.Empty(Object.FindObjectsOfType<Projectile>());
			EngineHost.RunSeconds(0.4f);
			Projectile projectile = Object.FindObjectsOfType<Projectile>().Single();
			Touch(projectile.GetComponent<Collider2D>(), CatCollider, false);
			// HitPlayerAction gets the projectile object's name, and the hit costs one health.
			Assert.Equal(new[] { "Projectile(Clone)" }, hits);
			Assert.Equal(1, CatTests.Health.Health);
			EngineHost.Step(15);
			// The projectile object still exists but is inactive within 15 frames, which is how it
			// sits back in the pool.
			Assert.False(projectile.gameObject.activeSelf);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void EnemyHurtsTheCatAndAHitOnItsWeakPointDestroysIt()
		{
			Play(new RoomSettings.Settings(), Worlds.Item(39, new Vector2(4, 0)));
			Enemy.EnemyGeneral enemy = Placed<Enemy.EnemyGeneral>(39);
			Touch(enemy.GetComponent<BoxCollider2D>(), CatCollider, false);
			Assert.Equal(1, CatTests.Health.Health);
			// A trigger touch on the weak point costs no health. The enemy still exists after 6 s
			// and is gone by 7.5 s.
			Touch(enemy.GetComponentInChildren<Enemy.EnemyWeakPoint>().GetComponent<Collider2D>(), CatCollider, true);
			EngineHost.RunSeconds(6f);
			Assert.True(enemy);
			EngineHost.RunSeconds(1.5f);
			Assert.False(enemy);
			Assert.Equal(1, CatTests.Health.Health);
		}

		[Fact]
		public void FireMeltsTheCatsIceBlock()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Ice });
			// Holding "Liquid" with the Ice ability creates the cat's ice block within 20 frames.
			CatTests.Input.SetButton("Liquid", true);
			EngineHost.Step(20);
			GameObject ice = CatTests.Controls.GetActiveCatIce();
			float size = ice.transform.localScale.x;
			GameObject fire = ObjectPools.GetGameObjectFromPool("Fire Object", ice.transform.position + Vector3.down * 2);
			EngineHost.Step(12);
			Assert.False(fire.activeSelf);
			// Six frames of melting at 0.3 scale per second shrink the block. At a frame time of
			// 1/60 s that is 6 × 0.3 / 60 = 0.03 off the x scale.
			Assert.Equal(size - 6 * 0.3f * EngineHost.FrameTime, ice.transform.localScale.x, 4);
			Assert.Equal(2, CatTests.Health.Health);
			Assert.Equal("", string.Join("\n", Errors));
		}
	}
}
