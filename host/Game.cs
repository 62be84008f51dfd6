/*
 * Registers three scene builders by name with EngineHost and then starts it on "Intro".
 * RepoStreamingAssets finds a StreamingAssets folder that a caller can pass to Boot. The intro
 * builder sets up input and language objects first, then wires the Intro component, whose
 * gameSceneName refers to the "Game" scene registered here.
 */
using System;
using System.IO;
using Cinemachine;
using UITransitions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The start: registers the game's scenes, boots the engine stand-in and loads the intro.</summary>
	public static class Game
	{
		public static void Boot(string dataRoot, string streamingAssets)
		{
			EngineHost.RegisterScene("Intro", BuildIntro);
			EngineHost.RegisterScene("Game", GameScene.Build);
			EngineHost.RegisterScene("Credits", BuildCredits);
			EngineHost.Start(dataRoot, streamingAssets, "Intro");
		}

		/// <summary>
		/// Walks up from the app's base directory and returns StreamingAssets under the first
		/// ancestor that holds both that folder and Game.sln. This lets a build running from a
		/// nested output folder find the repository copy. If no ancestor matches, it returns
		/// StreamingAssets under the current working directory, without checking that the folder
		/// exists.
		/// </summary>
		public static string RepoStreamingAssets()
		{
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "StreamingAssets")) && File.Exists(Path.Combine(d.FullName, "Game.sln")))
					return Path.Combine(d.FullName, "StreamingAssets");
			return Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
		}

		static void BuildIntro()
		{
			InputSetup.Build();
			GameObject language = Obj("Language");
			language.Add<Language.UILanguage>();
			language.Add<Language.ItemLanguage>();
			GameObject intro = Obj("Intro");
			SpriteRenderer triangle = Obj("Triangle", intro.transform).AddComponent<SpriteRenderer>();
			intro.Add<AudioSource>();
			intro.Add<Intro>("triangles", new[] { triangle }, "animations", new[] { intro.AddComponent<Animation>() },
				"audioSource", intro.GetComponent<AudioSource>(), "loadingText", Obj("Loading Text", intro.transform, true).GetComponent<RectTransform>(),
				"gameSceneName", "Game");
		}

		static void BuildCredits()
		{
			GameObject credits = Obj("Credits", null, true);
			Image fade = Obj("Fade", credits.transform, true).AddComponent<Image>();
			fade.color = Color.black;
			credits.Add<Credits>("fade", fade, "transformToMonitor", Obj("Last Line", credits.transform, true).transform);
		}
	}
}
