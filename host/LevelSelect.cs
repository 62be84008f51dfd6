/*
 * Builds the level select screen as a prefab. It has a panel with close, community packs and
 * all-worlds speedrun controls, and a scroll view whose content holds one parent per world, each
 * with a symbol, a challenge button and ten room buttons. Once the worlds exist, a LevelSelect
 * component receives the content, the per-world colours and the world speedrun prefab. The close
 * and community buttons are then wired to its methods, so LevelSelect must exist before those
 * listeners are added.
 */
using System.Collections.Generic;
using Language;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The level select screen prefab: twelve worlds of ten room buttons "W{w}R{r}" with the names LevelSelect looks up.</summary>
	public static class LevelSelectScreen
	{
		/// <summary>
		/// Both prefab arguments default to null and are passed on to LevelSelect unchanged.
		/// </summary>
		public static GameObject Build(GameObject gameUIPrefab = null, GameObject touchControlsPrefab = null)
		{
			GameObject prefab = Prefab("Level Select Screen Canvas", true);
			GameObject panel = Obj("Level Select Screen", prefab.transform, true);
			Button close = Button("Close Level Select Button", panel.transform);
			GameObject scroll = Obj("Scroll View", panel.transform, true);
			GameObject viewport = Obj("Viewport", scroll.transform, true);
			RectTransform content = Obj("Content", viewport.transform, true).GetComponent<RectTransform>();
			Button communityPacks = Button("Community Packs Button", panel.transform);
			GameObject notice = Obj("Mobile Cloud Data Load Notice", panel.transform, true);
			GameObject selectButtons = Obj("Select Buttons Parent", panel.transform, true);
			Obj("Level Select Title", selectButtons.transform, true);
			GameObject speedrun = Obj("Speedrun All Worlds Parent", panel.transform, true);
			Button("Start All Worlds Speedrun Button", speedrun.transform);
			GameObject speedrunIcon = Obj("Speedrun Icon", speedrun.transform, true);
			speedrunIcon.Add<SpriteSwapper>("image", speedrunIcon.Add<Image>(), "sprites", new[] { new Sprite(), new Sprite() });
			SpeedrunTime("Speedrun All Worlds Time", speedrun.transform, true);

			List<Color> colors = new List<Color>();
			// One explanation screen is built and shared by all twelve challenge buttons.
			GameObject explanation = Challenges.ExplanationScreen();
			for (int w = 1; w <= 12; w++)
			{
				// The hue is w / 12: world 3 gets 0.25, and world 12 gets 1.0, the same hue as 0.
				// List entry w - 1 belongs to world w.
				colors.Add(Color.HSVToRGB(w / 12f, 0.5f, 0.7f));
				GameObject world = Obj($"World {w} Parent", content, true);
				Obj("Background", Obj($"World {w} Background Mask", world.transform, true).transform, true).AddComponent<Image>();
				GameObject symbol = Obj($"World {w} Symbol", world.transform, true);
				Obj("Icon", Obj("Icon Parent", symbol.transform, true).transform, true).AddComponent<Image>();
				Label("Title", symbol.transform, $"World {w}").gameObject.Add<UILanguageSetter>("key", $"LEVELSELECT_WORLD{w}_TITLE");
				ChallengeButton(w, symbol.transform, explanation);
				// The names run from W1R1 to W12R10, 120 room buttons in all.
				for (int r = 1; r <= 10; r++) RoomButton($"W{w}R{r}", world.transform);
				world.Add<LevelSelectWorldVisibilityCheck>();
			}

			// The viewport mask is added after all the content exists.
			viewport.Add<RectMask2D>();
			prefab.Add<UIMovement>();
			LevelSelect levelSelect = prefab.Add<LevelSelect>("gameUIPrefab", gameUIPrefab, "touchControlsPrefab", touchControlsPrefab,
				"communityPacksScreenPrefab", Prefab("Community Level Select Screen Canvas", true),
				"viewParent", content.transform, "contentTransform", content, "scrollCurve", AnimationCurve.Linear(0, 0, 1, 1),
				"worldColors", colors, "mobileCloudDataLoadNotice", notice.Add<UIMovement>(), "worldSpeedrunPrefab", WorldSpeedrun());
			close.onClick.AddListener(levelSelect.CloseButton);
			communityPacks.onClick.AddListener(levelSelect.CommunityPacksButton);
			return prefab;
		}

		static void RoomButton(string name, Transform world)
		{
			GameObject g = Obj(name, world, true);
			Obj("Background", g.transform, true).AddComponent<Image>();
			// The label shows the text after the first 'R': in "W12R10" the R is at index 3, so
			// the label reads "10". This relies on the world prefix holding no 'R'.
			Label("Text", g.transform, name.Substring(name.IndexOf('R') + 1));
			g.AddComponent<Image>();
			Button button = g.AddComponent<Button>();
			// Each room button's click goes to its own LevelSelectButton.Activate.
			button.onClick.AddListener(g.AddComponent<LevelSelectButton>().Activate);
		}

		static void ChallengeButton(int world, Transform parent, GameObject explanation)
		{
			Button button = Button($"World {world} Challenge Button", parent);
			Image foreground = Obj("Foreground", button.transform, true).AddComponent<Image>();
			Image icon = Obj("Icon", button.transform, true).AddComponent<Image>();
			// The challenge ids run from official_world1 to official_world12, and the button's own
			// Image is passed as background.
			WorldChallengeButton challenge = button.gameObject.Add<WorldChallengeButton>("challengeID", $"official_world{world}",
				"challengeExplanationPrefab", explanation, "inactiveSprite", new Sprite(), "foreground", foreground, "background", button.GetComponent<Image>(), "icon", icon);
			button.onClick.AddListener(challenge.Press);
		}

		static void SpeedrunTime(string name, Transform parent, bool fullGame)
		{
			GameObject g = Obj(name, parent, true);
			// fullGame is true only for the all-worlds display; the per-world speedrun prefab
			// passes false.
			g.Add<SpeedrunTimeLevelSelectDisplay>("timeText", Label("Time", g.transform), "fullGame", fullGame, "oldTimeIndicator", Obj("Old Time Indicator", g.transform, true));
		}

		static GameObject WorldSpeedrun()
		{
			GameObject prefab = Prefab("World Speedrun", true);
			Obj("Background", Obj("Background Mask", prefab.transform, true).transform, true).AddComponent<Image>();
			Label("Title", prefab.transform);
			SpeedrunTime("World Time", prefab.transform, false);
			GameObject start = Obj("Start World Speedrun Button", prefab.transform, true);
			Obj("Background", start.transform, true).AddComponent<Image>();
			start.AddComponent<Image>();
			Button button = start.AddComponent<Button>();
			// The start button's click goes to its own SpeedrunStartButton.Activate.
			button.onClick.AddListener(start.AddComponent<SpeedrunStartButton>().Activate);
			return prefab;
		}
	}
}
