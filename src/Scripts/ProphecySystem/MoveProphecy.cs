/*
 * Holds one movement step for a prophecy list: which cats act, which move action they take, its
 * duration and whether it runs in parallel. The five per-cat toggles become the performers array
 * through UpdatePerformers. OnEnable calls it once and then re-runs it on every
 * ItemDataChangedAction from the Item on the same GameObject, so performers matches the toggles
 * from the moment the component is enabled. Reordering and deletion are handed to the Prophet on
 * the same GameObject, along with this component's index in its prophecies list.
 */
using Cat;
using PolyMap;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ProphecySystem
{
	[DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_MOVEPROPHECY_TITLE")]
	[DataEditorComponentControlButtons(new string[] { "MoveProphecyUp", "MoveProphecyDown", "DeleteProphecy" }, new string[] { "ARROW_UP", "ARROW_DOWN", "REMOVE" })]
	public class MoveProphecy : MonoBehaviour
	{
		[DataEditorToggleArray(new string[]
		{
			"lumiMoving",
			"redMoving",
			"greenMoving",
			"blueMoving",
			"purpleMoving"
		}, new string[]
		{
			"LUMI",
			"RED",
			"GREEN",
			"BLUE",
			"PURPLE"
		})]
		public int[] performers = new int[1];

		public bool lumiMoving;
		public bool redMoving;
		public bool greenMoving;
		public bool blueMoving;
		public bool purpleMoving;

		// The dropdown entries are listed in the same order as the MoveType values they select,
		// starting with stopping movement.
		[DataEditorDropdown("EDITOR_DATAEDITOR_NPCACTION_TYPE_TITLE", new string[]
		{
			"GENERIC_PLAYERACTION_STOPMOVING",
			"GENERIC_PLAYERACTION_MOVELEFT",
			"GENERIC_PLAYERACTION_MOVERIGHT",
			"GENERIC_PLAYERACTION_JUMP",
			"GENERIC_PLAYERACTION_CLIMB",
			"GENERIC_PLAYERACTION_STOPCLIMBING",
			"GENERIC_PLAYERACTION_TURNINTOSOLID",
			"GENERIC_PLAYERACTION_TURNINTOLIQUID",
			"GENERIC_PLAYERACTION_SHOW",
			"GENERIC_PLAYERACTION_HIDE",
			"GENERIC_PLAYERACTION_UNFREEZE",
			"GENERIC_PLAYERACTION_FREEZE"
		})]
		public MoveType moveType;

		// Unlike the emote step's 10, this slider's range starts at 0, so a move step may have
		// zero duration.
		[DataEditorSlider("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_DURATION_SLIDER_LABEL", 0f, 100f, true, true, true, true, new float[]
		{
		})]
		public float duration;

		[DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_RUNPARALLEL_TOGGLE_LABEL")]
		public bool runParallel;

		[IgnoreWhenSaving]
		public bool startNextAutomatically = true;

		private void OnEnable()
		{
			// Calling this before subscribing syncs performers with the saved toggles, without
			// waiting for a data change.
			this.UpdatePerformers();
			base.GetComponent<Item>().ItemDataChangedAction += new Action(this.UpdatePerformers);
		}

		private void OnDisable()
		{
			base.GetComponent<Item>().ItemDataChangedAction -= new Action(this.UpdatePerformers);
		}

		// Codes 1 to 5 follow the toggle order. Example: lumiMoving and purpleMoving give {1, 5},
		// and no flags give {0}.
		private void UpdatePerformers()
		{
			List<int> list = new List<int>();
			if (this.lumiMoving)
			{
				list.Add(1);
			}
			if (this.redMoving)
			{
				list.Add(2);
			}
			if (this.greenMoving)
			{
				list.Add(3);
			}
			if (this.blueMoving)
			{
				list.Add(4);
			}
			if (this.purpleMoving)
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
			// Passes -1 as the offset to the Prophet's MoveProphecyInList; MoveProphecyDown passes
			// 1.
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
