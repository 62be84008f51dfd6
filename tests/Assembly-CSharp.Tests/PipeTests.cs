/*
 * Plays rooms that hold pipes, hookshot targets and throwable items, then drives them through the
 * cat or direct calls. Pipe items are built from a list of straight points. The tests find the
 * entry or exit end point and fake a trigger touch with the cat's or an enemy's collider, then run
 * the engine for a travel time worked out from the path length and the speed of 28. Most tests end
 * by checking that the shared error log stays empty.
 */
using System.Linq;
using Cat;
using PipeSystem;
using PolyMap;
using RSSystem;
using UnityEngine;
using Xunit;
using static Tests.HazardTests;

namespace Tests
{
	public class PipeTests
	{
		/// <summary>
		/// Builds item 40 at the origin whose Shape uses the given points, with no curves, and
		/// whose Pipe has speed 28, autoPipe on and flash off. Only oneTime varies.
		/// </summary>
		static string PipeItem(bool oneTime, params Vector2[] points) => Worlds.Item(40, Vector2.zero,
			"PolyMap.Shape", new { pointData = points.Select(p => new { position = new { p.x, p.y }, curved = false }) },
			"PipeSystem.Pipe", new { speed = 28f, oneTime, autoPipe = true, flashCooldown = 1f, flash = false });

		/// <summary>
		/// Single throws unless exactly one end point has the requested End flag, so each room here
		/// holds a single pipe.
		/// </summary>
		static Collider2D End(bool exit) => Object.FindObjectsOfType<PipeEndPoint>().Single(e => e.End == exit).GetComponent<Collider2D>();

		/// <summary>
		/// Switches the cat to liquid form, places it next to the end point, then fakes the trigger
		/// contact that starts the ride.
		/// </summary>
		static void EnterLiquid(Vector2 at, bool exit)
		{
			CatTests.Press("Liquid", 1);
			CatTests.Parts.MoveCat(at);
			Touch(End(exit), CatCollider, false);
		}

