using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Tests
{
	/// <summary>Writes official worlds and rooms under Boot.StreamingAssets (before booting), as the game's files hold them.</summary>
	public static class Worlds
	{
		public static readonly string[] OfficialGuids =
		{
			"d13309c1-6f5d-4dc5-998c-74eb3e080e94", "f1282f0e-4939-4698-b18f-5879c158d8cb", "071ca262-30b0-41ad-9b8c-8985e3e3213f",
			"f8294612-fe4b-4875-9249-121759b4c065", "17cc16ee-792a-45f7-8768-0de5ff0b71c4", "78c43bcd-216c-4007-b534-4136c609345b",
			"d7915beb-6944-4abd-981c-52033df3f4f8", "cc2ea206-1777-4e62-ae76-f456bddb1dba", "137af624-71fb-4a1f-9ee5-701caa2b0ec3",
			"f43e9f4f-4b99-4aa6-bfac-b8176302a455", "f3d38a42-4924-420d-9731-542320f5fb24", "45063969-725b-45ec-a53c-52c1f7c48a88"
		};

		public static string WorldFolder(int world) => Path.Combine(Boot.StreamingAssets, "Official Maps", $"World {world}");

		/// <summary>The folder the game plays official world n from, once booted.</summary>
		public static string CacheFolder(int world) => Path.Combine(Application.temporaryCachePath, "Official Maps", $"World {world}");

		/// <summary>Official room "World w/Room r" with its settings (name "Room r") and its polymap lines.</summary>
		public static string Room(int world, int room, string roomGuid, params string[] itemLines) =>
			WriteRoom(Path.Combine(WorldFolder(world), $"Room {room}"), new RSSystem.RoomSettings.Settings { roomGUID = roomGuid, roomName = $"Room {room}", availableFriends = new[] { 1, 1, 1 } }, itemLines);

		public static string WriteRoom(string folder, RSSystem.RoomSettings.Settings settings, params string[] itemLines)
		{
			Directory.CreateDirectory(folder);
			// Every entry is preceded by two newlines, so the file begins with them; with no item
			// lines the file is empty.
			File.WriteAllText(Path.Combine(folder, "polymap.data"), string.Concat(itemLines.Select(l => "\n\n" + l)));
			File.WriteAllText(Path.Combine(folder, "settings.data"), JsonUtility.ToJson(settings));
			return folder;
		}

		/// <summary>Official world n's settings.data; the GUID defaults to the game's official one.</summary>
		public static string World(int world, string worldGuid, string startingRoom, params string[] roomProgression) =>
			WriteWorld(WorldFolder(world), worldGuid ?? OfficialGuids[world - 1], $"World {world}", startingRoom, roomProgression);

		public static string WriteWorld(string folder, string worldGuid, string worldName, string startingRoom, params string[] roomProgression)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "settings.data"), JsonUtility.ToJson(new WorldSettings.Settings
				{ worldGUID = worldGuid, worldName = worldName, startingRoom = startingRoom, roomProgression = roomProgression.ToList() }));
			return folder;
		}

		/// <summary>A polymap entry: the item's data line, then for each component its type name and its fields
		/// (components as pairs: type name, then a JSON string or an object whose fields are written).</summary>
		public static string Item(int id, Vector2 pos, params object[] components) => Item($"item-{id}-{F(pos.x)}-{F(pos.y)}", id, pos, Vector3.zero, components);

		public static string Item(string guid, int id, Vector2 pos, params object[] components) => Item(guid, id, pos, Vector3.zero, components);

		public static string Item(string guid, int id, Vector2 pos, Vector3 rotation, params object[] components)
		{
			List<string> lines = new List<string> { "{\"id\":" + id + ",\"guid\":\"" + guid + "\",\"position\":{\"x\":" + F(pos.x) + ",\"y\":" + F(pos.y)
				+ "},\"rotation\":{\"x\":" + F(rotation.x) + ",\"y\":" + F(rotation.y) + ",\"z\":" + F(rotation.z) + ",\"w\":0.0},\"additionalComponentCount\":" + components.Length / 2 + "}" };
			// A trailing unpaired component is skipped, and the count above uses Length / 2 to
			// match: three objects give one component.
			for (int i = 0; i + 1 < components.Length; i += 2)
			{
				lines.Add((string)components[i]);
				// A string is written as-is as the component's JSON; anything else is serialized.
				lines.Add(components[i + 1] as string ?? JsonConvert.SerializeObject(components[i + 1]));
			}
			return string.Join("\n", lines);
		}

		/// <summary>A door (item 4) leading to roomToLoad.</summary>
		public static string Door(Vector2 pos, string roomToLoad, bool endPack = false) => Item(4, pos, "Door", new { roomToLoad, endPack });

		public static string Spawnpoint(Vector2 pos) => Item(3, pos);

		/// <summary>
		/// The invariant culture keeps '.' as the separator, with one to three decimals: 2 gives
		/// "2.0" and 1.23456 gives "1.235".
		/// </summary>
		static string F(float v) => v.ToString("0.0##", CultureInfo.InvariantCulture);
	}
}
