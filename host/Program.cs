/*
 * Headless entry point. It boots the game with data and streaming-asset paths taken from
 * environment variables or defaults, steps the engine a number of frames (the first argument,
 * default 600), then logs whether the title screen opened.
 */
using System;
using System.IO;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
			Game.Boot(Environment.GetEnvironmentVariable("GAME_DATA_ROOT") ?? Path.Combine(Path.GetTempPath(), "liquidcat"),
				Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS") ?? Game.RepoStreamingAssets());
			EngineHost.Step(frames);
			GameObject title = GameObject.Find("Title Screen Canvas(Clone)");
			Debug.Log($"[Host] Title screen {(title && title.transform.GetChild(0).localScale == Vector3.one ? "open" : "not open")}.");
			Debug.Log($"[Host] Ran {frames} frames, scene '{UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}', time {Time.time:0.00} s.");
			return 0;
		}
	}
}
