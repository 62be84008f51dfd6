using System.Collections.Generic;
using System.Linq;
using Cat;
using RSSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Host.Wire;
using static Tests.CatTests;

namespace Tests
{
	/// <summary>
	/// Ability tests that play a built room and drive it through button presses, waits and direct
	/// message calls.
	/// </summary>
	public class AbilityTests
	{
		/// <summary>
		/// Single throws unless exactly one NPCPathfinder exists, so each test may spawn only one
		/// NPC.
		/// </summary>
		static NPCPathfinder Npc => Object.FindObjectsOfType<NPCPathfinder>().Single();

		/// <summary>
		/// delay is in seconds. A one-shot trigger acts only once.
		/// </summary>
		static string Trigger(Vector2 pos, CatAction action, float delay, bool oneShot) =>
			Worlds.Item(13, pos, "Cat.NPCPathfinderActionTrigger", new { action = (int)action, delay, oneShot });

		/// <summary>
		/// Calls the trigger handler directly with the NPC's first part instead of waiting for
		/// physics contact.
		/// </summary>
		static void Stay(GameObject trigger) =>
			trigger.SendMessage("OnTriggerStay2D", Npc.GetComponent<CatPartManager>().Parts[0].GetComponent<Collider2D>());

		[Fact]
		public void CompanionComesOutOnActionAndAnNpcMovesRightAfterItsTriggersDelay()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Companion, companionHealthDegradationMultiplier = 10 },
				Worlds.Item(11, new Vector2(4, 0), "Cat.NPCSpawnpoint", new { selectedColor = (int)NPCPathfinder.NPCColor.Green }),
				Trigger(new Vector2(4, 0), CatAction.MoveRight, 0.5f, false), Worlds.Door(new Vector2(12, 0), "Room 2"));
			List<bool> toggled = new List<bool>();
			Controls.CompanionToggeledAction += toggled.Add;
			Press("Action", 10);
			Assert.Equal(new[] { true }, toggled);
			Assert.Equal(CatControls.ControlTarget.Companion, Controls.currentControlTarget);
			Assert.NotNull(GameObject.Find("Cat").GetComponentInChildren<Companion>());

			CatPartManager npc = Npc.GetComponent<CatPartManager>();
			Assert.Equal(NPCPathfinder.NPCColor.Green, Npc.npcColor);
			Assert.Equal(12, npc.Parts.Count);
			Assert.True(Vector2.Distance(npc.GetCatCenter(), new Vector2(4, 0)) < 1f);
			Stay(GameObject.Find("NPC Action Trigger(Clone)"));
			// With a trigger delay of 0.5 s, the NPC is still at 0.4 s and moving right by 0.7 s.
			Wait(0.4f);
			Assert.All(npc.PartRigidbodies, rb => Assert.Equal(0f, rb.velocity.x));
			Wait(0.3f);
			Assert.All(npc.PartRigidbodies, rb => Assert.True(rb.velocity.x > 0f));
			// The player cat stays still while the companion is controlled.
			Assert.All(Parts.PartRigidbodies, rb => Assert.Equal(0f, rb.velocity.x));

			int reached = 0;
			Door.NPCReachedDoorAction = () => reached++;
			GameObject.Find("Door(Clone)").SendMessage("OnTriggerEnter2D", npc.Parts[0].GetComponent<Collider2D>());
			Assert.Equal(1, reached);
		}

		[Fact]
		public void CompanionHealthRunsDownAtTheRoomsRate()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Companion, companionHealthDegradationMultiplier = 20 });
			Press("Action", 10);
			Companion companion = GameObject.Find("Cat").GetComponentInChildren<Companion>();
			float start = companion.Health;
			Wait(0.5f);
			// The expected drop is multiplier × 0.01 × seconds: 20 × 0.01 × 0.5 = 0.1, compared to
			// 2 decimals.
			Assert.Equal(start - 20 * 0.01f * 0.5f, companion.Health, 2);
			EngineHost.Step(20);
			// After 20 steps the indicator may be up to 0.01 above the health value.
			Assert.InRange(GameObject.Find("Companion Health Indicator").GetComponent<Image>().fillAmount, companion.Health, companion.Health + 0.01f);
			Wait(1f);
			// A second later the companion is gone and control has returned to the player.
			Assert.Null(GameObject.Find("Cat").GetComponentInChildren<Companion>());
			Assert.Equal(CatControls.ControlTarget.Player, Controls.currentControlTarget);
		}

		[Fact]
		public void FloatRunsOnFuelThatAFloatRefuelRefills()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Float });
			Wait(1f);
			CatTests.Input.SetButton("Action", true);
			// Two steps let the held button take effect.
			EngineHost.Step(2);
			Assert.Equal(State.Float, Controls.CurrentState);
			Wait(0.3f);
			float fuel = Controls.FloatFuel;
			Assert.True(fuel < 0.5f, $"fuel {fuel}");
			GameObject refuel = new GameObject("Refuel") { tag = "Float Refuel" };
			Collider2D refuelCollider = refuel.AddComponent<BoxCollider2D>();
			// Calls the trigger handlers directly with a collider tagged "Float Refuel".
			Parts.Parts[0].GetComponent<CatPart>().OnTriggerEnter2D(refuelCollider);
			Wait(0.3f);
			Assert.Equal(1f, Controls.FloatFuel);
			Parts.Parts[0].GetComponent<CatPart>().OnTriggerExit2D(refuelCollider);
			Wait(0.5f);
			// After leaving the refuel, 0.5 s takes fuel from full to empty.
			Assert.Equal(0f, Controls.FloatFuel);
			CatTests.Input.SetButton("Action", false);
			EngineHost.Step(2);
			Assert.Equal(State.Normal, Controls.CurrentState);
		}

		[Fact]
		public void IceBlockSpawnsOnLiquidAndMeltsInLavaGivingTheCatBack()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.Ice });
			int spawned = 0;
			IceBlock.IceBlockSpawnedAction = () => spawned++;
			CatTests.Input.SetButton("Liquid", true);
			EngineHost.Step(20);
			Assert.Equal(1, spawned);
			Assert.True(Controls.IsCatIceActive());
			Assert.True(Parts.Hidden);
			GameObject ice = Controls.GetActiveCatIce();
			Collision2D lava = new Collision2D { collider = new GameObject("Lava Shape").AddComponent<PolygonCollider2D>(), contacts = new ContactPoint2D[1] };
			// The first 60 steps of lava contact must not melt the block. The next loop stops as
			// soon as it melts, allowing up to 60 more steps.
			for (int i = 0; i < 60; i++)
			{
				ice.SendMessage("OnCollisionStay2D", lava);
				EngineHost.Step(1);
			}
			Assert.True(Controls.IsCatIceActive());
			for (int i = 0; i < 60 && Controls.IsCatIceActive(); i++)
			{
				ice.SendMessage("OnCollisionStay2D", lava);
				EngineHost.Step(1);
			}
			EngineHost.Step(2);
			Assert.False(Controls.IsCatIceActive());
			Assert.False(Parts.Hidden);
			Assert.Equal(12, Parts.Parts.Count);
			Wait(1.5f);
			// Unity's bool check is false once the ice object has been destroyed.
			Assert.False(ice);
		}

		[Fact]
		public void RedDashesToADashTargetAndShowsTheCooldownUntilItRunsOut()
		{
			Play(new RoomSettings.Settings { abilityID = (int)CatControls.Ability.SwitchCharacter, availableFriends = new[] { 1, 1, 1 } });
			GameObject target = new GameObject("Dash Target") { tag = "Dash Target" };
			// The target is activated only after lineRenderer is set, so DashTarget's enable step
			// runs with it in place.
			target.SetActive(false);
			target.transform.position = new Vector3(0f, 4f);
			target.AddComponent<CircleCollider2D>().isTrigger = true;
			target.Add<DashTarget>("lineRenderer", target.AddComponent<LineRenderer>());
			target.SetActive(true);
			Press("Switch To Red");
			Press("Liquid");
			Assert.True(Vector2.Distance(Parts.GetCatCenter(), target.transform.position) < 0.5f, $"cat at {Parts.GetCatCenter()}");
			Assert.NotNull(Object.FindObjectOfType<DashCooldownVisualizer>());
			Wait(0.4f);
			Assert.Null(Object.FindObjectOfType<DashCooldownVisualizer>());
		}

		[Fact]
		public void AOneShotTriggerActsOnce()
		{
			Play(new RoomSettings.Settings(), Worlds.Item(11, new Vector2(4, 0), "Cat.NPCSpawnpoint", new { selectedColor = (int)NPCPathfinder.NPCColor.Red }),
				Trigger(new Vector2(4, 0), CatAction.Freeze, 0f, true));
			GameObject trigger = GameObject.Find("NPC Action Trigger(Clone)");
			CatPartManager npc = Npc.GetComponent<CatPartManager>();
			Stay(trigger);
			EngineHost.Step(1);
			Assert.True(npc.PartsFrozen);
			// After unfreezing, a second contact with the one-shot trigger must not freeze the NPC
			// again.
			Npc.PerformAction(CatAction.Unfreeze);
			Stay(trigger);
			EngineHost.Step(1);
			Assert.False(npc.PartsFrozen);
		}
	}
}
