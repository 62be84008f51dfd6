/*
 * Runs the pause screen inside the live game. Each test enters room W1R1 of a two-room world,
 * presses the Pause action and clicks pause-screen buttons, stepping frames after each input
 * before asserting. The tests cover time scale, audio, the room label, restart and exit, settings
 * blocking Pause, and whether a challenge is active.
 */
using System.Linq;
using System.Reflection;
using PolyMap;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class PauseTests
	{
		/// <summary>
		/// Holds the button for exactly one frame so it counts as a single press, then runs 30
		/// frames so the screen can finish changing before the caller asserts.
		/// </summary>
		static void Press(string action)
		{
			Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
			player.SetButton(action, true);
			EngineHost.Step(1);
			player.SetButton(action, false);
			EngineHost.Step(30);
		}

		/// <summary>
		/// Prepares the boot, writes the world, starts, then clicks Start and W1R1, with 60 frames
		/// between so each menu is loaded before the next click.
		/// </summary>
		static void PlayW1R1()
		{
			Boot.Prepare();
			RoomTests.TwoRoomWorld();
			Boot.Start(300, fresh: false);
			RoomTests.Click("Start Button");
			EngineHost.Step(60);
			RoomTests.Click("W1R1");
			EngineHost.Step(60);
		}

		[Fact]
		public void PauseResumeRestartAndExit()
		{
			PlayW1R1();
			int paused = 0, restarted = 0;
			PauseScreen.pauseScreenPauseAction += () => paused++;
			PauseScreen.pauseScreenRestartAction += () => restarted++;
			Press("Pause");
			Assert.True(PauseScreen.Paused);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(AudioListener.pause);
			Assert.Equal(1, paused);
			Assert.Equal("World 1 – Room 1", GameObject.Find("Room Info").GetComponent<Text>().text);
			Assert.True(GameObject.Find("Room Info").GetComponent<Text>().enabled);

			RoomTests.Click("Resume Button");
			EngineHost.Step(30);
			Assert.False(PauseScreen.Paused);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(AudioListener.pause);

			Press("Pause");
			// The items are captured before restarting. After the reload the test expects the same
			// guids in the same order, while every old Item compares equal to null.
			Item[] before = ItemManager.Items.ToArray();
			RoomTests.Click("Restart Button");
			EngineHost.Step(30);
			Assert.False(PauseScreen.Paused);
			Assert.Equal(1, restarted);
			Assert.Equal(before.Select(i => i.data.guid), ItemManager.Items.Select(i => i.data.guid));
			Assert.All(before, i => Assert.True(i == null));
			// These are static delegates, so they are cleared here to keep the counters from
			// running in later tests.
			PauseScreen.pauseScreenPauseAction = null;
			PauseScreen.pauseScreenRestartAction = null;

			Press("Pause");
			RoomTests.Click("Pause Exit Button");
			EngineHost.Step(120);
			Assert.False(PauseScreen.Paused);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal("Game", SceneManager.GetActiveScene().name);
			Assert.Null(GameObject.Find("Game Canvas(Clone)"));
			Assert.Equal(Vector3.one, GameObject.Find("Title Screen Canvas(Clone)").transform.GetChild(0).localScale);
		}

		[Fact]
		public void PauseWaitsForTheSettingsAndExitEndsTheChallenge()
		{
			PlayW1R1();
			// The active challenge is private static state, so it is read by reflection: it is set
			// after entering the room and cleared after Exit.
			FieldInfo active = typeof(ChallengeSystem.ChallengeManager).GetField("currentActiveChallenge", BindingFlags.NonPublic | BindingFlags.Static);
			Assert.NotNull(active.GetValue(null));
			Press("Pause");
			RoomTests.Click("Pause Settings Button");
			EngineHost.Step(30);
			Assert.NotNull(GameObject.Find("Settings Canvas(Clone)"));
			// While the settings canvas is open, Pause leaves the game paused. Once the canvas is
			// closed, Pause works again and unpauses.
			Press("Pause");
			Assert.True(PauseScreen.Paused);
			RoomTests.Click("Settings Close Button");
			EngineHost.Step(5);
			Assert.Null(GameObject.Find("Settings Canvas(Clone)"));
			Press("Pause");
			Assert.False(PauseScreen.Paused);

			Press("Pause");
			RoomTests.Click("Pause Exit Button");
			EngineHost.Step(60);
			Assert.Null(active.GetValue(null));
		}
	}
}
