/*
 * Builds the speedrun start countdown and the speedrun complete screen as prefabs. The complete
 * screen gets two row templates, one for room times and one for world times, each with name, time
 * and difference labels, plus green and red colors.
 */
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The speedrun countdown that GameUI spawns and the speedrun complete screen that CanvasManager shows.</summary>
	public static class Speedrun
	{
		public static GameObject StartCountdown()
		{
			GameObject prefab = Prefab("Speedrun Start Countdown", true);
			GameObject background = Obj("Background", prefab.transform, true);
			background.AddComponent<Image>();
			Text main = Label("Main Text", prefab.transform), effect = Label("Text Effect", prefab.transform);
			prefab.Add<UIMovement>();
			// The main and effect texts are listed together in texts, and each also gets its own
			// movement.
			prefab.Add<SpeedrunStartCountdown>("texts", new[] { main, effect }, "mainText", main.gameObject.Add<UIMovement>(),
				"textEffect", effect.gameObject.Add<UIMovement>(), "background", background.Add<UIMovement>());
			return prefab;
		}

		public static GameObject CompleteScreen()
		{
			GameObject prefab = Prefab("Speedrun Complete Canvas", true);
			RectTransform content = Obj("Content", prefab.transform, true).GetComponent<RectTransform>();
			Button close = Button("Speedrun Complete Close Button", prefab.transform);
			prefab.Add<UIMovement>();
			SpeedrunCompleteUI ui = prefab.Add<SpeedrunCompleteUI>("roomTimePrefab", TimeRow("Speedrun Room Time"), "worldTimePrefab", TimeRow("Speedrun World Time"),
				"content", content, "green", Color.green, "red", Color.red);
			close.onClick.AddListener(ui.CloseButton);
			return prefab;
		}

		static GameObject TimeRow(string name)
		{
			GameObject prefab = Prefab(name, true);
			Label("Name", prefab.transform);
			Label("Time", prefab.transform);
			Label("Difference", prefab.transform);
			return prefab;
		}
	}
}
