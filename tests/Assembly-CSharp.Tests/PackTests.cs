/*
 * Exercises world packs through the room editor's UI, using the EditorUI helpers imported
 * statically: building packs whose doors link rooms and worlds, setting a custom pack image,
 * playtesting, exporting, and importing .worldpack files from the Inbox folder. Dispose calls
 * Exit, so each test leaves the editor even when an assert fails. Settings<T> reads a
 * settings.data file under a pack path, which lets tests compare what was written on disk. The
 * import test edits a known-good packed file to provoke each failure reason in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PolyMap;
using SimpleFileBrowser;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;
using static Tests.EditorUI;

namespace Tests
{
	public class PackTests : IDisposable
	{
		/// <summary>
		/// xUnit calls this after every test, whether it passed or failed.
		/// </summary>
		public void Dispose() => Exit();

		internal static void Touch(Item door)
		{
			Collider2D cat = GameObject.Find("Cat").GetComponent<Cat.CatPartManager>().Head.GetComponent<Collider2D>();
			// Door's OnTriggerEnter2D is non-public, so it is invoked by reflection with the cat's
			// head collider. The 1 s wait lets the next room load.
			typeof(Door).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(door.GetComponent<Door>(), new object[] { cat });
			EngineHost.RunSeconds(1f);
		}

		/// <summary>
		/// The door has item id 4, and Single requires exactly one door in the loaded room.
		/// </summary>
		static Item DoorItem => ItemManager.Items.Single(i => i.data.id == 4);

		static void PlaceDoor(string roomToLoad, bool endPack = false)
		{
			// Clicking the item button places a door; its destination and end flag are set before
			// the room is saved.
			Click("Item 4 Button");
			EngineHost.Step(5);
			Door door = DoorItem.GetComponent<Door>();
			door.roomToLoad = roomToLoad;
			door.endPack = endPack;
			Click("Save Room Button");
		}

		static void CreateInEditor(string picker, string name)
		{
			Click("Create Room Button");
			Click(picker);
			EngineHost.Step(5);
			Create(name);
		}

		/// <summary>"My Pack": World 1 (Room 1 -> Room 2 -> World 2) and World 2 (Room 1 -> Room 2 -> end), made in the editor; the editor stays open.</summary>
		static string MakePack(string secondWorldDoor = "Room 2")
		{
			string pack = NewPack();
			PlaceDoor("Room 2");
			CreateInEditor("Room Button", "Room 2");
			PlaceDoor("!World 2");
			CreateInEditor("World Button", "World 2");
			PlaceDoor(secondWorldDoor);
			CreateInEditor("Room Button", "Room 2");
			PlaceDoor("", true);
			return pack;
		}

		static void StartPlaytest()
		{
			Click("Share Button");
			EngineHost.Step(5);
			Click("Start Playtest Button");
			// Sixty frames give the playtest time to load its first room.
			EngineHost.Step(60);
		}

		/// <summary>
		/// The given folders are followed by "settings.data" and combined into one path.
		/// </summary>
		static T Settings<T>(params string[] path) => JsonUtility.FromJson<T>(File.ReadAllText(Path.Combine(path.Append("settings.data").ToArray())));

		static void AssertScaled(Texture2D image, Color32[] colours)
		{
			Assert.Equal((854, 480), (image.width, image.height));
			// Samples the centres of a 3×2 grid: x = 142 + (i % 3) × 285 gives 142, 427 and 712,
			// and y = 360 − (i / 3) × 240 gives 360 and 120. For example, i = 4 reads (427, 120),
			// which should be cyan. GetPixel counts rows from the bottom, so the image's top row
			// is sampled at y = 360.
			for (int i = 0; i < 6; i++)
			{
				Color32 pixel = image.GetPixel(142 + i % 3 * 285, 360 - i / 3 * 240);
				// The summed channel difference may be up to 6, which leaves room for scaling and
				// JPEG loss.
				Assert.True(Math.Abs(pixel.r - colours[i].r) + Math.Abs(pixel.g - colours[i].g) + Math.Abs(pixel.b - colours[i].b) <= 6, $"{i}: {pixel}");
			}
		}

		[Fact]
		public void ACustomPngOrJpgPackImageIsStoredScaledAndShownInThePackList()
		{
			string pack = NewPack();
			Color32[] colours = { new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255), new Color32(255, 255, 0, 255), new Color32(0, 255, 255, 255), new Color32(255, 0, 255, 255) };
			// Flattens the six colours into 24 RGBA bytes for a 3-wide, 2-high image whose top row
			// is red, green, blue.
			byte[] rgba = colours.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
			Click("Room Settings Button");
			foreach (string file in new[] { "Image.png", "Image.jpg" })
			{
				// FileBrowser.NextResult is set to the written path before the click, so the
				// browser hands that file to the image button.
				using (FileStream stream = File.Create(FileBrowser.NextResult = Path.Combine(Boot.Root, file)))
					if (file.EndsWith(".png")) new ImageWriter().WritePng(rgba, 3, 2, ColorComponents.RedGreenBlueAlpha, stream);
					else new ImageWriter().WriteJpg(rgba, 3, 2, ColorComponents.RedGreenBlueAlpha, stream, 100);
				Click("Pack Image Button");
				EngineHost.Step(2);
				Click("Set Custom Image Button", "Pack Image UI Canvas(Clone)");
				EngineHost.Step(5);
				Texture2D stored = new Texture2D(2, 2);
				// The pack's settings keep the scaled image as base64, and this decodes it and
				// checks that it loads.
				Assert.True(stored.LoadImage(Convert.FromBase64String(Settings<WorldPackSettings.Settings>(pack).featureImage)));
				AssertScaled(stored, colours);
			}
			Exit();
			Click("Edit Button");
			EngineHost.Step(70);
			Click("Load Pack Button");
			EngineHost.Step(30);
			// Back in the pack list, the button for "My Pack" shows the same scaled image.
			AssertScaled(Last("List UI Canvas(Clone)").transform.Find("List UI/Scroll View/Viewport/Buttons/My Pack/Content/Top/Feature/Feature Image").GetComponent<UnityEngine.UI.Image>().sprite.texture, colours);
		}

		[Fact]
		public void APlaytestedPackIsExportedAndImportsFromTheInbox()
		{
			List<string> log = new List<string>();
			string pack = MakePack();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception) log.Add(m); };
			StartPlaytest();
			Assert.True(RoomEditorSharePlaytest.PlaytestActive);
			// Four door touches run World 1 Room 1 → Room 2 → World 2 Room 1 → Room 2 → end, and
			// the end finishes the playtest.
			for (int i = 0; i < 4; i++) Touch(DoorItem);

			Assert.False(RoomEditorSharePlaytest.PlaytestActive);
			WorldPackSettings.Settings settings = Settings<WorldPackSettings.Settings>(pack);
			string[] worlds = { "World 1", "World 2" };
			Assert.Equal(worlds.Select(w => Settings<WorldSettings.Settings>(pack, w).worldGUID), settings.worldProgression);
			// A successful playtest writes world and room progression in play order and raises
			// contentVersion to 1.
			Assert.Equal(1, settings.contentVersion);
			foreach (string w in worlds)
				Assert.Equal(new[] { "Room 1", "Room 2" }.Select(r => Settings<RSSystem.RoomSettings.Settings>(pack, w, r).roomGUID), Settings<WorldSettings.Settings>(pack, w).roomProgression);
			string exported = Path.Combine(Application.persistentDataPath, "Packs", "Exported", "My Pack.worldpack");
			Assert.StartsWith("v001\n---PACK START---\n", File.ReadAllText(exported));
			Transform share = GameObject.Find("Share UI Canvas(Clone)").transform;
			Assert.Equal(Vector3.one, share.Find("Success UI").localScale);
			Click("Open Export Folder Button", "Share UI Canvas(Clone)");
			Assert.Equal("file://" + Path.GetDirectoryName(exported), EngineHost.OpenedUrls.Last());
			Exit();

			string inbox = Path.Combine(Application.persistentDataPath, "Inbox");
			File.Copy(exported, Path.Combine(inbox, "My Pack.worldpack"));
			WorldPacker.CheckImportFolder();
			// Importing consumes the file from the Inbox.
			Assert.Empty(Directory.GetFiles(inbox));
			string imported = Path.Combine(Application.persistentDataPath, "Packs", "Imported", settings.worldPackGUID, "My Pack");
			// The import lands under Packs/Imported/<pack GUID>/My Pack. The settings files must
			// match exactly, while room files are compared after trimming trailing whitespace.
			Assert.Equal(File.ReadAllText(Path.Combine(pack, "settings.data")), File.ReadAllText(Path.Combine(imported, "settings.data")));
			foreach (string w in worlds)
			{
				Assert.Equal(File.ReadAllText(Path.Combine(pack, w, "settings.data")), File.ReadAllText(Path.Combine(imported, w, "settings.data")));
				foreach (string file in new[] { "Room 1", "Room 2" }.SelectMany(r => new[] { Path.Combine(w, r, "settings.data"), Path.Combine(w, r, "polymap.data") }))
					Assert.Equal(File.ReadAllText(Path.Combine(pack, file)).TrimEnd(), File.ReadAllText(Path.Combine(imported, file)).TrimEnd());
			}
			// Loading the same room from both copies must give the same item string, and the end
			// door keeps its endPack flag.
			LevelLoadManager.LoadCommunityLevel(Path.Combine(pack, "World 2", "Room 2"));
			EngineHost.Step(5);
			string items = ItemManager.GetStringFromAllItems();
			LevelLoadManager.LoadCommunityLevel(Path.Combine(imported, "World 2", "Room 2"));
			EngineHost.Step(5);
			Assert.Equal(items, ItemManager.GetStringFromAllItems());
			Assert.True(DoorItem.GetComponent<Door>().endPack);
			Assert.Empty(log);
		}

		[Fact]
		public void APlaytestThatReentersAWorldFailsAndClippingItemsStopTheShare()
		{
			string pack = MakePack("!World 1");
			StartPlaytest();
			// Three touches reach World 2 Room 1, whose door leads back into World 1, and this
			// ends the playtest as a failure.
			for (int i = 0; i < 3; i++) Touch(DoorItem);
			Assert.False(RoomEditorSharePlaytest.PlaytestActive);
			Transform checks = GameObject.Find("Share UI Canvas(Clone)").transform.Find("Pack Failed Checks UI");
			Assert.Equal(Vector3.one, checks.localScale);
			Assert.Contains("World 2 — Room 1", checks.Find("Message").GetComponent<UnityEngine.UI.Text>().text);
			// After the failure, contentVersion stays 0 and no export file is written.
			Assert.Equal(0, Settings<WorldPackSettings.Settings>(pack).contentVersion);
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "Packs", "Exported", "My Pack.worldpack")));
			ShareUI.Close();
			EngineHost.Step(70);

			// A 4×4 wall on the "Static Environment" layer over the door makes the share stop
			// before any playtest starts.
			GameObject wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Static Environment") };
			wall.transform.position = DoorItem.transform.position;
			wall.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
			Click("Share Button");
			EngineHost.Step(30);
			Assert.Equal(Vector3.one, Last("Room Editor Canvas(Clone)").transform.Find("Unable To Share").localScale);
			Assert.Null(GameObject.Find("Playtest Explanation Canvas(Clone)"));
			Assert.False(RoomEditorSharePlaytest.PlaytestActive);
		}

		[Fact]
		public void EachImportFailureRemovesTheHalfImportedPackAndNamesItsReason()
		{
			Boot.Start();
			string source = Path.Combine(Boot.Root, "Source"), guid = Guid.NewGuid().ToString();
			File.WriteAllText(Path.Combine(Directory.CreateDirectory(source).FullName, "settings.data"),
				JsonUtility.ToJson(new WorldPackSettings.Settings { worldPackGUID = guid, worldPackName = "Pack", startingWorld = "World", worldProgression = new List<string>() }));
			// Builds a one-world pack with two rooms and packs it into a known-good file.
			string world = Worlds.WriteWorld(Path.Combine(source, "World"), "world-guid", "World", "Room 1", "10000000-0000-4000-8000-000000000001", "10000000-0000-4000-8000-000000000002");
			Worlds.WriteRoom(Path.Combine(world, "Room 1"), new RSSystem.RoomSettings.Settings { roomGUID = "10000000-0000-4000-8000-000000000001" }, Worlds.Spawnpoint(Vector2.zero));
			Worlds.WriteRoom(Path.Combine(world, "Room 2"), new RSSystem.RoomSettings.Settings { roomGUID = "10000000-0000-4000-8000-000000000002" }, Worlds.Spawnpoint(Vector2.zero));
			string packed = Path.Combine(Boot.Root, "Pack.worldpack"), inbox = Path.Combine(Application.persistentDataPath, "Inbox");
			WorldPacker.PackToFile(source, packed);
			string good = File.ReadAllText(packed), imported = Path.Combine(Application.persistentDataPath, "Packs", "Imported");
			// 201 placed items of id 2 make up the item cost for the cost-limit case.
			string costly = string.Join("\n", Enumerable.Range(0, 201).Select(i => Worlds.Item("shape-" + i, 2, Vector2.zero)));
			var cases = new (string reason, string from, string to)[]
			{
				("INCOMPATIBLE_VERSION", "v001", "v002"),
				("MISSING_PACK_GUID", guid, ""),
				("MISSING_PACK_GUID", guid, "../../escaped"),
				("INVALID_PACK_NAME", "\"worldPackName\":\"Pack\"", "\"worldPackName\":\"Pa.ck\""),
				("INVALID_WORLD_NAME", "\"worldName\":\"World\"", "\"worldName\":\"Wor/ld\""),
				("INVALID_ROOM_NAME", "\"roomName\":\"Room 2\"", "\"roomName\":\"Room?2\""),
				("ROOM_EXCEEDED_MAXIMUM_TOTAL_ITEM_COST", "---ROOM END---\n---WORLD END---", costly + "\n---ROOM END---\n---WORLD END---"),
			};
			List<string> reasons = new List<string>();
			Action<string> failed = reasons.Add;
			WorldPacker.PackImportFailedAction += failed;
			// Every case imports the good file first, to confirm it works, then imports it again
			// with one substring replaced. Each case must report exactly one reason and empty the
			// Inbox. Only world-name, room-name and item-cost failures remove the pack folder; the
			// others leave the folder from the good import in place. The finally block
			// unsubscribes so the handler does not outlive the test.
			try
			{
				foreach (var (reason, from, to) in cases)
				{
					File.WriteAllText(Path.Combine(inbox, "Pack.worldpack"), good);
					WorldPacker.CheckImportFolder();
					Assert.True(File.Exists(Path.Combine(imported, guid, "Pack", "World", "Room 2", "polymap.data")));
					// Checks that the replaced text occurs, so each case really changes the file.
					Assert.Contains(from, good);
					File.WriteAllText(Path.Combine(inbox, "Pack.worldpack"), good.Replace(from, to));
					reasons.Clear();
					WorldPacker.CheckImportFolder();
					Assert.Equal(new[] { reason }, reasons);
					Assert.Empty(Directory.GetFiles(inbox));
					Assert.Equal(reason.StartsWith("INVALID_W") || reason.StartsWith("INVALID_R") || reason.StartsWith("ROOM"), !Directory.Exists(Path.Combine(imported, guid)));
				}
			}
			finally { WorldPacker.PackImportFailedAction -= failed; }
			// The "../../escaped" GUID must not create a folder outside the imported packs.
			Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "escaped")));
			EngineHost.Step(60);
			// After 60 frames the import-failed notification is shown at full scale.
			Assert.Equal(Vector3.one, GameObject.Find("Community Pack Import Failed Notification").transform.localScale);
		}
	}
}