		[Fact]
		public void LiquidCatGoesThroughAThreePointPipeAndComesOutInControl()
		{
			Play(new RoomSettings.Settings(), PipeItem(false, new Vector2(2, 0), new Vector2(6, 0), new Vector2(6, 4)));
			EngineHost.Step(10);
			EnterLiquid(new Vector2(1.5f, 0), false);
			Assert.True(Pipe.catInPipe);
			// The route is 4 + 4 = 8 units of pipe plus 2 at each end, 12 in all. At 28 units per
			// second that is about 0.43 s, rounded up to whole frames. Six frames short of that
			// the cat is still inside and only its pipe representation is shown. Ten frames later
			// it has left.
			int frames = Mathf.CeilToInt((2 + 4 + 4 + 2) / 28f / EngineHost.FrameTime);
			EngineHost.Step(frames - 6);
			Assert.True(Pipe.catInPipe);
			Assert.False(CatTests.Parts.Head);
			Assert.True(GameObject.Find("Pipe Cat Representation(Clone)"));
			EngineHost.Step(10);
			Assert.False(Pipe.catInPipe);
			// The cat comes out 2.5 above the last point (6, 4) and has its controls back.
			Assert.True(Vector2.Distance(CatTests.Parts.GetCatCenter(), new Vector2(6, 6.5f)) < 1f, $"cat at {CatTests.Parts.GetCatCenter()}");
			Assert.True(CatTests.Controls.AllowControl);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void ACatInAPipeThatIsSwitchedOffComesOut()
		{
			// The pipe is 28 units long, so 0.3 s of travel (about 8.4 units) leaves the cat
			// inside when the pipe object is switched off. The cat's head must be back within 5
			// frames.
			Play(new RoomSettings.Settings(), PipeItem(false, new Vector2(2, 0), new Vector2(30, 0)));
			EngineHost.Step(10);
			EnterLiquid(new Vector2(1.5f, 0), false);
			EngineHost.RunSeconds(0.3f);
			Assert.True(Pipe.catInPipe);
			Placed<Pipe>(40).gameObject.SetActive(false);
			EngineHost.Step(5);
			Assert.True(CatTests.Parts.Head);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void OneTimePipeCantBeEnteredAgain()
		{
			Play(new RoomSettings.Settings(), PipeItem(true, new Vector2(2, 0), new Vector2(6, 0)));
			EngineHost.Step(10);
			EnterLiquid(new Vector2(1.5f, 0), false);
			// The 4-unit one-time pipe has long been passed after 1.5 s. Touching its exit end
			// afterwards no longer takes the cat in.
			EngineHost.RunSeconds(1.5f);
			Assert.False(Pipe.catInPipe);
			Touch(End(true), CatCollider, false);
			EngineHost.Step(2);
			Assert.False(Pipe.catInPipe);
			Assert.True(CatTests.Parts.Head);
		}

		[Fact]
		public void PipeEnemyRidesThePipeOnItsOwnAtFourFifthsSpeed()
		{
			Play(new RoomSettings.Settings(), PipeItem(false, new Vector2(2, 0), new Vector2(8, 0)), Worlds.Item(46, new Vector2(1, 0)));
			EngineHost.Step(10);
			PipeEnemy enemy = Placed<PipeEnemy>(46);
			Touch(End(false), enemy.GetComponent<Collider2D>(), false);
			// The enemy runs at four fifths of 28: the 2-unit lead-in plus 6 units of pipe at 0.8
			// gives 2 + 7.5 = 9.5 units, about 0.34 s. At that point it is near the far end. After
			// 0.2 s more it stands 2 units past the end at (10, 0) and the pipe no longer tracks
			// it.
			EngineHost.RunSeconds((2 + 6 / 0.8f) / 28f);
			Assert.InRange(enemy.transform.position.x, 7f, 8.1f);
			EngineHost.RunSeconds(0.2f);
			Assert.Equal(new Vector2(10, 0), (Vector2)enemy.transform.position);
			Assert.Null(Object.FindObjectsOfType<Pipe>().Single().GetPipeObjectOfGameObject(enemy.gameObject));
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void PipeFlashAndHazardsTouchingTheCatInsideHurtIt()
		{
			// Unlike PipeItem, this pipe has autoPipe off and flash on, with a flash cooldown of
			// 1.
			Play(new RoomSettings.Settings(), Worlds.Item(40, Vector2.zero,
				"PolyMap.Shape", new { pointData = new[] { new { position = new { x = 2f, y = 0f }, curved = false }, new { position = new { x = 8f, y = 0f }, curved = false } } },
				"PipeSystem.Pipe", new { speed = 28f, oneTime = false, autoPipe = false, flashCooldown = 1f, flash = true }));
			int flashes = 0, touches = 0;
			Pipe.flashHurtCatAction = () => flashes++;
			PipeCatRepresentation.damageTakenAction = () => touches++;
			EngineHost.Step(10);
			EnterLiquid(new Vector2(1.5f, 0), false);
			EngineHost.RunSeconds(0.6f);
			// Within 0.6 s one flash has hurt the cat, leaving it at health 1. After the further
			// 1.1 s a collider tagged Damage touches the pipe representation and takes the last
			// point, yet the cat stays in the pipe.
			Assert.Equal((1, 1), (flashes, CatTests.Health.Health));
			EngineHost.RunSeconds(1.1f);
			GameObject spike = new GameObject("Spike") { tag = "Damage" };
			Touch(GameObject.Find("Pipe Cat Representation(Clone)").GetComponent<Collider2D>(), spike.AddComponent<BoxCollider2D>(), true);
			Assert.Equal((1, 0), (touches, CatTests.Health.Health));
			Assert.True(Pipe.catInPipe);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void HookshotOnABlockTargetPullsTheLinesBlockTowardsTheCat()
		{
			// With movingItemType 1 and positionFloat 1, the line places a block, item 56, at its
			// far point (9, 0.5). The hookshot pulls it back to within half a unit of the near
			// point at x = 3.
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Hookshot }, Worlds.Item(43, Vector2.zero,
				"PolyMap.Shape", new { pointData = new[] { new { position = new { x = 3f, y = 0.5f }, curved = false }, new { position = new { x = 9f, y = 0.5f }, curved = false } } },
				"HookshotItemLine", new { movingItemType = 1, positionFloat = 1f }));
			EngineHost.Step(10);
			GameObject block = Placed<HookshotItemLine>(43).currentHookshotItem;
			Assert.Equal((56, new Vector2(9, 0.5f)), (block.GetComponent<Item>().data.id, (Vector2)block.transform.position));
			CatTests.Press("Action", 1);
			EngineHost.Step(30);
			Assert.InRange(block.transform.position.x, 3f, 3.5f);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void HookshotPullsTheCatToAHookshotWallsDashTargetWhichReturnsAfterItsTimeout()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Hookshot }, Worlds.Item(42, Vector2.zero,
				"PolyMap.Shape", new { pointData = new[] { new { position = new { x = 6f, y = -2f }, curved = false }, new { position = new { x = 6f, y = 4f }, curved = false } } },
				"HookshotWall", new { targetLerpPosition = 0.5f }));
			EngineHost.Step(10);
			Collider2D target = GameObject.Find("Hookshot Wall Dash Target").GetComponent<Collider2D>();
			CatTests.Press("Action", 1);
			EngineHost.Step(2);
			Assert.Same(target.transform, Host.Wire.Get(CatTests.Controls.currentHookshot.GetComponent<Hookshot>(), "surface"));
			// Steps one frame at a time, up to 30, until the hookshot object is gone, so the test
			// does not depend on the exact length of the pull.
			for (int frame = 0; frame < 30 && CatTests.Controls.currentHookshot; frame++) EngineHost.Step(1);
			Assert.False(CatTests.Controls.currentHookshot);
			Assert.InRange(Vector2.Distance(CatTests.Parts.GetCatCenter(), target.transform.position), 0f, 2.2f);
			Assert.False(target.enabled);
			// The dash target stays disabled through 4.3 s and is enabled again by 4.8 s.
			EngineHost.RunSeconds(4.3f);
			Assert.False(target.enabled);
			EngineHost.RunSeconds(0.5f);
			Assert.True(target.enabled);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void ThrownItemTurnsIntoItsStoredItem()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.PickUp }, Worlds.Item(45, new Vector2(1, 1),
				"ThrowableItem", new { throwAction = 0, receiveAction = 1, transformItemDataString = Worlds.Item("stored", 59, Vector2.zero) }));
			int pickedUp = 0;
			PickupItemCarry.ItemPickedUpAction = () => pickedUp++;
			EngineHost.Step(10);
			ThrowableItem item = Placed<ThrowableItem>(45);
			CatTests.Press("Action", 1);
			Assert.Equal((1, CatTests.Controls.gameObject), (pickedUp, item.owner));
			CatTests.Press("Action", 1);
			Assert.Null(item.owner);
			// Received is called directly instead of waiting for a receiver. Afterwards item 59
			// stands where the thrown item was, and the thrown item is scaled to zero.
			item.Received();
			EngineHost.Step(30);
			Item created = Object.FindObjectsOfType<Item>().Single(i => i.name == "Item 59(Clone)");
			Assert.Equal(("stored", 59), (created.data.guid, created.data.id));
			Assert.Equal((Vector2)item.transform.position, (Vector2)created.transform.position);
			Assert.Equal(Vector3.zero, item.transform.localScale);
			Assert.Equal("", string.Join("\n", Errors));
		}

		[Fact]
		public void GrabberPullsAThrowableItemInSightToItself()
		{
			// The grabber at x = -8 has the throwable at x = -3 in sight. Within a second it owns
			// the item and holds it at its own position.
			Play(new RoomSettings.Settings(), Worlds.Item(45, new Vector2(-3, 1)), Worlds.Item(44, new Vector2(-8, 1)));
			EngineHost.RunSeconds(1f);
			ThrowableItem item = Placed<ThrowableItem>(45);
			Grabber grabber = Placed<Grabber>(44);
			Assert.Equal(grabber.gameObject, item.owner);
			Assert.Equal((Vector2)grabber.transform.position, (Vector2)item.transform.position);
			Assert.Equal("", string.Join("\n", Errors));
		}
	}
}
