using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class RichPresenceTests
	{
		/// <summary>
		/// .Value throws if no activity has been sent yet.
		/// </summary>
		static Discord.Activity Last => Discord.Discord.LastActivity.Value;

		[Fact]
		public void TheActivityNamesTheMenuTheRoomAndThePack()
		{
			Boot.Prepare();
			RoomTests.TwoRoomWorld();
			Boot.Start(300, fresh: false);
			// Only the ending is checked; the wording before the place name is not.
			Assert.EndsWith(" the main menu", Last.State);
			RoomTests.Click("Start Button");
			EngineHost.Step(60);
			Assert.EndsWith(" the room selection", Last.State);
			RoomTests.Click("W1R1");
			EngineHost.Step(60);
			Assert.EndsWith(" World 1 - Room 1", Last.State);
			// Official rooms leave Details null. Only community packs fill it, as "Pack '<name>'
			// by <creator>".
			Assert.Null(Last.Details);

			string pack = Path.Combine(Application.persistentDataPath, "Packs", "Imported", "pack-guid", "Mia's Pack");
			Directory.CreateDirectory(pack);
			File.WriteAllText(Path.Combine(pack, "settings.data"), JsonUtility.ToJson(new WorldPackSettings.Settings { worldPackName = "Mia's Pack", creator = "Mia" }));
			Worlds.WriteWorld(Path.Combine(pack, "Caves"), "caves", "Caves", "Entrance", "entrance");
			string room = Worlds.WriteRoom(Path.Combine(pack, "Caves", "Entrance"), new RSSystem.RoomSettings.Settings { roomGUID = "entrance", roomName = "Entrance", availableFriends = new[] { 1, 1, 1 } },
				Worlds.Spawnpoint(Vector2.zero));
			// Set before the load so the pack's name and creator reach Details.
			CommunityLevelSelect.lastGeneratedPath = pack;
			LevelLoadManager.LoadCommunityLevel(room);
			EngineHost.Step(30);
			Assert.EndsWith(" Caves - Entrance", Last.State);
			Assert.Equal("Pack 'Mia's Pack' by Mia", Last.Details);
		}

		[Fact]
		public void WithoutDiscordTheStateCallsDoNothing()
		{
			Discord.Discord previous = RichPresence.discord;
			try
			{
				RichPresence.discord = null;
				// Creation fails during boot, yet boot must log no exception and every setter must
				// send nothing.
				Discord.Discord.FailToCreate = true;
				Discord.Discord.LastActivity = null;
				int exceptions = 0;
				Application.LogCallback count = (m, st, t) => { if (t == LogType.Exception) exceptions++; };
				Application.logMessageReceived += count;
				Boot.Start(300);
				RoomTests.Click("Start Button");
				EngineHost.Step(10);
				Application.logMessageReceived -= count;
				Assert.Null(RichPresence.discord);
				Assert.Equal(0, exceptions);
				RichPresence.SetGenericState("Tuning settings");
				RichPresence.SetInGameState("World 1", "Room 1");
				RichPresence.SetInCommunityGameState("World 1", "Room 1", "Pack", "Mia");
				Assert.Null(Discord.Discord.LastActivity);
			}
			finally
			{
				// These statics outlive a boot, so they are restored for the tests that follow.
				Discord.Discord.FailToCreate = false;
				RichPresence.discord = previous;
			}
		}
	}
}
