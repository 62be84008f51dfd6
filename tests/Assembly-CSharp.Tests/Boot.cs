using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Boots the game through host/ on a fresh data root, as the start does.</summary>
	public static class Boot
	{
		public static string Root { get; private set; }

		public static string NewRoot()
		{
			// Each call makes a new GUID-named folder so no test sees another's files. Root then
			// points at the new folder and earlier roots stay on disk.
			Root = Path.Combine(Path.GetTempPath(), "liquidcat-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Root);
			return Root;
		}

		public static string StreamingAssets => Path.Combine(Root, "StreamingAssets");

		/// <summary>A fresh data root whose StreamingAssets is a copy of the repo's, for a test to add its official worlds to.</summary>
		public static void Prepare()
		{
			NewRoot();
			Copy(Host.Game.RepoStreamingAssets(), StreamingAssets);
			// Set through reflection so every prepared root boots in Play mode, whatever mode an
			// earlier test left in this static.
			typeof(RoomEditor).GetProperty(nameof(RoomEditor.CurrentMode)).SetValue(null, RoomEditor.EditorMode.Play);
		}

		public static void Start(int frames = 300, bool fresh = true)
		{
			// Pass fresh: false to keep a root the caller already prepared and wrote worlds into.
			if (fresh) Prepare();
			Host.Game.Boot(Root, StreamingAssets);
			EngineHost.Step(frames);
		}

		public static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			// Existing files are overwritten.
			foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}
}
