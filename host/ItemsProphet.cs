/*
 * Registers the Prophet item and builds the scene objects its prophecies use. These are a canvas
 * with the Writer's text box and performer icons, a TextHistory holder, a six-performer
 * Configuration, a speech bubble with one sprite per emote, and glitch, vignette and fade-to-white
 * effects. Build creates scene objects directly, while TextHistoryScreen returns a prefab.
 */
using System;
using System.Collections.Generic;
using PolyMap;
using ProphecySystem;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>12 the Prophet, whose prophecies are component strings that it rebuilds when it starts.</summary>
	public static partial class Items
	{
		static partial void RegisterProphetItems()
		{
			Register(12, () =>
			{
				GameObject prefab = Prefab("Prophet");
				prefab.Add<SpriteRenderer>();
				BoxCollider2D trigger = prefab.Add<BoxCollider2D>();
				trigger.isTrigger = true;
				// The trigger box is set to 4 by 4 in place of the collider's default size.
				trigger.size = new Vector2(4f, 4f);
				// The Item is added directly rather than through PlayItem, with only the Prophet
				// as its additional component.
				prefab.Add<Item>("additionalComponents", new Component[] { prefab.Add<Prophet>() });
				return prefab;
			});
		}
	}

	/// <summary>The scene objects the prophecies reach: the Writer's text box, TextHistory, the performers, "Speech Bubble" and the effects.</summary>
	public static class Prophecies
	{
		public static void Build()
		{
			GameObject canvas = Obj("Prophecy Canvas", null, true);
			GameObject box = Obj("Text Box", canvas.transform, true);
			Text text = Label("Text", box.transform);
			GameObject icon = Prefab("Performer Icon", true);
			icon.Add<Image>();
			box.Add<AudioSource>();
			Movement(box, true);
			// The five icon positions share y = 120 and step 140 apart, from x = -700 to -140.
			box.Add<Writer>("audioSource", box.GetComponent<AudioSource>(), "box", box.GetComponent<RectTransform>(),
				"mobileBox", Obj("Mobile Text Box", canvas.transform, true).GetComponent<RectTransform>(), "textField", text,
				"defaultFont", new Font(), "characterFont", new Font(), "performerIconPrefab", icon,
				"performerIconPositions", new List<Vector2> { new Vector2(-700, 120), new Vector2(-560, 120), new Vector2(-420, 120), new Vector2(-280, 120), new Vector2(-140, 120) });
			Obj("Text History").Add<TextHistory>();
			// Six performers: index 0 gets a null sprite, and indices 1 to 5 each get a new
			// Sprite.
			Performer[] performers = new Performer[6];
			for (int i = 0; i < performers.Length; i++) performers[i] = new Performer { sprites = new[] { i == 0 ? null : new Sprite() } };
			Obj("Prophecy Configuration").Add<Configuration>("performers", performers);

			GameObject bubble = Obj("Speech Bubble");
			// The bubble starts 1000 units below the origin.
			bubble.transform.position = new Vector3(0f, -1000f, 0f);
			SpriteRenderer inner = Obj("Inner Sprite", bubble.transform).AddComponent<SpriteRenderer>();
			// The array length follows the EmoteType enum, giving one sprite per value, so a new
			// enum value needs no change here.
			Sprite[] emotes = new Sprite[Enum.GetValues(typeof(EmoteType)).Length];
			for (int i = 0; i < emotes.Length; i++) emotes[i] = new Sprite();
			bubble.Add<AudioSource>();
			bubble.Add<SpeechBubble>("audioSource", bubble.GetComponent<AudioSource>(), "innerSprite", inner, "animationCurve", AnimationCurve.Linear(0, 0, 1, 1), "innerSprites", emotes);

			GameObject glitch = Obj("Glitch Effect");
			glitch.Add<AudioSource>();
			glitch.Add<ParticleSystem>();
			// Both effects are built the same way by Fade.
			Fade("Vignette Effect");
			Fade("Fade To White Effect");
		}

		static void Fade(string name)
		{
			GameObject effect = Obj(name);
			// The effect sprite starts fully transparent.
			Obj("Sprite", effect.transform).AddComponent<SpriteRenderer>().color = Color.clear;
			effect.Add<AudioSource>();
			effect.Add<FadeEffect>();
		}

		/// <summary>PauseScreen's historyScreenPrefab: TextHistoryUI with its close button as second child.</summary>
		public static GameObject TextHistoryScreen()
		{
			GameObject prefab = Prefab("Text History Canvas", true);
			// Creating Content before the close button is what makes the button the second child.
			RectTransform content = Obj("Content", prefab.transform, true).GetComponent<RectTransform>();
			Button close = Button("Text History Close Button", prefab.transform);
			GameObject line = Prefab("Text History Line", true);
			Label("Text", line.transform);
			prefab.Add<UIMovement>();
			// TextHistoryUI is added inside this call, and its CloseButton method becomes the
			// button's click listener.
			close.onClick.AddListener(prefab.Add<TextHistoryUI>("textPrefab", line, "content", content).CloseButton);
			return prefab;
		}
	}
}
