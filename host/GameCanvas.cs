/*
 * Builds the in-game UI prefab and returns it. The pause button, three health images, the
 * companion health image and the death fade are created under one root and handed to a single
 * GameUI component, together with a speedrun countdown. A speedrun timer, the guides' skip
 * instructions and story box, and the pause screen then go under the same root. GameScene builds
 * this once and gives the same object to the level select, the packs and the level load manager.
 */
using System.Collections.Generic;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The game canvas prefab (LevelLoadManager's gameUIPrefab): health indicators, companion health, death fade, the speedrun time indicator and the mobile pause button.</summary>
	public static class GameCanvas
	{
		public static GameObject Build()
		{
			GameObject prefab = Prefab("Game Canvas", true);
			GameObject pause = Button("Mobile Pause Button", prefab.transform).gameObject;
			GameObject health = Obj("Cat Health Indicators", prefab.transform, true);
			List<Image> indicators = new List<Image>();
			// Always three indicators, named Health 1 to Health 3, and GameUI receives them as a
			// list in that order.
			for (int i = 0; i < 3; i++) indicators.Add(Obj($"Health {i + 1}", health.transform, true).AddComponent<Image>());
			GameObject companion = Obj("Companion Health Indicator Parent", prefab.transform, true);
			Image companionHealth = Obj("Companion Health Indicator", companion.transform, true).AddComponent<Image>();
			GameObject fade = Obj("Death Fade", prefab.transform, true);
			fade.AddComponent<Image>();
			Movement(pause, true, true);
			Movement(companion, true, true);
			Movement(prefab, true);
			// The death fade's UIMovement is created inline, so the component added to the fade
			// object is the one GameUI receives. It starts closed and ignores parent calls.
			prefab.Add<GameUI>("mobilePauseButton", pause, "catHealthIndicatorsParent", health, "companionHealthIndicatorParent", companion,
				"companionHealthIndicator", companionHealth, "healthIndicators", indicators,
				"deathFade", fade.Add<UIMovement>("openAnimation", UIMovement.AnimationTypes.FadeIn, "closeAnimation", UIMovement.AnimationTypes.FadeOut, "closeOnStartup", true, "ignoreParentCalls", true),
				"speedrunStartCountdown", Speedrun.StartCountdown());
			RectTransform timer = Obj("Speedrun Time Indicator", prefab.transform, true).GetComponent<RectTransform>();
			timer.gameObject.Add<SpeedrunTimeIndicator>("parent", timer, "currentTimeText", Label("Current Time", timer), "comparisonToPreviousText", Label("Comparison To Previous", timer),
				"green", Color.green, "red", Color.red);
			Guides.GameCanvas(prefab.transform);
			Menus.PauseScreen(prefab.transform);
			return prefab;
		}
	}
}
