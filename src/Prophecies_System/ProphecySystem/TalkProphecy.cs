/*
 * Holds the settings of one talk step for the Prophet component on the same item: who speaks, the
 * dialogue, skippability, parallel running and the wait at the end. The data editor edits the five
 * speaker toggles, and each change to the item's data rebuilds the performers array from them. The
 * component also mirrors the Prophet's removePlayerControlUntilTold flag, and its control buttons
 * reorder or delete this step in the Prophet's list.
 */
using System.Collections.Generic;
using PolyMap;
using UnityEngine;

namespace ProphecySystem {
	
    /// <summary>
    /// ITEM COMPONENT.
    /// Requests Prophet to have someone talk.
    /// </summary>
    [DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_TITLE")]
    [DataEditorComponentControlButtons(new string[] {
        "MoveProphecyUp", "MoveProphecyDown", "DeleteProphecy"
    }, new string[] {
        "ARROW_UP", "ARROW_DOWN", "REMOVE"
    })]
	public class TalkProphecy : MonoBehaviour {
        // The toggle array pairs each bool field name with its label; the chosen speakers end up
        // here as codes.
        [DataEditorToggleArray(new []{
                "lumiTalking",
                "redTalking",
                "greenTalking",
                "blueTalking",
                "purpleTalking"
            }, new []{
                "LUMI",
                "RED",
                "GREEN",
                "BLUE",
                "PURPLE"
            })]
        public int[] performers = new int[1];

        // Speaker toggles, in code order: lumi 1, red 2, green 3, blue 4, purple 5, as
        // UpdatePerformers assigns them.
        public bool lumiTalking = false;
        public bool redTalking = false;
        public bool greenTalking = false;
        public bool blueTalking = false;
        public bool purpleTalking = false;
        
        [DataEditorInputField("EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_DIALOGUE_INPUTFIELD_PLACEHOLDER")]
        public string dialogue = "";

        [DataEditorConditional("removePlayerControlUntilTold", true)]
        [DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_PLAYERSKIPPABLE_TOGGLE_LABEL")]
        public bool playerSkippable = false;

        [DataEditorToggle("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_RUNPARALLEL_TOGGLE_LABEL")]
        public bool runParallel;
        
        [DataEditorSlider("EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_ENDWAIT_SLIDER_LABEL", 0, 100, true, true, true, false)]
        public float endWait = 30;
        
        [IgnoreWhenSaving]
        public bool startNextAutomatically = true;
        [IgnoreWhenSaving] 
        public bool removePlayerControlUntilTold = false;

        private Prophet prophet;

        // Needs a Prophet and an Item on the same object; the item-data subscription made here is
        // undone in OnDisable.
        private void OnEnable() {
	        prophet = GetComponent<Prophet>();
	        removePlayerControlUntilTold = prophet.removePlayerControlUntilTold;
	        GetComponent<Item>().ItemDataChangedAction += UpdatePerformers;
        }

        private void OnDisable() {
	        GetComponent<Item>().ItemDataChangedAction -= UpdatePerformers;
        }

        private void Update() {
	        // When the Prophet's flag changes while this item is open in the data editor, the
	        // editor is closed and reopened so it is rebuilt with the new value, which the
	        // conditional on playerSkippable reads.
	        if (removePlayerControlUntilTold != prophet.removePlayerControlUntilTold) {
		        if (DataEditor.EditingItem == GetComponent<Item>()) {
			        DataEditor.CloseEditor(false, true);
			        DataEditor.EditItem(GetComponent<Item>());
		        }

		        removePlayerControlUntilTold = prophet.removePlayerControlUntilTold;
	        }
        }

        private void UpdatePerformers() {
	        List<int> performerList = new List<int>();
		        
	        if (lumiTalking) {
		        performerList.Add(1);
	        }
	        if (redTalking) {
		        performerList.Add(2);
	        }
	        if (greenTalking) {
		        performerList.Add(3);
	        }
	        if (blueTalking) {
		        performerList.Add(4);
	        }
	        if (purpleTalking) {
		        performerList.Add(5);
	        }

	        // Code 0 stands for no speaker. For example, red and blue on gives [2, 4], and all off
	        // gives [0].
	        if (performerList.Count == 0) {
		        performerList.Add(0);
	        }

	        performers = performerList.ToArray();
        }
        
        // Shifts this step's index in the Prophet's list by -1; MoveProphecyDown shifts it by +1.
        public void MoveProphecyUp() {
	        (GetComponent<Prophet>()).MoveProphecyInList((GetComponent<Prophet>()).prophecies.IndexOf(this), -1);
        }
		
		public void MoveProphecyDown() {
			(GetComponent<Prophet>()).MoveProphecyInList((GetComponent<Prophet>()).prophecies.IndexOf(this), 1);
		}
		
		public void DeleteProphecy() {
			(GetComponent<Prophet>()).DeleteProphecyFromList((GetComponent<Prophet>()).prophecies.IndexOf(this), true);
		}
	}

}
