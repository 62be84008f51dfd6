/*
 * Places story boxes, a tutorial shape and viewport hints into a played room with
 * PlayItemTests.Play, stands in for the cat's contact by sending OnTriggerEnter2D or
 * OnTriggerExit2D with a cat part's collider, and moves the clock with EngineHost.RunSeconds. The
 * asserts read the story box's scale and text, the cat's AllowControl flag, tutorial canvases and
 * hint arrow scales at set moments, so the waits between them are part of what is checked. Each
 * test ends by asserting that the log returned from Play is empty.
 */
using System.Collections.Generic;
using StoryBox;
using TutorialSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class GuideTests
	{
		/// <summary>
		/// Builds an item of id 27 whose StoryBox.StoryBoxTrigger gets the texts and the
		/// control-lock flag; the anonymous object's member names carry the field names.
		/// </summary>
		static string Story(string guid, bool disablePlayerControl, params string[] texts) =>
			Worlds.Item(guid, 27, Vector2.zero, "StoryBox.StoryBoxTrigger", new { texts, disablePlayerControl });

		/// <summary>
		/// Stands in for the "other" collider of a trigger message, since no real physics contact
		/// happens.
		/// </summary>
		static Collider2D CatPart() => GameObject.Find("Cat Part 0").GetComponent<Collider2D>();

		[Fact]
		public void StoryBoxesWriteTheirTextsAndTutorialsShowTheJumpKey()
		{
			// The asserts below find only "Hello" after 0.6 s and "Hello cat" after 1.2 s, so the
			// "[0.5]" in the first text holds the writing back. The tutorial's action string is
			// JSON built from the CatAction.Jump number.
			List<string> log = PlayItemTests.Play(Story("story", true, "Hello[0.5] cat", "Bye"),
				Worlds.Item("tutorial", 28, Vector2.zero, "PolyMap.Shape", PlayItemTests.Shape(0, 0, 0, 4, 4, 4, 4, 0),
					"TutorialSystem.TutorialShape", new { actionStrings = new[] { $"{{\"catAction\":{(int)CatAction.Jump},\"playerAction\":0}}" } }));
			Cat.CatControls controls = GameObject.Find("Cat").GetComponent<Cat.CatControls>();
			Text text = GameObject.Find("Story Box").GetComponentInChildren<Text>();
			// The box is hidden at zero scale until a story plays, and it returns to zero once the
			// story is done.
			Assert.Equal(Vector3.zero, GameObject.Find("Story Box").transform.localScale);

			PlayItemTests.Find("story").SendMessage("OnTriggerEnter2D", CatPart());
			Assert.False(controls.AllowControl);
			EngineHost.RunSeconds(0.6f);
			Assert.Equal(Vector3.one, GameObject.Find("Story Box").transform.localScale);
			Assert.Equal("Hello", text.text);
			EngineHost.RunSeconds(0.6f);
			Assert.Equal("Hello cat", text.text);
			// By 2.7 s the second text has replaced the first, but control stays locked until the
			// box closes, which has happened by 5.7 s.
			EngineHost.RunSeconds(1.5f);
			Assert.Equal("Bye", text.text);
			Assert.False(controls.AllowControl);
			EngineHost.RunSeconds(3f);
			Assert.True(controls.AllowControl);
			Assert.Equal(Vector3.zero, GameObject.Find("Story Box").transform.localScale);

			Transform tutorial = PlayItemTests.Find("tutorial").transform;
			tutorial.SendMessage("OnTriggerEnter2D", CatPart());
			// Half a second after entry there is exactly one canvas, and its glyph is the white
			// "Space" sprite for the jump key.
			EngineHost.RunSeconds(0.5f);
			TutorialCanvasVisual[] canvases = tutorial.GetComponentsInChildren<TutorialCanvasVisual>();
			Assert.Single(canvases);
			Image glyph = canvases[0].GetComponentInChildren<Image>();
			Assert.Equal("Space", glyph.sprite.name);
			Assert.Equal(Color.white, glyph.color);
			// Leaving the shape removes the canvas within 0.6 s.
			tutorial.SendMessage("OnTriggerExit2D", CatPart());
			EngineHost.RunSeconds(0.6f);
			Assert.Empty(tutorial.GetComponentsInChildren<TutorialCanvasVisual>());

			GameObject skip = GameObject.Find("Skip Instructions");
			Assert.Equal("E", skip.GetComponentInChildren<Image>().sprite.name);
			Assert.Equal(Vector3.zero, skip.transform.localScale);
			Assert.Empty(log);
		}

		[Fact]
		public void AFreeStoryRightAfterAControlLockingOneStillGivesControlBack()
		{
			// "lock" disables control and "free" does not. "free" starts 0.3 s into the locked
			// story, and the asserts check that control is still off right then and is given back
			// within 8 s.
			List<string> log = PlayItemTests.Play(Story("lock", true, "Hi"), Story("free", false, "Yo"));
			Cat.CatControls controls = GameObject.Find("Cat").GetComponent<Cat.CatControls>();
			PlayItemTests.Find("lock").SendMessage("OnTriggerEnter2D", CatPart());
			EngineHost.RunSeconds(0.3f);
			PlayItemTests.Find("free").SendMessage("OnTriggerEnter2D", CatPart());
			Assert.False(controls.AllowControl);
			EngineHost.RunSeconds(8f);
			Assert.True(controls.AllowControl);
			Assert.Empty(log);
		}

		[Fact]
		public void OneTimeTriggersWriteOnceAndHintsShowOnlyWhileTheirTargetIsOffScreen()
		{
			// The hint points at the "target" item placed 300 units to the right, well outside the
			// camera. "static" points at a fixed point 300 units up instead of at an item.
			List<string> log = PlayItemTests.Play(Story("story", false, "Hi"),
				Worlds.Item("hint", 29, Vector2.zero, "PolyMap.Shape", PlayItemTests.Shape(-4, -4, -4, 4, 4, 4, 4, -4), "ViewportHint", new { itemToHintAtGUID = "target" }),
				Worlds.Item("target", 24, new Vector2(300, 0)),
				Worlds.Item("static", 29, Vector2.zero, "PolyMap.Shape", PlayItemTests.Shape(-4, -4, -4, 4, 4, 4, 4, -4),
					"ViewportHint", new { useStaticPoint = true, staticPointPosition = new { x = 0f, y = 300f }, staticPointPositionSet = true }));
			Text text = GameObject.Find("Story Box").GetComponentInChildren<Text>();
			Component story = PlayItemTests.Find("story");
			story.SendMessage("OnTriggerEnter2D", CatPart());
			EngineHost.RunSeconds(4f);
			Assert.Equal("Hi", text.text);
			// A second entry after the story has finished writes nothing new and leaves the box
			// closed.
			story.SendMessage("OnTriggerEnter2D", CatPart());
			EngineHost.RunSeconds(0.3f);
			Assert.Equal("Hi", text.text);
			Assert.Equal(Vector3.zero, GameObject.Find("Story Box").transform.localScale);

			Transform hint = PlayItemTests.Find("hint").transform, arrow = hint.Find("Viewport Hint Arrow(Clone)");
			Assert.Equal(Vector3.zero, arrow.localScale);
			hint.SendMessage("OnTriggerEnter2D", CatPart());
			EngineHost.RunSeconds(0.3f);
			Assert.Equal(Vector2.one, (Vector2)arrow.localScale);
			// The target is off to the right, so the arrow sits on the viewport's right edge, with
			// x at 1 to three decimals.
			Vector3 edge = Camera.main.WorldToViewportPoint(arrow.position);
			Assert.Equal(1f, edge.x, 3);
			// Moving the target onto the camera's position puts it on screen, and the arrow
			// shrinks to zero scale within 0.3 s.
			PlayItemTests.Find("target").transform.position = Camera.main.transform.position;
			EngineHost.RunSeconds(0.3f);
			Assert.Equal(Vector3.zero, arrow.localScale);

			Transform staticHint = PlayItemTests.Find("static").transform, up = staticHint.Find("Viewport Hint Arrow(Clone)");
			// The static point's collider is already disabled before the cat enters.
			Assert.False(staticHint.Find("Viewport Hint Static Point(Clone)").GetComponent<Collider2D>().enabled);
			staticHint.SendMessage("OnTriggerEnter2D", CatPart());
			EngineHost.RunSeconds(0.3f);
			Assert.Equal(Vector2.one, (Vector2)up.localScale);
			// The static point lies above the view, so this arrow sits on the top edge.
			Assert.Equal(1f, Camera.main.WorldToViewportPoint(up.position).y, 3);
			Assert.Empty(log);
		}
	}
}
