/*
 * These xunit tests drive the level editor through its own screens and check the files it writes
 * under the persistent data folder. EditorUI finds canvases under "Canvas Manager", presses
 * buttons by name, types into input fields and calls EngineHost.Step between actions so spawned
 * canvases exist before the next lookup. Each test begins with NewPack, which writes a settings
 * file naming the creator before booting. Each test ends in Dispose, which closes any open room
 * editor.
 */
using System.IO;
using System.Linq;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EditorUI;

namespace Tests
{
	/// <summary>The editor's screens as a player reaches them: buttons clicked by name, names typed, a pack made from the editor menu.</summary>
	public static class EditorUI
	{
		/// <summary>
		/// Enumerable.Last takes the last matching child in transform order, so the newest clone of
		/// a canvas wins when several exist. It throws if no child has that name.
		/// </summary>
		public static GameObject Last(string name) => GameObject.Find("Canvas Manager").transform.Cast<Transform>().Last(t => t.name == name).gameObject;

		/// <summary>
		/// With no under, the button is found by name across the scene. With under, only Buttons
		/// beneath the newest canvas of that name are searched, which separates names such as
		/// "Close Button" that appear on several canvases. onClick is invoked directly rather than
		/// through a pointer event.
		/// </summary>
		public static void Click(string name, string under = null) =>
			(under == null ? GameObject.Find(name) : Last(under).GetComponentsInChildren<Button>().First(b => b.name == name).gameObject).GetComponent<Button>().onClick.Invoke();

		public static void Create(string name)
		{
			// The text goes into the first InputField under the newest create canvas. After a
			// refused name that canvas stays open, so a later Create call types into it again.
			Last("Create UI Canvas(Clone)").GetComponentInChildren<InputField>().text = name;
			Click("Create Button", "Create UI Canvas(Clone)");
			EngineHost.Step(10);
		}

		/// <summary>Boots to the title screen and creates pack "My Pack" from the editor menu; the room editor is open on World 1/Room 1.</summary>
		public static string NewPack()
		{
			Boot.Prepare();
			// The creator name is written to settings.prefs before Boot.Start so the game reads it
			// at boot. The first test expects "Ada" as the pack's creator.
			GameSettings.SettingsFile settings = GameSettings.CurrentSettings;
			settings.savedCreatorName = "Ada";
			Directory.CreateDirectory(Path.Combine(Boot.Root, "persistent"));
			File.WriteAllText(Path.Combine(Boot.Root, "persistent", "settings.prefs"), JsonUtility.ToJson(settings));
			Boot.Start(300, false);
			Click("Edit Button");
			EngineHost.Step(70);
			Click("Create Pack Button");
			EngineHost.Step(5);
			Create("My Pack");
			// This is the folder where the pack is expected to be. Nothing here checks that it
			// exists.
			return Path.Combine(Application.persistentDataPath, "Custom", "My Pack");
		}

		/// <summary>Leaves the editor as its close button does, so the next test starts from the game's own state.</summary>
		public static void Exit()
		{
			// Unity's object-to-bool check skips the click when no editor instance exists, so
			// Dispose still works after a test has left the editor.
			if (RoomEditor.instance) Click("Close Button", "Room Editor Canvas(Clone)");
			EngineHost.Step(2);
		}
	}

	public class EditorRoomTests : System.IDisposable
	{
		public void Dispose() => Exit();

		static Transform ListButtons() => Last("List UI Canvas(Clone)").transform.Find("List UI/Scroll View/Viewport/Buttons");

		static string[] ListNames() => ListButtons().Cast<Transform>().Select(t => t.name).ToArray();

		static LoadRoomButton ListButton(string name) => ListButtons().Find(name).GetComponent<LoadRoomButton>();

		static void OpenRoomList()
		{
			Click("Load Room Button");
			Click("Room Button");
			EngineHost.Step(5);
		}

		static string StartingRoom(string pack) =>
			JsonUtility.FromJson<WorldSettings.Settings>(File.ReadAllText(Path.Combine(pack, "World 1", "settings.data"))).startingRoom;

		/// <summary>
		/// The dialog answered is the last child of "Dialog Box Creator", the most recently opened
		/// one. Its button is pressed through OnPointerDown with null event data, not through
		/// onClick.
		/// </summary>
		static void Answer(string button)
		{
			EngineHost.Step(2);
			Transform creator = GameObject.Find("Dialog Box Creator").transform;
			creator.GetChild(creator.childCount - 1).GetComponentsInChildren<DialogBoxUtility.DialogBoxButton>().First(b => b.name == button).OnPointerDown(null);
			EngineHost.Step(2);
		}

