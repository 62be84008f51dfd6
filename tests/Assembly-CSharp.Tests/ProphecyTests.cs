/*
 * Plays prophet items and checks that their queued prophecies run in order: talk, wait, theme,
 * emote, effect, face and move. A prophet is built from pairs of prophecy type and JSON. Play
 * writes an English language file next to the loaded map so that "#KEY" dialogue can be
 * translated. Enter fakes the cat entering the trigger, and Written reads the text box. The tests
 * cover blocked control, skipping, text history, speedrun mode, missing keys, and a save and load
 * of the room in the editor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cat;
using PolyMap;
using ProphecySystem;
using RSSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Host.Wire;

namespace Tests
{
	public class ProphecyTests
	{
		const string Greeting = "Welcome, little one.";

		/// <summary>
		/// Each prophet gets a new random guid and stands at (4, 0). The JSON and type arrays are
		/// built from the same tuples, so index i in both describes the same prophecy.
		/// </summary>
		static string Prophet(bool removeControl, params (string type, string json)[] prophecies) =>
			Worlds.Item(System.Guid.NewGuid().ToString(), 12, new Vector2(4, 0), "ProphecySystem.Prophet", new
			{
				prophecyStrings = prophecies.Select(p => p.json).ToArray(),
				prophecyTypeStrings = prophecies.Select(p => "ProphecySystem." + p.type).ToArray(),
				removePlayerControlUntilTold = removeControl
			});

		static Prophet Play(params string[] items)
		{
			// The room settings give three available friends. The language file is written after
			// the room has loaded, into the folder of the last loaded map.
			CatTests.Play(new RoomSettings.Settings { availableFriends = new[] { 1, 1, 1 } }, items);
			File.WriteAllText(Path.Combine(MapManager.LastLoadedPolyMapPath, "en-US.lang"), "{\n    \"GREETING\": \"" + Greeting + "\"\n}");
			return Object.FindObjectOfType<Prophet>();
		}

		static void Enter(Prophet prophet)
		{
			// Uses the collider of the cat's first part, as a real trigger contact would supply
			// it.
			prophet.SendMessage("OnTriggerEnter2D", CatTests.Parts.Parts[0].GetComponent<Collider2D>());
		}

		static string Written => GameObject.Find("Text Box").GetComponentInChildren<Text>().text;

		static void Seconds(float s) => EngineHost.RunSeconds(s);

		[Fact]
		public void EnteringTheTriggerTellsTalkTalkWaitAndThemeInOrder()
		{
			Prophet prophet = Play(Prophet(true,
				("TalkProphecy", "{\"performers\":[0],\"dialogue\":\"Hello [0.1]world\",\"playerSkippable\":true,\"endWait\":10,\"startNextAutomatically\":false}"),
				("TalkProphecy", "{\"performers\":[0],\"dialogue\":\"#GREETING\",\"endWait\":10}"),
				("WaitProphecy", "{\"duration\":20}"),
				("ThemeProphecy", "{\"themeID\":4}")));
			Assert.Equal(new[] { typeof(TalkProphecy), typeof(TalkProphecy), typeof(WaitProphecy), typeof(ThemeProphecy) }, prophet.prophecies.Select(p => p.GetType()));
			Assert.NotEqual("Theme 4", ThemeSystem.CurrentTheme.name);
			int jumps = 0;
			CatTests.Controls.JumpAction += () => jumps++;

			Enter(prophet);
			Seconds(1f);
			// The "[0.1]" marker is not shown in the text, and the Jump press is swallowed because
			// removePlayerControlUntilTold is set.
			Assert.Equal("Hello world", Written);
			CatTests.Press("Jump");
			Assert.Equal(0, jumps);
			Seconds(2f);
			Assert.Equal("Hello world", Written);

			// The first talk has startNextAutomatically set to false, so the second talk only
			// starts after Return is pressed.
			Input.SetKey(KeyCode.Return, true);
			EngineHost.Step(1);
			Input.SetKey(KeyCode.Return, false);
			Seconds(1.5f);
			Assert.Equal(Greeting, Written);
			Assert.Equal(new[] { "Hello world", Greeting }, TextHistory.History);

			Seconds(1f);
			Assert.NotEqual("Theme 4", ThemeSystem.CurrentTheme.name);
			Seconds(1.5f);
			// The theme changes between 2.5 and 4 s after the greeting, after the wait prophecy.
			// From then on Jump works again.
			Assert.Equal("Theme 4", ThemeSystem.CurrentTheme.name);
			CatTests.Press("Jump");
			Assert.Equal(1, jumps);

			CatTests.Press("Pause");
			EngineHost.RunSeconds(0.5f);
			RoomTests.Click("Text History Button");
			EngineHost.Step(2);
			// The text history canvas lists the newest line first, the reverse of
			// TextHistory.History.
			Assert.Equal(new[] { Greeting, "Hello world" },
				GameObject.Find("Text History Canvas(Clone)").transform.Find("Content").Cast<Transform>().Select(t => t.GetChild(0).GetComponent<Text>().text));
			RoomTests.Click("Text History Close Button");
			EngineHost.RunSeconds(1.5f);
			RoomTests.Click("Resume Button");
			EngineHost.RunSeconds(0.5f);
			Assert.False(PauseScreen.Paused);
		}

		[Fact]
		public void EmoteEffectFaceAndMovePlayInTurn()
		{
			Prophet prophet = Play(Prophet(true,
				("EmoteProphecy", "{\"performers\":[1],\"duration\":10,\"emoteType\":5}"),
				("EffectProphecy", "{\"effectType\":1,\"duration\":10}"),
				("FaceProphecy", "{\"performers\":[1],\"faceType\":1,\"duration\":0}"),
				("MoveProphecy", "{\"performers\":[1],\"moveType\":2,\"duration\":10}")));
			List<string> errors = new List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(m); };
			Enter(prophet);
			Seconds(0.5f);
			// The emote bubble hangs from the prophet, and the glitch effect hangs from the main
			// camera. Both are gone before the next prophecy is checked.
			Assert.Same(prophet.transform, GameObject.Find("Speech Bubble(Clone)").transform.parent);
			Seconds(0.75f);
			Assert.Null(GameObject.Find("Speech Bubble(Clone)"));
			Assert.Same(Camera.main.transform, GameObject.Find("Glitch Effect(Clone)").transform.parent);
			Seconds(1f);
			Assert.Null(GameObject.Find("Glitch Effect(Clone)"));
			Assert.Equal("Hurt", CatTests.Health.defaultFace);
			// By this point the face prophecy has set the "Hurt" face and the move prophecy has
			// every part moving right. Control is back by the end.
			Assert.All(CatTests.Parts.PartRigidbodies, rb => Assert.True(rb.velocity.x > 0f));
			Seconds(1.5f);
			Assert.Equal(0, ProphecySystem.Prophet.ActiveProphecyProhibitsControl);
			Assert.Empty(errors);
		}

		[Fact]
		public void NothingIsToldDuringASpeedrunAndAMissingKeyIsWrittenAsItStands()
		{
			Prophet prophet = Play(Prophet(false, ("TalkProphecy", "{\"performers\":[0],\"dialogue\":\"#MISSING\",\"endWait\":10}")));
			SpeedrunMode.Activate();
			try
			{
				Enter(prophet);
				Seconds(1f);
				Assert.Equal("", Written);
				Assert.Empty(TextHistory.History);
			}
			finally
			{
				SpeedrunMode.Cleanup();
				// Rebuilds the private static handler as a delegate and removes it from the static
				// event, so it does not run in later tests. A delegate built from the same static
				// method compares equal, so the removal matches.
				WorldSettings.WorldSettingsLoadedAction -= (System.Action)System.Delegate.CreateDelegate(typeof(System.Action),
					typeof(SpeedrunMode).GetMethod("SetPreviousRunTimes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
			}
			// The private "triggered" flag is cleared so that the same prophet fires again once
			// speedrun mode is off.
			prophet.Set("triggered", false);
			Enter(prophet);
			Seconds(1f);
			// The missing key translates to an empty string, and the dialogue is then shown and
			// logged as the raw "#MISSING".
			Assert.Equal("", ProphecySystem.Language.GetTranslatedString("MISSING"));
			Assert.Equal("#MISSING", Written);
			Assert.Equal(new[] { "#MISSING" }, TextHistory.History);
		}

		[Fact]
		public void HoldingActionSkipsASkippableTalk()
		{
			// The 200-character line takes far longer than 1.2 s to write. Holding Action skips
			// it, the following theme prophecy runs and control is released.
			Prophet prophet = Play(Prophet(true,
				("TalkProphecy", "{\"performers\":[1],\"dialogue\":\"" + new string('a', 200) + "\",\"playerSkippable\":true,\"endWait\":30}"),
				("ThemeProphecy", "{\"themeID\":4}")));
			Enter(prophet);
			Seconds(0.5f);
			Assert.StartsWith("aaa", Written);
			CatTests.Input.SetButton("Action", true);
			Seconds(0.7f);
			CatTests.Input.SetButton("Action", false);
			EngineHost.Step(2);
			Assert.Equal("", Written);
			Assert.Equal("Theme 4", ThemeSystem.CurrentTheme.name);
			Assert.Equal(0, ProphecySystem.Prophet.ActiveProphecyProhibitsControl);
		}

		[Fact]
		public void PropheciesSurviveARoomSaveAndLoad()
		{
			// Builds the room in the editor: selector group 1 places item 12, then a talk and a
			// wait are added and edited in memory. Saving writes the dialogue into polymap.data,
			// and loading the room creates a new prophet with the same types and values.
			string pack = EditorUI.NewPack();
			EditorUI.Click("Selector Group 1 Button");
			EngineHost.Step(5);
			EditorUI.Click("Item 12 Button");
			EngineHost.Step(5);
			Prophet prophet = Object.FindObjectOfType<Prophet>();
			prophet.AddTalkAction();
			prophet.AddWaitAction();
			EngineHost.Step(2);
			((TalkProphecy)prophet.prophecies[0]).dialogue = "Saved words";
			((WaitProphecy)prophet.prophecies[1]).duration = 7f;
			EditorUI.Click("Save Room Button");
			EngineHost.Step(5);
			Assert.Contains("Saved words", File.ReadAllText(Path.Combine(pack, "World 1", "Room 1", "polymap.data")));

			EditorUI.Click("Load Room Button");
			EditorUI.Click("Room Button");
			EngineHost.Step(5);
			EditorUI.Last("List UI Canvas(Clone)").GetComponentsInChildren<LoadRoomButton>().First(b => b.name == "Room 1").Activate();
			EngineHost.Step(5);
			Prophet loaded = Object.FindObjectOfType<Prophet>();
			Assert.NotSame(prophet, loaded);
			Assert.Equal(new[] { typeof(TalkProphecy), typeof(WaitProphecy) }, loaded.prophecies.Select(p => p.GetType()));
			Assert.Equal("Saved words", ((TalkProphecy)loaded.prophecies[0]).dialogue);
			Assert.Equal(7f, ((WaitProphecy)loaded.prophecies[1]).duration);
		}
	}
}
