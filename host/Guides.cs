/*
 * Builds the guidance objects through three separate entry points. Build adds the scene's
 * TutorialGlyphs table. GameCanvas adds the skip instructions and the story box under a given
 * canvas. TutorialCanvas returns a prefab. Glyph supplies each table entry with a 1×1 sprite named
 * after its key or button.
 */
using System.Collections.Generic;
using StoryBox;
using TutorialSystem;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>What guides the player: the tutorial glyphs in the scene, the story box and skip instructions in the game canvas, the tutorial canvas prefab.</summary>
	public static class Guides
	{
		/// <summary>
		/// Each call makes a new 1×1 texture and a sprite covering it with its pivot at the origin.
		/// The sprite carries the given name.
		/// </summary>
		static Sprite Glyph(string name)
		{
			Sprite s = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			s.name = name;
			return s;
		}

		public static void Build()
		{
			List<TutorialGlyphs.Key> keys = new List<TutorialGlyphs.Key>();
			// Adds one entry for every KeyCode value from 0 through Mouse6. Each is named by the
			// enum's ToString, so values in that range with no enum member are named by their
			// number.
			for (int i = 0; i <= (int)KeyCode.Mouse6; i++) keys.Add(new TutorialGlyphs.Key { name = ((KeyCode)i).ToString(), glyph = Glyph(((KeyCode)i).ToString()) });
			List<Sprite> buttons = new List<Sprite>();
			// Twenty button glyphs, named Xbox One Controller 0 to 19, all go in the single
			// controller entry below. The mobile button list starts empty.
			for (int i = 0; i < 20; i++) buttons.Add(Glyph($"Xbox One Controller {i}"));
			Obj("Tutorial Glyphs").Add<TutorialGlyphs>("keys", keys, "mobileButtons", new List<TutorialGlyphs.MobileButton>(),
				"controllers", new List<TutorialGlyphs.Controller> { new TutorialGlyphs.Controller { name = "Xbox One Controller", guid = "d74a350e-fe8b-4e9e-bbcd-efff16d34115", glyphs = buttons } });
		}

		public static void GameCanvas(Transform canvas)
		{
			GameObject skip = Obj("Skip Instructions", canvas, true);
			skip.Add<SkipInstructions>("loadingBar", Obj("Loading Bar", skip.transform, true).GetComponent<RectTransform>(), "guideText", Label("Guide Text", skip.transform),
				"pcGuideImage", Obj("PC Guide Image", skip.transform, true).AddComponent<Image>());
			GameObject box = Obj("Story Box", canvas, true);
			Obj("Background", box.transform, true).AddComponent<Image>();
			// The writer is created before the parent so StoryBoxParent can be given it. Both
			// writer and text label are children of the story box.
			StoryBoxWriter writer = Obj("Story Box Writer", box.transform, true).Add<StoryBoxWriter>("textField", Label("Text", box.transform));
			box.Add<StoryBoxParent>("connectedStoryBoxWriter", writer, "uiMovement", Movement(box, true, true));
		}

		public static GameObject TutorialCanvas()
		{
			// The prefab's Visual child holds a glyph image and a text label. Only its
			// RectTransform and a linear 0-to-1 curve go to TutorialCanvasVisual.
			GameObject prefab = Prefab("Tutorial Canvas", true);
			prefab.Add<Canvas>();
			GameObject visual = Obj("Visual", prefab.transform, true);
			Obj("Glyph", visual.transform, true).AddComponent<Image>();
			Label("Text", visual.transform);
			prefab.Add<TutorialCanvasVisual>("visual", visual.GetComponent<RectTransform>(), "animationCurve", AnimationCurve.Linear(0, 0, 1, 1));
			return prefab;
		}
	}
}
