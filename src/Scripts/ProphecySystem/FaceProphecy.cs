/*
 * Drives one prophecy step that changes the facial expressions of the Lumi cat and the red, green
 * and blue NPC cats. Editor toggles are turned into the performers array of codes 1 to 4 whenever
 * the attached Item raises ItemDataChangedAction. UpdateFaces scans the scene for each cat's
 * ExpressionManager, then moves every listed performer to the chosen face, optionally saving it as
 * Lumi's CatHealth default face. The move and delete buttons forward to the Prophet on the same
 * GameObject, which holds the ordered prophecies list.
 */
using Cat;
using DOOFUS;
using PipeSystem;
using PolyMap;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ProphecySystem
{
	[DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_TITLE")]
	[DataEditorComponentControlButtons(new string[] { "MoveProphecyUp", "MoveProphecyDown", "DeleteProphecy" }, new string[] { "ARROW_UP", "ARROW_DOWN", "REMOVE" })]
	public class FaceProphecy : MonoBehaviour
	{
		// Codes are 1 Lumi, 2 red, 3 green, 4 blue. A 0 (the default single entry) matches no case
		// in UpdateFaces, so nothing changes.
		[DataEditorToggleArray(new string[]
		{
			"lumiFace",
			"redFace",
			"greenFace",
			"blueFace"
		}, new string[]
		{
			"LUMI",
			"RED",
			"GREEN",
			"BLUE"
		})]
		public int[] performers = new int[1];

		// Only UpdatePerformers reads these toggles, so changing them has no effect on performers
		// until the Item's data-changed event fires.
		public bool lumiFace;
		public bool redFace;
		public bool greenFace;
		public bool blueFace;


		[DataEditorSlider("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_DURATION_SLIDER_LABEL", 0f, 100f, true, true, true, true, new float[]
		{
		})]
		public float duration = 10f;

		[DataEditorDropdown("EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_TITLE", new string[]
		{
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_DEFAULT",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_HURT",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_TWOHEALTHLEFT",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_ONEHEALTHLEFT",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_DEAD",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_BLURRED",
			"EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_BLANK"
		})]
		public FaceType faceType;

		[DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_RUNPARALLEL_TOGGLE_LABEL")]
		public bool runParallel;

		[IgnoreWhenSaving]
		public bool startNextAutomatically = true;

		private void OnEnable()
		{
			// Subscribed and unsubscribed as a pair, so performers is rebuilt only while the
			// component is enabled. Removing a new Action of the same method still works because
			// delegates compare by target and method.
			base.GetComponent<Item>().ItemDataChangedAction += new Action(this.UpdatePerformers);
		}

		private void OnDisable()
		{
			base.GetComponent<Item>().ItemDataChangedAction -= new Action(this.UpdatePerformers);
		}

		public void UpdateFaces(bool setHealthDefault = false)
		{
			this.UpdateFaces(this.faceType, setHealthDefault);
		}

		public void UpdateFaces(FaceType setFaceType, bool setHealthDefault = false)
		{
			ExpressionManager lumiExpressionManager = null;
			ExpressionManager redExpressionManager = null;
			ExpressionManager greenExpressionManager = null;
			ExpressionManager blueExpressionManager = null;
			// A manager with an NPCPathfinder and Features is matched by colour. One without a
			// pathfinder but with Features is Lumi. Any other falls back to a
			// PipeCatRepresentation. If several match one slot, the last found wins, and an NPC
			// without Features is skipped.
			foreach (CatPartManager catPartManager in UnityEngine.Object.FindObjectsOfType<CatPartManager>())
			{
				if (catPartManager.GetComponent<NPCPathfinder>())
				{
					if (catPartManager.Features)
					{
						switch (catPartManager.GetComponent<NPCPathfinder>().npcColor)
						{
						case NPCPathfinder.NPCColor.Red:
							redExpressionManager = catPartManager.Features.GetComponent<ExpressionManager>();
							break;
						case NPCPathfinder.NPCColor.Green:
							greenExpressionManager = catPartManager.Features.GetComponent<ExpressionManager>();
							break;
						case NPCPathfinder.NPCColor.Blue:
							blueExpressionManager = catPartManager.Features.GetComponent<ExpressionManager>();
							break;
						}
					}
				}
				else if (catPartManager.Features)
				{
					lumiExpressionManager = catPartManager.Features.GetComponent<ExpressionManager>();
				}
				else
				{
					// This scene-wide search runs again for every CatPartManager that reaches this
					// branch.
					PipeCatRepresentation pipeCatRepresentation = UnityEngine.Object.FindObjectOfType<PipeCatRepresentation>();
					if (pipeCatRepresentation)
					{
						lumiExpressionManager = pipeCatRepresentation.GetComponentInChildren<ExpressionManager>();
					}
				}
			}
			foreach (int num in this.performers)
			{
				switch (num)
				{
				case 1:
					this.UpdateFace(setFaceType, lumiExpressionManager);
					// Only the Lumi performer records a default face, on the CatHealth of the
					// object named "Cat", using the same strings UpdateFace passes. For example,
					// with performers {1,3}, Hurt and setHealthDefault true, Lumi and green turn
					// "Hurt" and defaultFace becomes "Hurt".
					if (setHealthDefault)
					{
						switch (setFaceType)
						{
						case FaceType.Default:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "Neutral";
							break;
						case FaceType.Hurt:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "Hurt";
							break;
						case FaceType.TwoHealthLeft:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "2 Health Left";
							break;
						case FaceType.OneHealthLeft:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "1 Health Left";
							break;
						case FaceType.Dead:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "Dead";
							break;
						case FaceType.Blurred:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "Blurred";
							break;
						case FaceType.Blank:
							GameObject.Find("Cat").GetComponent<CatHealth>().defaultFace = "Blank";
							break;
						}
					}
					break;
				case 2:
					this.UpdateFace(setFaceType, redExpressionManager);
					break;
				case 3:
					this.UpdateFace(setFaceType, greenExpressionManager);
					break;
				case 4:
					this.UpdateFace(setFaceType, blueExpressionManager);
					break;
				}
			}
		}

		private void UpdateFace(FaceType faceType, ExpressionManager expressionManager)
		{
			// A performer whose cat was not found in the scan is skipped without error.
			if (expressionManager == null)
			{
				return;
			}
			switch (faceType)
			{
			// Enum values outside the seven listed leave the expression unchanged. Every listed
			// face uses the same 0.1 transition time.
			default:
				return;
			case FaceType.Default:
				expressionManager.TransitionToExpression("Neutral", 0.1f);
				return;
			case FaceType.Hurt:
				expressionManager.TransitionToExpression("Hurt", 0.1f);
				return;
			case FaceType.TwoHealthLeft:
				expressionManager.TransitionToExpression("2 Health Left", 0.1f);
				return;
			case FaceType.OneHealthLeft:
				expressionManager.TransitionToExpression("1 Health Left", 0.1f);
				return;
			case FaceType.Dead:
				expressionManager.TransitionToExpression("Dead", 0.1f);
				return;
			case FaceType.Blurred:
				expressionManager.TransitionToExpression("Blurred", 0.1f);
				return;
			case FaceType.Blank:
				expressionManager.TransitionToExpression("Blank", 0.1f);
				return;
			}
		}

		private void UpdatePerformers()
		{
			List<int> list = new List<int>();
			if (this.lumiFace)
			{
				list.Add(1);
			}
			if (this.redFace)
			{
				list.Add(2);
			}
			if (this.greenFace)
			{
				list.Add(3);
			}
			if (this.blueFace)
			{
				list.Add(4);
			}
			// Adding 0 keeps the array non-empty when no toggle is set. For example, redFace and
			// blueFace alone give {2,4}, and no toggles give {0}.
			if (list.Count == 0)
			{
				list.Add(0);
			}
			this.performers = list.ToArray();
		}

		public void MoveProphecyUp()
		{
			// The position comes from IndexOf on the Prophet's list, and -1 shifts the prophecy
			// one place earlier. MoveProphecyDown passes +1 instead.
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