		[Fact]
		public void CreatingAPackOpensItsFirstRoomAndReopensThroughTheList()
		{
			string pack = NewPack();
			string room1 = Path.Combine(pack, "World 1", "Room 1");
			Assert.True(File.Exists(Path.Combine(room1, "polymap.data")) && File.Exists(Path.Combine(room1, "settings.data")));
			WorldPackSettings.Settings settings = JsonUtility.FromJson<WorldPackSettings.Settings>(File.ReadAllText(Path.Combine(pack, "settings.data")));
			Assert.Equal(("My Pack", "Ada", "World 1"), (settings.worldPackName, settings.creator, settings.startingWorld));
			Assert.True(System.Guid.TryParse(settings.worldPackGUID, out _));
			Assert.NotNull(GameObject.Find("Room Editor Canvas(Clone)"));
			Assert.NotNull(GameObject.Find("Spawnpoint(Clone)"));

			Click("Item 4 Button");
			Item door = ItemManager.Items.Single(i => i.data.id == 4);
			// The door's guid is kept so that after Room 1 is reloaded from disk, the door can be
			// shown to be the same saved item.
			string doorGuid = door.data.guid;
			Click("Create Room Button");
			Click("Room Button");
			EngineHost.Step(5);
			Create("Room 2");
			Assert.True(Directory.Exists(Path.Combine(pack, "World 1", "Room 2")));
			Assert.Equal("Room 2", RoomEditor.RoomNameDisplay.text);
			// The new room starts without the door but with exactly one id 3 item. That item's
			// guid must later appear in the saved polymap.data.
			Assert.DoesNotContain(ItemManager.Items, i => i.data.id == 4);
			Item spawnpoint = Assert.Single(ItemManager.Items, i => i.data.id == 3);
			Click("Room Settings Button");
			GameObject.Find("Theme Dropdown").GetComponent<Dropdown>().value = 3;
			GameObject.Find("Room Settings UI").transform.Find("Room Settings Close Button").GetComponent<Button>().onClick.Invoke();
			// The theme is read back from settings.data right after the settings UI closes, before
			// Save Room is clicked.
			Assert.Equal(3, JsonUtility.FromJson<RSSystem.RoomSettings.Settings>(File.ReadAllText(Path.Combine(pack, "World 1", "Room 2", "settings.data"))).themeID);
			Click("Save Room Button");
			Assert.Contains("\"guid\":\"" + spawnpoint.data.guid + "\"", File.ReadAllText(Path.Combine(pack, "World 1", "Room 2", "polymap.data")));
			Click("Close Button", "Room Editor Canvas(Clone)");
			EngineHost.Step(120);

			Click("Edit Button");
			EngineHost.Step(70);
			Click("Load Pack Button");
			EngineHost.Step(30);
			Assert.Equal(new[] { "My Pack" }, ListNames());
			ListButton("My Pack").Activate();
			EngineHost.Step(5);
			Assert.Equal(new[] { "World 1" }, ListNames());
			ListButton("World 1").Activate();
			EngineHost.Step(60);
			Click("Load Room Button");
			Click("Room Button");
			EngineHost.Step(5);
			// The list order is not fixed, so the names are sorted before comparing.
			Assert.Equal(new[] { "Room 1", "Room 2" }, ListNames().OrderBy(n => n));
			ListButton("Room 1").Activate();
			EngineHost.Step(5);
			Assert.Equal("Room 1", RoomEditor.RoomNameDisplay.text);
			Assert.Equal(doorGuid, ItemManager.Items.Single(i => i.data.id == 4).data.guid);
			Assert.Single(ItemManager.Items, i => i.data.id == 3);
		}
	
		[Fact]
		public void ExistingNamesCreateNothingAndTheRoomListRenamesDeletesAndMakesStart()
		{
			string pack = NewPack(), world = Path.Combine(pack, "World 1");
			Click("Create Room Button");
			Click("Room Button");
			EngineHost.Step(5);
			Create("Room 1");
			// Creating an existing name adds no folder; the count stays at one.
			Assert.Single(Directory.GetDirectories(world));
			Create("Room 2");
			Click("Create Room Button");
			Click("Room Button");
			EngineHost.Step(5);
			Create("Room 2");
			Assert.Equal(2, Directory.GetDirectories(world).Length);

			OpenRoomList();
			ListButton("Room 1").Rename();
			EngineHost.Step(2);
			GameObject rename = GameObject.Find("Rename UI Canvas(Clone)");
			// The expected result "First" shows that the leading space, the '?' and the trailing
			// '.' are all dropped.
			rename.GetComponentInChildren<InputField>().text = " Fir?st.";
			rename.GetComponent<RenameUI>().Rename();
			EngineHost.Step(10);
			Assert.Equal(new[] { "First", "Room 2" }, Directory.GetDirectories(world).Select(Path.GetFileName).OrderBy(n => n));
			// Renaming the starting room also moves the world's startingRoom to the new name.
			Assert.Equal("First", StartingRoom(pack));

			OpenRoomList();
			ListButton("Room 2").MakeStart();
			EngineHost.Step(5);
			Assert.Equal("Room 2", StartingRoom(pack));

			ListButton("First").Delete();
			// Answering No leaves the folder in place. The second Delete with Yes removes it from
			// disk and from the list.
			Answer("No Button");
			Assert.True(Directory.Exists(Path.Combine(world, "First")));
			ListButton("First").Delete();
			Answer("Yes Button");
			Assert.False(Directory.Exists(Path.Combine(world, "First")));
			Assert.Equal(new[] { "Room 2" }, ListNames());
		}

		[Fact]
		public void SavePolyMapRefusesAnEmptyNameAndTheTemporaryCache()
		{
			NewPack();
			Assert.False(MapManager.SavePolyMap(" "));
			// When the project folder points into temporaryCachePath, the save is refused and no
			// folder is created there.
			MapManager.PolyMapProjectFolder = Path.Combine(Application.temporaryCachePath, "World 1");
			Assert.False(MapManager.SavePolyMap("Room 1"));
			Assert.False(Directory.Exists(Path.Combine(Application.temporaryCachePath, "World 1")));
		}
	}
}
