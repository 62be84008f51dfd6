/*
 * Holds one emote step for a prophecy list: which cats perform, which emote they show, how long it
 * lasts and whether it runs in parallel. UpdatePerformers turns the five per-cat toggles into the
 * performers array. It runs only when the Item on the same GameObject raises
 * ItemDataChangedAction, and that subscription exists only between OnEnable and OnDisable.
 * SpawnEmote creates a speech bubble from the object that Start found by name. The up, down and
 * delete buttons pass this component's index in the Prophet's prophecies list to the Prophet.
 */
using Cat;
using PolyMap;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ProphecySystem
{
	[DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_TITLE")]
	[DataEditorComponentControlButtons(new string[] { "MoveProphecyUp", "MoveProphecyDown", "DeleteProphecy" }, new string[] { "ARROW_UP", "ARROW_DOWN", "REMOVE" })]
	public class EmoteProphecy : MonoBehaviour
	{
		// Performer codes follow the toggle order, LUMI through PURPLE as 1 to 5, and 0 means no
		// toggle is set. The initial new int[1] is {0}, the same value UpdatePerformers writes
		// when nothing is selected.
		[DataEditorToggleArray(new string[]
		{
			"lumiEmoting",
			"redEmoting",
			"greenEmoting",
			"blueEmoting",
			"purpleEmoting"
		}, new string[]
		{
			"LUMI",
			"RED",
			"GREEN",
			"BLUE",
			"PURPLE"
		})]
		public int[] performers = new int[1];

		// These flags reach performers only through UpdatePerformers. Because OnEnable does not
		// call it, performers keeps its earlier value until the first data change.
		public bool lumiEmoting;
		public bool redEmoting;
		public bool greenEmoting;
		public bool blueEmoting;
		public bool purpleEmoting;

		[DataEditorSlider("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_DURATION_SLIDER_LABEL", 10f, 100f, true, true, true, true, new float[]
		{
		})]
		public float duration = 10f;

		[DataEditorDropdown("EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_TITLE", new string[]
		{
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_NOTHING",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_EXCLAMATIONPOINT",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_QUESTIONMARK",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_THREEDOTS",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_DOTTEDQUESTION",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_HEART",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWUP",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWDOWN",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWLEFT",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWRIGHT"
		})]
		public EmoteType emoteType;

		[DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_RUNPARALLEL_TOGGLE_LABEL")]
		public bool runParallel;

		[IgnoreWhenSaving]
		public bool startNextAutomatically = true;

		[IgnoreWhenSaving]
		[SerializeField]
		private GameObject speechBubblePrefab;

		private void Start()
		{
			// GameObject.Find returns only an active object with this exact name, or null. Either
			// way it replaces any inspector-assigned prefab, and a null here makes Instantiate in
			// SpawnEmote throw.
			this.speechBubblePrefab = GameObject.Find("Speech Bubble");
		}

		private void OnEnable()
		{
			base.GetComponent<Item>().ItemDataChangedAction += new Action(this.UpdatePerformers);
		}

		private void OnDisable()
		{
			// Removal works with a fresh delegate because delegates with the same target and
			// method compare equal.
			base.GetComponent<Item>().ItemDataChangedAction -= new Action(this.UpdatePerformers);
		}

		public GameObject SpawnEmote(EmoteType emoteType, CatPartManager catPartManager)
		{
			// The bubble is parented to this prophecy's transform, placed at the cat's center and
			// given no rotation.
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.speechBubblePrefab, catPartManager.GetCatCenter(), Quaternion.identity, this.transform);
			gameObject.GetComponent<SpeechBubble>().cat = catPartManager;
			gameObject.GetComponent<SpeechBubble>().SpawnAnimation();
			// The emote's underlying enum value is passed as the sprite index.
			gameObject.GetComponent<SpeechBubble>().SetInnerSprite((int)emoteType);
			return gameObject;
		}

		// Example: with redEmoting and blueEmoting set, performers becomes {2, 4}; with no flag
		// set it becomes {0}.
		private void UpdatePerformers()
		{
			List<int> list = new List<int>();
			if (this.lumiEmoting)
			{
				list.Add(1);
			}
			if (this.redEmoting)
			{
				list.Add(2);
			}
			if (this.greenEmoting)
			{
				list.Add(3);
			}
			if (this.blueEmoting)
			{
				list.Add(4);
			}
			if (this.purpleEmoting)
			{
				list.Add(5);
			}
			if (list.Count == 0)
			{
				list.Add(0);
			}
			this.performers = list.ToArray();
		}

		public void MoveProphecyUp()
		{
			base.GetComponent<Prophet>().MoveProphecyInList(base.GetComponent<Prophet>().prophecies.IndexOf(this), -1);
		}

		public void MoveProphecyDown()
		{
			base.GetComponent<Prophet>().MoveProphecyInList(base.GetComponent<Prophet>().prophecies.IndexOf(this), 1);
		}

		public void DeleteProphecy()
		{
			base.GetComponent<Prophet>().DeleteProphecyFromList(base.GetComponent<Prophet>().prophecies.IndexOf(this), true);
		}
	}
}
